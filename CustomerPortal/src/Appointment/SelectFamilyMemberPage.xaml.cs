/*
 * Works out whom the appointment is for. FamilyMembers, which SelectHairstylePage also calls,
 * fetches the signed-in customer's family and keeps CurrentCustomer and IsFamilyMember in step
 * with that list. The page shows the same list, and a tap sets both properties before treatments
 * are chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CustomerPortal.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFamilyMemberPage : ContentPage
    {
        private const string _url = "https://api.salonportal.example/customer/[token]/FetchFamilyMembers";

        /// <summary>
        /// The customer the appointment is for: the signed-in customer or one of the family.
        /// </summary>
        public static Customer CurrentCustomer { get; set; }

        public static bool IsFamilyMember { get; set; }

        public SelectFamilyMemberPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The signed-in customer first, then the family; null without a customer. A member chosen
        /// earlier stays the current customer.
        /// </summary>
        public static async Task<List<Customer>> FamilyMembers()
        {
            if (App.Customer == null)
            {
                CurrentCustomer = null;
                IsFamilyMember = false;
                return null;
            }

            var familyMembers = new List<Customer> { App.Customer };
            // If the fetch or the parse fails, the list still holds the signed-in customer alone.
            var content = await ConnectionWrapper.GetData(null, $"{_url}?idCustomer={App.Customer.Id}", ConnectionWrapper.SuppressError.NoContent);
            if (content != null)
            {
                try
                {
                    familyMembers.AddRange(JsonConvert.DeserializeObject<List<Customer>>(content));
                }
                catch (Exception exception)
                {
                    LogService.LogError(exception, "FamilyMembers");
                }
            }

            // For example, a member chosen in an earlier booking whose Id is still in the fetched
            // list stays current. If that member is missing, because they were removed or the
            // fetch failed, the choice falls back to the signed-in customer.
            if (CurrentCustomer == null || !familyMembers.Any(f => f.Id == CurrentCustomer.Id))
            {
                CurrentCustomer = App.Customer;
                IsFamilyMember = false;
            }

            return familyMembers;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The list loads once per page instance; a null result leaves ItemsSource null, so the
            // next appearance calls FamilyMembers again.
            if (listViewFamilyMembers.ItemsSource == null)
                listViewFamilyMembers.ItemsSource = await FamilyMembers();
        }

        private async void listViewFamilyMembers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            CurrentCustomer = (Customer)e.Item;
            // Ids are compared, so tapping the first entry, the signed-in customer, gives false.
            IsFamilyMember = CurrentCustomer.Id != App.Customer.Id;

            await Navigation.PushAsync(new SelectTreatmentPage());
        }
    }
}
