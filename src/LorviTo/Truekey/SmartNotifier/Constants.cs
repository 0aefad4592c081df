namespace LorviTo.Truekey.SmartNotifier
{
    static class Constants
    {
        /// <summary>
        /// The tasks key under HKEY_CURRENT_USER; each subkey is one task.
        /// </summary>
        public const string REGISTRY_PATH_MONITOR = @"Software\TrueKey\SmartNotifier\Tasks";

        public const string REGISTRY_NAME_NAG_ACTION = "Action";
        public const string REGISTRY_NAME_NAG_TASK = "Task";
        public const string REGISTRY_NAME_NAG_TASK_PARAMS = "TaskParams";
        public const string REGISTRY_NAME_NAG_NEXTTIME = "NextTime";
        public const string REGISTRY_NAME_NAG_INVOCATION = "Invocation";
        public const string REGISTRY_NAME_DEFAULT_NEXTTIME = "DefaultNextTime";
        public const string REGISTRY_NAME_FLAGS = "Flags";
        public const string REGISTRY_NAME_FEATURE = "Feature";

        public const string EVENTNAME_NAGUI_REGISTRY_RESPONSE = "NagUIRegistryResponse";
    }
}
