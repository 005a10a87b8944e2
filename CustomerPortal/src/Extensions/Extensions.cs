/*
 * Static helpers that convert dates to and from a compact text form, parse loose objects into
 * numbers and dates, compute week numbers, store and load image bytes through PCLStorage, build a
 * treatment query string and check email syntax. The parsing helpers never throw. They report
 * failure as nullValue (-1 by default) or DateTime.MinValue, which callers compare against.
 */
using CustomerPortal.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomerPortal.Extensions
{
    public static class Extensions
    {
        public static string ToISO(this DateTime instance)
        {
            // Writes a fixed +0000 suffix without consulting the value's Kind, so a local time is
            // written as if it were UTC.
            return instance.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) + "+0000";
        }

        public static int ToInt(this object instance, int nullValue = -1)
        {
            if (instance is null) return nullValue;
            int result = nullValue;
            // Parses the object's ToString text. So 42, "42" and a boxed long 42 all give 42,
            // while "4.2" or null give nullValue.
            if (!int.TryParse(instance.ToString(), out result)) return nullValue;
            return result;
        }

        public static DateTime ToDateTime(this object instance)
        {
            if (instance is null) return DateTime.MinValue;
            DateTime result = DateTime.MinValue;
            if (!DateTime.TryParse(instance.ToString(), out result)) return DateTime.MinValue;
            return result;
        }

        public static DateTime ToDateTimeFromISO(this string instance)
        {
            try
            {
                // Parses the ToISO layout with an offset and returns the UTC time. Text that
                // doesn't fit falls back to Convert.ToDateTime, and then to DateTime.MinValue.
                var result = DateTimeOffset.ParseExact(instance, "yyyyMMdd'T'HHmmsszzz", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                return result.UtcDateTime;
            }
            catch
            {
                try { return Convert.ToDateTime(instance); } catch { }
                return DateTime.MinValue;
            }
        }

        public static int ToWeekNumber(this DateTime instance)
        {
            // Works only for countries/regions using calendars where: First day of week = Monday: First week of year contains 4 days.
            var curCulture = CultureInfo.CurrentCulture;
            // A result of 53 is folded into 1, so the values returned run from 1 to 52.
            var result = curCulture.Calendar.GetWeekOfYear(instance, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            if (result == 53) result = 1;
            return result;
        }

        public static async Task SaveImage(this byte[] image, string fileName, PCLStorage.IFolder rootFolder = null)
        {
            // Defaults to the app's local storage. An existing file with the same name is
            // replaced.
            PCLStorage.IFolder folder = rootFolder ?? PCLStorage.FileSystem.Current.LocalStorage;
            PCLStorage.IFile file = await folder.CreateFileAsync(fileName, PCLStorage.CreationCollisionOption.ReplaceExisting);
            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                stream.Write(image, 0, image.Length);
            }
        }

        public static async Task<byte[]> LoadImage(this byte[] image, string fileName, PCLStorage.IFolder rootFolder = null)
        {
            PCLStorage.IFolder folder = rootFolder ?? PCLStorage.FileSystem.Current.LocalStorage;
            // Looks the name up in the folder, then reads the file into one array sized to the
            // stream's length.
            PCLStorage.IFile file = await folder.GetFileAsync(fileName);
            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                int count = (int)stream.Length;
                byte[] streamBuffer = new byte[count];
                stream.Read(streamBuffer, 0, count);
                return streamBuffer;
            }
        }

        public static string QueryString(this List<Treatment> treatments)
        {
            // One treatment gives idTreatment=<id>. Several give treatments=<id1>,<id2>. An empty
            // list takes the second branch and yields "treatments=".
            return treatments.Count == 1 ? $"idTreatment={treatments[0].Id.ToString()}" : $"treatments={string.Join(",", treatments.Select(s => s.Id.ToString()).ToArray())}";
        }

        public static bool IsValidEmail(this string instance)
        {
            // Blank input is rejected before the validator runs. Any exception during validation
            // also counts as invalid.
            if (string.IsNullOrWhiteSpace(instance)) return false;
            try
            {
                return new EmailAddressAttribute().IsValid(instance);
            }
            catch
            {
                return false;
            }
        }
    }
}
