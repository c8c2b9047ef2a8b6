    /*
     * Handles user accounts for the web application: sign-in with password and an optional second
     * factor, account confirmation, password changes and resets, registration under license
     * limits, and administrator edits to users, roles and role permissions. A successful sign-in
     * issues a cookie principal whose claims carry the user's id, name, e-mail, role and the JSON
     * list of the user's tenant plus all tenants below it. Every action shares one scoped
     * TMSContext, and most changes end in EintragBenutzerHistorie, whose SaveChangesAsync also
     * writes any entity the caller marked with Update just before. Login failures and
     * password-change failures go to a shared AuthFailureThrottle, which can block further
     * attempts by returning HTTP 429.
     */
    #nullable disable
using LizenzServer;
using LizenzServer.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Actions that render views fill ViewBag.Berechtigung from getBerechtigungen so the layout can
    /// decide which functions to show. The Ok or Json actions are meant for asynchronous calls from
    /// the administration pages.
    /// </summary>
    public class BenutzerController : Controller
    {
        /// <summary>
        /// Scoped database context. Tracked entities and pending changes persist across all helper
        /// calls made during one request.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Sends the confirmation, second-factor and password-reset mails. Every send is wrapped in
        /// try/catch, so a mail failure becomes a user-visible message instead of an exception.
        /// </summary>
        private readonly EmailSender _emailSender;
        private readonly IWebHostEnvironment _env;
        /// <summary>
        /// Passed to JWToken and JWTLizenz for signing and validating link tokens and for reading
        /// license parameters.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        /// <summary>
        /// Throttle shared by Login and ChangePW. It is keyed by the HttpContext and the entered
        /// user name, and is checked with IsBlocked before any credentials are compared.
        /// </summary>
        private readonly AuthFailureThrottle _authFailures;

        /// <summary>
        /// All dependencies come from dependency injection. The constructor only stores them.
        /// </summary>
        public BenutzerController(TMSContext context, EmailSender emailsender, Microsoft.Extensions.Configuration.IConfiguration configuration, IWebHostEnvironment env, AuthFailureThrottle authFailures)
        {
            _context = context;
            _emailSender = emailsender;
            _env = env;
            _configuration = configuration;
            _authFailures = authFailures;
        }
        /// <summary>
        /// Delegates to MasterData.getGrantedFunctionList for the function names granted to the
        /// given user. Callers pass User?.Identity?.Name, which is null for anonymous requests such
        /// as the login page.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData dp = new MasterData(_context);
            List<string> result = await dp.getGrantedFunctionList(user);
            return result;
        }
        /// <summary>
        /// Appends one history row stamped with local DateTime.Now and always returns true. Its
        /// SaveChangesAsync flushes every pending change in the context, not only this row.
        /// Confirmation, ConfirmationLogin and Login depend on that, because they mark the user
        /// with Update and then call this method without saving first.
        /// </summary>
        private async Task<bool> EintragBenutzerHistorie(Benutzer benutzer, string aktion)
        {
            Benutzerhistorie history = new Benutzerhistorie
            {
                BenutzerId = benutzer.BenutzerId,
                DatumZeit = DateTime.Now,
                Aktion = aktion
            };
            _context.Add(history);
            await _context.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Depth-first walk down the tenant tree through ParentMandantId. Each child id is added
        /// before its own children, and the same list instance is filled and returned. Example: if
        /// tenant 1 has children 2 and 3, and 2 has child 4, starting with [1] gives [1, 2, 4, 3].
        /// Each level costs one database query.
        /// </summary>
        private async Task<List<int>> ErhalteSubMandantenListe(List<int> subManIds, int mid)
        {
            Mandant[] submandanten = await _context.Mandant.Where(m => m.ParentMandantId == mid).ToArrayAsync();
            foreach (var mand in submandanten)
            {
                subManIds.Add(mand.MandantId);
                subManIds = await ErhalteSubMandantenListe(subManIds, mand.MandantId);
            }
            return subManIds;
        }
        /// <summary>
        /// Returns false for null and for any string that System.Net.Mail.MailAddress rejects with
        /// a FormatException. The parsed address is discarded; only whether parsing succeeded
        /// matters.
        /// </summary>
        private bool EmailIsValid(string emailaddress)
        {
            try
            {
                if (emailaddress != null)
                {
                    MailAddress m = new MailAddress(emailaddress);

                    return true;
                }
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        /// <summary>
        /// Encodes the payload as a QR code with error-correction level M and renders it as PNG
        /// bytes at 8 pixels per module. Login inlines the result as a base64 data URI.
        /// </summary>
        private static byte[] GenerateQrPng(string payload)
        {
            using (var qrGenerator = new QRCoder.QRCodeGenerator())
            using (var qrData = qrGenerator.CreateQrCode(payload, QRCoder.QRCodeGenerator.ECCLevel.M))
            {
                var pngQrCode = new QRCoder.PngByteQRCode(qrData);
                return pngQrCode.GetGraphic(8);
            }
        }
        /// <summary>
        /// Reads the license for the "Konnektor" and "Monitoring" packages. A package whose two
        /// returned counts are both zero counts as unlicensed. For each unlicensed package, every
        /// RollenBerechtigung row linking any role to that package's function names is deleted. The
        /// names are returned so callers can also hide those functions.
        /// </summary>
        private async Task<List<string>> DeaktiviereKonnektorBerechtigung()
        {
            List<string> NichtBerechtigteFunktionen = new List<string>();
            // Lizenz aus der Datenbank holen
            (int anzBenutzer, int anzLizenz) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");
            // Only both values being zero marks the package as absent. A package with, say, 0
            // users but 5 licenses keeps its permissions.
            if (anzBenutzer == 0 && anzLizenz == 0)
            {
                NichtBerechtigteFunktionen.Add("Konnektoren");
                NichtBerechtigteFunktionen.Add("Karten");
            }
            (anzBenutzer, anzLizenz) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Monitoring");
            if (anzBenutzer == 0 && anzLizenz == 0)
            {
                NichtBerechtigteFunktionen.Add("Monitoring");
            }
            // The deletion runs on every call, so permissions an administrator grants through
            // ChangeBerechtigung for an unlicensed function are removed again at the next login or
            // the next visit to Rolle.
            if (NichtBerechtigteFunktionen.Count > 0)
            {
                List<int> ids = await _context.Berechtigung.Where(b => NichtBerechtigteFunktionen.Contains(b.Funktionsname)).Select(b => b.BerechtigungId).ToListAsync();
                if (ids.Count > 0)
                {
                    List<RollenBerechtigung> rollenBerechtigungen = await _context.RollenBerechtigung.Where(r => ids.Contains(r.BerechtigungId)).ToListAsync();
                    if (rollenBerechtigungen.Count > 0)
                    {
                        _context.RollenBerechtigung.RemoveRange(rollenBerechtigungen);
                        await _context.SaveChangesAsync();
                    }
                }
            }
            return NichtBerechtigteFunktionen;
        }
        /// <summary>
        /// Shows the empty login form. It passes on any message another action left in TempData,
        /// such as the invalid-link message from ConfirmationLogin, and resets the view flags to
        /// the password step.
        /// </summary>
        public async Task<IActionResult> Login()
        {
            ViewData["Errormessage"] = TempData["Errormessage"];
            ViewData["Message"] = TempData["Message"];
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            ViewBag.Anmelden = true;
            ViewBag.Totp = false;
            ViewBag.NewTotp = false;
            ViewBag.IsPersistent = false;
            // Remove temporary login cookie if it was set before
            Cookies.SetSecure(Response, "TMSlogintemp", "");

            return View();
        }
        /// <summary>
        /// Runs a password step, then optionally a second step. If the user has TOTP and no token
        /// was posted, the form is shown again for the TOTP code, generating a new secret and QR
        /// code the first time. If a token was posted, it is checked against the stored secret, but
        /// only when the TMSlogintemp cookie shows that the password step for this same user
        /// already succeeded. E-mail second-factor users get a confirmation link instead. Users
        /// without a second factor are signed in directly.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login([Bind("Benutzername,HashPw,Token")] Benutzer B, string IsPersistent)
        {
            string aktion = null;
            List<int> MandantIds = new List<int>();

            ViewBag.IsPersistent = IsPersistent;
            ViewBag.Totp = false;
            ViewBag.NewTotp = false;
            // The throttle is checked before the database lookup, so a blocked name or client gets
            // 429 and a Retry-After equal to the throttle window in whole seconds, whether or not
            // the user exists.
            if (_authFailures.IsBlocked(HttpContext, B.Benutzername))
            {
                Response.StatusCode = StatusCodes.Status429TooManyRequests;
                Response.Headers.RetryAfter = ((int)AuthFailureThrottle.Window.TotalSeconds).ToString();
                ViewBag.Errormessage = "Zu viele fehlgeschlagene Anmeldeversuche. Bitte versuchen Sie es in einer Minute erneut.";
                ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
                return View(B);
            }
            var ben = await _context.Benutzer
                .Include(b => b.Rolle)
                .FirstOrDefaultAsync(b => b.Benutzername == B.Benutzername);
            // Each branch that sets aktion is logged once at the end of this block. The direct
            // sign-in path logs its own entry and returns before reaching it.
            if (ben != null)
            {
                // The account named "admin", compared without case, bypasses both the Aktiv check
                // and the expiry date in Gueltigkeit.
                if (ben.Aktiv || ben.Benutzername.ToLower() == "admin")
                {
                    if (DateTime.Compare(ben.Gueltigkeit, DateTime.Now) > 0 || ben.Benutzername.ToLower() == "admin")
                    {
                        // Any exception raised in this block, including the license check in
                        // DeaktiviereKonnektorBerechtigung, is shown as an invalid program license
                        // and sets ViewBag.NeueLizenz.
                        try
                        {
                            bool userpwvalid = false;
                            // A posted token means the TOTP step is in progress, so the password
                            // is not checked again here. If the cookie does not match, userpwvalid
                            // stays false, a throttle failure is recorded, and no message or
                            // history entry is written.
                            if (ben.Totp && B.Token != null)
                            {
                                // Wenn Cookie-Benutzername gleich Eingabe,
                                // wird geprüft, ob totp gültig ist
                                if (ben.Token != null && Cookies.GetSecure(Request, "TMSlogintemp") == ben.Benutzername)
                                {
                                    // The second constructor argument is passed as 1. Item1 of the
                                    // tuple returned by ValidateTOTP is the validity flag used
                                    // here.
                                    TmsTotp tmsTotp = new(ben.Token, 1);
                                    userpwvalid = tmsTotp.ValidateTOTP(B.Token).Item1;
                                    if (!userpwvalid)
                                    {
                                        ViewBag.Errormessage = "TOTP ungültig.";
                                        aktion = "Login: TOTP ungültig.";
                                        ViewBag.Totp = true;
                                    }
                                    else
                                    {
                                        // Remove temporary login cookie if it was set before
                                        Cookies.SetSecure(Response, "TMSlogintemp", "");
                                    }
                                }
                            }
                            else
                            {
                                // Hashes the entered password with the user's stored salt and 1000
                                // iterations, then compares it with the stored hash. The same
                                // derivation is used wherever a hash is created in this class, so
                                // all places must be changed together.
                                string pw1 = Data.Password.getDerivedPassword(B.HashPw, ben.Salt, iterations: 1000);
                                userpwvalid = ben.HashPw == pw1;
                                if (!userpwvalid)
                                {
                                    ViewBag.Errormessage = "Benutzername oder Passwort ungültig.";
                                    aktion = "Login: Benutzername oder Passwort ungültig.";
                                }
                                else
                                {
                                    // Set is user exists in cookie
                                    Cookies.SetSecure(Response, "TMSlogintemp", ben.Benutzername);
                                }
                            }
                            // Both steps report to the throttle, so a correct password followed by
                            // a wrong TOTP code counts as one success and one failure.
                            if (userpwvalid)
                                _authFailures.RecordSuccess(HttpContext, B.Benutzername);
                            else
                                _authFailures.RecordFailure(HttpContext, B.Benutzername);
                            if (userpwvalid)
                            {
                                // FirstLogin takes precedence over every second factor. The user
                                // is sent to ChangePW with a confirm token whose lifetime argument
                                // is 300 and whose persistence flag is the text "true" or "false",
                                // depending on whether the checkbox was posted.
                                if (ben.FirstLogin)
                                {
                                    string token = Data.JWToken.CreateConfirmJWT(ben, _configuration, 300, IsPersistent == null ? "false" : "true");
                                    return Redirect(Url.Action(nameof(ChangePW), "Benutzer", null, Request.Scheme) + "?id=" + token);
                                }
                                // Entered only right after the password step, because a posted
                                // token would have used the TOTP branch above. ViewBag.Totp
                                // reflects whether a secret already existed before this request.
                                if (ben.Totp && B.Token == null)
                                {
                                    ViewBag.Totp = ben.Token != null;
                                    // First TOTP use after activation or after TotpReset or
                                    // Toggle2FA cleared the secret. A 32-character random secret
                                    // is stored and shown as a QR code and as text for manual
                                    // entry. The model passed back to the view then carries the
                                    // token.
                                    if (ben.Token == null)
                                    {
                                        ben.Token = Password.RandomPassword(32);
                                        B.Token = ben.Token;
                                        TmsTotp tmsTotp = new(ben.Token, 1);
                                        string totpUrl = tmsTotp.GenerateTotpUrl("TMS", ben.Benutzername);
                                        var qrPng = GenerateQrPng(totpUrl);
                                        var qrBase64 = Convert.ToBase64String(qrPng);
                                        // Only the base64 of PNG bytes generated here is
                                        // interpolated into the tag, so the markup contains no
                                        // user input.
                                        ViewBag.QrCode = $"<img alt=\"TOTP\" style=\"max-width: 260px; width: 100%; height: auto; border: 1px solid #ddd; padding: 8px; border-radius: 10px; background: #fff; display: inline-block;\" src=\"data:image/png;base64,{qrBase64}\" />";
                                        ViewBag.TotpSecret = tmsTotp.Secret;
                                        ViewBag.NewTotp = true;
                                        _context.Benutzer.Update(ben);
                                        await _context.SaveChangesAsync();
                                        aktion = "Neuer TOTP-Token wurde generiert.";
                                    }
                                }
                                else if (ben.SecondFA)
                                {
                                    string token = Data.JWToken.CreateConfirmJWT(ben, _configuration, 300, IsPersistent == null ? "false" : "true");

                                    try
                                    {
                                        var confirmationLink = Url.Action(nameof(ConfirmationLogin), "Benutzer", null, Request.Scheme) + "?id=" + token;
                                        await _emailSender.SendEmailAsync(ben.Benutzername, ben.EMail, "Bestätigen Sie die Anmeldung in das TMS",
                                            "Bestätigen Sie über den Link die Anmeldung in das Terminalmanagement: <a href='" + HtmlEncoder.Default.Encode(confirmationLink) + "'>Klicken Sie hier</a>.");

                                        ViewBag.Message = "Ihnen wird eine E-Mail zugesandt. Bei Bestätigung des Links werden Sie sofort angemeldet.";
                                        aktion = "Login: Zusendung des Bestätigungs-Links " + ben.EMail + ".";
                                    }
                                    catch (Exception ex)
                                    {
                                        ViewBag.Errormessage = "E-Mail konnte nicht gesendet werden: " + ex.Message;
                                        aktion = "Login: E-Mail konnte nicht gesendet werden.";
                                    }
                                }
                                else
                                {
                                    // Direct sign-in. The "mids" claim holds the user's tenant and
                                    // all subordinate tenants as JSON, for example [1,2,4,3] for
                                    // the tree in ErhalteSubMandantenListe. It is written once at
                                    // sign-in, so tenant changes take effect only at the next
                                    // login.
                                    MandantIds.Add(ben.MandantId);
                                    MandantIds = await ErhalteSubMandantenListe(MandantIds, ben.MandantId);
                                    string json = JsonSerializer.Serialize(MandantIds);
                                    var claims = new List<Claim> {
                                    new Claim(ClaimTypes.NameIdentifier,
                                    Convert.ToString(ben.BenutzerId)),
                                    new Claim(ClaimTypes.Name, ben.Benutzername),
                                    new Claim(ClaimTypes.Email, ben.EMail),
                                    new Claim(ClaimTypes.Role, ben.Rolle.Rollenname),
                                    new Claim("mids", json)
                                };
                                    var identity = new ClaimsIdentity(claims, "User Identity");
                                    var userPrincipal = new ClaimsPrincipal(new[] { identity });
                                    // The scheme name must match the cookie scheme registered at
                                    // startup. The cookie is persistent only when the checkbox
                                    // value was posted, and ExpiresUtc is set seven days ahead in
                                    // both cases.
                                    await HttpContext.SignInAsync("CookieAuthentication", userPrincipal, new AuthenticationProperties
                                    {
                                        IsPersistent = IsPersistent != null,
                                        ExpiresUtc = DateTime.UtcNow.AddDays(7)
                                    });

                                    // Marks the user as modified. The history call below saves it
                                    // together with the log entry.
                                    _context.Update(ben);

                                    aktion = "Login: " + ben.Benutzername + " hat sich eingeloggt.";

                                    await EintragBenutzerHistorie(ben, aktion);
                                    // Lizenz prüfen und ggf. Berechtigung deaktivieren
                                    List<string> NichtBerechtigteFunktionen = await DeaktiviereKonnektorBerechtigung();

                                    // Remove temporary login cookie if it was set before
                                    Cookies.SetSecure(Response, "TMSlogintemp", "");
                                    return RedirectToAction("Index", "Home");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ViewBag.Errormessage = "Die Programmlizenz ist ungültig: " + ex.Message;
                            aktion = "Login: Die Programmlizenz ist ungültig: " + ex.Message;
                            ViewBag.NeueLizenz = true;
                        }
                    }
                    else
                    {
                        ViewBag.Errormessage = "Das Konto ist abgelaufen. Bitte wenden Sie sich an den Administrator.";
                        aktion = "Login: Das Konto ist abgelaufen.";
                    }
                }
                else
                {
                    ViewBag.Errormessage = "Der Benutzer ist inaktiv. Bitte wenden Sie sich an den Administrator.";
                    aktion = "Login: Der Benutzer ist nicht aktiviert.";
                }
                // The user's history is written only for existing accounts. Unknown names only
                // reach the throttle.
                if (aktion != null) await EintragBenutzerHistorie(ben, aktion);
            }
            else
            {
                // An unknown user name is also counted as a failure and gets the same message as a
                // wrong password.
                _authFailures.RecordFailure(HttpContext, B.Benutzername);
                ViewBag.Errormessage = "Benutzername oder Passwort ungültig.";
            }
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return View(B);
        }
        /// <summary>
        /// Target of the second-factor mail link. The token must validate, and both the name and
        /// the numeric id inside it must match the same user row before the principal is built
        /// exactly as in Login. A request that is already authenticated goes straight to the home
        /// page.
        /// </summary>
        public async Task<IActionResult> ConfirmationLogin(string id)
        {
            if (User.Identity.IsAuthenticated) return RedirectToAction("Index", "Home");

            if (id == null)
            {
                TempData["Errormessage"] = "Link ist nicht gültig. Bitte loggen Sie sich noch einmal ein.";
                return RedirectToAction(nameof(Login));
            }

            try
            {
                var claims = JWToken.ValidateConfirmJWT(id, _configuration);
                string name = claims.FindFirstValue(ClaimTypes.Name);
                int bid = int.Parse(claims.FindFirstValue(ClaimTypes.NameIdentifier));
                // Reads the persistence flag written into the token by Login. Only whether the
                // claim exists decides IsPersistent below.
                string IsPersistent = claims.FindFirstValue("loginPersistent");
                var ben = await _context.Benutzer
                    .Include(a => a.Rolle)
                    .Where(a => a.Benutzername == name)
                    .Where(a => a.BenutzerId == bid)
                    .FirstOrDefaultAsync();

                // When no user matches, nobody is signed in, but the redirect to Home still
                // happens.
                if (ben != null)
                {
                    List<int> MandantIds = new List<int>();
                    MandantIds.Add(ben.MandantId);
                    MandantIds = await ErhalteSubMandantenListe(MandantIds, ben.MandantId);
                    string json = JsonSerializer.Serialize(MandantIds);
                    var claimsnew = new List<Claim> {
                                    new Claim(ClaimTypes.NameIdentifier,
                                    Convert.ToString(ben.BenutzerId)),
                                    new Claim(ClaimTypes.Name, ben.Benutzername),
                                    new Claim(ClaimTypes.Email, ben.EMail),
                                    new Claim(ClaimTypes.Role, ben.Rolle.Rollenname),
                                    new Claim("mids", json)
                                };
                    var identity = new ClaimsIdentity(claimsnew, "User Identity");
                    var userPrincipal = new ClaimsPrincipal(new[] { identity });
                    await HttpContext.SignInAsync("CookieAuthentication", userPrincipal, new AuthenticationProperties
                    {
                        IsPersistent = IsPersistent != null,
                        ExpiresUtc = DateTime.UtcNow.AddDays(7)
                    });

                    _context.Update(ben);

                    string aktion = "Login: " + ben.Benutzername + " hat sich eingeloggt.";

                    await EintragBenutzerHistorie(ben, aktion);

                    // Lizenz prüfen und ggf. Berechtigung deaktivieren
                    List<string> NichtBerechtigteFunktionen = await DeaktiviereKonnektorBerechtigung();
                }

                return RedirectToAction("Index", "Home");
            }
            catch (Exception)
            {
                TempData["Errormessage"] = "Link ist nicht oder nicht mehr gültig. Bitte loggen Sie sich noch einmal ein.";
                return RedirectToAction(nameof(Login));
            }
        }
        /// <summary>
        /// Builds one BenutzerMandant entry per tenant with that tenant's users, ordered by user
        /// name. Tenants without users get an empty list, and users whose MandantId matches no
        /// loaded tenant appear in no group. All rows are loaded first and grouped in memory.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> Index()
        {
            List<BenutzerMandant> bms = new List<BenutzerMandant>();
            List<Mandant> mandants = await _context.Mandant.ToListAsync();
            List<Benutzer> benutzers = await _context.Benutzer.Include(b => b.Rolle).OrderBy(b => b.Benutzername).ToListAsync();
            foreach (Mandant mandant in mandants)
            {
                bms.Add(new BenutzerMandant
                {
                    mandant = mandant,
                    benutzer = benutzers.Where(b => b.MandantId == mandant.MandantId).ToList()
                });
            }
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            ViewBag.Benutzer = true;
            ViewBag.Benutzerverwaltung = true;
            return View(bms);
        }
        /// <summary>
        /// Builds a grid of every role against every permission. Each cell's Aktiv flag is true
        /// when a RollenBerechtigung row links the pair. Permissions of unlicensed packages are
        /// left out, and calling DeaktiviereKonnektorBerechtigung here also deletes their rows
        /// before the grid is read.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> Rolle()
        {
            // The loop tests this in-memory list for each role and permission pair, so the cost
            // grows with roles × permissions × existing rows.
            var rollenBerechtigungen = await _context.RollenBerechtigung.Include(r => r.Rolle).Include(r => r.Berechtigung).OrderBy(r => r.Rolle.Rollenname).ToListAsync();
            var rollen = await _context.Rolle.ToListAsync();
            var berechtigungen = await _context.Berechtigung.ToListAsync();
            List<string> NichtBerechtigteFunktionen = await DeaktiviereKonnektorBerechtigung();
            List<RollenBerechtigungView> rollenBerechtigungView = new List<RollenBerechtigungView>();
            foreach (var rolle in rollen)
            {
                foreach (var berechtigung in berechtigungen)
                {
                    if (!NichtBerechtigteFunktionen.Contains(berechtigung.Funktionsname))
                        rollenBerechtigungView.Add(new RollenBerechtigungView
                        {
                            Rolle = rolle.Rollenname,
                            Funktionsname = berechtigung.Funktionsname,
                            Funktion = berechtigung.Funktion,
                            Aktiv = rollenBerechtigungen.Where(r => r.RolleId == rolle.RolleId).Where(b => b.BerechtigungId == berechtigung.BerechtigungId).Any()
                        });
                }
            }
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            ViewBag.Benutzerverwaltung = true;
            ViewBag.Rollen = true;
            return View(rollenBerechtigungView.OrderBy(r => r.Rolle).ThenBy(r => r.Funktion));
        }
        /// <summary>
        /// Sets or clears one role's permission. With a funktionsname, only the permission with
        /// that name and Funktion is changed. Without one, the flag is applied to every permission,
        /// saving after each. A true flag adds link rows and a false flag removes the existing row.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> ChangeBerechtigung(string rolle, string funktionsname, string funktion, bool aktiv)
        {
            // FirstOrDefaultAsync over an int projection yields 0 when no role has this name, so
            // the nullable variable holds 0 rather than null. The same holds for berechtigid
            // below.
            int? rolleid = await _context.Rolle.Where(r => r.Rollenname == rolle).Select(r => r.RolleId).FirstOrDefaultAsync();
            if (funktionsname != null && rolleid != null)
            {
                int? berechtigid = await _context.Berechtigung.Where(b => b.Funktionsname == funktionsname).Where(b => b.Funktion == funktion).Select(b => b.BerechtigungId).FirstOrDefaultAsync();
                if (berechtigid != null)
                {
                    if (aktiv)
                    {
                        RollenBerechtigung rolleberechtigt = new RollenBerechtigung { RolleId = rolleid.Value, BerechtigungId = berechtigid.Value };
                        _context.RollenBerechtigung.Add(rolleberechtigt);
                    }
                    else
                    {
                        var Delrolleberechtigt = await _context.RollenBerechtigung.Where(r => r.RolleId == rolleid.Value).Where(b => b.BerechtigungId == berechtigid).FirstOrDefaultAsync();
                        if (Delrolleberechtigt != null)
                        {
                            _context.RollenBerechtigung.Remove(Delrolleberechtigt);
                        }
                    }
                    await _context.SaveChangesAsync();
                }
            }
            else if (rolleid != null)
            {
                // Bulk path used when no function name is sent. It applies the same add or remove
                // to every permission id in the table.
                var berechtigunglist = await _context.Berechtigung.Select(b => b.BerechtigungId).ToListAsync();
                foreach (int berechtigid in berechtigunglist)
                {
                    if (aktiv)
                    {
                        RollenBerechtigung rolleberechtigt = new RollenBerechtigung { RolleId = rolleid.Value, BerechtigungId = berechtigid };
                        _context.RollenBerechtigung.Add(rolleberechtigt);
                    }
                    else
                    {
                        var Delrolleberechtigt = await _context.RollenBerechtigung.Where(r => r.RolleId == rolleid.Value).Where(b => b.BerechtigungId == berechtigid).FirstOrDefaultAsync();
                        if (Delrolleberechtigt != null)
                        {
                            _context.RollenBerechtigung.Remove(Delrolleberechtigt);
                        }
                    }
                    await _context.SaveChangesAsync();
                }
            }
            return Ok();
        }
        /// <summary>
        /// Clears the stored TOTP secret. On the user's next login, the TOTP branch finds no secret
        /// and generates a new one with a QR code for the user.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> TotpReset(int? id)
        {
            if (id != null)
            {
                var benutzer = await _context.Benutzer.FirstOrDefaultAsync(b => b.BenutzerId == id);
                if (benutzer != null)
                {
                    benutzer.Token = null;
                    _context.Benutzer.Update(benutzer);
                    await _context.SaveChangesAsync();

                    string aktion = "TOTP-Token wurde zurückgesetzt.";
                    await EintragBenutzerHistorie(benutzer, aktion);
                }
            }
            return Ok();
        }
        /// <summary>
        /// Flips Aktiv. An inactive account is refused at login, except the "admin" account, until
        /// it is activated again.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> ToggleActivation(int? id)
        {
            if (id != null)
            {
                var benutzer = await _context.Benutzer.FirstOrDefaultAsync(b => b.BenutzerId == id);
                if (benutzer != null)
                {
                    benutzer.Aktiv = !benutzer.Aktiv;
                    _context.Benutzer.Update(benutzer);
                    await _context.SaveChangesAsync();

                    string aktion;
                    if (benutzer.Aktiv) aktion = "Benutzer wurde aktiviert.";
                    else aktion = "Benutzer wurde deaktiviert.";
                    await EintragBenutzerHistorie(benutzer, aktion);
                }
            }
            return Ok();
        }
        /// <summary>
        /// Flips whether the user receives notifications and logs the new state.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> ToggleBenachrichtigung(int? id)
        {
            if (id != null)
            {
                var benutzer = await _context.Benutzer.FirstOrDefaultAsync(b => b.BenutzerId == id);
                if (benutzer != null)
                {
                    benutzer.Benachrichtigung = !benutzer.Benachrichtigung;
                    _context.Benutzer.Update(benutzer);
                    await _context.SaveChangesAsync();

                    string aktion;
                    if (benutzer.Benachrichtigung) aktion = "Benutzer-Benachrichtigung wurde eingeschaltet.";
                    else aktion = "Benutzer-Benachrichtigung wurde ausgeschaltet.";
                    await EintragBenutzerHistorie(benutzer, aktion);
                }
            }
            return Ok();
        }
        /// <summary>
        /// Sets the second-factor mode. "Totp" and "SecondFA" select TOTP or the e-mail link, and
        /// any other value, including null, turns both off. The two flags never end up true
        /// together. The TOTP secret is cleared in every case, so switching back to TOTP always
        /// enrols a new secret.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> Toggle2FA(int? id, string val)
        {
            if (id != null)
            {
                var benutzer = await _context.Benutzer.FirstOrDefaultAsync(b => b.BenutzerId == id);
                if (benutzer != null)
                {
                    benutzer.Token = null;
                    string aktion;
                    if (val == "Totp")
                    {
                        benutzer.Totp = true;
                        benutzer.SecondFA = false;
                        aktion = "2FA (TOTP) wurde eingeschaltet.";
                    }
                    else if (val == "SecondFA")
                    {
                        benutzer.Totp = false;
                        benutzer.SecondFA = true;
                        aktion = "2FA (Link per E-Mail) wurde eingeschaltet.";
                    }
                    else
                    {
                        benutzer.Totp = false;
                        benutzer.SecondFA = false;
                        aktion = "2FA wurde ausgeschaltet.";
                    }
                    _context.Benutzer.Update(benutzer);
                    await _context.SaveChangesAsync();
                    await EintragBenutzerHistorie(benutzer, aktion);
                }
            }
            return Ok();
        }
        /// <summary>
        /// When FirstLogin is on, the next successful password login redirects to ChangePW instead
        /// of signing in.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<IActionResult> ToggleFirstLogin(int? id)
        {
            if (id != null)
            {
                var benutzer = await _context.Benutzer.FirstOrDefaultAsync(b => b.BenutzerId == id);
                if (benutzer != null)
                {
                    benutzer.FirstLogin = !benutzer.FirstLogin;
                    _context.Benutzer.Update(benutzer);
                    await _context.SaveChangesAsync();

                    string aktion;
                    if (benutzer.FirstLogin) aktion = "Passwortänderung nach Login wurde eingeschaltet.";
                    else aktion = "Passwortänderung nach Login wurde ausgeschaltet.";
                    await EintragBenutzerHistorie(benutzer, aktion);
                }
            }
            return Ok();
        }
        /// <summary>
        /// Deletes the user if the id exists. The empty JSON object is returned whether or not a
        /// row was found.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<JsonResult> DeleteAccount(int? id)
        {
            if (id != null)
            {
                var ben = await _context.Benutzer.Where(b => b.BenutzerId == id).FirstOrDefaultAsync();
                if (ben != null)
                {
                    _context.Benutzer.Remove(ben);
                    await _context.SaveChangesAsync();
                }
            }
            return Json(new { });
        }
        /// <summary>
        /// Without an id, shows the signed-in user's own account, looked up by name. With an id,
        /// shows that user. Both load role and tenant so the select lists can preselect the current
        /// values, and the history is sorted newest first in memory.
        /// </summary>
        [Authorize]
        public async Task<IActionResult> Konto(int? id)
        {
            Benutzer benutzer = null;
            if (id == null)
            {
                benutzer = await _context.Benutzer
                    .Include(b => b.Rolle)
                    .Include(b => b.Mandant)
                    .FirstOrDefaultAsync(m => m.Benutzername == User.Identity.Name);
                ViewData["Titel"] = "Mein Konto";
                ViewBag.Konto = true;
            }
            else
            {
                benutzer = await _context.Benutzer
                    .Include(b => b.Rolle)
                    .Include(b => b.Mandant)
                    .FirstOrDefaultAsync(m => m.BenutzerId == id);
                if (benutzer != null)
                {
                    ViewData["Titel"] = "Kontodaten zum Benutzer '" + benutzer.Benutzername + "'";
                }
                ViewBag.Benutzer = true;
            }
            if (benutzer == null)
            {
                return NotFound();
            }
            var history = await _context.Benutzerhistorie.Where(h => h.BenutzerId == benutzer.BenutzerId).ToListAsync();
            BenutzerBenutzerhistorie konto = new BenutzerBenutzerhistorie
            {
                benutzer = benutzer,
                benutzerhistorie = history.OrderByDescending(h => h.DatumZeit).ToList()
            };
            ViewBag.Benutzerverwaltung = true;
            // Only users of the tenant with this one name are offered the Administrator role. For
            // all other tenants it is filtered out of the choices, and Register applies the same
            // rule.
            if (benutzer.Mandant.Mandantenname == "Cherry")
            {
                ViewData["Rolle"] = new SelectList(_context.Set<Rolle>(), "Rollenname", "Rollenname", benutzer.Rolle.Rollenname);
            }
            else
            {
                ViewData["Rolle"] = new SelectList(_context.Set<Rolle>().Where(r => r.Rollenname != "Administrator"), "Rollenname", "Rollenname", benutzer.Rolle.Rollenname);
            }
            ViewData["Mandant"] = new SelectList(_context.Set<Mandant>(), "Mandantenname", "Mandantenname", benutzer.Mandant.Mandantenname);
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return View(konto);
        }
        /// <summary>
        /// Changes a user's e-mail after checking the format and that no other user has the
        /// address. The account is set inactive until the link sent to the new address is confirmed
        /// through Confirmation. A mail failure is stored in TempData, while the JSON still reports
        /// success and returns the new address.
        /// </summary>
        [Authorize]
        public async Task<JsonResult> NewEMail(int id, string Email)
        {
            string message = "Die E-Mail-Adresse wurde geändert. Sie erhalten einen Bestätigungs-Link an die neue E-Mail-Adresse.";
            string newEmail = null;
            try
            {
                var benutzer = await _context.Benutzer.FindAsync(id);
                if (benutzer == null)
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    if (EmailIsValid(Email))
                    {
                        // Excludes the user's own row, so saving the current address again is
                        // accepted.
                        bool emailexists = await _context.Benutzer.Where(b => b.BenutzerId != benutzer.BenutzerId).Where(b => b.EMail == Email).AnyAsync();
                        if (!emailexists)
                        {
                            benutzer.EMail = Email;
                            // Deactivating blocks login until Confirmation sets Aktiv back to
                            // true.
                            benutzer.Aktiv = false;
                            _context.Update(benutzer);
                            await _context.SaveChangesAsync();
                            await EintragBenutzerHistorie(benutzer, "E-Mail-Adresse wurde geändert.");
                            newEmail = Email;
                            // Send mail
                            var cToken = Data.JWToken.CreateConfirmJWT(benutzer, _configuration);
                            try
                            {
                                var confirmationLink = Url.Action(nameof(Confirmation), "Benutzer", null, Request.Scheme) + "?id=" + cToken;

                                await _emailSender.SendEmailAsync(benutzer.Benutzername, newEmail, "Bestätigen Sie die neue E-Mail-Adresse Ihres TMS-Kontos",
                                   "Bestätigen Sie den Link zur Aktivierung Ihres Kontos: <a href='" + HtmlEncoder.Default.Encode(confirmationLink) + "'>Klicken Sie hier</a>.");
                            }
                            catch (Exception ex)
                            {
                                TempData["Errormessage"] = "E-Mail wurde nicht gesendet: " + ex.Message;
                            }
                        }
                        else message = "Die E-Mail-Adresse ist schon für einen anderen Benutzer vergeben.";
                    }
                    else
                    {
                        message = "Sie haben keine gültige E-Mail-Adresse eingegeben.";
                    }
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!BenutzerExists(id))
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    throw;
                }
            }

            return Json(new { message, newEmail });
        }
        /// <summary>
        /// Accepts only dates later than the current local time. On success it returns the date
        /// formatted with the server's current culture.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<JsonResult> NewExpiration(int id, DateTime Gueltigkeit)
        {
            string message = "Die Kontogültigkeit wurde geändert.";
            string newExpiration = null;
            try
            {
                var benutzer = await _context.Benutzer.FindAsync(id);
                if (benutzer == null)
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    if (DateTime.Compare(Gueltigkeit, DateTime.Now) > 0)
                    {
                        benutzer.Gueltigkeit = Gueltigkeit;
                        _context.Update(benutzer);
                        await _context.SaveChangesAsync();
                        // The success text doubles as the history entry.
                        await EintragBenutzerHistorie(benutzer, message);
                        newExpiration = Gueltigkeit.ToShortDateString();
                    }
                    else message = "Das Gültigkeitsdatum muss in der Zukunft liegen.";
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!BenutzerExists(id))
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    throw;
                }
            }
            return Json(new { message, newExpiration });
        }
        /// <summary>
        /// Looks up the role id by name. FirstOrDefaultAsync gives 0 when no role has that name,
        /// and that value is assigned to RolleId unchanged.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<JsonResult> NewRole(int id, string Rolle)
        {
            string message = "Die Rolle wurde geändert.";
            string newRole = null;
            try
            {
                var benutzer = await _context.Benutzer.FindAsync(id);
                if (benutzer == null)
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    benutzer.RolleId = await _context.Rolle.Where(r => r.Rollenname == Rolle).Select(r => r.RolleId).FirstOrDefaultAsync();
                    _context.Update(benutzer);
                    await _context.SaveChangesAsync();

                    await EintragBenutzerHistorie(benutzer, "Rolle wurde geändert.");
                    newRole = Rolle;
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!BenutzerExists(id))
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    throw;
                }
            }
            return Json(new { message, newRole });
        }
        /// <summary>
        /// Looks up the tenant id by name in the same way as NewRole. The new tenant reaches the
        /// user's "mids" claim only at their next sign-in.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<JsonResult> NewMandant(int id, string Mandant)
        {
            string message = "Der Mandant wurde geändert.";
            string newMandant = null;
            try
            {
                var benutzer = await _context.Benutzer.FindAsync(id);
                if (benutzer == null)
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    benutzer.MandantId = await _context.Mandant.Where(r => r.Mandantenname == Mandant).Select(r => r.MandantId).FirstOrDefaultAsync();
                    _context.Update(benutzer);
                    await _context.SaveChangesAsync();

                    await EintragBenutzerHistorie(benutzer, "Mandant wurde geändert.");
                    newMandant = Mandant;
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!BenutzerExists(id))
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    throw;
                }
            }
            return Json(new { message, newMandant });
        }
        /// <summary>
        /// Replaces the password with a random 16-character one under a new 32-character salt. The
        /// account is set inactive with FirstLogin on, and a ChangePW link is mailed along with the
        /// temporary password. Login is refused until ChangePW, given that temporary password as
        /// the old one, sets Aktiv back to true.
        /// </summary>
        [Authorize(Roles = "Administrator")]
        public async Task<JsonResult> ResetPassword(int id)
        {
            string message = "Das Passwort wurde zurückgesetzt. Der Benutzer erhält eine E-Mail zur Änderung seines Passwortes.";
            try
            {
                var benutzer = await _context.Benutzer.FindAsync(id);
                if (benutzer == null)
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    string newpassword = Data.Password.RandomPassword(16);
                    benutzer.Salt = Data.Password.getRandomSalt(32);
                    benutzer.HashPw = Data.Password.getDerivedPassword(newpassword, benutzer.Salt, iterations: 1000);
                    benutzer.Aktiv = false;
                    benutzer.FirstLogin = true;
                    _context.Update(benutzer);
                    await _context.SaveChangesAsync();

                    await EintragBenutzerHistorie(benutzer, "Das Passwort wurde zurückgesetzt.");
                    // send email
                    var cToken = Data.JWToken.CreateConfirmJWT(benutzer, _configuration);
                    try
                    {
                        var confirmationLink = Url.Action(nameof(ChangePW), "Benutzer", null, Request.Scheme) + "?id=" + cToken;

                        await _emailSender.SendEmailAsync(benutzer.Benutzername, benutzer.EMail, "Zurücksetzen Ihres Passwortes",
                             "<br />Über diesen Link können Sie ein neues Passwort vergeben: <a href='" + HtmlEncoder.Default.Encode(confirmationLink) + "'>Klicken Sie hier</a>."
                             + "<br />Geben Sie zunächst das folgende Passwort als altes Passwort ein: " + newpassword);
                    }
                    catch (Exception ex)
                    {
                        message = "Die E-Mail konnte nicht gesendet werden: " + ex.Message;
                    }
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!BenutzerExists(id))
                {
                    message = "Benutzer nicht gefunden.";
                }
                else
                {
                    throw;
                }
            }
            return Json(new { message });
        }
        /// <summary>
        /// Self-service version of ResetPassword, reached without sign-in. It works only for an
        /// active account found by exact e-mail match. Every exception in the flow, not only
        /// concurrency conflicts, is returned as the JSON message.
        /// </summary>
        public async Task<JsonResult> ResetPasswordByUser(string Email)
        {
            string message = "Das Passwort wurde zurückgesetzt. Sie erhalten eine E-Mail zur Eingabe Ihres neuen Passwortes.";
            try
            {
                if (EmailIsValid(Email))
                {
                    var benutzer = await _context.Benutzer.Where(b => b.EMail == Email).FirstOrDefaultAsync();
                    if (benutzer != null)
                    {
                        // Only active accounts can be reset here. The reset itself deactivates the
                        // account, so a second request before ChangePW is completed is refused
                        // with the inactive-address message.
                        if (benutzer.Aktiv)
                        {
                            string newpassword = Data.Password.RandomPassword(16);
                            benutzer.Salt = Data.Password.getRandomSalt(32);
                            benutzer.HashPw = Data.Password.getDerivedPassword(newpassword, benutzer.Salt, iterations: 1000);
                            benutzer.Aktiv = false;
                            benutzer.FirstLogin = true;
                            _context.Update(benutzer);
                            await _context.SaveChangesAsync();

                            await EintragBenutzerHistorie(benutzer, "Das Passwort wurde zurückgesetzt.");
                            // send email
                            var cToken = Data.JWToken.CreateConfirmJWT(benutzer, _configuration);
                            try
                            {
                                var confirmationLink = Url.Action(nameof(ChangePW), "Benutzer", null, Request.Scheme) + "?id=" + cToken;

                                await _emailSender.SendEmailAsync(benutzer.Benutzername, benutzer.EMail, "Zurücksetzen Ihres Passwortes",
                                     "<br />Über diesen Link können Sie ein neues Passwort vergeben: <a href='" + HtmlEncoder.Default.Encode(confirmationLink) + "'>Klicken Sie hier</a>."
                                     + "<br />Geben Sie zunächst das folgende Passwort als altes Passwort ein: " + newpassword);
                            }
                            catch (Exception ex)
                            {
                                message = "Die E-Mail konnte nicht gesendet werden: " + ex.Message;
                            }
                        }
                        else message = "Die von Ihnen angegebene E-Mail-Adresse ist nicht aktiviert. Bitte wenden Sie sich an dden Administrator.";
                    }
                    else message = "Die von Ihnen angegebene E-Mail-Adresse wurde nicht in unserer Datenbank gefunden. Bitte geben Sie die E-Mail-Adresse an, mit der Sie registriert sind.";
                }
                else
                {
                    message = "Sie haben keine gültige E-Mail-Adresse eingegeben.";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return Json(new { message });
        }
        /// <summary>
        /// Prepares the registration form for the tenant with the given id. The tenant name is
        /// looked up for display and stays null for an unknown id. The role list excludes
        /// Administrator except for the one tenant named in Konto.
        /// </summary>
        public async Task<IActionResult> Register(int id)
        {
            RegisterBenutzer ben = new RegisterBenutzer
            {
                MandantId = id,
                Mandant = await _context.Mandant.Where(m => m.MandantId == id).Select(m => m.Mandantenname).FirstOrDefaultAsync()
            };
            var roles = await _context.Rolle.Select(r => r.Rollenname).OrderBy(r => r).ToListAsync();
            Mandant ma = await _context.Mandant.FindAsync(id);
            if (ma != null && ma.Mandantenname != "Cherry")
            {
                roles = roles.Where(r => r != "Administrator").ToList();
            }
            ViewData["Role"] = new SelectList(roles);
            ViewBag.Benutzerverwaltung = true;
            ViewBag.Benutzer = true;
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return View(ben);
        }
        /// <summary>
        /// Creates a user after checking, in order, that the model is valid, that the user name and
        /// the e-mail are unused, and that the license allows another user. The new account starts
        /// inactive with FirstLogin and the e-mail second factor on, valid for one year. A
        /// Confirmation link and a one-time password are mailed.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Register([Bind("Mandant,MandantId,Benutzername,EMail,Role")] RegisterBenutzer benutzer)
        {
            if (ModelState.IsValid)
            {
                bool userexists = await _context.Benutzer.Where(b => b.Benutzername == benutzer.Benutzername).AnyAsync();
                if (!userexists)
                {
                    bool emailexists = await _context.Benutzer.Where(b => b.EMail == benutzer.EMail).AnyAsync();
                    if (!emailexists)
                    {
                        // Prüfen, ob Kapazitäten (Lizenzierung) ausreichend sind
                        bool licenced = true;
                        int anzBenutzer;
                        // Administrators and all other users are counted against separate license
                        // packages. anzLizenz is a hard limit and anzBenutzerVoll a soft one.
                        // Example: with full 5 and limit 6, the sixth administrator is created
                        // with a warning, and a seventh is refused because 6 ≥ 6.
                        if (benutzer.Role == "Administrator")
                        {
                            anzBenutzer = await _context.Benutzer.Include(b => b.Rolle).Where(b => b.Rolle.Rollenname == "Administrator").CountAsync();
                            (int anzBenutzerVoll, int anzLizenz) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Administrator");
                            if (anzBenutzer >= anzLizenz)
                            {
                                ViewBag.ErrorMessage = "Maximale Anzahl der Administratoren gemäß Lizenz erreicht. Es können keine Administratoren mehr erstellt werden. Bitte erweitern Sie das entsprechende Lizenzpaket.";
                                licenced = false;
                            }
                            else if (anzBenutzer >= anzBenutzerVoll)
                            {
                                ViewBag.ErrorMessage = "Maximale Anzahl der Administratoren gemäß Lizenz erreicht. Bitte erweitern Sie das entsprechende Lizenzpaket.";
                            }
                        }
                        else
                        {
                            anzBenutzer = await _context.Benutzer.Include(b => b.Rolle).Where(b => b.Rolle.Rollenname != "Administrator").CountAsync();
                            (int anzBenutzerVoll, int anzLizenz) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Benutzer");
                            if (anzBenutzer >= anzLizenz)
                            {
                                ViewBag.ErrorMessage = "Maximale Anzahl der Benutzer gemäß Lizenz erreicht. Es können keine Benutzer mehr erstellt werden. Bitte erweitern Sie das entsprechende Lizenzpaket.";
                                licenced = false;
                            }
                            else if (anzBenutzer >= anzBenutzerVoll)
                            {
                                ViewBag.ErrorMessage = "Maximale Anzahl der Benutzer gemäß Lizenz erreicht. Bitte erweitern Sie das entsprechende Lizenzpaket.";
                            }
                        }
                        if (licenced)
                        {
                            string newpassword = Data.Password.RandomPassword(16);
                            string salt = Data.Password.getRandomSalt(32);
                            string hashpassw = Data.Password.getDerivedPassword(newpassword, salt, iterations: 1000);
                            // The role comes from the posted name. A name with no matching role
                            // creates no user and shows an error instead.
                            var rolle = await _context.Rolle.Where(r => r.Rollenname == benutzer.Role).FirstOrDefaultAsync();
                            if (rolle != null)
                            {
                                Benutzer newBen = new Benutzer
                                {
                                    Benutzername = benutzer.Benutzername,
                                    RolleId = rolle.RolleId,
                                    MandantId = benutzer.MandantId,
                                    HashPw = hashpassw,
                                    Salt = salt,
                                    EMail = benutzer.EMail,
                                    Gueltigkeit = DateTime.Now.AddYears(1),
                                    Aktiv = false,
                                    FirstLogin = true,
                                    SecondFA = true,
                                    Benachrichtigung = false
                                };
                                _context.Add(newBen);
                                // Saved first so that newBen gets its generated BenutzerId, which
                                // both the history entry and the token need.
                                await _context.SaveChangesAsync();

                                await EintragBenutzerHistorie(newBen, "Benutzer wurde erfolgreich registriert.");
                                // send email
                                var cToken = Data.JWToken.CreateConfirmJWT(newBen, _configuration);
                                try
                                {
                                    var confirmationLink = Url.Action(nameof(Confirmation), "Benutzer", null, Request.Scheme) + "?id=" + cToken;

                                    await _emailSender.SendEmailAsync(newBen.Benutzername, newBen.EMail, "Bestätigen Sie die Registrierung Ihres TMS-Kontos",
                                        "Bestätigen Sie über den Link die Registrierung Ihres Kontos mit dem Benutzernamen " + newBen.Benutzername + ": <a href='"
                                        + HtmlEncoder.Default.Encode(confirmationLink) + "'>Klicken Sie hier</a>."
                                        + "<br />Bei der ersten Anmeldung werden Sie aufgefordert, ein neues Passwort einzugeben. Ihr Einmalpasswort lautet: " + newpassword);
                                }
                                catch (Exception ex)
                                {
                                    TempData["Errormessage"] = "E-Mail wurde nicht gesendet: " + ex.Message;
                                }
                                // Shown even when the mail failed. The mail error is left
                                // separately in TempData.
                                ViewBag.Message = "Die Registrierung ist erfolgreich. An die von Ihnen angegebene E-Mail-Adresse wird eine E-Mail mit einem Link geschickt, mit dem die Registrierung abgeschlossen werden kann.";
                            }
                            else
                            {
                                ViewBag.ErrorMessage = "Rolle \"" + benutzer.Role + "\" nicht gefunden!";
                            }
                        }
                    }
                    else
                    {
                        ViewBag.ErrorMessage = "Sie haben eine E-Mail-Adresse eingegeben, die schon registriert wurde. Bitte geben Sie eine andere E-Mail-Adresse ein.";
                        // Only the conflicting field is cleared, so the form returns with the
                        // user's other entries intact.
                        benutzer.EMail = null;
                    }
                }
                else
                {
                    ViewBag.ErrorMessage = "Sie haben einen Kurznamen eingegeben, der schon registriert wurde. Bitte geben Sie einen anderen Kurznamen ein.";
                    benutzer.Benutzername = null;
                }
            }
            // The re-rendered form lists all roles, without the tenant-based filter applied by the
            // GET action.
            var roles = await _context.Rolle.Select(r => r.Rollenname).OrderBy(r => r).ToListAsync();
            ViewData["Role"] = new SelectList(roles);
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return View(benutzer);
        }
        /// <summary>
        /// Target of the registration and e-mail-change links. It validates the token, requires
        /// name and id to match one user, and sets Aktiv to true. Without an id it just shows the
        /// page.
        /// </summary>
        public async Task<IActionResult> Confirmation(string id)
        {
            if (id == null) return View();
            try
            {
                var claims = JWToken.ValidateConfirmJWT(id, _configuration);
                string name = claims.FindFirstValue(ClaimTypes.Name);
                int bid = int.Parse(claims.FindFirstValue(ClaimTypes.NameIdentifier));
                var ben = await _context.Benutzer
                    .Include(a => a.Rolle).Where(a => a.Benutzername == name).Where(a => a.BenutzerId == bid).FirstOrDefaultAsync();
                if (ben != null)
                {
                    if (ben.FirstLogin) ViewData["Register"] = "Ihr Konto wurde erfolgreich aktiviert. Bei der ersten Anmeldung werden Sie aufgefordert, ein neues Passwort einzugeben.";
                    else ViewData["Register"] = "Ihr Konto wurde erfolgreich aktiviert. Sie können sich jetzt anmelden.";
                    // Aktiv is not saved directly. The SaveChangesAsync inside
                    // EintragBenutzerHistorie writes it together with the history row.
                    ben.Aktiv = true;
                    _context.Update(ben);
                    string aktion = "Registrierung: Konto " + ben.Benutzername + " ist aktiviert.";
                    await EintragBenutzerHistorie(ben, aktion);
                }
                else ViewData["Register"] = "Aktivierung ist nicht erfolgreich. Bitte wenden Sie sich an den Administrator.";
            }
            catch (Exception ex)
            {
                ViewData["Register"] = "Aktivierung ist nicht erfolgreich. Bitte wenden Sie sich an den Administrator.";
                ViewData["Errormessage"] = "Token ist ungültig oder abgelaufen. <br />" + ex.Message;
            }
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return View();
        }
        /// <summary>
        /// Prepares the password form. With a link token, the user comes from the token's name and
        /// id, and the role name is put in ViewData["Register"]. Without one, the signed-in user is
        /// used, and the TOTP field is requested only if that user has TOTP enabled and already
        /// holds a secret.
        /// </summary>
        public async Task<IActionResult> ChangePW(string id)
        {
            string username = "";
            bool totp = false;
            if (id != null)
            {
                try
                {
                    var claims = JWToken.ValidateConfirmJWT(id, _configuration);
                    string name = claims.FindFirstValue(ClaimTypes.Name);
                    int bid = int.Parse(claims.FindFirstValue(ClaimTypes.NameIdentifier));
                    var ben = await _context.Benutzer
                    .Include(a => a.Rolle).Where(a => a.Benutzername == name).Where(a => a.BenutzerId == bid).FirstOrDefaultAsync();
                    if (ben != null)
                    {
                        ViewData["Register"] = ben.Rolle.Rollenname;
                        username = ben.Benutzername;
                    }
                }
                catch (Exception ex)
                {
                    // On an invalid token the user name stays empty, so the POST action finds no
                    // user and returns NotFound.
                    ViewData["Errormessage"] = "Token ist ungültig oder abgelaufen. Bitte wenden Sie sich an den Administrator.<br />" + ex.Message;
                }
            }
            else
            {
                username = User.Identity.Name;
                var ben = await _context.Benutzer.Where(a => a.Benutzername == username).FirstOrDefaultAsync();
                totp = ben != null && ben.Totp && ben.Token != null;
            }
            ChangePWBenutzer benutzerPW = new ChangePWBenutzer
            {
                Benutzername = username,
                totp = totp,
                token = "123"
            };

            ViewBag.Passwort = true;
            ViewBag.Benutzerverwaltung = true;
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return View(benutzerPW);
        }
        /// <summary>
        /// Checks the old password, plus the TOTP code when the form asks for it, under the same
        /// throttle as Login. It then requires both new entries to match and to pass
        /// Password.ValidatePassword. On success it stores a new salt and hash, activates the
        /// account and clears FirstLogin, which completes the reset and first-login flows.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ChangePW([Bind("Benutzername,passwordOld,passwordNew1,passwordNew2,token,totp")] ChangePWBenutzer benutzerPW)
        {
            if (ModelState.IsValid)
            {
                ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
                // The throttle key is the posted user name, so blocks from failed logins and
                // failed password changes for the same name share one counter.
                if (_authFailures.IsBlocked(HttpContext, benutzerPW.Benutzername))
                {
                    Response.StatusCode = StatusCodes.Status429TooManyRequests;
                    Response.Headers.RetryAfter = ((int)AuthFailureThrottle.Window.TotalSeconds).ToString();
                    ViewBag.ErrorMessage = "Zu viele fehlgeschlagene Versuche. Bitte versuchen Sie es in einer Minute erneut.";
                    return View(benutzerPW);
                }
                Benutzer benutzer = await _context.Benutzer.Include(b => b.Rolle).FirstOrDefaultAsync(b => b.Benutzername == benutzerPW.Benutzername);
                if (benutzer == null)
                {
                    return NotFound();
                }
                bool pwvalid = false;
                // The posted old password is replaced by its derived hash before comparison. When
                // the view is shown again, the model therefore holds the hash, not the entered
                // text.
                benutzerPW.passwordOld = Data.Password.getDerivedPassword(benutzerPW.passwordOld, benutzer.Salt, 1000);
                // The TOTP flag comes from the posted form. In TOTP mode, a user without a stored
                // secret can never pass, and the code and the old password must both be correct.
                if (benutzerPW.totp)
                {
                    if (benutzer.Token != null)
                    {
                        TmsTotp tmsTotp = new(benutzer.Token, 1);
                        pwvalid = benutzerPW.token != null
                                 && tmsTotp.ValidateTOTP(benutzerPW.token).Item1
                                 && benutzer.HashPw == benutzerPW.passwordOld;
                    }
                }
                else
                {
                    pwvalid = benutzer.HashPw == benutzerPW.passwordOld;
                }
                // The throttle result depends only on the old credentials. A correct old password
                // counts as a success even if the new passwords are then rejected.
                if (pwvalid)
                    _authFailures.RecordSuccess(HttpContext, benutzerPW.Benutzername);
                else
                    _authFailures.RecordFailure(HttpContext, benutzerPW.Benutzername);
                if (pwvalid)
                {
                    if (benutzerPW.passwordNew1 == benutzerPW.passwordNew2)
                    {
                        if (Data.Password.ValidatePassword(benutzerPW.passwordNew1))
                        {
                            // A new salt is created on every change, so the stored hash differs
                            // even when the same password is chosen again.
                            benutzer.Salt = Data.Password.getRandomSalt(32);
                            benutzer.HashPw = Data.Password.getDerivedPassword(benutzerPW.passwordNew1, benutzer.Salt, iterations: 1000);
                            benutzer.Aktiv = true;
                            benutzer.FirstLogin = false;
                            // Update db
                            try
                            {
                                _context.Update(benutzer);
                                await _context.SaveChangesAsync();

                                await EintragBenutzerHistorie(benutzer, "Ändere Passwort: Passwort wurde für " + benutzer.Benutzername + " geändert.");
                                ViewBag.Message = "Ihr Passwort wurde geändert.";
                            }
                            catch (Exception ex)
                            {
                                ViewBag.ErrorMessage = "Es ist der folgende Fehler aufgetreten: " + ex.Message;
                            }
                        }
                        else
                        {
                            ViewBag.ErrorMessage = "Das Passwort stimmt mit den Passwortvorgaben nicht überein: Mindestlänge = 8 Zeichen, Maximallänge = 20 Zeichen, "
                                + "mindestens ein Großbuchstabe, ein Kleinbuchstabe sowie eine Zahl.";
                        }
                    }
                    else
                    {
                        ViewBag.ErrorMessage = "Die neuen Passwörter stimmen nicht überein.";
                        await EintragBenutzerHistorie(benutzer, "Ändere Passwort: Die neuen Passwörter stimmen nicht überein.");
                    }
                }
                else
                {
                    // A wrong old password or code is logged in the user's history as well as
                    // counted by the throttle.
                    ViewBag.ErrorMessage = "Das alte Passwort" + (benutzerPW.totp ? "/TOTP" : "") + " ist nicht gültig.";
                    await EintragBenutzerHistorie(benutzer, "Ändere Passwort: Das alte Passwort" + (benutzerPW.totp ? "/TOTP" : "") + " ist nicht gültig.");
                }
            }
            ViewBag.Passwort = true;
            ViewBag.Benutzerverwaltung = true;
            return View(benutzerPW);
        }
        /// <summary>
        /// Synchronous existence query used by the concurrency handlers to tell a deleted row from
        /// a real conflict.
        /// </summary>
        [Authorize]
        private bool BenutzerExists(int id)
        {
            return _context.Benutzer.Any(e => e.BenutzerId == id);
        }
    }
}
