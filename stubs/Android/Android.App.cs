// Stand-in of Android.App (Mono.Android): Activity, Application, Service and their manifest attributes, notifications
// (channels, NotificationManager, PendingIntent) and DatePickerDialog; plus ActivityThread, the device's side of the
// running app: it creates activities and services and calls their lifecycle as Android does, and keeps what the app
// handed to the system (notifications, toasts, started services, intents, log lines) for the device to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }

        public string[] Categories { get; set; }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public class Activity : ContextThemeWrapper
    {
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>The default back press finishes the activity (the app leaves the screen).</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void Finish()
        {
            IsFinishing = true;
            ActivityThread.Finish(this);
        }

        /// <summary>
        /// This stub always posts the action to the main looper, so it runs later even when the
        /// caller is already on the UI thread; Android runs it at once in that case.
        /// </summary>
        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        /// <summary>Stopped: in the background (after the home key), until it is started again.</summary>
        public bool IsStopped { get; private set; }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal void PerformStart()
        {
            IsStopped = false;
            OnStart();
        }

        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();

        internal void PerformStop()
        {
            IsStopped = true;
            OnStop();
        }

        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application context.</summary>
        public static Context Context => ActivityThread.Application;
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public void StopSelf() => ActivityThread.StopService(new Intent(this, GetType()));
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public bool Vibrates { get; private set; }
        public long[] VibrationPattern { get; private set; }

        public void EnableVibration(bool vibration) => Vibrates = vibration;

        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public string BigText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Android.Graphics.Bitmap LargeIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }

        public Notification(string channelId) => ChannelId = channelId;
    }

    /// <summary>A notification on the status bar.</summary>
    public sealed class StatusBarNotification
    {
        internal StatusBarNotification(int id, Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }

        public Notification Notification { get; }

        public override string ToString()
            => Notification.ContentTitle + ": " + (Notification.BigText ?? Notification.ContentText);
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly object gate = new object();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<StatusBarNotification> active = new List<StatusBarNotification>();

        /// <summary>
        /// This stub always gives Default; Android reports the importance level that the user
        /// allows for the app's notifications.
        /// </summary>
        public NotificationImportance Importance => NotificationImportance.Default;

        public IReadOnlyList<NotificationChannel> NotificationChannels
        {
            get { lock (gate) return channels.Values.ToList(); }
        }

        /// <summary>The notifications shown, newest first.</summary>
        public IReadOnlyList<StatusBarNotification> GetActiveNotifications()
        {
            lock (gate) return active.AsEnumerable().Reverse().ToList();
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // In this stub a channel whose id already exists is left untouched; Android instead
            // updates the stored channel's name and description from the new object.
            lock (gate)
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (gate) return channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void DeleteNotificationChannel(string channelId)
        {
            lock (gate) channels.Remove(channelId);
        }

        /// <summary>Shows the notification; on Android 8+ one for a channel that does not exist is dropped.</summary>
        public void Notify(int id, Notification notification)
        {
            lock (gate)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !channels.ContainsKey(notification.ChannelId ?? ""))
                {
                    ActivityThread.AddLog("NotificationService", "No Channel found for channelId=" + notification.ChannelId);
                    return;
                }
                active.RemoveAll(n => n.Id == id);
                active.Add(new StatusBarNotification(id, notification));
            }
        }

        public void Cancel(int id)
        {
            lock (gate) active.RemoveAll(n => n.Id == id);
        }

        public void CancelAll()
        {
            lock (gate) active.Clear();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        public class CanceledException : Util.AndroidException
        {
            public CanceledException()
                : base("PendingIntent was canceled")
            {
            }
        }

        readonly Context context;
        readonly Intent intent;
        readonly PendingIntentFlags flags;
        bool sent;

        PendingIntent(Context context, Intent intent, PendingIntentFlags flags)
        {
            this.context = context;
            this.intent = intent;
            this.flags = flags;
        }

        public Intent Intent => intent;

        /// <summary>
        /// Each call builds a new PendingIntent and requestCode is ignored; of the flags, only
        /// OneShot has an effect, in Send. On Android, NoCreate can give null, an equal intent with
        /// the same request code gives back the existing pending intent, and UpdateCurrent and
        /// CancelCurrent change that one.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent, flags);

        /// <summary>Starts the activity (the system sends it when its notification is tapped).</summary>
        public void Send()
        {
            if (sent && flags.HasFlag(PendingIntentFlags.OneShot))
                throw new CanceledException();
            sent = true;
            ActivityThread.StartActivity(context, intent);
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public string Title { get; private set; }

        public bool IsShowing { get; private set; }

        public void SetTitle(string title) => Title = title;

        public virtual void Show()
        {
            IsShowing = true;
            ActivityThread.ShownDialog = this;
        }

        public void Dismiss()
        {
            IsShowing = false;
            if (ActivityThread.ShownDialog == this)
                ActivityThread.ShownDialog = null;
        }
    }

    /// <summary>A dialog with a message and buttons; a button press runs its action and closes the dialog.</summary>
    public class AlertDialog : Dialog
    {
        readonly List<(string text, Action onClick)> buttons = new List<(string, Action)>();

        public AlertDialog(string title, string message)
        {
            SetTitle(title);
            Message = message;
        }

        public string Message { get; }

        /// <summary>What the back key does (cancel); the dialog closes either way.</summary>
        public Action OnCancel { get; set; }

        public IReadOnlyList<string> Buttons => buttons.Select(b => b.text).ToList();

        public void AddButton(string text, Action onClick) => buttons.Add((text, onClick));

        public void Click(int index)
        {
            Dismiss();
            buttons[index].onClick();
        }

        public void Cancel()
        {
            Dismiss();
            OnCancel?.Invoke();
        }
    }

    public class DatePickerDialog : Dialog
    {
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            /// <summary>0 for January, as on Android.</summary>
            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }

        readonly EventHandler<DateSetEventArgs> callBack;

        /// <summary>
        /// The context argument is ignored in this stub.
        /// </summary>
        public DatePickerDialog(Context context, int themeResId, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
        {
            ThemeResId = themeResId;
            this.callBack = callBack;
            Year = year;
            MonthOfYear = monthOfYear;
            DayOfMonth = dayOfMonth;
        }

        public int ThemeResId { get; }
        public int Year { get; private set; }
        public int MonthOfYear { get; private set; }
        public int DayOfMonth { get; private set; }

        /// <summary>The user picks a date and presses OK.</summary>
        public void PressOk(DateTime date)
        {
            Year = date.Year;
            MonthOfYear = date.Month - 1;
            DayOfMonth = date.Day;
            Dismiss();
            callBack?.Invoke(this, new DateSetEventArgs(Year, MonthOfYear, DayOfMonth));
        }
    }

    /// <summary>
    /// The system's side of the running app (Android's ActivityThread and system services): it creates the app's
    /// activities and services on the main looper and calls their lifecycle, and keeps what the app handed to the
    /// system, for the device to show.
    /// </summary>
    public static class ActivityThread
    {
        static readonly object gate = new object();
        static readonly List<Activity> activities = new List<Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly List<string> log = new List<string>();
        static readonly List<string> toasts = new List<string>();
        static readonly List<Intent> outsideIntents = new List<Intent>();
        static readonly List<string> startedServices = new List<string>();
        static int startId;

        public static Application Application { get; private set; }

        public static string PackageName => Xamarin.Essentials.DeviceStandIn.AppPackageName;

        public static Resources Resources { get; } = new Resources();

        public static PackageManager PackageManager { get; } = new PackageManager();

        public static NotificationManager NotificationManager { get; } = new NotificationManager();

        /// <summary>The app's activities, the bottom of the task first.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get { lock (gate) return activities.ToList(); }
        }

        public static Activity TopActivity
        {
            get { lock (gate) return activities.LastOrDefault(); }
        }

        public static IReadOnlyList<Service> RunningServices
        {
            get { lock (gate) return services.Values.ToList(); }
        }

        /// <summary>Every service start and stop, oldest first.</summary>
        public static IReadOnlyList<string> ServiceEvents
        {
            get { lock (gate) return startedServices.ToList(); }
        }

        public static IReadOnlyList<string> Log
        {
            get { lock (gate) return log.ToList(); }
        }

        public static IReadOnlyList<string> Toasts
        {
            get { lock (gate) return toasts.ToList(); }
        }

        /// <summary>Intents for activities outside the app (settings, browser, ...), oldest first.</summary>
        public static IReadOnlyList<Intent> OutsideIntents
        {
            get { lock (gate) return outsideIntents.ToList(); }
        }

        /// <summary>The dialog the app shows on top of its screen, if any.</summary>
        public static Dialog ShownDialog { get; internal set; }

        internal static void AddLog(string tag, string message)
        {
            lock (gate) log.Add(tag + ": " + message);
        }

        internal static void AddToast(string text)
        {
            lock (gate) toasts.Add(text);
        }

        /// <summary>The launcher activity of the app: the class whose [Activity] says MainLauncher.</summary>
        public static Type FindLauncherActivity(Assembly app)
            => app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Finds the app's service that declares an intent filter for the action.</summary>
        public static Type FindService(Assembly app, string action)
            => app.GetTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        /// <summary>Starts the app as the launcher does: the main looper, the Application, then the activity.</summary>
        public static void Launch(Type activityType)
        {
            if (Looper.MainLooper == null)
                Looper.PrepareMainLooper();
            var intent = new Intent(Intent.ActionMain) { ComponentType = activityType }.AddCategory(Intent.CategoryLauncher);
            Looper.MainLooper.Post(() =>
            {
                if (Application == null)
                    Application = new Application();
                StartActivity(Application, intent);
            });
        }

        /// <summary>
        /// An intent for an app activity starts it, or with SingleTask / ClearTop brings the existing one to the top
        /// and hands it the intent (OnNewIntent); any other intent goes outside the app.
        /// </summary>
        internal static void StartActivity(Context from, Intent intent)
        {
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                lock (gate) outsideIntents.Add(intent);
                return;
            }
            Looper.MainLooper.Post(() =>
            {
                var type = intent.ComponentType;
                var launchMode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
                Activity existing;
                lock (gate) existing = activities.LastOrDefault(a => a.GetType() == type);
                // Here ClearTop always reuses the existing instance and hands it the intent
                // through OnNewIntent. Android, for the standard launch mode without the
                // single-top flag, finishes that activity and creates it again. SingleInstance is
                // treated like SingleTask, without the separate task that Android gives it.
                var reuse = existing != null && (launchMode == LaunchMode.SingleTask || launchMode == LaunchMode.SingleInstance
                    || intent.Flags.HasFlag(ActivityFlags.ClearTop) || (launchMode == LaunchMode.SingleTop && existing == TopActivity));
                if (reuse)
                {
                    List<Activity> above;
                    lock (gate) above = activities.Skip(activities.IndexOf(existing) + 1).ToList();
                    foreach (var activity in above)
                        Destroy(activity);
                    if (existing.IsStopped)
                        existing.PerformStart();
                    else
                        existing.PerformPause();
                    existing.PerformNewIntent(intent);
                    existing.PerformResume();
                    return;
                }
                var created = (Activity)Activator.CreateInstance(type);
                created.BaseContext = Application;
                created.Intent = intent;
                lock (gate) activities.Add(created);
                created.PerformCreate(null);
                created.PerformStart();
                created.PerformResume();
            });
        }

        internal static void Finish(Activity activity) => Looper.MainLooper.Post(() => Destroy(activity));

        static void Destroy(Activity activity)
        {
            lock (gate)
                if (!activities.Remove(activity))
                    return;
            if (!activity.IsStopped)
            {
                activity.PerformPause();
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }

        /// <summary>The home key: the app goes to the background (its top activity is paused and stopped).</summary>
        public static void Home() => Looper.MainLooper.Post(() =>
        {
            var top = TopActivity;
            if (top == null || top.IsStopped)
                return;
            top.PerformPause();
            top.PerformStop();
        });

        /// <summary>The back key: it closes a dialog that is showing, else it goes to the top activity.</summary>
        public static void BackPressed() => Looper.MainLooper.Post(() =>
        {
            if (ShownDialog is AlertDialog alert)
                alert.Cancel();
            else if (ShownDialog != null)
                ShownDialog.Dismiss();
            else
                TopActivity?.OnBackPressed();
        });

        internal static ComponentName StartService(Intent intent)
        {
            var type = intent.ComponentType;
            Looper.MainLooper.Post(() => GetService(type, started: true).OnStartCommand(intent, 0, ++startId));
            return new ComponentName(PackageName, type.FullName);
        }

        /// <summary>The running instance of the app's service, created (OnCreate) when it is not running.</summary>
        public static Service GetService(Type type, bool started = false)
        {
            Service service;
            lock (gate)
            {
                if (services.TryGetValue(type, out service))
                    return service;
                service = (Service)Activator.CreateInstance(type);
                service.BaseContext = Application;
                services[type] = service;
                if (started)
                    startedServices.Add("started " + type.Name);
            }
            service.OnCreate();
            return service;
        }

        internal static bool StopService(Intent intent)
        {
            Service service;
            lock (gate)
            {
                if (!services.TryGetValue(intent.ComponentType, out service))
                    return false;
                services.Remove(intent.ComponentType);
                startedServices.Add("stopped " + intent.ComponentType.Name);
            }
            Looper.MainLooper.Post(service.OnDestroy);
            return true;
        }

        /// <summary>The user taps a notification: its content intent is sent and, with auto-cancel, it goes away.</summary>
        public static void TapNotification(StatusBarNotification notification)
        {
            if (notification.Notification.AutoCancel)
                NotificationManager.Cancel(notification.Id);
            notification.Notification.ContentIntent?.Send();
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
