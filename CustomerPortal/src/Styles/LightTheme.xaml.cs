/*
 * Same pattern as the dark dictionary: construction loads this dictionary's markup-declared
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Styles {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary {
        public LightTheme() {
            InitializeComponent();
        }
    }
}
