using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LorviTo.Truekey.SmartNotifier;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class SmartNotifierTests : IDisposable
    {
        private const string Tasks = @"Software\TrueKey\SmartNotifier\Tasks";
        private readonly Sandbox box = new Sandbox();
        private Process notifier;

        public SmartNotifierTests()
        {
            box.LinkCurrentUser();
            Directory.CreateDirectory(box.KeyDir("CurrentUser", Tasks));
        }

        public void Dispose()
        {
            if (notifier != null && !notifier.HasExited) notifier.Kill();
            box.Dispose();
        }

        /// <summary>A task that touches marker after wait milliseconds; null program or action leaves it out.</summary>
        private string AddTask(string name, int wait, bool program = true, bool action = true)
        {
            var key = Tasks + "\\" + name;
            var marker = Path.Combine(box.Dir, name + ".ran");
            if (program) box.SetValue("CurrentUser", key, "Task", "string", "/bin/touch");
            box.SetValue("CurrentUser", key, "TaskParams", "string", marker);
            if (action) box.SetValue("CurrentUser", key, "Action", "int", "1");
            box.SetValue("CurrentUser", key, "NextTime", "int", wait.ToString());
            box.SetValue("CurrentUser", key, "Invocation", "int", "0");
            return marker;
        }

        internal static bool Eventually(Func<bool> condition, int milliseconds = 8000)
        {
            for (int waited = 0; waited < milliseconds; waited += 100)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void ValidTasksRunAfterTheirWaitAndCountIt()
        {
            // two runs several times within one's wait, and one must still run.
            var one = AddTask("one", 3000);
            var two = AddTask("two", 700);
            var noAction = AddTask("noaction", 500, action: false);
            AddTask("noprogram", 500, program: false);

            notifier = box.Start(Sandbox.SmartNotifier);
            Thread.Sleep(1000);
            Assert.False(File.Exists(one));

            Assert.True(Eventually(() => box.GetValue("CurrentUser", Tasks + @"\one", "Invocation") == "1"));
            Assert.True(File.Exists(one));
            Assert.True(Eventually(() => File.Exists(two)));
            Assert.False(File.Exists(noAction));
            Assert.Equal("0", box.GetValue("CurrentUser", Tasks + @"\noprogram", "Invocation"));
        }

        [Fact]
        public void TasksAddedChangedAndRemovedAreFollowed()
        {
            var slow = AddTask("slow", 600000);
            notifier = box.Start(Sandbox.SmartNotifier);
            Thread.Sleep(1500);

            var added = AddTask("added", 500);
            Assert.True(Eventually(() => File.Exists(added)));

            box.SetValue("CurrentUser", Tasks + @"\slow", "NextTime", "int", "500");
            Assert.True(Eventually(() => File.Exists(slow)));

            // A run that was already due can write its count while the key goes, so delete until gone.
            Assert.True(Eventually(() =>
            {
                try { Directory.Delete(box.KeyDir("CurrentUser", Tasks + @"\added"), true); } catch (IOException) { }
                return !Directory.Exists(box.KeyDir("CurrentUser", Tasks + @"\added"));
            }));
            Thread.Sleep(2000);
            File.Delete(added);
            Thread.Sleep(2000);
            Assert.False(File.Exists(added));
        }

        [Theory]
        [InlineData("TERM")]
        [InlineData("HUP")]
        public void ShutdownAndLogoffEndItCleanly(string signal)
        {
            var running = AddTask("running", 200);
            notifier = box.Start(Sandbox.SmartNotifier);
            Assert.True(Eventually(() => File.Exists(running)));

            Process.Start("kill", "-" + signal + " " + notifier.Id).WaitForExit();

            Assert.True(notifier.WaitForExit(10000));
            Assert.Equal(0, notifier.ExitCode);
        }
    }

    /// <summary>
    /// TasksRegistry's own writes, in this process's registry store.
    /// </summary>
    public class TasksRegistryTests
    {
        private const string Tasks = @"Software\TrueKey\SmartNotifier\Tasks";

        [Fact]
        public void TaskUpdatesWriteTheRegistry()
        {
            // Points this process's registry store at the sandbox before TasksRegistry first opens it.
            var box = Sandbox.InProcess;
            // TasksRegistry reads and writes the tasks under REGISTRY_PATH_MONITOR of the user's own
            // HKEY_CURRENT_USER here, so the task gets a name of its own and goes afterwards.
            var name = "nag" + Guid.NewGuid().ToString("N");
            var path = Tasks + @"\" + name;
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("Task", "/bin/true");
                key.SetValue("Action", 1);
                key.SetValue("NextTime", 5000);
                key.SetValue("Invocation", 2);
                key.SetValue("Feature", "vault");
            }
            var tasks = new TasksRegistry(Tasks);
            Assert.True(tasks.Initialize());

            try
            {
                Assert.Equal("vault", tasks.GetTasks().Single(t => t.Name == name).FeatureName);
                tasks.IncrementDefaultInvokeCount(name.ToUpperInvariant());
                Assert.Equal(3, Registry.CurrentUser.OpenSubKey(path).GetValue("Invocation"));

                tasks.ResetDefaultInvokeCount(name);
                Assert.Equal(0, Registry.CurrentUser.OpenSubKey(path).GetValue("Invocation"));

                tasks.ResetToNextDefaultTime(name, 86400000L);
                Assert.Null(Registry.CurrentUser.OpenSubKey(path).GetValue("NextTime"));
                Assert.Equal(86400000L, Registry.CurrentUser.OpenSubKey(path).GetValue("DefaultNextTime"));

                tasks.UpdateTaskFlags(name, 4);
                Assert.Equal(4, Registry.CurrentUser.OpenSubKey(path).GetValue("Flags"));

                // Started again, it still follows tasks being added.
                tasks.Uninitialize();
                Assert.True(tasks.Initialize());
                using (var key = Registry.CurrentUser.CreateSubKey(path + "added"))
                {
                    key.SetValue("Task", "/bin/true");
                    key.SetValue("Action", 1);
                }
                Assert.True(SmartNotifierTests.Eventually(() => tasks.GetTasks().Any(t => t.Name == name + "added")));
            }
            finally
            {
                tasks.Dispose();
                Registry.CurrentUser.DeleteSubKeyTree(path);
                Registry.CurrentUser.DeleteSubKeyTree(path + "added", false);
            }
        }
    }
}
