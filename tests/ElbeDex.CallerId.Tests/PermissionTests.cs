/*
 * Checks the permission panel on the service view. Each fix button stays visible until it is
 * tapped, and its tick icon then takes its place, one grant after another. The auto-start panel
 * shows only for the manufacturer set on the phone, and its open button ends in an alert plus a
 * settings screen in `Phone.Shown`.
 */
using Android.Stub;

namespace ElbeDex.CallerId.Tests;

public class PermissionTests : PhoneTest
{
    [Fact]
    public void FixButtons_LeadToTheirGrant()
    {
        LoginToStore();
        // The phone's default manufacturer gets no auto-start panel.
        Assert.False(Visible("FrameAutoStart"));

        foreach (var (button, tick) in new[] { ("BtnPhoneFix", "IconPhoneOk"), ("BtnNotifFix", "IconNotifOk"), ("BtnBatteryFix", "IconBatteryOk") })
        {
            WaitFor(() => Visible(button) && !Visible(tick));
            Screen.Tap(button);
            WaitFor(() => Visible(tick) && !Visible(button));
        }
        // The log icon is expected to be ticked once the three grants are done.
        Assert.True(Visible("IconLogOk"));
    }

    [Fact]
    public void AutoStartPanel_OnXiaomi_FallsBackToSettings()
    {
        Phone.Manufacturer = "Xiaomi";
        LoginToStore();
        WaitFor(() => Visible("FrameAutoStart"));
        Assert.Equal("Xiaomi Otomatik Başlatma", Text("LblAutoStartTitle"));

        Screen.Tap("Aç");
        WaitForAlert("'Otomatik Başlatma'");
        Assert.Contains(Phone.Shown, line => line.StartsWith("[screen] settings"));
    }
}
