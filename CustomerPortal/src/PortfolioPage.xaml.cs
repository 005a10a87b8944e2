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

            // The load runs on every appearance, so returning to the page fetches the images
            // again.
            _context.LoadImages();
        }
    }
}
