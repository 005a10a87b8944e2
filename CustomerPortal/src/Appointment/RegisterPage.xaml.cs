using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using CustomerPortal.Models;
using CustomerPortal.Resources;
using CustomerPortal.Extensions;
using CustomerPortal.Behaviors;
using static CustomerPortal.Resources.AppResources;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        private const string _urlSearchCustomers = "https://api.belvibex.nl/customer/[token]/Search?email={0}";
        private const string _urlCreateCustomer = "https://api.belvibex.nl/customer/[token]/Create";
        private const string _urlFetchCountries = "https://api.belvibex.nl/customer/[token]/FetchCountries";
        private const string _urlValidationCode = "https://api.belvibex.nl/shortmessage/[token]/RequestValidationCode?telephone={0}";
        private const string _urlZipCode = "https://api.belvibex.nl/zipcode/FetchAddress?zipCode={0}&houseNumberFull={1}";

        public static ObservableCollection<Country> Countries = new ObservableCollection<Country>() {
            new Country() { Code = "1", CountryCode = "NL", Description = "Nederland", ZipMask = "9999 ZZ" }
        };

        public static ObservableCollection<Gender> Genders = new ObservableCollection<Gender>() {
            new Gender("M", form_title_mister),
            new Gender("F", form_title_madam),
            new Gender("O", form_title_different)
        };
        private bool _isBirthdayDateSelected = false;
        private Availability _availability = null;
        private SelectDefaultPageViewModel _context = new SelectDefaultPageViewModel();

        /// <summary>
        /// Constructor, initializes the UI.
        /// </summary>
        /// <param name="email">
        /// The email address that was filled in on the login page.
        /// Since the user has not been registred yet, this is pre-filled on the register page.
        /// </param>
        /// <param name="availability">
        /// The selected availability.
        /// For simple registrations, the availability is not known, so this value is null.
        /// </param>
        public RegisterPage(string email, Availability availability = null)
        {
            // We only have availability when it is a simple registration request,
            // because the plugin does not yet support all options.
            _availability = availability;
            // Full registration only when no availability is passed. The simple flow, which comes
            // from the appointment screens, gets the reduced form.
            _context.IsFullRegister = availability == null;
            InitializeComponent();
            if (!_context.IsFullRegister)
            {
                // Removed controls keep their initial, hidden error state, so ValidateInputs still
                // reads them and treats them as valid.
                tableView.Root.Remove(tableSectionAddress);
                tableSectionAccount.Remove(entryPassword);
                tableSectionAccount.Remove(entryPasswordConfirm);
                tableSectionPersonal.Remove(viewCellInitials);
                tableSectionPersonal.Remove(viewCellBirthday);
                buttonRegister.Text = AppResources.label_appointment_check;
                tableSectionAccount.Title = AppResources.label_email;
                tableSectionTermsAndConditions.Title = char.ToUpper(@checkbox_terms_and_privacy_2[0]) + @checkbox_terms_and_privacy_2.Substring(1);
            }
            BindingContext = _context;

            // Prefil the email address from the login page.
            entryEmail.Text = email;
            // The mask "99-99999999" is 11 characters long, which matches the 11-character minimum
            // enforced by the telephone validators.
            entryTelephone.Behaviors.Add(new MaskedBehavior() { Mask = "99-99999999" });
            // Prefill "06-" uses 3 of the 11 characters, so 8 more digits are needed before the
            // length error clears.
            entryTelephone.Text = "06-";
            FetchCountries();
            pickerGender.ItemsSource = Genders;
        }

        private async void FetchCountries()
        {
            // Street and city stay read-only for the "9999 ZZ" mask because ValidateZipCode fills
            // them. Other masks need manual entry.
            entryAddress.IsEnabled = entryCity.IsEnabled = (entryZipCode.Mask != "9999 ZZ");
            // Bind the built-in single-country list first, so the pickers have items while the
            // request is pending.
            pickerCountry.ItemsSource = Countries;
            pickerCountryTelephone.ItemsSource = Countries;

            // Fetch the available countries.
            string response = await ConnectionWrapper.GetData(this, _urlFetchCountries);
            // On a failed request, the built-in list and the XAML zip mask stay in use.
            if (response == null)
            {
                return;
            }
            try
            {
                // Countries is static, so this replaces the list for every instance of this page.
                // Later picker indexes point into this list.
                Countries = JsonConvert.DeserializeObject<ObservableCollection<Country>>(response);
                // We have only one country to show, no need to choose the country.
                if (Countries.Count <= 1)
                {
                    pickerCountry.IsVisible = false;
                    pickerCountryTelephone.IsVisible = false;
                    return;
                }
            }
            catch (Exception exception)
            {
                LogService.LogError(exception, "FetchCountries");
                return;
            }

            // Setting the index raises the SelectedIndexChanged handlers. These read Countries[0],
            // which is already the fetched list, and the telephone handler resets the number to
            // its prefix.
            pickerCountry.SelectedIndex = 0;
            pickerCountry.ItemsSource = Countries;
            pickerCountry.Title = Countries[0].Description;

            pickerCountryTelephone.SelectedIndex = 0;
            pickerCountryTelephone.ItemsSource = Countries;
            pickerCountryTelephone.Title = Countries[0].CountryCode;

            // Applied after the pickers, so the mask always ends up as that of the first fetched
            // country.
            entryZipCode.Mask = Countries[0].ZipMask;
        }

        /// <summary>
        /// Opens the revocation page in the browser when the user clicks the link.
        /// </summary>
        private async void disclaimer_Clicked(object sender, EventArgs e)
        {
            // Resource keys must exist and hold absolute URLs, or the Uri constructor throws
            // inside this async void handler.
            string url = Application.Current.Resources["disclaimerUrl"] as string;
            await Launcher.OpenAsync(new Uri(url));
        }

        /// <summary>
        /// Opens the privacy policy page in the browser when the user clicks the link.
        /// </summary>
        private async void privacy_Clicked(object sender, EventArgs e)
        {
            string url = Application.Current.Resources["privacyUrl"] as string;
            await Launcher.OpenAsync(new Uri(url));
        }


        /// <summary>
        /// Checks the email address for correct format and if it is not already known.
        /// </summary>
        private async Task<bool> ValidateEmailAddress(bool fromEntry = false)
        {
            // Runs in two modes: live while typing (fromEntry true) and as a final check before
            // creating the account (fromEntry false).
            string email = entryEmail.Text;

            if (email == null || !(email.IsValidEmail()))
            {
                entryEmail.ErrorText = Transform.ErrorInvalid(label_email, error_email_invalid);
                entryEmail.IsErrorVisible = true;
                return false;
            }
            // Simple registrations accept known addresses, so no server lookup is made.
            if (!_context.IsFullRegister)
            {
                entryEmail.IsErrorVisible = false;
                return true;
            }
            string url = string.Format(_urlSearchCustomers, Uri.EscapeDataString(email));
            // An empty reply (no content) means no customer has this address. That error is
            // suppressed, not shown.
            string response = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
            List<Customer> customers = null;
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    customers = JsonConvert.DeserializeObject<List<Customer>>(response);
                }
                catch (Exception exception)
                {
                    // A reply that cannot be parsed leaves customers null, so the address is
                    // accepted.
                    LogService.LogError(exception, "ValidateEmailAddress");
                }
            }
            if (customers != null && customers.Count >= 1)
            {
                entryEmail.ErrorText = error_email_known_short;
                entryEmail.IsErrorVisible = true;
                // While typing, the field is only marked. On submit, the user is alerted and sent
                // to the login page.
                if (!fromEntry)
                {
                    await DisplayAlert(error_header, error_email_known, label_ok);
                    await Navigation.PushAsync(new LoginPage());
                }
                return false;
            }
            entryEmail.IsErrorVisible = false;
            return true;
        }

        /// <summary>
        /// Validates the entered email address when tapped anywhere else on the screen.
        /// </summary>
        private async void entryEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so a full registration makes one search request per
            // character once the format is valid.
            await ValidateEmailAddress(true);
        }

        /// <summary>
        /// Verifies if the password has the correct length on each key tapped.
        /// </summary>
        private void entryPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Live checking only clears or updates an error that is already shown. The first error
            // appears on Unfocused, so typing is not flagged too early.
            if (!entryPassword.IsErrorVisible)
            {
                return;
            }
            entryPassword.ErrorText = Transform.ErrorMinLength(label_password, 5);
            // An empty password is not flagged here. Only 1 to 4 characters count as too short.
            entryPassword.IsErrorVisible = (e.NewTextValue?.Length > 0) && (e.NewTextValue?.Length < 5);
        }

        /// <summary>
        /// Validate the password when tapped anywhere else on the screen.
        /// </summary>
        private void entryPassword_Unfocused(object sender, FocusEventArgs e)
        {
            entryPassword.ErrorText = Transform.ErrorMinLength(label_password, 5);
            entryPassword.IsErrorVisible = (entryPassword.Text?.Length > 0) && (entryPassword.Text?.Length < 5);
        }

        /// <summary>
        /// Verifies if the confirmation password is the same on each key tapped.
        /// </summary>
        private void entryPasswordConfirm_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!entryPasswordConfirm.IsErrorVisible)
            {
                return;
            }
            entryPasswordConfirm.ErrorText = Transform.ErrorCompare(label_password, label_password_confirm);
            // Mismatch is hidden while the password itself is in error, so only one password error
            // shows at a time.
            entryPasswordConfirm.IsErrorVisible = (!entryPassword.IsErrorVisible) && ((e.NewTextValue ?? "") != (entryPassword.Text ?? ""));
        }

        /// <summary>
        /// Validate the password and if the password is the same as in the password field when tapped anywhere else on the screen.
        /// </summary>
        private void entryPasswordConfirm_Unfocused(object sender, FocusEventArgs e)
        {
            entryPasswordConfirm.ErrorText = Transform.ErrorCompare(label_password, label_password_confirm);
            entryPasswordConfirm.IsErrorVisible = (!entryPassword.IsErrorVisible) && ((entryPasswordConfirm.Text ?? "") != (entryPassword.Text ?? ""));
        }

        /// <summary>
        /// Adds or removes the point after each letter in the initials.
        /// </summary>
        private void entryInitials_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text below raises this handler again. It stops because the text then ends in
            // '.'.
            if (e.NewTextValue.Length <= 0)
            {
                return;
            }
            // Backspace over an auto-added dot also removes the letter before it, e.g. "A.B."
            // becomes "A.B", then "A.".
            if (e.NewTextValue?.Length < e.OldTextValue?.Length && e.OldTextValue[e.OldTextValue.Length - 1] == '.')
            {
                entryInitials.Text = entryInitials.Text.Substring(0, e.NewTextValue.Length - 1);
            }
            else
            {
                // Typing a letter appends a dot, e.g. "A.B" becomes "A.B.". A typed dot after the
                // auto dot is collapsed by the next line.
                if (e.NewTextValue[e.NewTextValue.Length - 1] != '.') entryInitials.Text += ".";
                if (entryInitials.Text.Contains("..")) entryInitials.Text = entryInitials.Text.Replace("..", ".");
            }
        }

        /// <summary>
        /// Validates the initials to not be empty nor only have 1 character, after tapping outside of the entry box for the initials.
        /// </summary>
        private void entryInitials_Unfocused(object sender, FocusEventArgs e)
        {
            labelErrorEntryInitials.Text = Transform.ErrorEmpty(label_initials);
            // A null text compares as false, so an untouched field shows no error. "A." (2
            // characters) passes.
            bool isErrorVisible = entryInitials.Text?.Length < 2;
            // Skips the resize when the visibility would not change, to avoid needless layout
            // passes.
            if (labelErrorEntryInitials.IsVisible == isErrorVisible)
            {
                return;
            }
            labelErrorEntryInitials.IsVisible = isErrorVisible;
            // Heights are paired: label 17 and cell 44 with the error, label 0 and cell 20
            // without. The 20 matches the XAML HeightRequest.
            labelErrorEntryInitials.HeightRequest = isErrorVisible ? 17 : 0;
            layoutEntryInitials.HeightRequest = isErrorVisible ? 44 : 20;
            // Raising a change for a dummy name, then the cell resize, makes the table re-measure
            // the row.
            this.OnPropertyChanged(nameof(entryInitials_Unfocused));  // Hack to force a size change.
            entryInitials.ViewCellSizeChange();
        }

        /// <summary>
        /// Verifies if the first name has the correct length on each key tapped.
        /// </summary>
        private void entryFirstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!entryFirstName.IsErrorVisible)
            {
                return;
            }
            entryFirstName.ErrorText = Transform.ErrorMinLength(label_firstname, 2);
            // Same null rule as the initials: a null text gives no error.
            entryFirstName.IsErrorVisible = entryFirstName.Text?.Length < 2;
        }

        /// <summary>
        /// Validates the first name to have at least 2 characters, after tapping outside of the entry box for the first name.
        /// </summary>
        private void entryFirstName_Unfocused(object sender, FocusEventArgs e)
        {
            entryFirstName.ErrorText = Transform.ErrorMinLength(label_firstname, 2);
            entryFirstName.IsErrorVisible = (entryFirstName.Text?.Length ?? 0) < 2;
        }

        /// <summary>
        /// Verifies if the last name has the correct length on each key tapped.
        /// </summary>
        private void entryLastName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!entryLastName.IsErrorVisible)
            {
                return;
            }
            entryLastName.ErrorText = Transform.ErrorMinLength(label_lastname, 2);
            entryLastName.IsErrorVisible = entryLastName.Text?.Length < 2;
        }

        /// <summary>
        /// Validates the last name to have at least 2 characters, after tapping outside of the entry box for the last name.
        /// Note the set of the middle name when the last name contains a middle name.
        /// </summary>
        private void entryLastName_Unfocused(object sender, FocusEventArgs e)
        {
            string corrected = "";
            // Transform.LastName may split off a part into corrected, which is offered as the
            // middle name.
            entryLastName.Text = Transform.LastName(entryLastName.Text, ref corrected);
            // The middle name is replaced only by a longer value, so one the user typed is not
            // shortened.
            if (corrected?.Length > (entryMiddleName.Text?.Length ?? 0)) entryMiddleName.Text = corrected;

            entryLastName.ErrorText = Transform.ErrorMinLength(label_lastname, 2);
            entryLastName.IsErrorVisible = (entryLastName.Text?.Length ?? 0) < 2;
        }

        /// <summary>
        /// A date selector is pressed, now it is no longer allowed to remove the birthday entry (for couples only).
        /// </summary>
        private void datePickerBirthday_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The birthday is sent only after the user picks a date. The XAML default 01/01/1980
            // is never submitted on its own.
            _isBirthdayDateSelected = true;
        }

        /// <summary>
        /// Verifies if the zip code has the correct length on each key tapped.
        /// </summary>
        private void entryZipCode_TextChanged(object sender, EventArgs e)
        {
            // Fire-and-forget address lookup. The length check below runs before its result
            // arrives.
            ValidateZipCode();
            if (!entryZipCode.IsErrorVisible)
            {
                return;
            }
            // Error minimum is 4 characters, but the address lookup waits for 5.
            entryZipCode.ErrorText = Transform.ErrorMinLength(label_zipcode, 4);
            entryZipCode.IsErrorVisible = entryZipCode.Text?.Length < 4;
        }

        /// <summary>
        /// Validates the zip code to have at least 4 characters, after tapping outside of the entry box for the zip code.
        /// </summary>
        private void entryZipCode_Unfocused(object sender, FocusEventArgs e)
        {
            entryZipCode.ErrorText = Transform.ErrorMinLength(label_zipcode, 4);
            entryZipCode.IsErrorVisible = (entryZipCode.Text?.Length ?? 0) < 4;
        }

        /// <summary>
        ///  Verifies if the house number is not empty on each key tapped.
        /// </summary>
        private void entryHouseNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Either the zip code or the house number may complete the pair needed for the lookup.
            ValidateZipCode();
            // As with the other fields, the live check only clears an error first shown on
            // Unfocused.
            if (!labelErrorEntryHouseNumber.IsVisible)
            {
                return;
            }
            bool isVisible = entryHouseNumber.Text?.Length < 1;
            if (labelErrorEntryHouseNumber.IsVisible == isVisible)
            {
                return;
            }
            labelErrorEntryHouseNumber.Text = Transform.ErrorEmpty(label_housenumber);
            labelErrorEntryHouseNumber.IsVisible = isVisible;
            labelErrorEntryHouseNumber.HeightRequest = isVisible ? 17 : 0;
            layoutEntryHouseNumber.HeightRequest = isVisible ? 44 : 20;
            this.OnPropertyChanged(nameof(entryHouseNumber_TextChanged));  // Hack to force a size change.
            entryHouseNumber.ViewCellSizeChange();
        }

        /// <summary>
        /// Validates the house number to not be empty, after tapping outside of the entry box for the house number.
        /// </summary>
        private void entryHouseNumber_Unfocused(object sender, FocusEventArgs e)
        {
            labelErrorEntryHouseNumber.Text = Transform.ErrorEmpty(label_housenumber);
            bool isErrorVisible = (entryHouseNumber.Text?.Length ?? 0) < 1;
            if (labelErrorEntryHouseNumber.IsVisible == isErrorVisible)
            {
                return;
            }
            labelErrorEntryHouseNumber.IsVisible = isErrorVisible;
            labelErrorEntryHouseNumber.HeightRequest = isErrorVisible ? 17 : 0;
            layoutEntryHouseNumber.HeightRequest = isErrorVisible ? 44 : 20;
            this.OnPropertyChanged(nameof(entryHouseNumber_Unfocused));  // Hack to force a size change.
            entryHouseNumber.ViewCellSizeChange();
        }

        /// <summary>
        /// Validate the address to input at least 2 characters.
        /// </summary>
        private void entryAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!entryAddress.IsErrorVisible)
            {
                return;
            }
            entryAddress.ErrorText = Transform.ErrorMinLength(label_street, 2);
            entryAddress.IsErrorVisible = entryAddress.Text?.Length < 2;
        }

        /// <summary>
        /// Validate the address to have at least 2 characters, after tapping outside of the entry box for the address.
        /// </summary>
        private void entryAddress_Unfocused(object sender, FocusEventArgs e)
        {
            entryAddress.ErrorText = Transform.ErrorMinLength(label_street, 2);
            entryAddress.IsErrorVisible = entryAddress.Text?.Length < 2;
        }

        /// <summary>
        /// Verifies if the city name has the correct length after each input.
        /// </summary>
        private void entryCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!entryCity.IsErrorVisible)
            {
                return;
            }
            entryCity.ErrorText = Transform.ErrorMinLength(label_city, 2);
            entryCity.IsErrorVisible = entryCity.Text?.Length < 2;
        }

        /// <summary>
        /// Validates the city to have at least 2 characters, after tapping outside of the entry box for the city.
        /// </summary>
        private void entryCity_Unfocused(object sender, FocusEventArgs e)
        {
            entryCity.ErrorText = Transform.ErrorMinLength(label_city, 2);
            entryCity.IsErrorVisible = entryCity.Text?.Length < 2;
        }

        /// <summary>
        /// Verifies if the telephone number has the correct length whenever there is an input.
        /// </summary>
        private void entryTelephone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!labelErrorTelephone.IsVisible)
            {
                return;
            }
            // Compare the full masked text, including the dash, with 11 characters.
            bool isVisible = entryTelephone.Text?.Length < 11;
            if (labelErrorTelephone.IsVisible == isVisible)
            {
                return;
            }
            labelErrorTelephone.Text = Transform.ErrorMinLength(label_mobilephone, 11);
            labelErrorTelephone.IsVisible = isVisible;
            labelErrorTelephone.HeightRequest = isVisible ? 17 : 0;
            // The telephone cell grows from 90 to 112, that is the label height plus spacing. 90
            // matches the XAML HeightRequest.
            layoutEntryTelephone.HeightRequest = isVisible ? 112 : 90;
            this.OnPropertyChanged(nameof(entryTelephone_TextChanged));  // Hack to force a size change.
            entryTelephone.ViewCellSizeChange();
        }

        /// <summary>
        /// Validates the telephone to have at least 11 characters, after tapping outside of the entry box for the telephone.
        /// </summary>
        private void entryTelephone_Unfocused(object sender, FocusEventArgs e)
        {
            labelErrorTelephone.Text = Transform.ErrorMinLength(label_mobilephone, 11);
            bool isErrorVisible = ((entryTelephone.Text?.Length ?? 0) < 11);
            if (labelErrorTelephone.IsVisible == isErrorVisible)
            {
                return;
            }
            labelErrorTelephone.IsVisible = isErrorVisible;
            labelErrorTelephone.HeightRequest = isErrorVisible ? 17 : 0;
            layoutEntryTelephone.HeightRequest = isErrorVisible ? 112 : 90;
            this.OnPropertyChanged(nameof(entryTelephone_Unfocused));  // Hack to force a size change.
            entryTelephone.ViewCellSizeChange();
        }

        /// <summary>
        /// Validates the zipcode by sending it to the api with a housenumber.
        /// </summary>
        private async void ValidateZipCode()
        {
            // No request until there are at least 5 zip characters and a house number, so partial
            // input does not call the service.
            if (entryZipCode?.Text == null || entryHouseNumber?.Text == null || entryZipCode.Text.Length < 5 || entryHouseNumber.Text.Length < 1)
            {
                return;
            }
            string url = string.Format(_urlZipCode, entryZipCode.Text, entryHouseNumber.Text);

            // Uses the api to check if the zipcode and housenumber exist
            // If so it fills in the address and the city.
            try
            {
                // Lookups are not cancelled. A reply for a zip code or house number that has
                // changed since is dropped, so it can't overwrite the fields.
                string response = await ConnectionWrapper.GetData(this, url);
                if (response == null || url != string.Format(_urlZipCode, entryZipCode.Text, entryHouseNumber.Text))
                {
                    return;
                }
                AddressValidated addressValidated = JsonConvert.DeserializeObject<AddressValidated>(response);
                // Overwrites whatever street and city were typed. A parse failure leaves them
                // unchanged and is only logged.
                entryAddress.Text = addressValidated.Address;
                entryCity.Text = addressValidated.City;
            }
            catch (Exception exception)
            {
                LogService.LogError(exception, "ValidateZipCode");
            }
        }

        /// <summary>
        /// Checks all inputs for errors, if one is found.
        /// </summary>
        /// <returns> Returns if errors are found. (True = no errors found) </returns>
        private bool ValidateInputs()
        {
            bool valid = true;
            // Only the first failing check decides the result. The terms switch is checked only
            // when every field passes, and it gets its own alert.
            if (entryEmail.IsErrorVisible) valid = false;
            else if (entryPassword.IsErrorVisible) valid = false;
            else if (entryPasswordConfirm.IsErrorVisible) valid = false;
            else if (_context.IsFullRegister && pickerGender.SelectedIndex == -1) valid = false;
            else if (entryFirstName.IsErrorVisible) valid = false;
            else if (entryLastName.IsErrorVisible) valid = false;
            else if (entryZipCode.IsErrorVisible) valid = false;
            else if (labelErrorEntryHouseNumber.IsVisible) valid = false;
            else if (entryAddress.IsErrorVisible) valid = false;
            else if (entryCity.IsErrorVisible) valid = false;
            else if (labelErrorTelephone.IsVisible) valid = false;
            else if (!switchDisclaimerAndPrivacy.IsToggled)
            {
                // The alert is not awaited, so the method returns false at once.
                DisplayAlert(@form_terms_header, @error_checkbox_terms_and_privacy, @label_ok);
                return false;
            }
            if (!valid) DisplayAlert(@error_header , @error_register, @label_ok);

            return valid;
        }

        /// <summary>
        /// Checks for all required values with the use of validation functions.
        /// if its okay, it processes the information and sends it to the portal.
        /// </summary>
        private async void buttonRegister_Clicked(object sender, EventArgs e)
        {
            // Fields that were never focused are checked here as if the user had left them.
            entryFirstName_Unfocused(sender, null);
            entryLastName_Unfocused(sender, null);
            entryTelephone_Unfocused(sender, null);
            if (_context.IsFullRegister)
            {
                entryPasswordConfirm_Unfocused(sender, null);
                entryZipCode_Unfocused(sender, null);
                entryHouseNumber_Unfocused(sender, null);
            }
            else
                await ValidateEmailAddress(true);
            if (!ValidateInputs()) return;

            // Simple registration request, we already have the availability but still need to register the user.
            if (_availability != null)
            {
                // Simple registration skips the known-email lookup and the account creation, and
                // goes straight to the appointment confirmation.
                var passby = new Customer();
                passby.Email = entryEmail.Text;
                passby.FirstName = entryFirstName.Text;
                passby.MiddleName = entryMiddleName.Text;
                passby.LastName = entryLastName.Text;
                passby.TelephoneMobile = entryTelephone.Text;
                passby.IndicatorGender = SelectHairstylePage.IndicatorGender;
                // If the Hairlength is disabled in the portal, this value is empty and should not be updated.
                passby.IndicatorHairlength = App.Settings?.DisableHairLength == true ? new char?() : SelectHairstylePage.IndicatorHairlength;

                string validationGuid = null;
                // A null Settings or DisableSms true skips the code request, and validationGuid
                // stays null.
                if (App.Settings?.DisableSms == false)
                {
                    // Request a SMS validation code to be sent.
                    string url = string.Format(_urlValidationCode, passby.TelephoneMobile);
                    string countryCode = null;
                    int index = pickerCountryTelephone.SelectedIndex;
                    if (index != -1)
                    {
                        // The index is valid only while Countries is the same list bound to
                        // pickerCountryTelephone.
                        countryCode = Countries[index].CountryCode;
                    }
                    if (countryCode != null)
                    {
                        passby.TelephoneMobileCountryCountryCode = countryCode;
                        url = url + "&countryCode=" + countryCode;
                    }
                    string response = await ConnectionWrapper.GetData(this, url, ConnectionWrapper.SuppressError.NoContent);
                    if (response == null)
                    {
                        // A failed code request keeps the user on this page.
                        return;
                    }
                    // The service returns a JSON string, so the surrounding quotes are stripped to
                    // get the bare value.
                    validationGuid = response.Replace("\"", "");
                }

                // Ask final confirmation and request the appointment.
                await Navigation.PushAsync(new ConfirmAppointmentPage(_availability, passby, validationGuid));
                return;
            }

            // The final, non-live email check may alert and navigate to the login page when the
            // address is known.
            bool isCorrect = await ValidateEmailAddress();
            if (!isCorrect) return;

            // Blocks double submission. It is re-enabled after the post whatever the result.
            buttonRegister.IsEnabled = false;

            // Build the request with the request form.
            var customer = new Customer();
            // The letters follow the order of the Genders list.
            if (pickerGender.SelectedIndex == 0) customer.IndicatorGender = 'M';
            else if (pickerGender.SelectedIndex == 1) customer.IndicatorGender = 'F';
            else if (pickerGender.SelectedIndex == 2) customer.IndicatorGender = 'O';
            customer.Initials = entryInitials.Text;
            customer.FirstName = entryFirstName.Text;
            customer.MiddleName = entryMiddleName.Text;
            customer.LastName = entryLastName.Text;
            customer.Email = entryEmail.Text;
            customer.Password = entryPassword.Text;
            customer.TelephoneMobile = entryTelephone.Text;
            customer.Zip = entryZipCode.Text;
            customer.HouseNumber = entryHouseNumber.Text;
            // Index 0 and no selection both fall back to the first country.
            customer.Country = pickerCountry.SelectedIndex > 0 ? Countries[pickerCountry.SelectedIndex].CountryCode : Countries[0].CountryCode;  // Index 0 = Unknown.
            if (_isBirthdayDateSelected) customer.Birthday = datePickerBirthday.Date.ToISO();
            customer.IsMailingAllowed = switchMailing.IsToggled;

            // Request the customer creation.
            var request = new { customer };
            string content = JsonConvert.SerializeObject(request);
            // All errors are suppressed. Server messages in the body are mapped to alerts below.
            string result = await ConnectionWrapper.PostData(this, _urlCreateCustomer, content, ConnectionWrapper.SuppressError.All);
            buttonRegister.IsEnabled = true;
            if (result == null)
            {
                return;
            }
            // A created customer comes back with its Id, and its fields may hold any of the words
            // below, so only another answer is read for errors.
            Customer created = null;
            try { created = JsonConvert.DeserializeObject<Customer>(result); } catch { }
            // Errors are detected by substrings in the lower-cased body. The first matching rule
            // wins, so reordering these checks changes which message is shown.
            string check = created != null && created.Id != Guid.Empty ? "" : result.ToLower();
            if (check.Contains("required") && check.Contains("firstname"))  // Something isn't filled that is needed.
            {
                await DisplayAlert(@error_header, Transform.ErrorInvalid(label_firstname, null), label_ok);
                return;
            }
            if (check.Contains("required") && check.Contains("zip"))  // Something isn't filled that is needed.
            {
                await DisplayAlert(@error_header, @error_zipcode_invalid, label_ok);
                return;
            }
            if (check.Contains("required") && check.Contains("password"))  // Something isn't filled that is needed.
            {
                await DisplayAlert(@error_header, Transform.ErrorInvalid(label_password, null), label_ok);
                return;
            }
            if (check.Contains("bad") && check.Contains("indicatorgender"))  // Somethings wrong with the gender choice.
            {
                await DisplayAlert(@error_header, Transform.ErrorInvalid(label_title, null), label_ok);
                return;
            }
            if (check.Contains("bad") && check.Contains("email"))  // Something wrong with the email.
            {
                await DisplayAlert(error_header, Transform.ErrorInvalid(label_email, null), label_ok);
                return;
            }
            if (check.Contains("bad") && check.Contains("mobile"))  // Something wrong with the mobilphone number.
            {
                await DisplayAlert(error_header, Transform.ErrorInvalid(label_mobilephone, null), label_ok);
                return;
            }
            // "bad" with "already" is shown as the zip-code message for an already known customer.
            if (check.Contains("bad") && check.Contains("already"))
            {
                await DisplayAlert(error_header, error_zipcode_customer_known, label_ok);
                return;
            }
            try
            {
                // Succeeded, go to the login
                App.Customer = JsonConvert.DeserializeObject<Customer>(result);
                await DisplayAlert(register_customer_header, label_registered, label_ok);
                // Credentials are stored before navigation, so the login page can use them.
                LoginPage.SaveLogin(customer.Email, customer.Password);
                await Navigation.PushAsync(new LoginPage());
            }
            catch (Exception exception)
            {
                LogService.LogError(exception, "buttonRegister_Clicked");
                await DisplayAlert(error_header, error_register, label_ok);
            }
        }

        /// <summary>
        /// Callback from the picker when another item is selected.
        /// If the zip code changes because of the different zip code mask, the entered zip code is reset.
        /// Also disables the editing of the address and city fields since it is taken from the zip code.
        /// </summary>
        private void pickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = pickerCountry.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            // A change of mask clears zip code, house number, street and city, because the old
            // values do not fit the new format.
            if (entryZipCode.Mask != Countries[index].ZipMask)
            {
                entryZipCode.Mask = Countries[index].ZipMask;
                entryZipCode.Text = entryAddress.Text = entryCity.Text = entryHouseNumber.Text = "";
            }
            // Same rule as in FetchCountries: street and city are read-only only for the "9999 ZZ"
            // mask.
            entryAddress.IsEnabled = entryCity.IsEnabled = (entryZipCode.Mask != "9999 ZZ");
        }

        /// <summary>
        /// Callback from the picker when another item is selected.
        /// Reset the telephone and adjusts the mask to set the begin part to a checker phone number prefix.
        /// </summary>
        private void pickerCountryTelephone_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = pickerCountryTelephone.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            string countryCode = Countries[index].CountryCode;
            string mask = "99-99999999";   // Minimum 2 digit, Maximum 10.
            switch (countryCode)
            {
                case "UK": mask = "99-99999999"; break;
                case "BE": mask = "9999-999999"; break;  // Minimum 10, Maximum 10.
                case "DE": mask = "9999-9999999"; break;  // Minimum 11, Maximum 11.
            }
            // Assumes the first behavior is the MaskedBehavior added in the constructor.
            string currentMask = entryTelephone.Behaviors?.Count > 0 ? ((MaskedBehavior)entryTelephone.Behaviors[0]).Mask : mask;
            // The prefix is always reset. When the mask is unchanged, such as NL to UK (both
            // "99-99999999"), it stays "06-".
            entryTelephone.Text = "06-";
            // The country prefix is set only when the mask actually changes.
            if (mask != currentMask)
            {
                entryTelephone.Behaviors.Clear();
                entryTelephone.Behaviors.Add(new MaskedBehavior() { Mask = mask });
                switch (countryCode)
                {
                    case "UK": entryTelephone.Text = "07911-"; break;
                    case "BE": entryTelephone.Text = "04"; break;  // This includes the '-'.
                    case "DE": entryTelephone.Text = "01"; break;  // This includes the '-'.
                }
            }
        }
    }
}
