/*
 * Loads Instagram items through a fresh view model each time the page appears, and shows a Dutch
 * connection-error alert and stops if loading throws. It then binds the list and fills each
 * templated cell's "media" layout with either a video player or an image, sized to the page width.
 * Cells and items are paired by position, so ItemsSource must be set before TemplatedItems is
 * walked. A link command opens a URL only if it parses as a URI.
 */
using System;
using System.Windows.Input;
using CustomerPortal.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Xamarin.Forms.Xaml;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramPage : ContentPage
    {
        public InstagramPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A new view model is created on every appearance, so the data is fetched again each
            // time the page is shown.
            var instagramViewModel = new InstagramViewModel();

            try
            {
                await instagramViewModel.InitDataAsync();
            }
            catch
            {
                await DisplayAlert("Verbindingsfout", "Er is een verbindingsfout opgetreden, er was een onderbreking in internetverbinding. Probeer het later opnieuw.", "Ok");
                return;
            }

            // Bind internet stream to ViewModel data
            BindingContext = instagramViewModel;
            listViewInstagram.ItemsSource = instagramViewModel.InstagramItems;

            var index = 0;
            // index pairs each cell with the item at the same position in InstagramItems, which
            // relies on TemplatedItems following the ItemsSource order.
            foreach (Cell c in listViewInstagram.TemplatedItems)
            {
                var media = c.FindByName<StackLayout>("media");

                // Dynamic display video or image (VideoPlayer is required for that)
                if (!string.IsNullOrWhiteSpace(instagramViewModel.InstagramItems[index].VideoStandardResolutionUrl))
                {
                    FormsVideoLibrary.VideoPlayer videoMedia = new FormsVideoLibrary.VideoPlayer();
                    videoMedia.Source = FormsVideoLibrary.VideoSource.FromUri(instagramViewModel.InstagramItems[index].VideoStandardResolutionUrl);
                    videoMedia.WidthRequest = Width;
                    // Height is width times the aspect value: a width of 360 and an aspect of 1.25
                    // give 450.
                    videoMedia.HeightRequest = Width * instagramViewModel.InstagramItems[index].VideoStandardResolutionAspect;
                    videoMedia.AutoPlay = false; 

                    media.Children.Add(videoMedia);

                }
                else if (!string.IsNullOrWhiteSpace(instagramViewModel.InstagramItems[index].ImageStandardResolutionUrl))
                {
                    Image imageMedia = new Image();
                    imageMedia.Source = instagramViewModel.InstagramItems[index].ImageStandardResolutionUrl;
                    imageMedia.Aspect = Aspect.AspectFit;
                    imageMedia.HeightRequest = Width * instagramViewModel.InstagramItems[index].ImageStandardResolutionAspect; // correct resized image height

                    media.Children.Add(imageMedia);
                }

                index++;
            }
        }

        /// <summary>
        /// Any string the Uri constructor rejects, including a relative path, yields false.
        /// </summary>
        private bool IsValidUri(string uri)
        {
            try
            {
                new Uri(uri);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Empty or unparsable URLs are ignored without any message to the user.
        /// </summary>
        public ICommand ClickCommand => new Command<string>(
            (string url) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(url) && IsValidUri(url))
                        Xamarin.Essentials.Launcher.OpenAsync(new Uri(url));
                }
                catch (Exception) { }
            }
        );

    }
}
