/*
 * TableView subclass that adds no members or behavior of its own.
 */
using Xamarin.Forms;

namespace CustomerPortal.Components
{
    public class CustomTableView : TableView
    {
        public CustomTableView()
        {
        }
    }
}
