/*
 * Holds boolean feature switches. Each is false until set, so an object built without data has
 * every switch off.
 */
namespace CustomerPortal.Models
{
    public class Settings
    {
        public bool HasMultipleBranches { get; set; } = false;
        public bool DisableSms { get; set; } = false;
        public bool DisableHairLength { get; set; } = false;
        public bool Prices { get; set; } = false;
        public bool PricesColorUpward { get; set; } = false;
        public bool Payment { get; set; } = false;
        public bool NoPreferenceFirst { get; set; } = false;
    }
}
