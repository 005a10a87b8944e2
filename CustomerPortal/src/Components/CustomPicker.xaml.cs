/*
 * A ViewCell wrapping an inner borderless picker: Title, SelectedIndex, IsVisible, ItemsSource and
 * ItemDisplayBinding read and write that picker, and its SelectedIndexChanged is re-raised with
 * the cell as sender. The Picker setter can replace the inner control in place, after which all
 * forwarding goes to the new one.
 */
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
        /// A new picker takes the old one's place in the layout and its SelectedIndexChanged handler.
        /// </summary>
        public BorderlessPicker Picker
        {
            get { return borderlessPicker; }
            set
            {
                // Requires View to be a Layout<View> holding the current picker; otherwise the
                // cast throws, or IndexOf returns -1 and RemoveAt throws.
                var children = ((Layout<View>)View).Children;
                int index = children.IndexOf(borderlessPicker);
                // Unhooked before removal so the old picker no longer raises events through this
                // cell.
                borderlessPicker.SelectedIndexChanged -= borderlessPicker_SelectedIndexChanged;
                children.RemoveAt(index);
                children.Insert(index, value);
                value.SelectedIndexChanged += borderlessPicker_SelectedIndexChanged;
                // Assigned last; Title, items and selection are not copied from the old picker, so
                // the new one keeps its own.
                borderlessPicker = value;
            }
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
        /// Read-only here; change the selection through SelectedIndex.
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
        /// Sender becomes the cell rather than the inner picker.
        /// </summary>
        private void borderlessPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndexChanged?.Invoke(this, e);
        }

        #endregion
    }
}
