using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class InstallerEventsTests : IDisposable
    {
        private readonly Sandbox box = new Sandbox();
        private static readonly string Exe = Sandbox.InstallerEvents;

        public void Dispose()
        {
            box.Dispose();
        }

        [Theory]
        [InlineData("install", "Install event")]
        [InlineData("/UNINSTALL", "Uninstall event")]
        [InlineData("-Update", "Update event")]
        [InlineData("cancel", "Cancel event")]
        public void EventCommandsPrintTheirLine(string command, string line)
        {
            Assert.Contains(line, box.Run(Exe, command));
        }

        [Fact]
        public void UnknownWordAndNoArgumentAreNotValid()
        {
            Assert.Contains("Not a valid command", box.Run(Exe, "frobnicate"));
            Assert.Contains("Not a valid command", box.Run(Exe));
        }

        [Fact]
        public void StoreVersionKeepsTheInstalledVersionAsPrevious()
        {
            box.SetValue("LocalMachine", @"Software\TrueKey\InstallInfo", "InstalledVersion", "string", "5.4.3.2");

            box.Run(Exe, "storeversion");

            Assert.Equal("5.4.3.2", box.GetValue("LocalMachine", @"Software\TrueKey\InstallInfo", "PreviousVersion"));
            Assert.Matches(@"^\d{4}:\d\d:\d\d_\d\d:\d\d$", box.GetValue("LocalMachine", @"Software\TrueKey\InstallInfo", "LastTimestamp"));
        }

        [Fact]
        public void IsAliveReportsTheSdkStatus()
        {
            var output = box.Run(Exe, "isalive");

            Assert.Contains("IsAlive returned SDK_SUCCESS", output);
            Assert.Contains("IsReadyForLocalOperations: True", output);
            Assert.Contains("OSLoginStatus: ", output);
        }

        [Fact]
        public void SpecialOp1RemovesTrueKeyUnderEachUserButClasses()
        {
            box.SetValue("Users", @"S-1-5-21-100\SOFTWARE\TrueKey", "a", "string", "1");
            box.SetValue("Users", @"S-1-5-21-100\SOFTWARE\Other", "a", "string", "1");
            box.SetValue("Users", @"S-1-5-21-100_Classes\SOFTWARE\TrueKey", "a", "string", "1");
            box.SetValue("Users", @"S-1-5-18\SOFTWARE\TrueKey", "a", "string", "1");

            var output = box.Run(Exe, "specialop1");

            Assert.False(Directory.Exists(box.KeyDir("Users", @"S-1-5-21-100\SOFTWARE\TrueKey")));
            Assert.True(Directory.Exists(box.KeyDir("Users", @"S-1-5-21-100\SOFTWARE\Other")));
            Assert.True(Directory.Exists(box.KeyDir("Users", @"S-1-5-21-100_Classes\SOFTWARE\TrueKey")));
            Assert.True(Directory.Exists(box.KeyDir("Users", @"S-1-5-18\SOFTWARE\TrueKey")));
            Assert.DoesNotContain("There was a problem", output);
        }

        private Process StartNamed(string name)
        {
            var copy = Path.Combine(box.Dir, name);
            File.Copy("/bin/sleep", copy, true);
            return Process.Start(copy, "60");
        }

        [Theory]
        [InlineData("stoppbprocess", "truekey", "native_proxy")]
        [InlineData("stoptkprocess", "ZenleRen.TrueKey.SmartMonitor", null)]
        public void StopCommandsEndTheirProcesses(string command, string first, string second)
        {
            var targets = second == null ? new[] { StartNamed(first) } : new[] { StartNamed(first), StartNamed(second) };
            var bystander = StartNamed("bystander");
            try
            {
                box.Run(Exe, command);

                foreach (var p in targets)
                    Assert.True(p.WaitForExit(5000), p.StartInfo.FileName + " still runs");
                Assert.False(bystander.HasExited);
            }
            finally
            {
                foreach (var p in targets)
                    if (!p.HasExited) p.Kill();
                bystander.Kill();
            }
        }
    }
}
