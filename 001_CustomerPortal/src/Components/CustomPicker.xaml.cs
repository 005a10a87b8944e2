using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPicker : ViewCell
    {
        #region Variables/Properties

        /// <summary>
        /// Replacing the picker only swaps the field; the new one has no SelectedIndexChanged
        /// handler and is not placed in the layout.
        /// </summary>
        public BorderlessPicker Picker
        {
            get { return borderlessPicker; }
            set { borderlessPicker = value; }
        }


        public string Title
        {
            get => borderlessPicker.Title;
            set => borderlessPicker.Title = value;
        }

        public int SelectedIndex
        {
            get => borderlessPicker.SelectedIndex;
            set => borderlessPicker.SelectedIndex = value;
        }

        /// <summary>
        /// Hides only the inner picker; the cell's 44-high row remains.
        /// </summary>
        public bool IsVisible
        {
            get => borderlessPicker.IsVisible;
            set => borderlessPicker.IsVisible = value;
        }

        public IList ItemsSource
        {
            get => borderlessPicker.ItemsSource;
            set => borderlessPicker.ItemsSource = value;
        }

        /// <summary>
        /// Read-only; select by setting SelectedIndex.
        /// </summary>
        public object SelectedItem { get => borderlessPicker.SelectedItem; }

        public BindingBase ItemDisplayBinding { get => borderlessPicker.ItemDisplayBinding; set => borderlessPicker.ItemDisplayBinding = value; }

        #endregion

        #region CTOR

        public CustomPicker()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> SelectedIndexChanged;

        /// <summary>
        /// Re-raised with this cell as sender so hosts see the cell rather than the inner picker.
        /// </summary>
        private void borderlessPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndexChanged?.Invoke(this, e);
        }

        #endregion
    }
}
