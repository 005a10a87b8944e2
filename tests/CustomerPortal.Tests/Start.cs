using System;
using System.IO;
using System.Linq;
using System.Threading;
using CustomerPortal.Appointment;
using CustomerPortal.Droid;
using CustomerPortal.Mobile;
using DeviceStandIn;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomerPortal.Tests
{
    /// <summary>
    /// Starts the app as Android does (application class, MainActivity.OnCreate) on the phone
    /// stand-in, with the SalonApi stand-in as the salon's service.
    /// </summary>
    static class Start
    {
        /// <summary>The texts the tests compare are those of the invariant culture.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Culture()
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        public const string Jan = "c0000000-0000-0000-0000-000000000001";
        public const string Emma = "c0000000-0000-0000-0000-000000000002";

        /// <summary>A phone with nothing stored, and the service without appointments or sent messages.</summary>
        public static void NewPhone(bool dark = false)
        {
            SalonApi.Server.Start();
            lock (SalonApi.Server.Data)
            {
                SalonApi.Server.Appointments.Clear();
                SalonApi.Server.Outbox.Clear();
            }
            Phone.Storage = Directory.CreateTempSubdirectory("phone").FullName;
            Phone.IsConnected = true;
            Phone.Location = null;
            Phone.DarkMode = dark;
            Phone.Messages.Clear();
            Phone.Opened.Clear();
            Phone.Calendar.Clear();
            App();
        }

        /// <summary>The app's process starts anew on the same phone: nothing in memory, its storage kept.</summary>
        public static void App()
        {
            CustomerPortal.App.Customer = null;
            CustomerPortal.App.Settings = null;
            SelectFamilyMemberPage.CurrentCustomer = null;
            SelectFamilyMemberPage.IsFamilyMember = false;
            SelectBranchPage.SelectedBranch = null;
            ConnectionWrapper.Token = null;
            SelectTreatmentPage.ClearTreatments();
            LoginPage.UserNavigate = false;
            new Amplifier();
            Phone.Launch(new MainActivity());
            for (int i = 0; i < 100 && CustomerPortal.App.Settings == null; i++) Thread.Sleep(50);
        }

        /// <summary>Rebuilds the main page after a change of the app's resources, as a new start would.</summary>
        public static void WithResource(string key, object value) => MainThread.Run(() =>
        {
            Application.Current.Resources[key] = value;
            Application.Current.MainPage = new MainPage();
        });

        public static void SignIn(string email, string password)
        {
            Screen.Tap("Appointment");
            Screen.Type("entryEmail", email);
            Screen.Type("entryPassword", password);
            Screen.Tap("buttonLogin");
        }

        public static string Alerts => string.Join("\n", Phone.Messages);

        public static void Shown(string message) => Assert.True(Alerts.Contains(message), $"Not shown: {message}\n{Alerts}\n{Screen.Show()}");

        /// <summary>The next such weekday a week or more from today, as the date page writes it.</summary>
        public static string Day(DayOfWeek day)
        {
            var date = DateTime.Today.AddDays(7);
            while (date.DayOfWeek != day) date = date.AddDays(1);
            return date.ToLongDateString();
        }

        /// <summary>From the treatments to the time: treatment, stylist, day, time.</summary>
        public static void Choose(string treatment, string stylist, DayOfWeek day, string time)
        {
            Screen.Tap(treatment);
            Screen.Tap("buttonContinue");
            Screen.Tap(stylist);
            Screen.Tap(Day(day));
            Screen.Tap(time);
        }

        public static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
        }

        public static void Setting(string name, bool value) => SalonApi.Server.Data["Settings"][name] = value;

        public static System.Collections.Generic.List<string> RequestsSince(int count)
        {
            lock (SalonApi.Server.Data) return SalonApi.Server.Requests.Skip(count).ToList();
        }

        public static System.Collections.Generic.List<string> Rows => Screen.Show().Split('\n').Where(l => l.StartsWith("- ")).Select(l => l.TrimEnd()).ToList();
    }
}
