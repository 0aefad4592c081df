using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    [Collection("receiver")]
    public class ReportTests : IDisposable
    {
        private readonly Sandbox box = new Sandbox();
        private readonly ReceiverFixture receiver;
        private static readonly string Exe = Sandbox.InstallerEvents;
        private const string InstallInfo = @"Software\TrueKey\InstallInfo";

        public ReportTests(ReceiverFixture receiver)
        {
            this.receiver = receiver;
            receiver.Clear();
        }

        public void Dispose()
        {
            box.Dispose();
        }

        /// <summary>An install folder holding the named files, set as InstallInfo\InstallDir.</summary>
        private string LayInstall(params string[] files)
        {
            var dir = Path.Combine(box.Dir, "install");
            Directory.CreateDirectory(Path.Combine(dir, "providers"));
            foreach (var f in files)
                File.WriteAllText(Path.Combine(dir, f), "x");
            box.SetValue("LocalMachine", InstallInfo, "InstallDir", "string", dir);
            return dir;
        }

        [Fact]
        public void HealthCheckSendsTheEventAndTheFolderSnapshot()
        {
            LayInstall("tkservice.exe", "tklib.dll", "a.txt", "b.txt", "c.txt", "d.txt", "e.txt");

            box.Run(Exe, "healthcheck");

            var health = receiver.WaitFor("event: TrueKey health check ");
            Assert.Contains("\"message\":\"bca binaries(available : False);bca service(available : False); Tk service(running : False, installed : False, available : True, dependencies : False", health);
            Assert.Contains("\"healthcheck_status\":\"False\"", health);
            Assert.Contains("\"tk_service_running\":\"False\"", health);
            Assert.Contains("\"bca_dlls_available\":\"False\"", health);
            Assert.Contains("\"plugin_loadable\":\"False\"", health);
            Assert.Contains("\"vault_valid_msg\":\"\"", health);
            var snapshot = receiver.WaitFor("report: Directory Snapshot - For Health check failure");
            Assert.Contains("\"tk_snapshot_01\":\"[total:7 max:6]", snapshot);
            Assert.Contains("\"tk_snapshot_02\":\"[this:2]", snapshot);
            Assert.Contains("\"bca_provider_snapshot\":\"[total:0 max:6]\"", snapshot);
            Assert.Contains("tags={\"bcaadapter_failed\":\"True\"}", snapshot);
        }

        [Fact]
        public void HealthCheckWithoutInstallDirSaysSo()
        {
            box.Run(Exe, "healthcheck");

            Assert.Contains("\"error_description\":\"Installed path is not available.\"", receiver.WaitFor("event: TrueKey health check "));
        }

        [Fact]
        public void VerifyInstallChecksTheFolder()
        {
            Assert.Equal(1, box.RunWithCode(Exe, "verifyinstall").Item1);
            var dir = LayInstall("tkservice.exe", "tklib.dll", "true key safe form");
            receiver.Clear();

            Assert.Equal(0, box.RunWithCode(Exe, "verifyinstall").Item1);
            File.Delete(Path.Combine(dir, "tklib.dll"));
            Assert.Equal(2, box.RunWithCode(Exe, "verifyinstall").Item1);

            var line = receiver.WaitFor("event: ");
            Assert.Contains("\"message\":\"Install verification failed\"", line);
            Assert.Contains("\"verification_code\":\"FilesMissing\"", line);
            Assert.Contains("tklib.dll not present;", line);
            Assert.Single(receiver.Lines, l => l.StartsWith("event: "));
        }

        [Fact]
        public void PluginLoadErrorReportsWithFilteredValues()
        {
            LayInstall("true key safe form");

            box.Run(Exe, "pluginloaderror", "load=Bad Password", "auth=Authorization:secret", "keys=apikey api_key access_token passwd");

            var line = receiver.WaitFor("report: Plugin failed to load initaily");
            Assert.Contains("\"plugin_available\":\"true\"", line);
            Assert.Contains("\"sdk_available\":\"false\"", line);
            Assert.Contains("\"load_error\":\"bad xxxxx\"", line);
            Assert.Contains("\"auth_error\":\"aaaaa:sssss\"", line);
            Assert.Contains("\"keys_error\":\"kkkkk k_k_k atata yyyyy\"", line);
            Assert.Contains("\"tk_snapshot_01\":\"[total:1 max:6]true key safe form,,1;\"", line);
            Assert.Contains("tags={\"has_snapsot\":\"True\"}", line);
        }

        [Fact]
        public void VerifyTkServiceReportsTheServiceState()
        {
            var dir = LayInstall();
            // A file with a version resource, as the real service has.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenleRen.Stubs.dll"), Path.Combine(dir, "tkservice.exe"));

            box.Run(Exe, "verifytkservice", "reason=timeout");

            var line = receiver.WaitFor("report: ");
            Assert.Contains("Service not installed", line);
            Assert.Contains("\"is_service_running\":\"false\"", line);
            Assert.Contains("\"is_service_available\":\"true\"", line);
            Assert.Contains("\"is_service_dep_available\":\"false\"", line);
            Assert.Contains("\"service_version\":\"1.0.0.0\"", line);
            Assert.Contains("\"is_bca_available\":\"false\"", line);
            Assert.Contains("\"org_reason\":\"timeout\"", line);
        }
    }
}
