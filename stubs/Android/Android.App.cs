// Stand-in for Android's Android.App and Android.Content APIs: only what the app calls.
// What the phone does with them lives in Phone.cs.
using Android.Content.PM;
using Android.OS;
using Android.Stub;

namespace Android.App
{
    public class Application : Content.Context
    {
        public static Content.Context Context { get; internal set; }
        public virtual void OnCreate() { }
    }

    public class Activity : Content.Context
    {
        /// <summary>
        /// Always null in this stub; Android returns the view that has focus in the activity's
        /// window, or null when none does.
        /// </summary>
        public Views.View CurrentFocus => null;
        public Permission CheckSelfPermission(string permission) => Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        protected virtual void OnCreate() { }
        protected virtual void OnDestroy() { }
        internal void Create() => OnCreate();
        internal void Destroy() => OnDestroy();
    }

    public abstract class Service : Content.Context
    {
        public abstract IBinder OnBind(Content.Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Content.Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public void StartForeground(int id, Notification notification) => Phone.Notify(id, notification);
        /// <summary>
        /// The foreground service type is ignored in this stub; from Android 14 the system checks
        /// it against the type declared in the manifest.
        /// </summary>
        public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType) => Phone.Notify(id, notification);
        public virtual void OnTaskRemoved(Content.Intent rootIntent) { }
        public virtual void OnDestroy() { }
    }

    public class Notification
    {
        internal string Title, Text;
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class NotificationManager
    {
        /// <summary>
        /// Does nothing in this stub, so a notification posts whatever channel it names; from
        /// Android 8 the system does not show a notification whose channel was never created.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => Phone.Notify(id, notification);
    }

    public enum StartCommandResult { Sticky = 1 }
    [Flags] public enum StartCommandFlags { }
    public enum NotificationImportance { High = 4 }
    public enum NotificationVisibility { Public = 1 }
    public enum NotificationPriority { Max = 2 }

    public class ApplicationAttribute : Attribute { }

    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
        public bool Exported { get; set; }
    }

    public class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public bool DirectBootAware { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power", NotificationService = "notification", TelephonyService = "phone", InputMethodService = "input_method";

        public string PackageName => Phone.PackageName;
        public Context ApplicationContext => App.Application.Context;
        public ContentResolver ContentResolver { get; } = new();

        public object GetSystemService(string name) => name switch
        {
            PowerService => new PowerManager(),
            NotificationService => new App.NotificationManager(),
            TelephonyService => new Telephony.TelephonyManager(),
            InputMethodService => new Views.InputMethods.InputMethodManager(),
            _ => null
        };

        /// <summary>
        /// The service gets no deadline here; Android stops the app if a service started this way
        /// does not call StartForeground within a few seconds.
        /// </summary>
        public ComponentName StartForegroundService(Intent service) => Phone.StartService(service);
        public ComponentName StartService(Intent service) => Phone.StartService(service);
        /// <summary>
        /// Always true in this stub, even when no such service runs; Android returns false when no
        /// matching service was running.
        /// </summary>
        public bool StopService(Intent service) => Phone.StopService(service);
        public void StartActivity(Intent intent) => Phone.StartActivity(intent);
    }

    public class Intent
    {
        private readonly Dictionary<string, string> _extras = new();

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(Context packageContext, Type type) => ComponentType = type;

        public string Action { get; private set; }
        internal Type ComponentType { get; }
        internal ComponentName Component { get; private set; }
        internal Net.Uri Data { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        /// <summary>
        /// The flags are dropped in this stub; Android applies them to the launch, with NewTask
        /// opening the activity in a new task.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public string GetStringExtra(string name) => _extras.GetValueOrDefault(name);
        public bool HasExtra(string name) => _extras.ContainsKey(name);
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public record ComponentName(string PackageName, string ClassName);

    public class ContentResolver { }

    public class ActivityNotFoundException(string message) : Java.Lang.RuntimeException(message) { }

    [Flags] public enum ActivityFlags { NewTask = 0x10000000 }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum ForegroundService { TypeDataSync = 1 }
}
