/*
 * Drives the connection helper's GET and POST calls against the local salon server. For each kind
 * of failure it checks the alert text the phone shows and the null or false answer returned. It
 * also checks that an error logged through LogService reaches the server's error collector with
 * its tags. Both tests start from a new phone, and any change to connectivity or server
 * availability is set back before the test ends.
 */
using System;
using System.Linq;
using DeviceStandIn;
using Xamarin.Forms;
using Xunit;

namespace CustomerPortal.Tests
{
    public class ErrorTests
    {
        const string Service = "https://api.salonportal.example/";

        /// <summary>
        /// Runs GetData on the main thread with the current main page and blocks on its result;
        /// path is appended to Service directly, so it must not begin with a slash.
        /// </summary>
        static string Get(string path, ConnectionWrapper.SuppressError suppress = ConnectionWrapper.SuppressError.None) =>
            MainThread.Run(() => ConnectionWrapper.GetData(Application.Current.MainPage, Service + path, suppress)).Result;

        /// <summary>
        /// Yields an empty string instead of null when no alert was shown, so the assertions report
        /// a plain mismatch.
        /// </summary>
        static string LastAlert => Phone.Messages.LastOrDefault(m => m.StartsWith("ALERT")) ?? "";

        [Fact]
        public void J21_ConnectionWrapperAlertsAndAnswersPerStatusAndWithoutConnection()
        {
            Start.NewPhone();
            Phone.IsConnected = false;
            Assert.Null(Get("customer/[token]/FetchCountries"));
            Assert.StartsWith("ALERT Controle internetverbinding.", LastAlert);
            Phone.IsConnected = true;

            // Cleared so that the Empty check below sees only what the suppressed search does.
            Phone.Messages.Clear();
            Assert.Null(Get("customer/[token]/Search?email=nobody@example.nl", ConnectionWrapper.SuppressError.NoContent));
            Assert.Empty(Phone.Messages);
            Assert.Null(Get("customer/[token]/Search?email=nobody@example.nl"));
            Assert.StartsWith("ALERT Geen gegevens:", LastAlert);

            Assert.Null(Get("customer/wrong-token/FetchCountries"));
            Assert.Contains("er is momenteel geen toegang", LastAlert);
            Assert.Null(Get("customer/[token]/FetchNothing"));
            Assert.Contains("er is niets gevonden", LastAlert);
            Assert.Null(Get("appointment/[token]/FetchAvailabilitiesMonth?month=mei&year=2027&idTreatment=x"));
            Assert.Contains("verbinding met een onjuiste salon of interne fout", LastAlert);

            // Restored in the finally block because the server is shared by every test in the run,
            // and tests run one at a time.
            SalonApi.Server.Available = false;
            try
            {
                Assert.Null(Get("customer/[token]/FetchCountries"));
                Assert.Contains("de cloud kan niet gevonden worden", LastAlert);
            }
            finally
            {
                SalonApi.Server.Available = true;
            }

            // The doubled braces give literal ones, so Start.Jan posts
            // {"CustomerId":"c0000000-0000-0000-0000-000000000001"}.
            bool Reset(string id, bool fetchResult = true) => MainThread.Run(() => ConnectionWrapper.PostData(Application.Current.MainPage, Service + "customer/[token]/ResetPassword", $"{{\"CustomerId\":\"{id}\"}}", fetchResult)).Result;
            Assert.True(Reset(Start.Jan));
            Assert.False(Reset(Guid.NewGuid().ToString()));
            Assert.True(Reset(Start.Jan, false));
        }

        [Fact]
        public void J21_LogServiceReportsReachTheSentryStandInWithTheirTags()
        {
            Start.NewPhone();
            LogService.LogError(new InvalidOperationException("Kapotte kam"), "Kapsalon");

            // The report arrives asynchronously; Wait polls up to 200 times, 50 ms apart, and
            // returns silently on timeout, leaving Last below to throw.
            Start.Wait(() => SalonApi.Server.SentryEvents.ToList().Any(e => e.ToJsonString().Contains("Kapotte kam")));
            var report = SalonApi.Server.SentryEvents.ToList().Last(e => e.ToJsonString().Contains("Kapotte kam"));
            Assert.Equal("Kapsalon", (string)report["tags"]["parameter"]);
            Assert.Equal("chain-7f3a", (string)report["tags"]["license"]);
            Assert.Equal("CustomerPortal@1.0.0", (string)report["release"]);
        }
    }
}
