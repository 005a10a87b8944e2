/*
 * A ViewCell wrapping an inner borderless entry: most properties read and write that entry
 * directly, its focus and text events are re-raised with the cell as sender, and an error label
 * can be shown or hidden. Toggling the label resizes the layout and then fires the entry's static
 * size-change event. The cell is its own binding context, so bindings inside it resolve against
 * these properties.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomEntry : ViewCell
    {
        #region Variables/Properties

        private string _errorText = null;
        private string _mask = null;
        /// <summary>
        /// Starts true so that the constructor's assignment of false passes the equality guard and
        /// really hides the label and applies the collapsed heights.
        /// </summary>
        private bool _isErrorVisible = true;

        /// <summary>
        /// Starts at 20; nothing reads or updates it.
        /// </summary>
        public int DynamicHeight { get; set; } = 20;

        public string Text
        {
            get { return borderlessEntry.Text; }
            set { borderlessEntry.Text = value; }
        }

        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;

                // Clearing first keeps exactly one MaskedBehavior attached; without it each
                // assignment would stack another. A null mask still attaches a behavior whose Mask
                // is null.
                borderlessEntry.Behaviors.Clear();
                borderlessEntry.Behaviors.Add(new Behaviors.MaskedBehavior() { Mask = _mask });
                OnPropertyChanged();
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                OnPropertyChanged();
            }
        }

        public string Placeholder
        {
            get { return borderlessEntry.Placeholder; }
            set { borderlessEntry.Placeholder = value; }
        }

        public Keyboard Keyboard
        {
            get { return borderlessEntry.Keyboard; }
            set { borderlessEntry.Keyboard = value; }
        }

        public bool IsPassword
        {
            get { return borderlessEntry.IsPassword; }
            set { borderlessEntry.IsPassword = value; }
        }

        public bool IsEnabled
        {
            get { return borderlessEntry.IsEnabled; }
            set { borderlessEntry.IsEnabled = value; }
        }


        public bool IsErrorVisible
        {
            get => _isErrorVisible;

            set
            {
                // Repeated assignments of the same value exit here, so the size-change event fires
                // only on a real change.
                if (_isErrorVisible == value)
                    return;

                _isErrorVisible = value;
                labelError.IsVisible = _isErrorVisible;
                // Visible gives label 17 and layout 44; hidden gives label 0 and layout 20.
                labelError.HeightRequest = _isErrorVisible ? 17 : 0;
                layoutEntry.HeightRequest = _isErrorVisible ? 44 : 20;
                OnPropertyChanged();


                // Raised after the heights change, so subscribers to the static event see the new
                // sizes.
                borderlessEntry.ViewCellSizeChange();
            }
        }

        public LayoutOptions VerticalOptions
        {
            get => borderlessEntry.VerticalOptions;
            set => borderlessEntry.VerticalOptions = value;
        }

        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler<FocusEventArgs> Focused;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        #endregion

        #region CTOR

        public CustomEntry()
        {
            InitializeComponent();

            // Needed so that OnPropertyChanged notifications from this cell reach bindings made
            // inside it.
            BindingContext = this;

            IsErrorVisible = false;

            OnPropertyChanged();
        }

        #endregion

        #region Events


        /// <summary>
        /// Re-raised with this as sender so subscribers get the CustomEntry, not the inner entry.
        /// </summary>
        private void borderlessEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        private void borderlessEntry_Unfocused(object sender, FocusEventArgs e)
        {
            Unfocused?.Invoke(this, e);
        }

        private void borderlessEntry_Focused(object sender, FocusEventArgs e)
        {
            Focused?.Invoke(this, e);
        }

        #endregion
    }
}
