// Stand-in for the phone itself: its state (network, location, dark mode, files, calendar, what it
// opened), its one main thread, the renderer's part of sending Appearing/Disappearing, and its screen
// and touch (Screen). The start reads Screen's commands from standard input; tests call the same members.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xamarin.Forms;

namespace DeviceStandIn
{
    public static class Phone
    {
        public static bool IsConnected { get; set; } = true;
        public static bool DarkMode { get; set; }
        /// <summary>Latitude and longitude; null while the location service is off.</summary>
        public static double[] Location { get; set; }
        public static string Storage { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "phone-standin");
        public static bool Finished { get; set; }
        public static List<string> Messages { get; } = new List<string>();
        public static List<string> Opened { get; } = new List<string>();
        public static List<IDictionary<string, object>> Calendar { get; } = new List<IDictionary<string, object>>();
        public static Action<string> Output { get; set; } = _ => { };
        public static global::Android.App.Activity Activity { get; private set; }

        static Page _visible;

        /// <summary>What the phone shows outside the page: alerts, crashes, opened addresses, calendar entries.</summary>
        public static void Show(string message)
        {
            lock (Messages) Messages.Add(message);
            Output(message);
        }

        public static void Open(string uri)
        {
            Opened.Add(uri);
            Show("OPEN " + uri);
        }

        internal static global::Android.Net.Uri Insert(global::Android.Net.Uri uri, IDictionary<string, object> values)
        {
            Calendar.Add(values);
            Show("CALENDAR " + string.Join(", ", values.Select(v => $"{v.Key}={v.Value}")));
            return global::Android.Net.Uri.Parse($"{uri}/{Calendar.Count}");
        }

        /// <summary>Android starting the app's activity.</summary>
        public static void Launch(global::Android.App.Activity activity)
        {
            Activity = activity;
            Finished = false;
            MainThread.Run(() => activity.PerformCreate(new global::Android.OS.Bundle()));
        }

        internal static void Load(Application application)
        {
            _visible = null;
            application.SendStart();
            Enable(application.MainPage);
            application.MainPage.SendAppearing();
            _visible = VisiblePage();
        }

        static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>The renderer's part: the pages it has made views for can show alerts.</summary>
        static void Enable(Page page)
        {
            if (!page.IsPlatformEnabled()) PlatformEnabled.SetValue(page, true);
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>()) Enable(child);
        }

        static bool IsPlatformEnabled(this Page page) => (bool)PlatformEnabled.GetValue(page);

        internal static Page VisiblePage()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return null;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>The renderer's part: the page that comes on screen appears, the one it covers disappears.</summary>
        internal static void Render()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return;
            foreach (var root in main.Navigation.ModalStack.Prepend(main)) Enable(root);
            var page = VisiblePage();
            if (page == _visible) return;
            var old = _visible;
            _visible = page;
            old?.SendDisappearing();
            page?.SendAppearing();
        }
    }

    /// <summary>The phone's one UI thread: runs posted work in order, and the continuations of the pages' handlers.</summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly Thread Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        static int _pending, _operations;

        static MainThread() => Thread.Start();

        public static bool IsMain => System.Threading.Thread.CurrentThread == Thread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            Queue.Add(action);
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    Phone.Render();
                }
                catch (Exception exception)
                {
                    Phone.Show("CRASH " + exception);
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        /// <summary>Runs the action on the main thread and waits until the app has nothing left to do.</summary>
        public static T Run<T>(Func<T> action)
        {
            if (IsMain) return action();
            T result = default(T);
            ExceptionDispatchInfo error = null;
            Post(() =>
            {
                try { result = action(); }
                catch (Exception exception) { error = ExceptionDispatchInfo.Capture(exception); }
            });
            WaitIdle();
            error?.Throw();
            return result;
        }

        public static void Run(Action action) => Run(() => { action(); return true; });

        /// <summary>Waits until no work is queued and no async handler of the app is still running.</summary>
        public static void WaitIdle(int timeoutMilliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < 3 && watch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                quiet = Volatile.Read(ref _pending) == 0 && Volatile.Read(ref _operations) == 0 ? quiet + 1 : 0;
                System.Threading.Thread.Sleep(20);
            }
        }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref _operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
