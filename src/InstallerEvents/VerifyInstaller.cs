using System.IO;
using System.Text;
using InstallerEvents.Properties;

namespace InstallerEvents
{
    internal enum VerificationCode
    {
        Ok = 0,
        InstallDirMissing = 1,
        FilesMissing = 2
    }

    /// <summary>
    /// Checks that the install folder exists and holds the service, SDK and plugin files that
    /// Resources names; Logs says what is missing.
    /// </summary>
    internal class VerifyInstaller
    {
        private readonly string _rootDir;
        private readonly StringBuilder _logs = new StringBuilder();

        public VerifyInstaller(string rootDir)
        {
            _rootDir = rootDir;
        }

        public string Logs
        {
            get { return _logs.ToString(); }
        }

        public VerificationCode Verify()
        {
            if (!Directory.Exists(_rootDir))
            {
                _logs.Append(_rootDir + " not found;");
                return VerificationCode.InstallDirMissing;
            }

            var code = VerificationCode.Ok;
            foreach (var file in new[] { Resources.TrueKeyServiceExeName, Resources.SDKAssemblyName, Resources.SFPluginName })
            {
                if (!File.Exists(Path.Combine(_rootDir, file)))
                {
                    _logs.Append(file + " not present;");
                    code = VerificationCode.FilesMissing;
                }
            }

            return code;
        }
    }
}
