/*
 * Models one offered appointment slot. It keeps its start as a ToISO-formatted string and derives
 * display texts from it on every read. IsNoPreference and EmployeeFirstName are static, so one
 * value is shared by every instance's Details.
 */
using CustomerPortal.Resources;
using System;
using CustomerPortal.Extensions;

namespace CustomerPortal.Models
{
    public class Availability
    {
        public Availability() { }

        /// <summary>
        /// Stores the time through ToISO, so it is written with a +0000 suffix and no conversion.
        /// </summary>
        public Availability(DateTime dateTime)
        {
            this.DateTime = dateTime.ToISO();
        }

        public string DateTime { get; set; }
        public Guid? IdEmployee { get; set; }
        public static bool IsNoPreference { get; set; } = false;
        public static string EmployeeFirstName { get; set; }
        public int Duration { get; set; }

        public string Description
        {
            get
            {
                var result = Extensions.Extensions.ToDateTimeFromISO(this.DateTime);
                // Unparseable time gives the not-available text. An hour of 0 (including times
                // such as 00:30) shows only the long date. Any other hour shows the short time
                // followed by the duration in minutes.
                if (result == System.DateTime.MinValue) return AppResources.appointment_time_not_available;
                else if (result.Hour == 0) return result.ToLongDateString();
                else return $"{result.ToShortTimeString()} ({this.Duration.ToString()} {AppResources.treatment_minutes}).";
            }
        }

        public string FullDescription
        {
            get
            {
                var result = Extensions.Extensions.ToDateTimeFromISO(this.DateTime);
                if (result == System.DateTime.MinValue) return AppResources.appointment_time_not_available;
                else return $"{result.ToLongDateString()} {AppResources.label_at} {result.ToShortTimeString()} ({this.Duration.ToString()} {AppResources.treatment_minutes}).";
            }
        }

        public string Details
        {
            get
            {
                // With no preference set, there is no details text. Otherwise, a slot with a valid
                // time but no employee gets the unavailable message filled in with the shared
                // EmployeeFirstName.
                if (IsNoPreference) return null;

                var date = Extensions.Extensions.ToDateTimeFromISO(this.DateTime);
                if (!IdEmployee.HasValue && date != System.DateTime.MinValue)
                    return string.Format(AppResources.appointment_employee_unavailable_date, EmployeeFirstName);
                return null;
            }
        }

        public bool HasDetails
        { 
            get
            {
                // A null or blank Details both count as no details.
                return !string.IsNullOrWhiteSpace(this.Details);
            }
        }
    }
}
