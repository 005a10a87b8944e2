/*
 * Holds a customer's profile, with a few read-only texts composed for display from the name, age
 * and last-visit fields. Dates such as LastVisit stay as strings and are parsed on every read
 * through ToDateTimeFromISO.
 */
using CustomerPortal.Extensions;
using System;
using System.Collections.Generic;

namespace CustomerPortal.Models
{
    public class Customer
    {
        #region Virtual Properties

        public Guid Id { get; set; }
        public string ExternalId { get; set; }
        public char IndicatorGender { get; set; }
        public char? IndicatorHairlength { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string FullName
        {
            // Starts with FirstName when it is not blank, else Initials, then MiddleName only when
            // it is not blank, then LastName. E.g. blank FirstName, Initials "A.", MiddleName "b"
            // and LastName "C" give "A. b C". The setter discards any value, so FullName is always
            // derived.
            get => $"{(!string.IsNullOrWhiteSpace(FirstName) ? FirstName + " " : this.Initials + " ")}{(!string.IsNullOrWhiteSpace(MiddleName) ? MiddleName + " " : "")}{LastName}";
            set { }
        }
        public string Initials { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string TelephoneMobile { get; set; }
        public string TelephoneMobileCountryCountryCode { get; set; }
        public string Birthday { get; set; }
        public int Age { get; set; }
        public bool IsMailingAllowed { get; set; }
        public List<Appointment> FutureAppointments { get; set; }
        public CardInformation CardInformation { get; set; }
        public List<Subscription> Subscriptions { get; set; }

        public int AmountDeposit { get; set; }
        public int AmountInvoice { get; set; }

        public string LastVisit { get; set; }
        public string LastColor { get; set; }
        public string LastPermanent { get; set; }
        public string LastProduct { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Joins the age and last-visit texts with " - " and ends with a period, each part worded
        /// from resources.
        /// </summary>
        public string Description => $"{this.AgeDescription} - {this.LastVisitDescription}.";
        public string AgeDescription
        {
            get
            {
                // A negative Age is shown as unknown. 0 and up are shown as a number of years.
                if (Age < 0) return Resources.AppResources.label_age + " " + Resources.AppResources.label_unknown;
                return Age + " " + Resources.AppResources.label_years_old;
            }
        }
        public string LastVisitDescription
        {
            get
            {
                // A blank LastVisit and one that parses to DateTime.MinValue both give the unknown
                // text.
                if (string.IsNullOrWhiteSpace(LastVisit)) return Resources.AppResources.label_last_visit + ": " + Resources.AppResources.label_unknown;
                var dt = Extensions.Extensions.ToDateTimeFromISO(LastVisit);
                if (dt == DateTime.MinValue) return Resources.AppResources.label_last_visit + ": " + Resources.AppResources.label_unknown;
                return Resources.AppResources.label_last_visit + ": " + dt.ToLongDateString();
            }
        }

        #endregion
    }
}
