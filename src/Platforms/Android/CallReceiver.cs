/*
 * Turns the system phone-state broadcast into a start of CallerForegroundService that carries the
 * ringing number. Only the ringing state with a non-empty number starts anything, and a repeat of
 * the same number within three seconds is dropped. Boot actions in the filter are matched but
 * return at once; BootReceiver starts the service on boot.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using System;

namespace ElbeDex.CallerId.Platforms.Android
{
    [BroadcastReceiver(Name = "com.companyname.elbedex.callerid.CallReceiver", Enabled = true, Exported = true)]
    [IntentFilter(new[] { "android.intent.action.PHONE_STATE", "android.intent.action.BOOT_COMPLETED", "android.intent.action.QUICKBOOT_POWERON" })]
    public class CallReceiver : BroadcastReceiver
    {
        // Çift tetiklemeyi (Duplicate Bypass) engellemek için
        private static string _lastNumber = "";
        // Static, so the dedup window spans receiver instances, which are created per broadcast,
        // but only within one process.
        private static DateTime _lastTime = DateTime.MinValue;

        public override void OnReceive(Context? context, Intent? intent)
        {
            try
            {
                // Yalnızca sistemin gönderdiği arama durumu yayınını işle
                if (intent?.Action != TelephonyManager.ActionPhoneStateChanged)
                {
                    return;
                }

                string state = intent.GetStringExtra(TelephonyManager.ExtraState);
                
                if (state == TelephonyManager.ExtraStateRinging)
                {
                    string incomingNumber = intent.GetStringExtra(TelephonyManager.ExtraIncomingNumber);
                    
                    if (string.IsNullOrEmpty(incomingNumber))
                    {
                        // If no number is found after both lookups, nothing is started.
                        incomingNumber = intent.GetStringExtra("incoming_number");
                    }
                    
                    if (!string.IsNullOrEmpty(incomingNumber))
                    {
                        // Example: ringing for a number at t=0 starts the service; a second
                        // broadcast with the same number at t=2s returns here; at t=4s, or with a
                        // different number, it starts again.
                        if (_lastNumber == incomingNumber && (DateTime.Now - _lastTime).TotalSeconds < 3)
                        {
                            return;
                        }

                        _lastNumber = incomingNumber;
                        _lastTime = DateTime.Now;
                        
                        Intent serviceIntent = new Intent(context, typeof(CallerForegroundService));
                        // The service reads this extra in OnStartCommand and applies its own
                        // three-second dedup as well.
                        serviceIntent.PutExtra("incoming_number", incomingNumber);
                        
                        // Android 8.0 ve üstü için StartForegroundService kullanmalıyız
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
            }
            catch (Exception)
            {
                // Ignore errors in receiver
            }
        }
    }
}
