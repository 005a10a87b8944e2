/*
 * Holds a language, description and name for one translation entry.
 */
namespace CustomerPortal
{
    public class TranslationItem
    {
        public string Language { get; set; }
        public string Description { get; set; }
        public string Name { get; set; } = null;
    }
}
