/*
 * A list of availability slots under a category label. It is grouped either by week number or by
 * part of the day, depending on which constructor is used. The field that the other constructor
 * sets keeps its default.
 */
using System.Collections.Generic;

namespace CustomerPortal.Models
{
    public class AvailabilityGroup : List<Availability>
    {
        public enum Periods { Morning, Afternoon, Evening };
        
        public string Category { get; }
        public int WeekNumber { get; set; }
        public Periods TimePeriods { get; set; }

        public AvailabilityGroup(string category, int weekNumber)
        {
            Category = category;
            WeekNumber = weekNumber;
        }

        public AvailabilityGroup(string category, Periods timePeriods)
        {
            Category = category;
            TimePeriods = timePeriods;
        }
    }
}
