/*
 * Loads and shows the signed-in customer's card data each time the page appears. OnAppearing calls
 * FetchCardInformation, which first makes sure App.Customer is set, trying a stored login if
 * needed. It then requests the card information once and caches it in _cardInformation. The cached
 * Barcode decides whether the card button is visible. The button opens a modal page built from the
 * customer's name and the cached barcode and credits.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using CustomerPortal.Models;
using Newtonsoft.Json;
using CustomerPortal.Appointment;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// The customer id is appended to this endpoint as a query parameter in
        /// FetchCardInformation.
        /// </summary>
        const string _url = "https://api.portal.example/customer/[token]/FetchCardInformation";

        /// <summary>
        /// A null value means no fetch has finished yet, so the next appearance sends a request.
        /// </summary>
        CardInformation _cardInformation = null;

        public HomePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            FetchCardInformation();
        }

        private async void FetchCardInformation()
        {
            if (App.Customer == null)
            {
                LoginPage lp = new LoginPage();
                await lp.FetchExistingLoginAsync();
            }

            // The second check covers the case where restoring a login left App.Customer unset;
            // the page then loads no card data.
            if (App.Customer == null) return;
            
            // On a cache hit no request is made; only the button visibility is refreshed from the
            // stored barcode.
            if (_cardInformation != null)
            {
                buttonCustomerCard.IsVisible = !string.IsNullOrWhiteSpace(_cardInformation.Barcode);

                return;
            }

            var url = $"{_url}?idCustomer={App.Customer.Id}";
            var content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
            if (content != null)
            {
                try
                {
                    _cardInformation = JsonConvert.DeserializeObject<CardInformation>(content);

                    // Shown only for a card with a barcode, as on later appearances.
                    buttonCustomerCard.IsVisible = !string.IsNullOrWhiteSpace(_cardInformation.Barcode);
                }
                catch (Exception exception)
                {
                    // A failed parse leaves _cardInformation null, so the next appearance retries
                    // the request.
                    LogService.LogError(exception, "FetchCardInformation");
                }
            }
            else
                _cardInformation = new CardInformation();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushModalAsync(new NavigationPage(new CustomerCardPage(App.Customer.FullName, _cardInformation.Barcode, _cardInformation.Credits)));
        }
    }
}
