using System;
using System.Collections.Generic;
using Sentry;
using Zenleren.TrueKey.Installer.Library;

namespace ZenleRen.YAP.Service.Sentry
{
    /// <summary>
    /// Sends error reports to the address in Settings.SentryDsn.
    /// </summary>
    public static class SentryLogging
    {
        /// <summary>
        /// Sends the exception, with its Data, and the tags as one event, and returns once it is
        /// sent, since the caller's process may end right after.
        /// </summary>
        public static void PostTelemetry(Exception ex, Dictionary<string, string> tags)
        {
            using (SentrySdk.Init(o => o.Dsn = Settings.Default.SentryDsn))
            {
                SentrySdk.CaptureException(ex, scope => scope.SetTags(tags));
                SentrySdk.Flush(TimeSpan.FromSeconds(10));
            }
        }
    }
}
