using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;

namespace BRIRENEX.Konnektor.Data;

//Simple in-memory brute-force protection for login attempts.
//Counts failed logins per client IP and user name within a fixed time window.
//Counters are kept in the local memory cache (per application instance).
public sealed class AuthFailureThrottle
{
    //Length of the counting window.
    public static readonly TimeSpan Window = TimeSpan.FromMinutes(1);

    //Maximum failed attempts for one combination of client address and user name.
    public const int MaxFailuresPerUser = 3;

    //Maximum failed attempts for one client address (over all user names).
    public const int MaxFailuresPerAddress = 30;

    private sealed class FailureCount
    {
        public int Value;
    }

    private readonly IMemoryCache _cache;

    public AuthFailureThrottle(IMemoryCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    /// The different prefixes keep per-user and per-address counters apart in the shared cache.
    /// </summary>
    private static string UserKey(string clientIp, string userName) => "authfail:" + clientIp + ":" + userName;
    private static string AddressKey(string clientIp) => "authfail-ip:" + clientIp;

    /// <summary>
    /// Every request without a remote address shares the "unknown" counters.
    /// </summary>
    private static string ClientIp(HttpContext httpContext) =>
        httpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";

    public bool IsBlocked(HttpContext httpContext, string userName) => IsBlocked(ClientIp(httpContext), userName);

    /// <summary>
    /// Checked before a login attempt; with a limit of 3, three recorded failures block the fourth
    /// attempt.
    /// </summary>
    public bool IsBlocked(string clientIp, string userName) =>
        CountOf(UserKey(clientIp, userName)) >= MaxFailuresPerUser ||
        CountOf(AddressKey(clientIp)) >= MaxFailuresPerAddress;

    public void RecordFailure(HttpContext httpContext, string userName) => RecordFailure(ClientIp(httpContext), userName);

    public void RecordFailure(string clientIp, string userName)
    {
        Increment(UserKey(clientIp, userName));
        Increment(AddressKey(clientIp));
    }

    //A successful login clears the counter for the user name used from this address.
    public void RecordSuccess(HttpContext httpContext, string userName) => RecordSuccess(ClientIp(httpContext), userName);

    /// <summary>
    /// Only the per-user counter is cleared; the address counter keeps counting until it expires.
    /// </summary>
    public void RecordSuccess(string clientIp, string userName) => _cache.Remove(UserKey(clientIp, userName));

    private int CountOf(string key) =>
        _cache.TryGetValue(key, out FailureCount? entry) && entry != null ? Volatile.Read(ref entry.Value) : 0;

    private void Increment(string key)
    {
        var counter = _cache.GetOrCreate(key, entry =>
        {
            // Absolute expiry starts at the first failure and later failures do not extend it, so
            // a counter resets one minute after it was created.
            entry.AbsoluteExpirationRelativeToNow = Window;
            return new FailureCount();
        })!;

        // Concurrent requests can share one FailureCount instance. Interlocked makes each
        // increment count, and the count is changed in place without writing to the cache again.
        Interlocked.Increment(ref counter.Value);
    }
}
