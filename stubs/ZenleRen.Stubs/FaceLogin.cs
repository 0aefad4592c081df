// Stand-in for the face-login service's SDK (ZenleRen.YAP.SDKLibAdapter). The real SDK talks to a
// service that drives a camera; this one keeps only its own session state, with no device behind it.
namespace ZenleRen.YAP.SDKLibAdapter
{
    public enum YAPClientType
    {
        YAP_CLIENT_OTHER
    }

    public enum CleanupOperation
    {
        YAP_CLEANUP_USER_DARK
    }

    public enum YAPServiceAPIErrorCode
    {
        SDK_SUCCESS,
        SDK_NOT_INITIALIZED
    }

    public enum OSLoginStatus
    {
        NotConfigured,
        Configured
    }

    public class InitStatus
    {
        public bool IsReadyForLocalOperations { get; set; }
        public bool IsReadyForRemoteOperations { get; set; }
        public OSLoginStatus OSLoginStatus { get; set; }
    }

    public class FaceLogin
    {
        private bool _initialized;
        private bool _userDataCleaned;

        public YAPServiceAPIErrorCode Init(YAPClientType clientType)
        {
            _initialized = true;
            return YAPServiceAPIErrorCode.SDK_SUCCESS;
        }

        /// <summary>
        /// Local operations are ready once initialized; there is no device, so remote ones never
        /// are, and OS login stays unconfigured after a user-data cleanup.
        /// </summary>
        public YAPServiceAPIErrorCode IsAlive(InitStatus status)
        {
            if (!_initialized)
                return YAPServiceAPIErrorCode.SDK_NOT_INITIALIZED;
            status.IsReadyForLocalOperations = true;
            status.IsReadyForRemoteOperations = false;
            status.OSLoginStatus = _userDataCleaned ? OSLoginStatus.NotConfigured : OSLoginStatus.Configured;
            return YAPServiceAPIErrorCode.SDK_SUCCESS;
        }

        public YAPServiceAPIErrorCode ServiceCleanupOperation(CleanupOperation operation)
        {
            if (!_initialized)
                return YAPServiceAPIErrorCode.SDK_NOT_INITIALIZED;
            _userDataCleaned = true;
            System.Console.WriteLine("FaceLogin stand-in: cleanup " + operation);
            return YAPServiceAPIErrorCode.SDK_SUCCESS;
        }

        public void Close()
        {
            _initialized = false;
        }
    }
}
