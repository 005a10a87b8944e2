/*
 * Implements ICalendarReminder for Android, registered with Xamarin.Forms' DependencyService
 * through the assembly attribute, by inserting one event row into the phone's calendar provider.
 * The returned task is already complete and reports whether the insert produced a row.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Provider;

[assembly: Xamarin.Forms.Dependency(typeof(CustomerPortal.Droid.CalendarReminder))]

namespace CustomerPortal.Droid
{
    /// <summary>
    /// Adds the appointment to the phone's calendar through Android's calendar provider.
    /// </summary>
    public class CalendarReminder : ICalendarReminder
    {
        public Task<bool> AddAppointment(string title, string description, string location, double latitude, double longitude, DateTime start, int duration)
        {
            // DateTimeOffset takes its offset from start's Kind: a local or unspecified time is
            // read as device-local, and a UTC time keeps offset zero. The result is milliseconds
            // since the Unix epoch, which the provider expects.
            var startMilliseconds = new DateTimeOffset(start).ToUnixTimeMilliseconds();

            var values = new ContentValues();
            values.Put(CalendarContract.Events.InterfaceConsts.CalendarId, 1);
            values.Put(CalendarContract.Events.InterfaceConsts.Title, title);
            values.Put(CalendarContract.Events.InterfaceConsts.Description, description);
            values.Put(CalendarContract.Events.InterfaceConsts.EventLocation, location);
            values.Put(CalendarContract.Events.InterfaceConsts.Dtstart, startMilliseconds);
            // The duration is in minutes, and the long literal keeps the product in long. For
            // example, 45 minutes adds 45 × 60000 = 2,700,000 ms to the start.
            values.Put(CalendarContract.Events.InterfaceConsts.Dtend, startMilliseconds + duration * 60000L);
            values.Put(CalendarContract.Events.InterfaceConsts.EventTimezone, "UTC");

            // Insert returns the new row's Uri, or null when nothing was stored, so null becomes
            // false.
            var uri = Android.App.Application.Context.ContentResolver.Insert(CalendarContract.Events.ContentUri, values);
            return Task.FromResult(uri != null);
        }
    }
}
