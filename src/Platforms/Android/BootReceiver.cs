/*
 * Restarts the caller foreground service after the device boots. It uses StartForegroundService on
 * Android 8.0 and later and StartService before that, and swallows any exception so the broadcast
 * never fails.
 */
using Android.App;
using Android.Content;

namespace ElbeDex.CallerId.Platforms.Android
{
    [BroadcastReceiver(Name = "com.companyname.elbedex.callerid.BootReceiver", Enabled = true, Exported = true, DirectBootAware = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED", "android.intent.action.QUICKBOOT_POWERON" })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context? context, Intent? intent)
        {
            try
            {
                // A null intent makes both comparisons false, so nothing is started; the
                // IntentFilter already limits deliveries to these two actions.
                if (intent?.Action == "android.intent.action.BOOT_COMPLETED" || 
                    intent?.Action == "android.intent.action.QUICKBOOT_POWERON")
                {
                    Intent serviceIntent = new Intent(context, typeof(CallerForegroundService));
                    if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
                    {
                        context?.StartForegroundService(serviceIntent);
                    }
                    else
                    {
                        context?.StartService(serviceIntent);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
