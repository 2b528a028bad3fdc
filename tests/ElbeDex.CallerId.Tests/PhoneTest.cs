/*
 * Base for every test class, sharing one API stub and the static `Phone`, so parallel runs are
 * turned off. The static constructor starts the API on loopback port 0, which lets the OS choose a
 * free port. It then publishes the bound address in `ELBEDEX_API_URL` before any launch. Each
 * test's constructor resets the phone and launches the app. Helpers read views on the main thread
 * through `Phone.OnMain`, and `WaitFor` fails with "timed out" when the phone's wait gives up.
 */
using Android.Stub;
using ElbeDex.CallerId;
using Microsoft.AspNetCore.Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeDex.CallerId.Tests;

// Each test starts a new phone with the app launched as Android does, against stubs/Api on loopback.
public abstract class PhoneTest
{
    protected static WebApplication Api { get; private set; }

    static PhoneTest()
    {
        Api = ApiServer.Build(["--urls", "http://127.0.0.1:0"]);
        Api.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("ELBEDEX_API_URL", Api.Urls.First());
    }

    protected PhoneTest()
    {
        Phone.Reset();
        Phone.Launch(typeof(MauiProgram).Assembly);
    }

    // The server restarts on the same address, and forgets the tokens it gave.
    protected static void RestartApi()
    {
        // The bound address is taken before stopping, so the rebuilt server listens on the same
        // port the app already uses.
        string url = Api.Urls.First();
        Api.StopAsync().GetAwaiter().GetResult();
        Api = ApiServer.Build(["--urls", url]);
        Api.StartAsync().GetAwaiter().GetResult();
    }

    protected static T View<T>(string name) where T : Element => Phone.OnMain(() => Phone.Page.FindByName<T>(name));

    protected static TValue Read<TValue>(Func<TValue> read) => Phone.OnMain(read);

    protected static void WaitFor(Func<bool> condition) => Assert.True(Phone.WaitFor(condition), "timed out");

    /// <summary>
    /// Only the named element's own `IsVisible` is read, so an element inside a hidden parent still
    /// reads true.
    /// </summary>
    protected static bool Visible(string name) => Read(() => View<VisualElement>(name).IsVisible);

    protected static string Text(string name) => Read(() => View<Label>(name).Text);

    protected static void WaitForAlert(string message)
    {
        WaitFor(() => Phone.Alert != null);
        // Title and message are joined, so a fragment of either one matches.
        Assert.Contains(message, Phone.Alert.Title + ": " + Phone.Alert.Message);
    }

    protected static void Login(string email, string password)
    {
        Screen.Type("EntEmail", email);
        Screen.Type("EntPassword", password);
        Screen.Tap("BtnLogin");
    }

    protected static void LoginToStore()
    {
        Login("kasa@elbedex.local", "kasa123");
        WaitFor(() => View<VisualElement>("ServiceView").IsVisible);
    }
}
