/*
 * Starts the Xamarin.Forms app. It merges the theme that matches the phone's light or dark
 * setting, starts fetching the chain's settings in the background and shows MainPage. Settings
 * stays null until that fetch returns content, so every reader of App.Settings must allow for
 * null, as the appointment pages do with ?. and ??.
 */
using System.Threading.Tasks;
using CustomerPortal.Models;
using CustomerPortal.Styles;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        private const string _urlFetchSettings = "https://api.salonportal.example/appointment/[token]/FetchSettings";

        public const string Version = "1.0.0";
        public const string AppName = "CustomerPortal";

        public static Settings Settings { get; set; }
        public static Customer Customer { get; set; }
        public static bool IsInReviewMode => (bool)Current.Resources["ReviewMode"];

        public App()
        {
            InitializeComponent();

            // The theme is picked once here, so a later change of the phone's theme is not
            // followed.
            Resources.MergedDictionaries.Add(RequestedTheme == OSAppTheme.Dark ? (ResourceDictionary)new DarkTheme() : new LightTheme());

            // LoginPage waits for the settings on the main thread, so they load on another thread.
            Task.Run(FetchSettings);

            MainPage = new MainPage();
        }

        private static async Task FetchSettings()
        {
            var content = await ConnectionWrapper.GetData(null, _urlFetchSettings);
            if (content != null)
                Settings = JsonConvert.DeserializeObject<Settings>(content);
        }
    }
}
