/*
 * Holds one booked appointment's start time as text, its duration and description, and a first
 * name.
 */
namespace CustomerPortal.Models
{
    public class Appointment
    {
        public string DateTime { get; set; }
        public int Duration { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
    }
}
