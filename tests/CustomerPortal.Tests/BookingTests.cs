/*
 * Walks the booking journey in the customer app against the in-memory salon service, then checks
 * the screens and what the service recorded. The journey covers treatments filtered by gender and
 * hair length, branch choice, the stylist list, free days and times, short registration with an
 * SMS code, and confirmation. Each journey starts from Start.NewPhone(), directly or through
 * Stylists(). Changes made through Start.Setting and swapped Employees arrays are put back in
 * finally blocks, since that state is static and read by later tests. The remaining tests reach
 * private page methods by reflection and check Availability's texts, the ISO date helpers, week
 * numbers and the treatment query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using CustomerPortal.Appointment;
using CustomerPortal.Extensions;
using CustomerPortal.Models;
using DeviceStandIn;
using Xunit;

namespace CustomerPortal.Tests
{
    public class BookingTests
    {
        /// <summary>
        /// The one appointment the service holds. Single() fails on none or several, so callers
        /// rely on a fresh phone starting with an empty list, as the end of J20 asserts.
        /// </summary>
        static JsonObject Booked => SalonApi.Server.Appointments.Single();

        /// <summary>
        /// Opens the appointment tab, skips the customer card and taps the given entry, "For men"
        /// or "For women".
        /// </summary>
        static void WithoutAccount(string gender)
        {
            Screen.Tap("Appointment");
            Screen.Tap("Don’t have a customercard?");
            Screen.Tap(gender);
        }

        static void AsJan()
        {
            Start.SignIn("jan@example.nl", "geheim123");
            Screen.Tap("Jan de Vries");
        }

        /// <summary>
        /// Fills the short registration form, which has no password or address fields, switches on
        /// the terms and submits it.
        /// </summary>
        static void ShortForm(string email, string firstName, string lastName, string telephone)
        {
            Screen.Type("entryEmail", email);
            Screen.Type("entryFirstName", firstName);
            Screen.Type("entryLastName", lastName);
            Screen.Type("entryTelephone", telephone);
            Screen.Toggle("switchDisclaimerAndPrivacy");
            Screen.Tap("buttonRegister");
        }

        [Fact]
        public void J12_TheChosenGenderAndHairLengthFilterTheTreatments()
        {
            Start.NewPhone();
            // A woman with long hair sees only long-hair women's treatments; short-hair and men's
            // cuts are filtered out.
            WithoutAccount("For women");
            Screen.Tap(">8cm (long hair)");
            var treatments = Screen.Show();
            Assert.Contains("Knippen dames lang haar", treatments);
            Assert.DoesNotContain("Knippen dames kort haar", treatments);
            Assert.DoesNotContain("Knippen heren", treatments);

            // With the ReviewMode resource on, choosing men still filters the list: women's cuts
            // and Highlights are absent.
            Start.WithResource("ReviewMode", true);
            Screen.Tap("Appointment");
            Screen.Tap("For men");
            treatments = Screen.Show();
            Assert.Contains("Knippen heren", treatments);
            Assert.DoesNotContain("Knippen dames", treatments);
            Assert.DoesNotContain("Highlights", treatments);
        }

        [Fact]
        public void J13_TheChosenBranchsTokenIsInEveryLaterRequest()
        {
            // The setting is shared, so the finally block turns it back off.
            Start.Setting("HasMultipleBranches", true);
            try
            {
                Start.NewPhone();
                WithoutAccount("For men");
                // Branches are listed as name and address from appointment/FetchBranches.
                Assert.Contains("- Salon Noord | Zonstraat 3, Utrecht", Start.Rows);
                // Only requests made after the branch is chosen are checked.
                var count = SalonApi.Server.Requests.Count;

                Screen.Tap("Salon Noord");
                Start.Choose("Knippen heren", "Bas", DayOfWeek.Thursday, "10:00");

                var later = Start.RequestsSince(count).Where(r => r.Contains("/appointment/") || r.Contains("/customer/")).ToList();
                Assert.Contains(later, r => r.Contains("/FetchAvailabilitiesDay?"));
                // Every later appointment and customer call carries the branch's token as its
                // second path segment. The service accepts only the token of a branch or of the
                // salon and otherwise answers 400 "Unknown license."
                Assert.All(later, r => Assert.Contains("/branch-noord/", r));
                // The choice is kept in SelectBranchPage's static SelectedBranch.
                Assert.Equal("Salon Noord", SelectBranchPage.SelectedBranch.Name);
            }
            finally
            {
                Start.Setting("HasMultipleBranches", false);
            }
        }

        [Fact]
        public void J14_AFamilyMembersTreatmentsAndBookingAreHersWithTheCustomersEmail()
        {
            Start.NewPhone();
            Start.SignIn("jan@example.nl", "geheim123");
            // Choosing Emma makes the treatment list follow her profile, not Jan's.
            Screen.Tap("Emma de Vries");
            var treatments = Screen.Show();
            Assert.Contains("Knippen dames lang haar", treatments);
            Assert.DoesNotContain("Knippen dames kort haar", treatments);
            Assert.DoesNotContain("Knippen heren", treatments);

            Start.Choose("Knippen dames lang haar", "Anna", DayOfWeek.Thursday, "11:00");
            Screen.Tap("buttonConfirmAppointment");

            // The appointment is booked under Emma's id but with Jan's e-mail, so the confirmation
            // mail goes to the account holder.
            Assert.Equal(Start.Emma, (string)Booked["IdCustomer"]);
            Assert.Equal("jan@example.nl", (string)Booked["Email"]);
        }

        [Fact]
        public void J15_TreatmentsAreGroupedFilteredOnePerCategoryWithTheAdviceLine()
        {
            Start.NewPhone();
            Start.SignIn("sanne@example.nl", "welkom01");
            var page = Screen.Show();
            // Category headers are the lines starting "# ". The first five must come in this order
            // and under their display titles.
            var headers = page.Split('\n').Where(l => l.StartsWith("# ")).ToList();
            Assert.Equal(new[] { "# Hair wash and styling", "# Coloring and highlights", "# Cut", "# For eyelash- and eyebrow treatments", "# Events without haircut. " }, headers.Take(5));
            Assert.Contains("Knippen dames halflang haar", page);
            // Only the hair length matching Sanne is offered: half-long, not long.
            Assert.DoesNotContain("Knippen dames lang haar", page);
            // The advice link is shown. The hint to choose a stylist appears only once a treatment
            // is ticked.
            Assert.Contains("Click here For FREE Kleuradvies", page);
            Assert.DoesNotContain("(Choose your hairstylist below.)", page);

            Screen.Tap("Wassen en föhnen");
            Screen.Tap("Knippen dames halflang haar");
            Screen.Tap("Uitgroei kleuren");
            // After tapping wash, cut and regrowth colour, the wash row is unticked while the cut
            // and the colour (which includes washing) stay ticked. "from 45.00" uses a
            // non-breaking space.
            Assert.Contains("- [ ] | Wassen en föhnen | 19.50", Start.Rows);
            Assert.Contains("- [x] | Knippen dames halflang haar | 37.00", Start.Rows);
            Assert.Contains("- [x] | Uitgroei kleuren | from\u00A045.00 | Inclusief wassen", Start.Rows);
            Assert.Contains("(Choose your hairstylist below.)", Screen.Show());

            // Unticking both leaves nothing selected, so the stylist hint disappears again.
            Screen.Tap("Uitgroei kleuren");
            Screen.Tap("Knippen dames halflang haar");
            Assert.DoesNotContain("(Choose your hairstylist below.)", Screen.Show());

            // The advice link opens the stylist choice for the advice treatment alone, sent as one
            // idTreatment.
            Screen.Tap("Click here");
            Assert.Contains("Which hairstylist do you want an appointment?", Screen.Show());
            Assert.Contains("/FetchEmployees?idTreatment=7a000000-0000-0000-0000-000000000012", SalonApi.Server.Requests.Last(r => r.Contains("FetchEmployees")));
        }

        /// <summary>
        /// Starts a fresh phone, signs Jan in, chooses the men's cut and returns the rows of the
        /// stylist page.
        /// </summary>
        static List<string> Stylists()
        {
            Start.NewPhone();
            AsJan();
            Screen.Tap("Knippen heren");
            Screen.Tap("buttonContinue");
            return Start.Rows;
        }

        [Fact]
        public void J16_StylistsWithTheirMarksAndTheNoPreferenceEntryFirstOrLast()
        {
            var stylists = Stylists();
            // No preference comes first by default. Anna shows her picture. Bas has no picture and
            // falls back to the no_preference image; he carries his remark and "Last visit",
            // because the service marks the employee whose Id equals Jan's LastEmployee. Carla is
            // marked as on furlough.
            Assert.Equal("- [image no_preference] | No preference", stylists[0]);
            Assert.Equal("- [image https://www.salon.example/team/anna.jpg] | Anna | Kleurspecialist", stylists[1]);
            Assert.Equal("- [image no_preference] | Bas | Herenkapper | Last visit", stylists[2]);
            Assert.Equal("- [image no_preference] | Carla | Furlough", stylists[3]);

            // The setting and the Employees array are shared, so both are restored in finally.
            Start.Setting("NoPreferenceFirst", false);
            var employees = SalonApi.Server.Data["Employees"];
            try
            {
                Assert.Equal("- [image no_preference] | No preference", Stylists().Last());
                // With no employees, FetchEmployees answers 204; the page then has no rows and
                // shows "Not available".
                SalonApi.Server.Data["Employees"] = new JsonArray();
                Assert.Empty(Stylists());
                Assert.Contains("Not available", Screen.Show());
            }
            finally
            {
                Start.Setting("NoPreferenceFirst", true);
                SalonApi.Server.Data["Employees"] = employees;
            }
        }

        [Fact]
        public void J17_FreeDaysByWeekWithTheStylistsDaysOffMarked()
        {
            Start.NewPhone();
            AsJan();
            Screen.Tap("Knippen heren");
            Screen.Tap("buttonContinue");
            Screen.Tap("Anna");
            var page = Screen.Show();
            Assert.Contains("# this week", page);
            Assert.Contains("# next week", page);
            // Wednesday is listed with a mark: others are free that day but Anna is not, so the
            // service's availability names no employee. Monday has nobody free and the service
            // leaves it out of the month.
            Assert.Contains("- " + Start.Day(DayOfWeek.Wednesday) + " | You are unavailable on that day.", page);
            Assert.Contains("- " + Start.Day(DayOfWeek.Thursday) + "\n", page.Replace("\r", ""));
            Assert.DoesNotContain(Start.Day(DayOfWeek.Monday), page);

            Screen.Tap(Start.Day(DayOfWeek.Wednesday));
            // On Wednesday the times are still listed but each is marked unavailable for Anna.
            Assert.Contains("- 10:00 (30 minutes labor). | You are unavailable on that time.", Start.Rows);

            var employees = SalonApi.Server.Data["Employees"];
            // The first of next month. On 17 March, 1 - 17 days gives 1 March, and one month more
            // gives 1 April.
            var nextMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(1);
            // A deep clone is changed so the original array can be put back in finally.
            SalonApi.Server.Data["Employees"] = employees.DeepClone();
            // The service skips an employee while the furlough date lies after the day. With
            // everyone on furlough until the 1st, no day this month is free and the first free day
            // falls in next month.
            foreach (var employee in SalonApi.Server.Data["Employees"].AsArray())
                employee["DateFurloughUntill"] = nextMonth.ToISO();
            var thursday = nextMonth;
            while (thursday.DayOfWeek != DayOfWeek.Thursday) thursday = thursday.AddDays(1);
            try
            {
                Stylists();
                Screen.Tap("No preference");
                // The app goes on to ask for next month's availabilities, and the first Thursday
                // from the 1st is listed.
                Assert.Contains(SalonApi.Server.Requests, r => r.Contains($"/FetchAvailabilitiesMonth?month={nextMonth.Month}&year={nextMonth.Year}&"));
                Assert.Contains("- " + thursday.ToLongDateString(), Screen.Show());
            }
            finally
            {
                SalonApi.Server.Data["Employees"] = employees;
            }
        }

        [Fact]
        public void J18_TheDaysFreeTimesByPartOfTheDay()
        {
            Start.NewPhone();
            AsJan();
            Screen.Tap("Knippen heren");
            Screen.Tap("buttonContinue");
            Screen.Tap("Anna");
            Screen.Tap(Start.Day(DayOfWeek.Thursday));

            var lines = Screen.Show().Replace("\r", "").Split('\n').ToList();
            // The times are split under morning, afternoon and evening headers, in that order.
            int morning = lines.IndexOf("# morning"), afternoon = lines.IndexOf("# afternoon"), evening = lines.IndexOf("# evening");
            Assert.True(morning < afternoon && afternoon < evening);
            // A start is offered only if the 30-minute cut ends by the closing hour, so 20:30 is
            // the last line on the page.
            Assert.Equal("- 09:00 (30 minutes labor).", lines[morning + 1]);
            // 11:30 ends the morning and 12:00 starts the afternoon; 18:00 starts the evening.
            Assert.Equal("- 11:30 (30 minutes labor).", lines[afternoon - 1]);
            Assert.Equal("- 12:00 (30 minutes labor).", lines[afternoon + 1]);
            Assert.Equal("- 18:00 (30 minutes labor).", lines[evening + 1]);
            Assert.Equal("- 20:30 (30 minutes labor).", lines.Last());
        }

        [Fact]
        public void J19_ShortRegistrationRequestsRetriesAndChecksTheSmsCode()
        {
            Start.NewPhone();
            WithoutAccount("For men");
            Start.Choose("Knippen heren", "No preference", DayOfWeek.Thursday, "14:00");
            var form = Screen.Show();
            // Without an account the confirm step shows the short form, with no password or
            // address section.
            Assert.DoesNotContain("Define your password", form);
            Assert.DoesNotContain("# Your address settings", form);
            Assert.Contains("(Check your appointment)", form);

            // With only the terms switched on, the mobile number fails first and no SMS leaves the
            // service.
            Screen.Toggle("switchDisclaimerAndPrivacy");
            Screen.Tap("buttonRegister");
            Start.Shown("ALERT There are something wrong");
            Assert.Contains("(Mobilephone) The {0} must contain at least {1} characters. 11", Screen.Show());
            Assert.Empty(SalonApi.Server.Outbox);
            // The switch is turned back off because ShortForm toggles it on again.
            Screen.Toggle("switchDisclaimerAndPrivacy");

            ShortForm("kim@example.nl", "Kim", "Jansen", "87654321");
            // The service stores the code under a new guid and texts it to the number, here
            // "06-87654321". Random.Next(100000, 1000000) always gives six digits, which the
            // pattern captures.
            var code = Regex.Match(SalonApi.Server.Outbox.Single(), @"^06-87654321: .* (\d{6})$").Groups[1].Value;
            // Right after sending, neither the confirm button nor the re-send link is shown.
            Assert.DoesNotContain("(Confirm your appointment)", Screen.Show());
            Assert.DoesNotContain("(Re-Send Code)", Screen.Show());

            // The re-send link is tapped after a 16-second wait. RequestValidationCodeRetry texts
            // the same stored code again, so the second message ends with it.
            Thread.Sleep(16000);
            Screen.Tap("Re-Send Code");
            Start.Wait(() => SalonApi.Server.Outbox.Count == 2);
            Assert.EndsWith(code, SalonApi.Server.Outbox[1]);

            // Any six digits but the real code: 999999, or 999998 when the code itself is 999999.
            Screen.Type("entryConfirmation", code == "999999" ? "999998" : "999999");
            Start.Shown("ALERT The {0} is invalid.: The code is invalid.");
            Screen.Clear("entryConfirmation");
            // IsCodeValid compares the typed text with the stored code for that guid.
            Screen.Type("entryConfirmation", code);
            Start.Shown("ALERT Succeeded: Thank you. Your Code has been accepted.");
            Screen.Tap("buttonConfirmAppointment");

            // The booking carries the short form's full name and the formatted number.
            Assert.Equal("Kim Jansen", (string)Booked["CustomerName"]);
            Assert.Equal("06-87654321", (string)Booked["Telephone"]);

            // While Available is false the service answers 503 to every salon call, so the new
            // phone starts without it. Sentry, Instagram and portfolio requests are answered
            // before that check.
            SalonApi.Server.Available = false;
            try
            {
                Start.NewPhone();
            }
            finally
            {
                SalonApi.Server.Available = true;
            }
            // Once the service is back the same booking completes without a crash alert, and
            // Single() shows only this appointment exists.
            WithoutAccount("For men");
            Start.Choose("Knippen heren", "No preference", DayOfWeek.Thursday, "14:00");
            ShortForm("kim@example.nl", "Kim", "Jansen", "87654321");
            Screen.Tap("buttonConfirmAppointment");
            Assert.DoesNotContain("CRASH", Start.Alerts);
            Assert.Equal("Kim Jansen", (string)Booked["CustomerName"]);
        }

        [Fact]
        public void J20_ConfirmBooksTheSlotAddsItToTheCalendarAndReturnsHome()
        {
            Start.NewPhone();
            AsJan();
            // Anna, Thursday 10:00, men's cut.
            Start.Choose("Knippen heren", "Anna", DayOfWeek.Thursday, "10:00");
            Assert.Contains("Appointment description", Screen.Show());
            Screen.Type("editorRemark", "Graag kort");
            Screen.Tap("buttonConfirmAppointment");

            Start.Shown("ALERT Succeeded: The appointment is scheduled");
            Assert.Equal("e1000000-0000-0000-0000-000000000001", (string)Booked["IdEmployee"]);
            // The app prefixes the remark with "Via APP" and a newline.
            Assert.Equal($"Via APP{Environment.NewLine}Graag kort", (string)Booked["Remark"]);
            // Confirming writes one calendar entry whose description starts with the treatment,
            // then returns to the Home tab.
            Assert.StartsWith("Knippen heren", (string)Phone.Calendar.Single()["description"]);
            Assert.StartsWith("Tabs: [Home]", Screen.Show());

            Screen.Tap("Appointment");
            Screen.Tap("buttonLogin");
            Screen.Tap("Jan de Vries");
            Screen.Tap("Knippen heren");
            Screen.Tap("buttonContinue");
            Screen.Tap("Anna");
            Screen.Tap(Start.Day(DayOfWeek.Thursday));
            // The 10:00 booking now overlaps Anna's time, so the service no longer offers it and
            // the app marks it unavailable.
            Assert.Contains("- 10:00 (30 minutes labor). | You are unavailable on that time.", Start.Rows);
            Screen.Tap("10:30");
            // A rival booking at 10:30 is added between choosing and confirming. The lock is the
            // one the service holds on Data while answering. Replacing "T1000" with "T1030" in the
            // yyyyMMddTHHmmss text moves it to 10:30.
            lock (SalonApi.Server.Data)
            {
                var taken = (JsonObject)Booked.DeepClone();
                taken["DateTime"] = ((string)taken["DateTime"]).Replace("T1000", "T1030");
                SalonApi.Server.Appointments.Add(taken);
            }
            // CreateAppointment recomputes the free slots and finds 10:30 taken. Its "no longer
            // available" result shows as this alert, and the count stays 2.
            Screen.Tap("buttonConfirmAppointment");
            Start.Shown("ALERT On that time you can't make an appointment.");
            Assert.Equal(2, SalonApi.Server.Appointments.Count);

            // In ReviewMode confirming returns home without a CreateAppointment call, for a
            // signed-in customer and for the short form alike.
            Start.WithResource("ReviewMode", true);
            Screen.Tap("Appointment");
            Screen.Tap("For men");
            Screen.Tap("Jan de Vries");
            var count = SalonApi.Server.Requests.Count;
            Start.Choose("Knippen heren", "Anna", DayOfWeek.Thursday, "11:00");
            Screen.Tap("buttonConfirmAppointment");
            Assert.StartsWith("Tabs: [Home]", Screen.Show());
            Assert.DoesNotContain(Start.RequestsSince(count), r => r.Contains("CreateAppointment"));
            Assert.Equal(2, SalonApi.Server.Appointments.Count);

            Start.NewPhone();
            Start.WithResource("ReviewMode", true);
            Screen.Tap("Appointment");
            Screen.Tap("For men");
            count = SalonApi.Server.Requests.Count;
            Start.Choose("Knippen heren", "No preference", DayOfWeek.Thursday, "11:00");
            ShortForm("eva@example.nl", "Eva", "Visser", "12121212");
            Screen.Tap("buttonConfirmAppointment");
            Start.Shown("ALERT Succeeded: The appointment is scheduled");
            Assert.StartsWith("Tabs: [Home]", Screen.Show());
            Assert.DoesNotContain(Start.RequestsSince(count), r => r.Contains("CreateAppointment"));
            // The fresh phone started with no appointments and none was added.
            Assert.Empty(SalonApi.Server.Appointments);
        }

        /// <summary>
        /// The default value of a char field that was never set.
        /// </summary>
        static readonly char None = '\0';

        /// <summary>
        /// Calls the private FilterAndGroupTreatments on a page object created without running its
        /// constructor.
        /// </summary>
        static List<TreatmentGroup> Group(List<Treatment> treatments, char gender, char? hairlength) =>
            ((IEnumerable<TreatmentGroup>)typeof(SelectTreatmentPage).GetMethod("FilterAndGroupTreatments", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(RuntimeHelpers.GetUninitializedObject(typeof(SelectTreatmentPage)), new object[] { treatments, gender, hairlength })).ToList();

        [Fact]
        public void FilterAndGroupTreatmentsKeepsRunsOfACategoryAndFiltersGenderAndHairLength()
        {
            List<Treatment> Treatments() => new List<Treatment>
            {
                new Treatment { Category = "Basic", Description = "heren", IndicatorGender = 'M' },
                new Treatment { Category = "Basic", Description = "iedereen", IsSelected = true },
                new Treatment { Category = "Colour", Description = "lang", IndicatorHairlength = 'L' },
                new Treatment { Category = "Basic", Description = "later" },
                new Treatment { Category = "Advice", Description = "advies" }
            };

            // For a woman with short hair, "heren" (M) and "lang" (L) are dropped. The remaining
            // Basic items become neighbours and form one group.
            var groups = Group(Treatments(), 'F', 'S');
            Assert.Equal(new[] { "Hair wash and styling", "Advice" }, groups.Select(g => g.Category));
            Assert.Equal(new[] { "iedereen", "later" }, groups[0].Select(t => t.Description));
            // Grouping clears IsSelected on the treatments it keeps.
            Assert.False(groups[0][0].IsSelected);

            // Gender 'O' keeps men's treatments and a null hair length keeps every length, so
            // nothing is dropped. The two Basic runs stay separate, divided by Colour.
            groups = Group(Treatments(), 'O', null);
            Assert.Equal(new[] { "Hair wash and styling", "Coloring and highlights", "Hair wash and styling", "Advice" }, groups.Select(g => g.Category));
            Assert.Equal(new[] { "heren", "iedereen" }, groups[0].Select(t => t.Description));
            // The gender of "later" was never set and stays '\0'.
            Assert.Equal(None, groups[2][0].IndicatorGender);
        }

        [Fact]
        public void GroupAvailabilitiesMakesNineWeeksAndLater()
        {
            // Same reflection approach as Group: a private method invoked on an object built
            // without its constructor.
            var group = typeof(SelectAvailabilitiesDatePage).GetMethod("GroupAvailabilities", BindingFlags.Instance | BindingFlags.NonPublic);
            var page = RuntimeHelpers.GetUninitializedObject(typeof(SelectAvailabilitiesDatePage));
            var today = new Availability(DateTime.Today);
            var farAway = new Availability(DateTime.Today.AddDays(100));

            // Today lands in "this week". A date 100 days out lies past the nine weekly groups (63
            // days) and goes to the tenth, "later".
            var groups = (List<AvailabilityGroup>)group.Invoke(page, new object[] { new List<Availability> { today, farAway } });
            Assert.Equal(10, groups.Count);
            Assert.Equal(new[] { "this week", "next week", "in 2 weeks" }, groups.Take(3).Select(g => g.Category));
            Assert.Same(today, groups[0].Single());
            Assert.Equal("later", groups[9].Category);
            Assert.Same(farAway, groups[9].Single());

            // A null list still yields all the groups, each empty.
            Assert.All((List<AvailabilityGroup>)group.Invoke(page, new object[] { null }), g => Assert.Empty(g));
        }

        [Fact]
        public void AvailabilityDescribesDaysTimesAndTheChosenStylistsAbsence()
        {
            var date = new DateTime(2027, 1, 7);
            // Both values are static, so they hold for every Availability until changed.
            Availability.IsNoPreference = false;
            Availability.EmployeeFirstName = "Anna";

            // A day that names no employee, while a stylist is chosen, reads as that stylist being
            // unavailable.
            var day = new Availability(date);
            Assert.Equal(date.ToLongDateString(), day.Description);
            Assert.Equal("You are unavailable on that day.\nPlease choose a different date.", day.Details);
            Assert.True(day.HasDetails);

            // 10.5 hours gives 10:30; with an employee set there is no unavailability text.
            var time = new Availability(date.AddHours(10.5)) { Duration = 45, IdEmployee = Guid.NewGuid() };
            Assert.Equal("10:30 (45 minutes labor).", time.Description);
            Assert.Equal($"{date.ToLongDateString()} in 10:30 (45 minutes labor).", time.FullDescription);
            Assert.Null(time.Details);

            // A DateTime text that does not parse gives "No availability" and no details.
            var unknown = new Availability { DateTime = "morgen" };
            Assert.Equal("No availability", unknown.Description);
            Assert.Equal("No availability", unknown.FullDescription);
            Assert.False(unknown.HasDetails);

            // Under no preference the unavailability text disappears, even for the same day
            // object.
            Availability.IsNoPreference = true;
            Assert.Null(day.Details);
        }

        [Fact]
        public void IsoDatesWeekNumbersAndTheTreatmentsQuery()
        {
            var time = new DateTime(2027, 1, 7, 10, 30, 0);
            // ToISO writes "yyyyMMddTHHmmss+0000". Parsing "+01:00" subtracts the hour, giving
            // 09:30, and text that does not parse gives DateTime.MinValue.
            Assert.Equal("20270107T103000+0000", time.ToISO());
            Assert.Equal(time, "20270107T103000+0000".ToDateTimeFromISO());
            Assert.Equal(time.AddHours(-1), "20270107T103000+01:00".ToDateTimeFromISO());
            Assert.Equal(DateTime.MinValue, "morgen".ToDateTimeFromISO());

            // Week numbers as the app counts them: 24 December 2026 is week 52, while 31 December
            // 2026 and 7 January 2027 are both week 1.
            Assert.Equal(52, new DateTime(2026, 12, 24).ToWeekNumber());
            Assert.Equal(1, new DateTime(2026, 12, 31).ToWeekNumber());
            Assert.Equal(1, time.ToWeekNumber());

            var a = new Treatment { Id = Guid.NewGuid() };
            var b = new Treatment { Id = Guid.NewGuid() };
            // One treatment is sent as idTreatment, several as a comma list under treatments. The
            // service's Minutes reads either name and sums the matching treatments' minutes.
            Assert.Equal($"idTreatment={a.Id}", new List<Treatment> { a }.QueryString());
            Assert.Equal($"treatments={a.Id},{b.Id}", new List<Treatment> { a, b }.QueryString());
        }
    }
}
