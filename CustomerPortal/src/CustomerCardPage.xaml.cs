/*
 * Shows a customer's card with their name, barcode text and credits. Closing pops the modal stack,
 * so the page must be opened modally.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerCardPage : ContentPage
    {
        public CustomerCardPage(string fullName, string barcode, int credits)
        {
            InitializeComponent();

            labelFullName.Text = fullName;
            labelBarcode.Text = barcode;
            labelCredits.Text = credits.ToString();
        }

        private async void buttonClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
