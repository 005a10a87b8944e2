/*
 * Reports an exception to Sentry through a new client built on each call, tagged with the app
 * release, an optional caller parameter and the connection token; the client is flushed and
 * disposed without blocking the caller.
 */
using System;
using Sentry;

namespace CustomerPortal
{
    public class LogService
    {
        public static void LogError(Exception exception, string parameter = null)
        {
            SentryOptions sentryOptions = new SentryOptions();
            sentryOptions.Dsn = "https://public-key@o0.ingest.sentry.example/0";
            sentryOptions.Release = $"CustomerPortal@{App.Version}";
            if (!string.IsNullOrWhiteSpace(parameter))
            {
                // Tag failures are swallowed so that tagging can never stop the report itself.
                try
                {
                    sentryOptions.DefaultTags.Add("parameter", parameter);
                }
                catch { }
            }

            try
            {
                sentryOptions.DefaultTags.Add("license", ConnectionWrapper.Token);
            }
            catch { }

            // A fresh client per call means no Sentry state is shared between reports.
            SentryClient sentryClient = new SentryClient(sentryOptions);
            sentryClient.CaptureException(exception);
            // The client and its background worker are released once the report is sent.
            sentryClient.FlushAsync(sentryOptions.ShutdownTimeout).ContinueWith(_ => sentryClient.Dispose());
        }
    }
}
