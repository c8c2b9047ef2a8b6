/*
 * Provides the HTTP API under "api" for terminal management clients. A client first sends Basic
 * credentials to GetAuthToken; the credentials are checked against the stored user, a failure
 * throttle and the "API.Read" right, and a JWT valid for a short time comes back. Every other
 * endpoint takes that JWT as a Bearer header and runs it through ProofAutorization, which checks
 * the user and the right again on each call. The endpoints then read or trigger event actions, or
 * hand out WireGuard interfaces, subnets and free peer configurations, which are first refreshed
 * from live handshake data. All of this shares the one database context, and each call that
 * resolves to a user writes a row to that user's history.
 */
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Serilog;
using System.Text.Json;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.WireGuard;
using TmsApi.Models;

namespace TerminalManagementsystem.Controllers
{
    [Route("api")]
    [ApiController]
    public class TmsApiController : ControllerBase
    {
        /// <summary>
        /// The single context behind every lookup and every history write; because
        /// EintragNutzerHistorie calls SaveChangesAsync on it, any other pending change the context
        /// is tracking is committed at that point as well.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Taken from the MVC JSON options, so errors serialized into history text use the same
        /// settings the controller's response formatter uses.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions;
        /// <summary>
        /// Consulted before the credential check in GetAuthToken and told about each failure or
        /// success afterwards; it is keyed by the HttpContext and the user name exactly as decoded,
        /// which may be null.
        /// </summary>
        private readonly AuthFailureThrottle _authFailures;

        public IConfiguration _configuration { get; }

        /// <summary>
        /// Lifetime handed to JWT creation: a token from GetAuthToken is meant to expire after 180
        /// seconds, after which the client must call GetAuthToken again.
        /// </summary>
        private readonly int durationTokenValidityInSec = 180; //seconds

        //Berechtigungen werden über den Benutzer abgefragt
        private async Task<List<string>> GetBerechtigungen(string user)
        {
            // A MasterData instance is built per call over the same context, so rights are read
            // fresh each time and a withdrawn right takes effect on the next request.
            MasterData masterdata = new MasterData(_context);
            var berechtigungen = await masterdata.getGrantedFunctionList(user);

            return berechtigungen;
        }

        /// <summary>
        /// Suffixes joined to "Verbindung." in ProofVerbindungRecht; when all rights are demanded
        /// the user needs each of Verbindung.Read, Verbindung.Create, Verbindung.Change and
        /// Verbindung.Delete.
        /// </summary>
        private static readonly string[] VerbindungRechte = { "Read", "Create", "Change", "Delete" };
        /// <summary>
        /// Upper limit for the Count parameter of WireGuardConfig; 1000 is accepted, 1001 is
        /// rejected with APIUngueltigeAnzahlKonfigurationen.
        /// </summary>
        private readonly int maxWireGuardConfigCount = 1000;

        public TmsApiController(TMSContext context, IConfiguration configuration, IOptions<JsonOptions> jsonOptions, AuthFailureThrottle authFailures)
        {
            _context = context;
            _configuration = configuration;
            _jsonSerializerOptions = jsonOptions.Value.JsonSerializerOptions;
            _authFailures = authFailures;
        }

        /// <summary>
        /// Die Authentifizierungsinformation aus dem Headerfelf Authorization wird decodiert und wierd als Tupel aus User und Password zurückgegeben.
        /// </summary>
        private (string User, string Password) GetCredentials(string credentials)
        {
            try
            {
                // A missing Authorization header arrives here as null and falls straight through
                // to the (null, null) result.
                if (credentials != null)
                {
                    Encoding encoding = Encoding.UTF8;
                    // The first six characters, the length of the "Basic " scheme prefix, are
                    // skipped and the remainder is base64-decoded and read as UTF-8 text of the
                    // form user:password.
                    credentials = encoding.GetString(Convert.FromBase64String(credentials.Substring(6)));

                    // Splitting at the first colon lets the password itself contain colons:
                    // "user:pa:ss" yields user "user" and password "pa:ss"; text without any colon
                    // yields (null, null).
                    int separator = credentials.IndexOf(':');
                    if (separator < 0)
                        return (null, null);
                    string name = credentials.Substring(0, separator);
                    string password = credentials[(separator + 1)..];

                    return (name, password);
                }
            }
            catch (FormatException)
            {
                // Credentials are invalid
            }
            // Reached for a null header or for invalid base64 (FormatException); the caller then
            // carries on with both values null.
            return (null, null);
        }

        /// <summary>
        /// Der API Nutzer wird durch die Authentifizierung ermittelt und das Ergbnis der Funktion hat Folgendes zubrücklage:
        /// Error wenn ein Fehler aufgetreten ist und Nutzer=null ist 
        /// Eine Fehlernachricht im Tupel ist enthalten, wenn der Nutzer nicht existiert oder nicht aktiv ist
        /// oder das Passwort falsch ist
        /// </summary>
        [HttpGet("GetAuthToken")]
        public async Task<GetAuthTokenResponse> GetAuthTokenRequestAsync()
        {
            // error and token stay mutually exclusive: the token is only filled on the path where
            // no error was set.
            Error error = null;
            string token = null;
            var authorization = Request.Headers.Authorization;
            var (user, password) = GetCredentials(authorization);

            // The throttle is asked before the database is touched. A blocked client gets 429 with
            // Retry-After set to the window in whole seconds, truncated by the int cast (a window
            // of 90.5 seconds gives "90"), and the same body as a wrong password.
            if (_authFailures.IsBlocked(HttpContext, user))
            {
                Response.StatusCode = StatusCodes.Status429TooManyRequests;
                Response.Headers.RetryAfter = ((int)AuthFailureThrottle.Window.TotalSeconds).ToString();
                Log.Warning("TmsApiController => GetAuthToken throttled after repeated failures for {User}", user);

                return new GetAuthTokenResponse
                {
                    Error = new Error
                    {
                        Errorcode = TMSError.APINutzerAuthentifizierungFehlgeschlagen,
                        Errormessage = "Authentifizierung verweigert."
                    }
                };
            }

            // Exact match on the user name; if several rows matched, only the first returned is
            // used.
            Benutzer nutzer = await _context.Benutzer
                                    .Where(n => n.Benutzername == user)
                                    .FirstOrDefaultAsync();

            bool passwordOk = false;
            // A null or empty password is never checked, so it ends in the same failure as a wrong
            // one.
            if (nutzer != null && !string.IsNullOrEmpty(password))
            {
                // For users with TOTP enabled and a stored secret, the submitted password is
                // validated as a one-time code rather than against the hash; only the first
                // element of the validation tuple decides.
                if (nutzer.Totp && nutzer.Token != null)
                {
                    var totp = new TmsTotp(nutzer.Token);
                    passwordOk = totp.ValidateTOTP(password).Item1;
                }
                else
                {
                    // Otherwise the password is derived with the user's stored salt and the result
                    // compared as a string to the stored hash.
                    string hash = TerminalManagementsystem.Data.Password.getDerivedPassword(password, nutzer.Salt);
                    passwordOk = hash == nutzer.HashPw;
                }
            }

            // An unknown user, an empty password and a wrong password all end here with identical
            // responses and a recorded failure; no history row is written because the user may not
            // exist.
            if (!passwordOk)
            {
                _authFailures.RecordFailure(HttpContext, user);

                return new GetAuthTokenResponse
                {
                    Error = new Error
                    {
                        Errorcode = TMSError.APINutzerAuthentifizierungFehlgeschlagen,
                        Errormessage = "Authentifizierung verweigert."
                    }
                };
            }

            // Success is recorded as soon as the credentials match, even if the active or
            // permission check below then refuses the token.
            _authFailures.RecordSuccess(HttpContext, user);
            // An inactive user with correct credentials gets the same message as a wrong password,
            // but unlike that case a history row is written for it below.
            if (!nutzer.Aktiv)
            {
                error = new Error
                {
                    Errorcode = TMSError.APINutzerAuthentifizierungFehlgeschlagen,
                    Errormessage = "Authentifizierung verweigert."
                };
            }
            else
            {
                var berechtigungen = await GetBerechtigungen(nutzer.Benutzername);
                var berechtigungen2 = new List<string>()
                {
                    "API.Read",
                };
                // All demands every entry of the list, so adding, for example, "API.Write" to
                // berechtigungen2 would require both rights.
                if (!berechtigungen2.All(p => berechtigungen.Contains(p)))
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APINutzerAuthorisierungFehlgeschlagen,
                        Errormessage = "Authorisierung verweigert. Keine Berechtigung für die API-Nutzung."
                    };
                }
                else
                {
                    try
                    {
                        // Any exception while building the token becomes APIGetTokenFehlgeschlagen
                        // carrying the exception message, and no token is returned.
                        token = JWToken.CreateConfirmJWTForAPINutzer(nutzer, _configuration, durationTokenValidityInSec, "false");
                    }
                    catch (Exception ex)
                    {
                        error = new Error
                        {
                            Errorcode = TMSError.APIGetTokenFehlgeschlagen,
                            Errormessage = ex.Message
                        };
                    }
                }
            }

            // Every request with valid credentials writes exactly one history row: a success text,
            // or the serialized error for the inactive, missing-right or token-creation cases.
            if(error == null)
            {
                await EintragNutzerHistorie(nutzer.BenutzerId, "GetAuthToken: Erfolgreich");
            }
            else
            {
                await EintragNutzerHistorie(nutzer.BenutzerId, "GetAuthToken: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
            }

            GetAuthTokenResponse response = new GetAuthTokenResponse
            {
                Token = token,
                Error = error
            };

            return response;
        }

        /// <summary>
        /// Prüft die Authorization des API-Kunden
        /// Error wenn ein Fehler aufgetreten ist und Nutzer=null ist 
        /// </summary>
        private async Task<(Error error, Benutzer nutzer)> ProofAutorization(string? authorization)
        {
            // Returns the error and the user separately; the user can be non-null while an error
            // is set (inactive or missing right), so callers must check both.
            Error error = null;
            Benutzer? nutzer = null;
            // A request with no Authorization header ends here with
            // AuthorizationTokenNichtGefunden.
            if (authorization == null)
            {
               error = new Error
                {
                    Errorcode = TMSError.AuthorizationTokenNichtGefunden,
                    Errormessage = "Authorization-Token nicht gefunden."
                };
            }
            else
            {
                // Every occurrence of "Bearer " is removed, so a header "Bearer abc" leaves the
                // raw token "abc".
                authorization = authorization.Replace("Bearer ", "");
                // Any exception from token validation or from the user lookup becomes
                // APIAuthorizationTokenIstUngueltig carrying the exception message.
                try
                {
                    // Decode the token to get the principal
                    var claim = JWToken.ValidateConfirmJWT(authorization, _configuration);

                    //Nutzer ermitteln über "name" aus dem Token
                    nutzer = await _context.Benutzer
                       .Where(n => n.Benutzername == claim.Identity.Name)
                       .FirstOrDefaultAsync();
                    // The token can be valid while the user it names no longer exists in the
                    // database.
                    if (nutzer == null)
                    {
                        error = new Error
                        {
                            Errorcode = TMSError.APINutzerNichtGefunden,
                            Errormessage = "Kundennutzer nicht gefunden."
                        };
                    }
                    else
                    {
                        // Checked on every call, so deactivating a user refuses their still-valid
                        // token immediately rather than at expiry.
                        if (!nutzer.Aktiv)
                        {
                            error = new Error
                            {
                                Errorcode = TMSError.APINutzerAuthentifizierungFehlgeschlagen,
                                Errormessage = "Authentifizierung verweigert."
                            };
                        }
                        else
                        {
                            var berechtigungen = await GetBerechtigungen(nutzer.Benutzername);
                            // The same "API.Read" right demanded by GetAuthToken is required
                            // again, so removing it stops an issued token from working.
                            if (!berechtigungen.Contains("API.Read"))
                            {
                                error = new Error
                                {
                                    Errorcode = TMSError.APINutzerAuthorisierungFehlgeschlagen,
                                    Errormessage = "Authorisierung verweigert."
                                };

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIAuthorizationTokenIstUngueltig,
                        Errormessage = ex.Message
                    };
                }
            }
            return (error, nutzer);
        }

        /// <summary>
        /// Berechtigungsprüfung für Verbindung: Wenn alleRechte true ist, muss der Benutzer alle vier Verbindung-Rechte haben
        /// (Read, Create, Change, Delete) – verwendet für Endpunkte, die eine WireGuard-Konfiguration ausliefern.
        /// Sonst genügt "Verbindung Lesen".
        /// </summary>
        private async Task<Error> ProofVerbindungRecht(Benutzer nutzer, bool alleRechte)
        {
            // Runs after ProofAutorization has already confirmed "API.Read"; this adds the
            // connection rights on top of that.
            var berechtigungen = await GetBerechtigungen(nutzer.Benutzername);

            // Example: a user holding Verbindung.Read, Create and Change but not Delete passes
            // with alleRechte false and fails with alleRechte true.
            bool berechtigt = alleRechte
                ? VerbindungRechte.All(recht => berechtigungen.Contains("Verbindung." + recht))
                : berechtigungen.Contains("Verbindung.Read");

            if (!berechtigt)
            {
                return new Error
                {
                    Errorcode = TMSError.APIVerbindungsrechtFehlt,
                    Errormessage = alleRechte
                        ? "Authorisierung verweigert. Für diese Funktion sind alle Berechtigungen für \"Verbindung\" erforderlich."
                        : "Authorisierung verweigert. Für diese Funktion fehlt die Berechtigung \"Verbindung lesen\"."
                };
            }

            // Null means the user is permitted; callers treat any non-null result as the final
            // error.
            return null;
        }

        /// <summary>
        /// Rebuilds the stored JSON event result and hands it to Report.GetJsonReport with a header
        /// naming the event and its timestamp, formatted as day.month.year hour:minute.
        /// </summary>
        private string GetBericht(Ereignishistorie history)
        {
            var eventResult = JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson);
            var reportHeader = $"Ereignisbericht zum Ereignis \"{eventResult.Event.EventName}\" vom {eventResult.Event.EventTimeStamp:dd.MM.yyyy HH:mm}";
            string htmbody = Report.GetJsonReport(eventResult, reportHeader);
            return htmbody;
        }
        private async Task<Ereignishistorie> GetLastHistory(string Eventname)
        {
            // Only active actions with the exact name are considered; if several exist, the one
            // executed most recently is chosen.
            var ereignis = await _context.Ereignisaktion.Include(e => e.Ereignis)
                    .Where(e => e.Aktionsname == Eventname && e.Aktiv)
                    .OrderByDescending(e => e.LastExecution)
                    .FirstOrDefaultAsync();

            if (ereignis != null)
            {
                // All history rows of that action are loaded newest first by Timestamp and only
                // the first is returned.
                var history = await _context.Ereignishistorie.Include(h => h.Ereignisaktion).Where(h => h.EreignisaktionId == ereignis.EreignisaktionId)
                    .OrderByDescending(e => e.Timestamp).ToListAsync();

                if (history.Count > 0)
                {
                    return history[0];
                }
            }
            // Null covers both no active action with that name and an action with no history yet;
            // callers report both the same way.
            return null;
        }
        private async Task<string> ExecuteAction(string Eventname, string Aktivieren)
        {

            // Unlike GetLastHistory this lookup includes inactive actions, so an inactive action
            // can be switched on and triggered in one call.
            var ereignis = await _context.Ereignisaktion.Include(e => e.Ereignis).Where(e => e.Aktionsname == Eventname).OrderByDescending(e => e.LastExecution).FirstOrDefaultAsync();
            if (ereignis != null)
            {
                if (Aktivieren != null)
                {
                    // Aktivieren is compared case-insensitively: "TRUE" sets Aktiv, "False" clears
                    // it, and any other text such as "yes" leaves it unchanged.
                    ereignis.Aktiv = Aktivieren.ToLower() == "true" ? true : (Aktivieren.ToLower() == "false" ? false : ereignis.Aktiv);
                }

                // The action is not run here; an active action only has NextExecution set to the
                // current local time and is saved.
                if (ereignis.Aktiv)
                {
                    ereignis.NextExecution = DateTime.Now;

                    _context.Ereignisaktion.Update(ereignis);

                    await _context.SaveChangesAsync();

                    return "Die Ereignisaktion mit dem Namen=[" + Eventname + "] wird in Kürze ausgeführt!";
                }
                else
                {
                    // A change to Aktiv is not saved in this branch, but if the context tracks the
                    // loaded action, as EF Core does by default, the next SaveChangesAsync on it,
                    // such as the one in EintragNutzerHistorie, writes that change.
                    return "Die Ereignisaktion mit dem Namen=[" + Eventname + "] ist deaktiviert!";
                }
            }
            else
            {
                return "Keine aktive Ereignisaktion mit dem Namen=[" + Eventname + "] gefunden!";
            }
        }

        /// <summary>
        /// Saves right away, so every history entry costs its own SaveChangesAsync, and it also
        /// commits anything else pending on the context; it returns true whenever saving does not
        /// throw.
        /// </summary>
        private async Task<bool> EintragNutzerHistorie(int BenutzerId, string aktion, string Fehler = null)
        {
            Benutzerhistorie nutzerHistory = new Benutzerhistorie()
            {
                BenutzerId = BenutzerId,
                DatumZeit = DateTime.Now,
                Aktion = aktion,
                Fehler = Fehler
            };
            _context.Add(nutzerHistory);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Returns the stored result of the latest history entry of the named action. When
        /// authorization fails no history row is written, because no usable user is known at that
        /// point.
        /// </summary>
        [HttpGet("Event")]
        public async Task<GetEventResponse> Aktion(string Eventname)
        {
            var (error, nutzer) = await ProofAutorization(Request.Headers.Authorization);
            JSONEventResult eventResult = null;
            if (error == null && nutzer != null)
            {
                // Ereignisname im Request Body prüfen
                if (Eventname != null)
                {
                    var ereignishistory = await GetLastHistory(Eventname);
                    if (ereignishistory != null)
                    {
                        // The stored JSON is returned as it was saved; nothing is re-run or
                        // rechecked.
                        eventResult = JsonSerializer.Deserialize<JSONEventResult>(ereignishistory.EreignisergebnisInJson);
                    }
                    else
                    {
                        error = new Error
                        {
                            Errorcode = TMSError.APIKeinErgebnisGefunden,
                            Errormessage = "Keine aktive Ereignisaktion mit dem Namen=[" + Eventname + "] gefunden!"
                        };
                    }
                }
                else
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIKeinEreignisnameNichtGefunden,
                        Errormessage = "Es wurde kein Name für die Ereignisaktion angegeben!"
                    };
                }
                // Each authorized call writes one history row, either a success text with the
                // event name or the serialized error.
                if (error == null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET Event: Erfolgreich für Ereignisname=[" + Eventname + "]");
                }
                else
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET Event: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }
            // Event is null whenever Error is set.
            GetEventResponse response = new GetEventResponse
            {
                Event = eventResult,
                Error = error
            };

            return response;
        }

        /// <summary>
        /// Every outcome is sent as 200 OK: an Error object, the report string, or the fallback
        /// text, which is only reached when no error was set and GetBericht returned null.
        /// </summary>
        [HttpGet("Report")]
        public async Task<IActionResult> AktionReport(string Eventname)
        {
            var (error, nutzer) = await ProofAutorization(Request.Headers.Authorization);
            string report = null;
            if (error == null && nutzer != null)
            {
                // Ereignisname im Request Body prüfen
                if (Eventname != null)
                {
                    var ereignishistory = await GetLastHistory(Eventname);
                    if (ereignishistory != null)
                    {
                        // Builds the report from the same latest history entry that GET Event
                        // would return.
                        report = GetBericht(ereignishistory);
                    }
                    else
                    {
                        error = new Error
                        {
                            Errorcode = TMSError.APIReportKeinErgebnisGefunden,
                            Errormessage = "Keine aktive Ereignisaktion mit dem Namen=[" + Eventname + "] gefunden!"
                        };
                    }
                }
                else
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIReportKeinEreignisname,
                        Errormessage = "Es wurde kein Name für die Ereignisaktion angegeben!"
                    };
                }
                if (error == null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "Report API: Erfolgreich für Ereignisname=[" + Eventname + "]");
                }
                else
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET Report: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }
            if (error != null)
            {
                return Ok(error);
            }
            else
            {
                if (report != null)
                {
                    return Ok(report);
                }
            }
            return Ok("Nothing implemented");
        }

        /// <summary>
        /// Triggers or activates a named event action; Aktivieren is optional and is passed through
        /// to ExecuteAction unchanged.
        /// </summary>
        [HttpPost("Event")]
        public async Task<ExecEventResponse> ExecAktion(string Eventname, string Aktivieren)
        {
            var (error, nutzer) = await ProofAutorization(Request.Headers.Authorization);
            string result = null;
            if (error == null && nutzer != null)
            {
                if (Eventname != null)
                {
                    result = await ExecuteAction(Eventname, Aktivieren);
                    // The result message is logged as is, including the "deactivated" and "not
                    // found" texts, which this endpoint treats as results rather than errors.
                    await EintragNutzerHistorie(nutzer.BenutzerId, "PostEvent: " + result);
                }
                else
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIExecEventKeinEreignisname,
                        Errormessage = "Es wurde kein Name für die Ereignisaktion angegeben!"
                    };
                }
                // The only error possible at this point is the missing event name.
                if (error != null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "POST Event: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }

            ExecEventResponse response = new ExecEventResponse
            {
                Result = result,
                Error = error
            };

            return response;
        }

        /// <summary>
        /// Liefert die in der TMS definierten WireGuard-Schnittstellen.
        /// Standardmäßig nur aktive Schnittstellen; includeInactive=true liefert alle.
        /// </summary>
        private async Task<List<WireguardConfiguration>> GetWireGuardSchnittstellen(bool includeInactive)
        {
            // Cached names of the WireGuard interfaces currently running; only database rows
            // targeting "Kartenterminal" are matched against them.
            var aktiveTunnel = await WireGuardController.GetInterfacesCachedAsync();

            var schnittstellen = await _context.WireguardConfiguration
                                        .Where(w => w.Target == "Kartenterminal")
                                        .OrderBy(w => w.WireguardConfigurationId)
                                        .ToListAsync();

            // Names are matched ignoring case, running interfaces come first and ties are broken
            // by id. Example: ids 1 (down), 2 and 3 (up) give 2, 3, 1 with includeInactive and 2,
            // 3 without it.
            return schnittstellen.Where(w => includeInactive || aktiveTunnel.Contains(w.Name, StringComparer.OrdinalIgnoreCase))
                                 .OrderByDescending(w => aktiveTunnel.Contains(w.Name, StringComparer.OrdinalIgnoreCase))
                                 .ThenBy(w => w.WireguardConfigurationId)
                                 .ToList();
        }

        /// <summary>
        /// Liefert alle freien (nicht vergebenen) Konfigurationen einer WireGuard-Schnittstelle.
        /// Die Belegungen werden vorher anhand der Handshakes der Peers aktualisiert.
        /// </summary>
        private async Task<List<WireGuardKartenterminal>> GetFreieWireGuardKonfigurationen(WireguardConfiguration schnittstelle)
        {
            // Loads every peer configuration of the interface in id order; this order decides
            // which free configuration is handed out first.
            var konfigurationen = await _context.WireGuardKartenterminal
                                       .Where(k => k.WireguardConfigurationId == schnittstelle.WireguardConfigurationId)
                                       .OrderBy(k => k.WireGuardKartenterminalId)
                                       .ToListAsync();

            // With no configurations the interface dump is not fetched at all.
            if (konfigurationen.Count == 0)
                return konfigurationen;

            // The cached dump is parsed into handshakes keyed by allowed IP and compared with the
            // current Unix time in seconds to decide which configurations are in use.
            string dump = await WireGuardController.GetDumpCachedAsync(schnittstelle.Name);
            var handshakes = WireGuardController.ParsePeerHandshakesByAllowedIp(dump);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Saves only when the handshake pass reports more than zero changes; Taken is updated
            // only by this pass, never by handing a configuration out.
            if (WireGuardPeerBelegung.BelegenNachHandshake(konfigurationen, handshakes, now) > 0)
                await _context.SaveChangesAsync();

            // Freie Konfigurationen
            return konfigurationen.Where(k => !k.Taken).ToList();
        }

        /// <summary>
        /// Liefert alle (aktiven) WireGuard-Schnittstellen mit der Anzahl ihrer freien Konfigurationen.
        /// </summary>
        private async Task<List<WireGuardSubnet>> GetWireGuardSubnets(bool includeInactive)
        {
            // Interfaces without a subnet are skipped, and each remaining interface triggers a
            // handshake refresh that may save changes.
            List<WireGuardSubnet> subnets = new List<WireGuardSubnet>();
            var schnittstellen = await GetWireGuardSchnittstellen(includeInactive);
            foreach (var schnittstelle in schnittstellen)
            {
                if (schnittstelle.Subnet != null)
                {
                    var freie = await GetFreieWireGuardKonfigurationen(schnittstelle);
                    subnets.Add(new WireGuardSubnet
                    {
                        Subnet = schnittstelle.Subnet,
                        CountFreeConfigs = freie.Count
                    });
                }
            }
            return subnets;
        }

        /// <summary>
        /// Liefert alle (aktiven) WireGuard-Schnittstellen mit Name, IP-Adresse des Servers und Subnetz.
        /// </summary>
        private async Task<List<WireGuardInterface>> GetWireGuardInterfaces(bool includeInactive)
        {
            // Unlike GetWireGuardSubnets, interfaces with no subnet are included, and each still
            // gets its free count through a handshake refresh.
            List<WireGuardInterface> interfaces = new List<WireGuardInterface>();
            var schnittstellen = await GetWireGuardSchnittstellen(includeInactive);
            foreach (var schnittstelle in schnittstellen)
            {
                // ServerAddress comes from the interface's configured address in CIDR form via
                // Network.GetIpAddressFromCidr.
                interfaces.Add(new WireGuardInterface
                {
                    Name = schnittstelle.Name,
                    ServerAddress = Network.GetIpAddressFromCidr(schnittstelle.Details.Address),
                    Subnet = schnittstelle.Subnet,
                    CountFreeConfigs = (await GetFreieWireGuardKonfigurationen(schnittstelle)).Count
                });
            }
            return interfaces;
        }

        /// <summary>
        /// Liefert die ersten freien WireGuard-Konfigurationen eines Subnetzes (Anzahl = anzahl).
        /// </summary>
        private async Task<(Error error, List<WireGuardConfig> config)> GetNextFreeWireGuardConfigs(string subnet, int anzahl, bool includeInactive)
        {
            // Collects at most anzahl configurations across every interface that has the requested
            // subnet.
            List<WireGuardConfig> list = new List<WireGuardConfig>();

            var schnittstellen = await GetWireGuardSchnittstellen(includeInactive);
            // Subnets are compared as exact strings, so a differently written but equal network
            // does not match; several interfaces may share one subnet.
            var schnittstelle = schnittstellen.Where(s => s.Subnet == subnet).ToList();

            // No matching interface gives APIKeineFreieWireGuardKonfiguration, with "aktive" in
            // the message unless inactive interfaces were allowed.
            if (schnittstelle.Count == 0)
            {
                return (new Error
                {
                    Errorcode = TMSError.APIKeineFreieWireGuardKonfiguration,
                    Errormessage = $"Für das Subnetz [{subnet}] existiert keine {(includeInactive ? "" : "aktive ")}WireGuard-Schnittstelle!"
                }, list);
            }

            string serverAddress;
            // Interfaces are walked in the order GetWireGuardSchnittstellen returned, running ones
            // first. Example: anzahl 3 with interface A having 2 free and B having 5 gives both
            // from A and one from B, then stops.
            foreach (var si in schnittstelle)
            {
                serverAddress = Network.GetIpAddressFromCidr(si.Details.Address);
                // Freie Konfigurationen der Schnittstelle
                var freieKonfigurationenInSchnittstelle = await GetFreieWireGuardKonfigurationen(si);
                var liste = freieKonfigurationenInSchnittstelle.ToList();
                // Alle freien Konfigurationen einsammeln
                foreach (var konfig in liste)
                {
                    if (list.Count >= anzahl)
                        break;

                    list.Add(new WireGuardConfig
                    {
                        Name = konfig.Name,
                        ServerAddress = serverAddress,
                        Subnet = subnet,
                        File = konfig.RawConfigContent
                    });
                }

                if (list.Count >= anzahl)
                    break;

                serverAddress = null;
            }

            // Matching interfaces that have nothing free give a different code,
            // APIKeineFreieWireGuardKonfigurationVorhanden; a partial list counts as success.
            if (list.Count == 0)
            {
                return (new Error
                {
                    Errorcode = TMSError.APIKeineFreieWireGuardKonfigurationVorhanden,
                    Errormessage = "Für das Subnetz [" + subnet + "] ist keine freie WireGuard-Konfiguration vorhanden!"
                }, list);
            }
            else
            {
                return (null, list);
            }
        }

        /// <summary>
        /// Used when Count is missing or blank, so a plain request returns one configuration.
        /// </summary>
        private const int DefaultWireGuardConfigCount = 1;

        /// <summary>
        /// Liefert die ersten freie WireGuard-Konfigurationen eines Subnetzes (Anzahl = Count).
        /// </summary>
        [HttpGet("WireGuardConfig")]
        public async Task<WireGuardResponse> WireGuardConfig(string Subnet, string? Count, bool IncludeInactive = false)
        {
            // Needs a valid token plus all four connection rights before Subnet and Count are
            // validated; a rights failure is logged and skips the rest.
            var (error, nutzer) = await ProofAutorization(Request.Headers.Authorization);
            WireGuardResult result = null;
            if (error == null && nutzer != null)
            {
                // WireGuard-Konfigurationen liefern nur, wenn der Benutzer alle Verbindung-Rechte hat
                error = await ProofVerbindungRecht(nutzer, alleRechte: true);
                if (error != null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET WireGuardConfig: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }
            if (error == null && nutzer != null)
            {
                int anzahl = DefaultWireGuardConfigCount;
                bool countOk = true;
                if (!string.IsNullOrWhiteSpace(Count))
                {
                    // Count arrives as a string, so malformed values reach this check: " 5 "
                    // passes after trimming, while "0", "1001" and "abc" fail.
                    countOk = int.TryParse(Count.Trim(), out anzahl) && anzahl >= 1 && anzahl <= maxWireGuardConfigCount;
                }

                // Subnet im Request Body prüfen
                if (string.IsNullOrWhiteSpace(Subnet) || !Network.IsCIDR(Subnet))
                {
                    // The subnet is validated first, so a request with both a bad subnet and a bad
                    // count reports only the subnet error.
                    error = new Error
                    {
                        Errorcode = TMSError.APIKeinSubnetz,
                        Errormessage = "Es wurde kein gültiges Subnetz angegeben!"
                    };
                }
				else if (!countOk)
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIUngueltigeAnzahlKonfigurationen,
                        Errormessage = $"Ungültige Anzahl [{Count}]. Erlaubt sind 1 bis {maxWireGuardConfigCount}."
                    };
                }
                else
                {
                    try
                    {
                        var (errorConfig, list) = await GetNextFreeWireGuardConfigs(Subnet, anzahl, IncludeInactive);
                        error = errorConfig;
                        // Fewer configurations than requested are returned without an error; the
                        // history row records how many were delivered against how many were asked
                        // for, plus the first name.
                        if (list.Count > 0)
                        {
                            result = new WireGuardResult
                            {
                                Config = list
                            };
                            await EintragNutzerHistorie(nutzer.BenutzerId, $"GET WireGuardConfig: {list.Count} freie Konfiguration(en) für Subnetz=[{Subnet}] geliefert, angefordert {anzahl}, erste [{list[0].Name}]");
                        }
                    }
                    catch (Exception ex)
                    {
                        error = new Error
                        {
                            Errorcode = TMSError.APIFehlerInWireGuardKonfiguration,
                            Errormessage = ex.Message
                        };
                    }
                }
                // Any error from the lookup, the validation or an exception adds its own history
                // row.
                if (error != null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET WireGuardConfig: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }
            // WireGuard is never null in the response; it holds an empty result whenever no
            // configuration was delivered.
            WireGuardResponse response = new WireGuardResponse
            {
                WireGuard = result ?? new WireGuardResult(),
                Error = error
            };

            return response;
        }

        /// <summary>
        /// Liefert alle WireGuard-Schnittstellen und ihre freie Konfigurationen
        /// </summary>
        [HttpGet("WireGuardSubnets")]
        public async Task<WireGuardResponse> WireGuardSubnets(bool IncludeInactive = false)
        {
            // Requires only "Verbindung.Read", since no configuration content is returned, just
            // subnets and their free counts.
            var (error, nutzer) = await ProofAutorization(Request.Headers.Authorization);
            List<WireGuardSubnet> subnets = null;
            if (error == null && nutzer != null)
            {
                error = await ProofVerbindungRecht(nutzer, alleRechte: false);
                if (error != null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET WireGuardSubnets: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }
            if (error == null && nutzer != null)
            {
                try
                {
                    subnets = await GetWireGuardSubnets(IncludeInactive);
                    // A successful call logs the number of subnets and whether inactive interfaces
                    // were included.
                    await EintragNutzerHistorie(nutzer.BenutzerId, $"GET WireGuardSubnets: Erfolgreich, {subnets.Count} Subnetze, IncludeInactive={IncludeInactive}");
                }
                catch (Exception ex)
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIWireGuardSubnetzeNichtGefunden,
                        Errormessage = ex.Message
                    };
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET WireGuardSubnets: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }

            // Subnets stays null when authorization, the rights check or the lookup failed.
            WireGuardResponse response = new WireGuardResponse
            {
                WireGuard = new WireGuardResult
                {
                    Subnets = subnets
                },
                Error = error
            };

            return response;
        }

        /// <summary>
        /// Liefert alle WireGuard-Schnittstellen (Name, Adresse des Servers, Subnetz und Anzahl freier Konfigurationen)
        /// </summary>
        [HttpGet("WireGuardInterfaces")]
        public async Task<WireGuardResponse> WireGuardInterfaces(bool IncludeInactive = false)
        {
            // Same flow as WireGuardSubnets, but it reports every interface with its server
            // address, including ones without a subnet.
            var (error, nutzer) = await ProofAutorization(Request.Headers.Authorization);
            List<WireGuardInterface> interfaces = null;
            if (error == null && nutzer != null)
            {
                error = await ProofVerbindungRecht(nutzer, alleRechte: false);
                if (error != null)
                {
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET WireGuardInterfaces: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }
            if (error == null && nutzer != null)
            {
                try
                {
                    interfaces = await GetWireGuardInterfaces(IncludeInactive);
                    await EintragNutzerHistorie(nutzer.BenutzerId, $"GET WireGuardInterfaces: Erfolgreich, {interfaces.Count} Schnittstellen, IncludeInactive={IncludeInactive}");
                }
                catch (Exception ex)
                {
                    error = new Error
                    {
                        Errorcode = TMSError.APIWireGuardSchnittstellenNichtGefunden,
                        Errormessage = ex.Message
                    };
                    await EintragNutzerHistorie(nutzer.BenutzerId, "GET WireGuardInterfaces: " + JsonSerializer.Serialize(error, _jsonSerializerOptions));
                }
            }

            // Interfaces stays null when authorization, the rights check or the lookup failed.
            WireGuardResponse response = new WireGuardResponse
            {
                WireGuard = new WireGuardResult
                {
                    Interfaces = interfaces
                },
                Error = error
            };

            return response;
        }
    }
}
