/*
 * Lists the free times on one chosen day, grouped by part of the day, and passes the tapped time
 * on to confirmation or registration. The constructor stores the treatments and employee in static
 * properties that ConfirmAppointmentPage reads later, so constructing another instance replaces
 * them. OnAppearing builds the query from those values and SelectFamilyMemberPage.CurrentCustomer,
 * then fetches once and fills the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomerPortal.Extensions;
using CustomerPortal.Models;
using CustomerPortal.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAvailabilitiesTimePage : ContentPage
    {
        private const string _url = "https://api.salonportal.example/appointment/[token]/FetchAvailabilitiesDay";

        /// <summary>
        /// The choices so far, read by ConfirmAppointmentPage.
        /// </summary>
        public static List<Treatment> Treatments { get; private set; }
        public static Employee Employee { get; private set; }

        private Availability _availability;

        public SelectAvailabilitiesTimePage(List<Treatment> treatments, Employee employee, Availability availability)
        {
            InitializeComponent();

            Treatments = treatments;
            Employee = employee;
            _availability = availability;
            labelDate.Text = availability.Description;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The list is set only after a successful load, so coming back from a later page does
            // not fetch again. A failed fetch or parse leaves it null, and the next appearance
            // retries; an empty result still sets an empty list.
            if (listViewAvailabilities.ItemsSource != null) return;

            string url = $"{_url}?date={_availability.DateTime}&{Treatments.QueryString()}";
            // An employee with an empty Id is the no-preference entry that SelectEmployeePage
            // lists, and it adds no employee filter.
            if (Employee != null && !Guid.Empty.Equals(Employee.Id))
                url += $"&idEmployee={Employee.Id}";
            if (SelectFamilyMemberPage.CurrentCustomer != null)
                url += $"&idCustomer={SelectFamilyMemberPage.CurrentCustomer.Id}";

            var content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
            if (content == null) return;

            List<Availability> availabilities;
            try
            {
                availabilities = JsonConvert.DeserializeObject<List<Availability>>(content);
            }
            catch (Exception exception)
            {
                LogService.LogError(exception, "FetchAvailabilitiesDay");
                return;
            }

            // Morning before noon, afternoon before six, evening after; empty parts are left out.
            var groups = new List<AvailabilityGroup>
            {
                new AvailabilityGroup(AppResources.label_appointment_morning, AvailabilityGroup.Periods.Morning),
                new AvailabilityGroup(AppResources.label_appointment_afternoon, AvailabilityGroup.Periods.Afternoon),
                new AvailabilityGroup(AppResources.label_appointment_evening, AvailabilityGroup.Periods.Evening)
            };
            foreach (var availability in availabilities)
            {
                var hour = availability.DateTime.ToDateTimeFromISO().Hour;
                // For example, 11:30 gives index 0, 12:00 and 17:59 give index 1, and 18:00 gives
                // index 2.
                groups[hour < 12 ? 0 : hour < 18 ? 1 : 2].Add(availability);
            }

            listViewAvailabilities.ItemsSource = groups.Where(w => w.Count > 0).ToList();
        }

        private async void listViewAvailabilities_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var availability = (Availability)e.Item;

            // Without a signed-in customer, the chosen time goes to RegisterPage instead, with
            // null as its first argument.
            if (App.Customer != null)
                await Navigation.PushAsync(new ConfirmAppointmentPage(availability));
            else
                await Navigation.PushAsync(new RegisterPage(null, availability));
        }
    }
}
