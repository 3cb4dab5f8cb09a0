// Stand-in for the core downloader library, which cannot be had here: a sign-in service that is
// never signed in.
using System.Security.Cryptography;
using System.Text;
using MuseHub.Core.Analytics;

namespace MuseHub.Core;

public enum MuseIdCallbackSource
{
    Web
}

/// <summary>
/// Sign-in is not available here: the state stays SignedOut, there is no token, and StartLogin
/// answers through <see cref="LoginError"/>.
/// </summary>
public sealed class Auth : IDisposable
{
    public enum InitMode
    {
        Null,
        Legacy
    }

    public enum LoginState
    {
        SignedOut,
        AwaitingCallback,
        SignedIn
    }

    private static readonly Lazy<string> SystemId = new(ComputeSystemId);

    /// <summary>
    /// Every mode behaves the same here: nothing is stored and no events are raised.
    /// </summary>
    public Auth(InitMode mode, string? dataPath, Action<EventData> trackEvent)
    {
    }

    /// <summary>
    /// Opaque handle given to the downloader; there is no sign-in session, so it is always zero.
    /// </summary>
    public nint Handle => 0;

    public event Action<string>? LoginError;
    public event Action<LoginState>? StateChanged;

    public string? GetToken() => null;

    public void StartLogin(MuseIdCallbackSource source)
        => LoginError?.Invoke("Sign-in is not available in this build.");

    public void StartLogout() => StateChanged?.Invoke(LoginState.SignedOut);

    public void CancelLogin() => StateChanged?.Invoke(LoginState.SignedOut);

    /// <summary>
    /// A stable id for this machine: a hash of /etc/machine-id (or the host name), never the raw value.
    /// </summary>
    public static string GetSystemId() => SystemId.Value;

    public void Dispose()
    {
    }

    private static string ComputeSystemId()
    {
        string source;
        try
        {
            source = File.ReadAllText("/etc/machine-id").Trim();
        }
        catch (Exception)
        {
            source = Environment.MachineName;
        }

        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("system-id:" + source)));
    }
}
