// Stand-in for the phone itself: it launches the app as Android does and runs its services,
// broadcasts, notifications, permissions and screens, showing each on this console.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Application = Android.App.Application;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Android.Stub
{
    public static class Phone
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string PackageName { get; private set; }
        /// <summary>
        /// A new random id on each run in this stub; Android's AndroidId stays the same for the app
        /// across restarts on one device and user.
        /// </summary>
        public static string DeviceId { get; } = Convert.ToHexString(BitConverter.GetBytes(Random.Shared.NextInt64())).ToLowerInvariant();
        public static Activity CurrentActivity { get; private set; }
        public static Page Page => (CurrentActivity as MauiAppCompatActivity)?.MauiWindow.Page;
        public static ConcurrentQueue<string> Shown { get; } = new();
        public static ConcurrentDictionary<int, string> Notifications { get; } = new();
        public static AlertArguments Alert => Alerts.TryPeek(out var alert) ? alert : null;

        public static List<PhoneStateListener> Listeners { get; } = new();

        internal static readonly HashSet<string> Granted = new();
        internal static bool BatteryIgnored;
        private static readonly ConcurrentQueue<AlertArguments> Alerts = new();
        private static readonly Dictionary<Type, Service> Services = new();
        private static Assembly _app;
        private static int _startId;

        public static void Show(string line)
        {
            Shown.Enqueue(line);
            Console.WriteLine(line);
        }

        // Starts the app as Android does: its [Application] class, then its main launcher activity.
        public static Page Launch(Assembly app)
        {
            DispatcherProvider.SetCurrent(new MainDispatcher());
            _app = app;
            PackageName = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute("package").Value;
            return OnMain(() =>
            {
                var application = (Application)Activator.CreateInstance(app.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
                CurrentActivity = (Activity)Activator.CreateInstance(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
                CurrentActivity.Create();
                return Page;
            });
        }

        public static void Quit() => OnMain(() => { CurrentActivity.Destroy(); return 0; });

        // A phone as new: nothing granted, nothing stored, no service running, the network on.
        public static void Reset()
        {
            OnMain(() =>
            {
                foreach (var service in Services.Values) service.OnDestroy();
                Services.Clear();
                Listeners.Clear();
                Granted.Clear();
                Preferences.Store.Clear();
                SecureStorage.Store.Clear();
                Alerts.Clear();
                Shown.Clear();
                Notifications.Clear();
                BatteryIgnored = false;
                Manufacturer = "Google";
                Connectivity.Current.Switch(NetworkAccess.Internet);
                return 0;
            });
        }

        public static T OnMain<T>(Func<T> work)
        {
            if (Looper.MainLooper.IsCurrentThread) return work();
            var done = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!OnMain(condition))
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static void SetNetwork(bool on) =>
            Looper.MainLooper.Post(() => Connectivity.Current.Switch(on ? NetworkAccess.Internet : NetworkAccess.None));

        // A ringing call: the PHONE_STATE broadcast and the registered listeners, as far as the app's permissions let them see it.
        public static void Ring(string number) => Looper.MainLooper.Post(() =>
        {
            if (!Granted.Contains(Manifest.Permission.ReadPhoneState)) return;
            // Sent once in this stub; Android sends the PHONE_STATE broadcast twice to an app
            // holding both phone permissions, once with the number and once without.
            string seen = Granted.Contains(Manifest.Permission.ReadCallLog) ? number : "";
            var intent = new Intent(TelephonyManager.ActionPhoneStateChanged).PutExtra(TelephonyManager.ExtraState, TelephonyManager.ExtraStateRinging);
            if (seen != "") intent.PutExtra(TelephonyManager.ExtraIncomingNumber, seen);
            Broadcast(intent);
            foreach (var listener in Listeners.ToList()) Looper.MainLooper.Post(() => listener.OnCallStateChanged(CallState.Ringing, seen));
        });

        /// <summary>
        /// Needs no boot permission in this stub; Android delivers BOOT_COMPLETED only to apps that
        /// hold RECEIVE_BOOT_COMPLETED.
        /// </summary>
        public static void Boot() => Broadcast(new Intent("android.intent.action.BOOT_COMPLETED"));

        // The receivers that the Android build writes into the manifest from their attributes.
        private static void Broadcast(Intent intent)
        {
            // Enabled and Exported on the receiver's attribute are ignored here; Android does not
            // deliver a broadcast to a receiver declared disabled.
            foreach (var receiver in _app.GetTypes().Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute))
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                Looper.MainLooper.Post(() => ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(Application.Context, intent));
        }

        internal static ComponentName StartService(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                if (!Services.TryGetValue(intent.ComponentType, out var service))
                {
                    Services[intent.ComponentType] = service = (Service)Activator.CreateInstance(intent.ComponentType);
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++_startId);
            });
            return new ComponentName(PackageName, intent.ComponentType.FullName);
        }

        internal static bool StopService(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                if (Services.Remove(intent.ComponentType, out var service)) service.OnDestroy();
            });
            return true;
        }

        public static bool IsRunning(Type service) => OnMain(() => Services.ContainsKey(service));

        // The phone has the battery dialog and its settings, no maker's screen.
        internal static void StartActivity(Intent intent)
        {
            if (intent.Component != null || intent.Action != "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS")
                throw new ActivityNotFoundException("No Activity found to handle " + (intent.Component?.ClassName ?? intent.Action));
            // Marks the app exempt at once, as if the user confirmed; on a device the dialog may
            // be declined and the exemption then stays off.
            BatteryIgnored |= intent.Data?.ToString() == "package:" + PackageName;
            OpenScreen(intent.Action);
        }

        internal static void OpenScreen(string screen)
        {
            Show("[screen] " + screen);
            if (CurrentActivity is MauiAppCompatActivity activity) Looper.MainLooper.Post(activity.PauseAndResume);
        }

        internal static void Notify(int id, Notification notification)
        {
            if (!Granted.Contains(Manifest.Permission.PostNotifications)) return;
            Notifications[id] = notification.Text;
            Show($"[notification {id}] {notification.Title}: {notification.Text}");
        }

        internal static void ShowAlert(AlertArguments alert)
        {
            Alerts.Enqueue(alert);
            Show($"[alert] {alert.Title}: {alert.Message} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
        }

        public static void Answer(bool accept)
        {
            if (Alerts.TryDequeue(out var alert)) alert.SetResult(accept && alert.Accept != null);
        }
    }
}
