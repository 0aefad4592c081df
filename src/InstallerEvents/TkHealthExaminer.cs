/*
 * Examines an installation directory and reports which parts of it can actually be used. The
 * service checks query the Windows service controller, probe files on disk and load one managed
 * assembly. The SDK check loads an assembly and creates an instance of a class from it. The plugin
 * check loads a native library, and if that fails it retries through the file's short path.
 * DoCheck runs the three checks in that order while system error dialogs are switched off, and
 * collects the results in a TkHealth. TkHealth then turns them into a one-line condition summary
 * and a combined error log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Reflection;

using InstallerEvents.Properties;

namespace InstallerEvents
{

    /// <summary>
    /// Filled in by CheckServiceHealth. Every bool starts as false, so a false value means either
    /// that the check failed or that it was never reached on the branch taken.
    /// </summary>
    internal  class ServiceCheckList
    {
        public bool IsServiceRunning { get; set; }
        public bool IsServiceAvailable { get; set; }
        public bool IsServiceInstalled { get; set; }
        public bool IsServiceDependenciesAvailable { get; set; }
        public bool IsBCAAdapterLoadable { get; set; }
        public string Version { get; set; }
        public bool IsBCADllAvailable { get; set; }
        public bool IsBCAServiceAvailable { get; set; }
        public bool IsTKServiceHelperInstalled { get; set; }
        public bool IsTKServiceHelperAvailable { get; set; }
        public bool WasWindowsUpgrade { get; set; }
        public string ErrorLogs { get; set; }
        public string VaultValidationMessage { get; set; }
    };

    internal class ServiceClientCheckList
    {
        public bool HasInitSucceeded { get; set; }
        public bool HasLoadSucceeded { get; set; }
        public bool IsClientAvailable { get; set; }
        public bool IsDependenciesAvailable { get; set; }
        public string Version { get; set; }
        public string ErrorLogs { get; set; }
    };

        internal class SFPluginCheckList
        {
            public bool HasLoadSucceeded { get; set; }
            public bool IsPluginAvailable { get; set; }
            public bool HasShortPathLoadSucceeded { get; set; }
            public bool IsRuntimeAvailable { get; set; }
            public string Version { get; set; }
            public string ErrorLogs { get; set; }
        };

        /// <summary>
        /// Both string properties read all three check lists without null checks, so all three must
        /// be assigned before either property is read; DoCheck assigns all three.
        /// </summary>
        internal class TkHealth
        {
            public ServiceCheckList SeviceHealth { get; set; }
            public ServiceClientCheckList SDKAvailability { get; set; }

            public SFPluginCheckList PluginAvailability { get; set; }

            /// <summary>
            /// Adds detail only where a higher-level check failed. A running service prints just
            /// "running : True". A service that is neither running nor installed also prints the
            /// installed, available and dependencies flags. The SDK section and the helper section
            /// follow the same pattern.
            /// </summary>
            public string ConditionSummary
            {
                get
                {
                    StringBuilder sb = new StringBuilder(1024);
                     sb.Append("bca binaries(available : " + SeviceHealth.IsBCADllAvailable);
                    sb.Append(");bca service(available : " + SeviceHealth.IsBCAServiceAvailable);
                   sb.Append("); Tk service(running : " + SeviceHealth.IsServiceRunning);
                    if (!SeviceHealth.IsServiceRunning)
                    {
                        sb.Append(", installed : " + SeviceHealth.IsServiceInstalled);
                        if (!SeviceHealth.IsServiceInstalled)
                        {
                            sb.Append(", available : " + SeviceHealth.IsServiceAvailable);
                            sb.Append(", dependencies : " + SeviceHealth.IsServiceDependenciesAvailable);
                        }
                    }
                     sb.Append(", bcaadapter :" + SeviceHealth.IsBCAAdapterLoadable);
                    sb.Append(", version :" + SeviceHealth.Version);
                    sb.Append("); plugin(load : " + PluginAvailability.HasLoadSucceeded);
                    if (!PluginAvailability.HasLoadSucceeded)
                    {
                        // When both the plugin file and the runtime files exist, the only
                        // remaining clue is the short-path retry, so its result is shown.
                        // Otherwise the two availability flags explain the load failure.
                        if ((PluginAvailability.IsPluginAvailable) && (PluginAvailability.IsRuntimeAvailable))
                            sb.Append(", shortpath load : " + PluginAvailability.HasShortPathLoadSucceeded);
                        else
                        {
                            sb.Append(", available : " + PluginAvailability.IsPluginAvailable);
                            sb.Append(", runtime : " + PluginAvailability.IsRuntimeAvailable);
                        }

                    }
                    sb.Append(", version :" + PluginAvailability.Version);
                    sb.Append("); sdk(init : " + SDKAvailability.HasInitSucceeded);
                    if (!SDKAvailability.HasInitSucceeded)
                    {
                        sb.Append(", load : " + SDKAvailability.HasLoadSucceeded);
                        if (!SDKAvailability.HasLoadSucceeded)
                        {
                            sb.Append(", available : " + SDKAvailability.IsClientAvailable);
                            sb.Append(", dependencies : " + SDKAvailability.IsDependenciesAvailable);
                        }

                    }
                    sb.Append(", version :" + SDKAvailability.Version);
                    sb.Append("); tk service helper(installed :" + SeviceHealth.IsTKServiceHelperInstalled);
                    if (!SeviceHealth.IsTKServiceHelperInstalled)
                        sb.Append(", available :" + SeviceHealth.IsTKServiceHelperAvailable);
                    sb.Append(")");
                    return sb.ToString();
                }
            }
            /// <summary>
            /// Joins the non-empty logs in the order service, sdk, plugin, with ";" between them.
            /// When all three logs are empty, the result is "None" rather than an empty string.
            /// </summary>
            public string ErrorLogs
            {
                get
                {
                    StringBuilder sb = new StringBuilder(512);
                    if (!string.IsNullOrEmpty(SeviceHealth.ErrorLogs))
                        sb.Append("service : " + SeviceHealth.ErrorLogs);
                    if (!string.IsNullOrEmpty(SDKAvailability.ErrorLogs))
                    {
                        sb.Append(sb.Length > 0 ? ";" : string.Empty);
                        sb.Append("sdk : " + SDKAvailability.ErrorLogs);
                    }
                    if (!string.IsNullOrEmpty(PluginAvailability.ErrorLogs))
                    {
                        sb.Append(sb.Length > 0 ? ";" : string.Empty);
                        sb.Append("plugin : " + PluginAvailability.ErrorLogs);
                    }
                    return sb.Length > 0 ? sb.ToString() : "None";
                }
            }
        };

  internal class TkHealthExaminer
    {   
                           
      
        private string _tkPath = string.Empty;
        public TkHealthExaminer(string tkpath)
        {
            if (string.IsNullOrEmpty(tkpath))
                throw new ArgumentException("value is null or empty", "tkpath");
            _tkPath = tkpath;
        }

        /// <summary>
        /// The error mode keeps Windows from showing dialogs for critical errors, faults and
        /// missing files while libraries are loaded during the checks. The finally block restores
        /// the previous mode even if a check throws, in which case the exception reaches the
        /// caller.
        /// </summary>
        public TkHealth DoCheck()
        {
            TkHealth th = new TkHealth();
            UInt32 prevErrorMode = 0;
            try
            {
                prevErrorMode = Win32Export.SetErrorMode(Win32Export.SEM_FAILCRITICALERRORS |
                                                           Win32Export.SEM_NOGPFAULTERRORBOX |
                                                          Win32Export.SEM_NOOPENFILEERRORBOX);

                th.SeviceHealth = CheckServiceHealth();
                th.SDKAvailability = CheckClientAvailability();
                th.PluginAvailability = CheckPluginAvailability();
            }
            finally
            {
                Win32Export.SetErrorMode(prevErrorMode);
            }
            return th;
        }

        /// <summary>
        /// Runs only the service part of the checks, under the same error-mode guard as DoCheck.
        /// </summary>
        public ServiceCheckList DoCheckServiceHealth()
        {
            ServiceCheckList serviceList = new ServiceCheckList();
            UInt32 prevErrorMode = 0;
            try
            {
                prevErrorMode = Win32Export.SetErrorMode(Win32Export.SEM_FAILCRITICALERRORS |
                                                           Win32Export.SEM_NOGPFAULTERRORBOX |
                                                          Win32Export.SEM_NOOPENFILEERRORBOX);

                serviceList = CheckServiceHealth();
            }
            finally
            {
                Win32Export.SetErrorMode(prevErrorMode);
            }
            return serviceList;
        }
        /// <summary>
        /// Each probe here catches its own failures and adds a note to errLogs, so one missing
        /// component does not stop the later probes. The steps in order cover the main service, the
        /// adapter assembly, the service file version, the second service, the helper service, the
        /// required binaries, a Windows upgrade folder and the vault validation.
        /// </summary>
        private ServiceCheckList CheckServiceHealth()
        {
            string serviceName = Properties.Resources.TrueKeyServiceName;
            ServiceController svController = new ServiceController(serviceName);
            StringBuilder errLogs = new StringBuilder(1024);
            ServiceCheckList checkList = new ServiceCheckList();
             string serviceExeName = Properties.Resources.TrueKeyServiceExeName;
            string servicePath = Path.Combine(_tkPath, serviceExeName);
            try
            {

                // Reading Status fails when no service with this name exists, so reaching the next
                // line marks the service as installed. The file and dependency flags are then set
                // true without inspecting the disk.
                ServiceControllerStatus st = svController.Status;
                checkList.IsServiceInstalled = true;
                checkList.IsServiceAvailable = true;
                checkList.IsServiceDependenciesAvailable = true;
            }
            catch (Exception ex)
            {
                errLogs.Append("Service not installed : " + ex.Message + ";");
            }
            if (checkList.IsServiceInstalled)
            {
                checkList.IsServiceRunning = svController.Status == System.ServiceProcess.ServiceControllerStatus.Running;
                if (!checkList.IsServiceRunning)
                {
                    try
                    {
                        // Gives a stopped or starting service up to 30 seconds to reach Running. A
                        // timeout or other failure is ignored, because the status is read again
                        // just below and written to the log either way.
                        svController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    catch
                    {
                    }
                    checkList.IsServiceRunning = svController.Status == ServiceControllerStatus.Running;
                    errLogs.Append("waited for tkservice " + svController.Status.ToString() + ";");
                }

            }
            else
            {
                 // Only a service that is not installed gets its executable and listed
                 // dependencies checked in the install directory, to tell a missing file apart
                 // from a failed registration.
                 checkList.IsServiceAvailable =File.Exists(servicePath);
                 if (checkList.IsServiceAvailable)
                 {
                     //Check dependencies
                     string deps = Properties.Resources.TrueKeyServiceDependencies;
                     checkList.IsServiceDependenciesAvailable = VerifyDependencies(deps, _tkPath, errLogs);                     
                 }
            }
            svController.Dispose();
           
        /////////BCA ADAPTER
            // Try Loading the BCA Adapter //
            string bcaAdapterName = Properties.Resources.BCAAdapter;
            string bcaAdapterPath = Path.Combine(_tkPath, bcaAdapterName);
            try
            {    
               // LoadFile loads the assembly into the current process just to prove that it can be
               // loaded. Any failure is logged with both its exception type and its message.
               Assembly.LoadFile(bcaAdapterPath);
               checkList.IsBCAAdapterLoadable = true;
             }
            catch (Exception ex)
            {
               errLogs.Append(bcaAdapterName + " failed -" + ex.GetType().ToString() + ",msg=" + ex.Message + ";");
            } 
           // The reported version comes from the service executable's file version. It is "[File
           // not found]" when that file is absent, whether or not the service is registered.
           if (File.Exists(servicePath))
           {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(servicePath);
                checkList.Version = fvi.FileVersion;
           }
           else
           {
               checkList.Version = "[File not found]";
           }


           string bcaServiceName = Properties.Resources.BCAServiceName;
           ServiceController svcBCAService = new ServiceController(bcaServiceName);
           try
           {

               ServiceControllerStatus status = svcBCAService.Status;
               // Only the Running and Stopped states count as available, so a pending or paused
               // service leaves the flag false. A missing service throws and is caught below.
               if (status == ServiceControllerStatus.Running ||  status == ServiceControllerStatus.Stopped)
               {
                   checkList.IsBCAServiceAvailable = true;
               }
           }
           catch (Exception)
           {
               checkList.IsBCAServiceAvailable = false;
           }            
           svcBCAService.Dispose();

            /////////BCA

            
          /////////TK Service Helper

            string tkServiceHelper = Properties.Resources.TrueKeyHelperServiceName;
            ServiceController svcHelper = new ServiceController(tkServiceHelper);
            try
            {
                // DisplayName is read only as an existence probe, because it throws when no
                // service by that name is registered.
                string ds = svcHelper.DisplayName;
                checkList.IsTKServiceHelperInstalled = true;
                checkList.IsTKServiceHelperAvailable = true;
            }
            catch (Exception ex)
            {
                errLogs.Append("service helper not installed : " + ex.Message + ";");
            } 
            svcHelper.Dispose();
           // A helper service that is not registered is still marked available when its executable
           // is present in the install directory.
           if(!checkList.IsTKServiceHelperInstalled)
           {
                string helperExeName = Properties.Resources.TrueKeyHelperServiceExeName;
                //Check the availbality  
                string helperPath = Path.Combine(_tkPath, helperExeName);
                checkList.IsTKServiceHelperAvailable = File.Exists(helperPath);
           }

        //check presence of the bca, redwood and provider binaries

            string bcaBinary = "bca64.dll";
            string redWood="redwood64.dll";
            List<string> dataProvs = new List<string>() { "DataVaultProvider64.dll", "deviceIDProvider64.dll", "faceProvider64.dll" };

            //if os is 32 bit , check for 32bit binaries
            if (!Environment.Is64BitOperatingSystem)
            {
                bcaBinary = "bca.dll";
                redWood = "redwood.dll";
                dataProvs = new List<string>() { "DataVaultProvider.dll", "deviceIDProvider.dll", "faceProvider.dll"};
            }

            string bcaPath = Path.Combine(_tkPath, bcaBinary);
            bool binaryAvailable = File.Exists(bcaPath);
            if(!binaryAvailable)errLogs.Append(string.Format("{0} not present;",bcaBinary));

            string redwoodPath = Path.Combine(_tkPath, redWood);
            bool rawbinaryAvailable = File.Exists(redwoodPath);
            if (!rawbinaryAvailable) errLogs.Append(string.Format("{0} not present;", redWood));

            // All five binaries must exist for IsBCADllAvailable to be true, and each missing one
            // is logged separately. For example, if only the second binary is missing, the flag
            // ends false and the log gains "redwood64.dll not present;".
            binaryAvailable &= rawbinaryAvailable;

            foreach (string dataProv in dataProvs)
            {
                // The three provider binaries are looked up in a "providers" subfolder of the
                // install directory, not in the directory itself.
                string dataProvPath = Path.Combine(_tkPath, @"providers", dataProv);
                rawbinaryAvailable = File.Exists(dataProvPath);
                if (!rawbinaryAvailable) errLogs.Append(string.Format("{0} not present;", dataProv));
                binaryAvailable &= rawbinaryAvailable;
            }

            
            

            checkList.IsBCADllAvailable = binaryAvailable;

              
            StringBuilder sbOldPath = new StringBuilder();
            sbOldPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            sbOldPath.Append(".old");
            // For a Windows folder at C:\Windows this tests for C:\Windows.old, a folder whose
            // presence is taken to mean Windows was upgraded.
            checkList.WasWindowsUpgrade = Directory.Exists(sbOldPath.ToString());

            checkList.ErrorLogs = errLogs.ToString();

            checkList.VaultValidationMessage = ValidateVault();

            return checkList;
        }

        /// <summary>
        /// A managed load that succeeds sets the available, load and dependency flags together;
        /// creating the named class then decides HasInitSucceeded. Only when the load fails are the
        /// file and its listed dependencies checked on disk, to narrow down the cause.
        /// </summary>
        private ServiceClientCheckList CheckClientAvailability()
        {
            ServiceClientCheckList checkList = new ServiceClientCheckList();

            string dllName = Properties.Resources.SDKAssemblyName;
            string dllPath = Path.Combine(_tkPath, dllName);

            StringBuilder errLogs = new StringBuilder(512);
            Assembly asm = null;
            try
            {
                asm = Assembly.LoadFile(dllPath);
                checkList.IsClientAvailable = true;
                checkList.HasLoadSucceeded = true;
                checkList.IsDependenciesAvailable = true;
            }
            catch (Exception ex)
            {
                errLogs.Append("asm load fail -" + ex.Message + ";");
            }
            if (checkList.HasLoadSucceeded)
            {
               // Passing true makes the type-name lookup ignore case. A null result, meaning no
               // matching type was found, is logged as a failed init rather than thrown.
               object oinstance= asm.CreateInstance(Properties.Resources.SDKClassName, true);
                if(oinstance!=null)
                {
                    checkList.HasInitSucceeded = true;
                }
                else
                {
                    errLogs.Append("Create instance failed " + Properties.Resources.SDKClassName + ";");
                }
                
            }
            else
            {
                checkList.IsClientAvailable = File.Exists(dllPath);
                if (checkList.IsClientAvailable)
                {
                    //Check dependencies
                    string deps = Properties.Resources.SDKAssemblyDependencies;
                    checkList.IsDependenciesAvailable = VerifyDependencies(deps,_tkPath, errLogs);
                }
            }
            if (checkList.IsClientAvailable)
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(dllPath);
                checkList.Version = fvi.FileVersion;
            }
            else
            {
                checkList.Version = "[File not found]";
            }

            checkList.ErrorLogs = errLogs.ToString();
            return checkList;
        }

        /// <summary>
        /// The library is loaded only to test it and is freed right away. On failure, the Win32
        /// error code is logged, the plugin file and the system runtime files are checked, and,
        /// when both are present, the load is tried again through the short 8.3 form of the path.
        /// </summary>
        private SFPluginCheckList CheckPluginAvailability()
        {
            SFPluginCheckList checkList = new SFPluginCheckList();
            string sfName = Properties.Resources.SFPluginName;
            string sfPath = Path.Combine(_tkPath,sfName);

            StringBuilder errLogs = new StringBuilder(512);
            IntPtr modulePtr = Win32Export.LoadLibrary(sfPath);
            if (modulePtr != IntPtr.Zero)
            {
                
                checkList.IsPluginAvailable = true;
                checkList.HasLoadSucceeded = true;
                Win32Export.FreeLibrary(modulePtr);
                 

            }
            else
            {
               int le = Win32Export.GetLastError();
               errLogs.Append("plugin failed-"+ le + ";");
               // The runtime check in the block below runs whether or not the plugin file exists.
               // The system dependencies are resolved against the system directory, not the
               // install directory.
               checkList.IsPluginAvailable = File.Exists(sfPath);
               {
                   //Check dependencies
                   string sysdeps = Properties.Resources.SystemDependencies;
                   checkList.IsRuntimeAvailable = VerifyDependencies(sysdeps,Environment.SystemDirectory, errLogs);
               }
               //try short path usage fall back for plugin 
               if (checkList.IsPluginAvailable && checkList.IsRuntimeAvailable)
               {
                   string shortPath= GetShortPath(sfPath);
                   IntPtr modulePtr2 = Win32Export.LoadLibrary(shortPath);
                   if (modulePtr2 != IntPtr.Zero)
                   {
                       checkList.HasShortPathLoadSucceeded = true;  
                       Win32Export.FreeLibrary(modulePtr2);
                   }
                   else
                   {
                        int le2 = Win32Export.GetLastError();
                        errLogs.Append("plugin shortpath failed-" + le2 + ";");
                        errLogs.Append(GetFileSizeString(sfPath) + ";");
                   }
               }
                
            }
            if (checkList.IsPluginAvailable)
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(sfPath);
                checkList.Version = fvi.FileVersion;
            }
            else
            {
                checkList.Version = "[File not found]";
            }

            checkList.ErrorLogs = errLogs.ToString();
            return checkList;
        }

        /// <summary>
        /// Takes a ";"-separated list of file names and skips empty items, so "a.dll;;b.dll" checks
        /// two files and an empty list returns true. Only missing files make the result false. A
        /// file that exists but fails both the managed probe and the native load is logged with its
        /// error code and size, yet still counts as present.
        /// </summary>
        private static bool VerifyDependencies(string dependencyNames, string path, StringBuilder logs)
        {
            string[] deps = dependencyNames.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            bool haveDeps = true;
            foreach (string dep in deps)
            {
                string fullPath = Path.Combine(path, dep);
                
                if (!File.Exists(fullPath))
                {
                    logs.Append(dep + " doesn't exist;");
                    haveDeps = false;
                     continue;
                }
                //Try Loading it as an assembly
                bool ldok = false;
                try
                {
                    // Succeeding here, or failing with FileLoadException, shows that the file is a
                    // managed assembly. Any other exception, such as the one raised for a native
                    // DLL, falls through to the native load below.
                    AssemblyName.GetAssemblyName(fullPath);
                    ldok = true;
                }
                catch (Exception ex)
                {
                    if (ex is FileLoadException)
                    {
                        ldok = true;
                    }
                        
                }
                if (!ldok)
                {
                    //try native dll load
                    IntPtr modulePtr = Win32Export.LoadLibrary(fullPath);
                    if (modulePtr != IntPtr.Zero)
                    {

                        Win32Export.FreeLibrary(modulePtr);
                    }
                    else
                    {

                        int le = Win32Export.GetLastError();
                        logs.Append(dep + " failed-" + le + ";");
                        logs.Append(GetFileSizeString(fullPath) + ";");
                    }
                }
            }
            return haveDeps;
        }

        /// <summary>
        /// Returns, for example, "size-204800", or "size-" followed by the exception message when
        /// the size can't be read, so that a log line is always produced.
        /// </summary>
        private static string GetFileSizeString(string path)
        {
            string retVal = "size-";
            try
            {
                retVal += new FileInfo(path).Length.ToString();
            }
            catch (Exception ex)
            {
                retVal += ex.Message;
            }
            return retVal;
        }
        /// <summary>
        /// The first call with no buffer asks GetShortPathName for the buffer size needed, and the
        /// second call fills the buffer. If the first call returns 0, the method returns an empty
        /// string.
        /// </summary>
        public static string GetShortPath(string path)
        {
            int length = Win32Export.GetShortPathName(path,null,0);
            var buffer = new StringBuilder(length);
            Win32Export.GetShortPathName(path, buffer, length);
            return buffer.ToString();
        }
        #region Validation
        /// <summary>
        /// Returns an empty string when validation reports success, the returned detail text when
        /// it reports failure, and "load_failed" when the call itself throws.
        /// </summary>
        private static string ValidateVault()
        {
            try
            {
                bool fSucess=false;
                string detailRet = TkVaultExport.Callvalidate(ref fSucess);
                return fSucess ? string.Empty : detailRet;
            }
            catch
            {
                return "load_failed";
            }
        }
#endregion
    }

}
