/*
 * Builds the tabbed main page. The first page of the appointment tab and the Facebook, Instagram
 * and portfolio tabs depend on app resource flags and review mode.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();

            var isReview = App.IsInReviewMode;
            // In review mode, booking starts at hairstyle selection and skips login.
            if (isReview)
                appointmentPage.PushAsync(new Appointment.SelectHairstylePage());
            else
                appointmentPage.PushAsync(new Appointment.LoginPage());

            // Each flag key must exist in the app resources and hold a bool. Review mode hides the
            // tab either way.
            if (!(bool)Application.Current.Resources["UseFacebook"] || isReview)
                Children.Remove(menuFacebook);
            if (!(bool)Application.Current.Resources["UseInstagram"] || isReview)
                Children.Remove(menuInstagram);
            if (!(bool)Application.Current.Resources["UsePortfolio"] || isReview)
                Children.Remove(menuPortfolio);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Mirrors the selected tab's title onto the page, or null when no tab is selected.
            this.Title = this.CurrentPage?.Title;
        }
    }
}
