using System;
using System.Threading.Tasks;

namespace CustomerPortal
{
    /// <summary>
    /// Adds an appointment to the phone's calendar; each platform registers its own.
    /// </summary>
    public interface ICalendarReminder
    {
        Task<bool> AddAppointment(string title, string description, string location, double latitude, double longitude, DateTime start, int duration);
    }
}
