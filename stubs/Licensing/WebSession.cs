// Stand-in for the maker's web sign-in session and shop link, which cannot be had.
// Sign-in never succeeds; nothing is sent anywhere.
using Serilog;

namespace SelreLin.Core.Net;

public class WebSession
{
    private const string Unavailable = "The sign-in service is not available in this build";

    public static WebSession Instance { get; } = new();

    public Func<Task<bool>>? LoginFunction { get; set; }

    public Task<bool> AuthenticateAsync(bool showLogin) => Task.FromResult(false);

    public Task<bool> SignInAsync(string email, string password) => Task.FromResult(false);

    public void SignOut() { }

    public string SendPost(string url, bool authenticated, string[] args) => throw new InvalidOperationException(Unavailable);

    public string SendData(string url, bool authenticated, string data, out int uploaded) => throw new InvalidOperationException(Unavailable);

    public string SendJson(string url, bool authenticated, string data, Dictionary<string, string> args, out int uploaded) => throw new InvalidOperationException(Unavailable);
}

public static class Web
{
    public static void NavigateToBuyPage() => Log.Information("The maker's shop is not available in this build");
}
