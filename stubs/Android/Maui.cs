// Stand-in for MAUI's Android glue (MauiApplication, MauiAppCompatActivity), its dispatcher and its
// dialogs, for the real Microsoft.Maui.Controls on plain net10.0 with no renderer.
using System.Reflection;
using Android.OS;
using Android.Runtime;
using Android.Stub;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        public override void OnCreate()
        {
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = this;
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        internal Window MauiWindow { get; private set; }

        protected override void OnCreate()
        {
            base.OnCreate();
            MauiWindow = (Window)IPlatformApplication.Current.Application.CreateWindow(null);
            AlertProxy.Attach(MauiWindow);
            IWindow window = MauiWindow;
            window.Created();
            window.Activated();
            window.Resumed();
        }

        protected override void OnDestroy()
        {
            ((IWindow)MauiWindow).Destroying();
            base.OnDestroy();
        }

        // Another screen on top and back again, as Android's pause and resume.
        internal void PauseAndResume()
        {
            ((IWindow)MauiWindow).Deactivated();
            ((IWindow)MauiWindow).Activated();
        }
    }

    internal sealed class MainDispatcher : Dispatching.IDispatcher, Dispatching.IDispatcherProvider
    {
        public bool IsDispatchRequired => !Looper.MainLooper.IsCurrentThread;
        public bool Dispatch(Action action) { Looper.MainLooper.Post(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => Dispatch(action)); return true; }
        public Dispatching.IDispatcherTimer CreateTimer() => throw new NotSupportedException("The app starts no timer.");
        public Dispatching.IDispatcher GetForCurrentThread() => this;
    }

    // MAUI 10.0.100 keeps IAlertManagerSubscription internal and subscribes one only when a renderer's
    // handler attaches to the page; with none here, DisplayAlert would never return. So this file alone,
    // by reflection, puts a proxy for that interface into the window's AlertManager (its private
    // _subscription) and marks the page platform-enabled; each alert then goes to the phone.
    public class AlertProxy : DispatchProxy
    {
        internal static void Attach(Window window)
        {
            var manager = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            var subscription = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription");
            manager.GetType().GetField("_subscription", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(manager, Create(subscription, typeof(AlertProxy)));
            window.Page.IsPlatformEnabled = true;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (args?.Length > 1 && args[1] is AlertArguments alert) Phone.ShowAlert(alert);
            return null;
        }
    }
}
