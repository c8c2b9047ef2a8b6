using Microsoft.AspNetCore.DataProtection;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Cookies of the portal: plain ones keep the user's filters and selections, secure ones are
/// protected with ASP.NET Core Data Protection so that they cannot be changed by the client.
/// </summary>
public static class Cookies
{
    private const string Purpose = "TMS.Konnektor.Cookies";

    public static string? Get(HttpRequest request, string name)
    {
        return request.Cookies[name];
    }

    /// <summary>
    /// Stores the value for a year; null removes the cookie.
    /// </summary>
    public static void Set(HttpResponse response, string name, string? value)
    {
        if (value == null)
        {
            response.Cookies.Delete(name);
            return;
        }
        response.Cookies.Append(name, value, new CookieOptions { Expires = DateTimeOffset.Now.AddYears(1), SameSite = SameSiteMode.Lax });
    }

    public static void SetSecure(HttpResponse response, string name, string value)
    {
        var protector = Protector(response.HttpContext);
        response.Cookies.Append(name, protector.Protect(value), new CookieOptions
        {
            HttpOnly = true,
            Secure = response.HttpContext.Request.IsHttps,
            SameSite = SameSiteMode.Strict
        });
    }

    /// <summary>
    /// The value of a secure cookie, or null when it is missing or was changed.
    /// </summary>
    public static string? GetSecure(HttpRequest request, string name)
    {
        var value = request.Cookies[name];
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }
        try
        {
            return Protector(request.HttpContext).Unprotect(value);
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    private static IDataProtector Protector(HttpContext context)
    {
        return context.RequestServices.GetRequiredService<IDataProtectionProvider>().CreateProtector(Purpose);
    }
}
