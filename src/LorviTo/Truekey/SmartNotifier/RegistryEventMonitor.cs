using System;
using System.Linq;
using System.Threading;

namespace LorviTo.Truekey.SmartNotifier
{
    /// <summary>
    /// Raises NotifyEvent whenever the watched key's values or subkeys change, or the key goes
    /// away. It polls the key through Microsoft.Win32 (Windows' RegNotifyChangeKeyValue has no
    /// counterpart here).
    /// </summary>
    class RegistryEventMonitor : AbstractEventMonitor
    {
        private const int PollMilliseconds = 500;
        private Timer _timer;
        private RegistryMonitorInfo _info;
        private string _snapshot;

        public RegistryEventMonitor(string name) : base(name)
        {
        }

        protected override bool OnStart(object startInfo)
        {
            Dispose();
            _info = startInfo as RegistryMonitorInfo;
            _snapshot = _info != null ? Snapshot() : null;
            if (_snapshot == null)
            {
                return false;
            }

            _timer = new Timer(Poll, null, PollMilliseconds, Timeout.Infinite);
            return true;
        }

        /// <summary>
        /// The key's values and subkey names as one string, or null when it can't be opened.
        /// </summary>
        private string Snapshot()
        {
            using (var key = RegistryHelper.OpenKey(_info.Hive, _info.Path))
            {
                if (key == null)
                {
                    return null;
                }

                var values = key.GetValueNames().OrderBy(n => n).Select(n =>
                {
                    var value = key.GetValue(n);
                    var list = value as System.Collections.IEnumerable;
                    return n + "=" + (value is string || list == null ? value : string.Join(",", list.Cast<object>()));
                });
                return string.Join("\n", values) + "\n[" + string.Join("\n", key.GetSubKeyNames().OrderBy(n => n)) + "]";
            }
        }

        private void Poll(object state)
        {
            var timer = _timer;
            if (timer == null)
            {
                return;
            }

            var snapshot = Snapshot();
            if (snapshot != _snapshot)
            {
                _snapshot = snapshot;
                RaiseMonitorEvent(new EventArgs());
            }

            try
            {
                timer.Change(PollMilliseconds, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        protected override void OnStop()
        {
            Dispose();
        }

        public override void Dispose()
        {
            var timer = _timer;
            _timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }
    }
}
