using InstallerEvents;
using Xunit;

namespace Tests
{
    public class TkHealthTests
    {
        private static TkHealth Health(bool running, bool pluginLoads, bool sdkInits)
        {
            return new TkHealth
            {
                SeviceHealth = new ServiceCheckList { IsServiceRunning = running, IsServiceInstalled = true, IsBCAServiceAvailable = running, IsTKServiceHelperInstalled = true, Version = "1.0" },
                PluginAvailability = new SFPluginCheckList { HasLoadSucceeded = pluginLoads, IsPluginAvailable = true, IsRuntimeAvailable = true, Version = "2.0" },
                SDKAvailability = new ServiceClientCheckList { HasInitSucceeded = sdkInits, HasLoadSucceeded = true, Version = "3.0" },
            };
        }

        [Fact]
        public void ConditionSummaryShowsDetailsOnlyForFailedChecks()
        {
            Assert.Equal("bca binaries(available : False);bca service(available : True); Tk service(running : True, bcaadapter :False, version :1.0); plugin(load : True, version :2.0); sdk(init : True, version :3.0); tk service helper(installed :True)",
                Health(true, true, true).ConditionSummary);
            Assert.Equal("bca binaries(available : False);bca service(available : False); Tk service(running : False, installed : True, bcaadapter :False, version :1.0); plugin(load : False, shortpath load : False, version :2.0); sdk(init : False, load : True, version :3.0); tk service helper(installed :True)",
                Health(false, false, false).ConditionSummary);
        }

        [Fact]
        public void ErrorLogsJoinsTheNonEmptyLogsElseNone()
        {
            var health = Health(true, true, true);
            Assert.Equal("None", health.ErrorLogs);

            health.SeviceHealth.ErrorLogs = "a;";
            health.PluginAvailability.ErrorLogs = "b;";
            Assert.Equal("service : a;;plugin : b;", health.ErrorLogs);
        }
    }
}
