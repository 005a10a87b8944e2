/*
 * Runs the Xamarin.Forms app as the Android launcher activity and also opens for view intents on
 * two custom URI schemes with host "login". OnCreate sets up TLS, layouts, plugins and device info
 * before loading the shared App. OnBackPressed replaces the hardware back button with Shell
 * navigation: on some pages it jumps to the first menu item, otherwise it pops one level. In two
 * cases it subscribes Current_Navigated, which re-checks the landing page and then unsubscribes
 * itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Provider;
using System;
using ZXing.Mobile;
using static Android.Widget.Toast;
using Environment = Android.OS.Environment;
using Plugin.CurrentActivity;
using CustomerPortal.Shared;
using CustomerPortal;
using CustomerPortal.Mobile;

namespace CustomerPortal.Droid
{
    /// <summary>
    /// These configuration changes keep the activity from being recreated on rotation, resize, UI
    /// mode or keyboard change. SingleTop makes an incoming login intent reuse the running instance
    /// when it is on top.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.MyUser | ConfigChanges.ScreenLayout | ConfigChanges.Keyboard| ConfigChanges.KeyboardHidden)]
   [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataSchemes = new[] { "karooiot", "com.zentaza.indemandiot.karoocpoclient"},
              DataHost = "login",
              AutoVerify =true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            AndroidTlsProvider.Create();
            // Tab and toolbar layouts must be set before base.OnCreate, which inflates them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);
            // Registering the current activity here lets OnBackPressed and Current_Navigated reach
            // the Application object later.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            MobileBarcodeScanner.Initialize(Android.App.Application.Context);
            // Device manufacturer and model go into shared constants before LoadApplication builds
            // the App, so shared code can read them.
            CustomerConstants.Manufacturer = Android.OS.Build.Manufacturer;
            CustomerConstants.Model = Android.OS.Build.Model;
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Sentry.Xamarin.Forms.SentryXamarinFormsPlatformConfiguration.Init();
            Xamarin.Auth.Presenters.XamarinAndroid.AuthenticationConfiguration.Init(this, savedInstanceState);
            LoadApplication(new CustomerPortal.App()); 
        }
        // base.OnBackPressed is never called, so back never finishes the activity; if MainPage is
        // not a Shell, back does nothing.
        public override void OnBackPressed()
        {
            var parentPage = Xamarin.Forms.Application.Current?.MainPage as Xamarin.Forms.Shell;
            if (parentPage != null)
            {
                var amplifier = CrossCurrentActivity.Current.Activity.Application as Amplifier;

                // From the Login page with a non-empty menu, back jumps to menu[0]; with an empty
                // menu nothing happens.
                if (parentPage.CurrentPage.Title == "Login")
                {
                    if(amplifier.menu.Count > 0)
                    parentPage.CurrentItem = amplifier.menu[0];
                }
                else if ((parentPage.CurrentPage.Parent as Xamarin.Forms.BaseShellItem)?.Title == "Account")
                {
                    // The handler is attached before switching items so it sees the navigation
                    // this switch causes.
                    Xamarin.Forms.Shell.Current.Navigated += Current_Navigated;
                    parentPage.CurrentItem = Xamarin.Forms.Shell.Current.Items[0];
                }
                else if(amplifier.menu.Count == 1 && parentPage.CurrentPage.Title != "Welcome")
                {
                    if (amplifier.menu.Count > 0)
                    {
                        Xamarin.Forms.Shell.Current.Navigated += Current_Navigated;
                        parentPage.CurrentItem = amplifier.menu[0];
                    }
                }
                else
                {
                    // Pops one level; the returned Task is not awaited.
                    parentPage.GoToAsync("..");
                }
            }
        }

        // If the landing page is Login, or the menu has one entry, it redirects to menu[0]. It
        // always detaches at the end, so it runs once per subscription.
        private void Current_Navigated(object sender, Xamarin.Forms.ShellNavigatedEventArgs e)
        {
            var amplifier = CrossCurrentActivity.Current.Activity.Application as Amplifier;
            var p = Xamarin.Forms.Shell.Current.CurrentPage as Xamarin.Forms.ContentPage;
            if (p != null && p.Title == "Login")
            {
                if(amplifier.menu.Count > 0)
                {
                    Xamarin.Forms.Shell.Current.CurrentItem = amplifier.menu[0];
                }
            }
            else if(amplifier.menu.Count == 1 )
            {
                if (Xamarin.Forms.Shell.Current.Items.Count > 0)
                {
                    Xamarin.Forms.Shell.Current.CurrentItem = amplifier.menu[0];
                }
            }
            Xamarin.Forms.Shell.Current.Navigated -= Current_Navigated;
        }
    }
}
