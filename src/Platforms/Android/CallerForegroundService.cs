/*
 * Keeps a foreground service alive that turns ringing calls into reports. Incoming numbers arrive
 * either as an intent extra from CallReceiver or from the CallerPhoneStateListener the service
 * registers in OnCreate, and both paths meet in ProcessIncomingCall. That method drops a repeat of
 * the same number within three seconds, then hands the number to SendIncomingCall on a thread-pool
 * task. SendIncomingCall posts a CallerRequestModel with the stored bearer token and shows the
 * outcome in the persistent notification; a 401 triggers one re-login from SecureStorage
 * credentials and one retry. CallerService implements ICallerService by starting and stopping this
 * service and handling the battery-optimization exemption.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls;

namespace ElbeDex.CallerId.Platforms.Android
{
    /// <summary>
    /// Body of the report POST; the lower-camel names go out unchanged because Serialize is called
    /// without a naming policy. id is never set here, so it is sent as 0.
    /// </summary>
    public class CallerRequestModel
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int storeId { get; set; }
        public string goId { get; set; }
        public string deviceId { get; set; }
        public string number { get; set; }
        public int platform { get; set; }
        public DateTime insertDate { get; set; }
        public int status { get; set; }
    }

    [Service(
        Name = "com.companyname.elbedex.callerid.CallerService",
        ForegroundServiceType = global::Android.Content.PM.ForegroundService.TypeDataSync,
        Exported = false
    )]
    public class CallerForegroundService : Service
    {
        // Bunu başka bir yerden referans almak için public static bırakıyoruz
        public static bool IsRunning = false;
        /// <summary>
        /// Set in OnCreate and cleared in OnDestroy, together with IsRunning, so other code can see
        /// whether a live instance exists.
        /// </summary>
        public static CallerForegroundService? Instance { get; private set; }

        /// <summary>
        /// Used both to create the channel and for every notification build; on Android 8.0+ a
        /// notification posted to a channel that was never created is not shown.
        /// </summary>
        private const string CHANNEL_ID = "evratix_service_channel_v2";
        private string CallerAddUrl = ElbeDex.Abstractions.ApiUrl.MainApiUrl + "v2/caller/add";

        /// <summary>
        /// Per-instance dedup state, separate from CallReceiver's static pair, because one ringing
        /// event can arrive through both the receiver intent and the phone-state listener.
        /// </summary>
        private string _lastProcessedNumber = "";
        private DateTime _lastProcessedTime = DateTime.MinValue;
        /// <summary>
        /// Kept in a field so OnDestroy can unregister the same listener object.
        /// </summary>
        private CallerPhoneStateListener? _phoneStateListener;

        /// <summary>
        /// Started-only service: returning null means no client can bind to it.
        /// </summary>
        public override IBinder? OnBind(Intent? intent)
        {
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;
            IsRunning = true;

            // Registers for call-state callbacks as soon as the service exists, so ringing is seen
            // even when no receiver intent carries a number.
            _phoneStateListener = new CallerPhoneStateListener(this);
            var telephonyManager = (TelephonyManager?)GetSystemService(TelephonyService);
            telephonyManager?.Listen(_phoneStateListener, PhoneStateListenerFlags.CallState);
        }

        public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
        {
            // Runs on every start command; creating a channel whose ID already exists does not add
            // a duplicate.
            CreateNotificationChannel();

            var notification = new AndroidX.Core.App.NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentTitle("EvraTix Caller ID")
                .SetContentText("Servis Hazır")
                .SetSmallIcon(global::Android.Resource.Drawable.IcDialogInfo) 
                .SetPriority((int)NotificationPriority.Max)
                .SetOngoing(true)
                .Build();

            // Servisi Foreground olarak başlat
            try
            {
                // On Android 10+ the foreground type is passed to match the manifest's
                // TypeDataSync declaration; if that call throws, the catch retries without the
                // type. Either way this must run soon after StartForegroundService, or the system
                // stops the app.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Q)
                {
                    StartForeground(1001, notification, global::Android.Content.PM.ForegroundService.TypeDataSync);
                }
                else
                {
                    StartForeground(1001, notification);
                }
            }
            catch
            {
                StartForeground(1001, notification);
            }

            // Eğer özel bir ekstra ile çağırıldıysa işleyelim (örneğin Receiver'dan gelen arama)
            if (intent != null && intent.HasExtra("incoming_number"))
            {
                // Reached only when the extra is present; a sticky restart (null intent) or a
                // plain start from CallerService or BootReceiver just re-establishes the
                // foreground notification.
                string incomingNumber = intent.GetStringExtra("incoming_number");
                if (!string.IsNullOrEmpty(incomingNumber))
                {
                    ProcessIncomingCall(incomingNumber);
                }
            }

            IsRunning = true;
            // Sticky asks the system to recreate the service after it is killed, without
            // redelivering the last intent.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Entry point for both call paths; it returns at once and reports in the background.
        /// </summary>
        public void ProcessIncomingCall(string incomingNumber)
        {
            // Example: the receiver intent for a number is processed at t=0; the listener callback
            // for the same number at t=1s is dropped; that number at t=5s, or any other number,
            // goes through. Only the most recent number is remembered.
            if (_lastProcessedNumber == incomingNumber && (DateTime.Now - _lastProcessedTime).TotalSeconds < 3)
            {
                return;
            }

            // Stamped before the send starts, so a duplicate is dropped even while the first
            // request is still in flight.
            _lastProcessedNumber = incomingNumber;
            _lastProcessedTime = DateTime.Now;

            // Çaldığımız anda ekranda reaksiyon olması için
            Task.Run(async () => await SendIncomingCall(incomingNumber));
        }

        /// <summary>
        /// Reports one number to the caller-add endpoint and turns every outcome into notification
        /// text. isRetry marks the single second attempt after a token refresh, and it suppresses
        /// both the querying status and a further refresh.
        /// </summary>
        public async Task SendIncomingCall(string phoneNumber, bool isRetry = false)
        {
            try
            {
                // Without internet access nothing is sent, and the number is not queued for later.
                if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                {
                    UpdateNotification("Son: " + phoneNumber + " (İnternet Yok)");
                    return;
                }

                if (!isRetry)
                {
                    // Aramayı anında bildir
                    UpdateNotification("Sorgulanıyor: " + phoneNumber + "...");
                }

                // Only authToken is written in this file, by RefreshTokenAndLogin; the other
                // values fall back to 0 or empty when absent.
                string token = Preferences.Get("authToken", string.Empty);
                int userId = Preferences.Get("userId", 0);
                int storeId = Preferences.Get("storeId", 0);
                string goId = Preferences.Get("userGoId", "");

                // With no stored token, no request is made and no re-login is tried, even if
                // credentials are saved.
                if (string.IsNullOrEmpty(token))
                {
                    return;
                }

                // Stays "unknown" only if reading the Android ID throws.
                string deviceId = "unknown";
                try
                {
                    deviceId = global::Android.Provider.Settings.Secure.GetString(ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
                }
                catch { }

                // platform and status are fixed at 0, and insertDate is taken in UTC on the
                // device.
                var requestWrapper = new CallerRequestModel
                {
                    userId = userId,
                    storeId = storeId,
                    goId = goId ?? "",
                    deviceId = deviceId,
                    number = phoneNumber,
                    platform = 0,
                    insertDate = DateTime.UtcNow,
                    status = 0
                };

                // A new client per report, disposed after the response; the 10-second timeout
                // surfaces as an exception and so ends in the error status below.
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10); // Arka plan için daha hızlı timeout
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    string jsonContent = JsonSerializer.Serialize(requestWrapper);
                    HttpContent content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    
                    HttpResponseMessage response = await client.PostAsync(CallerAddUrl, content);

                    // Trace: the first attempt gets 401, the refresh succeeds, and the recursive
                    // call runs with isRetry=true; if that also gets 401 it skips this branch and
                    // falls to the last else, showing Unauthorized. One report therefore makes at
                    // most two POSTs and one login.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !isRetry)
                    {
                        bool loginSuccess = await RefreshTokenAndLogin();
                        if (loginSuccess)
                        {
                            await SendIncomingCall(phoneNumber, true);
                            return;
                        }
                        else
                        {
                            // Reached when the saved credentials are missing or the login yields
                            // no token; the number is not reported.
                            UpdateNotification("Giriş Başarısız: " + phoneNumber);
                        }
                    }
                    else if (response.IsSuccessStatusCode)
                    {
                        // On success a toast is shown alongside the notification; ShowToast moves
                        // it to the main thread.
                        UpdateNotification("Son: " + phoneNumber + " (İletildi)");
                        ShowToast("Müşteri: " + phoneNumber);
                    }
                    else
                    {
                        // Any other status, including a second 401 on retry, is shown by its
                        // HttpStatusCode name.
                        UpdateNotification("Son: " + phoneNumber + $" (Hata: {response.StatusCode})");
                    }
                }
            }
            catch (Exception)
            {
                // Covers timeouts and network or serialization errors; the number is not retried.
                UpdateNotification("Hata: " + phoneNumber);
            }
        }

        /// <summary>
        /// Logs in again with the email and password kept in SecureStorage and stores the returned
        /// token as authToken. Returns false when either credential is missing, the login fails,
        /// the reply has no Data, or anything throws.
        /// </summary>
        private async Task<bool> RefreshTokenAndLogin()
        {
            try
            {
                var email = await SecureStorage.GetAsync("SavedEmail");
                var password = await SecureStorage.GetAsync("SavedPassword");

                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                    return false;

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    // The saved email is sent as Username.
                    var loginContent = new StringContent(JsonSerializer.Serialize(new ElbeDex.CallerId.Models.LoginRequest { Username = email, Password = password }), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(ElbeDex.Abstractions.ApiUrl.MainApiUrlWithoutSlash + "/v2/auth/login", loginContent);

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync();
                        // Case-insensitive, so lower-camel JSON keys bind to the PascalCase model
                        // properties.
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        
                        // ApiResponseModel is in ElbeDex.CallerId.Models namespace
                        var apiResponse = JsonSerializer.Deserialize<ElbeDex.CallerId.Models.ApiResponseModel>(jsonString, options);

                        // Only Data is checked: Success and IsAdmin do not affect the result, and
                        // the userId, storeId and goId preferences are not updated.
                        if (apiResponse != null && !string.IsNullOrEmpty(apiResponse.Data))
                        {
                            Preferences.Set("authToken", apiResponse.Data);
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// No-op below Android 8.0, where notifications have no channels.
        /// </summary>
        private void CreateNotificationChannel()
        {
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                // High importance with public lock-screen visibility; Android keeps the importance
                // of an existing channel when it is created again.
                var channel = new NotificationChannel(CHANNEL_ID, "EvraTix Service", NotificationImportance.High)
                {
                    Description = "Caller ID Servisi",
                    LockscreenVisibility = NotificationVisibility.Public
                };
                
                var notificationManager = (NotificationManager?)GetSystemService(NotificationService);
                notificationManager?.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Replaces the foreground notification by posting under the same ID 1001 used in
        /// StartForeground. SetOnlyAlertOnce keeps each status change from alerting again, and
        /// failures are swallowed so a status update never breaks a report.
        /// </summary>
        private void UpdateNotification(string text)
        {
            try
            {
                var notification = new AndroidX.Core.App.NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentTitle("EvraTix Caller ID")
                .SetContentText(text)
                .SetSmallIcon(global::Android.Resource.Drawable.IcDialogInfo)
                .SetOngoing(true)
                .SetOnlyAlertOnce(true)
                .Build();

            var notificationManager = (NotificationManager?)GetSystemService(NotificationService);
            notificationManager?.Notify(1001, notification);
            }
            catch { }
        }

        /// <summary>
        /// SendIncomingCall runs on a thread-pool thread, so the toast is posted to the main
        /// looper, where toasts must be created.
        /// </summary>
        private void ShowToast(string msg)
        {
             new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() => {
                 try { 
                    global::Android.Widget.Toast.MakeText(ApplicationContext, msg, global::Android.Widget.ToastLength.Long)?.Show(); 
                 } catch {}
             });
        }

        public override void OnTaskRemoved(Intent? rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
        }

        /// <summary>
        /// Clears the static markers and unregisters the listener added in OnCreate, so no callback
        /// reaches a destroyed service.
        /// </summary>
        public override void OnDestroy()
        {
            IsRunning = false;
            Instance = null;
            var telephonyManager = (TelephonyManager?)GetSystemService(TelephonyService);
            // Listening with None removes the listener.
            telephonyManager?.Listen(_phoneStateListener, PhoneStateListenerFlags.None);
            base.OnDestroy();
        }
    }

    // Android'in eski API'lerindeki PhoneStateListener'ı Telephony ile gerçek zamanlı arama dinlemek için kullanıyoruz
    public class CallerPhoneStateListener : PhoneStateListener
    {
        /// <summary>
        /// Reference back to the owning service, which registers this listener in OnCreate and
        /// removes it in OnDestroy.
        /// </summary>
        private readonly CallerForegroundService _service;

        public CallerPhoneStateListener(CallerForegroundService service)
        {
            _service = service;
        }

        public override void OnCallStateChanged(CallState state, string? phoneNumber)
        {
            base.OnCallStateChanged(state, phoneNumber);

            // Ringing with an empty number is ignored here; the number may still arrive through
            // CallReceiver.
            if (state == CallState.Ringing && !string.IsNullOrEmpty(phoneNumber))
            {
                _service.ProcessIncomingCall(phoneNumber);
            }
        }
    }

    // Platform katmanı servis başlatma/durdurma
    public class CallerService : ICallerService
    {
        /// <summary>
        /// Starts the service through the application context; if it is already running, this only
        /// delivers another OnStartCommand without a number.
        /// </summary>
        public void Start()
        {
            var context = global::Android.App.Application.Context;
            // Singleton Processi başlatmak için Intent gönderiyoruz
            Intent serviceIntent = new Intent(context, typeof(CallerForegroundService));
            
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                context.StartForegroundService(serviceIntent);
            }
            else
            {
                context.StartService(serviceIntent);
            }
        }

        public void Stop()
        {
            try
            {
                var context = global::Android.App.Application.Context;
                Intent serviceIntent = new Intent(context, typeof(CallerForegroundService));
                // Stopping leads to OnDestroy, which unregisters the listener; any exception is
                // swallowed.
                context.StopService(serviceIntent);
            }
            catch (Exception)
            {
            }
        }

        public bool IsBatteryIgnored()
        {
            try
            {
                // Battery-optimization exemptions exist only from Android 6.0 (API 23), so older
                // versions count as exempt. A missing PowerManager yields false, as does any
                // exception.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
                {
                    var context = global::Android.App.Application.Context;
                    string packageName = context.PackageName;
                    var pm = (global::Android.OS.PowerManager?)context.GetSystemService(global::Android.Content.Context.PowerService);
                    return pm?.IsIgnoringBatteryOptimizations(packageName) == true;
                }
                return true;
            }
            catch { return false; }
        }

        public void RequestBatteryIgnore()
        {
            try
            {
                var context = global::Android.App.Application.Context;
                string packageName = context.PackageName;
                var pm = (global::Android.OS.PowerManager?)context.GetSystemService(global::Android.Content.Context.PowerService);
                
                // The call yields bool?, and the lifted ! keeps null as null. Not exempt gives
                // !false == true and opens the request; exempt gives false; a null PowerManager
                // gives null == true, which is false, so nothing opens.
                if (!pm?.IsIgnoringBatteryOptimizations(packageName) == true)
                {
                    Intent intent = new Intent();
                    intent.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                    intent.SetData(global::Android.Net.Uri.Parse("package:" + packageName));
                    // NewTask is needed because the activity is started from the application
                    // context rather than from an activity.
                    intent.SetFlags(ActivityFlags.NewTask);
                    context.StartActivity(intent);
                }
            }
            catch (Exception) { }
        }
    }
}
