/*
 * Confirms a booking whose treatments, employee and time slot were chosen on earlier pages.
 * Treatments and employee come from static state on SelectAvailabilitiesTimePage, and the slot,
 * walk-in customer and validation guid come from the constructor. Each time the page appears it
 * sends the user back to the first missing choice, or else fills in the summary. For a walk-in
 * customer with SMS enabled outside review mode, the confirm button stays hidden until the server
 * accepts a six-digit code, and a one-shot timer offers a resend. Confirming posts the booking,
 * adds a calendar entry and returns to the first tab of the root TabbedPage.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Plugin.Connectivity.Abstractions;
using CustomerPortal.Resources;
using CustomerPortal.Models;
using CustomerPortal.Extensions;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmAppointmentPage : ContentPage
    {
        #region Protected Properties
        protected string PictureUrl {
            get; private set;
        }

        protected string EmployeeDescription {
            get; private set;
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// This template has no format slots of its own; {0} and {1} come from the parameters
        /// suffix appended to it before string.Format runs.
        /// </summary>
        private const string _urlCreateAppointment = "https://api.bookingportal.example/appointment/[token]/CreateAppointment";
        private const string _urlRetryValidationCode = "https://api.bookingportal.example/shortmessage/[token]/RequestValidationCodeRetry?guid={0}&telephone={1}";
        private const string _urlIsCodeValid = "https://api.bookingportal.example/shortmessage/[token]/IsCodeValid?guid={0}&validationCode={1}";

        /// <summary>
        /// Serves as the BindingContext; the timer sets its IsSelected flag to reveal the retry
        /// controls.
        /// </summary>
        private SelectDefaultPageViewModel _context = new SelectDefaultPageViewModel();
        /// <summary>
        /// Identifies the SMS code request; both the resend and the code check send it, escaped, as
        /// the guid value.
        /// </summary>
        private string _validationGuid = null;

        private List<Treatment> _treatments;
        private Customer _passby;
        private Employee _employee;
        private Availability _availability;
        /// <summary>
        /// Created only when the code section is shown, which is why the text handler uses
        /// null-conditional calls.
        /// </summary>
        private Timer _timer;
        #endregion

        #region Constructors
        /// <summary>
        /// A null passby means a known customer, who is identified later through
        /// SelectFamilyMemberPage instead.
        /// </summary>
        public ConfirmAppointmentPage(Availability availability, Customer passby = null, string validationGuid = null)
        {
            InitializeComponent();
            BindingContext = _context;

            _treatments = SelectAvailabilitiesTimePage.Treatments;
            _passby = passby;
            _validationGuid = validationGuid;
            _employee = SelectAvailabilitiesTimePage.Employee;
            _availability = availability;
            // With App.Settings null, DisableSms == false compares null to false and yields false,
            // so the section stays hidden.
            layoutVerification.IsVisible = _passby != null && !App.IsInReviewMode && App.Settings?.DisableSms == false;
            // Where the code section is shown, the confirm button stays hidden until
            // entryConfirmation_TextChanged accepts a code. Only that handler shows it again;
            // review mode keeps it shown.
            if (_passby != null && !App.IsInReviewMode && App.Settings?.DisableSms == false)
            {
                SetTimerRetry();
                buttonConfirmAppointment.IsVisible = false;
            }

            // The resource holds a literal backslash-n backslash-r pair, which is swapped for the
            // platform newline.
            editorRemark.Placeholder = AppResources.label_remark.Replace("\\n\\r", Environment.NewLine);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Null becomes an empty string, and reserved characters are percent-encoded, so "a
        /// b&amp;c" becomes "a%20b%26c".
        /// </summary>
        private static string EncodeQueryValue(object value)
        {
            return Uri.EscapeDataString(value?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// The timer fires once after 15 seconds because AutoReset is false; the text handler
        /// restarts it.
        /// </summary>
        private void SetTimerRetry()
        {
            _timer = new Timer(15000);
            _timer.Elapsed += _timer_Elapsed;
            _timer.AutoReset = false;
            _timer.Start();
        }

        /// <summary>
        /// Timers elapse off the UI thread, so the change is made on it. Assigning BindingContext
        /// again makes the IsSelected-bound retry label and button re-evaluate.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _context.IsSelected = true;
                BindingContext = _context;
            });
        }

        /// <summary>
        /// Because this runs on every OnAppearing, returning from a pushed selection page repeats
        /// these checks until all three choices exist.
        /// </summary>
        private async void FetchAppointmentDetails()
        {
            //-- FORCE VALIDATION AND ALLOW ONLY NAVIGATION --//
            // Only the first missing choice is asked for; nothing below runs without all three.
            if (_treatments == null || _treatments.Count <= 0)
            {
                await Navigation.PushAsync(new SelectTreatmentPage());
                return;
            }

            if (_employee == null)
            {
                await Navigation.PushAsync(new SelectEmployeePage(_treatments));
                return;
            }

            if (_availability == null)
            {
                await Navigation.PushAsync(new SelectAvailabilitiesDatePage(_treatments, _employee));
                return;
            }
            //-- FORCE VALIDATION AND ALLOW ONLY NAVIGATION --//

            //-- POPULATE --//
            if (_employee.Id == _availability.IdEmployee)
                circleImageEmployee.Source = _employee.PictureUrl;
            else
                circleImageEmployee.Source = "no_preference";
            
            // The treatment text is used only when exactly one treatment is chosen, and the
            // employee's name only when the slot belongs to that employee. The date and time both
            // come from the slot's ISO string.
            labelAvailabilityDescription.Text = string.Format(AppResources.label_appointment_description, _treatments.Count == 1 ? _treatments[0].DescriptionTranslated : AppResources.treatment_multiple, _employee.Id == _availability.IdEmployee ? _employee.FirstName : AppResources.employee_no_preference, _availability.DateTime.ToDateTimeFromISO().ToShortDateString(), _availability.DateTime.ToDateTimeFromISO().ToShortTimeString());
        }
        #endregion

        #region Override Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            FetchAppointmentDetails();
        }
        #endregion

        #region Event Handlers
        private async void buttonConfirmAppointment_Clicked(object sender, EventArgs e)
        {
            // Review mode shows success without posting anything, then goes to the root and the
            // first tab.
            if (App.IsInReviewMode)
            {
                await DisplayAlert(AppResources.label_success, AppResources.appointment_confirmed_success_header, AppResources.label_ok);
                await Navigation.PopToRootAsync(false);
                TabbedPage mainPage = Application.Current.MainPage as TabbedPage;
                mainPage.CurrentPage = mainPage.Children[0];
                return;
            }

            //-- POST FORM VALUE --//
            buttonConfirmAppointment.IsEnabled = false;
            _context.RaisePropertyChanged("buttonConfirmAppointment");
            // {0} receives the treatments' query string and {1} the slot's DateTime when the URL
            // is formatted below.
            string parameters = "?{0}&dateTime={1}";
            if (_employee.Id == _availability.IdEmployee)
                parameters += "&isPreferred=true";

            // A chosen family member is booked by id, with the signed-in customer's email
            // attached.
            if (SelectFamilyMemberPage.CurrentCustomer != null)
            {
                parameters += $"&idCustomer={SelectFamilyMemberPage.CurrentCustomer.Id}";

                if (SelectFamilyMemberPage.IsFamilyMember)
                    parameters += $"&email={EncodeQueryValue(App.Customer.Email)}";
            }
            else
            {
                // Collapses one double space, so "Ann", an empty middle name and "Lee" give "Ann
                // Lee" and then "Ann Lee".
                string customerName = (_passby.FirstName + " " + _passby.MiddleName + " " + _passby.LastName).Replace("  ", " ");
                parameters += $"&customerName={EncodeQueryValue(customerName)}&indicatorGender={EncodeQueryValue(_passby.IndicatorGender)}&indicatorHairlength={EncodeQueryValue(_passby.IndicatorHairlength)}&telephone={EncodeQueryValue(_passby.TelephoneMobile)}&email={EncodeQueryValue(_passby.Email)}";
            }
            
            // idEmployee is sent only when the slot names an employee.
            if (_availability.IdEmployee != null)
                parameters += $"&idEmployee={_availability.IdEmployee}";

            // The remark always starts with "Via APP" and a newline, and the whole text is encoded
            // as one value.
            parameters += "&remark=" + EncodeQueryValue($"Via APP{Environment.NewLine}" + editorRemark.Text);

            string url = string.Format(_urlCreateAppointment + parameters, _treatments.QueryString(), _availability.DateTime);
            // The button was disabled before this call so it cannot be tapped twice; both outcomes
            // below enable it again.
            bool response = await ConnectionWrapper.PostData(this, url, null, true);
            //-- POST FORM VALUE --//

            //-- DISPLAY --//
            if (response)
            {
                await DisplayAlert(AppResources.label_success, AppResources.appointment_confirmed_success_header, AppResources.label_ok);

                //-- ADD TO CALENDAR --//
                Branch branch = SelectBranchPage.SelectedBranch;
                // With no selected branch, the title ends in a space, the location is null and the
                // coordinates stay 0, 0.
                string title = AppResources.label_appointment_with + " " + branch?.Name;
                string location = branch?.AddressCity;

                double latitude = 0;
                double longitude = 0;
                if (branch?.Position != null)
                {
                    latitude = branch.Position.Latitude;
                    longitude = branch.Position.Longitude;
                }

                // This uses the first treatment's Description, not its translated text, followed
                // by the slot's full description.
                string description = _treatments.Count > 0 ? _treatments[0].Description + Environment.NewLine + Environment.NewLine + _availability.FullDescription : AppResources.treatment_choose_treatment;
                // The platform implementation is resolved through DependencyService. A failure
                // only shows an alert, and navigation still goes ahead.
                bool inCalendar = await DependencyService.Get<ICalendarReminder>().AddAppointment(title, description, location, latitude, longitude, _availability.DateTime.ToDateTimeFromISO(), _availability.Duration);
                if (!inCalendar)
                    await DisplayAlert(AppResources.label_invalid, AppResources.error_calendar, AppResources.label_ok);
                //-- ADD TO CALENDAR --//

				buttonConfirmAppointment.IsEnabled = true;
                // After booking, the stack returns to the root page and the first tab is selected.
                await Navigation.PopToRootAsync(false);
                TabbedPage mainPage = Application.Current.MainPage as TabbedPage;
                mainPage.CurrentPage = mainPage.Children[0];
            }
            else
            {
                // On failure the user stays on the page and can try again.
                await DisplayAlert(AppResources.appointment_confirmed_header_failed, AppResources.error_appointment, AppResources.label_ok);
                buttonConfirmAppointment.IsEnabled = true;
            }
            //-- DISPLAY --//

        }

        /// <summary>
        /// Asks the server to send a new code for the same guid and phone number, adding a
        /// countryCode only when the customer has one.
        /// </summary>
        private void buttonRetry_Clicked(object sender, EventArgs e)
        {
            string url = string.Format(_urlRetryValidationCode, EncodeQueryValue(_validationGuid), EncodeQueryValue(_passby.TelephoneMobile));
            if (_passby.TelephoneMobileCountryCountryCode != null)
            {
                //-- Use telephone country prefix --//
                url += "&countryCode=" + EncodeQueryValue(_passby.TelephoneMobileCountryCountryCode);
            }

            // The call is not awaited and its result is ignored; an empty response raises no
            // error.
            ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
        }

        /// <summary>
        /// Stopping and starting the timer on each keystroke restarts the 15-second countdown from
        /// the last edit.
        /// </summary>
        private async void entryConfirmation_TextChanged(object sender, TextChangedEventArgs e)
        {
            _timer?.Stop();

            //-- Trick to start new loop --//
            _timer?.Start();

            string code = e.NewTextValue;
            // Only an input of exactly six characters is checked, and the response must equal the
            // literal text "true".
            if (code.Length == 6)
            {
                string url = string.Format(_urlIsCodeValid, EncodeQueryValue(_validationGuid), EncodeQueryValue(code));
                string content = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
                if (content == "true")
                {
                    await DisplayAlert(AppResources.label_success, AppResources.appointment_confirm_code_valid, AppResources.label_ok);
                    // The code section is hidden and the confirm button shown; nothing else makes
                    // that button visible again.
                    layoutVerification.IsVisible = false;
                    buttonConfirmAppointment.IsVisible = true;
                }
                else
                    await DisplayAlert(AppResources.error_invalid, AppResources.appointment_confirm_code_invalid, AppResources.label_ok);
            }
        }
        #endregion
    }
}
