namespace ElbeDex.Abstractions
{
    // Şirket API'sinin adresi; ELBEDEX_API_URL ile bu makinedeki API'ye yönlendirilir.
    public static class ApiUrl
    {
        public static string MainApiUrl => MainApiUrlWithoutSlash + "/";
        public static string MainApiUrlWithoutSlash =>
            (Environment.GetEnvironmentVariable("ELBEDEX_API_URL") ?? "http://localhost:5080/").TrimEnd('/');
    }
}
