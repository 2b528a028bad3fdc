/*
 * Runs the caller-ID app's single page, which switches between a login view and a service view by
 * toggling visibility. Session state lives in Preferences and SecureStorage, not in fields. Login
 * posts the credentials, saves the returned token and user identity, then fetches the user's
 * stores: one active store proceeds directly, several show a picker, and none clears the token.
 * The service view shows permission checks, which re-run whenever the window is activated, and
 * starts or stops the injected caller service. OnAppearing restores the right view from the stored
 * token and auto-starts the service when a token exists but the running flag is false.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ElbeDex.Abstractions;
using ElbeDex.CallerId.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Provider;
using Android.Views.InputMethods;

namespace ElbeDex.CallerId;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Injected service that does the actual start, stop and battery-optimisation work; the page
    /// mirrors its running state in the isServiceRunning preference.
    /// </summary>
    private readonly ICallerService _callerService;
    /// <summary>
    /// Root address that paths such as /v2/auth/login are appended to, so it must not end with a
    /// slash.
    /// </summary>
    private string BaseUrl = ApiUrl.MainApiUrlWithoutSlash;

    public MainPage(ICallerService callerService)
    {
        InitializeComponent();
        _callerService = callerService;

        // Keeps the online badge current while the page exists; the initial state is set in
        // OnAppearing.
        Connectivity.Current.ConnectivityChanged += OnConnectivityChanged;

        // Window is null until the page is attached, so the hook is made on Loaded; removing
        // before adding keeps a single subscription if Loaded fires more than once.
        this.Loaded += (s, e) =>
        {
            if (Window != null)
            {
                Window.Activated -= OnWindowActivated;
                Window.Activated += OnWindowActivated;
            }
        };
    }

    /// <summary>
    /// Re-checking on activation picks up permissions the user granted in system settings before
    /// returning to the app.
    /// </summary>
    private void OnWindowActivated(object sender, EventArgs args) => CheckAndRefreshPermissionsUI();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        UpdateInternetStatusUI(Connectivity.Current.NetworkAccess);

        // Order matters: CheckLoginStatus switches views first, and CheckAndRefreshPermissionsUI
        // returns early while the login view is visible.
        CheckLoginStatus();
        CheckAndRefreshPermissionsUI();

        string token = Preferences.Get("authToken", string.Empty);
        bool isServiceRunning = Preferences.Get("isServiceRunning", false);

        // Auto-start only when logged in and the saved flag says stopped, so returning to the page
        // with the flag already set does not start the service again.
        if (!string.IsNullOrEmpty(token) && !isServiceRunning)
        {
            OnStartServiceClicked(this, EventArgs.Empty);
        }
    }

    private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        UpdateInternetStatusUI(e.NetworkAccess);
    }

    private void UpdateInternetStatusUI(NetworkAccess accessType)
    {
        // Connectivity events may arrive off the UI thread, so the label and colour updates are
        // marshalled to the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Only full internet access counts as online; every other NetworkAccess value shows
            // the offline badge.
            if (accessType == NetworkAccess.Internet)
            {
                FrameInternetStatus.BackgroundColor = Color.FromArgb("#22C55E");
                LblInternetIcon.Text = "📡";
                LblInternetText.Text = "Online";
            }
            else
            {
                FrameInternetStatus.BackgroundColor = Color.FromArgb("#EF4444");
                LblInternetIcon.Text = "⚠️";
                LblInternetText.Text = "Offline";
            }
        });
    }

    /// <summary>
    /// Any non-empty authToken counts as a logged-in session; nothing is checked against the server
    /// here.
    /// </summary>
    private void CheckLoginStatus()
    {
        string token = Preferences.Get("authToken", string.Empty);
        if (!string.IsNullOrEmpty(token))
        {
            SwitchToServiceView();
        }
        else
        {
            CheckRememberMeStatus();
        }
    }

    /// <summary>
    /// Callers do not wait for this async void method. It fills the form only when remember-me is
    /// set and both stored values are non-empty; any SecureStorage failure is swallowed and leaves
    /// the form unchanged.
    /// </summary>
    private async void CheckRememberMeStatus()
    {
        try
        {
            bool isRememberMe = Preferences.Get("IsRememberMe", false);
            if (isRememberMe)
            {
                string savedEmail = await SecureStorage.GetAsync("SavedEmail");
                string savedPassword = await SecureStorage.GetAsync("SavedPassword");
                if (!string.IsNullOrEmpty(savedEmail) && !string.IsNullOrEmpty(savedPassword))
                {
                    EntEmail.Text = savedEmail;
                    EntPassword.Text = savedPassword;
                    ChkRememberMe.IsChecked = true;
                }
            }
        }
        catch { }
    }

    private void OnRememberMeLabelTapped(object sender, TappedEventArgs e)
    {
        ChkRememberMe.IsChecked = !ChkRememberMe.IsChecked;
    }

    /// <summary>
    /// One button serves two stages: while the store picker is visible it confirms the selection,
    /// otherwise it performs the credential login.
    /// </summary>
    private async void OnLoginClicked(object sender, EventArgs e)
    {
        if (StkStoreSelect.IsVisible)
        {
            var selectedStore = PckStores.SelectedItem as StoreModel;
            if (selectedStore != null) ProceedWithStore(selectedStore);
            else await DisplayAlert("Uyarı", "Lütfen bir işletme seçiniz.", "Tamam");
            return;
        }

        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            await DisplayAlert("Hata", "İnternet bağlantısı yok.", "Tamam");
            return;
        }

        // Hides the Android soft keyboard before the request so the status text and alerts are not
        // covered.
        if (EntEmail.IsFocused || EntPassword.IsFocused)
        {
            var imm = (InputMethodManager)Platform.CurrentActivity.GetSystemService("input_method");
            imm?.HideSoftInputFromWindow(Platform.CurrentActivity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
            EntEmail.Unfocus(); EntPassword.Unfocus();
        }

        if (string.IsNullOrEmpty(EntEmail.Text) || string.IsNullOrEmpty(EntPassword.Text))
        {
            LblStatus.Text = "Lütfen e-posta ve şifre giriniz.";
            return;
        }

        // SetLoading disables the whole login view so the button cannot be pressed twice; the
        // finally block re-enables it on every path.
        SetLoading(true);
        LblStatus.Text = "Giriş yapılıyor...";

        try
        {
            // A new client with a 10-second timeout is created per login. It is passed to
            // HandleStoreLoginProcess, which reuses it for the store call before it is disposed at
            // the end of this try block.
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(10);
            var loginContent = new StringContent(JsonSerializer.Serialize(new LoginRequest { Username = EntEmail.Text, Password = EntPassword.Text }), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(BaseUrl + "/v2/auth/login", loginContent);

            if (response.IsSuccessStatusCode)
            {
                var contentString = await response.Content.ReadAsStringAsync();
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var result = JsonSerializer.Deserialize<ApiResponseModel>(contentString, options);

                // Success needs an HTTP 2xx, a non-empty Data field (the token) and a message
                // other than the not-found text, because the server can report a missing user
                // inside a successful response.
                if (result != null && !string.IsNullOrEmpty(result.Data) && result.Message != "User not found")
                {
                    Preferences.Set("authToken", result.Data);
                    Preferences.Set("userEmail", EntEmail.Text);
                    await SecureStorage.SetAsync("SavedEmail", EntEmail.Text);
                    await SecureStorage.SetAsync("SavedPassword", EntPassword.Text);
                    Preferences.Set("IsRememberMe", ChkRememberMe.IsChecked);

                    // StoreUser takes precedence over MainUser. If neither is present, userId
                    // stays 0 and the store lookup is skipped, while the token just saved stays
                    // stored.
                    int userId = 0;
                    string goId = "";
                    string fullName = "";

                    if (result.StoreUser != null)
                    {
                        userId = result.StoreUser.UserId;
                        goId = result.StoreUser.goId;
                        fullName = result.StoreUser.FullName;
                    }
                    else if (result.MainUser != null)
                    {
                        userId = result.MainUser.Id;
                        goId = result.MainUser.goId;
                        fullName = result.MainUser.FullName;
                    }

                    Preferences.Set("userId", userId);
                    // Null ids and names are saved as empty strings, so later reads get a string
                    // rather than the default.
                    Preferences.Set("userGoId", goId ?? "");
                    Preferences.Set("userFullName", fullName ?? "");

                    if (userId > 0 && !string.IsNullOrEmpty(result.Data))
                    {
                        await HandleStoreLoginProcess(client, result.Data, userId, result.IsAdmin);
                    }
                }
                else
                {
                    LblStatus.Text = result?.Message ?? "Giriş başarısız (Kullanıcı bulunamadı).";
                }
            }
            else { LblStatus.Text = $"Sunucu Hatası: {response.StatusCode}"; }
        }
        catch (Exception ex)
        {
            LblStatus.Text = $"Bağlantı Hatası: {ex.Message}";
        }
        finally { SetLoading(false); }
    }

    /// <summary>
    /// Sets the bearer token on the shared client, posts the user id and admin flag, and keeps only
    /// stores whose Status is 0. Every failure path removes authToken so the next OnAppearing does
    /// not treat the session as logged in.
    /// </summary>
    private async Task HandleStoreLoginProcess(HttpClient client, string token, int userId, bool isAdmin)
    {
        try
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var payload = new { UserId = userId, IsAdmin = isAdmin };
            var storeContent = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
            var storeResponse = await client.PostAsync(BaseUrl + "/v2/permission/get-stores-for-user", storeContent);

            if (storeResponse.IsSuccessStatusCode)
            {
                var storesJson = await storeResponse.Content.ReadAsStringAsync();
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // Example: stores with statuses 0, 1 and 0 leave two entries, so the picker is
                // shown; a single status-0 store is chosen automatically.
                var stores = JsonSerializer.Deserialize<List<StoreModel>>(storesJson, options)?.Where(s => s.Status == 0).ToList();

                if (stores != null && stores.Count > 0)
                {
                    if (stores.Count == 1) ProceedWithStore(stores.First());
                    else PrepareStoreSelectionUI(stores);
                }
                else
                {
                    await DisplayAlert("Uyarı", "Kullanıcıya tanımlı aktif işletme bulunamadı.", "Tamam");
                    // storeId is reset to 0 so a store from an earlier session does not stay
                    // selected.
                    Preferences.Set("storeId", 0);
                    Preferences.Remove("authToken");
                }
            }
            else { await DisplayAlert("Hata", "İşletme bilgileri alınamadı.", "Tamam"); Preferences.Remove("authToken"); }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "İşletme sorgusunda hata: " + ex.Message, "Tamam");
            Preferences.Set("storeId", 0);
            Preferences.Remove("authToken");
        }
    }

    /// <summary>
    /// Reuses the login view for the second stage. The credential fields are hidden and the button
    /// text changes, and OnLoginClicked detects this stage through StkStoreSelect.IsVisible. Index
    /// 0 is preselected so confirming always has a store.
    /// </summary>
    private void PrepareStoreSelectionUI(List<StoreModel> stores)
    {
        PckStores.ItemsSource = stores;
        PckStores.SelectedIndex = 0;
        StkCredentials.IsVisible = false;
        StkStoreSelect.IsVisible = true;
        BtnBackToLogin.IsVisible = true;
        LblLoginTitle.Text = "İşletme Seçimi 🏢";
        LblLoginSubTitle.Text = "Birden fazla işletme tespit edildi.";
        BtnLogin.Text = "Seç ve Devam Et";
        LblStatus.Text = "";
    }

    /// <summary>
    /// A store tapped in the list arrives as the gesture parameter; a parameter that is not a
    /// StoreModel is ignored.
    /// </summary>
    private void OnStoreSelected(object sender, TappedEventArgs e)
    {
        if (e.Parameter is StoreModel selectedStore) ProceedWithStore(selectedStore);
    }

    /// <summary>
    /// Going back acts as a full logout: it stops the service, clears the token and restores the
    /// credential form.
    /// </summary>
    private void OnBackToLoginClicked(object sender, EventArgs e) => OnLogoutClicked(sender, e);

    /// <summary>
    /// Saves the chosen store and moves to the service view; permissions are rechecked here because
    /// the check is skipped while the login view is shown.
    /// </summary>
    private void ProceedWithStore(StoreModel store)
    {
        Preferences.Set("storeId", store.Id);
        Preferences.Set("storeName", store.Name);
        LblHeaderSubtitle.Text = store.Name;
        LblHeaderSubtitle.TextColor = Colors.Orange;
        LblStatus.Text = "Giriş Başarılı!";
        SwitchToServiceView();
        CheckAndRefreshPermissionsUI();
    }

    private void OnLogoutClicked(object sender, EventArgs e)
    {
        // The service is stopped before the token is removed; null arguments are passed because
        // the handler ignores them.
        OnStopServiceClicked(null, null);
        Preferences.Remove("authToken");
        SwitchToLoginView();
        // Refills the remembered credentials after SwitchToLoginView has either cleared the fields
        // or kept them.
        CheckRememberMeStatus();
    }

    /// <summary>
    /// Each permission row shows a check icon when granted or a fix button when not. The work is
    /// queued to the main thread, so callers return before the icons update.
    /// </summary>
    private async void CheckAndRefreshPermissionsUI()
    {
        if (LoginView.IsVisible) return;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var phoneOk = await Permissions.CheckStatusAsync<Permissions.Phone>() == PermissionStatus.Granted;
            IconPhoneOk.IsVisible = phoneOk;
            BtnPhoneFix.IsVisible = !phoneOk;

            var logOk = await CheckCallLogPermissionAndroid();
            IconLogOk.IsVisible = logOk;
            BtnLogFix.IsVisible = !logOk;

            bool notifOk = true;
            // Notification permission exists only from API 33; on older versions it is treated as
            // granted.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                notifOk = await Permissions.CheckStatusAsync<Permissions.PostNotifications>() == PermissionStatus.Granted;
            }
            IconNotifOk.IsVisible = notifOk;
            BtnNotifFix.IsVisible = !notifOk;

            bool batteryOk = _callerService.IsBatteryIgnored();
            IconBatteryOk.IsVisible = batteryOk;
            BtnBatteryFix.IsVisible = !batteryOk;

            // Runs inside the queued block so the auto-start card updates after the permission
            // rows.
            CheckManufacturerSpecificSettings();
        });
    }

    private void CheckManufacturerSpecificSettings()
    {
        if (LoginView.IsVisible) return;

        // The manufacturer name is lower-cased so the substring checks ignore case. For a listed
        // manufacturer the card title starts with the name capitalised, e.g. "abc" becomes "Abc".
        string manufacturer = Android.OS.Build.Manufacturer.ToLower();
        if (manufacturer.Contains("xiaomi") || manufacturer.Contains("oppo") ||
            manufacturer.Contains("vivo") || manufacturer.Contains("huawei") || manufacturer.Contains("honor"))
        {
            FrameAutoStart.IsVisible = true;
            LblAutoStartTitle.Text = char.ToUpper(manufacturer[0]) + manufacturer.Substring(1) + " Otomatik Başlatma";
        }
        else { FrameAutoStart.IsVisible = false; }
    }

    private void OnAutoStartClicked(object sender, EventArgs e)
    {
        try
        {
            string manufacturer = Android.OS.Build.Manufacturer.ToLower();
            // For a manufacturer not matched below, the intent names no component.
            Intent intent = new Intent();
            if (manufacturer.Contains("xiaomi"))
                intent.SetComponent(new ComponentName("com.miui.securitycenter", "com.miui.permcenter.autostart.AutoStartManagementActivity"));
            else if (manufacturer.Contains("oppo"))
                intent.SetComponent(new ComponentName("com.coloros.safecenter", "com.coloros.safecenter.permission.startup.StartupAppListActivity"));
            else if (manufacturer.Contains("vivo"))
                intent.SetComponent(new ComponentName("com.vivo.permissionmanager", "com.vivo.permissionmanager.activity.BgStartUpManagerActivity"));
            else if (manufacturer.Contains("huawei") || manufacturer.Contains("honor"))
                intent.SetComponent(new ComponentName("com.huawei.systemmanager", "com.huawei.systemmanager.startupmgr.ui.StartupNormalAppListActivity"));

            // If the manufacturer's startup screen cannot be launched, the fallback opens the app
            // settings page and tells the user which option to enable there.
            try { Platform.CurrentActivity.StartActivity(intent); }
            catch { AppInfo.ShowSettingsUI(); DisplayAlert("Bilgi", "Lütfen açılan ekranda 'Otomatik Başlatma' (Auto Start) iznini bulup aktif ediniz.", "Tamam"); }
        }
        catch { }
    }

    /// <summary>
    /// Each fix handler requests the permission or opens settings, then re-runs
    /// CheckAndRefreshPermissionsUI so the row shows the result.
    /// </summary>
    private async void OnFixPhonePermissionClicked(object sender, EventArgs e) { await Permissions.RequestAsync<Permissions.Phone>(); CheckAndRefreshPermissionsUI(); }
    /// <summary>
    /// After the request, call-log access is read directly; if it is still denied, the user can
    /// choose to open the app settings page.
    /// </summary>
    private async void OnFixLogPermissionClicked(object sender, EventArgs e)
    {
        await Permissions.RequestAsync<Permissions.Phone>();
        bool logOk = await CheckCallLogPermissionAndroid();
        if (!logOk)
        {
            if (await DisplayAlert("İzin Gerekli", "Android güvenlik kuralları gereği 'Arama Kayıtları' iznini ayarlardan manuel vermeniz gerekebilir. Ayarları açmak ister misiniz?", "Evet", "Hayır"))
                AppInfo.ShowSettingsUI();
        }
        CheckAndRefreshPermissionsUI();
    }
    private async void OnFixNotifPermissionClicked(object sender, EventArgs e)
    {
        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu) await Permissions.RequestAsync<Permissions.PostNotifications>();
        CheckAndRefreshPermissionsUI();
    }
    /// <summary>
    /// Battery exemption is delegated to the caller service; the row updates on the next window
    /// activation, after the user returns from the system screen.
    /// </summary>
    private void OnFixBatteryPermissionClicked(object sender, EventArgs e) => _callerService.RequestBatteryIgnore();

    /// <summary>
    /// Reads the call-log permission directly from the current activity and completes synchronously
    /// despite returning a Task.
    /// </summary>
    private async Task<bool> CheckCallLogPermissionAndroid()
    {
        return Platform.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.ReadCallLog) == Android.Content.PM.Permission.Granted;
    }

    /// <summary>
    /// Permissions are requested first, but only the phone permission blocks the start; call-log,
    /// notification and battery status do not.
    /// </summary>
    private async void OnStartServiceClicked(object sender, EventArgs e)
    {
        await CheckAndRequestPermissions();
        var phoneStatus = await Permissions.CheckStatusAsync<Permissions.Phone>();
        if (phoneStatus != PermissionStatus.Granted)
        {
            await DisplayAlert("İzin Gerekli", "En azından 'Telefon Erişimi' iznini vermelisiniz.", "Tamam");
            return;
        }

        try
        {
            // Battery exemption is requested on every start. The running flag and UI are updated
            // only if neither call throws.
            _callerService.RequestBatteryIgnore();
            _callerService.Start();
            Preferences.Set("isServiceRunning", true);
            UpdateServiceStatusUI(true);
            CheckAndRefreshPermissionsUI();
        }
        catch (Exception ex) { await DisplayAlert("Hata", $"Servis başlatılamadı: {ex.Message}", "Tamam"); }
    }

    /// <summary>
    /// Failures are swallowed, in which case the flag and status UI keep their previous values.
    /// </summary>
    private void OnStopServiceClicked(object sender, EventArgs e)
    {
        try { _callerService.Stop(); Preferences.Set("isServiceRunning", false); UpdateServiceStatusUI(false); }
        catch { }
    }

    private async Task<bool> CheckAndRequestPermissions()
    {
        PermissionStatus status = PermissionStatus.Granted;
        // Below API 23, permissions are granted at install time, so there is nothing to request.
        if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.M) return true;

        status = await Permissions.CheckStatusAsync<Permissions.Phone>();
        if (status != PermissionStatus.Granted) status = await Permissions.RequestAsync<Permissions.Phone>();

        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
        {
            var notificationStatus = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();
            if (notificationStatus != PermissionStatus.Granted) await Permissions.RequestAsync<Permissions.PostNotifications>();
        }
        CheckAndRefreshPermissionsUI();
        // The result depends only on the phone permission.
        return status == PermissionStatus.Granted;
    }

    /// <summary>
    /// The running state shown comes from the saved flag, not from a query to the service.
    /// </summary>
    private void SwitchToServiceView()
    {
        LoginView.IsVisible = false;
        ServiceView.IsVisible = true;
        bool isRunning = Preferences.Get("isServiceRunning", false);
        UpdateServiceStatusUI(isRunning);
    }

    private void SwitchToLoginView()
    {
        LoginView.IsVisible = true;
        ServiceView.IsVisible = false;
        StkCredentials.IsVisible = true;
        StkStoreSelect.IsVisible = false;
        BtnBackToLogin.IsVisible = false;
        BtnLogin.Text = "Giriş Yap";
        LblLoginTitle.Text = "Hoş Geldiniz 👋";
        LblLoginSubTitle.Text = "Devam etmek için giriş yapın";
        LblHeaderSubtitle.Text = "Caller ID";
        LblHeaderSubtitle.TextColor = Color.FromArgb("#B8B5AF");

        // Without remember-me the credentials are cleared; with it they are kept, and
        // CheckRememberMeStatus refills them.
        bool isRemember = Preferences.Get("IsRememberMe", false);
        if (!isRemember)
        {
            EntPassword.Text = string.Empty;
            EntEmail.Text = string.Empty;
            ChkRememberMe.IsChecked = false;
        }
        LblStatus.Text = "";
    }

    /// <summary>
    /// Shows a static explanation of why each of the four permission rows is needed.
    /// </summary>
    private async void OnInfoClicked(object sender, EventArgs e)
    {
        string message = $"📞 Telefon Erişimi:\n" +
                         $"Gelen aramaları anlık olarak algılamak için gereklidir.\n\n" +
                         $"📋 Arama Kayıtları (KRİTİK):\n" +
                         $"Android politikaları gereği, arayan numarayı okuyabilmek için bu izin şarttır. Numara olmadan müşteri tespiti yapılamaz.\n\n" +
                         $"🔔 Bildirimler:\n" +
                         $"Servisin arka planda aktif olduğunu size göstermek ve sistem tarafından kapatılmasını önlemek içindir.\n\n" +
                         $"🔋 Arka Planda Çalışma:\n" +
                         $"Telefon uyku modundayken bile aramaları kaçırmamak için pil tasarrufu kısıtlamasının kaldırılması gerekir.";
        await DisplayAlert("İşlemler Hakkında Bilgi", message, "Anladım");
    }

    /// <summary>
    /// The start and stop buttons are mutually exclusive: exactly one of them is enabled at a time,
    /// matching the state passed in.
    /// </summary>
    private void UpdateServiceStatusUI(bool isRunning)
    {
        if (isRunning)
        {
            LblServiceStatus.Text = "ÇALIŞIYOR";
            LblServiceStatus.TextColor = Colors.Green;
            BtnStartService.IsEnabled = false; BtnStartService.BackgroundColor = Colors.Gray;
            BtnStopService.IsEnabled = true; BtnStopService.BackgroundColor = Color.FromArgb("#EF4444");
        }
        else
        {
            LblServiceStatus.Text = "DURDURULDU";
            LblServiceStatus.TextColor = Color.FromArgb("#EF4444");
            BtnStartService.IsEnabled = true; BtnStartService.BackgroundColor = Color.FromArgb("#22C55E");
            BtnStopService.IsEnabled = false; BtnStopService.BackgroundColor = Colors.Gray;
        }
    }

    /// <summary>
    /// Disabling LoginView blocks every input inside it, including the login button, while a
    /// request is in flight.
    /// </summary>
    private void SetLoading(bool isLoading)
    {
        LoadingSpinner.IsVisible = isLoading;
        LoadingSpinner.IsRunning = isLoading;
        LoginView.IsEnabled = !isLoading;
    }
}
