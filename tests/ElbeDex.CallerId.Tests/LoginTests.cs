/*
 * Drives the login view with typed entries and taps, then checks what a login leaves behind:
 * session and store keys in Preferences, credentials in SecureStorage, and which panels are
 * visible. The tests cover an account with one active store, which goes straight to the service
 * view, and one with several, which adds a picker step. They also cover an account without an
 * active store, which gets an alert, local and server refusals, and logout with and without
 * remember-me.
 */
using Android.Stub;
using Microsoft.Maui.Storage;

namespace ElbeDex.CallerId.Tests;

public class LoginTests : PhoneTest
{
    [Fact]
    public async Task Login_WithOneActiveStore_OpensServiceViewAndKeepsTheSession()
    {
        LoginToStore();

        Assert.Equal("Merkez Şube", Text("LblHeaderSubtitle"));
        // These run as soon as the service view shows, so the app must have stored them by then.
        Assert.False(string.IsNullOrEmpty(Preferences.Get("authToken", "")));
        Assert.Equal(7, Preferences.Get("userId", 0));
        Assert.Equal("GO-7", Preferences.Get("userGoId", ""));
        Assert.Equal(101, Preferences.Get("storeId", 0));
        Assert.Equal("Merkez Şube", Preferences.Get("storeName", ""));
        Assert.Equal("kasa@elbedex.local", await SecureStorage.GetAsync("SavedEmail"));
        Assert.Equal("kasa123", await SecureStorage.GetAsync("SavedPassword"));
    }

    [Fact]
    public void Login_WithSeveralStores_OffersTheActiveOnes()
    {
        Login("admin@elbedex.local", "admin123");
        WaitFor(() => Visible("StkStoreSelect"));
        // Only the active stores are listed, and the login button takes on the select-and-continue
        // text while the picker is shown.
        Assert.Equal(["Merkez Şube", "Kadıköy Şube"], Read(() => View<Picker>("PckStores").Items.ToList()));
        Assert.Equal("Seç ve Devam Et", Read(() => View<Button>("BtnLogin").Text));

        Screen.Tap("BtnBackToLogin");
        WaitFor(() => Visible("StkCredentials") && !Visible("StkStoreSelect"));
        Assert.Equal("Giriş Yap", Read(() => View<Button>("BtnLogin").Text));

        Login("admin@elbedex.local", "admin123");
        WaitFor(() => Visible("StkStoreSelect"));
        // `Pick` subtracts one, so 2 selects index 1, the second store, whose id 102 is then
        // stored.
        Screen.Pick(2);
        Screen.Tap("BtnLogin");
        WaitFor(() => Visible("ServiceView"));
        Assert.Equal("Kadıköy Şube", Text("LblHeaderSubtitle"));
        Assert.Equal(102, Preferences.Get("storeId", -1));
    }

    [Fact]
    public void Login_WithNoActiveStore_WarnsAndStays()
    {
        Login("pasif@elbedex.local", "pasif123");
        WaitForAlert("Kullanıcıya tanımlı aktif işletme bulunamadı.");
        // The spinner keeps running while the alert is open and hides only after the alert is
        // answered.
        Assert.True(Visible("LoadingSpinner"));
        Phone.Answer(false);
        WaitFor(() => !Visible("LoadingSpinner"));
        // The default is -1, so reading 0 means the key was written with 0 rather than left unset.
        Assert.Equal(0, Preferences.Get("storeId", -1));
        Assert.Equal("", Preferences.Get("authToken", ""));
        Assert.True(Visible("LoginView"));
    }

    [Fact]
    public void Login_Refusals()
    {
        Login("kasa@elbedex.local", "yanlis");
        WaitFor(() => Text("LblStatus") == "User not found");

        // An empty password is refused on the page with a status message, before any request is
        // made.
        Screen.Type("EntPassword", "");
        Screen.Tap("BtnLogin");
        WaitFor(() => Text("LblStatus") == "Lütfen e-posta ve şifre giriniz.");

        Screen.Type("EntPassword", "kasa123");
        Phone.SetNetwork(false);
        Screen.Tap("BtnLogin");
        WaitForAlert("İnternet bağlantısı yok.");
        // When offline, the app shows only an alert and leaves the previous status text and the
        // empty token unchanged.
        Assert.Equal("Lütfen e-posta ve şifre giriniz.", Text("LblStatus"));
        Assert.Equal("", Preferences.Get("authToken", ""));
    }

    [Fact]
    public void Logout_StopsServiceAndFillsTheLoginOnlyWhenRemembered()
    {
        LoginToStore();
        Screen.Tap("Çıkış Yap");
        WaitFor(() => Visible("LoginView"));
        Assert.False(Preferences.Get("IsRememberMe", false));
        Assert.Equal("", Read(() => View<Entry>("EntEmail").Text));

        // The text belongs to a label rather than a button or checkbox, so `Tap` walks up its
        // parents to the first view with a tap recognizer. That view must toggle `ChkRememberMe`,
        // which the later wait expects.
        Screen.Tap("Beni Hatırla");
        LoginToStore();
        Screen.Tap("BtnStartService");
        WaitFor(() => Phone.IsRunning(typeof(Platforms.Android.CallerForegroundService)));

        Screen.Tap("Çıkış Yap");
        // With remember-me on, logout stops the service and clears the token, but refills both
        // entries from the saved credentials.
        WaitFor(() => Visible("LoginView") && Read(() => View<CheckBox>("ChkRememberMe").IsChecked));
        Assert.False(Phone.IsRunning(typeof(Platforms.Android.CallerForegroundService)));
        Assert.Equal("", Preferences.Get("authToken", ""));
        Assert.Equal("kasa@elbedex.local", Read(() => View<Entry>("EntEmail").Text));
        Assert.Equal("kasa123", Read(() => View<Entry>("EntPassword").Text));
    }
}
