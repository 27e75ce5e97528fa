// Stand-in for what Android itself does for an app (the process, its main looper and message queue,
// the activity manager, the app's folders): one UI thread that runs all app code from a queue, starting
// the app's Application and launcher Activity, routing activity results, and the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidStandIn
{
    public static class Host
    {
        /// <summary>The app's install folder (its Resources/ and Assets/ are read from here).</summary>
        public static string AppDir { get; set; } = AppContext.BaseDirectory;

        static readonly Lazy<string> dataDir = new Lazy<string>(() =>
        {
            var d = Environment.GetEnvironmentVariable("BRIDAVEL_DATA");
            if (string.IsNullOrEmpty(d)) d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bridavel");
            d = Path.GetFullPath(d);
            Directory.CreateDirectory(d);
            return d;
        });
        /// <summary>The app's private data folder: $BRIDAVEL_DATA, else ~/.bridavel (made on first use). Stand-ins keep their files here.</summary>
        public static string DataDir => dataDir.Value;

        /// <summary>The app's assembly (where its Resource class and manifest attributes are).</summary>
        public static Assembly AppAssembly { get; set; }

        /// <summary>The UI thread (the main looper) that all app code runs on.</summary>
        public static UiThread Ui { get; private set; } = new UiThread();

        public static Android.App.Application Application { get; private set; }
        public static Android.App.Activity CurrentActivity { get; private set; }
        /// <summary>True once the launcher activity has finished (the user backed out of the app).</summary>
        public static bool Finished { get; private set; }

        /// <summary>Errors that reached the UI thread's loop unhandled (on a phone, each would stop the app).</summary>
        public static IList<Exception> Crashes => Ui.Crashes;

        /// <summary>Addresses the app asked the phone to open (in its browser or another app), newest last.</summary>
        public static readonly List<string> OpenedUris = new List<string>();

        /// <summary>The status bar.</summary>
        public static Android.App.NotificationManager Notifications => Android.App.NotificationManager.Instance;

        /// <summary>Other apps' activities (sign-in screens and such), by intent action: each answers a result for the intent.</summary>
        public static readonly Dictionary<string, Func<Android.Content.Intent, Tuple<Android.App.Result, Android.Content.Intent>>> ExternalActivities =
            new Dictionary<string, Func<Android.Content.Intent, Tuple<Android.App.Result, Android.Content.Intent>>>();

        /// <summary>Starts the app as Android does on a tap of its icon: creates the application and calls OnCreate, then the launcher activity with OnCreate(null), OnStart and OnResume, all on the UI thread.</summary>
        public static void Launch(Type applicationType, Type activityType)
        {
            if (AppAssembly == null) AppAssembly = activityType.Assembly;
            // As on Android, the app's home (its personal/documents folder) is its data folder.
            Environment.SetEnvironmentVariable("HOME", DataDir);
            // .NET finds the personal/documents folder at $HOME/Documents only once it exists.
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Dialogs.Clear();
            Ui.Invoke(() =>
            {
                var app = applicationType == null ? new Android.App.Application() : (Android.App.Application)Create(applicationType);
                Application = app;
                Android.App.Application.Context = app;
                app.OnCreate();
                StartNewActivity(activityType, null);
            });
        }

        /// <summary>A new activity of the app: created, then OnCreate(null), OnStart and OnResume.</summary>
        static void StartNewActivity(Type activityType, Android.Content.Intent intent)
        {
            var activity = (Android.App.Activity)Create(activityType);
            activity.Application = Application;
            if (intent != null) activity.Intent = intent;
            CurrentActivity = activity;
            Finished = false;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
        }

        /// <summary>Android creates app classes through their (IntPtr, JniHandleOwnership) constructor when they have one, else the default one.</summary>
        static object Create(Type t)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var jni = t.GetConstructor(flags, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (jni != null) return jni.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            return t.GetConstructor(flags, null, Type.EmptyTypes, null).Invoke(null);
        }

        /// <summary>Creates a service the app declares (such as a messaging service) with its context set, as Android does when a message for it arrives.</summary>
        public static Android.App.Service CreateService(Type serviceType)
        {
            var s = (Android.App.Service)Create(serviceType);
            s.OnCreate();
            return s;
        }

        /// <summary>The service the app declares (its [Service] class) deriving from baseType, or null.</summary>
        public static Type FindService(Type baseType) =>
            AppAssembly == null ? null : TypesOf(AppAssembly).FirstOrDefault(t => !t.IsAbstract && baseType.IsAssignableFrom(t) && t.IsDefined(typeof(Android.App.ServiceAttribute), false));

        /// <summary>As Android does when work for a service arrives: creates the service and calls it on a worker thread; an error it throws is the app's crash.</summary>
        public static Task RunService<TService>(Type serviceType, Action<TService> call) where TService : Android.App.Service =>
            Task.Run(() =>
            {
                try { call((TService)CreateService(serviceType)); }
                catch (Exception e) { RecordCrash(e); }
            });

        /// <summary>An error of the app's that reached no handler (it shows on the next screen, as the app stopping).</summary>
        public static void RecordCrash(Exception e) { lock (Crashes) Crashes.Add(e); }

        /// <summary>An assembly's types; those that cannot be loaded are left out.</summary>
        public static Type[] TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        /// <summary>Writes a file whole, through a temporary file, so a reader never sees half of it.</summary>
        public static void WriteFile(string path, string text)
        {
            var temp = path + ".tmp";
            File.WriteAllText(temp, text);
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }

        internal static void StartActivity(Android.Content.Context from, Android.Content.Intent intent, int? requestCode)
        {
            var current = CurrentActivity;
            if (intent.Component != null && typeof(Android.App.Activity).IsAssignableFrom(intent.Component) && (current == null || Finished))
            {
                // The app has no activity running: Android starts a new one.
                Ui.Post(() => StartNewActivity(intent.Component, intent));
                return;
            }
            if (intent.Component != null && current != null && intent.Component.IsInstanceOfType(current))
            {
                // The running activity is asked for again (e.g. from a notification): it gets the intent.
                Ui.Post(() => current.OnNewIntent(intent));
                return;
            }
            Func<Android.Content.Intent, Tuple<Android.App.Result, Android.Content.Intent>> other = null;
            if (intent.Action != null) ExternalActivities.TryGetValue(intent.Action, out other);
            if (requestCode == null || current == null) return;
            var code = requestCode.Value;
            // The other activity answers after the caller has gone on; an activity nobody provides answers Canceled.
            Ui.Post(() =>
            {
                var answer = other?.Invoke(intent);
                current.OnActivityResult(code, answer?.Item1 ?? Android.App.Result.Canceled, answer?.Item2);
            });
        }

        internal static void ActivityFinished(Android.App.Activity activity)
        {
            if (activity != CurrentActivity || Finished) return;
            activity.OnPause();
            activity.OnStop();
            activity.OnDestroy();
            Finished = true;
        }
    }

    /// <summary>The main looper: a thread running queued work one item at a time, with a SynchronizationContext so that async continuations come back to it.</summary>
    public sealed class UiThread
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly Thread thread;
        readonly Context context;
        int pendingOperations;
        int pendingTimers;
        long lastActivityTicks = DateTime.UtcNow.Ticks;
        bool running;

        public UiThread()
        {
            context = new Context(this);
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public readonly List<Exception> Crashes = new List<Exception>();

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Queues work; quiet work (animation frames, repeating timer ticks) does not count as activity when waiting for the app to settle.</summary>
        public void Post(Action action, bool quiet = false)
        {
            lock (queue)
            {
                queue.Enqueue(quiet ? action : () => { Touch(); action(); });
                if (!quiet) Touch();
                Monitor.PulseAll(queue);
            }
        }

        void Touch() => Interlocked.Exchange(ref lastActivityTicks, DateTime.UtcNow.Ticks);

        public void Invoke(Action action)
        {
            if (IsCurrent) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error.Message, error);
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>Runs func after the interval on the UI thread, again while it returns true. Short first waits count as pending work until they fire.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> func)
        {
            var counted = interval <= TimeSpan.FromSeconds(3);
            if (counted) Interlocked.Increment(ref pendingTimers);
            Timer timer = null;
            var first = true;
            timer = new Timer(_ =>
            {
                Post(() =>
                {
                    bool again;
                    try { again = func(); }
                    finally { if (first && counted) Interlocked.Decrement(ref pendingTimers); }
                    if (first) Touch();
                    first = false;
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
                }, quiet: !first);
            }, null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Waits until the app's work has settled: nothing queued, no short timer about to fire, no async work
        /// pending and nothing run for `quiet`; async work that stays pending (awaiting a tap, say) is waited for
        /// until nothing has run for `pendingQuiet`, or while waitingForUser says so (a dialog is up, say).
        /// Gives up after `max`. True when settled.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan pendingQuiet, TimeSpan max, Func<bool> waitingForUser)
        {
            var start = DateTime.UtcNow;
            while (DateTime.UtcNow - start < max)
            {
                bool empty;
                lock (queue) empty = queue.Count == 0 && !running;
                var idleFor = DateTime.UtcNow - new DateTime(Interlocked.Read(ref lastActivityTicks), DateTimeKind.Utc);
                if (empty && idleFor >= quiet)
                {
                    var pending = Volatile.Read(ref pendingOperations) > 0 || Volatile.Read(ref pendingTimers) > 0;
                    if (!pending || idleFor >= pendingQuiet || (waitingForUser != null && waitingForUser())) return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0) Monitor.Wait(queue);
                    next = queue.Dequeue();
                    running = true;
                }
                try { next(); }
                catch (Exception e) { lock (Crashes) Crashes.Add(e); }
                finally { lock (queue) running = false; }
            }
        }

        sealed class Context : SynchronizationContext
        {
            readonly UiThread ui;
            public Context(UiThread ui) { this.ui = ui; }
            public override void Post(SendOrPostCallback d, object state) => ui.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => ui.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            // async void methods tell their context when they start and end: pending ones are work not yet settled.
            public override void OperationStarted() => Interlocked.Increment(ref ui.pendingOperations);
            public override void OperationCompleted() { Interlocked.Decrement(ref ui.pendingOperations); ui.Touch(); }
        }
    }
}
