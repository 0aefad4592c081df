/*
 * Builds installer telemetry events and sends them to the endpoint in
 * Settings.Default.MixPanelUrl. The constructor fills one shared MixPanelInfo with device and
 * install properties, then overlays the parameters passed in by the stub. The Post overloads
 * change that shared info, so any property they add is sent again with every later event. The
 * PostNotAppend overloads put per-event properties on a separate MixPanelInfo built from the
 * shared one. PostTelemetry turns the event into JSON, Base64-encodes it and sends it as an HTTP
 * GET. PostStartedExecutable should be called first, because every elapsed-time property is
 * measured from the start time it records.
 */
using System;
using System.Collections.Generic;
using Zenleren.TrueKey.Installer.Library.Support;
using System.Web.Script.Serialization;
using System.Net;
using System.Text;
using System.IO;
using System.Management;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Zenleren.TrueKey.Installer.Library;
using System.Reflection;
using System.Web;

namespace Zenleren.TrueKey.Installer.Library.MixPanel
{
    /// <summary>
    /// Each instance keeps its own MixPanelInfo, and every Post overload overwrites that object's
    /// Event name before sending.
    /// </summary>
    public class MixPanelHelper
    {
        /// <summary>
        /// Read once, when the class is first used. Each event's Base64 payload is appended
        /// directly to this string, so the configured value must end with the query parameter that
        /// takes the data.
        /// </summary>
        private static readonly string mixPanel_url = Settings.Default.MixPanelUrl;
        private MixPanelInfo mMixPanelInfo;
        string sAppVersion = string.Empty;
        /// <summary>
        /// Offset of the installer start from the Unix epoch, set by PostStartedExecutable. It
        /// stays TimeSpan.Zero until that call.
        /// </summary>
        private TimeSpan startTime;

        JavaScriptSerializer json = new JavaScriptSerializer();
        Logger logger;
        /// <summary>
        /// Client id sent as property p. It falls back to Settings.Default.DefaultClientID when the
        /// stub passes no p or an empty one.
        /// </summary>
        string sP;
        /// <summary>
        /// Either the stub's distinct_id or "INST:" followed by a new hyphenated GUID. The same
        /// value is also sent as d_id and installation_id.
        /// </summary>
        string sDistinct_id;
        NameValueCollection paramsCollection;

        #region Constructor

        /// <summary>
        /// ParamsCollection must not be null, because it is indexed straight away. sP and
        /// sDistinct_id are set before GetDefaultMixPanelInfo, which copies them into the
        /// properties. SetInjectedParams runs last, so a stub value for any key that has a default
        /// (for example p, distinct_id or campaign_id) replaces that default.
        /// </summary>
        public MixPanelHelper(NameValueCollection ParamsCollection)
        {
            logger = Logger.GetInstance();
            this.mMixPanelInfo = new MixPanelInfo();

            this.ParamsCollection = ParamsCollection;

            if (string.IsNullOrEmpty(ParamsCollection["p"]))
            {
                this.sP = Settings.Default.DefaultClientID;
            }
            else
            {
                // assign the p 
                this.sP = ParamsCollection["p"];
            }

            if (string.IsNullOrEmpty(ParamsCollection["distinct_id"]))
            {
                Guid guid = Guid.NewGuid();
                this.sDistinct_id = "INST:" + guid.ToString();
            }
            else
            {
                // assign the distinct_id 
                this.sDistinct_id = ParamsCollection["distinct_id"];
            }

            // Copy the default values in the new structure 
            this.GetDefaultMixPanelInfo(ref this.mMixPanelInfo);

            // Inject the values received from the stub ParamsCollection array 
            this.SetInjectedParams(ref this.mMixPanelInfo, this.ParamsCollection);
        }

        #endregion Constructor

        public NameValueCollection ParamsCollection
        {
            get { return paramsCollection; }
            set { paramsCollection = value; }
        }

        /// <summary>
        /// Adds or replaces each key in the shared properties, so every later event carries it. A
        /// null collection is ignored.
        /// </summary>
        public void AddProperties(NameValueCollection properties)
        {
            if ((null != properties) && (null != mMixPanelInfo))
            {
                foreach (string pKey in properties.AllKeys)
                {
                    this.setPropertyInDictionary(mMixPanelInfo.Properties, pKey, properties[pKey]);
                }
            }
        }

        public void WriteParamsInRegistry()
        {
            RegistryHelper.WriteConfigurationParamsIntoTheRegistry(this.ParamsCollection);
        }

        public void WritePreInstallInRegistry()
        {
            RegistryHelper.WriteConfigurationPreInstallIntoTheRegistry(this.ParamsCollection);
        }

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so a caller's changes appear in later
        /// events. A new empty dictionary is returned only when the shared info or its Properties
        /// is null.
        /// </summary>
        public Dictionary<string, object> GetMixPanelProperties()
        {
            Dictionary<string, object> dict;

            dict = new Dictionary<string, object>();

            if (null != this.mMixPanelInfo && null != mMixPanelInfo.Properties)
            {
                dict = mMixPanelInfo.Properties;
            }
            return dict;
        }

        /// <summary>
        /// Set Install params received from stub
        /// </summary>
        /// <param name="defaultMPI"></param>
        /// <param name="ParamsCollection"></param>
        /// <returns></returns>
        private Boolean SetInjectedParams(ref MixPanelInfo defaultMPI, NameValueCollection ParamsCollection)
        {
            bool bret = true;
            foreach (string key in ParamsCollection.AllKeys)
            {
                // HnC and product_key are kept out of the telemetry properties. Every other stub
                // key, with its value, adds or overwrites a property.
                if ((key != "HnC") && (key != "product_key"))
                {
                    setPropertyInDictionary(defaultMPI.Properties, key, ParamsCollection[key]);
                }
            }
            return bret;
        }

        /// <summary>
        /// Sets the shared Event name and sends it together with every property accumulated so far.
        /// </summary>
        public void Post(string EventName)
        {
            mMixPanelInfo.Event = EventName;
            PostTelemetry(mMixPanelInfo);
        }

        /// <summary>
        /// Adds or replaces one entry, and null values are stored as they are. Any exception, such
        /// as one from a null key or a null dictionary, is logged and swallowed, so the caller
        /// carries on.
        /// </summary>
        private void setPropertyInDictionary(Dictionary<string, object> dict, string newProperty, object newPropertyValue)
        {
            try
            {
                if (dict.ContainsKey(newProperty))
                {
                    dict[newProperty] = newPropertyValue;
                }
                else
                {
                    dict.Add(newProperty, newPropertyValue);
                }
            }
            catch (Exception e)
            {
                logger.Error("setPropertyInDictionary - newProperty:" + newProperty + " - value:" + newPropertyValue + " -Except:" + e.Message);
            }
        }

        // called when you want to 
        // copy or append the entries from one 
        // dictionary to the other - no need for if checks 
        private void setDictInDictionary(Dictionary<string, object> dictTarget, Dictionary<string, object> dictSource)
        {
            // If an exception is thrown partway through, the pairs already copied stay in the
            // target. A null source throws, and the exception is only logged.
            try
            {
                foreach (KeyValuePair<string, object> pair in dictSource)
                {
                    if (dictTarget.ContainsKey(pair.Key))
                    {
                        dictTarget[pair.Key] = pair.Value;
                    }
                    else
                    {
                        dictTarget.Add(pair.Key, pair.Value);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("setDictInDictionary - Except:" + e.Message);
            }
        }

        /// <summary>
        /// Writes the event name and extra property to a separate MixPanelInfo built from the
        /// shared one. mMixPanelInfo itself is never assigned here, unlike in Post.
        /// </summary>
        public void PostNotAppend(string EventName, string newProperty, object newPropertyValue)
        {
            MixPanelInfo newMixPanelInfo = new MixPanelInfo(mMixPanelInfo);
            newMixPanelInfo.Event = EventName;
            setPropertyInDictionary(newMixPanelInfo.Properties, newProperty, newPropertyValue);
            PostTelemetry(newMixPanelInfo);
        }

        /// <summary>
        /// Same as the single-property form, but merges a whole dictionary. Keys in
        /// PropertiesDictionary override same-named shared ones for this event only.
        /// </summary>
        public void PostNotAppend(string EventName, Dictionary<string, object> PropertiesDictionary)
        {
            MixPanelInfo newMixPanelInfo = new MixPanelInfo(mMixPanelInfo);
            newMixPanelInfo.Event = EventName;
            setDictInDictionary(newMixPanelInfo.Properties, PropertiesDictionary);
            PostTelemetry(newMixPanelInfo);
        }

        /// <summary>
        /// The property stays in the shared dictionary and is sent again with every later Post or
        /// PostNotAppend.
        /// </summary>
        public void Post(string EventName, string newProperty, object newPropertyValue)
        {
            mMixPanelInfo.Event = EventName;
            setPropertyInDictionary(mMixPanelInfo.Properties, newProperty, newPropertyValue);
            PostTelemetry(mMixPanelInfo);
        }

        public void Post(string EventName, Dictionary<string, object> PropertiesDictionary)
        {
            mMixPanelInfo.Event = EventName;
            setDictInDictionary(mMixPanelInfo.Properties, PropertiesDictionary);
            PostTelemetry(mMixPanelInfo);
        }

        private string Serialize(MixPanelInfo mixPanelInfo)
        {
            string sSerialized = string.Empty;

            try
            {
                // Produces {"properties":{...},"event": "Name"}. Only Properties goes through
                // JavaScriptSerializer; the event name is placed between quotes exactly as given.
                // If an exception is thrown, it is logged and the partly built string is returned.
                sSerialized = "{";
                sSerialized += "\"properties\":";
                sSerialized += this.json.Serialize(mixPanelInfo.Properties);
                sSerialized += ",";
                sSerialized += "\"event\": \"" + mixPanelInfo.Event + "\"";
                sSerialized += "}";
            }
            catch (Exception e)
            {
                logger.Error("MixPanel Serialization Exception:" + e.Message);
            }

            return sSerialized;
        }

        private void PostTelemetry(MixPanelInfo mixPanelInfo)
        {
            // Errors from building, encoding or sending are logged here instead of being thrown to
            // the Post caller.
            try
            {
                string sSerialized = Serialize(mixPanelInfo);

                logger.Debug("MixPanel PostTelemetry json:" + sSerialized);

                // The JSON is turned into ASCII bytes and then Base64. For example, the text {}
                // becomes bytes 7B 7D, then "e30=", and that is appended to mixPanel_url.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(sSerialized);
                string sencodedData = System.Convert.ToBase64String(data);

                NotSignedCloudGet(mixPanel_url + sencodedData);
            }
            catch (Exception e)
            {
                logger.Error("MixPanel PostTelemetry Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Sends a GET with the process's default credentials, following at most 4 redirects and
        /// accepting at most 4 KB of response headers. The body stream is opened but never read,
        /// and the response and reader are closed in finally. Any error, including a non-success
        /// HTTP status (which GetResponse throws as a WebException), is logged. PostTelemetry
        /// ignores the return value.
        /// </summary>
        private Boolean NotSignedCloudGet(string requestUri)
        {
            Boolean bRet = false;
            HttpWebResponse response = null;
            StreamReader reader = null;

            logger.Debug("MixPanel NotSignedCloudGet requestUri:" + requestUri);

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);
                request.MaximumAutomaticRedirections = 4;
                request.MaximumResponseHeadersLength = 4;

                request.Credentials = CredentialCache.DefaultCredentials;
                response = (HttpWebResponse)request.GetResponse();
                Stream receiveStream = response.GetResponseStream();
                reader = new StreamReader(receiveStream, Encoding.UTF8);

            }
            catch (Exception e)
            {
                logger.Error("MixPanel NotSignedCloudGet:" + e.Message);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return bRet;
        }

        private string getToken()
        {
            string sToken = "YOUR_TRACKING_TOKEN";
            string sDEVToken = "YOUR_DEV_TRACKING_TOKEN";
            string sFileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            // The development token is chosen when the running executable's full path contains
            // "_DEV." after its first character, for example a path ending in Setup_DEV.exe.
            // Otherwise the regular token is used.
            if (sFileName.IndexOf("_DEV.") > 0)
            {
                sToken = sDEVToken;
                logger.Debug("current fileName:" + sFileName + " is DEV, so use the DEV token");
            }

            return sToken;
        }

        /// <summary>
        /// Returns an empty string when RegistryHelper.GetInstance gives null. Callers add
        /// app_version only when the result is non-empty.
        /// </summary>
        private string GetAppVersion()
        {
            string sRet = string.Empty;

            RegistryHelper reghlp = RegistryHelper.GetInstance();

            if (null != reghlp)
            {
                sRet = reghlp.GetTrueKeyVersion();
            }

            return sRet;
        }

        private string GetAssemblyFileversion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Sets the base properties every event starts with. It relies on sP and sDistinct_id being
        /// set already, and SetInjectedParams may override its values afterwards.
        /// </summary>
        private Boolean GetDefaultMixPanelInfo(ref MixPanelInfo defaultMPI)
        {
            Boolean br = false;

            this.setPropertyInDictionary(defaultMPI.Properties, "context", "installer");

            string sToken = this.getToken();
            this.setPropertyInDictionary(defaultMPI.Properties, "token", sToken);
            this.setPropertyInDictionary(defaultMPI.Properties, "distinct_id", sDistinct_id);
            this.setPropertyInDictionary(defaultMPI.Properties, "d_id", sDistinct_id);
            this.setPropertyInDictionary(defaultMPI.Properties, @"p", sP);

            this.setPropertyInDictionary(defaultMPI.Properties, "installation_id", sDistinct_id);
            this.setPropertyInDictionary(defaultMPI.Properties, "device_form_factor", "desktop");
            this.setPropertyInDictionary(defaultMPI.Properties, "os_name", "Windows");

            // affiliate_id is stored even when the stub omitted it, with a null value. campaign_id
            // instead falls back to an empty string.
            this.setPropertyInDictionary(defaultMPI.Properties, "affiliate_id", this.ParamsCollection["affiliate_id"]);
            if (!string.IsNullOrEmpty(this.ParamsCollection["campaign_id"]))
            {
                this.setPropertyInDictionary(defaultMPI.Properties, "campaign_id", this.ParamsCollection["campaign_id"]);
            }
            else
            {
                this.setPropertyInDictionary(defaultMPI.Properties, "campaign_id", "");
            }

            string sWinBuild = RegistryHelper.GetInstance().GetCurrentWindowsBuild();
            this.setPropertyInDictionary(defaultMPI.Properties, "windows_build_number", sWinBuild);
            this.setPropertyInDictionary(defaultMPI.Properties, "os_version", Environment.OSVersion.Version.ToString());

            if (Environment.Is64BitOperatingSystem)
            {
                this.setPropertyInDictionary(defaultMPI.Properties, "os_bitness", "64");
            }
            else
            {
                this.setPropertyInDictionary(defaultMPI.Properties, "os_bitness", "32");
            }

            string installerVersion = GetAssemblyFileversion();
            this.setPropertyInDictionary(defaultMPI.Properties, "stub_installer_version", installerVersion);

            return br;
        }

        /// <summary>
        /// Both now and startTSTime are offsets from the Unix epoch, so their difference is the
        /// elapsed time. For example, a start at 1000.000 s and a current time of 1002.500 s give
        /// 2500 ms.
        /// </summary>
        private int getDeltaT(TimeSpan startTSTime)
        {
            TimeSpan ts = (DateTime.UtcNow - this.getUTCTimeBase());
            TimeSpan delta = ts - startTSTime;

            return (int)delta.TotalMilliseconds;
        }

        /// <summary>
        /// Requires PostStartedExecutable to have run. Otherwise startTime is zero and the result
        /// is measured from the epoch itself.
        /// </summary>
        private int getMsFromStart()
        {
            // (current time) - (start time)
            return getDeltaT(this.startTime);
        }

        public void PostStartedExecutable()
        {
            // Sets the reference point for every time_elapsed_since_start_event.
            this.startTime = DateTime.UtcNow - getUTCTimeBase();

            // The cast drops the fraction, so 1000.9 s is sent as 1000.
            int iStartSeconds = (int)this.startTime.TotalSeconds;

            // Sent through Post, so installer_time_of_start_event stays in the shared properties
            // and goes out with all later events.
            this.Post("Started installer executable", "installer_time_of_start_event", iStartSeconds);
        }

        public void PostStartedInstallation()
        {
            this.Post("Downloader started installation");
        }

        public void PostViewedInstallationScreen()
        {
            this.Post("Viewed installation screen");
        }

        /// <summary>
        /// Uses PostNotAppend, so installation_state and the elapsed time are not written to the
        /// shared info.
        /// </summary>
        public void PostCancelledInstallation(String installationState = "")
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("installation_state", installationState);
            properties.Add("time_elapsed_since_start_event", getMsFromStart());

            PostNotAppend("Cancelled installation", properties);
        }

        /// <summary>
        /// A call with one argument resolves to this overload, because C# prefers the candidate
        /// that needs no default arguments. Only this form sends time_elapsed_since_start_event.
        /// </summary>
        public void PostInstallationInterrupted(String interruptionreason)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("installer_interruption_reason", interruptionreason);
            properties.Add("time_elapsed_since_start_event", getMsFromStart());
            PostNotAppend("Installation interrupted", properties);
        }

        /// <summary>
        /// installation_state is always sent, possibly empty. Each other field is added only when
        /// it is non-empty, and no elapsed time is included.
        /// </summary>
        public void PostInstallationInterrupted(String interruptionreason, String installationState = "", String errorCode = "", String errorMessage = "",
                                                String errorDescription = "", String installerComponent = "", String componentVersion = "",
                                                String componentExistingVersion = "", String infName = "")
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("installer_interruption_reason", interruptionreason);
            properties.Add("installation_state", installationState);

            if (!string.IsNullOrEmpty(errorCode))
            {
                properties.Add("error_code", errorCode);
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                properties.Add("error_message", errorMessage);
            }
            if (!string.IsNullOrEmpty(errorDescription))
            {
                properties.Add("error_description", errorDescription);
            }
            if (!string.IsNullOrEmpty(installerComponent))
            {
                properties.Add("installer_component", installerComponent);
            }
            if (!string.IsNullOrEmpty(componentVersion))
            {
                properties.Add("component_version", componentVersion);
            }
            if (!string.IsNullOrEmpty(componentExistingVersion))
            {
                properties.Add("component_existing_version", componentExistingVersion);
            }
            if (!string.IsNullOrEmpty(infName))
            {
                properties.Add("inf_filename", infName);
            }

            PostNotAppend("Installation interrupted", properties);
        }

        public void PostStartedDownload()
        {
            this.Post("Downloader started download");
        }

        /// <summary>
        /// Reports only the elapsed time since the start event, not the download size or duration.
        /// </summary>
        public void PostCompletedDownload()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("time_elapsed_since_start_event", getMsFromStart());

            PostNotAppend("Downloader completed download", properties);
        }

        /// <summary>
        /// Also stores the version in sAppVersion. app_version is sent only when the registry
        /// lookup gives a non-empty string.
        /// </summary>
        public void PostCompletedInstallationSuccessfully()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            sAppVersion = GetAppVersion();
            if (!string.IsNullOrEmpty(sAppVersion))
            {
                properties.Add("app_version", sAppVersion);
            }

            properties.Add("time_elapsed_since_start_event", getMsFromStart());

            PostNotAppend("Downloader completed installation", properties);
        }

        /// <summary>
        /// message and error_description are always included, even when null. error_code is added
        /// only when it is non-empty.
        /// </summary>
        public void PostInstallerFailure(String message, String description, String errorCode = "")
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("message", message);
            properties.Add("error_description", description);
            if (!string.IsNullOrEmpty(errorCode))
            {
                properties.Add("error_code", errorCode.ToString());
            }

            PostNotAppend("Debug:TrueKey Installation Errors", properties);
        }

        /// <summary>
        /// The elapsed time is measured from the installer start, not from any earlier component
        /// event.
        /// </summary>
        public void PostComponentInstallationStarted(String installerComponent)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("installer_component", installerComponent);
            properties.Add("time_elapsed_since_start_event", getMsFromStart());

            PostNotAppend("Component installation started", properties);
        }

        public void PostComponentInstallationCompleted(String installerComponent)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("installer_component", installerComponent);
            properties.Add("time_elapsed_since_start_event", getMsFromStart());

            PostNotAppend("Component installation completed", properties);
        }

        /// <summary>
        /// Unix epoch in UTC. startTime and getDeltaT both subtract it from DateTime.UtcNow, so
        /// their offsets can be compared.
        /// </summary>
        private DateTime getUTCTimeBase()
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Unlike the completion event, this uses Post, so app_version stays in the shared
        /// properties for any later event.
        /// </summary>
        public void PostTrueKeylaunched()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            sAppVersion = GetAppVersion();
            if (!string.IsNullOrEmpty(sAppVersion))
            {
                properties.Add("app_version", sAppVersion);
            }

            this.Post("Installer launched TrueKey application", properties);
        }
    }
}
