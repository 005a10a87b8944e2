/*
 * Entry and Picker subclasses; only the entry adds behavior, a shared size-change signal.
 */
using System;

using Xamarin.Forms;

namespace CustomerPortal.Components
{
    public class BorderlessEntry : Entry
    {
        /// <summary>
        /// Static, so every instance raises one shared event and handlers cannot tell which entry
        /// fired.
        /// </summary>
        public static event Action ViewCellSizeChangedEvent;

        public BorderlessEntry()
        {
        }

        public void ViewCellSizeChange()
        {
            ViewCellSizeChangedEvent?.Invoke();
        }
    }

    public class BorderlessPicker : Picker
    {
        public BorderlessPicker()
        {

        }
    }
}
