/*
 * Drives the customer app through sign-in, password reset, dropping the signed-in customer and
 * registration against the in-memory salon service. It checks both the screen text and what the
 * service recorded in Requests, Outbox and Data["Customers"]. Every journey test begins with
 * Start.NewPhone(). Because the server's lists are static, counts are compared with a value read
 * just before the step. The last three tests call the name transforms, the masked entry behaviour
 * and the e-mail check directly.
 */
using System.Linq;
using CustomerPortal.Behaviors;
using CustomerPortal.Extensions;
using DeviceStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CustomerPortal.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Counts calls whose recorded path ends in /Login. The credentials travel in the request
        /// body, so the recorded "METHOD path?query" line has nothing after Login and EndsWith
        /// matches it.
        /// </summary>
        static int Logins => SalonApi.Server.Requests.Count(r => r.EndsWith("/Login"));

        [Fact]
        public void J8_SignInWithTypedStoredWrongAndTooShortNames()
        {
            Start.NewPhone();
            var logins = Logins;
            // A two-character user name is refused before any call, so the Login count read just
            // before stays the same.
            Start.SignIn("ab", "geheim123");
            Assert.Equal(logins, Logins);

            Screen.Clear("entryEmail");
            // customer/Login answers 204 when no customer has that e-mail (compared
            // case-insensitively) with exactly that password. The app shows this alert and offers
            // the forgotten-password link.
            Start.SignIn("jan@example.nl", "fout");
            Start.Shown("ALERT Ongeldig: Onjuist e-mail adres of wachtwoord.");
            Assert.Contains("(Forgot my password)", Screen.Show());

            Screen.Clear("entryPassword");
            // Only the password is retyped; the e-mail from the failed attempt is still in its
            // field.
            Screen.Type("entryPassword", "geheim123");
            Screen.Tap("buttonLogin");
            // A successful sign-in lists the people the customer can book for, including the
            // family member Emma.
            Assert.Contains("- Emma de Vries", Screen.Show());

            // After Start.App() the home page shows the customer card and the appointment flow
            // lists Jan without a new sign-in, so the sign-in persists.
            Start.App();
            Assert.Contains("(Customercard)", Screen.Show());
            Screen.Tap("Appointment");
            Assert.Contains("- Jan de Vries", Screen.Show());
        }

        [Fact]
        public void J9_ForgotPasswordMailsOnlyAKnownCustomer()
        {
            Start.NewPhone();
            Screen.Tap("Appointment");
            // "jan@" is not a whole known address, and the reset ends in the "unknown" alert
            // instead of a mail.
            Screen.Type("entryEmail", "jan@");
            Screen.Tap("Forgot my password");
            Start.Shown("ALERT Invalid: Email Sorry, the email address is unknown.");

            Screen.Clear("entryEmail");
            Screen.Type("entryEmail", "nobody@example.nl");
            Screen.Tap("Forgot my password");
            // An address with no customer gets the same success alert as a known one, yet the
            // Outbox stays empty. customer/ResetPassword mails only a customer it finds by id.
            Start.Shown("ALERT Succeeded: requested");
            Assert.Empty(SalonApi.Server.Outbox);

            Screen.Clear("entryEmail");
            Screen.Type("entryEmail", "jan@example.nl");
            Screen.Tap("Forgot my password");
            Assert.Equal(2, Phone.Messages.Count(m => m.StartsWith("ALERT Succeeded: requested")));
            Assert.StartsWith("jan@example.nl: ", SalonApi.Server.Outbox.Single());
        }

        [Fact]
        public void J10_ContinueWithoutAccountDropsTheCustomerAndOpensTheHairstylePage()
        {
            Start.NewPhone();
            // Jan books a Friday 10:00 men's cut so that App.Customer is set before it is dropped.
            Start.SignIn("jan@example.nl", "geheim123");
            Screen.Tap("Jan de Vries");
            Start.Choose("Knippen heren", "Bas", System.DayOfWeek.Friday, "10:00");
            Screen.Tap("buttonConfirmAppointment");
            Screen.Tap("Appointment");
            Assert.NotNull(App.Customer);

            // Going on without a customer card clears App.Customer and opens the page that offers
            // For men and For women.
            Screen.Tap("Don’t have a customercard?");

            Assert.Contains("(For men)", Screen.Show());
            Assert.Null(App.Customer);
        }

        [Fact]
        public void J11_FullRegistrationChecksTheFormAndCreatesACustomerWhoCanSignIn()
        {
            Start.NewPhone();
            Screen.Tap("Appointment");
            Screen.Type("entryEmail", "jan@example.nl");
            Screen.Tap("New client account");
            Assert.Contains("In this salon you’re already known as a client.", Screen.Show());
            Assert.Contains("<Nederland: >", Screen.Show());

            Screen.Clear("entryEmail");
            Screen.Type("entryEmail", "piet@example.nl");
            // "abc" is shorter than the 5-character minimum and differs from the confirmation
            // "abcde". While the password is too short only the length message is shown, not the
            // mismatch.
            Screen.Type("entryPassword", "abc");
            Screen.Type("entryPasswordConfirm", "abcde");
            Screen.Type("entryInitials", "PJ");
            // The typed surname is split: "van den" becomes the middle name and "berg" the last
            // name "Berg". Zip "3511AB" is shown as "3511 AB". Street and city come from
            // zipcode/FetchAddress, which answers only when a house number is given too.
            Screen.Type("entryLastName", "van den berg");
            Screen.Type("entryZipCode", "3511AB");
            Screen.Type("entryHouseNumber", "12");
            var form = Screen.Show();
            Assert.Contains("(Define your password) The {0} must contain at least {1} characters. 5", form);
            Assert.DoesNotContain("does not match", form);
            Assert.Contains("[Initials: P.J.]", form);
            Assert.Contains("[Middlename: van den]", form);
            Assert.Contains("[Lastname: Berg]", form);
            Assert.Contains("[Zipcode: 3511 AB]", form);
            Assert.Contains("[Street: Oudegracht]", form);
            Assert.Contains("[City: Utrecht]", form);

            // "de" is appended to "abc", giving "abcde", which now matches the confirmation.
            Screen.Type("entryPassword", "de");
            Screen.Type("entryFirstName", "Badr");
            Screen.Pick("pickerGender", "Mister");
            Screen.Tap("buttonRegister");
            Start.Shown("ALERT There are something wrong, see the red warning below");
            // The empty mobile number fails an 11-character minimum, the length of a number such
            // as "06-12345678".
            Assert.Contains("(Mobilephone) The {0} must contain at least {1} characters. 11", Screen.Show());

            // "12345678" is stored as "06-12345678" (asserted below), which has the 10 digits that
            // customer/Create requires.
            Screen.Type("entryTelephone", "12345678");
            Screen.Tap("buttonRegister");
            Start.Shown("ALERT Terms and conditions: You must agree");

            Screen.Toggle("switchDisclaimerAndPrivacy");
            // Tapping the policy text opens the salon's privacy page outside the app.
            Screen.Tap("I have read and understood the Privacy Policy");
            Assert.Contains("https://www.salon.example/privacy", Phone.Opened);
            Screen.Tap("buttonRegister");

            Start.Shown("ALERT Fill in the form to register as a Customer");
            // customer/Create appends the new customer to Data["Customers"] with a new Id and Age
            // -1, so the last entry is Piet.
            var piet = SalonApi.Server.Data["Customers"].AsArray().Last();
            Assert.Equal("piet@example.nl", (string)piet["Email"]);
            Assert.Equal("van den", (string)piet["MiddleName"]);
            Assert.Equal("06-12345678", (string)piet["TelephoneMobile"]);

            // A fresh phone signs in with the new password, so the created record works with
            // customer/Login.
            Start.NewPhone();
            Start.SignIn("piet@example.nl", "abcde");
            Assert.Equal("Badr", App.Customer.FirstName);
        }

        [Fact]
        public void RegistrationMapsTheServicesRefusalsToTheirAlerts()
        {
            Start.NewPhone();
            Screen.Tap("Appointment");
            Screen.Tap("New client account");
            Screen.Type("entryEmail", "kees@example.nl");
            Screen.Type("entryPassword", "kees1");
            Screen.Type("entryFirstName", "Kees");
            Screen.Type("entryLastName", "Bakker");
            Screen.Pick("pickerGender", "Mister");
            Screen.Type("entryTelephone", "12345678");
            Screen.Toggle("switchDisclaimerAndPrivacy");
            // Reading Requests.Count before the tap lets RequestsSince list only this attempt's
            // calls.
            var count = SalonApi.Server.Requests.Count;
            Screen.Tap("buttonRegister");
            var form = Screen.Show();
            // Both password fields are flagged and the empty zip code fails its 4-character
            // minimum before anything is sent, so no /Create request appears.
            Assert.Contains("(Define your password, Confirm your password)", form);
            Assert.Contains("(Zipcode) The {0} must contain at least {1} characters. 4", form);
            Assert.DoesNotContain(Start.RequestsSince(count), r => r.EndsWith("/Create"));

            // With both password fields now empty and a zip code and house number filled in, only
            // the password is named in the alert.
            Screen.Clear("entryPassword");
            Screen.Type("entryZipCode", "3572BA");
            Screen.Type("entryHouseNumber", "3");
            Screen.Tap("buttonRegister");
            Start.Shown("see the red warning below.: (Define your password)");

            Screen.Type("entryPassword", "kees1");
            Screen.Type("entryPasswordConfirm", "kees1");
            Screen.Tap("buttonRegister");
            // A complete form reaches customer/Create, which refuses a customer whose Zip,
            // HouseNumber and LastName equal an existing one. The app turns that refusal into this
            // alert.
            Start.Shown("your zipcode is reversed for a customer allready known");
        }

        [Fact]
        public void TransformSplitsSurnamePrefixesAndCapitalisesNames()
        {
            string middle = "";
            // The prefix "van der" goes to middle and the rest is capitalised; the abbreviation
            // "v/d" expands to "van de".
            Assert.Equal("Berg", Transform.LastName("van der berg", ref middle));
            Assert.Equal("van der", middle);
            Assert.Equal("Berg", Transform.LastName("v/d Berg", ref middle));
            Assert.Equal("van de", middle);
            // Only the leading prefix is split off: from "de wilde boer" "de" goes to middle and
            // both remaining words are capitalised.
            Assert.Equal("Wilde Boer", Transform.LastName("de wilde boer", ref middle));
            Assert.Equal("de", middle);
            // Without a prefix the surname is trimmed and capitalised and middle keeps its old
            // value "x"; null gives null.
            middle = "x";
            Assert.Equal("Jansen", Transform.LastName(" jansen ", ref middle));
            Assert.Equal("x", middle);
            Assert.Null(Transform.LastName(null, ref middle));

            // "_" and "!" are dropped, "/" becomes a hyphen, and each part after a hyphen or space
            // is capitalised; null gives "".
            Assert.Equal("Jan-Piet", Transform.Name("_jan/piet!"));
            Assert.Equal("Anne-Marie Claire", Transform.Name("anne-marie claire"));
            Assert.Equal("", Transform.Name(null));
        }

        [Fact]
        public void MaskedBehaviorInsertsTheFixedCharactersAndStopsAtTheMasksLength()
        {
            var entry = new Entry();
            entry.Behaviors.Add(new MaskedBehavior { Mask = "9999 ZZ" });
            // Characters are appended one at a time as typing would. After "1234" the mask's space
            // is inserted and "a" is upper-cased for the Z position, giving "1234 A".
            foreach (var c in "1234a") entry.Text += c;
            Assert.Equal("1234 A", entry.Text);
            // The mask "9999 ZZ" is 7 characters long, so once "B" fills it the "C" is dropped.
            foreach (var c in "BC") entry.Text += c;
            Assert.Equal("1234 AB", entry.Text);

            // The keyboard follows the position in the mask: numeric in the digit part, a
            // capitalising custom keyboard once the text reaches the letters.
            entry.Text = "12";
            Assert.Equal(Keyboard.Numeric, entry.Keyboard);
            entry.Text = "1234 ";
            Assert.Equal(KeyboardFlags.CapitalizeCharacter, ((CustomKeyboard)entry.Keyboard).Flags);
        }

        [Fact]
        public void IsValidEmailNeedsAnAddressWithAnAt()
        {
            // A non-blank address containing @ is needed; whitespace and null both give false.
            Assert.True("jan@example.nl".IsValidEmail());
            Assert.False("jan.example.nl".IsValidEmail());
            Assert.False(" ".IsValidEmail());
            Assert.False(((string)null).IsValidEmail());
        }
    }
}
