/*
 * Drives the caller-ID foreground service through the stub phone and checks its notification, its
 * listeners and what the API stub received. Each test first logs in to the single-store account
 * and starts the service from the page. It then rings a number, switches the network off, restarts
 * the API, or quits and boots the phone. Notification 1001 reports the last number and its
 * outcome, so tests wait on that text before checking `ApiServer.Received`.
 */
using Android.Stub;
using ElbeDex.CallerId.Platforms.Android;
using Microsoft.Maui.Storage;

namespace ElbeDex.CallerId.Tests;

public class CallTests : PhoneTest
{
    private static bool Running => Phone.IsRunning(typeof(CallerForegroundService));

    /// <summary>
    /// Login must come first because the start button lives on the service view. The wait needs
    /// both the phone's running state and the status text, so later steps see a service that has
    /// fully started.
    /// </summary>
    private static void StartService()
    {
        LoginToStore();
        Screen.Tap("BtnStartService");
        WaitFor(() => Running && Text("LblServiceStatus") == "ÇALIŞIYOR");
    }

    [Fact]
    public void Service_StartsAndStopsFromThePage_AndRestartsWhenTheAppOpensLoggedIn()
    {
        StartService();
        Assert.Equal("Servis Hazır", Phone.Notifications[1001]);
        // Starting the service registers exactly one listener with the phone, and stopping it
        // brings the count back to zero; `Read` takes the count on the main thread.
        Assert.Equal(1, Read(() => Phone.Listeners.Count));

        Screen.Tap("BtnStopService");
        WaitFor(() => !Running && Text("LblServiceStatus") == "DURDURULDU");
        Assert.Equal(0, Read(() => Phone.Listeners.Count));

        // The session is still stored when the app is relaunched, so the service must come back up
        // without any tap.
        Phone.Quit();
        Phone.Launch(typeof(MauiProgram).Assembly);
        WaitFor(() => Running && Text("LblServiceStatus") == "ÇALIŞIYOR");
    }

    [Fact]
    public void RingingCall_ReachesTheApiOnce()
    {
        StartService();
        Phone.Ring("05321110001");

        WaitFor(() => Phone.Notifications[1001] == "Son: 05321110001 (İletildi)");
        var call = Assert.Single(ApiServer.Received, c => c.Number == "05321110001");
        // The record must carry the same user, store and GoId that the login stored, plus the stub
        // phone's own device id.
        Assert.Equal((7, 101, "GO-7", Phone.DeviceId), (call.UserId, call.StoreId, call.GoId, call.DeviceId));
        WaitFor(() => Phone.Shown.Contains("[toast] Müşteri: 05321110001"));
    }

    [Fact]
    public void RingingCall_Offline_IsNotSent()
    {
        StartService();
        // The network is cut only after the service runs, so the ring reaches a live service that
        // must report the offline outcome and send nothing.
        Phone.SetNetwork(false);
        Phone.Ring("05321110002");

        WaitFor(() => Phone.Notifications[1001] == "Son: 05321110002 (İnternet Yok)");
        Assert.DoesNotContain(ApiServer.Received, c => c.Number == "05321110002");
    }

    [Fact]
    public void RingingCall_AfterTheServerForgotTheToken_LogsInAgain()
    {
        StartService();
        string oldToken = Preferences.Get("authToken", "");
        // The rebuilt server has forgotten the old token, so delivery succeeds only if the app
        // gets a new token, which the last assertion checks against the saved one.
        RestartApi();
        Phone.Ring("05321110003");

        WaitFor(() => Phone.Notifications[1001] == "Son: 05321110003 (İletildi)");
        Assert.Single(ApiServer.Received, c => c.Number == "05321110003");
        Assert.NotEqual(oldToken, Preferences.Get("authToken", ""));
    }

    [Fact]
    public void Boot_StartsTheService()
    {
        // Nothing is tapped after quitting, so only the boot event can make the service run.
        Phone.Quit();
        Phone.Boot();
        WaitFor(() => Running);
    }
}
