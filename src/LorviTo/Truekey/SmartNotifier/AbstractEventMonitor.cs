using System;

namespace LorviTo.Truekey.SmartNotifier
{
    /// <summary>
    /// A named source of events: Start and Stop hand on to the subclass, which raises NotifyEvent.
    /// </summary>
    public abstract class AbstractEventMonitor : IDisposable
    {
        public delegate void MonitorEventHandler(AbstractEventMonitor sender, EventArgs e);

        public event MonitorEventHandler NotifyEvent;

        protected AbstractEventMonitor(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Start(object startInfo)
        {
            return OnStart(startInfo);
        }

        public void Stop()
        {
            OnStop();
        }

        protected abstract bool OnStart(object startInfo);

        protected abstract void OnStop();

        public abstract void Dispose();

        protected void RaiseMonitorEvent(EventArgs e)
        {
            var handler = NotifyEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class TimeMonitorInfo
    {
        /// <summary>
        /// In milliseconds.
        /// </summary>
        public double Interval { get; set; }
    }

    public class TimerEventArgs : EventArgs
    {
    }

    public class RegistryMonitorInfo
    {
        public RegistryMonitorInfo(string path, Microsoft.Win32.RegistryKey hive)
        {
            Path = path;
            Hive = hive;
        }

        public string Path { get; private set; }
        public Microsoft.Win32.RegistryKey Hive { get; private set; }
    }
}
