/*
 * Wraps a System.Timers.Timer as an event monitor. Starting with a TimeMonitorInfo arms a one-shot
 * timer for its Interval, and when the timer expires it raises a TimerEventArgs through the base
 * monitor event.
 */
using System;
using System.Timers;

namespace LorviTo.Truekey.SmartNotifier
{
    class TimerEventMonitor : AbstractEventMonitor
    {
        private Timer _timer;

        public TimerEventMonitor(string name) : base(name)
        {
        }

        protected override bool OnStart(object startInfo)
        {
            // Any current timer is dropped first, so a restart replaces a pending one, and a start
            // with the wrong info type leaves no timer running.
            Dispose();

            var timeStartInfo = startInfo as TimeMonitorInfo;
            if (timeStartInfo != null)
            {
                _timer = new Timer(timeStartInfo.Interval);
                _timer.Elapsed += _timer_Elapsed;
                // Fires once per start; another OnStart is needed for a further event.
                _timer.AutoReset = false;
                _timer.Start();

                return true;
        }

            return false;
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Trace("TimerEventMonitor: _timer_Elapsed is called [" + Name + "]");

            TimerEventArgs args = new TimerEventArgs();
            RaiseMonitorEvent(args);
        }

        protected override void OnStop()
        {
            Dispose();
        }

        public override void Dispose()
        {
            if (_timer != null)
            {
                // Teardown errors are swallowed and the field is cleared in finally, so later
                // Dispose or OnStart calls see no timer.
                try
                {
                    _timer.Stop();
                    _timer.Elapsed -= _timer_Elapsed;
                    _timer.Dispose();
                }
                catch (Exception)
                {
                    //just in case we are not able to destroy the timer resource

                }
                finally
                {
                    _timer = null;
                }
            }
        }
    }
}
