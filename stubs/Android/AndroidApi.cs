// Stand-in for the Android SDK (Mono.Android) and the Android libraries that MainActivity and the
// Resource designers name: only the members they call, working on the phone stand-in (Phone).
using System;
using System.Collections.Generic;
using Android.OS;
using Phone = DeviceStandIn.Phone;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// The body is empty in this stub, whereas Xamarin.Android uses this call to update the
        /// resource ids of referenced libraries.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Build
    {
        /// <summary>
        /// This stub gives fixed names, unlike Android, where Build.Manufacturer and Build.Model
        /// report the actual device.
        /// </summary>
        public static string Manufacturer => "StandIn";
        public static string Model => "Phone";
    }

    public static class Environment { }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _uri;
        Uri(string uri) { _uri = uri; }
        public static Uri Parse(string uri) => new Uri(uri);
        public override string ToString() => _uri;
    }
}

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
    }

    public class ContentValues : Dictionary<string, object>
    {
        public void Put(string key, string value) => this[key] = value;
        public void Put(string key, long value) => this[key] = value;
        public void Put(string key, double value) => this[key] = value;
    }

    /// <summary>Inserts go into the phone's content providers (the calendar).</summary>
    public class ContentResolver
    {
        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => Phone.Insert(uri, values);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200,
        ScreenSize = 0x400, MyUser = 0x800
    }
}

namespace Android.Provider
{
    public static class CalendarContract
    {
        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");

            public static class InterfaceConsts
            {
                public const string CalendarId = "calendar_id";
                public const string Title = "title";
                public const string Description = "description";
                public const string EventLocation = "eventLocation";
                public const string Dtstart = "dtstart";
                public const string Dtend = "dtend";
                public const string EventTimezone = "eventTimezone";
            }
        }
    }
}

namespace Android.Widget
{
    public class Toast { }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; private set; }

        public Application() { Context = this; }
    }

    public class Activity : Android.Content.Context
    {
        public Application Application => Android.App.Application.Context as Application;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>Android's default: the activity is finished and the app leaves the screen.</summary>
        public virtual void OnBackPressed() => Phone.Finished = true;

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// This stub drops the actions, unlike Mono.Android, whose attribute keeps them in its
        /// Actions property.
        /// </summary>
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Android.App.Activity Activity { get; private set; }
        public void Init(Android.App.Activity activity, Bundle bundle) => Activity = activity;
    }
}

// The map, scanner, sign-in and error-report SDKs draw or talk to the device; nothing here uses them
// beyond their start-up call.
namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Android.App.Activity activity, Bundle bundle) { }
    }
}

namespace ZXing.Mobile
{
    public static class MobileBarcodeScanner
    {
        public static void Initialize(Android.Content.Context context) { }
    }
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        public static void Init(Android.App.Activity activity, Bundle bundle) { }
    }
}

namespace Sentry.Xamarin.Forms
{
    public static class SentryXamarinFormsPlatformConfiguration
    {
        public static void Init() { }
    }
}
