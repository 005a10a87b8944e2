/*
 * Lists the chain's branches. A tap stores the tapped branch, switches ConnectionWrapper to that
 * branch's token and clears the treatments chosen so far. It then moves on to choosing a family
 * member or, for a customer with no family, straight to treatments.
 */
using System;
using System.Collections.Generic;
using CustomerPortal.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectBranchPage : ContentPage
    {
        public const string UrlFetchBranches = "https://api.salonportal.example/appointment/[token]/FetchBranches";

        public static Branch SelectedBranch { get; set; }

        private List<Customer> _familyMembers;

        public SelectBranchPage(List<Customer> familyMembers)
        {
            InitializeComponent();
            _familyMembers = familyMembers;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The fetch happens once per page instance. A failed fetch or parse leaves ItemsSource
            // null, so the next appearance tries again.
            if (listViewBranches.ItemsSource != null) return;

            var content = await ConnectionWrapper.GetData(this, UrlFetchBranches);
            if (content == null) return;
            try
            {
                listViewBranches.ItemsSource = JsonConvert.DeserializeObject<List<Branch>>(content);
            }
            catch (Exception exception)
            {
                LogService.LogError(exception, "FetchBranches");
            }
        }

        private async void listViewBranches_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The chosen branch's token is used in every later request, and the treatments are
            // those of that branch.
            SelectedBranch = (Branch)e.Item;
            ConnectionWrapper.Token = SelectedBranch.Token;
            SelectTreatmentPage.ClearTreatments();

            // A null list means no signed-in customer, as FamilyMembers returns. A list of one
            // holds only the signed-in customer. In both cases the family page is skipped, since
            // Count > 1 is false.
            if (_familyMembers?.Count > 1)
                await Navigation.PushAsync(new SelectFamilyMemberPage());
            else
                await Navigation.PushAsync(new SelectTreatmentPage());
        }
    }
}
