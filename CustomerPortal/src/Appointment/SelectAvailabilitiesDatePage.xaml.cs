/*
 * Loads appointment slots for the chosen treatments and employee from a web service, one calendar
 * month and then a later one, and shows them grouped by week in a list. OnAppearing starts the
 * load only while the list has no items source. GetAvailabilities builds each request URL, fetches
 * and deserializes both months, merges them and passes the result to GroupAvailabilities, which
 * puts each slot into one of ten week groups through FindAvailabilityGroup. Tapping a slot opens
 * the time page with the treatments, the employee and that slot.
 */
using CustomerPortal.Extensions;
using CustomerPortal.Models;
using CustomerPortal.Resources;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAvailabilitiesDatePage : ContentPage
    {
        const string _url = "https://api.portal.example/appointment/[token]/FetchAvailabilitiesMonth";

        /// <summary>
        /// Set as the page's BindingContext in the constructor.
        /// </summary>
        SelectDefaultPageViewModel _context = new SelectDefaultPageViewModel();
        private List<Treatment> _treatments;
        private Employee _employee;

        public SelectAvailabilitiesDatePage(List<Treatment> treatments, Employee employee)
        {
            InitializeComponent();

            this.BindingContext = _context;

            _treatments = treatments;
            _employee = employee;
        }

        /// <summary>
        /// Returns the first group whose WeekNumber matches. A week that matches no group falls
        /// through to the last group, which GroupAvailabilities makes the catch-all with week -1.
        /// The list must not be empty, or indexing Count - 1 throws.
        /// </summary>
        private AvailabilityGroup FindAvailabilityGroup(ref List<AvailabilityGroup> availabilityGroups, int weekNumber)
        {
            foreach (AvailabilityGroup availabilityGroup in availabilityGroups)
                if (availabilityGroup.WeekNumber == weekNumber)
                    return availabilityGroup;

            return availabilityGroups[availabilityGroups.Count - 1];
        }

        private List<AvailabilityGroup> GroupAvailabilities(List<Availability> availabilities)
        {
            // Nine dated groups, for today plus 0, 7, … 56 days, then the catch-all. The catch-all
            // must stay last because FindAvailabilityGroup returns the last entry when nothing
            // matches. For example, a slot 70 days ahead matches no dated group and lands in the
            // catch-all.
            List<AvailabilityGroup> availabilityGroups = new List<AvailabilityGroup>
            {
                new AvailabilityGroup(AppResources.appointment_date_this_week, DateTime.Today.ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_next_week, DateTime.Today.AddDays(7).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_two_weeks, DateTime.Today.AddDays(14).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_three_weeks, DateTime.Today.AddDays(21).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_four_weeks, DateTime.Today.AddDays(28).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_five_weeks, DateTime.Today.AddDays(35).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_six_weeks, DateTime.Today.AddDays(42).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_seven_weeks, DateTime.Today.AddDays(49).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_eighth_weeks, DateTime.Today.AddDays(56).ToWeekNumber()),
                new AvailabilityGroup(AppResources.appointment_date_later, -1)
            };

            // If parsing a slot's date throws, the error is logged and the groups filled so far
            // are returned without the remaining slots. A null list also ends up here and leaves
            // every group empty.
            try
            {
                foreach (Availability availability in availabilities)
                {
                    int weekNumber = availability.DateTime.ToDateTimeFromISO().ToWeekNumber();
                    AvailabilityGroup availabilityGroup = FindAvailabilityGroup(ref availabilityGroups, weekNumber);
                    availabilityGroup.Add(availability);
                }
            }
            catch (Exception exception)
            {
                LogService.LogError(exception);
            }

            return availabilityGroups;
        }

        private async Task<List<AvailabilityGroup>> GetAvailabilities()
        {
            // With no treatments, or no employee, the matching selection page is pushed on top of
            // this one.
            if (_treatments == null || _treatments.Count <= 0)
                await Navigation.PushAsync(new SelectTreatmentPage());

            if (_employee == null)
                await Navigation.PushAsync(new SelectEmployeePage(_treatments));

            string url = $"{_url}?month={DateTime.Today.Month}&year={DateTime.Today.Year}&{_treatments.QueryString()}";

            // An employee whose Id is the empty Guid counts as no preference, so no employee
            // filter is added. IsNoPreference is static on Availability, so the flag applies to
            // every instance, not only to this page's slots.
            if (_employee != null && !Guid.Empty.Equals(_employee.Id))
            {
                url += $"&idEmployee={_employee.Id}";
                Availability.IsNoPreference = false;
            }
            else
                Availability.IsNoPreference = true;

            if (SelectFamilyMemberPage.CurrentCustomer != null)
                url += $"&idCustomer={SelectFamilyMemberPage.CurrentCustomer.Id}";

            // A null result leaves availabilities null, and the second request then asks for next
            // month.
            string content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);

            List<Availability> availabilities = null;
            if (content != null)
            {
                // If the body does not deserialize, the request is sent once more with
                // SuppressError.None. A second parse failure is only logged.
                try
                {
                    availabilities = JsonConvert.DeserializeObject<List<Availability>>(content);
                }
                catch
                {
                    content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.None);
                    if (content != null)
                    {
                        try
                        {
                            availabilities = JsonConvert.DeserializeObject<List<Availability>>(content);
                        }
                        catch (Exception exception)
                        {
                            LogService.LogError(exception, "GetAvailabilities");
                        }
                    }
                }
            }

            // The second request starts one month after the last returned slot, or next month if
            // the first request gave nothing. This assumes the service returns slots in date
            // order. For example, if the last slot is on 20 March, the second request asks for
            // April.
            DateTime lastAvailabilityDate = availabilities != null && availabilities.Count > 0 ?
                availabilities[availabilities.Count - 1].DateTime.ToDateTimeFromISO().AddMonths(1) :
                DateTime.Today.AddMonths(1);
            // The second URL uses the same treatment, employee and customer filters but leaves
            // IsNoPreference as the first part set it.
            url = $"{_url}?month={lastAvailabilityDate.Month}&year={lastAvailabilityDate.Year}&{_treatments.QueryString()}";

            if (_employee != null && !Guid.Empty.Equals(_employee.Id))
                url += $"&idEmployee={_employee.Id}";

            if (SelectFamilyMemberPage.CurrentCustomer != null)
                url += $"&idCustomer={SelectFamilyMemberPage.CurrentCustomer.Id}";

            content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);

            List<Availability> availabilitiesMore = null;
            // Static, like IsNoPreference. It becomes null when there is no employee.
            Availability.EmployeeFirstName = _employee?.FirstName;
            if (content != null)
            {
                try
                {
                    availabilitiesMore = JsonConvert.DeserializeObject<List<Availability>>(content);
                }
                catch
                {
                    // The same single retry as for the first month. A second failure leaves
                    // availabilitiesMore null.
                    content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
                    if (content != null)
                    {
                        try
                        {
                            availabilitiesMore = JsonConvert.DeserializeObject<List<Availability>>(content);
                        }
                        catch (Exception exception)
                        {
                            LogService.LogError(exception, "GetAvailabilities");
                        }
                    }
                }
            }

            // The later month's slots are appended after the first month's. If both requests fail,
            // null reaches GroupAvailabilities and ten empty groups are returned.
            if (availabilitiesMore != null)
            {
                if (availabilities == null)
                    availabilities = availabilitiesMore;
                else
                    availabilities.AddRange(availabilitiesMore);
            }

            List<AvailabilityGroup> availabilityGroups = GroupAvailabilities(availabilities);
            return availabilityGroups;
        }

        /// <summary>
        /// A set ItemsSource means the slots are already loaded, so coming back to this page skips
        /// the reload. During a load the layout is dimmed and the indicator is shown until
        /// GetAvailabilities returns.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (listViewAvailabilities.ItemsSource != null)
            {
                base.OnAppearing();
                return;
            }

            layoutAvailabilities.Opacity = 0.3;
            activityIndicator.IsVisible = true;

            base.OnAppearing();

            listViewAvailabilities.ItemsSource = await GetAvailabilities();

            layoutAvailabilities.Opacity = 1;
            activityIndicator.IsVisible = false;
        }

        private async void listViewAvailabilities_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the row from staying selected, so the same slot can be
            // tapped again later.
            Availability availability = (Availability)listViewAvailabilities.SelectedItem;
            listViewAvailabilities.SelectedItem = null;
            await Navigation.PushAsync(new SelectAvailabilitiesTimePage(_treatments, _employee, availability));
        }
    }
}
