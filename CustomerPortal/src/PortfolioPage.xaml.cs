/*
 * Binds one view model instance to the page for its whole lifetime and, each time the page
 * appears, asks that view model to load images into the bound data.
 */
using CustomerPortal.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortfolioPage : ContentPage
    {
        PortfolioPageViewModel _context = new PortfolioPageViewModel();

        public PortfolioPage()
        {
            InitializeComponent();
            this.BindingContext = _context;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only the first appearance loads; LoadImages keeps the list it has.
            _context.LoadImages();
        }
    }
}
