using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Signed tokens for confirmation links (login, password, e-mail) and for API users.
/// The HMAC signing key is the setting JWToken:Key (at least 32 characters).
/// </summary>
public static class JWToken
{
    private const string Issuer = "TMS.Konnektor";

    private static SymmetricSecurityKey SigningKey(IConfiguration configuration)
    {
        return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["JWToken:Key"]!));
    }

    /// <summary>
    /// Token for a confirmation link of the user; loginPersistent "true" keeps the later login.
    /// </summary>
    public static string CreateConfirmJWT(Benutzer benutzer, IConfiguration configuration, int seconds = 86400, string loginPersistent = "false")
    {
        var claims = new List<Claim>
        {
            new Claim(ClaimTypes.Name, benutzer.Benutzername),
            new Claim(ClaimTypes.NameIdentifier, Convert.ToString(benutzer.BenutzerId))
        };
        // The login reads the claim as present or absent.
        if (loginPersistent == "true")
        {
            claims.Add(new Claim("loginPersistent", loginPersistent));
        }
        return Create(claims, configuration, seconds);
    }

    /// <summary>
    /// Bearer token of an API user.
    /// </summary>
    public static string CreateConfirmJWTForAPINutzer(Benutzer nutzer, IConfiguration configuration, int seconds, string loginPersistent)
    {
        return CreateConfirmJWT(nutzer, configuration, seconds, loginPersistent);
    }

    /// <summary>
    /// Validates signature, issuer and lifetime; throws when the token is invalid or expired.
    /// </summary>
    public static ClaimsPrincipal ValidateConfirmJWT(string token, IConfiguration configuration)
    {
        var parameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidIssuer = Issuer,
            ValidateAudience = false,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.Zero,
            IssuerSigningKey = SigningKey(configuration)
        };
        return new JwtSecurityTokenHandler().ValidateToken(token, parameters, out _);
    }

    private static string Create(IEnumerable<Claim> claims, IConfiguration configuration, int seconds)
    {
        var token = new JwtSecurityToken(
            issuer: Issuer,
            claims: claims,
            expires: DateTime.UtcNow.AddSeconds(seconds),
            signingCredentials: new SigningCredentials(SigningKey(configuration), SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
