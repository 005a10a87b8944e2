/*
 * Carries a street address and a city as two plain strings.
 */
namespace CustomerPortal.Models
{
    public class AddressValidated
    {
        public string Address { get; set; }
        public string City { get; set; }
    }
}
