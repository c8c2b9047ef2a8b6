/*
 * Drives the REST management interface of a card-terminal connector over HTTPS on port 8500. Each
 * public async method builds a URL under rest/mgmt, sends one request through a shared HttpClient,
 * and returns either success as a bool or the raw HTTP status as an int. CreateClient must run
 * first, and BenutzerAnmelden must succeed before the protected calls, because it places the
 * bearer token on the client's default headers. Results are not returned directly: they are cached
 * in private fields that the matching Get methods read later. Failures go through SetReasonPhrase,
 * which feeds GetReasonPhrase and getPasswordChange, while confirmation-based calls keep a token
 * for a repeat call.
 */
using APISecunetConnector.APIModel;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SecunetConnectorAPI.CAPIControllers
{
    /// <summary>
    /// Diese CAPIBibliothek beinhaltet die Schnittstelle des API - Moduls
    /// </summary>
    public class CAPIBibliothekSecunet
    {
        /// <summary>
        /// Base URL ending in a slash, fixed once by the constructor. Every request appends a path
        /// that starts with "rest/" directly to it, so no method adds another slash.
        /// </summary>
        private string _urlConnector;
        /// <summary>
        /// Bearer token with its "Bearer " prefix already removed. Only the two login methods set
        /// it, and each also copies it into the client's default Authorization header.
        /// </summary>
        private string _token = null!;
        /// <summary>
        /// Formatted text of the last recorded failure. Only SetReasonPhrase fills it and only
        /// ResetReasonPhrase clears it, so a later successful call leaves an earlier failure's text
        /// in place.
        /// </summary>
        private string _reasonPhrase = null!;
        /// <summary>
        /// Status of the last response that went through SetReasonPhrase. Successful responses, 300
        /// answers and the handled 404 and 418 cases never update it, and getPasswordChange relies
        /// on exactly that.
        /// </summary>
        private HttpStatusCode _statusCode;
        private CAPIClientSystemAnbindung _clientSystemAnbindung = null!;
        private CAPIInfomodell _infomodell = null!;
        private CAPIInfomodellBackup _infomodellBackup = null!;
        private List<CAPIAufrufkontextMapping>? _aufrufkontexteMapping = null!;
        /// <summary>
        /// Single cached Mandant shared by create, update, read and delete. It holds whichever
        /// Mandant was touched last, whatever its id.
        /// </summary>
        private CAPIMandant _mandant = null!;
        private List<CAPIMandant> _mandanten = null!;
        private CAPIClientsystem _clientsystem = null!;
        private List<CAPIClientsystem> _clientsysteme = null!;
        private CAPIArbeitsplatz _arbeitsplatz = null!;
        private List<CAPIArbeitsplatz> _arbeitsplaetze = null!;
        /// <summary>
        /// Token from the most recent 300 (Ambiguous) answer of any confirmation-based call.
        /// Callers fetch it with GetConfirmationToken and pass it back to repeat the same
        /// operation.
        /// </summary>
        private string _confirmation = null!;
        /// <summary>
        /// Written by KartenterminalLesen, KartenterminalLesenGepairt and a 418 answer of
        /// SystemBackupEinspielen, so GetKartenterminals returns whichever of these filled it last.
        /// </summary>
        private List<CAPIKartenterminal>? _kartenterminals;
        /// <summary>
        /// Body stream of the last successful download or backup export. Each such call replaces
        /// it, and deleting a client-system certificate sets it to null.
        /// </summary>
        private Stream _downloadstream = null!;
        /// <summary>
        /// Null until CreateClient runs, and every method dereferences it with the null-forgiving
        /// operator, so a request made before CreateClient throws NullReferenceException. Its
        /// default headers carry over from one call to the next.
        /// </summary>
        private System.Net.Http.HttpClient? _client;
        private CAPIOnlineAnbindung _onlineanbindung = null!;
        /// <summary>
        /// Event count from the last ProtokollSuchen that succeeded or got 404; it starts at 0.
        /// </summary>
        private long _anzahlEvents = 0;
        private string _PinStatus = null!;
        private CAPIKonnektorVersion _konnektorVersion = null!;
        private CAPIConnectorStatus _ConnectorStatus = null!;
        private CAPINetzwerkAllgemeinKonfiguration _ConnectorNetzwerkEinstellungen = null!;
        private List<CAPIKarte> _kartenListe = null!;
        private List<CAPILogEntry> _logEntries = null!;
        private List<CAPIFeature> _ConnectorFeatureList = null!;
        private CAPIKsrInfo _ksrInfo = null!;
        /// <summary>
        /// Optional certificate to compare against the server's. When it is set, CreateClient's
        /// validation callback accepts only a server certificate with the same hash string.
        /// </summary>
        private X509Certificate2? _ConnectorCertificate;
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public CAPIBibliothekSecunet(string IPAddress, X509Certificate2? certificate = null)
        {
            _urlConnector = "https://" + IPAddress + ":8500/";
            _ConnectorCertificate = certificate;
        }

        /// <summary>
        /// Erzeugt den HTTP-Client.
        /// </summary>
        public void CreateClient(int timeout = 10000)
        {
            // A fresh handler is built on every call, and its certificate callback reads
            // _ConnectorCertificate each time it runs rather than copying it.
            HttpClientHandler handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback =
            (message, cert, chain, sslPolicyErrors) =>
            {
                // With a certificate given, the server certificate's hash string must equal it
                // exactly. Without one, the callback returns true before sslPolicyErrors is ever
                // looked at.
                if (_ConnectorCertificate != null)
                {
                    if (cert.GetCertHashString() == _ConnectorCertificate.GetCertHashString()) return true;
                }
                else return true;
                // Reached only when a certificate was given and the hashes differ, which makes the
                // TLS handshake, and therefore the request, fail.
                return false;
            };

            // Calling CreateClient again replaces the client and drops its Authorization header,
            // so BenutzerAnmelden has to run again before protected calls.
            _client = new System.Net.Http.HttpClient(handler);
            // timeout is in milliseconds: the default 10000 allows 10 seconds per request, after
            // which HttpClient cancels the request with TaskCanceledException.
            _client.Timeout = TimeSpan.FromMilliseconds(timeout);
            // Accept: application/json is set only here. The certificate download methods remove
            // it from this same client, and nothing adds it back until CreateClient runs again.
            _client.DefaultRequestHeaders.Add("Accept", "application/json");
        }

        /// <summary>
        /// Returns the token stored by the last successful login or renewal, without its Bearer
        /// prefix, or null if neither has succeeded.
        /// </summary>
        public string GetJWT()
        {
            return _token;
        }

        /// <summary>
        /// Only the text is cleared; _statusCode keeps its value, so getPasswordChange still
        /// answers for the last recorded failure.
        /// </summary>
        public void ResetReasonPhrase()
        {
            _reasonPhrase = null!;
        }

        // Ergebnis formatieren
        private string FormatHtmlText(string text, int weite, string indent, string crlf)
        {
            // The text is split on the break marker and each piece is rebuilt with extra markers,
            // so the result ends with a marker. Empty text gives one empty piece and therefore
            // exactly one marker.
            string[] lines = text.Split(crlf);
            string newtext = "";
            foreach (string line in lines)
            {
                string innertext = "";
                int w = weite;
                // A line containing the indent string gets extra width to make up for its markup.
                // With weite 200 and the 18-character indent of three &nbsp;, w becomes 200 + 18 -
                // 1 = 217.
                if (line.Contains(indent)) w = weite + indent.Length - 1;
                // Counting from 1 makes i % w reach zero right after every w characters. A
                // 450-character line without indent gets markers after characters 200 and 400.
                for (int i = 1; i <= line.Length; i++)
                {
                    innertext = innertext + line[i - 1];
                    if (i % w == 0) innertext = innertext + crlf;
                }

                // Each line is closed with its own marker, restoring the break that Split removed,
                // the last line included.
                newtext = newtext + innertext + crlf;
            }

            return newtext;
        }

        /// <summary>
        /// Pretty-prints a body as HTML, using runs of &amp;nbsp; as indentation and &lt;br/&gt; as
        /// line breaks. It never parses JSON, so any text, valid or not, is restyled character by
        /// character, and null is treated as empty.
        /// </summary>
        private string FormatJson(string json, string indent = "&nbsp;&nbsp;&nbsp;", string crlf = "<br/>")
        {
            // These counters are captured and changed by the query below while it runs. The result
            // therefore depends on enumerating it exactly once and in order, which string.Concat
            // does.
            int indentation = 0;
            // quoteCount is read before it is incremented, so an opening quote still counts as
            // unquoted and its closing partner as quoted. Only the characters between the two are
            // protected from reformatting.
            int quoteCount = 0;
            // The character after a backslash is marked as escaped: the backslash reads 0 and
            // raises the count to 1, and the next character reads 1 and lowers it back. An escaped
            // quote inside a string therefore does not toggle the quote state.
            int escapeCount = 0;

            // Each character is replaced by the first rule that applies. An unquoted colon becomes
            // ": ", and unquoted whitespace is dropped. An unquoted comma is followed by a break
            // plus the current indent. An unquoted { or [ is followed by a break plus one more
            // indent level, and an unquoted } or ] is preceded by a break at one level less. Every
            // other character passes through unchanged.
            var indentedText = from ch in json ?? string.Empty
                               let escaped = (ch == '\\' ? escapeCount++ : escapeCount > 0 ? escapeCount-- : escapeCount) > 0
                               let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
                               let unquoted = quotes % 2 == 0
                               let colon = ch == ':' && unquoted ? ": " : null
                               let nospace = char.IsWhiteSpace(ch) && unquoted ? string.Empty : null
                               let lineBreak = ch == ',' && unquoted ? ch + crlf + string.Concat(Enumerable.Repeat(indent, indentation)) : null
                               let openChar = (ch == '{' || ch == '[') && unquoted ? ch + crlf + string.Concat(Enumerable.Repeat(indent, ++indentation)) : ch.ToString()
                               let closeChar = (ch == '}' || ch == ']') && unquoted ? crlf + string.Concat(Enumerable.Repeat(indent, --indentation)) + ch : ch.ToString()
                               select colon ?? nospace ?? lineBreak ?? (
                                   openChar.Length > 1 ? openChar : closeChar
                               );

            // Traced example: {"a":1} becomes {<br/>&nbsp;&nbsp;&nbsp;"a": 1<br/>}. FormatHtmlText
            // then wraps pieces longer than 200 characters and closes each piece with a marker,
            // adding a final <br/>.
            return FormatHtmlText(string.Concat(indentedText), 200, indent, crlf);
        }

        //Ergebnis speichern
        private async Task SetReasonPhrase(HttpResponseMessage response)
        {
            // The status is saved before the body is read, so getPasswordChange reflects this
            // failure even if reading or formatting the body throws afterwards.
            _statusCode = response.StatusCode;
            string responseMsg = await response.Content.ReadAsStringAsync();
            if (responseMsg != null && responseMsg.Length > 0)
            {
                // Only a body that starts with exactly "<html>" (ordinal comparison) is parsed as
                // XML and re-serialised with XElement's indentation. Markup that is not
                // well-formed XML makes XElement.Parse throw out of the calling method. Every
                // other non-empty body goes through FormatJson.
                if (responseMsg.StartsWith("<html>", StringComparison.Ordinal))
                {
                    XElement elem = XElement.Parse(responseMsg);
                    responseMsg = elem.ToString().Trim();
                }
                else
                {
                    responseMsg = FormatJson(responseMsg);
                }
            }
            // Example: a 403 with reason Forbidden and body {"a":1} stores "403: Forbidden
            // {<br/>&nbsp;&nbsp;&nbsp;"a": 1<br/>}<br/>". An empty body leaves the text ending in
            // a space after the reason.
            string updatestring = (int)response.StatusCode + ": " + response.ReasonPhrase + " " + responseMsg;
            _reasonPhrase = updatestring;
        }

        // HTML-String als Text zurückgeben
        private static string HTMLToText(string HTMLCode)
        {
            // Remove new lines since they are not visible in HTML
            HTMLCode = HTMLCode.Replace("\n", " ");

            // Remove tab spaces
            HTMLCode = HTMLCode.Replace("\t", " ");

            // Remove multiple white spaces from HTML
            HTMLCode = Regex.Replace(HTMLCode, @"\s+", " ");

            // Remove HEAD tag
            HTMLCode = Regex.Replace(HTMLCode, @"<head.*?</head>", "",
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Remove any JavaScript
            HTMLCode = Regex.Replace(HTMLCode, @"<script.*?</script>", "",
              RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Replace special characters like &, <, >, " etc.
            StringBuilder sbHTML = new StringBuilder(HTMLCode);
            // OldWords and NewWords are parallel arrays matched by index, so they must keep the
            // same length and order. Whitespace was collapsed before this step, so the three
            // &nbsp; of a FormatJson indent survive as three spaces.
            string[] OldWords =
            {"&nbsp;", "&amp;", "&quot;", "&lt;",
       "&gt;", "&reg;", "&copy;", "&bull;", "&trade;","&#39;"};
            string[] NewWords = { " ", "&", "\"", "<", ">", "®", "©", "•", "™", "'" };
            for (int i = 0; i < OldWords.Length; i++)
            {
                // The replacements run in array order over the whole text, one word at a time.
                sbHTML.Replace(OldWords[i], NewWords[i]);
            }

            // Insert new lines where needed
            sbHTML.Replace("<br>", "\n<br>");
            // Only "<br>" and "<br " gain a newline. The "<br/>" written by FormatJson matches
            // neither and is removed with the other tags, so "{<br/>&nbsp;&nbsp;&nbsp;"a":
            // 1<br/>}<br/>" ends up as "{   "a": 1}".
            sbHTML.Replace("<br ", "\n<br ");
            sbHTML.Replace("<p ", "\n<p ");

            // Finally, remove all HTML tags and return plain text
            return Regex.Replace(
              sbHTML.ToString(), @"<[^>]*>", "");
        }

        /// <summary>
        /// Gibt die ReasonPhrase zurück, ist die Operation fehlgeschlagen, dann enthält sie den Grund für den Fehlschlag.
        /// </summary>
        public string GetReasonPhrase(bool asText = false)
        {
            // Returns null when no failure has been recorded since construction or the last
            // ResetReasonPhrase. With asText the stored HTML-style text goes through HTMLToText
            // first.
            if (_reasonPhrase != null)
            {
                if (!asText) return _reasonPhrase;
                else return HTMLToText(_reasonPhrase);
            }
            return null!;
        }

        /// <summary>
        /// Prüft ob das Passwort abgelaufen ist.
        /// </summary>
        public bool getPasswordChange()
        {
            // Only the last recorded failure counts, because _statusCode is set only in
            // SetReasonPhrase. After a 403 this stays true through later successful calls, until
            // another failure records a different status.
            return _statusCode == HttpStatusCode.Forbidden;
        }

        /// <summary>
        /// Benutzer anmelden
        /// </summary>
        /// <param name="username">Benutzername</param>
        /// <param name="password">Passwort des Benutzers</param>
        /// <param name="newPassword">Neues Passwort ist notwendig? null ist nicht notwendig</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> BenutzerAnmelden(string username, string password, string? newPassword = null)
        {
            // The credentials and the optional new password travel together in one JSON body
            // posted to the login path.
            CAPIAnmeldedaten anmeldedaten = new CAPIAnmeldedaten { username = username, password = password, newPassword = newPassword };

            string url = _urlConnector + "rest/mgmt/ak/konten/login";
            var response = await _client!.PostAsJsonAsync(url, anmeldedaten);
            if (response.IsSuccessStatusCode)
            {
                // The token comes from the Authorization response header. For "Bearer abc.def" the
                // first value minus its seven-character prefix gives "abc.def". If a successful
                // response lacks that header, values is null and First throws.
                IEnumerable<string> values = response.Headers.Where(h => h.Key == "Authorization").Select(h => h.Value).FirstOrDefault()!;
                _token = values.First().Substring("Bearer ".Length);
                // As a default header, the token goes with every later request on this client
                // until a renewal or a new client replaces it.
                this._client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", _token);
                return true;
            }
            else
            {
                await SetReasonPhrase(response);
            }

            // A failed login returns true only for status 403, so true means either "logged in" or
            // "password change required". Callers tell the two apart with getPasswordChange, which
            // is accurate here because this failure has just set _statusCode.
            return getPasswordChange();
        }

        /// <summary>
        /// JWT erneuern
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> BenutzerAnmeldenErneuern()
        {
            string url = _urlConnector + "rest/mgmt/ak/konten/erneuere-login";
            // The renewal has no body and authenticates with the token already in the default
            // Authorization header. On success the new token replaces both _token and that header,
            // just as in BenutzerAnmelden.
            HttpResponseMessage response = await _client!.PostAsync(url, null);

            if (response.IsSuccessStatusCode)
            {
                IEnumerable<string> values = response.Headers.Where(h => h.Key == "Authorization").Select(h => h.Value).FirstOrDefault()!;
                _token = values.First().Substring("Bearer ".Length);
                this._client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", _token);
            }
            else
            {
                await SetReasonPhrase(response);
            }

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die geladenen ClientSystemAnbindungsEinstellungen zurück.
        /// </summary>
        public CAPIClientSystemAnbindung GetClientSystemAnbindung()
        {
            // Returns the settings from the last successful read or update, or null before either
            // has succeeded.
            return _clientSystemAnbindung;
        }

        /// <summary>
        /// Ruft die aktuellen ClientsystemAnbindungsEinstellungen ab.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ClientsystemAnbindungEinstellungenLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/clientsystem-anbindung/einstellungen";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The deserialised settings replace the cache only on success. After a failure the
                // value from the previous successful call stays in place.
                CAPIClientSystemAnbindung clientsystemanbindung = await response.Content.ReadFromJsonAsync<CAPIClientSystemAnbindung>();
                _clientSystemAnbindung = clientsystemanbindung;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die relevanten ConfirmationParameter zurück.
        /// </summary>
        public string GetConfirmationToken()
        {
            // Holds the token from the most recent 300 answer of any confirmation-based call, so
            // it must be read after the call that returned 300 and before another such call
            // overwrites it.
            return _confirmation;
        }

        /// <summary>
        /// Aktualisiert die ClientsystemAnbindungsEinstellungen.
        /// </summary>
        /// <returns>StatusCode</returns>
        public async Task<int> ClientsystemAnbindungEinstellungenAktualisieren(string? confirmation, CAPIClientSystemAnbindung clientSystemAnbindung)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/clientsystem-anbindung/einstellungen";
            // A null confirmation sends the first, unconfirmed request. A given token is appended
            // to the query as received, with no escaping.
            if (confirmation != null) url = url + "?confirmation=" + confirmation;
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, clientSystemAnbindung);
            if (response.IsSuccessStatusCode)
            {
                // The cache takes the object that was sent, not a fresh copy read back from the
                // device.
                _clientSystemAnbindung = clientSystemAnbindung;
            }
            else if (response.StatusCode == HttpStatusCode.Ambiguous)
            {
                // A 300 (Ambiguous) answer carries a confirmation token in its body. It is kept
                // for GetConfirmationToken and not treated as an error, so _reasonPhrase stays
                // untouched.
                CAPITokenResult tokenResult = await response.Content.ReadFromJsonAsync<CAPITokenResult>();
                _confirmation = tokenResult.confirmationToken;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            // Returning the raw code lets callers branch: 300 means repeat with
            // GetConfirmationToken, a 2xx means done, and anything else has a reason phrase.
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Der Konnektor startet neu. Dies kann einige Zeit in Anspruch nehmen. Ist der Neustart abgeschlossen, verfügt der Konnektor über eine initiale Installationskonfiguration, die alle Konnektor-Dienste an-/abschaltet. Das end-2-end-Protokoll wird dann über die absolut minimale Konfiguration ohne TLS durchgeführt.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> SystemNeuStart()
        {
            string url = _urlConnector + "rest/mgmt/nk/system";
            // A POST without body to the system path. Only the acknowledgement is checked; nothing
            // here waits for the restart itself to finish.
            HttpResponseMessage response = await _client!.PostAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die KonnektorVersion zurück.
        /// </summary>
        public CAPIKonnektorVersion getKonnektorVersion()
        {
            // Returns the version from the last successful StatusVersion, or null before that.
            return _konnektorVersion;
        }

        /// <summary>
        /// Ruft die aktuell installierte Version des Konnektors ab.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> StatusVersion()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/status/version";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The deserialised version replaces the cache only on success.
                CAPIKonnektorVersion konnektorVersion = await response.Content.ReadFromJsonAsync<CAPIKonnektorVersion>();
                _konnektorVersion = konnektorVersion;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Lädt das Zertifikat des Konnektors herunter.
        /// </summary>
        public async Task<bool> KonnektorZertifikatDownload()
        {
            string url = _urlConnector + $"rest/mgmt/ak/dienste/zertifikate/konnektor-cer";
            // Removing Accept stops the request from asking for JSON. The removal persists on the
            // shared client, so later requests also go out without that header until CreateClient
            // runs again.
            _client!.DefaultRequestHeaders.Remove("Accept");
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The stream comes straight from the response content and is kept for
                // GetDownloadstream. Any earlier download stream is replaced.
                _downloadstream = await response.Content.ReadAsStreamAsync();
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Liest das Zertifikat anhand des angegebenen Chiffrierungstyps aus.
        /// </summary>
        public async Task<bool> KonnektorSoftwareZertifikatDownload(string crypttype = "RSA")
        {
            // crypttype becomes the last path segment as given; the default gives
            // .../server-zertifikat/certificate/RSA.
            string url = _urlConnector + $"rest/mgmt/ak/dienste/clientsystem-anbindung/server-zertifikat/certificate/" + crypttype;
            _client!.DefaultRequestHeaders.Remove("Accept");
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                _downloadstream = await response.Content.ReadAsStreamAsync();
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Legt ein Softwarezertifikat an.
        /// </summary>
        public async Task<bool> KonnektorSoftwareZertifikatAnlegen(CAPIServerCertificate serverCertificate)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/clientsystem-anbindung/server-zertifikat";
            // Posts the certificate description as JSON. Nothing from the answer is cached; only
            // success or failure is reported.
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, serverCertificate);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt das Infomodell zurück.
        /// </summary>
        public CAPIInfomodell GetInfomodell()
        {
            // Returns the info model from the last successful InfomodellLesen, or null before
            // that.
            return _infomodell;
        }

        /// <summary>
        /// Liest das Infomodell aus.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> InfomodellLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/info";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The deserialised info model replaces the cache only on success.
                CAPIInfomodell infomodell = await response.Content.ReadFromJsonAsync<CAPIInfomodell>();
                _infomodell = infomodell;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt das exportierte Infomodell zurück.
        /// </summary>
        public CAPIInfomodellBackup GetInfomodellBackup()
        {
            // Returns the backup from the last successful export or import, or null before either.
            return _infomodellBackup;
        }

        /// <summary>
        /// Exportiert das Infomodell.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> InfomodellExportieren()
        {
            string url = _urlConnector + "rest/mgmt/ak/info/backup";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The exported backup object is kept so it can later be handed unchanged to
                // InfomodellImportieren.
                CAPIInfomodellBackup infomodellBackup = await response.Content.ReadFromJsonAsync<CAPIInfomodellBackup>();
                _infomodellBackup = infomodellBackup;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Importiert das Infomodell.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> InfomodellImportieren(CAPIInfomodellBackup infomodellBackup)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/backup";
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, infomodellBackup);
            if (response.IsSuccessStatusCode)
            {
                // The import answer is itself deserialised as a backup, and that returned copy,
                // not the argument, replaces _infomodellBackup.
                CAPIInfomodellBackup infomodellBackupNew = await response.Content.ReadFromJsonAsync<CAPIInfomodellBackup>();
                _infomodellBackup = infomodellBackupNew;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Aktualisiert die Aufrufkontexte.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> AufrufkontexteAktualisieren(List<CAPIAufrufkontextMappingBackup> aufrufkontexteBackup)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/aufrufkontexte";
            // Posts the backup form of the call contexts. Success does not refresh
            // _aufrufkontexteMapping, so AufrufkontexteLesen has to run again to see the current
            // mappings.
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, aufrufkontexteBackup);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die AufrufkontexteMappings zurück.
        /// </summary>
        public List<CAPIAufrufkontextMapping>? GetAufrufkontexteMapping()
        {
            // Returns the mappings from the last successful AufrufkontexteLesen, or null before
            // that.
            return _aufrufkontexteMapping;
        }

        /// <summary>
        /// Ruft die aktuell verwendeten Aufrufkontexte ab.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> AufrufkontexteLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/info/aufrufkontexte";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // A JSON null body would store null here even though the call succeeded.
                List<CAPIAufrufkontextMapping>? aufrufkontextMappings = await response.Content.ReadFromJsonAsync<List<CAPIAufrufkontextMapping>>();
                _aufrufkontexteMapping = aufrufkontextMappings;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Erzeugt ein Backup des gesamten Systems.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> SystemBackupErstellen(CAPIBackupRequest backupRequest)
        {
            string url = _urlConnector + "rest/mgmt/nk/system/backup-export";
            // The backup request is posted as JSON, and the export arrives as the response stream,
            // kept in _downloadstream like the certificate downloads. The Accept header is left in
            // place for this call.
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, backupRequest);
            if (response.IsSuccessStatusCode)
            {
                _downloadstream = await response.Content.ReadAsStreamAsync();
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die ermittelten Kartenterminals zurück.
        /// </summary>
        public List<CAPIKartenterminal>? GetKartenterminals()
        {
            // Returns the terminal list from whichever of the three filling calls wrote it last.
            return _kartenterminals;
        }

        /// <summary>
        /// Spielt ein Backup des gesamten Systems ein.
        /// </summary>
        /// <param name="confirmation">Falls notwendig, eine Bestätigung.</param>
        /// <param name="passwort">Passwort</param>
        /// <param name="backupFile">Backup-Datei als Byte-Array</param>
        /// <param name="cardTerminalIds">Liste mit Kartenterminal IDs</param>
        /// <returns>StatusCode</returns>
        public async Task<int> SystemBackupEinspielen(string? confirmation, string passwort, byte[] backupFile, List<string>? cardTerminalIds)
        {
            string url = _urlConnector + "rest/mgmt/nk/system/backup-import";
            // The query depends on which arguments are present. With confirmation, password and
            // terminal ids, each id becomes a repeated cardTerminalIds parameter and
            // withTerminalIds=true is added. With only confirmation and password, just those two
            // are sent. Otherwise there is no query at all, even if ids are given.
            if (confirmation != null && passwort != null && cardTerminalIds != null)
            {
                var paras = "";
                foreach (string card in cardTerminalIds)
                {
                    // Each id is added as given, followed by "&". Ids a and b with confirmation X
                    // and password p give
                    // ?cardTerminalIds=a&cardTerminalIds=b&confirmation=X&passwort=p&withTerminalIds=true.
                    paras = paras + "cardTerminalIds=" + card + "&";
                }

                // Confirmation and password are escaped with Uri.EscapeDataString, so characters
                // such as & or = in them do not break the query.
                url = url + $"?{paras}confirmation=" + Uri.EscapeDataString(confirmation) + "&passwort=" + Uri.EscapeDataString(passwort) + "&withTerminalIds=true";
            }
            else if (confirmation != null && passwort != null)
            {
                url = url + "?confirmation=" + Uri.EscapeDataString(confirmation) + "&passwort=" + Uri.EscapeDataString(passwort);
            }

            MultipartFormDataContent formContent = new MultipartFormDataContent();

            // A null backupFile sends an empty multipart form. Otherwise the whole array goes as
            // one part named backupFile, with the same file name.
            if (backupFile != null)
            {
                formContent.Add(
                    new ByteArrayContent(backupFile, 0, backupFile.Length),
                    "backupFile", "backupFile");
            }
            HttpResponseMessage response = await _client!.PostAsync(url, formContent);
            if (!response.IsSuccessStatusCode)
            {
                // Two non-success codes drive a multi-step import and neither sets _reasonPhrase.
                // A 300 supplies a confirmation token. A 418 supplies a list of card terminals,
                // stored in _kartenterminals, from which the caller can pick ids for the next
                // call.
                if (response.StatusCode == HttpStatusCode.Ambiguous)
                {
                    CAPITokenResult tokenResult = await response.Content.ReadFromJsonAsync<CAPITokenResult>();
                    _confirmation = tokenResult.confirmationToken;
                }
                else if (response.StatusCode == (HttpStatusCode)418)
                {
                    List<CAPIKartenterminal> kartenterminals = await response.Content.ReadFromJsonAsync<List<CAPIKartenterminal>>();
                    _kartenterminals = kartenterminals;
                }
                else
                {
                    await SetReasonPhrase(response);
                }
            }
            // Callers branch on this code to choose between repeating with a token, repeating with
            // terminal ids, or reading the reason phrase.
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Erstellen eines Mandanten
        /// </summary>
        public async Task<bool> MandantAnlegen(CAPIMandant mandant)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/mandanten";
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, mandant);
            if (response.IsSuccessStatusCode)
            {
                // Caches the object that was sent; the response body is not read, so nothing the
                // server adds shows up in _mandant.
                _mandant = mandant;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Aktualisiert einen Mandanten.
        /// </summary>
        public async Task<bool> MandantAktualisieren(string mandantInternalId, CAPIMandant mandant)
        {
            // The internal id is appended as given, as the last path segment.
            string url = _urlConnector + $"rest/mgmt/ak/info/mandanten/" + mandantInternalId;
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, mandant);
            if (response.IsSuccessStatusCode)
            {
                // As with creation, the cache takes the sent object after a successful PUT.
                _mandant = mandant;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Löscht einen Mandanten.
        /// </summary>
        public async Task<bool> MandantLoeschen(string mandantInternalId)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/mandanten/" + mandantInternalId;
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The cache is cleared on success even when it held a different Mandant than
                // mandantInternalId.
                _mandant = null!;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die gelesenen Mandanten zurück.
        /// </summary>
        public List<CAPIMandant> GetMandanten()
        {
            // Returns the list from the last successful MandantenLesen, or null before that.
            return _mandanten;
        }

        /// <summary>
        /// Gibt den gelesenen Mandanten zurück.
        /// </summary>
        public CAPIMandant GetMandant()
        {
            // Returns the Mandant last created, updated or read, or null after a successful delete
            // or before any of these.
            return _mandant;
        }

        /// <summary>
        /// Alle Mandanten lesen.
        /// </summary>
        public async Task<bool> MandantenLesen()
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/mandanten";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The list replaces the cache only on success; a failed read keeps the previous
                // list.
                List<CAPIMandant> mandanten = await response.Content.ReadFromJsonAsync<List<CAPIMandant>>();
                _mandanten = mandanten;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt einen Mandanten zurück.
        /// </summary>
        public async Task<bool> MandantLesen(string mandantInternalId)
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/mandanten/" + mandantInternalId;
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // A single read also overwrites whatever a create or update left in _mandant.
                CAPIMandant mandant = await response.Content.ReadFromJsonAsync<CAPIMandant>();
                _mandant = mandant;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Erstellen eines Clientsystems
        /// </summary>
        public async Task<bool> ClientsystemAnlegen(CAPIClientsystem clientsystem)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/clientsysteme";
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, clientsystem);
            if (response.IsSuccessStatusCode)
            {
                // Caches the object that was sent; the response body is not read.
                _clientsystem = clientsystem;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Aktualisieren eines Clientsystems.
        /// </summary>
        public async Task<bool> ClientsystemAktualisieren(string clientsystemInternalId, CAPIClientsystem clientsystem)
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/clientsysteme/" + clientsystemInternalId;
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, clientsystem);
            if (response.IsSuccessStatusCode)
            {
                // On success the cached client system becomes the sent object.
                _clientsystem = clientsystem;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Löschen eines Clientsystems.
        /// </summary>
        public async Task<bool> ClientsystemLoeschen(string clientsystemInternalId)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/clientsysteme/" + clientsystemInternalId;
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // Cleared on success regardless of which client system the cache held.
                _clientsystem = null!;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die gelesenen Clientsysteme zurück.
        /// </summary>
        public List<CAPIClientsystem> GetClientsysteme()
        {
            // Returns the list from the last successful ClientsystemeLesen, or null before that.
            return _clientsysteme;
        }

        /// <summary>
        /// Gibt das gelesene Clientsystem zurück.
        /// </summary>
        public CAPIClientsystem GetClientsystem()
        {
            // Returns the client system last created, updated or read, or null after a delete.
            return _clientsystem;
        }

        /// <summary>
        /// Gibt alle Clientsysteme zurück.
        /// </summary>
        public async Task<bool> ClientsystemeLesen()
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/clientsysteme";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The list replaces the cache only on success.
                List<CAPIClientsystem> clientsysteme = await response.Content.ReadFromJsonAsync<List<CAPIClientsystem>>();
                _clientsysteme = clientsysteme;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt ein Clientsystem zurück.
        /// </summary>
        public async Task<bool> ClientsystemLesen(string clientsystemInternalId)
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/clientsysteme/" + clientsystemInternalId;
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                CAPIClientsystem clientsystem = await response.Content.ReadFromJsonAsync<CAPIClientsystem>();
                // A single read overwrites whatever a create or update left in _clientsystem.
                _clientsystem = clientsystem;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Erzeugt das Zertifikat und den privaten Schlüssel zu einem Clientsystem.
        /// </summary>
        public async Task<bool> ClientsystemZertifikatGenerieren(string clientsystemInternalId, string passw)
        {
            // The password is escaped into the query, while the id goes into the path as given.
            // Accept is removed from the shared client as for the other downloads, and the answer
            // is kept as the download stream.
            string url = $"{_urlConnector}rest/mgmt/ak/dienste/zertifikate/clientsysteme/{clientsystemInternalId}?password={Uri.EscapeDataString(passw)}";
            _client!.DefaultRequestHeaders.Remove("Accept");
            HttpResponseMessage response = await _client.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                _downloadstream = await response.Content.ReadAsStreamAsync();
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Legt ein Zertiikat für ein Clientsystem an.
        /// </summary>
        public async Task<bool> ClientsystemZertifikatAnlegen(string clientsystemInternalId, CAPIClientSystemCertificate clientSystemCertificate)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/clientsysteme/" + clientsystemInternalId + "/zertifikat";
            // Posts the certificate description for the given client system; nothing from the
            // answer is cached.
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, clientSystemCertificate);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns the body stream of the last successful download or backup export. A later
        /// download replaces it, so it must be consumed before the next one.
        /// </summary>
        public Stream GetDownloadstream()
        {
            return _downloadstream;
        }

        /// <summary>
        /// Exportiert ein Zertifikat.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ClientsystemZertifikatDownload(string clientsystemInternalId, string idZertifikat)
        {
            // Both ids go into the path as given, and the certificate is kept as the download
            // stream.
            string url = $"{_urlConnector}rest/mgmt/ak/info/clientsysteme/{clientsystemInternalId}/zertifikat/{idZertifikat}";
            _client!.DefaultRequestHeaders.Remove("Accept");
            HttpResponseMessage response = await _client.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                _downloadstream = await response.Content.ReadAsStreamAsync();
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Löschen eines Zertifikates
        /// </summary>
        public async Task<bool> ClientsystemZertifikatLoeschen(string clientsystemInternalId, string idZertifikat)
        {
            string url = $"{_urlConnector}rest/mgmt/ak/info/clientsysteme/{clientsystemInternalId}/zertifikat/{idZertifikat}";
            // Accept is removed here too, even though nothing is downloaded, and the removal
            // persists on the shared client.
            _client!.DefaultRequestHeaders.Remove("Accept");
            HttpResponseMessage response = await _client.DeleteAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // A successful delete drops the download stream reference, whichever download
                // produced it.
                _downloadstream = null!;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Erstellen eines Arbeitsplatz
        /// </summary>
        public async Task<bool> ArbeitsplatzAnlegen(CAPIArbeitsplatz arbeitsplatz)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/arbeitsplaetze";
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, arbeitsplatz);
            if (response.IsSuccessStatusCode)
            {
                // Caches the object that was sent; the response body is not read.
                _arbeitsplatz = arbeitsplatz;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Aktualisieren eines Arbeitsplatz.
        /// </summary>
        public async Task<bool> ArbeitsplatzAktualisieren(string arbeitsplatzInternalId, CAPIArbeitsplatz arbeitsplatz)
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/arbeitsplaetze/" + arbeitsplatzInternalId;
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, arbeitsplatz);
            if (response.IsSuccessStatusCode)
            {
                // On success the cached workplace becomes the sent object.
                _arbeitsplatz = arbeitsplatz;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Löschen eines Arbeitsplatz.
        /// </summary>
        public async Task<bool> ArbeitsplatzLoeschen(string arbeitsplatzInternalId)
        {
            string url = _urlConnector + "rest/mgmt/ak/info/arbeitsplaetze/" + arbeitsplatzInternalId;
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // Cleared on success regardless of which workplace the cache held.
                _arbeitsplatz = null!;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die gelesenen Arbeitsplätze zurück.
        /// </summary>
        public List<CAPIArbeitsplatz> GetArbeitsplaetze()
        {
            // Returns the list from the last successful ArbeitsplaetzeLesen, or null before that.
            return _arbeitsplaetze;
        }

        /// <summary>
        /// Gibt den gelesenen Arbeitsplatz zurück.
        /// </summary>
        public CAPIArbeitsplatz GetArbeitsplatz()
        {
            // Returns the workplace last created, updated or read, or null after a delete.
            return _arbeitsplatz;
        }

        /// <summary>
        /// Gibt alle Arbeitsplätze zurück.
        /// </summary>
        public async Task<bool> ArbeitsplaetzeLesen()
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/arbeitsplaetze";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The list replaces the cache only on success.
                List<CAPIArbeitsplatz> arbeitsplaetze = await response.Content.ReadFromJsonAsync<List<CAPIArbeitsplatz>>();
                _arbeitsplaetze = arbeitsplaetze;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt einen Arbeitsplatz zurück.
        /// </summary>
        public async Task<bool> ArbeitsplatzLesen(string arbeitsplatzInternalId)
        {
            string url = _urlConnector + $"rest/mgmt/ak/info/arbeitsplaetze/" + arbeitsplatzInternalId;
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                CAPIArbeitsplatz arbeitsplatz = await response.Content.ReadFromJsonAsync<CAPIArbeitsplatz>();
                // A single read overwrites whatever a create or update left in _arbeitsplatz.
                _arbeitsplatz = arbeitsplatz;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Kartenterminal bearbeiten
        /// </summary>
        public async Task<bool> KartenterminalBearbeiten(CAPIKartenterminalBearbeitenDynamisch KartenterminalBearbeiten)
        {
            // The path takes internalId from the payload itself, so one object names the terminal
            // and carries its dynamic settings.
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + KartenterminalBearbeiten.internalId + "/bearbeiten/dynamisch";
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, KartenterminalBearbeiten);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Kartenterminal bearbeitenStatisch
        /// </summary>
        public async Task<bool> KartenterminalBearbeitenStatisch(CAPIKartenterminalBearbeitenStatisch KartenterminalBearbeiten)
        {
            // Same pattern as the dynamic variant, but PUT to .../bearbeiten/statisch with the
            // static settings.
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + KartenterminalBearbeiten.internalId + "/bearbeiten/statisch";
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, KartenterminalBearbeiten);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Kartenterminal verbinden
        /// </summary>
        public async Task<bool> KartenterminalVerbinden(string CTId)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + CTId + "/verbinden";
            string data = "";
            // An empty C# string serialises to the JSON body "" (two quote characters), so the PUT
            // carries a JSON body with no data.
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, data);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die gelesene OnlineAnbindung zurück.
        /// </summary>
        public CAPIOnlineAnbindung GetOnlineAnbindung()
        {
            // Both FreischaltungStatusLesen overloads write this field, so it holds whichever ran
            // last successfully.
            return _onlineanbindung;
        }

        /// <summary>
        /// Ruft den aktuellen Status der Online - Anbindung (Freischaltung) ab.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> FreischaltungStatusLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/registrierung";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The registration status replaces the cache only on success.
                CAPIOnlineAnbindung OnlineAnbindung = await response.Content.ReadFromJsonAsync<CAPIOnlineAnbindung>();
                _onlineanbindung = OnlineAnbindung;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Ruft den aktuellen Status der Online - Anbindung (Freischaltung) ab.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> FreischaltungStatusLesen(bool SMCBVerify)
        {
            // The boolean becomes mitPinEingabe=true or false. The answer wraps the status in a
            // data property, and only that inner object is cached, in the same field the
            // parameterless overload uses.
            string url = _urlConnector + "rest/mgmt/ak/dienste/registrierung/status-server?mitPinEingabe=" + (SMCBVerify ? "true" : "false");
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                CAPIOnlineAnbindungData data = await response.Content.ReadFromJsonAsync<CAPIOnlineAnbindungData>();
                _onlineanbindung = data.data;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Führt die Netzfreischaltung des Konnektors durch.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> FreischaltungDurchfuehren(string mandantid, string smcb, string contractid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/registrierung";
            // The body carries the contract id, the Mandant id and the SMC-B ICCSN, all taken from
            // the arguments.
            CAPIOnlineAnbindung OnlineAnbindung = new CAPIOnlineAnbindung
            {
                contractId = contractid,
                mandantId = mandantid,
                smcbIccsn = smcb
            };

            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, OnlineAnbindung);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Die Netzfreischaltung des Konnektors wird zurückgenommen.
        /// </summary>
        public async Task<int> FreischaltungZuruecknehmen(string confirmation, string mandantid, string smcb, string contractid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/registrierung";
            // Same two-step confirmation flow: a first call with null gets 300 and a token, and a
            // second call passes the token back, appended as given.
            if (confirmation != null) url = url + "?confirmation=" + confirmation;
            CAPIOnlineAnbindung OnlineAnbindung = new CAPIOnlineAnbindung
            {
                contractId = contractid,
                mandantId = mandantid,
                smcbIccsn = smcb
            };

            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, OnlineAnbindung);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Ambiguous)
                {
                    CAPITokenResult tokenResult = await response.Content.ReadFromJsonAsync<CAPITokenResult>();
                    _confirmation = tokenResult.confirmationToken;
                }
                else
                {
                    await SetReasonPhrase(response);
                }
            }
            // Returning the raw code lets callers tell the 300 confirmation step apart from
            // success and failure.
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Gibt die ermittelte AnzahlEvents zurück.
        /// </summary>
        public long GetAnzahlEvents()
        {
            return _anzahlEvents;
        }

        /// <summary>
        /// Liest die Anzahl von Log-Einträgen anhand des angegebenen Suchkriteriums.
        /// </summary>
        /// <param name="timestampFrom">Das Zeitstempel vom Zeitraum.</param>
        /// <param name="timestampTo">Das Zeitstempeln bis Zeitraum. 0 ist jetztig</param>
        /// <param name="protokollName">Enthält den Protokoll-Namen</param>
        /// <param name="protokollType">Eines der möglichen Protokoll-Types</param>
        /// <param name="exactMatch">Definiert ob der Wert im searchString exakt übereinstimmen muss (true) oder nicht (false). Standard ist false.</param>
        /// <param name="searchString">Suchbegriff in der Logzeile. Mögliche Wildcard ist das Prozentzeichen: "%"</param>
        /// <param name="severities">Enthält die Kommaseparierten Severities, die man haben möchte</param>
        /// <param name="ascending">Sortierung des Ergebnisses..</param>
        /// <returns>StatusCode</returns>
        public async Task<int> ProtokollSuchen(long timestampFrom, long timestampTo, string protokollName = "system", string protokollType = "OP", string exactMatch = "false", string searchString = "%", string severities = "I", string ascending = "false")
        {
            // All parts are interpolated as given, with no escaping. The defaults give
            // .../anzahl/system/OP/{from}/{to}?ascending=false&exactMatch=false&searchString=%&severities=I.
            string url = $"{_urlConnector}rest/mgmt/ak/dienste/protokoll/anzahl/{protokollName}/{protokollType}/{timestampFrom}/{timestampTo}?ascending={ascending}&exactMatch={exactMatch}&searchString={searchString}&severities={severities}";
            // The empty anonymous object posts the body {}.
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, new { });
            if (response.IsSuccessStatusCode)
            {
                string value = await response.Content.ReadAsStringAsync();
                // The body is a bare number, so "42" gives 42. A body that is not an integer makes
                // Int64.Parse throw FormatException.
                _anzahlEvents = Int64.Parse(value);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 counts as zero matches rather than an error, so _reasonPhrase is not
                // touched.
                _anzahlEvents = 0;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Gibt die ermittelten Logeinträge zurück
        /// </summary>
        public List<CAPILogEntry>? GetLogEntries()
        {
            // Returns the entries from the last ProtokollDateiSuchen, or null after a 404 or
            // before any search.
            return _logEntries;
        }

        /// <summary>
        /// Liest Log-Dateien anhand des angegebenen Suchkriteriums.
        /// </summary>
        /// <param name="timestampFrom">Das Zeitstempel vom Zeitraum.</param>
        /// <param name="searchString">Suchbegriff in der Logzeile. Mögliche Wildcard ist das Prozentzeichen: "%"</param>
        /// <param name="protokollName">Enthält den Protokoll-Namen</param>
        /// <param name="protokollType">Eines der möglichen Protokoll-Types</param>
        /// <param name="severities">Enthält die Kommaseparierten Severities, die man haben möchte</param>
        /// <param name="ascending">Sortierung des Ergebnisses..</param>
        /// <param name="limit">Enthält die maximale Anzahl der Antwortzeilen</param>
        public async Task<int> ProtokollDateiSuchen(long timestampFrom, long timestampTo, string searchString = "%", string protokollName = "system", string protokollType = "OP", string severities = "I", string ascending = "false", int limit = 10000)
        {
            // Same path layout as ProtokollSuchen under .../datei. limit caps the number of
            // returned lines and defaults to 10000.
            string url = $"{_urlConnector}rest/mgmt/ak/dienste/protokoll/datei/{protokollName}/{protokollType}/{timestampFrom}/{timestampTo}?ascending={ascending}&searchString={searchString}&limit={limit}&severities={severities}";
            HttpResponseMessage response = await _client!.PostAsJsonAsync(url, new { });
            if (response.IsSuccessStatusCode)
            {
                List<CAPILogEntry>? logEntries = await response.Content.ReadFromJsonAsync<List<CAPILogEntry>>();
                _logEntries = logEntries;
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 sets the entries to null, and getSystemProtocol turns that into an empty
                // list.
                _logEntries = null;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        ///  Das Kartenterminal auf dem Konnektor aktivieren.
        /// </summary>
        /// <returns>StatusCode</returns>
        public async Task<int> KartenterminalAktivieren(string CtId)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + CtId + "/aktivieren";
            // Activation is a PUT with body {} on .../{CtId}/aktivieren, returning the raw status
            // code.
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, new { });
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Das Kartenterminal auf dem Konnektor deaktivieren.
        /// </summary>
        /// <returns>StatusCode</returns>
        public async Task<int> KartenterminalDeaktivieren(string CtId)
        {
            // Deactivation sends DELETE to the same /aktivieren path that KartenterminalAktivieren
            // sends PUT to.
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + CtId + "/aktivieren";
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Liest die bekannten Kartenterminals
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenterminalLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // All known terminals replace the shared _kartenterminals list.
                List<CAPIKartenterminal> kartenterminals = await response.Content.ReadFromJsonAsync<List<CAPIKartenterminal>>();
                _kartenterminals = kartenterminals;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Liest die gepairten Kartenterminals
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenterminalLesenGepairt()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/gepairt";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // This overwrites the same list as KartenterminalLesen, so afterwards
                // GetKartenterminals returns only the paired terminals.
                List<CAPIKartenterminal> kartenterminals = await response.Content.ReadFromJsonAsync<List<CAPIKartenterminal>>();
                _kartenterminals = kartenterminals;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Fügt ein neues Kartenterminal hinzu
        /// </summary>
        /// <param name="ipAddress">IP-Adresse des Kartenterminals</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenterminalHinzufuegen(string? ipAddress = null)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/neu";
            // Without ipAddress the POST goes to .../kartenterminals/neu. With one, it becomes a
            // further path segment, giving .../neu/{ipAddress}.
            if (ipAddress != null) url = url + "/" + ipAddress;
            HttpResponseMessage response = await _client!.PostAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Der Konnektor wird einem Mandanten zugewiesen.
        /// </summary>
        /// <param name="internalid">InternalId des Mandanten</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenterminalZuweisen(string internalid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + internalid + "/zuweisen";
            // A PUT without body on .../{internalid}/zuweisen; nothing is cached.
            HttpResponseMessage response = await _client!.PutAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Die Zuweisung eines Kartenterminals zu einem Mandanten wird zurückgezogen.
        /// </summary>
        /// <param name="internalid">InternalId des Mandanten</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenterminalZuweisenZurueckziehen(string internalid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + internalid + "/zuweisen";
            // DELETE on the same /zuweisen path withdraws the assignment.
            var response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Entfernt den Eintrag eines Kartenterminals.
        /// </summary>
        /// <param name="internalid">InternalId des Mandanten</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenterminalEntfernen(string internalid)
        {
            // DELETE on the terminal's own path, with no suffix, removes its entry.
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + internalid;
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Initiiert Pairing des Konnektors mit dem Kartenterminal.
        /// </summary>
        /// <param name="internalid">InternalId des Mandanten</param>
        /// <returns>Erfolgreich</returns>
        public async Task<int> KartenterminalPairen(string? confirmation, string internalid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + internalid + "/pair";
            // Pairing follows the confirmation flow: a first call with null stores the token from
            // a 300 answer, and a repeat call passes it back.
            if (confirmation != null) url = url + "?confirmation=" + confirmation;
            HttpResponseMessage response = await _client!.PostAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Ambiguous)
                {
                    CAPITokenResult tokenResult = await response.Content.ReadFromJsonAsync<CAPITokenResult>();
                    _confirmation = tokenResult.confirmationToken;
                }
                else
                {
                    await SetReasonPhrase(response);
                }
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Nochmaliges Pairing-Anliegen.
        /// </summary>
        /// <param name="internalid">InternalId des Mandanten</param>
        /// <returns>StatusCode</returns>
        public async Task<int> KartenterminalRePairen(string internalid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + internalid + "/pair";
            // All three pairing calls share the /pair path: POST starts pairing, this PUT repeats
            // it, and DELETE removes it. Every failure, whether 400 or not, ends in
            // SetReasonPhrase.
            HttpResponseMessage response = await _client!.PutAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    await SetReasonPhrase(response);
                }
                else
                {
                    await SetReasonPhrase(response);
                }
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Pairing wird wieder entfernt.
        /// </summary>
        /// <param name="internalid">InternalId des Mandanten</param>
        /// <returns>StatusCode</returns>
        public async Task<int> KartenterminalPairingEntfernen(string internalid)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/kartenterminals/" + internalid + "/pair";
            // DELETE on /pair removes the pairing and returns the raw status code.
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    await SetReasonPhrase(response);
                }
                else
                {
                    await SetReasonPhrase(response);
                }
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Gibt den letzten Abruf der Kartenliste zurück.
        /// </summary>
        public List<CAPIKarte> GetKartenListe()
        {
            // Returns the card list from the last successful KartenLesen, or null before that.
            return _kartenListe;
        }

        /// <summary>
        /// Liest die Kartenliste aus.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KartenLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/karten";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The card list replaces the cache only on success.
                List<CAPIKarte> kartenListe = await response.Content.ReadFromJsonAsync<List<CAPIKarte>>();
                _kartenListe = kartenListe;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Bestätigt die PIN - PIN.CH.
        /// </summary>
        public async Task<bool> KartenPinVerifizieren(
            string cardhandle, string mandantid, string internalid)
        {
            // The path carries card handle, Mandant id and internal id before /pin, and the POST
            // has no body. PINStatusAbfrage sends GET to the same path without the internal id.
            string url = $"{_urlConnector}rest/mgmt/ak/dienste/karten/smb/" +
                $"{cardhandle}/{mandantid}/{internalid}" +
                "/pin";
            HttpResponseMessage response = await _client!.PostAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt den Pin-Status der letzten SMCB-Abfrage zurück.
        /// </summary>
        public string GetPinStatus()
        {
            // Only the status string of the last successful PINStatusAbfrage is kept, not the
            // whole response object.
            return _PinStatus;
        }

        /// <summary>
        /// Ruft den Pin-Status einer Karte ab.
        /// </summary>
        /// <param name="cardhandle">Das Handle der SMC-B,</param>
        /// <param name="mandantid">Der Mandant der SMC-B</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> PINStatusAbfrage(string cardhandle, string mandantid)
        {
            string url = $"{_urlConnector}rest/mgmt/ak/dienste/karten/smb/" +
                $"{cardhandle}/{mandantid}" +
                "/pin";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                CAPIPinStatus pinstatus = await response.Content.ReadFromJsonAsync<CAPIPinStatus>();
                // Of the deserialised response, only its status string is stored.
                _PinStatus = pinstatus.status;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt den aktuell gelesenen ConnectorStatus zurück.
        /// </summary>
        public CAPIConnectorStatus GetConnectorStatus()
        {
            // Returns the status from the last successful ConnectorStatusLesen, or null before
            // that.
            return _ConnectorStatus;
        }

        /// <summary>
        /// Ruft den aktuellen Status des Konnektors ab.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ConnectorStatusLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/status";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The status replaces the cache only on success.
                CAPIConnectorStatus result = await response.Content.ReadFromJsonAsync<CAPIConnectorStatus>();
                _ConnectorStatus = result;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns the feature list from the last successful ConnectorFeatureList, or null before
        /// that.
        /// </summary>
        public List<CAPIFeature> GetFeatureList()
        {
            return _ConnectorFeatureList;
        }

        /// <summary>
        /// Liest die Feature-Liste aus dem Konnektor aus.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ConnectorFeatureList()
        {
            // Uses the nk path tree, like the system, netzwerk, ntp and vpnclient calls, rather
            // than the ak tree most other calls use.
            string url = _urlConnector + "rest/mgmt/nk/licence/features";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                List<CAPIFeature> result = await response.Content.ReadFromJsonAsync<List<CAPIFeature>>();
                _ConnectorFeatureList = result;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die zuletzt gelesenen NetzwerkEinstellungen zurück.
        /// </summary>
        public CAPINetzwerkAllgemeinKonfiguration GetConnectorNetzwerkEinstellungen()
        {
            // Returns the settings from the last successful read or update, or null before either.
            return _ConnectorNetzwerkEinstellungen;
        }

        /// <summary>
        /// Liest die aktuell konfigurierten Einstellungen zum Netzwerk aus.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ConnectorNetzwerkEinstellungenLesen()
        {
            string url = _urlConnector + "rest/mgmt/nk/netzwerk/einstellungen";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The network settings replace the cache only on success.
                CAPINetzwerkAllgemeinKonfiguration result = await response.Content.ReadFromJsonAsync<CAPINetzwerkAllgemeinKonfiguration>();
                _ConnectorNetzwerkEinstellungen = result;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Aktualisierung der Netzwerk-Konfiguration des Konnektors.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ConnectorNetzwerkEinstellungenAktualisieren(CAPINetzwerkAllgemeinKonfiguration netzwerk)
        {
            // strict=true is always sent. On success the cache takes the object that was sent, not
            // a copy read back from the device.
            string url = _urlConnector + "rest/mgmt/nk/netzwerk/einstellungen?strict=true";
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, netzwerk);
            if (response.IsSuccessStatusCode)
            {
                _ConnectorNetzwerkEinstellungen = netzwerk;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Plant ein Update ein.
        /// </summary>
        public async Task<bool> KSRUpdateEinplanen(CAPIUpdateEinplanen UpdateEinplanen)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/ksr/einplanen";
            // Schedules an update with a JSON PUT and caches nothing.
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, UpdateEinplanen);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Das geplante Update wird zurückgesetzt.
        /// </summary>
        public async Task<bool> KSRUpdateZurücksetzen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/ksr";
            // DELETE on the ksr root resets the scheduled update.
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Das geplante Update wird heruntergeladen.
        /// </summary>
        /// <param name="updateId">Id vom geplanten Update.</param>
        /// <returns>StatusCode</returns>
        public async Task<int> KSRUpdateHerunterladen(string updateId)
        {
            // Downloading and deleting a download share the path .../ksr/download/{updateId}, told
            // apart by PUT and DELETE. Both return the raw status code.
            string url = _urlConnector + "rest/mgmt/ak/dienste/ksr/download/" + updateId;
            HttpResponseMessage response = await _client!.PutAsync(url, null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Löschen den Download des Updates.
        /// </summary>
        public async Task<int> KSRUpdateLöschen(string updateId)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/ksr/download/" + updateId;
            // DELETE on the same download path removes the downloaded update.
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Prüft auf dem Updateserver die verfügbaren Updates und filtert diese auf die bereits vorhandenen KSR-Dienste und Konnektorversion.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> KSRVerfuegbareUpdatesAktualisieren()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/ksr/informationen/update";
            // Triggers a refresh with a bodyless PUT. Nothing from the answer is cached, so the
            // refreshed lists come from the two KSRVerfuegbare…Lesen methods.
            HttpResponseMessage response = await _client!.PutAsync(url, null);
            if (response.IsSuccessStatusCode)
            {
                string result = await response.Content.ReadAsStringAsync();
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Gibt die zuletzt gelesene KsrInfo zurück.
        /// </summary>
        public CAPIKsrInfo GetKsrInfo()
        {
            // Both update-list reads write this field, so it holds whichever ran last
            // successfully.
            return _ksrInfo;
        }

        /// <summary>
        /// KSR Updates abrufen Konnektor.
        /// </summary>
        /// <returns>StatusCode</returns>
        public async Task<int> KSRVerfuegbareKonnektorUpdatesLesen()
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/ksr/informationen/updates-konnektor";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                string result = await response.Content.ReadAsStringAsync();
                // The body is read twice, first as text and then as JSON. This works because
                // HttpClient buffers response content by default.
                CAPIKsrInfo ksrInfo = await response.Content.ReadFromJsonAsync<CAPIKsrInfo>();
                _ksrInfo = ksrInfo;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Ruft die aktuell verfügbaren Updates auf dem Updateserver ab.
        /// </summary>
        /// <returns>StatusCode</returns>
        public async Task<int> KSRVerfuegbareCardTerminalUpdatesLesen(string productVendorId, string productCode, string hwVersion, string fwVersion)
        {
            // All four values become path segments as given, and the result goes into the same
            // _ksrInfo as the connector update list.
            string url = $"{_urlConnector}rest/mgmt/ak/dienste/ksr/informationen/updates-terminal/{productVendorId}/{productCode}/{hwVersion}/{fwVersion}";
            HttpResponseMessage response = await _client!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                string result = await response.Content.ReadAsStringAsync();
                CAPIKsrInfo ksrInfo = await response.Content.ReadFromJsonAsync<CAPIKsrInfo>();
                _ksrInfo = ksrInfo;
            }
            else
            {
                await SetReasonPhrase(response);
            }
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Stellt die aktuelle Systemzeit des Konnektors manuell ein.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ZeitManuellAktualisieren(CAPIZeit Zeit)
        {
            string url = _urlConnector + "rest/mgmt/nk/ntp/zeit";
            // Sends the time object as JSON to the ntp path; nothing is cached.
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, Zeit);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Legt eine TSL-Datei im TRL-Storage ab.
        /// </summary>
        /// <param name="tslFile">Die Datei.</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> TSLUpload(byte[] tslFile)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/zertifikate/tsl";
            MultipartFormDataContent formContent = new MultipartFormDataContent();

            // The array goes as one multipart part named file, with file name file. A null array
            // throws before any request is sent.
            formContent.Add(
                new ByteArrayContent(tslFile, 0, tslFile.Length),
                "file", "file");

            HttpResponseMessage response = await _client!.PostAsync(url, formContent);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Legt die CRL-Datei im TRL-Storage ab. Ist bereits eine CRL-Datei vorhanden, wird diese überschrieben.
        /// </summary>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> CRLUpload(byte[] crlFile)
        {
            string url = _urlConnector + "rest/mgmt/ak/dienste/zertifikate/crl";
            MultipartFormDataContent formContent = new MultipartFormDataContent();

            // Same single-part layout as TSLUpload, posted to .../zertifikate/crl instead.
            formContent.Add(
                new ByteArrayContent(crlFile, 0, crlFile.Length),
                "file", "file");

            HttpResponseMessage response = await _client!.PostAsync(url, formContent);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Stellt eine VPN-Verbindung zum VPN-Zugangsdienst her.
        /// </summary>
        /// <param name="titype">Der zu verwendende VPN-Tunnel.</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ConnectVPN(string titype)
        {
            string url = _urlConnector + "rest/mgmt/nk/vpnclient/" + titype;
            string data = "";
            // The tunnel type is the last path segment, and the body is the JSON string "", as in
            // KartenterminalVerbinden. DisconnectVPN sends DELETE to the same path.
            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, data);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Ein bestehender VPN-Tunnel wird geschlossen.
        /// </summary>
        /// <param name="titype">Der zu verwendende VPN-Tunnel.</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> DisconnectVPN(string titype)
        {
            string url = _urlConnector + "rest/mgmt/nk/vpnclient/" + titype;
            // DELETE on the same vpnclient path that ConnectVPN sends PUT to closes the tunnel.
            HttpResponseMessage response = await _client!.DeleteAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Ändern des Passwortes
        /// </summary>
        /// <param name="oldPassword">altes Passwort</param>
        /// <param name="newPassword">neues Passwort</param>
        /// <returns>Erfolgreich</returns>
        public async Task<bool> ChangePassword(string oldPassword, string newPassword)
        {
            string url = _urlConnector + "rest/mgmt/ak/konten/profil/passwort";
            // The current password goes in passwordCurrent and the new one in password.
            CAPIChangePasswortRequest CPRequest = new CAPIChangePasswortRequest
            {
                password = newPassword,
                passwordCurrent = oldPassword,
            };

            HttpResponseMessage response = await _client!.PutAsJsonAsync(url, CPRequest);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }
    
        /// <summary>
        /// Prüft, ob der Kartendienst (CARD) des Konnektors vorhanden ist.
        /// </summary>
        public async Task<bool> IsCardConnectorServiceAsync()
        {
            // A GET on the CARD service path. Success alone is the answer, and no body is read.
            HttpResponseMessage response = await _client!.GetAsync(_urlConnector + "rest/mgmt/nk/system/dienste/CARD");
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Startet den Kartendienst (CARD) des Konnektors neu.
        /// </summary>
        public async Task<bool> RestartDeviceAsync()
        {
            // A bodyless POST to the CARD service's neustart path.
            HttpResponseMessage response = await _client!.PostAsync(_urlConnector + "rest/mgmt/nk/system/dienste/CARD/neustart", null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Aktiviert den Kartendienst (CARD) neu; mit erzwingen auch bei laufendem Dienst.
        /// </summary>
        public async Task<bool> RestartCardActivation(bool erzwingen)
        {
            // erzwingen.ToString() yields "True" or "False", which ToLower turns into the query
            // value true or false.
            HttpResponseMessage response = await _client!.PostAsync(_urlConnector + $"rest/mgmt/nk/system/dienste/CARD/aktivierung?erzwingen={erzwingen.ToString().ToLower()}", null);
            if (!response.IsSuccessStatusCode)
            {
                await SetReasonPhrase(response);
            }
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Die zuletzt mit ProtokollDateiSuchen gelesenen Einträge in der Form des Rise-Systemprotokolls.
        /// </summary>
        public List<RiseConnector.APIModel.CAPIJsonRiseSystemProtocol> getSystemProtocol()
        {
            // Maps each cached log entry field by field: timestampAsDateTime, severity, type and
            // message. A null cache, left by a 404 or by no search at all, yields an empty list
            // instead of throwing.
            return (_logEntries ?? new List<CAPILogEntry>()).Select(e => new RiseConnector.APIModel.CAPIJsonRiseSystemProtocol
            {
                timeReported = e.timestampAsDateTime,
                gematikSeverity = e.severity,
                logtype = e.type,
                msg = e.message
            }).ToList();
        }
}
}
