using Xamarin.Forms;

namespace CustomerPortal.Components
{
    /// <summary>
    /// Marker type, presumably for a platform renderer; adds no behavior here.
    /// </summary>
    public class BorderlessDatePicker : DatePicker
    {
        public BorderlessDatePicker()
        {
        }
    }
}
