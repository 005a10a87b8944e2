namespace CustomerPortal.Appointment
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using CustomerPortal.Extensions;
    using Newtonsoft.Json;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Resx = CustomerPortal.Resources.AppResources;

    /// <summary>
    /// Represents login page class
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private const string _urlLoginCustomer = "https://api.salonportal.example/customer/[token]/Login";
        private const string _urlSearchCustomers = "https://api.salonportal.example/customer/[token]/Search";
        private const string _urlResetCustomerPassword = "https://api.salonportal.example/customer/[token]/ResetPassword";

        /// <summary>
        /// Gets or sets a value indicating whether whether user navigates or not
        /// </summary>
        public static bool UserNavigate { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginPage"/> class.
        /// </summary>
        public LoginPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when [appearing].
        /// </summary>
        protected async override void OnAppearing()
        {
            // Auto-login runs only when this page is not covering the treatment, branch or family
            // member selection pages. Returning from those pages therefore skips the stored
            // credential lookup and leaves the fields as they are.
            if (!(this.Parent is NavigationPage parent) ||
                (parent.CurrentPage.GetType() != typeof(SelectTreatmentPage)
                && parent.CurrentPage.GetType() != typeof(SelectBranchPage)
                && parent.CurrentPage.GetType() != typeof(SelectFamilyMemberPage)))
            {
                await this.FetchExistingLoginAsync();
            }

            base.OnAppearing();

            // In review mode registration is hidden. Sign-in and continuing without an account
            // stay available.
            if (App.IsInReviewMode)
            {
                this.buttonRegister.IsVisible = false;
            }
        }

        /// <summary>
        /// Fetches the existing login.
        /// </summary>
        public async Task FetchExistingLoginAsync()
        {
            // Shows the spinner while secure storage is read. The layouts start hidden in XAML, so
            // this page relies on EnableControls or navigation to reveal them.
            this.DisableControls();

            // fetch email to prepopulate the input
            var accounts = await SecureStorageAccountStore.FindAccountsForServiceAsync(App.AppName);
            Xamarin.Auth.Account account = null;

            // Only the first stored account for this app name is used.
            if (accounts != null && accounts.Count > 0)
            {
                account = accounts.FirstOrDefault();
            }

            string userName = null;
            string password = null;
            if (account == null)
            {
                if (password == null)
                {
                    this.EnableControls();

                    return;
                }
            }
            else
            {
                userName = account.Username;
                // Assumes a stored account always carries the "Password" property written by
                // SaveLogin.
                password = account.Properties["Password"];
            }

            this.entryEmail.Text = userName;
            this.entryPassword.Text = password;

            // Stored credentials are passed explicitly so they take priority over the entry
            // fields.
            await this.LoginCustomer(userName, password);
        }

        /// <summary>
        /// Saves the login.
        /// </summary>
        /// <param name="userName">The email.</param>
        /// <param name="password">The password.</param>
        public static async void SaveLogin(string userName, string password)
        {
            var account = new Xamarin.Auth.Account
            {
                Username = userName,
            };

            account.Properties.Add("Password", password);

            // Save the loginInfo securely
            Xamarin.Essentials.SecureStorage.RemoveAll();
            try
            {
                // Storage failures are ignored; the login itself has already succeeded.
                await SecureStorageAccountStore.SaveAsync(account, App.AppName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logins the customer.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>The task</returns>
        private async Task LoginCustomer(string userName = null, string password = null)
        {
            this.DisableControls();

            // An already signed-in customer skips the web call. While UserNavigate is set, the
            // page stays on screen with controls enabled instead of moving forward.
            if (App.Customer != null)
            {
                if (!UserNavigate)
                {
                    this.NextPage();
                }
                else
                {
                    this.EnableControls();
                }

                return;
            }

            if (userName == null)
            {
                userName = this.entryEmail.Text;
            }

            if (password == null)
            {
                password = this.entryPassword.Text;
            }

            // Names shorter than 3 characters are not sent. The form is simply re-enabled, with no
            // message.
            if (string.IsNullOrWhiteSpace(userName) || userName.Length < 3)
            {
                this.EnableControls();

                return;
            }

            var content = JsonConvert.SerializeObject(new { UserName = userName, Password = password });
            var response = await ConnectionWrapper.PostData(this, _urlLoginCustomer, content, ConnectionWrapper.SuppressError.None);

            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    App.Customer = JsonConvert.DeserializeObject<Models.Customer>(response);
                    // Credentials are stored only after the response parses into a customer, so a
                    // rejected login never overwrites the saved account.
                    SaveLogin(userName, password);
                }
                catch (Exception e)
                {
                    LogService.LogError(e, "LoginCustomer");
                    response = null;
                }
            }

            // A null response covers both a failed request and a failed parse. An empty or
            // whitespace response that is not null still leads to NextPage even though
            // App.Customer was not set.
            if (response == null)
            {
                this.EnableControls();
            }
            else
            {
                this.NextPage();
            }
        }

        /// <summary>
        /// Disables the controls.
        /// </summary>
        private void DisableControls()
        {
            this.layoutHeader.IsVisible = false;
            this.layoutLogin.IsVisible = false;
            this.activityIndicator.IsVisible = true;

            this.buttonLogin.IsEnabled = false;
        }

        /// <summary>
        /// Enables the controls.
        /// </summary>
        private void EnableControls()
        {
            this.layoutHeader.IsVisible = true;
            this.layoutLogin.IsVisible = true;
            this.activityIndicator.IsVisible = false;

            this.buttonLogin.IsEnabled = true;
        }

        /// <summary>
        /// Nexts the page.
        /// </summary>
        private async void NextPage()
        {
            var familyMembers = await SelectFamilyMemberPage.FamilyMembers();

            var timeOut = 10;
            // Waits for App.Settings in 500 ms steps, at most 10 times (about 5 seconds). After
            // that the branching below proceeds with whatever Settings holds, possibly null.
            while (App.Settings == null)
            {
                System.Threading.Thread.Sleep(500);
                timeOut--;

                if (timeOut <= 0)
                {
                    break;
                }
            }

            // Hairstyle selection comes first only when hair length is enabled in settings, the
            // current customer is not marked 'M', and no hair length is stored yet. Otherwise
            // multiple branches take precedence over family member choice. If settings never
            // arrived, the null-conditional checks send the customer straight to treatment
            // selection when there is no more than one family member.
            if (App.Settings?.DisableHairLength == false &&
                SelectFamilyMemberPage.CurrentCustomer.IndicatorGender != 'M' &&
                !SelectFamilyMemberPage.CurrentCustomer.IndicatorHairlength.HasValue)
            {
                await this.Navigation.PushAsync(new SelectHairstylePage());
            }
            else if (App.Settings?.HasMultipleBranches ?? false)
            {
                await this.Navigation.PushAsync(new SelectBranchPage(familyMembers));
            }
            else if (familyMembers?.Count > 1)
            {
                await this.Navigation.PushAsync(new SelectFamilyMemberPage());
            }
            else
            {
                await this.Navigation.PushAsync(new SelectTreatmentPage());
            }

            // Restores the form so it is usable if the customer navigates back to this page.
            this.EnableControls();
        }

        /// <summary>
        /// Handles the Completed event of the buttonLogin control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void EntryPassword_Completed(object sender, EventArgs e)
        {
            // Clearing the customer forces LoginCustomer to call the service with the typed
            // credentials instead of reusing an earlier session.
            App.Customer = null;

            await this.LoginCustomer(null, null);
        }

        /// <summary>
        /// Buttons the forgot password clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void ButtonForgotPassword_Clicked(object sender, EventArgs e)
        {
            string email = this.entryEmail.Text;
            if (string.IsNullOrWhiteSpace(email) || !email.IsValidEmail())
            {
                // Invalid email address
                await this.DisplayAlert(Resx.label_invalid, this.entryEmail.Placeholder + " " + Resx.error_email_invalid, Resx.label_ok);
                return;
            }

            var response = await ConnectionWrapper.GetData(this, string.Format(_urlSearchCustomers + "?email={0}", Uri.EscapeDataString(email)), ConnectionWrapper.SuppressError.NoContent);

            var customers = new System.Collections.Generic.List<Models.Customer>();
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    customers = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Customer>>(response);
                }
                catch (Exception e2)
                {
                    LogService.LogError(e2, "ButtonForgotPassword_Clicked");
                }
            }

            // An unknown email gets the same success message as a real request, so the dialog does
            // not reveal whether an account exists.
            if (customers == null || customers.Count == 0)
            {
                // If no customer is found, we don't want to give that information
                await this.DisplayAlert(Resx.label_success, Resx.label_password_requested, Resx.label_ok);
                return;
            }

            // When the search returns several customers, only the first receives the reset.
            var content = JsonConvert.SerializeObject(new { CustomerId = customers[0].Id });
            var success = await ConnectionWrapper.PostData(this, _urlResetCustomerPassword, content, true, ConnectionWrapper.SuppressError.None);

            if (success)
            {
                await this.DisplayAlert(Resx.label_success, Resx.label_password_requested, Resx.label_ok);
            }
            else
            {
                await this.DisplayAlert(Resx.label_invalid, Resx.error_unknown, Resx.label_ok);
            }
        }

        /// <summary>
        /// Handles the Clicked event of the buttonSkip control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void ButtonSkip_Clicked(object sender, EventArgs e)
        {
            // Continuing without an account drops any signed-in customer before booking starts at
            // hairstyle selection.
            App.Customer = null;
            await this.Navigation.PushAsync(new SelectHairstylePage());
        }

        /// <summary>
        /// Handles the Clicked event of the buttonRegister control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void ButtonRegister_Clicked(object sender, EventArgs e)
        {
            // Prefills registration with whatever email was typed, which may be empty.
            await this.Navigation.PushAsync(new RegisterPage(this.entryEmail.Text, null));
        }
    }
}
