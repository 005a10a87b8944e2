/*
 * Describes a branch. It turns the comma-separated Location text into a geolocator Position and
 * builds a distance line for display.
 */
using Plugin.Geolocator.Abstractions;
using System;
using System.Globalization;

namespace CustomerPortal.Models
{
    public class Branch
    {
        public Guid Id { get; set; }
        public string Token { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string Location { get; set; }
        public Plugin.Geolocator.Abstractions.Position Position
        {
            get
            {
                try
                {
                    // Location is read as "latitude,longitude" with a dot decimal separator, e.g.
                    // "12.5,-3.25". Parts after the second are ignored. A null, short or malformed
                    // value is logged and replaced by a fixed fallback position.
                    string[] parts = this.Location.Split(',');
                    Plugin.Geolocator.Abstractions.Position position = new Plugin.Geolocator.Abstractions.Position(Convert.ToDouble(parts[0], CultureInfo.InvariantCulture), Convert.ToDouble(parts[1], CultureInfo.InvariantCulture));
                    return position;
                }
                catch (Exception ex)
                {
                    LogService.LogError(ex, "Branch.Position");
                    return new Plugin.Geolocator.Abstractions.Position(52.1146484, 6.2181525);
                }
            }
        }

        public double Distance { get; set; }
        /// <summary>
        /// Address and city joined by a comma, e.g. "Main 1, Town".
        /// </summary>
        public string AddressCity => $"{this.Address}, {this.City}";

        public string Details
        {
            get
            {
                // A distance of exactly 0 is treated as unknown and shows a fixed text instead of
                // the km line. Other distances are formatted with the current culture.
                if (this.Distance == 0) return "onbekend, zet a.u.b. locatievoorzieningen aan.";
                return this.Distance.ToString() + " km. - " + this.Address + ", " + this.City;
            }
        }
    }
}
