// Stand-in for the company's API: login, the user's stores and incoming calls, each answer computed
// from data.json beside it and the request. Listens on loopback: --urls, default http://127.0.0.1:5080.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

ApiServer.Build(args).Run();

public record Account(int Id, string Email, string Password, string FullName, string GoId, bool IsAdmin, bool IsStoreUser, int[] Stores);
public record Store(int Id, string Name, int Status);
public record ApiData(Account[] Accounts, Store[] Stores);
public record Credentials(string Username, string Password);
public record StoreQuery(int UserId, bool IsAdmin);
public record CallerRecord(string Number, int UserId, int StoreId, string GoId, string DeviceId);

public static class ApiServer
{
    public static ConcurrentQueue<CallerRecord> Received { get; } = new();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var data = JsonSerializer.Deserialize<ApiData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web);
        var tokens = new ConcurrentDictionary<string, Account>();
        var app = builder.Build();

        Account Caller(HttpRequest request) =>
            request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") && tokens.TryGetValue(header[7..], out var account) ? account : null;

        app.MapPost("v2/auth/login", (Credentials login) =>
        {
            var account = data.Accounts.FirstOrDefault(a => a.Email.Equals(login.Username, StringComparison.OrdinalIgnoreCase) && a.Password == login.Password);
            if (account == null) return Results.Ok(new { success = false, message = "User not found" });
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            tokens[token] = account;
            return Results.Ok(new
            {
                success = true,
                message = "OK",
                data = token,
                isAdmin = account.IsAdmin,
                mainUser = account.IsStoreUser ? null : new { id = account.Id, fullName = account.FullName, email = account.Email, goId = account.GoId },
                storeUser = account.IsStoreUser ? new { userId = account.Id, fullName = account.FullName, email = account.Email, goId = account.GoId } : null
            });
        });

        app.MapPost("v2/permission/get-stores-for-user", (HttpRequest request, StoreQuery query) =>
        {
            if (Caller(request) == null) return Results.Unauthorized();
            var user = data.Accounts.FirstOrDefault(a => a.Id == query.UserId);
            return Results.Ok(data.Stores.Where(s => user != null && (user.IsAdmin || user.Stores.Contains(s.Id))));
        });

        app.MapPost("v2/caller/add", (HttpRequest request, CallerRecord record) =>
        {
            if (Caller(request) == null) return Results.Unauthorized();
            Received.Enqueue(record);
            Console.WriteLine($"caller: number={record.Number} userId={record.UserId} storeId={record.StoreId} goId={record.GoId} deviceId={record.DeviceId}");
            return Results.Ok(new { success = true, message = "OK" });
        });

        return app;
    }
}
