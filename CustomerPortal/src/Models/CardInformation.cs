/*
 * Carries a customer card's description, barcode, credit counts and expiry date as text.
 */
namespace CustomerPortal.Models
{
    public class CardInformation
    {
        public string Description { get; set; }
        public string Barcode { get; set; }
        public int Credits { get; set; }
        public int CreditsWorth { get; set; }
        public string DateExpire { get; set; }
    }
}
