/*
 * Pairs a gender value with its display description. Both are set once, through the constructor.
 */
namespace CustomerPortal.Models
{
    public class Gender
    {
        public string Value { get; private set; }
        public string Description { get; private set; }

        public Gender(string value, string description)
        {
            this.Value = value;
            this.Description = description;
        }
    }
}
