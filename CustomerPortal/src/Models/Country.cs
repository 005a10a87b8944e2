/*
 * A country's two codes, display name and postal-code mask, as plain strings.
 */
namespace CustomerPortal.Models
{
    public class Country
    {
        public string Code { get; set; }
        public string CountryCode { get; set; }
        public string Description { get; set; }
        public string ZipMask { get; set; }
    }
}
