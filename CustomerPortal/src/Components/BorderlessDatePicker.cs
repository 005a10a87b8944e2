using Xamarin.Forms;

namespace CustomerPortal.Components
{
    /// <summary>
    /// Marker type for a platform renderer; adds no behavior.
    /// </summary>
    public class BorderlessDatePicker : DatePicker
    {
        public BorderlessDatePicker()
        {
        }
    }
}
