/*
 * Checks the page that the base constructor's launch leaves: the login view is shown instead of
 * the service view, the internet badge follows the stub network, and the info button opens its
 * alert.
 */
using Android.Stub;

namespace ElbeDex.CallerId.Tests;

public class LaunchTests : PhoneTest
{
    [Fact]
    public void Launch_ShowsLoginViewWithOnlineBadge()
    {
        Assert.True(Visible("LoginView"));
        Assert.False(Visible("ServiceView"));
        Assert.Equal("Online", Text("LblInternetText"));
    }

    [Fact]
    public void Badge_FollowsTheNetwork()
    {
        Phone.SetNetwork(false);
        WaitFor(() => Text("LblInternetText") == "Offline");
        Phone.SetNetwork(true);
        WaitFor(() => Text("LblInternetText") == "Online");
    }

    [Fact]
    public void InfoButton_OpensTheInfoDialog()
    {
        // No element has the name "i", so `Find` falls back to the visible button whose text is
        // "i".
        Screen.Tap("i");
        WaitForAlert("İşlemler Hakkında Bilgi");
    }
}
