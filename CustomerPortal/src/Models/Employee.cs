/*
 * Represents an employee. Two setters normalise incoming values: a fixed no-preference name is
 * swapped for the localized resource text, and an empty or "(null)" picture URL becomes
 * "no_preference".
 */
using CustomerPortal.Resources;
using CustomerPortal.Extensions;
using System;

namespace CustomerPortal.Models
{
    public class Employee
    {
        #region Backing fields

        private string _firstName;
        private string _pictureUrl;

        #endregion

        #region Virtual Properties

        public Guid Id { get; set; }

        public string FirstName
        {
            get { return this._firstName; }
            // Only an exact match is replaced. Any other name passes through unchanged.
            set { this._firstName = value == "Geen voorkeur" ? AppResources.employee_no_preference : value; }
        }

        public string Remark { get; set; }
        public int Sequence { get; set; }

        public string PictureUrl
        {
            get { return this._pictureUrl; }
            set { this._pictureUrl = !string.IsNullOrWhiteSpace(value) && value != "(null)" ? value : "no_preference"; }
        }

        public bool DidLastVisit { get; set; }
        public string DateFurloughUntill { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// A null date passes null into the format. The visibility flag below is false for a null
        /// or empty date.
        /// </summary>
        public string DateFurloughUntillDescription => string.Format(AppResources.employee_furlough, DateFurloughUntill == null ? null : Extensions.Extensions.ToDateTimeFromISO(DateFurloughUntill).ToLongDateString());
        public bool DateFurloughUntillVisible => !string.IsNullOrEmpty(DateFurloughUntill);

        #endregion
    }
}
