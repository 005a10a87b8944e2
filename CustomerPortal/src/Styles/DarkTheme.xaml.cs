/*
 * Code-behind for a compiled XAML resource dictionary whose constructor loads the resources
 * declared in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Styles {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary {
        public DarkTheme() {
            InitializeComponent();
        }
    }
}
