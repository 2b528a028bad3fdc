// Stand-in for the rest of Android's APIs that the app calls: Android.OS, Telephony, Provider,
// Widget, Views, Net, Runtime, Manifest, Resource, AndroidX NotificationCompat and Java.Lang.
using System.Collections.Concurrent;
using Android.Stub;

namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer => Phone.Manufacturer;

        public static class VERSION
        {
            /// <summary>
            /// A fixed API 34 in this stub; a device reports its own platform API level, while here
            /// every SdkInt comparison sees 34.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public enum BuildVersionCodes { M = 23, O = 26, Q = 29, Tiramisu = 33, UpsideDownCake = 34 }

    public interface IBinder { }

    // The phone's one main thread: runs posted work in order, and the app's awaits come back to it.
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper { get; } = new();

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Post(Action action) => _queue.Add(action);

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // A throwing work item becomes a crash line and the loop goes on in this stub; on
                // Android an uncaught exception on the main thread ends the app's process.
                try { action(); }
                catch (Exception ex) { Phone.Show("[crash] " + ex); }
            }
        }

        private sealed class MainContext(Looper looper) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Phone.OnMain(() => { d(state); return 0; });
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler(Looper looper)
    {
        public bool Post(Action action) { looper.Post(action); return true; }
    }

    public class PowerManager
    {
        public bool IsIgnoringBatteryOptimizations(string packageName) => Phone.BatteryIgnored && packageName == Phone.PackageName;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager
    {
        public const string ActionPhoneStateChanged = "android.intent.action.PHONE_STATE";
        public const string ExtraState = "state", ExtraStateRinging = "RINGING", ExtraIncomingNumber = "incoming_number";

        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            Phone.Listeners.Remove(listener);
            if (events.HasFlag(PhoneStateListenerFlags.CallState)) Phone.Listeners.Add(listener);
        }
    }

    public class PhoneStateListener
    {
        public virtual void OnCallStateChanged(CallState state, string phoneNumber) { }
    }

    public enum CallState { Idle = 0, Ringing = 1, Offhook = 2 }
    [Flags] public enum PhoneStateListenerFlags { None = 0, CallState = 32 }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(Content.ContentResolver resolver, string name) => name == AndroidId ? Phone.DeviceId : null;
        }
    }
}

namespace Android.Widget
{
    public class Toast
    {
        private string _text;
        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new() { _text = text };
        public void Show() => Phone.Show("[toast] " + _text);
    }

    public enum ToastLength { Long = 1 }
}

namespace Android.Views
{
    public class View
    {
        public OS.IBinder WindowToken => null;
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }

    public enum HideSoftInputFlags { None = 0 }
}

namespace Android.Net
{
    public class Uri
    {
        private string _text;
        public static Uri Parse(string uriString) => new() { _text = uriString };
        public override string ToString() => _text;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string ReadCallLog = "android.permission.READ_CALL_LOG";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogInfo = 0x01080093;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder(Android.Content.Context context, string channelId)
        {
            private readonly Android.App.Notification _notification = new();
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            /// <summary>
            /// These four settings are dropped in this stub, so a missing small icon passes
            /// unnoticed, while Android refuses to post a notification without one.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            /// <summary>
            /// Returns the same Notification on every call, so a setter used after Build changes an
            /// already built one; the library's Build makes a new Notification each time.
            /// </summary>
            public Android.App.Notification Build() => _notification;
        }
    }
}

namespace Java.Lang
{
    public class RuntimeException(string message) : Exception(message) { }
}

namespace _Microsoft.Android.Resource.Designer
{
    // The Android build generates this; the app's resources are none here.
    public class ResourceConstant { }
}
