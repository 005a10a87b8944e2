/*
 * Records a subscription's description, its bought and consumed counts, and its expiry date as
 * text.
 */
namespace CustomerPortal.Models
{
    public class Subscription
    {
        public string Description { get; set; }
        public int Bought { get; set; }
        public int Consumed { get; set; }
        public string DateExpire { get; set; }
    }
}
