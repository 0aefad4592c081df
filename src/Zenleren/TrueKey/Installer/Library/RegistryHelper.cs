/*
 * RegistryHelper reads, creates, writes and deletes HKEY_LOCAL_MACHINE registry entries through
 * direct advapi32 calls, with each call choosing the 32-bit or 64-bit registry view explicitly.
 * GetRegValue is the common read path: it opens the key, grows its buffer until the value fits,
 * and converts the raw bytes according to the stored value type. Errors are logged and turned into
 * the caller's default value. The path, version and id getters build on it and fall back to folder
 * defaults computed once from special folders and Settings. The writers call CreateRegKey first,
 * because SetRegValue opens only keys that already exist, and they share the singleton instance
 * and its logger.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Zenleren.TrueKey.Installer.Library.Support;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Zenleren.TrueKey.Installer.Library
{
    public class RegistryHelper
    {
        private readonly Logger _logger = Logger.GetInstance();
        /// <summary>
        /// Stripping " (x86)" maps the 32-bit Program Files folder onto the 64-bit one. For
        /// example, "C:\Program Files (x86)" becomes "C:\Program Files", and InstallationFolder is
        /// then appended; a path without that suffix is left unchanged.
        /// </summary>
        private static readonly String DEFAULT_INSTALLATION_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", ""), Settings.Default.InstallationFolder);
        /// <summary>
        /// Unlike the neighbouring defaults, this one deliberately keeps the x86 common files
        /// folder and is not stripped. GetZenleRenInstallationPath returns it when the registry
        /// gives no usable path.
        /// </summary>
        private static readonly String DEFAULT_ZENLEREN_INSTALL_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"ZenleRen\Installer");
        /// <summary>
        /// Built the same way as DEFAULT_INSTALLATION_PATH, on the common files folder;
        /// GetUPDMGRInstallationPath falls back to it.
        /// </summary>
        private static readonly String DEFAULT_UPDMGR_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles).Replace(" (x86)", ""), @"ZenleRen\UPDMGR");
        private static readonly String DEFAULT_ProgramData_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Settings.Default.InstallationFolder);
        private static readonly String DEFAULT_LocalApplicationData_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Settings.Default.InstallationFolder);
        /// <summary>
        /// Default returned by GetPBInstallationPath; it uses the same " (x86)" stripping as the
        /// other Program Files defaults.
        /// </summary>
        private static readonly String DEFAULT_PBINSTALLATION_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", ""), Settings.Default.PBInstallationFolder);
        /// <summary>
        /// This file name is removed from the registered install dir in
        /// GetZenleRenInstallationPath. The value is used as a regex pattern, so its '.' matches
        /// any character.
        /// </summary>
        private static readonly String DEFAULT_COMMAND_NAME = "mcinst.exe";

        #region Constants

        /// <summary>
        /// The trailing backslash is part of the subkey path that GetPBInstallationPath passes to
        /// RegOpenKeyEx.
        /// </summary>
        private const String Keypath = "Software\\TrueKey\\InstallInfo\\";
        private const String HkeyLocalMachine = "HKEY_LOCAL_MACHINE";

        /// <summary>
        /// Used both as the lookup key in the parameter collection and as the registry value name
        /// it is copied to.
        /// </summary>
        private const String BACKEND_ENV = "env";

        ///Windows Constants
        /// <summary>
        /// Predefined Value of HKEY_CLASSES_ROOT
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
        /// <summary>
        /// Predefined Value of HKEY_CURRENT_USER
        /// </summary>
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
        /// <summary>
        /// Predefined Value of HKEY_LOCAL_MACHINE
        /// </summary>
        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        /// <summary>
        /// Predefined Value of HKEY_USERS
        /// </summary>
        private static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));
        /// <summary>
        /// Predefined Value of HKEY_PERFORMANCE_DATA
        /// </summary>
        private static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((int)0x80000004));
        /// <summary>
        /// Predefined Value of HKEY_CURRENT_CONFIG
        /// </summary>
        private static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005));
        /// <summary>
        /// Predefined Value of HKEY_DYN_DATA
        /// </summary>
        private static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((int)0x80000006));

        #endregion


        /// <summary>
        /// access rights
        /// </summary>
        [Flags]
        public enum RegSAM : int
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            /// <summary>
            /// The WOW64 flags choose which registry view a call sees: 32Key selects the 32-bit
            /// view and 64Key the 64-bit view. CreateRegKey combines exactly one of them with
            /// Write.
            /// </summary>
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            WOW64_Res = 0x0300,
            /// <summary>
            /// Read and Execute carry the same mask; Read matches the KEY_READ constant used by
            /// GetRegValue.
            /// </summary>
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        /// <summary>
        /// Options to be used when calling the RegCreateKeyEx function
        /// </summary>
        [Flags]
        public enum RegOption : int
        {
            /// <summary>
            /// CreateRegKey always passes NonVolatile, so keys it creates persist across restarts.
            /// </summary>
            NonVolatile = 0x0000,
            Volatile = 0x0001,
            CreateLink = 0x0002,
            BackupRestore = 0x0004,
            OpenLink = 0x0008
        }

        /// <summary>
        /// Sequential layout lets the class marshal as the native struct. CreateRegKey passes it
        /// with nLength 0 and a zero descriptor pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength = 0;
            public IntPtr lpSecurityDescriptor = new IntPtr();
            public int bInheritHandle = 0;
        }

        /// <summary>
        /// Disposition codes reported by RegCreateKeyEx; CreateRegKey receives one but treats both
        /// outcomes as success.
        /// </summary>
        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }

        /// <summary>
        /// Access masks passed to RegOpenKeyEx. The read and write paths each OR in exactly one
        /// WOW64 flag to choose the registry view.
        /// </summary>
        private const int
            KEY_READ = 0x20019,
            KEY_WRITE = 0x20006,
            KEY_QUERY_VALUE = 0x0001,
            KEY_SET_VALUE = 0x0002,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200;

        /// <summary>
        /// Type codes that RegQueryValueEx reports in lpType; GetRegValue switches on them to
        /// decide how to decode the buffer.
        /// </summary>
        private const int
            REG_NONE = 0,
            REG_SZ = 1,
            REG_EXPAND_SZ = 2,
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_DWORD_BIG_ENDIAN = 5,
            REG_LINK = 6,
            REG_MULTI_SZ = 7,
            REG_RESOURCE_LIST = 8,
            REG_FULL_RESOURCE_DESCRIPTOR = 9,
            REG_RESOURCE_REQUIREMENTS_LIST = 10,
            REG_QWORD = 11;

        /// <summary>
        /// Declared Unicode, so key names are passed as UTF-16.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx(
            IntPtr hKey,
            [In] string lpSubKey,
            Int32 ulOptions,
            Int32 samDesired,
            out IntPtr phkResult);

        /// <summary>
        /// Because of the Unicode charset, string data comes back as UTF-16, which is why
        /// GetRegValue decodes it with Encoding.Unicode.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        static extern Int32 RegQueryValueEx(
            IntPtr hKey,
            [In] string lpValueName,
            IntPtr lpReserved,
            out int lpType,
            [Out] byte[] lpData,
            ref int lpcbData);

        /// <summary>
        /// No CharSet is given, so the ANSI entry point is bound; this matches SetRegValue passing
        /// the name as LPStr and string data as ANSI bytes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Int32 RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPStr)] String lpValueName, Int32 Reserved, RegistryValueKind dwType, IntPtr lpData, Int32 cbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteKey(IntPtr hKey, string lpSubKey);

        /// <summary>
        /// The root key is given as a RegistryHive value; LocalMachine has the same numeric value
        /// as the HKEY_LOCAL_MACHINE handle above.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(RegistryHive hKey, string lpSubKey, Int32 Reserved, string lpClass, RegOption dwOptions, RegSAM samDesired, SECURITY_ATTRIBUTES lpSecurityAttributes, out IntPtr phkResult, out RegResult lpdwDisposition);

        [DllImport("advapi32.dll")]
        private static extern Int32 RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Shared instance handed out by GetInstance; the static Write methods go through it.
        /// </summary>
        private static readonly RegistryHelper Instance = new RegistryHelper();

        public static RegistryHelper GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Returns a byte array, int, long, string or string array depending on the stored type, or
        /// defaultValue when the value is missing or any step throws. The exception is logged
        /// rather than rethrown, so callers mostly see defaults instead of exceptions.
        /// </summary>
        public object GetRegValue(string keyPath, string value, object defaultValue, bool is32Bits = false)
        {
            Int32 err = 0;
            Int32 type;

            // A 65000-byte buffer is tried first; bufLen is both the capacity passed in and the
            // byte count the call writes back.
            Int32 dataLen = 65000;
            Int32 bufLen = dataLen;
            byte[] data = new byte[dataLen];

            IntPtr hKey = IntPtr.Zero;
            try
            {
                // Every open uses HKEY_LOCAL_MACHINE, so keyPath is relative to HKLM; is32Bits
                // only selects the view.
                if (is32Bits)
                {
                    err = RegOpenKeyEx(
                        HKEY_LOCAL_MACHINE,
                        keyPath,
                        0,
                        KEY_READ | KEY_WOW64_32KEY,
                        out hKey);
                }
                else
                {
                    err = RegOpenKeyEx(
                        HKEY_LOCAL_MACHINE,
                        keyPath,
                        0,
                        KEY_READ | KEY_WOW64_64KEY,
                        out hKey);
                }

                // A missing key also ends here, as a Win32Exception that the catch below turns
                // into defaultValue.
                if (err != 0)
                    throw new System.ComponentModel.Win32Exception(err);
                            
                // 234 means the buffer was too small. The buffer doubles and the query repeats,
                // e.g. 65000, then 130000, then 260000 bytes, until the data fits.
                while ((err = RegQueryValueEx(
                        hKey, 
                        value, 
                        IntPtr.Zero, 
                        out type, 
                        data,
                        ref bufLen)) == 234) // ERROR_MORE_DATA
                {
                    dataLen *= 2;
                    // bufLen must be reset each round, because the failed call replaced it with
                    // the size the value requires.
                    bufLen = dataLen;
                    data = new byte[dataLen];
                }

                // Code 2 means the value name does not exist in an open key; that case returns the
                // default without logging.
                if (err == 2) 
                    return defaultValue;

                if (err != 0)
                    throw new System.ComponentModel.Win32Exception(err);
                
                switch (type)
                {
                    case REG_NONE:
                    case REG_BINARY:
                        // Trims the buffer to the bytes actually returned, so a 5-byte binary
                        // value yields a 5-element array rather than 65000.
                        Array.Resize(ref data, bufLen);
                        return data;
                    
                    case REG_DWORD:
                        // Little-endian assembly; bytes 10 27 00 00 (hex) give 0x2710 = 10000,
                        // returned as a boxed int.
                        return data[0] | (data[1] << 8) | (data[2] << 16) | (data[3] << 24);
                    
                    case REG_DWORD_BIG_ENDIAN:
                        // Same bytes read in reverse order; 00 00 27 10 (hex) also give 10000.
                        return data[3] | (data[2] << 8) | (data[1] << 16) | (data[0] << 24);
                    
                    case REG_QWORD:
                        {
                            // Converting each half to uint before combining keeps a low half with
                            // its top bit set from sign-extending into the high half. Low FF FF FF
                            // FF with high 0 gives 4294967295, not -1.
                            uint low = (uint)(data[0] | (data[1] << 8) | (data[2] << 16) | (data[3] << 24));
                            uint high = (uint)(data[4] | (data[5] << 8) | (data[6] << 16) | (data[7] << 24));
                            return (long)((((ulong)high) << 32) | low);
                        }

                    case REG_SZ:
                        // bufLen counts bytes including the two-byte UTF-16 terminator. "ab" is
                        // stored as 6 bytes, and 4 are decoded.
                        return Encoding.Unicode.GetString(data, 0, bufLen - 2); // remove terminator
                    
                    case REG_EXPAND_SZ:
                        // %NAME% references are expanded against the current process environment
                        // before returning.
                        return Environment.ExpandEnvironmentVariables(Encoding.Unicode.GetString(data, 0, bufLen - 2)); // remove terminator
                    
                    case REG_MULTI_SZ:
                        {
                            List<String> strings = new List<String>();
                            // The packed form holds NUL-separated strings ending in an extra NUL.
                            // Decoding the full bufLen keeps every separator.
                            String packed = Encoding.Unicode.GetString(data, 0, bufLen);
                            int cur = 0;
                            int next = packed.IndexOf('\0', cur);
                            // The loop stops at the first empty entry. For "a\0bc\0\0": next=1
                            // gives "a", cur=2 and next=4 give "bc", then cur=5 equals next and
                            // the loop ends, returning {"a","bc"}. An empty string inside the list
                            // therefore ends parsing early.
                            while (next > cur)
                            {
                                strings.Add(packed.Substring(cur, next - cur));
                                cur = next + 1;
                                next = packed.IndexOf('\0', cur);
                            }
                            return strings.ToArray();
                        } 

                    // Other types, such as REG_LINK or resource lists, throw; the catch turns this
                    // into defaultValue.
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetRegValue - EXCEPTION: " + ex.Message);
                return defaultValue;
            }
            finally
            {
                // Runs after every return above, so the handle is closed on every path where the
                // open succeeded.
                if (hKey != IntPtr.Zero)
                    RegCloseKey(hKey);
            }          
        }

        /// <summary>
        /// A missing or unreadable value yields null, so callers test for null or empty before
        /// using the result.
        /// </summary>
        public object GetRegValue(string keyPath, string value, bool is32Bits = false)
        {
            return GetRegValue(keyPath, value, null, is32Bits);
        }

        /// <summary>
        /// Returns true only when both the open and the write succeed. The key must already exist,
        /// since it is opened with RegOpenKeyEx and not created, so CreateRegKey has to run first
        /// for new keys.
        /// </summary>
        public bool SetRegValue(string keyPath, string valName, object value, RegistryValueKind type, bool is32Bits = false)
        {
            IntPtr hKey = IntPtr.Zero;
            IntPtr valPtr = IntPtr.Zero;
            Int32 err;
            try
            {
                if (is32Bits)
                {
                    err = RegOpenKeyEx(
                        HKEY_LOCAL_MACHINE,
                        keyPath,
                        0,
                        KEY_WRITE | KEY_WOW64_32KEY,
                        out hKey);
                }
                else
                {
                    err = RegOpenKeyEx(
                        HKEY_LOCAL_MACHINE,
                        keyPath,
                        0,
                        KEY_WRITE | KEY_WOW64_64KEY,
                        out hKey);
                }

                // Failure to open is reported through the return value and the log, not by
                // throwing.
                if (err != 0)
                {
                    _logger.Error(String.Format("RegistryHelper::SetRegValue - Error opening registry key HKLM\\{0}: {1:x}, return code: {2}", keyPath, Marshal.GetLastWin32Error(), err));
                    return false;
                }

                // Only String, DWord and QWord are encoded. Any other kind leaves valPtr zero and
                // valSize 0, so zero bytes of data are passed for it.
                Int32 valSize = 0;
                switch (type)
                {
                    case RegistryValueKind.String:
                        {
                            // The size is in bytes of the ANSI copy plus its NUL: "abc" gives 4.
                            // This matches one byte per character.
                            valSize = ((String)value).Length + 1;
                            valPtr = Marshal.StringToHGlobalAnsi((String)value);
                        }
                        break;

                    case RegistryValueKind.DWord:
                        {
                            // value must be a boxed Int32; any other boxed type fails the unboxing
                            // cast, and the catch returns false.
                            valSize = Marshal.SizeOf(typeof(Int32));
                            valPtr = Marshal.AllocHGlobal(valSize);
                            Marshal.WriteInt32(valPtr, (Int32)value);
                        }
                        break;

                    case RegistryValueKind.QWord:
                        {
                            // value must be a boxed long for the unboxing cast; the 8 bytes are
                            // written in native order.
                            valSize = Marshal.SizeOf(typeof(long));
                            valPtr = Marshal.AllocHGlobal(valSize);
                            Marshal.WriteInt64(valPtr, (long)value);
                        }
                        break;
                }             

                err = RegSetValueEx(hKey, valName, 0, type, valPtr, valSize);
                if (err != 0)
                {
                    _logger.Error(String.Format("RegistryHelper::SetRegValue - Error writing value to '{0}\\{1}: 0x{2:x}, return code: {3}", keyPath, valName, Marshal.GetLastWin32Error(), err));
                    return false;
                }      
            }
            catch (Exception ex)
            {
                _logger.Error("ERROR setting reg:" + ex.Message);
                return false;
            }
            finally
            {
                if (hKey != IntPtr.Zero)
                    RegCloseKey(hKey);
                // FreeHGlobal does nothing for a zero pointer, so this is harmless on paths that
                // never allocated.
                Marshal.FreeHGlobal(valPtr);
            }
			return true;
        }

        /// <summary>
        /// RegCreateKeyEx also opens an existing key, so true means the key exists afterwards,
        /// whether new or not. The handle is closed right away because only the key's existence
        /// matters to the callers.
        /// </summary>
        public bool CreateRegKey(string regKeyName, bool is32Bits = false)
        {
            bool retVal = false;
            _logger.Info("CreateRegKey - regkey:" + regKeyName + " - is32bits:" + is32Bits);
            // Default attributes (nLength 0, no descriptor) leave the new key's security to its
            // parent.
            SECURITY_ATTRIBUTES securityAttributes = new SECURITY_ATTRIBUTES();
            try
            {

                IntPtr handle = new IntPtr(0);
                RegResult regResult = new RegResult();
                Int32 ret;

                if (is32Bits)
                {
                    ret = RegCreateKeyEx(RegistryHive.LocalMachine, regKeyName, 0, string.Empty, RegOption.NonVolatile,
                        RegSAM.WOW64_32Key | RegSAM.Write, securityAttributes, out handle, out regResult);
                }
                else
                {
                    ret = RegCreateKeyEx(RegistryHive.LocalMachine, regKeyName, 0, string.Empty, RegOption.NonVolatile,
                        RegSAM.WOW64_64Key | RegSAM.Write, securityAttributes, out handle, out regResult);
                }

                // Only success has a handle to close; on failure the native error code is logged
                // and false is returned.
                if (ret == 0)
                {
                    RegCloseKey(handle);
                    retVal = true;
                }
                else
                    _logger.Error("CreateRegKey - error creating registry:" + ret);
            }
            catch (Exception ex)
            {
                _logger.Error("CreateRegKey:" + ex.Message);
            }

            return retVal;
        }


        /// <summary>
        /// Deletes the subkey keyName under keyPath with RegDeleteKey, not a named value.
        /// RegDeleteKey removes only a key that has no subkeys of its own.
        /// </summary>
        public bool DeleteRegValue(string keyPath, string keyName, bool is32Bits = false)
        {
            bool retVal = false;
            _logger.Info("DeleteRegValue - regkey:" + keyPath + " - " + keyName + " - is32bits:" + is32Bits);
            try
            {
                IntPtr hKey;
                Int32 err;
                if (is32Bits)
                {
                    err = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                        0, KEY_WRITE | KEY_WOW64_32KEY, out hKey);
                }
                else
                {
                    err = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                        0, KEY_WRITE | KEY_WOW64_64KEY, out hKey);
                }

                if (err == 0)
                {
                    // The handle is closed before checking the delete result, so it is released
                    // whether the delete worked or not.
                    err = RegDeleteKey(hKey, keyName);
                    RegCloseKey(hKey);

                    if (err == 0)
                        retVal = true;
                    else
                        _logger.Error("DeleteRegValue - error deleting registry:" + err);

                }
                else
                    _logger.Error("DeleteRegValue - error opening registry:" + err);

            }
            catch (Exception ex)
            {

                _logger.Error("DeleteRegValue:" + ex.Message);
            }
            return retVal;
        }



        /// <summary>
        /// Copies installer parameters into two HKLM keys in the 64-bit view, creating each key
        /// first. Most entries are written only when present and non-empty. The results of
        /// SetRegValue are ignored, so a failed write shows up only in the log.
        /// </summary>
        public static void WriteConfigurationParamsIntoTheRegistry(NameValueCollection paramsCollection)
        {
            RegistryHelper instance = Zenleren.TrueKey.Installer.Library.RegistryHelper.GetInstance();
            // If the key cannot be created, the whole Params block is skipped, but the second key
            // is still attempted.
            if (instance.CreateRegKey(@"SOFTWARE\TrueKey\Params", false))
            {
                if (!String.IsNullOrEmpty(paramsCollection[@"HnC"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"HnC", paramsCollection[@"HnC"], RegistryValueKind.String);
                }
                if (!String.IsNullOrEmpty(paramsCollection[@"branding_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"BrandingId", paramsCollection[@"branding_id"], RegistryValueKind.String);

                }
                // AffId has no emptiness check. When affiliate_id is absent, SetRegValue receives
                // null, logs an error from the string cast and returns false.
                instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"AffId", paramsCollection[@"affiliate_id"], RegistryValueKind.String);

				
                if (!String.IsNullOrEmpty(paramsCollection[@"provision_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"ProvisionId", paramsCollection[@"provision_id"], RegistryValueKind.String);
                }
                if (!String.IsNullOrEmpty(paramsCollection[@"campaign_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"CampaignId", paramsCollection[@"campaign_id"], RegistryValueKind.String);
                }

                if (!String.IsNullOrEmpty(paramsCollection[@"distinct_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"DistinctId", paramsCollection[@"distinct_id"], RegistryValueKind.String);
                }
                if (!String.IsNullOrEmpty(paramsCollection[@"p"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"p", paramsCollection[@"p"], RegistryValueKind.String);
                }

                if (!String.IsNullOrEmpty(paramsCollection[@"promo_code"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"PromoCode", paramsCollection[@"promo_code"], RegistryValueKind.String);
                }

                if (!String.IsNullOrEmpty(paramsCollection[@"product_key"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"product_key", paramsCollection[@"product_key"], RegistryValueKind.String);
                }

                if (!String.IsNullOrEmpty(paramsCollection[@"install_source"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"installsource", paramsCollection[@"install_source"], RegistryValueKind.String);
                }

                if (!String.IsNullOrEmpty(paramsCollection[@"enroll_source"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", @"enrollsource", paramsCollection[@"enroll_source"], RegistryValueKind.String);

                }

                if (!String.IsNullOrEmpty(paramsCollection[BACKEND_ENV]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\Params", BACKEND_ENV, paramsCollection[BACKEND_ENV], RegistryValueKind.String);
                }
            }


            // Several values written here under different names mirror Params entries: distinct_id
            // becomes InstallId, p becomes NetworkId and affiliate_id becomes AffiliateId.
            // GetInstallId reads InstallId back from this key.
            if (instance.CreateRegKey(@"SOFTWARE\LorviTo\True Key", false))
            {
                // Both redirect values are written unconditionally, so an absent flag goes through
                // the same null handling as AffId above.
                instance.SetRegValue(@"SOFTWARE\LorviTo\True Key", @"RedirectTrueKeyPath", paramsCollection.Get("_inst_flag_redirect_path"), RegistryValueKind.String);
                instance.SetRegValue(@"SOFTWARE\LorviTo\True Key", @"RedirectBrowser", paramsCollection.Get("_inst_flag_redirect_browser"), RegistryValueKind.String);
                if (!String.IsNullOrEmpty(paramsCollection[@"distinct_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\LorviTo\True Key", @"InstallId", paramsCollection[@"distinct_id"], RegistryValueKind.String);
                }
                if (!String.IsNullOrEmpty(paramsCollection[@"p"]))
                {
                    instance.SetRegValue(@"SOFTWARE\LorviTo\True Key", @"NetworkId", paramsCollection[@"p"], RegistryValueKind.String);
                }
                if (!String.IsNullOrEmpty(paramsCollection[@"affiliate_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\LorviTo\True Key", @"AffiliateId", paramsCollection[@"affiliate_id"], RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Writes a smaller subset (affiliate id, distinct id, backend environment) into the
        /// PreInstall key, in the 64-bit view.
        /// </summary>
        public static void WriteConfigurationPreInstallIntoTheRegistry(NameValueCollection paramsCollection)
        {
            RegistryHelper instance = Zenleren.TrueKey.Installer.Library.RegistryHelper.GetInstance();
            if (instance.CreateRegKey(@"SOFTWARE\TrueKey\PreInstall", false))
            {
                instance.SetRegValue(@"SOFTWARE\TrueKey\PreInstall", @"AffId", paramsCollection[@"affiliate_id"], RegistryValueKind.String);
                
                if (!String.IsNullOrEmpty(paramsCollection[@"distinct_id"]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\PreInstall", @"DistinctId", paramsCollection[@"distinct_id"], RegistryValueKind.String);
                }

                if (!String.IsNullOrEmpty(paramsCollection[BACKEND_ENV]))
                {
                    instance.SetRegValue(@"SOFTWARE\TrueKey\PreInstall", BACKEND_ENV, paramsCollection[BACKEND_ENV], RegistryValueKind.String);
                }
            }
        }

        public String GetAppVersionValue()
        {
            String appVersion;
            try
            {
                string subKey = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistryInstallInfoSubPath;
                // A missing value gives null, not "0.0.0"; the fallback applies only when
                // something throws, such as a non-string value failing the cast.
                appVersion = (string)GetRegValue(subKey, @"InstalledVersion");
            }
            catch (Exception exception)
            {
                appVersion = "0.0.0";
                _logger.Error("RegistryHelper::GetAppVersionValue::Exception received: " + exception.Message);
            }
            return appVersion;
        }

        public String GetInstallationPath()
        {
            String path;
            try
            {
                string subKey = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistryInstallInfoSubPath;
                // The 64-bit view is read; a missing or empty value becomes
                // DEFAULT_INSTALLATION_PATH.
                path = (string)GetRegValue(subKey, Settings.Default.InstallDirKey);

                if (string.IsNullOrEmpty(path)) 
                {
                    path = DEFAULT_INSTALLATION_PATH;
                }
            }
            catch (Exception exception)
            {
                path = DEFAULT_INSTALLATION_PATH;
                _logger.Error("RegistryHelper::GetInstallationPath::Exception received: " + exception.Message);
            }
            return path;
        }

        public String GetZenleRenInstallationPath()
        {
            string path = string.Empty;
            try
            {
                _logger.Info("RegistryHelper::GetZenleRenInstallationPath::Entering...");
                string subKey = @"SOFTWARE\ZenleRen\McInst\InstallSettings";
                // Read from the 32-bit view; the stored value can be a full path to the
                // executable.
                path = (string)GetRegValue(subKey, @"Install Dir", true);

                if (string.IsNullOrEmpty(path))
                {
                    _logger.Debug("RegistryHelper::GetZenleRenInstallationPath::Path empty");
                    path = DEFAULT_ZENLEREN_INSTALL_PATH;
                    _logger.Debug("RegistryHelper::GetZenleRenInstallationPath::Path Default Path");
                }
                else
                {
                    // Removes DEFAULT_COMMAND_NAME case-insensitively, treated as a regex.
                    // "C:\Dir\McInst.exe" becomes "C:\Dir\".
                    string replace = Regex.Replace(path, DEFAULT_COMMAND_NAME, string.Empty, RegexOptions.IgnoreCase);
                    // A shorter result means something was removed; one more character is then
                    // dropped, turning "C:\Dir\" into "C:\Dir". A path without the file name
                    // passes through unchanged.
                    if (path.Length > replace.Length)
                        replace = replace.Substring(0, replace.Length - 1); //remove the '\' at the end
                    path = replace;

                    _logger.Debug("RegistryHelper::GetZenleRenInstallationPath::Path read: " + path);
                }
            }
            catch (Exception exception)
            {
                _logger.Error("RegistryHelper::GetZenleRenInstallationPath::Exception received: " + exception.Message);
                path = DEFAULT_ZENLEREN_INSTALL_PATH;
            }
            return path;
        }

        public String GetPBInstallationPath()
        {
            string path = string.Empty;
            try
            {
                _logger.Info("RegistryHelper::GetPBInstallationPath::Entering...");
                string subKey = Keypath;
                // The default is passed straight into GetRegValue, so a missing value already
                // yields it. The emptiness check below covers a stored empty string.
                path = (string) GetRegValue(subKey, @"PBInstallDir", DEFAULT_PBINSTALLATION_PATH);

                if (string.IsNullOrEmpty(path))
                {
                    _logger.Debug("RegistryHelper::GetPBInstallationPath::Path empty");
                    path = DEFAULT_PBINSTALLATION_PATH;
                    _logger.Debug("RegistryHelper::GetPBInstallationPath::Path Default Path");
                }
            }
            catch (Exception exception)
            {
                path = DEFAULT_PBINSTALLATION_PATH;
                _logger.Error("RegistryHelper::GetPBInstallationPath::Exception received: " + exception.Message);
            }
            return path;
        }

        /// <summary>
        /// Builds "major.minor" from the two DWORD values when the major number exists, e.g. 10 and
        /// 0 give "10.0". A missing major value reads as the default 0 and falls back to the
        /// CurrentVersion string.
        /// </summary>
        public string GetCurrentWindowsVersion()
        {
            string currentVersion = string.Empty;

            var currentMajorVersion = (int)GetRegValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 0);

            if (currentMajorVersion != 0)
            {
                var currentMinorVersion = (int) GetRegValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0);
                
                currentVersion = currentMajorVersion + "." + currentMinorVersion;
            }
            else
            {
                currentVersion = (string)GetRegValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion");
            }

            return currentVersion;
        }

        /// <summary>
        /// Obtain current user's install id from registry
        /// </summary>
        /// <returns></returns>
        public string GetInstallId()
        {
            string installId = string.Empty;

            try
            {
                _logger.Info("RegistryHelper::GetInstallId::Entering...");
                // Reads the InstallId value that WriteConfigurationParamsIntoTheRegistry copies
                // from distinct_id. A missing value yields null rather than the empty string set
                // above.
                installId = (string)GetRegValue(@"SOFTWARE\LorviTo\True Key", @"InstallId");
            }
            catch (Exception exception)
            {
                _logger.Error("RegistryHelper::GetInstallId::Exception received: " + exception.Message);
            }
            _logger.Debug("RegistryHelper::GetInstallId returns: " + installId);
            return installId;
        }

        public string GetCurrentWindowsBuild()
        {
            // Returns the build string, or "0" when the value cannot be read.
            return (string)GetRegValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuild", "0");
        }

        public String GetUPDMGRInstallationPath()
        {
            string path = string.Empty;
            try
            {
                _logger.Info("RegistryHelper::GetUPDMGRInstallationPath::Entering...");
                string subKey = @"SOFTWARE\ZenleRen\UPDMGR\InstallSettings";
                // Read from the 32-bit view, with DEFAULT_UPDMGR_PATH as the default for a missing
                // value or any read error.
                path = (string)GetRegValue(subKey, @"Install Dir", DEFAULT_UPDMGR_PATH, true);

                if (string.IsNullOrEmpty(path))
                {
                    _logger.Debug("RegistryHelper::GetUPDMGRInstallationPath::Path empty");
                    path = DEFAULT_UPDMGR_PATH;
                    _logger.Debug("RegistryHelper::GetUPDMGRInstallationPath::Path Default Path");
                }
            }
            catch (Exception exception)
            {
                path = DEFAULT_UPDMGR_PATH;
                _logger.Error("RegistryHelper::GetUPDMGRInstallationPath::Exception received: " + exception.Message);

               
            }
            return path;
        }

        /// <summary>
        /// Returns the ProgramData folder for the installation folder. If that directory does not
        /// exist, it falls back to DEFAULT_ProgramData_PATH.
        /// </summary>
        private string GetProgramDataPath() {
           var modulePath = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData),
                    Settings.Default.InstallationFolder);

            if (!Directory.Exists(modulePath)) {
                modulePath = DEFAULT_ProgramData_PATH;
            }
            return modulePath;
        }

        public void SetAffId(String affId)
        {
            _logger.Info("RegistryHelper::SetAffId: " + affId);
            
            if (!String.IsNullOrEmpty(affId))
            {
                // Written as a string to the 32-bit view under the cache path plus application id.
                // SetRegValue only opens keys, so this key must already exist for the write to
                // succeed.
                bool result = SetRegValue(Settings.Default.CspCachePath + Settings.Default.ApplicationID, Settings.Default.AffIDKeyName, affId, RegistryValueKind.String, true);
                _logger.Debug("RegistryHelper::SetAffId -  Result: " + result);
            }
            else
            {
                _logger.Error("RegistryHelper::SetAffId -  AffId is empty");
            }
        }

        /// <summary>
        /// Reads back the value SetAffId writes and accepts it only if it is all digits. "12345" is
        /// returned, while "", "12a" or a missing value fall back to Settings.Default.DefaultAffId.
        /// </summary>
        public String GetAffIDFromRegistry()
        {
            String affId = Settings.Default.DefaultAffId;
            object rtnObj = GetRegValue(Settings.Default.CspCachePath + Settings.Default.ApplicationID, Settings.Default.AffIDKeyName, true);

            var strAffId = rtnObj != null ? (string)rtnObj : null;

            if (!string.IsNullOrEmpty(strAffId) && Regex.IsMatch(strAffId, @"^\d+$"))
            {
                affId = strAffId;
            }

            return affId;
        }

        /// <summary>
        /// Only logs; no registry access happens here.
        /// </summary>
        public void SetIECompatible()
        {
            _logger.Info("RegistryHelper::SetAffIdSetIECompatible");
        }

        /// <summary>
        /// Read IsRestartingPending from registry
        /// </summary>
        /// <returns></returns>
        public bool IsRestartingPendingValue()
        {
            _logger.Info("RegistryHelper::IsRestartingPendingValue");
            var isRestartPending = false;
            try
            {
                string regPath = @"SOFTWARE\ZenleRen\Volatile\TrueKeyClass";
                object restartPending = GetRegValue(regPath, @"IsRestartPending");
                if (restartPending != null)
                {
                    // Only a stored DWORD of 1 counts as pending. Other numbers give false, and a
                    // non-integer value makes the cast throw, which is swallowed and also gives
                    // false.
                    isRestartPending = (int)restartPending == 1;
                }
            }
            catch (Exception)
            {
                //Not important so error is supress.
            }
            return isRestartPending;
        }

        /// <summary>
        /// Check if .Net Framework 4.5 is installed
        /// </summary>
        /// <returns></returns>
        public bool IsNetFramework4_5Installed()
        {
            _logger.Info("RegistryHelper::IsNetFramework4_5Installed");
            var isInstalled = false;
            try
            {
                string regPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
                // Read from the 64-bit view; a missing Release value leaves the result false.
                object value = GetRegValue(regPath, @"Release");
                if (value != null)
                {
                    isInstalled = (int)value >= 378389;    // value greater than or equal to 378389 is .Net 4.5 and above
                }
            }
            catch (Exception e)
            {
                _logger.Error("IsNetFramework4_5Installed  ERROR" + e);
            }
            return isInstalled;
        }

        public string GetTrueKeyVersion()
        {
            var trueKeyVersion = "0.0.0.0";
            try
            {
                _logger.Info("RegistryHelper::GetTrueKeyVersion::Entering...");
                string regPath = Settings.Default.WinRegistryYapClientPath + Settings.Default.WinRegistryInstallInfoSubPath;
                object installedVersionObj = Environment.Is64BitOperatingSystem ? GetRegValue(regPath, @"InstalledVersion") :
                    GetRegValue(regPath, @"InstalledVersion", true);
                if (installedVersionObj != null)
                {
                    trueKeyVersion = (string)installedVersionObj;
                }
            }
            catch (Exception)
            {
                //Not important so error is supress.
            }
            return trueKeyVersion;
        }

        public string GetCurrentINFName()
        {
            var name = string.Empty;
            try
            {
                string regPath = @"SOFTWARE\TrueKey\Settings";
                // Same view selection as GetTrueKeyVersion; a missing value leaves the empty
                // string.
                object currentINFNameObj = Environment.Is64BitOperatingSystem ? GetRegValue(regPath, @"CurrentINFName") :
                    GetRegValue(regPath, @"CurrentINFName", true);
                if (currentINFNameObj != null)
                {
                    name = (string)currentINFNameObj;
                }
            }
            catch (Exception)
            {
                //Not important so error is supress.
            }
            return name;
        }
    }

}
