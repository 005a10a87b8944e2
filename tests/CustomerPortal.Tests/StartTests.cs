/*
 * Starts the app on a new phone and checks which tabs appear for the given resources and theme,
 * and that Back on the tabbed main page changes nothing.
 */
using DeviceStandIn;
using Xamarin.Forms;
using Xunit;

namespace CustomerPortal.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_OnCreateShowsTheTabsThatTheResourcesAllowInTheDevicesTheme()
        {
            Start.NewPhone(dark: true);

            Assert.StartsWith("Tabs: [Home] | Locations | Facebook | Instagram | Portfolio | Appointment", Screen.Show());
            Assert.Equal(Color.FromHex("#121212"), MainThread.Run(() => Application.Current.Resources["BackgroundColor"]));
            Assert.True(App.Settings.Prices);
            Screen.Tap("Appointment");
            Assert.Contains("(New client account)", Screen.Show());

            // WithResource rebuilds the main page, so the tab row shown next reflects the changed
            // resource.
            Start.WithResource("UseFacebook", false);
            Assert.StartsWith("Tabs: [Home] | Locations | Instagram | Portfolio | Appointment", Screen.Show());

            Start.WithResource("ReviewMode", true);
            Assert.StartsWith("Tabs: [Home] | Locations | Appointment", Screen.Show());
            Screen.Tap("Appointment");
            Assert.Contains("For which gender are the treatments in question?", Screen.Show());

            // A new phone without dark mode gives the light background again.
            Start.NewPhone();
            Assert.Equal(Color.FromHex("#FFFFFF"), MainThread.Run(() => Application.Current.Resources["BackgroundColor"]));
        }

        [Fact]
        public void J2_BackOnTheTabbedMainPageNeitherNavigatesNorFinishes()
        {
            Start.NewPhone();
            Screen.Tap("Appointment");
            Screen.Tap("Don’t have a customercard?");
            // Captured after opening the new-account link, so the check below shows that Back left
            // this screen in place.
            var before = Screen.Show();

            Screen.Back();

            Assert.Equal(before, Screen.Show());
            Assert.False(Phone.Finished);
        }
    }
}
