/*
 * Derives from TabbedPage with an empty constructor, so it behaves exactly like its base.
 */
using Xamarin.Forms;

namespace CustomerPortal
{
    public class HighlightedTabbedPage : TabbedPage
    {
        public HighlightedTabbedPage()
        {
        }
    }
}
