/*
 * Hosts the MAUI app as the launcher activity. ConfigurationChanges lists screen size,
 * orientation, UI mode, layout and density, so these changes reach the running activity instead of
 * recreating it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui;
using Microsoft.Maui.Networking;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using ElbeDex.Abstractions;

namespace ElbeDex.CallerId;

// Sadece arayüzü (Activity) tutar, tüm mantık altındaki Service'lere taşındı.
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnDestroy()
    {
        // Any exception from the base teardown is swallowed, so destruction never throws out of
        // this override.
        try
        {
            base.OnDestroy();
        }
        catch (Exception) { }
    }
}
