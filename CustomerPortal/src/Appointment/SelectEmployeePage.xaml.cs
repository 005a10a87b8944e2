/*
 * Lists the stylists who can do the chosen treatments, for the current customer when one is set.
 * The tapped entry, which may be the no-preference one, is passed with the treatments to the day
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomerPortal.Extensions;
using CustomerPortal.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectEmployeePage : ContentPage
    {
        private const string _url = "https://api.salonportal.example/appointment/[token]/FetchEmployees";

        private List<Treatment> _treatments;

        public SelectEmployeePage(List<Treatment> treatments)
        {
            InitializeComponent();
            _treatments = treatments;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A failed fetch or parse leaves the list unset, so the next appearance tries again.
            // An empty result is kept and not fetched again.
            if (listViewEmployees.ItemsSource != null) return;

            string url = $"{_url}?{_treatments.QueryString()}";
            if (SelectFamilyMemberPage.CurrentCustomer != null)
                url += $"&idCustomer={SelectFamilyMemberPage.CurrentCustomer.Id}";

            List<Employee> employees = null;
            var content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
            if (content != null)
            {
                try
                {
                    employees = JsonConvert.DeserializeObject<List<Employee>>(content);
                }
                catch (Exception exception)
                {
                    LogService.LogError(exception, "FetchEmployees");
                }
            }

            // When employees is null, the lifted comparison null > 0 is false, so the label shows
            // for a failed load as well as for an empty one.
            labelNoneAvailable.IsVisible = !(employees?.Count > 0);
            if (employees == null) return;

            // The no-preference entry goes first or last as the chain's settings say.
            var noPreference = employees.Where(w => w.Id == Guid.Empty).ToList();
            var stylists = employees.Where(w => w.Id != Guid.Empty).ToList();
            // Without settings, the ?? gives false, so the no-preference entry goes after the
            // stylists.
            listViewEmployees.ItemsSource = (App.Settings?.NoPreferenceFirst ?? false) ? noPreference.Concat(stylists).ToList() : stylists.Concat(noPreference).ToList();
        }

        private async void listViewEmployees_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await Navigation.PushAsync(new SelectAvailabilitiesDatePage(_treatments, (Employee)e.Item));
        }
    }
}
