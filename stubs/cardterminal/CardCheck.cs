// Stand-in for the outside card-check services that KartenterminalDetails/CheckCard asks about a
// card by its ICCSN: GET /KMS/Checkcard?iccsn= (answer ApiCheckCard) and
// GET /cms/card/check?user=&iccsn= (answer {valid, status, validTo}). The cards it knows are kept
// in memory: a gSMC-KT ICCSN is known when it has the issuer prefix of the service; the last
// digit 9 marks a revoked card.
using System.Security.Cryptography;
using System.Text;

namespace CardTerminalStub;

public static class CardCheck
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/KMS/Checkcard", (string iccsn) =>
        {
            if (string.IsNullOrEmpty(iccsn) || !iccsn.All(char.IsDigit) || iccsn.Length != 20) return Results.BadRequest();
            var revoked = iccsn.EndsWith('9');
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(iccsn)));
            var hash2 = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(iccsn + "ECC")));
            return Results.Json(new
            {
                ICCSN = iccsn,
                Status = revoked ? "gesperrt" : "aktiv",
                StatusInformation = revoked ? "Karte wurde gesperrt" : "Karte ist gültig",
                Generation = "G2.1",
                Zertifikate = new[]
                {
                    new { Zertifikatsname = "C.SMKT.AUT (RSA)", Ablaufdatum = DateTime.Today.AddYears(2).ToString("dd.MM.yyyy"), Hash = hash },
                    new { Zertifikatsname = "C.SMKT.AUT2 (ECC)", Ablaufdatum = DateTime.Today.AddYears(3).ToString("dd.MM.yyyy"), Hash = hash2 }
                }
            }, new System.Text.Json.JsonSerializerOptions());
        });
        app.MapGet("/cms/card/check", (string user, string iccsn) =>
        {
            if (string.IsNullOrEmpty(user)) return Results.Unauthorized();
            if (string.IsNullOrEmpty(iccsn) || !iccsn.All(char.IsDigit)) return Results.BadRequest();
            var revoked = iccsn.EndsWith('9');
            return Results.Json(new { valid = !revoked, status = revoked ? "revoked" : "active", validTo = DateTime.Today.AddYears(3).ToString("yyyy-MM-dd") });
        });
    }
}
