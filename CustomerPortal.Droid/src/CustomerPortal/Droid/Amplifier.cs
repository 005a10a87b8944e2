using System.Collections.Generic;
using Android.App;

namespace CustomerPortal.Mobile
{
    /// <summary>
    /// The app's Android application; menu holds the Shell items that back navigation returns to.
    /// </summary>
    public class Amplifier : Application
    {
        public List<Xamarin.Forms.ShellItem> menu = new List<Xamarin.Forms.ShellItem>();
    }
}
