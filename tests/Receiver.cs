using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The local receiver (stubs/Receiver) on the port that the programs' App.config names; tests
    /// that read what it prints share it and run one at a time.
    /// </summary>
    public class ReceiverFixture : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public ReceiverFixture()
        {
            var psi = new ProcessStartInfo("mono", "\"" + Sandbox.Built("stubs/Receiver", "Receiver.exe") + "\" 8931")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.NotNull(WaitFor("listening"));
        }

        public void Clear()
        {
            lock (lines) lines.Clear();
        }

        /// <summary>The first printed line starting with prefix, or null after a few seconds.</summary>
        public string WaitFor(string prefix)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (lines)
                {
                    var line = lines.FirstOrDefault(l => l.StartsWith(prefix));
                    if (line != null) return line;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public List<string> Lines
        {
            get { lock (lines) return lines.ToList(); }
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    [CollectionDefinition("receiver")]
    public class ReceiverCollection : ICollectionFixture<ReceiverFixture>
    {
    }
}
