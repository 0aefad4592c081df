using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Zenleren.TrueKey.Installer.Library;

namespace Tests
{
    /// <summary>
    /// The installer library's registry calls in this process, against a registry store of its
    /// own that Microsoft.Win32.Registry and the advapi32 stand-in share.
    /// </summary>
    public class RegistryHelperTests
    {
        private static readonly Sandbox box = Sandbox.InProcess;
        private static readonly RegistryHelper helper = RegistryHelper.GetInstance();

        private static void Write(string path, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
                key.Flush();
            }
        }

        [Fact]
        public void ReadsInstallPathVersionAndAffIdThatMonoWrote()
        {
            var defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", ""), "TrueKey\\");
            Assert.Equal(defaultPath, helper.GetInstallationPath());
            Assert.Equal("1265", helper.GetAffIDFromRegistry());

            Write(@"Software\TrueKey\InstallInfo", "InstallDir", "/opt/truekey");
            Write(@"Software\TrueKey\InstallInfo", "InstalledVersion", "4.3.2.1");
            Write(@"software\zenleren\csp\appscache\YOUR_APPLICATION_ID", "affID", "12a");
            Assert.Equal("/opt/truekey", helper.GetInstallationPath());
            Assert.Equal("4.3.2.1", helper.GetTrueKeyVersion());
            Assert.Equal("1265", helper.GetAffIDFromRegistry());

            Write(@"software\zenleren\csp\appscache\YOUR_APPLICATION_ID", "affID", "777");
            Assert.Equal("777", helper.GetAffIDFromRegistry());
        }

        [Fact]
        public void GetRegValueReturnsEachType()
        {
            const string path = @"SOFTWARE\Types";
            Write(path, "sz", "text");
            Write(path, "expand", "%TK_TEST_HOME%/x", RegistryValueKind.ExpandString);
            Write(path, "dword", -2, RegistryValueKind.DWord);
            Write(path, "qword", 1L << 40, RegistryValueKind.QWord);
            Write(path, "binary", new byte[] { 1, 2, 250 }, RegistryValueKind.Binary);
            Write(path, "multi", new[] { "a", "bc" }, RegistryValueKind.MultiString);
            Write(path, "long", new string('y', 40000));
            Environment.SetEnvironmentVariable("TK_TEST_HOME", "/home/tk");

            Assert.Equal("text", helper.GetRegValue(path, "sz"));
            Assert.Equal("/home/tk/x", (string)helper.GetRegValue(path, "expand"));
            Assert.Equal(-2, helper.GetRegValue(path, "dword"));
            Assert.Equal(1L << 40, helper.GetRegValue(path, "qword"));
            Assert.Equal(new byte[] { 1, 2, 250 }, helper.GetRegValue(path, "binary"));
            Assert.Equal(new[] { "a", "bc" }, helper.GetRegValue(path, "multi"));
            Assert.Equal(40000, ((string)helper.GetRegValue(path, "long")).Length);
            Assert.Equal("none", helper.GetRegValue(path, "missing", "none"));
            Assert.Equal("none", helper.GetRegValue(@"SOFTWARE\Missing", "sz", "none"));
        }

        [Fact]
        public void SetCreateAndDeleteWriteTheSharedRegistry()
        {
            Assert.False(helper.SetRegValue(@"SOFTWARE\Made\Here", "s", "text", RegistryValueKind.String));

            Assert.True(helper.CreateRegKey(@"SOFTWARE\Made\Here"));
            Assert.True(helper.SetRegValue(@"SOFTWARE\Made\Here", "s", "text", RegistryValueKind.String));
            Assert.True(helper.SetRegValue(@"SOFTWARE\Made\Here", "d", 7, RegistryValueKind.DWord));
            Assert.True(helper.SetRegValue(@"SOFTWARE\Made\Here", "q", 1L << 33, RegistryValueKind.QWord));
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Made\Here"))
            {
                Assert.Equal("text", key.GetValue("s"));
                Assert.Equal(7, key.GetValue("d"));
                Assert.Equal(1L << 33, key.GetValue("q"));
            }

            Assert.False(helper.DeleteRegValue("SOFTWARE", "Made"));
            Assert.True(helper.DeleteRegValue(@"SOFTWARE\Made", "Here"));
            Assert.Null(helper.GetRegValue(@"SOFTWARE\Made\Here", "s"));
            Assert.False(helper.DeleteRegValue(@"SOFTWARE\Made", "Here"));
        }
    }

    [Collection("receiver")]
    public class InstallerLibraryTests : IDisposable
    {
        private readonly Sandbox box = new Sandbox();
        private readonly ReceiverFixture receiver;
        private static readonly string[] Install = { "affiliate_id=4321", "distinct_id=INST:abc", "p=tk_test", "campaign_id=c1", "HnC=hidden", "_inst_flag_redirect_path=/opt/tk" };

        public InstallerLibraryTests(ReceiverFixture receiver)
        {
            this.receiver = receiver;
            receiver.Clear();
        }

        public void Dispose()
        {
            box.Dispose();
        }

        [Fact]
        public void EventsCarryTheInstallPropertiesAndPostKeepsWhatItAdds()
        {
            box.Run(Sandbox.InstallerExample, Install);

            var started = receiver.WaitFor("event: Started installer executable ");
            foreach (var property in new[] { "\"token\":\"YOUR_TRACKING_TOKEN\"", "\"distinct_id\":\"INST:abc\"", "\"p\":\"tk_test\"", "\"affiliate_id\":\"4321\"", "\"campaign_id\":\"c1\"", "\"os_bitness\":", "\"stub_installer_version\":", "\"installer_time_of_start_event\":" })
                Assert.Contains(property, started);
            Assert.DoesNotContain("HnC", started);
            Assert.Contains("\"installer_component\":\"TrueKey\"", receiver.WaitFor("event: Component installation started "));
            var completed = receiver.WaitFor("event: Downloader completed installation ");
            Assert.Contains("\"installer_time_of_start_event\":", completed);
            Assert.DoesNotContain("installer_component", completed);
        }

        [Fact]
        public void InstallParametersLandInTheRegistryAndHealthCheckSendsThem()
        {
            var output = box.Run(Sandbox.InstallerExample, Install);

            Assert.Equal("4321", box.GetValue("LocalMachine", @"SOFTWARE\TrueKey\PreInstall", "AffId"));
            Assert.Equal("INST:abc", box.GetValue("LocalMachine", @"SOFTWARE\TrueKey\PreInstall", "DistinctId"));
            Assert.Equal("hidden", box.GetValue("LocalMachine", @"SOFTWARE\TrueKey\Params", "HnC"));
            Assert.Equal("c1", box.GetValue("LocalMachine", @"SOFTWARE\TrueKey\Params", "CampaignId"));
            Assert.Equal("tk_test", box.GetValue("LocalMachine", @"SOFTWARE\LorviTo\True Key", "NetworkId"));
            Assert.Equal("/opt/tk", box.GetValue("LocalMachine", @"SOFTWARE\LorviTo\True Key", "RedirectTrueKeyPath"));
            Assert.Contains("InstallId: INST:abc", output);
            receiver.Clear();

            box.Run(Sandbox.InstallerEvents, "healthcheck");

            var health = receiver.WaitFor("event: TrueKey health check ");
            Assert.Contains("\"affiliate_id\":\"4321\"", health);
            Assert.Contains("\"distinct_id\":\"INST:abc\"", health);
        }

        [Fact]
        public void LoggerWritesOnlyWhenEnabled()
        {
            var logs = Path.Combine(box.Dir, "TKInstallerLogs");
            box.Run(Sandbox.InstallerExample, Install);
            Assert.False(Directory.Exists(logs));

            box.SetValue("LocalMachine", @"Software\TrueKey\Settings", "INSTALLER_LOGGER_ENABLE", "int", "1");
            box.Run(Sandbox.InstallerExample, Install);

            var lines = File.ReadAllLines(Directory.GetFiles(logs, "TKInstaller_*.log").Single());
            Assert.Contains(lines, l => l.StartsWith("Info\t") && l.EndsWith("RegistryHelper::GetTrueKeyVersion::Entering..."));
            Assert.Contains(lines, l => l.StartsWith("Debug\t") && l.Contains("MixPanel PostTelemetry json:"));
        }
    }
}
