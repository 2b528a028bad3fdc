// Stand-in for the device side of MAUI Essentials (the package's plain build throws for these):
// kept in the phone's memory, granted as a user tapping Allow, switched by the phone.
using System.Collections.Concurrent;
using Android.OS;
using Android.Stub;

namespace Microsoft.Maui.Storage
{
    public static class Preferences
    {
        internal static readonly ConcurrentDictionary<string, object> Store = new();
        public static T Get<T>(string key, T defaultValue) => Store.TryGetValue(key, out var value) ? (T)value : defaultValue;
        public static void Set<T>(string key, T value) => Store[key] = value;
        public static void Remove(string key) => Store.TryRemove(key, out _);
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Plain memory in this stub, neither encrypted nor kept across runs, unlike MAUI's
        /// SecureStorage, which encrypts values with a key held in the Android keystore.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, string> Store = new();
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.GetValueOrDefault(key));
        public static Task SetAsync(string key, string value) { Store[key] = value; return Task.CompletedTask; }
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs(NetworkAccess access) : EventArgs
    {
        public NetworkAccess NetworkAccess { get; } = access;
    }

    public class Connectivity
    {
        public static Connectivity Current { get; } = new();
        public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal void Switch(NetworkAccess access)
        {
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access));
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string[] AndroidPermissions { get; }
        }

        public class Phone : BasePermission
        {
            internal override string[] AndroidPermissions => [Android.Manifest.Permission.ReadPhoneState, Android.Manifest.Permission.ReadCallLog];
        }

        public class PostNotifications : BasePermission
        {
            internal override string[] AndroidPermissions => [Android.Manifest.Permission.PostNotifications];
        }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(new T().AndroidPermissions.All(Android.Stub.Phone.Granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
        {
            // Adds every asked permission at once, so a request here never yields Denied; on a
            // device the user may refuse and the result is then Denied.
            foreach (var permission in new T().AndroidPermissions) Android.Stub.Phone.Granted.Add(permission);
            return CheckStatusAsync<T>();
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper.IsCurrentThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Looper.MainLooper.Post(action);
        }
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => Android.Stub.Phone.OpenScreen("settings " + Android.Stub.Phone.PackageName);
    }

    public static class Platform
    {
        public static Android.App.Activity CurrentActivity => Android.Stub.Phone.CurrentActivity;
    }
}
