/*
 * Drives the HTTPS web administration interface of a connector on port 9443. A session opens with
 * CreateClient and then Login, and every later operation sends the JSESSIONID cookie and the
 * X-TOKEN header that Login captured. Each operation returns only a success flag. Its payload
 * lands in a private field that a matching getter reads back, and any error text goes into
 * _reasonPhrase for GetReasonPhrase. Multi-request flows such as login, configuration export and
 * import, terminal pairing, and paged log, card and terminal queries chain their requests and stop
 * at the first step that fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Globalization;
using System.IO.Compression;
using System.IO;
using KoCoConnector.APIModel;

namespace KoCoConnector.CAPIControllers
{


/// <summary>
/// One instance holds one connector session. Results live in shared fields that the next call of
/// the same kind overwrites, so a getter reflects only the last completed call. Two calls running
/// at once on one instance would overwrite each other's _reasonPhrase and _okResp.
/// </summary>
public  class CAPIBibliothekKoCo
    {
        /// <summary>
        /// Base address built by the constructor from the given host. Every relative request path
        /// in the methods below resolves against it through the client's BaseAddress.
        /// </summary>
        private readonly string _urlConnector;
        /// <summary>
        /// Created by CreateClient, not by the constructor. Every request method therefore needs
        /// CreateClient to have run first; otherwise _client is null and the exception becomes the
        /// reason text.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// The same container is handed to the handler, so Login can read back the JSESSIONID
        /// cookie the server set after each of its responses.
        /// </summary>
        private CookieContainer _cookies;
        /// <summary>
        /// Null until Login sees the session value change. Methods that call ToString on it before
        /// a successful login throw, and their catch turns the exception message into the reason
        /// text.
        /// </summary>
        private Cookie? _jsessionid;
        /// <summary>
        /// Created in the constructor with an empty value, so Login only has to assign Value. Every
        /// request reads Value for the X-TOKEN header, which is sent empty before login.
        /// </summary>
        private Cookie? _xtoken;
        /// <summary>
        /// Set by Login from the text of the start page and read through getPasswordChange. It
        /// keeps its last value when a later login fails before the start page is read.
        /// </summary>
        private bool _passwordChange;
        private CAPIJsonKoCoInfomodell _infomodell;
        /// <summary>
        /// Error text of the last call. Most methods set it to null on success and to a server or
        /// exception message on failure. Reboot never touches it, and a few methods also leave it
        /// unchanged on success.
        /// </summary>
        private string _reasonPhrase;
        /// <summary>
        /// Holds either the raw response stream of a client certificate download or an in-memory
        /// copy of a validated configuration export, whichever ran last.
        /// </summary>
        private Stream? _downloadstream;
        private CAPIJsonKoCoClientKonfiguration _clientKonfiguration;
        /// <summary>
        /// Certificate text of the matching client system, set by AbrufenClientzertifikate only
        /// when a row with the requested id exists.
        /// </summary>
        private string _certificate;
        private CAPIJsonKoCoRegistrierungService _Registrierungsstatus;
        /// <summary>
        /// Parsed answer of the last successful register or deregister call made through
        /// ExecRegistrierung.
        /// </summary>
        private CAPIJsonKoCoRegistrierungResponse _Registrierungsresponse;
        /// <summary>
        /// Last parsed OK and MESSAGE answer. Many methods overwrite it, including Reboot at the
        /// end of an import, so it must be read right after the call whose verdict is wanted.
        /// </summary>
        private CAPIJsonKoCoOKResponse _okResp;
        /// <summary>
        /// Card list published by KartenAbrufen; stays null until that method has run once.
        /// </summary>
        private List<CAPIJsonKoCoKARTE> _karten;
        private List<CAPIJsonKoCoKARTENTERMINAL> _kartenterminals;
        private CAPIJsonKoCoNetzwerkKonfiguration _netzwerkKonfiguration;
        /// <summary>
        /// Single object read by KartenterminalAktualisierungenAbrufen. The connector updates below
        /// are instead a list read from a JSON array.
        /// </summary>
        private CAPIJsonKoCoAktualisierungAbruf _kartenterminalAktualisierungen;
        private List<CAPIJsonKoCoKonnektorAktualisierungResponse> _konnektorAktualisierungen;
        private CAPIJsonKoCoStatusProduktinformationen _konnektorVersion;
        private List<CAPIJsonKoCoStatusOperationalState> _konnektorOperationalStates;
        private List<CAPIJsonKoCoAktualisierungStatusResponse> _aktualisierungStatus;
        /// <summary>
        /// PIN status text from the last PIN verify or status query whose answer had OK true. A
        /// refused query leaves the old value.
        /// </summary>
        private string _PINStatus;
        /// <summary>
        /// Number of log rows that ProtokollSuchen kept after date and text filtering, summed over
        /// all pages. It is reset to zero at the start of each search.
        /// </summary>
        private long _anzahlEvents;
        /// <summary>
        /// Backup password returned with the export token. It is set only after the downloaded
        /// backup passed its first-byte check.
        /// </summary>
        private string _password;
        /// <summary>
        /// Filled by ProtokollDateiSuchen and replaced with a new empty list at the start of each
        /// call.
        /// </summary>
        private List<CAPIJsonKoCoProtokolleintragRow> _logEntries;
        /// <summary>
        /// One-time password answer from GetEinmalPassword, read through getEinmalPasswort.
        /// </summary>
        private CAPIJsonKoCoOTPResponse _otp;
        /// <summary>
        /// Optional certificate compared against the server certificate in the validation callback
        /// that CreateClient installs.
        /// </summary>
        private X509Certificate2 _ConnectorCertificate = null;

        public CAPIBibliothekKoCo(string IPAddress, X509Certificate2 certificate= null)
        {
            _urlConnector = $"https://{IPAddress}:9443/";
            _ConnectorCertificate = certificate;
            // An empty token cookie exists from the start, so request code can always read
            // _xtoken.Value without a null check.
            _xtoken = new Cookie("X-TOKEN", "");
        }

        /// <summary>
        /// Returns the text between the first occurrence of strStart and the next strEnd after it.
        /// It returns an empty string when either marker is missing anywhere in the source.
        /// Example: source a&lt;t&gt;XY&lt;/t&gt;b with markers &lt;t&gt; and &lt;/t&gt; gives
        /// Start = 1 + 3 = 4 and End = 6, so the result is XY. Login uses it to cut the X-TOKEN out
        /// of the start page.
        /// </summary>
        private string getBetween(string strSource, string strStart, string strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                // The end marker is searched from Start onward, so an end marker that occurs
                // before strStart is skipped.
                int End = strSource.IndexOf(strEnd, Start);
                return strSource.Substring(Start, End - Start);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Turns an HTML error page into readable text in a fixed order. Whitespace is flattened
        /// first, so line breaks come back only where tags are marked later. Head and script blocks
        /// are cut whole, a short list of entities is decoded, and then every remaining tag is
        /// stripped. GetReasonPhrase calls it when asked for text.
        /// </summary>
        private static string HTMLToText(string HTMLCode)
        {
            // Remove new lines since they are not visible in HTML
            HTMLCode = HTMLCode.Replace("\n", " ");

            // Remove tab spaces
            HTMLCode = HTMLCode.Replace("\t", " ");

            // Remove multiple white spaces from HTML
            HTMLCode = Regex.Replace(HTMLCode, "\\s+", " ");

            // Remove HEAD tag
            HTMLCode = Regex.Replace(HTMLCode, "<head.*?</head>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Remove any JavaScript
            HTMLCode = Regex.Replace(HTMLCode, "<script.*?</script>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);


            // From here a StringBuilder replaces the plain strings in place. Worked trace: <p
            // class=x>Fehler&nbsp;1</p> becomes <p class=x>Fehler 1</p> after decoding, then gets
            // a newline before <p, and ends as a newline followed by Fehler 1 once the tags are
            // stripped.
            StringBuilder sbHTML = new StringBuilder(HTMLCode);

            // Replace special characters like &, <, >, " etc.
            string[] OldWords = { "&nbsp;", "&amp;", "&quot;", "&lt;", "&gt;", "&reg;", "&copy;", "&bull;", "&trade;", "&#39;" };
            // Paired by index with OldWords, so both arrays must keep the same length and order.
            // Adding an entity means adding its replacement at the same position.
            string[] NewWords = { " ", "&", "\"", "<", ">", "®", "©", "•", "™", "'" };

            // Only these ten entities are decoded. Other named or numeric entities stay in the
            // text exactly as written.
            for (int i = 0; i < OldWords.Length; i++)
            {
                sbHTML.Replace(OldWords[i], NewWords[i]);
            }

            // Insert newlines for better readability
            sbHTML.Replace("<br>", "\n<br>");
            // Newlines are inserted only before <br>, <br followed by a space, and <p followed by
            // a space. A bare <p> gets no newline, and its text runs on from the previous block.
            sbHTML.Replace("<br ", "\n<br ");
            sbHTML.Replace("<p ", "\n<p ");

            // Remove all remaining tags
            return Regex.Replace(sbHTML.ToString(), "<[^>]*>", "");

        }

        /// <summary>
        /// Builds the failure text used by nearly every method: the HTTP reason phrase, a colon,
        /// then the response body, with a single dash used when the body is empty. Example: reason
        /// phrase Forbidden with an empty body yields Forbidden: -.
        /// </summary>
        private async Task<string> getResponse(HttpResponseMessage response)
        {
            var result = await response.Content.ReadAsStringAsync();
            string _result = result;
            if (_result == null)
                _result = "-";
            else if (_result.Length == 0)
                _result = "-";
            string _message = response.ReasonPhrase.ToString();
            string message = _message + ": " + _result;
            return message;
        }

        /// <summary>
        /// Returns the last error text. With asText true, the text first goes through HTMLToText,
        /// which turns an HTML error page into plain lines. After a successful call of most methods
        /// it returns null, because those methods clear _reasonPhrase.
        /// </summary>
        public string GetReasonPhrase(bool asText = false)
        {
            if (_reasonPhrase != null)
            {
                if (!asText)
                    return _reasonPhrase.ToString();
                else
                    return HTMLToText(_reasonPhrase.ToString());
            }
            return null;
        }

        /// <summary>
        /// Must run before any other request method. Calling it again starts from scratch, since it
        /// replaces both the cookie container and the client. The timeout, 10000 ms by default,
        /// applies to each request separately, including each page of the paged queries.
        /// </summary>
        public void CreateClient(int timeout = 10000)
        {
            var handler = new HttpClientHandler();
            // When a certificate was passed to the constructor, a server certificate is accepted
            // only if its hash string equals that certificate's hash string. A mismatch fails the
            // TLS handshake, the send throws, and the calling method reports the exception message
            // through the reason text.
            handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2? cert, X509Chain? chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
            {

                if (_ConnectorCertificate != null)
                {
                    if (cert.GetCertHashString() == _ConnectorCertificate.GetCertHashString())
                        return true;
                }
                else
                    return true;
                return false;
            };
            // Kept in a field so Login can read the cookies the server sets. Because the handler
            // uses this container, cookies received on one response are stored for the base
            // address.
            _cookies = new CookieContainer();
            handler.CookieContainer = _cookies;
            handler.AllowAutoRedirect = true;
            handler.UseCookies = true;
            _client = new HttpClient(handler);
            // Paths such as administration/start.htm are resolved against this base, so every
            // method passes only the part after the host and port.
            _client.BaseAddress = new Uri(_urlConnector);
            _client.Timeout = TimeSpan.FromMilliseconds(timeout);
        }

        /// <summary>
        /// Sends the reboot command with the session cookie and token, and on 2xx stores the parsed
        /// answer in _okResp. Unlike the other methods it never sets _reasonPhrase and swallows
        /// every exception, returning false. The import methods call it after setting their own
        /// message, so that message survives.
        /// </summary>
        public async Task<bool> Reboot()
        {
            string uri = "administration/perform/reboot";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                // The Cookie header comes from the cookie's ToString, which formats it as
                // name=value. Before a successful login _jsessionid is null, so this line throws
                // and control goes to the catch.
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse res = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = res;
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Performs a form login in three requests and reports success only when all three pass.
        /// Step 1 fetches the start page to get a session cookie. Step 2 posts the credentials to
        /// j_security_check with that cookie. Step 3 fetches the start page again with the new
        /// session to read the X-TOKEN. Step 2 is judged by whether the session id changed, not by
        /// its status code.
        /// </summary>
        public async Task<bool> Login(string username, string password)
        {
            string message = null;

            string uri = "administration/start.htm";
            // The password is percent-escaped so characters such as & or = cannot break the form
            // body; for example a&b becomes a%26b. A null password stays null and then formats as
            // an empty value in the body.
            password = password == null ? null : Uri.EscapeDataString(password);
            // The form body is prepared before the first request and attached to the credential
            // post in step 2.
            var queryString = new StringContent($"j_username={username}&j_password={password}", Encoding.UTF8, "application/x-www-form-urlencoded");

            try
            {
                // Plain GET without an explicit Cookie header. The handler's container receives
                // whatever session cookie the server sets on this response.
                HttpResponseMessage response = await _client.GetAsync(uri);
                var text = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    IEnumerable<Cookie> responseCookies = _cookies.GetCookies(_client.BaseAddress).Cast<Cookie>();
                    // Reads the session id issued before login from the container for the base
                    // address. FirstOrDefault yields null when the server set none, and the
                    // ToString call below then throws into the catch.
                    Cookie jsessionid1 = responseCookies.Where(c => c.Name == "JSESSIONID").FirstOrDefault();

                    uri = "administration/json-retrieve/j_security_check";
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                    request.Headers.Add("Cookie", jsessionid1.ToString());
                    request.Content = queryString;

                    response = await _client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        responseCookies = _cookies.GetCookies(_client.BaseAddress).Cast<Cookie>();
                        // Read again after the credential post so it can be compared with the id
                        // obtained in step 1.
                        Cookie jsessionid2 = responseCookies.Where(c => c.Name == "JSESSIONID").FirstOrDefault();

                        text = await response.Content.ReadAsStringAsync();
                        // Equal ids mean the server kept the unauthenticated session after the
                        // post, which this code reports as wrong or temporarily locked
                        // credentials. Only a changed id counts as a successful login.
                        if (jsessionid1.Value != jsessionid2.Value) // Anmeldung erfolgreich
                        {
                            // Stored only now, so every later method uses the authenticated
                            // session rather than the one from step 1.
                            _jsessionid = jsessionid2;

                            uri = "administration/start.htm";
                            HttpRequestMessage request3 = new HttpRequestMessage(HttpMethod.Get, uri);
                            request3.Headers.Add("Cookie", jsessionid2.ToString());
                            response = await _client.SendAsync(request3);
                            if (response.IsSuccessStatusCode)
                            {
                                responseCookies = _cookies.GetCookies(_client.BaseAddress).Cast<Cookie>();
                                // Response with X-TOKEN in textarea
                                text = await response.Content.ReadAsStringAsync();

                                // Takes the token from a hidden textarea in the start page. If
                                // that markup is missing, getBetween yields an empty string and
                                // every later call sends an empty X-TOKEN header.
                                _xtoken.Value = this.getBetween(text, "<textarea id=\"x-token\" style=\"display:none;\">", "</textarea>");

                                // The flag depends only on whether the page contains this heading
                                // text; callers read it through getPasswordChange.
                                _passwordChange = text.Contains("Managementschnittstelle Passwortänderung");
                            }
                            else
                            {
                                message = $"X-TOKEN konnte nicht angefragt werden!";
                                _reasonPhrase = message;
                                return false;
                            }
                        }
                        else
                        {
                            message = $"Zugangsdaten nicht korrekt oder temporär gesperrt!";
                            _reasonPhrase = message;
                            return false;
                        }
                    }
                    else
                    {
                        // This branch sets only the message. The shared tail below stores it and
                        // returns the failed status of step 2, which is false.
                        message = $"JSESSIONID konnte nicht angefragt werden!";
                    }
                }
                else
                    message = await getResponse(response);

                // Reached on full success, where message is still null so the reason text is
                // cleared, and on the two branches that only set a message. In those branches the
                // stored status is a failure, so false is returned.
                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        public bool getPasswordChange()
        {
            return _passwordChange;
        }

        /// <summary>
        /// Tells the server to end the session and reports failure through the reason text.
        /// _jsessionid and _xtoken keep their values after this call.
        /// </summary>
        public async Task<bool> Logout()
        {
            string message = null;

            string uri = "administration/logout";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    message = await getResponse(response);

                // message stays null on success, so a successful logout clears the reason text.
                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Returns the info model from the last successful AskForInfoModel, or null before the
        /// first one.
        /// </summary>
        public CAPIJsonKoCoInfomodell GetInfoModel()
        {
            return _infomodell;
        }
        /// <summary>
        /// Shows the plain read pattern most methods share. It sends a GET with the session cookie
        /// and token, deserializes the JSON into the field on 2xx, and otherwise builds the reason
        /// text from status and body. message stays null on success, so the reason text is cleared.
        /// A body that does not match the model throws inside ReadFromJsonAsync and ends as false
        /// through the catch.
        /// </summary>
        public async Task<bool> AskForInfoModel()
        {
            string message = null;

            string uri = "administration/json-data/infomodell";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoInfomodell infoModel = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoInfomodell>();
                    _infomodell = infoModel;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        public CAPIJsonKoCoOKResponse GetOkResponse()
        {
            return _okResp;
        }

        /// <summary>
        /// Posts the model back as JSON with default serializer options, so property names go out
        /// exactly as declared in the model class. A 2xx answer whose content says OK false still
        /// returns true, so callers must read GetOkResponse for the server's verdict.
        /// </summary>
        public async Task<bool> StoreInfoModel(CAPIJsonKoCoInfomodell infomodel)
        {
            string message = null;

            string uri = "administration/json-store/infomodell";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                // Default serializer options also write null properties as JSON null rather than
                // leaving them out.
                var jsonContent = new StringContent(JsonSerializer.Serialize(infomodel), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns whatever the last download or export stored. The same field serves both, so the
        /// caller must read it before the next such call replaces it.
        /// </summary>
        public Stream? GetDownloadstream()
        {
            return _downloadstream;
        }

        /// <summary>
        /// Asks the connector to generate a client system certificate and downloads it as a zip
        /// named after the system id. Id and type are concatenated without escaping, so they must
        /// already be URL-safe. Example: id CS1 with the default type gives a path ending in
        /// CS1.zip?certificateTyp=ECC_SEC_P256_R1.
        /// </summary>
        public async Task<bool> ErzeugenClientzertifikat(string clientsystemid, string certType = "ECC_SEC_P256_R1")
        {
            string message = null;

            string uri = "administration/download/generate-clientsystemcertificate/" + clientsystemid + ".zip" + "?certificateTyp=" + certType;
            //               administration/download/generate-clientsystemcertificate/clientsystemid.zip?certificateTyp=ECC_SEC_P256_R1 -> ist damit identisch ist
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    // The response stream itself is stored, not a buffered copy, and nothing here
                    // disposes it; the caller reads it through GetDownloadstream.
                    _downloadstream = await response.Content.ReadAsStreamAsync();
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Posts the given delete object as JSON. As with the other store calls, true means only
        /// that the HTTP status was 2xx; the server's verdict is in _okResp.
        /// </summary>
        public async Task<bool> LoeschenClientzertifikat(CAPIJsonKoCoClientCertDelete clientsystemid)
        {
            string message = null;

            string uri = "administration/perform/delete-clientsystemcertificate";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(clientsystemid), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;

            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        public string GetCertificate()
        {
            return _certificate;
        }

        /// <summary>
        /// Loads the certificate list for all client systems and keeps the certificate text of the
        /// first row whose CS_ID equals clientid, compared case-sensitively. No matching row counts
        /// as a failure with its own message even though the HTTP call succeeded, and _certificate
        /// keeps its previous value.
        /// </summary>
        public async Task<bool> AbrufenClientzertifikate(string clientid)
        {
            string message = null;

            string uri = "administration/json-arraydata/clientsystem-certificates";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    List<CAPIJsonKoCoAbrufCert> certrows = await response.Content.ReadFromJsonAsync<List<CAPIJsonKoCoAbrufCert>>();
                    // If several rows share the id, only the first in server order is used.
                    var cert = certrows.Where(z => z.CS_ID == clientid).FirstOrDefault();
                    if (cert != null)
                        _certificate = cert.CERTIFICATE;
                    else
                    {
                        message = $"Kein Client-Zertifikat für ClientsystemId={clientid} vorhanden.";
                        _reasonPhrase = message;
                        return false;
                    }
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;

            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Uploads a certificate as multipart form data with two parts. CS_ID holds the client id
        /// as text, and file holds the given string under the fixed file name Filename.pem.
        /// </summary>
        public async Task<bool> ClientsystemZertifikatUpload(string clientid, string pemstring)
        {
            string message = null;

            string uri = "administration/upload/clientsysteme/cert";
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                StringContent csIDstringContent = new StringContent(clientid, Encoding.UTF8);
                var stringContent = new StringContent(pemstring, System.Text.Encoding.UTF8, "application/octet-stream");
                MultipartFormDataContent multipartContent = new MultipartFormDataContent();
                multipartContent.Add(csIDstringContent, "CS_ID");
                multipartContent.Add(stringContent, "file", "Filename.pem");
                request.Content = multipartContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    // The body is read but not evaluated, so success depends on the status code
                    // alone.
                    var content = await response.Content.ReadAsStringAsync();
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns the configuration from the last successful AbrufenClientKonfiguration, or null
        /// before the first one.
        /// </summary>
        public CAPIJsonKoCoClientKonfiguration GetClientKonfiguration()
        {
            return _clientKonfiguration;
        }

        /// <summary>
        /// Reads the client system configuration with a POST that has no body, unlike the GET reads
        /// elsewhere. The result replaces _clientKonfiguration only on 2xx.
        /// </summary>
        public async Task<bool> AbrufenClientKonfiguration()
        {
            string message = null;

            string uri = "administration/json-retrieve/clientsysteme";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoClientKonfiguration client = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoClientKonfiguration>();
                    _clientKonfiguration = client;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Serializes the whole object it is given and posts it. Properties left null are written
        /// as JSON null because default options are used. The server's verdict goes to _okResp, and
        /// the return value reflects only the HTTP status.
        /// </summary>
        public async Task<bool> AendernClientKonfiguration(CAPIJsonKoCoClientKonfiguration clientKonfiguration)
        {
            string message = null;

            string uri = "administration/json-store/clientsysteme";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(clientKonfiguration), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns the backup password from the last validated export; it stays null until an
        /// export has passed its byte check.
        /// </summary>
        public string GetPassword()
        {
            return _password;
        }

        /// <summary>
        /// Exports the configuration in two steps. A POST with the ICCSN object asks the connector
        /// to prepare a backup and answers with OK, a download token and a password. A GET then
        /// fetches config.p7e with that token. The download is buffered and checked before it is
        /// exposed, so a non-backup page is rejected instead of being stored as a backup.
        /// </summary>
        public async Task<bool> ExportKonfiguratonsdaten(CAPIJsonKoCoExportConfigICCSN iccsn)
        {
            string message = null;

            string uri = "administration/perform/prepare-cfg-download";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(iccsn), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    string r = await response.Content.ReadAsStringAsync();
                    // Web defaults make property matching case-insensitive, so OK, token and
                    // password bind whatever casing the server uses in its JSON.
                    CAPIJsonKoCoExportConfigResponse tokenResp = JsonSerializer.Deserialize<CAPIJsonKoCoExportConfigResponse>(r, new JsonSerializerOptions(JsonSerializerDefaults.Web));

                    if (tokenResp.OK)
                    {
                        // The token is appended unescaped, exactly as the prepare call delivered
                        // it.
                        uri = "administration/download/config/config.p7e?token=" + tokenResp.token;

                        HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Get, uri);
                        request1.Headers.Add("Cookie", _jsessionid.ToString());
                        request1.Headers.Add("X-TOKEN", _xtoken.Value);
                        response = await _client.SendAsync(request1);

                        if (response.IsSuccessStatusCode)
                        {
                            // Sicherung ist zwingend ein CMS-enveloped (verschlüsseltes) Paket -> erster Byte 0x30 (CMS-SEQUENCE-Tag). CMS(DER) beginnt immer mit SEQUENCE
                            // (0x30) = 48 (und ASN.1 verbietet führende Null-Oktetts)
                            var stream = await response.Content.ReadAsStreamAsync();
                            byte[] sicherungBytes;
                            // Buffering the whole body lets the first byte be checked, and the
                            // data is then offered again from position zero through a fresh
                            // MemoryStream.
                            using (var downloadMs = new MemoryStream())
                            {
                                await stream.CopyToAsync(downloadMs);
                                sicherungBytes = downloadMs.ToArray();
                            }

                            // An empty body fails here too, because Length zero is tested before
                            // index zero is read.
                            if (sicherungBytes.Length == 0 || sicherungBytes[0] != 48)
                            {
                                message = "Der Konnektor lieferte statt der Sicherung eine ungültige Antwort (vermutlich wurde " +
                                          "die Sitzung durch eine andere Anmeldung unterbrochen). Bitte den Export erneut ausführen.";
                                _reasonPhrase = message;
                                return false;
                            }

                            _downloadstream = new MemoryStream(sicherungBytes);

                            // Stored only after the check passed, so GetPassword never returns a
                            // password for a rejected download.
                            _password = tokenResp.password;
                        }
                        else
                        {
                            // Response war nicht OK
                            message = await getResponse(response);
                        }
                    }
                    else
                    {
                        // Response war textbasiert
                        message = $"Token-Response: NOK — {r}";
                        // The raw JSON of the refusal goes into the message so the caller sees
                        // what the connector answered.
                        _reasonPhrase = message;
                        return false;
                    }
                }
                else
                {
                    // Response war nicht OK
                    message = await getResponse(response);
                }
                _reasonPhrase = message;
                // After a full success message is still null and the reason text is cleared. After
                // a failed download, message holds the status text and the status, false, is
                // returned.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        //Import Step 1: Pruefung der Konfiguration
        public async Task<bool> PruefeImportSicherung(CAPIJsonKoCoImportConfigRequest1 passw, byte[] backupFile)
        {
            // Checks a backup without applying it. Step 1 sends the password object to
            // prepare-cfg-upload, and step 2 uploads the file. True means the connector decrypted
            // the file and answered OK; nothing is persisted. On that true path _reasonPhrase
            // keeps what the previous call left there, while every other outcome stores a message
            // and returns false.
            string message = null;

            string uri = "administration/perform/prepare-cfg-upload";
            try
            {
                // The password travels as a JSON body on a GET request, the same way every import
                // step is sent in this class.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(passw), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse response1 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = response1;
                    // A 2xx whose content says OK false stops the check before the file is
                    // uploaded.
                    if (_okResp.OK)
                    {
                        // Step 2
                        uri = "administration/upload/config";
                        HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Post, uri);
                        request1.Headers.Add("Cookie", _jsessionid.ToString());
                        request1.Headers.Add("X-TOKEN", _xtoken.Value);
                        request1.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                        var formContent = new MultipartFormDataContent();
                        // A null backupFile leaves the form empty, so the upload goes out without
                        // a file part and the answer depends on the server.
                        if (backupFile != null)
                            formContent.Add(new ByteArrayContent(backupFile, 0, backupFile.Length), "backupFile", "backupFile");

                        request1.Content = formContent;
                        HttpResponseMessage response2 = await _client.SendAsync(request1);
                        response = response2;

                        if (response.IsSuccessStatusCode)
                        {
                            var resp = await response.Content.ReadAsStringAsync();
                            string resultMsg = resp;

                            // Parsed from the text already read, so the same text can be quoted in
                            // the failure message. Web defaults bind OK regardless of casing.
                            var tokenResp = JsonSerializer.Deserialize<CAPIJsonKoCoImportConfigResponse2>(resultMsg, new JsonSerializerOptions(JsonSerializerDefaults.Web));
                            if (tokenResp != null && tokenResp.OK)
                            {
                                return true;
                            }
                            else
                            {
                                message = "Entschlüsselung fehlgeschlagen: " + resultMsg;

                            }
                        }
                        else
                        {
                            // Response war nicht OK
                            var getMessage = await getResponse(response);
                            message = getMessage;
                        }
                    }
                    else
                    {
                        // Prefers the server's MESSAGE; a null or empty MESSAGE gives the fixed
                        // fallback text.
                        message = string.IsNullOrEmpty(_okResp.MESSAGE) ? "prepare-cfg-upload NOK" : _okResp.MESSAGE;
                    }
                }
                else
                {
                    // Response war nicht OK
                    var getMessage = await getResponse(response);
                    message = getMessage;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Runs the whole import in five chained requests: password, file upload, persist-ak-cfg
        /// with the reference from step 2, persist-kt-cfg with the terminal data from step 3, and
        /// persist-nk-cfg. The references returned along the way tie the later steps to the same
        /// upload. A content refusal in step 4 or 5 still triggers Reboot, as does success of step
        /// 5, but an HTTP failure at any step does not.
        /// </summary>
        public async Task<bool> ImportKonfiguratonsdaten(CAPIJsonKoCoImportConfigRequest1 passw, byte[] backupFile)
        {
            string message = null;

            string uri = "administration/perform/prepare-cfg-upload";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(passw), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse response1 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = response1;
                    if (_okResp.OK)
                    {
                        // Step 2
                        uri = "administration/upload/config";
                        HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Post, uri);
                        request1.Headers.Add("Cookie", _jsessionid.ToString());
                        request1.Headers.Add("X-TOKEN", _xtoken.Value);
                        request1.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                        var formContent = new MultipartFormDataContent();
                        if (backupFile != null)
                            formContent.Add(new ByteArrayContent(backupFile, 0, backupFile.Length), "backupFile", "backupFile");

                        request1.Content = formContent;
                        response = await _client.SendAsync(request1);

                        if (response.IsSuccessStatusCode)
                        {
                            // AK-Konfigurationsdaten erhalten -> übernehmen
                            CAPIJsonKoCoImportConfigResponse2 response2 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoImportConfigResponse2>();
                            // Step 2 returned 2xx but its content says the data was not accepted,
                            // so the method returns before any persist step runs.
                            if (!response2.OK)
                            {
                                message = $"Schritt 2 (Übernahme der AK-Konfigurationsdaten): Nicht übernommen!";
                                _reasonPhrase = message;
                                return false;
                            }

                            // Step 3
                            uri = "administration/perform/persist-ak-cfg";
                            CAPIJsonKoCoImportConfigRequest3 apisend3 = new CAPIJsonKoCoImportConfigRequest3();
                            // Only the reference from step 2 is forwarded. The answer carries the
                            // card terminal configuration that step 4 needs.
                            apisend3.CfgReference = response2.CfgReference;
                            HttpRequestMessage request3 = new HttpRequestMessage(HttpMethod.Get, uri);
                            request3.Headers.Add("Cookie", _jsessionid.ToString());
                            request3.Headers.Add("X-TOKEN", _xtoken.Value);
                            jsonContent = new StringContent(JsonSerializer.Serialize(apisend3), Encoding.UTF8, "application/json");
                            request3.Content = jsonContent;
                            response = await _client.SendAsync(request3);

                            if (response.IsSuccessStatusCode)
                            {
                                // KT-Konfigurationsdaten erhalten -> übernehmen
                                CAPIJsonKoCoImportConfigResponse3 response3 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoImportConfigResponse3>();

                                // Step 4
                                uri = "administration/perform/persist-kt-cfg";
                                CAPIJsonKoCoImportConfigRequest4 apisend4 = new CAPIJsonKoCoImportConfigRequest4();
                                // Step 4 sends the terminal configurations, reference and
                                // connector fingerprint from the step 3 answer back unchanged.
                                apisend4.CT_CONFIGS = response3.CT_CONFIGS;
                                apisend4.CfgReference = response3.CfgReference;
                                apisend4.Konnektor_C_SAK_AUT_FINGERPRINT = response3.Konnektor_C_SAK_AUT_FINGERPRINT;
                                HttpRequestMessage request4 = new HttpRequestMessage(HttpMethod.Get, uri);
                                request4.Headers.Add("Cookie", _jsessionid.ToString());
                                request4.Headers.Add("X-TOKEN", _xtoken.Value);
                                jsonContent = new StringContent(JsonSerializer.Serialize(apisend4), Encoding.UTF8, "application/json");
                                request4.Content = jsonContent;
                                response = await _client.SendAsync(request4);

                                if (response.IsSuccessStatusCode)
                                {
                                    // Step 4 response OK -> Step 5 starten
                                    CAPIJsonKoCoOKResponse response4 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                                    _okResp = response4;
                                    // Step 4 is judged by the OK flag in its content, not only by
                                    // its HTTP status.
                                    if (_okResp.OK)
                                    {
                                        // Step 5
                                        uri = "administration/perform/persist-nk-cfg";
                                        CAPIJsonKoCoImportConfigRequest3 apisend5 = new CAPIJsonKoCoImportConfigRequest3();
                                        // Step 5 takes its reference from the step 3 answer, not
                                        // from the step 2 answer.
                                        apisend5.CfgReference = response3.CfgReference;
                                        HttpRequestMessage request5 = new HttpRequestMessage(HttpMethod.Get, uri);
                                        request5.Headers.Add("Cookie", _jsessionid.ToString());
                                        request5.Headers.Add("X-TOKEN", _xtoken.Value);
                                        jsonContent = new StringContent(JsonSerializer.Serialize(apisend5), Encoding.UTF8, "application/json");
                                        request5.Content = jsonContent;
                                        response = await _client.SendAsync(request5);

                                        if (response.IsSuccessStatusCode)
                                        {
                                            var content = await response.Content.ReadAsStringAsync();
                                            CAPIJsonKoCoOKResponse response5 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                                            _okResp = response5;
                                            if (_okResp.OK)
                                            {
                                                // After a fully accepted import the connector is
                                                // rebooted. Reboot's result is ignored, and it
                                                // replaces _okResp with its own answer. The flow
                                                // then falls through to the tail, which clears the
                                                // reason text and returns the 2xx status of step 5,
                                                // true.
                                                await Reboot();
                                            }
                                            else
                                            {
                                                message = $"Schritt 5 (Übernahme der NK-Konfigurationsdaten): Nicht übernommen!";
                                                _reasonPhrase = message;
                                                // The message is stored before Reboot runs, and
                                                // Reboot never changes _reasonPhrase, so the refusal
                                                // text survives the restart.
                                                await Reboot();
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            // Step failures in the import flows use only the
                                            // reason phrase, prefixed with the step name, rather
                                            // than the full text that getResponse builds.
                                            message = $"Schritt 5 (Übernahme der NK-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                                        }
                                    }
                                    else
                                    {
                                        message = $"Schritt 4 (Übernahme der KT-Konfigurationsdaten): Nicht übernommen!";
                                        _reasonPhrase = message;
                                        await Reboot();
                                        return false;
                                    }
                                }
                                else
                                {
                                    message = $"Schritt 4 (Übernahme der KT-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                                }
                            }
                            else
                            {
                                message = $"Schritt 3 (Übernahme der AK-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                            }
                        }
                        else
                        {
                            message = $"Schritt 2 (Übernahme der AK-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                        }
                    }
                    else
                    {
                        message = $"Schritt 1 (Passwortübergabe): Nicht übernommen!";
                        _reasonPhrase = message;
                        return false;
                    }
                }
                else
                {
                    message = $"Schritt 1 (Passwortübergabe): " + response.ReasonPhrase.ToString();
                }

                _reasonPhrase = message;
                // response always holds the last request sent, so the return value reflects
                // whichever step ran last.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        //Import Step 1: Pruefung und Übernahme der AK-Konfiguration
        public async Task<CAPIJsonKoCoImportConfigResponse3> ImportSicherungVorbereiten(CAPIJsonKoCoImportConfigRequest1 passw, byte[] backupFile)
        {
            // First half of a split import. It runs steps 1 to 3 like ImportKonfiguratonsdaten and
            // returns the step 3 answer, from which the caller builds the step 4 request. Every
            // failure returns null with the reason text set. Unlike the all-in-one method, the
            // step 3 answer must also carry OK true here.
            string message = null;

            string uri = "administration/perform/prepare-cfg-upload";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(passw), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse response1 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = response1;
                    if (_okResp.OK)
                    {
                        // Step 2
                        uri = "administration/upload/config";
                        HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Post, uri);
                        request1.Headers.Add("Cookie", _jsessionid.ToString());
                        request1.Headers.Add("X-TOKEN", _xtoken.Value);
                        request1.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
                        var formContent = new MultipartFormDataContent();
                        if (backupFile != null)
                            formContent.Add(new ByteArrayContent(backupFile, 0, backupFile.Length), "backupFile", "backupFile");

                        request1.Content = formContent;
                        response = await _client.SendAsync(request1);

                        if (response.IsSuccessStatusCode)
                        {
                            // AK-Konfigurationsdaten erhalten -> übernehmen
                            CAPIJsonKoCoImportConfigResponse2 response2 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoImportConfigResponse2>();
                            // A content refusal at step 2 returns null before any persist step has
                            // run.
                            if (!response2.OK)
                            {
                                message = $"Schritt 2 (Übernahme der AK-Konfigurationsdaten): Nicht übernommen!";
                                _reasonPhrase = message;
                                return null;
                            }

                            // Step 3
                            uri = "administration/perform/persist-ak-cfg";
                            CAPIJsonKoCoImportConfigRequest3 apisend3 = new CAPIJsonKoCoImportConfigRequest3();
                            apisend3.CfgReference = response2.CfgReference;
                            HttpRequestMessage request3 = new HttpRequestMessage(HttpMethod.Get, uri);
                            request3.Headers.Add("Cookie", _jsessionid.ToString());
                            request3.Headers.Add("X-TOKEN", _xtoken.Value);
                            jsonContent = new StringContent(JsonSerializer.Serialize(apisend3), Encoding.UTF8, "application/json");
                            request3.Content = jsonContent;
                            response = await _client.SendAsync(request3);

                            if (response.IsSuccessStatusCode)
                            {
                                // KT-Konfigurationsdaten erhalten -> übernehmen
                                CAPIJsonKoCoImportConfigResponse3 response3 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoImportConfigResponse3>();
                                // A null body and OK false both count as a refusal.
                                if (response3 != null && response3.OK)
                                {
                                    return response3;
                                }
                                else
                                {
                                    message = $"Schritt 3 (Übernahme der AK-Konfigurationsdaten): Nicht übernommen!";
                                    _reasonPhrase = message;
                                    return null;
                                }
                            }
                            else
                            {
                                message = $"Schritt 3 (Übernahme der AK-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                            }
                        }
                        else
                        {
                            message = $"Schritt 2 (Übernahme der AK-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                        }
                    }
                    else
                    {
                        message = $"Schritt 1 (Passwortübergabe): Nicht übernommen!";
                        _reasonPhrase = message;
                        return null;
                    }
                }
                else
                {
                    message = $"Schritt 1 (Passwortübergabe): " + response.ReasonPhrase.ToString();
                }

                _reasonPhrase = message;
                // Reached only after an HTTP failure at step 1, 2 or 3; the step-specific message
                // was stored just above.
                return null;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return null;
        }

        //Import Step2 nach der übernahme der Daten
        public async Task<bool> ImportSicherungAbschliessen(CAPIJsonKoCoImportConfigRequest4 request4)
        {
            // Second half of the split import. It sends the caller's step 4 request, then step 5
            // with the reference from that same request, and reboots on success or on a content
            // refusal. The request should carry CT_CONFIGS, CfgReference and the fingerprint from
            // ImportSicherungVorbereiten's result, as the all-in-one import builds it.
            string message = null;

            string uri = "administration/perform/persist-kt-cfg";
            try
            {
                HttpRequestMessage request3 = new HttpRequestMessage(HttpMethod.Get, uri);
                request3.Headers.Add("Cookie", _jsessionid.ToString());
                request3.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(request4), Encoding.UTF8, "application/json");
                request3.Content = jsonContent;
                HttpResponseMessage response = await _client.SendAsync(request3);

                if (response.IsSuccessStatusCode)
                {
                    // Step 4 response OK -> Step 5 starten
                    CAPIJsonKoCoOKResponse response4 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = response4;
                    if (_okResp.OK)
                    {
                        // Step 5
                        uri = "administration/perform/persist-nk-cfg";
                        CAPIJsonKoCoImportConfigRequest3 apisend5 = new CAPIJsonKoCoImportConfigRequest3();
                        // Same reference as in step 4, so both persist calls address the same
                        // uploaded backup.
                        apisend5.CfgReference = request4.CfgReference;
                        HttpRequestMessage request5 = new HttpRequestMessage(HttpMethod.Get, uri);
                        request5.Headers.Add("Cookie", _jsessionid.ToString());
                        request5.Headers.Add("X-TOKEN", _xtoken.Value);
                        jsonContent = new StringContent(JsonSerializer.Serialize(apisend5), Encoding.UTF8, "application/json");
                        request5.Content = jsonContent;
                        response = await _client.SendAsync(request5);

                        if (response.IsSuccessStatusCode)
                        {
                            CAPIJsonKoCoOKResponse response5 = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                            _okResp = response5;
                            if (_okResp.OK)
                            {
                                // Returns true only after step 5 answered OK; Reboot's own result
                                // is not considered.
                                await Reboot();
                                return true;
                            }
                            else
                            {
                                message = $"Schritt 5 (Übernahme der NK-Konfigurationsdaten): Nicht übernommen!";
                                _reasonPhrase = message;
                                await Reboot();
                                return false;
                            }
                        }
                        else
                        {
                            message = $"Schritt 5 (Übernahme der NK-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                        }
                    }
                    else
                    {
                        message = $"Schritt 4 (Übernahme der KT-Konfigurationsdaten): Nicht übernommen!";
                        _reasonPhrase = message;
                        await Reboot();
                        return false;
                    }
                }
                else
                {
                    message = $"Schritt 4 (Übernahme der KT-Konfigurationsdaten): " + response.ReasonPhrase.ToString();
                }

                _reasonPhrase = message;
                // An HTTP failure of step 4 or step 5 ends here with false and no reboot.
                return false;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns the registration settings from the last successful
        /// AbrufenRegistrierungskonfiguration.
        /// </summary>
        public CAPIJsonKoCoRegistrierungService GetRegistrierungsstatus()
        {
            return _Registrierungsstatus;
        }

        /// <summary>
        /// Reads the registration service settings into _Registrierungsstatus. The field keeps its
        /// previous value on any failure.
        /// </summary>
        public async Task<bool> AbrufenRegistrierungskonfiguration()
        {
            string message = null;

            string uri = "administration/json-retrieve/registrationservice";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoRegistrierungService registration = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoRegistrierungService>();
                    _Registrierungsstatus = registration;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        public CAPIJsonKoCoRegistrierungResponse GetRegistrierungsresponse()
        {
            return _Registrierungsresponse;
        }

        /// <summary>
        /// Serves both directions. The flag only switches the endpoint between register and
        /// deregister, and the body carries the same contract id and card ICCSN either way. On 2xx
        /// the parsed answer replaces _Registrierungsresponse.
        /// </summary>
        public async Task<bool> ExecRegistrierung(string contractid, string smcbiccsn, bool Deregistrierung = false)
        {
            string message = null;

            string uri = "administration/perform/register";
            if (Deregistrierung)
                uri = "administration/perform/deregister";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoRegistrierungRequest apiregister = new CAPIJsonKoCoRegistrierungRequest();
                apiregister.MGM_ZGDP_CONTRACTID = contractid;
                apiregister.MGM_ZGDP_SMCB = smcbiccsn;
                var jsonContent = new StringContent(JsonSerializer.Serialize(apiregister), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoRegistrierungResponse exereg = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoRegistrierungResponse>();
                    _Registrierungsresponse = exereg;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Returns the filtered row count of the last ProtokollSuchen call.
        /// </summary>
        public long GetAnzahlEvents()
        {
            return _anzahlEvents;
        }

        /// <summary>
        /// Pages through the sys log 500 rows at a time, keeps rows whose timestamp lies between
        /// dateFrom and dateTo inclusive, narrows them by the search terms, and appends the
        /// survivors to _systemProtocol. Paging stops on an empty page, once the rows received
        /// reach the server's total, or at the first HTTP failure. Example: a total of 1200 arrives
        /// as pages of 500, 500 and 200, and the loop ends after the third request.
        /// </summary>
        public async Task<bool> ProtokollSuchen(DateTime dateFrom, DateTime dateTo, string searchstring)
        {
            string message = null;

            string uri = "administration/json-data/log/sys/sys"; // nur TV3-Events suchen ( sys ist der TV3-Manager-Ordner)


            try
            {
                // These initial objects are replaced inside the loop. response is read after the
                // loop, so the result is the status of the last page requested.
                HttpRequestMessage request = new HttpRequestMessage();
                HttpResponseMessage response = new HttpResponseMessage();

                Boolean end = false;
                int page = 1;
                int rows = 500;
                int rowCurrent = 0;

                // Both results are reset on each call, so one search never mixes with rows from an
                // earlier one.
                _anzahlEvents = 0;
                _systemProtocol.Clear();

                // Split on % always gives at least one element, and an empty search string gives
                // one empty term, which every text contains. Example: Fehler%Karte%5 keeps rows
                // whose TEXT contains Fehler and whose PARAMETERS contain both Karte and 5.
                String[] searches = searchstring.Split('%');
                while (!end)
                {

                    // page and rows go into the query string; the POST itself carries no body.
                    string urlpage = $"{uri}?page={page}&rows={rows}";

                    request = new HttpRequestMessage(HttpMethod.Post, urlpage);
                    request.Headers.Add("Cookie", _jsessionid.ToString());
                    request.Headers.Add("X-TOKEN", _xtoken.Value);

                    response = await _client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        // Datum/Zeit im Format "TIMESTAMP":"26.12.2019 10:54:18.123"

                        List<CAPIJsonKoCoProtokolleintragRow> resRows = new List<CAPIJsonKoCoProtokolleintragRow>();
                        CAPIJsonKoCoProtokolleintragResponse protokolleintragResponse = new CAPIJsonKoCoProtokolleintragResponse();
                        // A failure to parse the body or any timestamp is swallowed and resRows
                        // stays empty for this page. If the body itself was read, paging still
                        // goes on based on its row count.
                        try
                        {
                            protokolleintragResponse = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoProtokolleintragResponse>();

                            // Suche auf das Datum eingrenzen
                            resRows = protokolleintragResponse.rows.Where(r => DateTime.Compare(DateTime.Parse(r.TIMESTAMP, new CultureInfo("de-DE")), dateFrom) >= 0)
                                                                   .Where(r => DateTime.Compare(DateTime.Parse(r.TIMESTAMP, new CultureInfo("de-DE")), dateTo) <= 0)
                                                                            .ToList();

                        }
                        catch (Exception)
                        {
                        }

                        // Checked against the unfiltered page, so a page whose rows all fall
                        // outside the date range still advances the paging.
                        if (protokolleintragResponse.rows == null || protokolleintragResponse.rows.Count == 0)
                        {
                            // keine Rows mehr gefunden => Ende
                            end = true;
                        }
                        else
                        {
                            // den kompletten Text nach den Suchbegriffen untersuchen
                            if (searches.Length > 0)
                            {
                                // nach dem ersten Argument filtern
                                resRows = resRows.Where(r => r.TEXT.Contains(searches[0])).ToList();
                                // Terms after the first are applied one after another to the
                                // already filtered list, each one narrowing it further.
                                int i = 1;
                                // jetzt nach den weiteren Argumenten in der resultierten Ergebnisliste filtern
                                while (i < searches.Length)
                                {
                                    // Later terms are matched against PARAMETERS, not TEXT.
                                    // Matching is case-sensitive, as string Contains is by
                                    // default.
                                    resRows = resRows.Where(r => r.PARAMETERS.Contains(searches[i])).ToList();
                                    i++;
                                }
                            }

                            // Counts only rows that passed both the date filter and the text
                            // filter, summed across pages.
                            _anzahlEvents += resRows.Count;
                            _systemProtocol.AddRange(resRows);
                            // Progress is measured in raw rows received, not filtered rows,
                            // because only raw rows can be compared with the server's total.
                            rowCurrent += protokolleintragResponse.rows.Count;
                            if (rowCurrent >= protokolleintragResponse.total)
                            {
                                // gleich sind wir schneller Fertig
                                end = true;
                            }
                        }
                    }
                    else
                    {
                        message = await getResponse(response);
                        end = true;
                    }
                    // page also advances after the final request; the value is not used after the
                    // loop.
                    page++;
                }

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Returns the rows from the last ProtokollDateiSuchen call; an empty list after a call
        /// that found nothing.
        /// </summary>
        public List<CAPIJsonKoCoProtokolleintragRow> GetLogEntries()
        {
            return _logEntries;
        }

        /// <summary>
        /// Uses the same paging and date filter as ProtokollSuchen but reads any log chosen by type
        /// and name, with no text filter, into _logEntries. The path is built as log/type/name, so
        /// the defaults read log/sys/sys. The list is replaced at the start, so a failed call
        /// leaves only the rows gathered before the failure.
        /// </summary>
        public async Task<bool> ProtokollDateiSuchen(DateTime dateFrom, DateTime dateTo, string protokollName = "sys", string protokollType = "sys")
        {
            string message = null;
            string uri = "administration/json-data/log/" + protokollType + "/" + protokollName;
            _logEntries = new List<CAPIJsonKoCoProtokolleintragRow>();
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();
                HttpResponseMessage response = new HttpResponseMessage();

                Boolean end = false;
                int page = 1;
                int rows = 500;
                int rowCurrent = 0;

                while (!end)
                {

                    string urlpage = $"{uri}?page={page}&rows={rows}";

                    request = new HttpRequestMessage(HttpMethod.Post, urlpage);
                    request.Headers.Add("Cookie", _jsessionid.ToString());
                    request.Headers.Add("X-TOKEN", _xtoken.Value);

                    response = await _client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        List<CAPIJsonKoCoProtokolleintragRow> resRows = new List<CAPIJsonKoCoProtokolleintragRow>();
                        CAPIJsonKoCoProtokolleintragResponse protokolleintragResponse = new CAPIJsonKoCoProtokolleintragResponse();
                        try
                        {
                            protokolleintragResponse = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoProtokolleintragResponse>();

                            // Looked up once per page and shared by both date filters. German
                            // culture reads day before month, so 03.04 means the third day of the
                            // fourth month.
                            CultureInfo ci = CultureInfo.GetCultureInfoByIetfLanguageTag("de-DE");

                            // Suche auf das Datum eingrenzen
                            resRows = protokolleintragResponse.rows
                                .Where(r => DateTime.Compare(DateTime.Parse(r.TIMESTAMP, ci), dateFrom) >= 0)
                                .Where(r => DateTime.Compare(DateTime.Parse(r.TIMESTAMP, ci), dateTo) <= 0)
                                .ToList();
                        }
                        catch (Exception)
                        {
                        }

                        if (protokolleintragResponse.rows == null || protokolleintragResponse.rows.Count == 0)
                        {
                            // keine Rows mehr gefunden => Ende
                            end = true;
                        }
                        else
                        {
                            // Unlike ProtokollSuchen, no count field is updated; callers take the
                            // count from the list.
                            _logEntries.AddRange(resRows);

                            rowCurrent += protokolleintragResponse.rows.Count;
                            if (rowCurrent >= protokolleintragResponse.total)
                            {
                                // gleich sind wir schneller Fertig
                                end = true;
                            }
                        }
                    }
                    else
                    {
                        message = await getResponse(response);
                        end = true;
                    }
                    page++;
                }
                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Posts the terminal id and the requested correlation value. The server's verdict is in
        /// _okResp, and true reflects only the HTTP status.
        /// </summary>
        public async Task<bool> KartenterminalKorrelieren(string CtId, string correlation)
        {
            string message = null;

            string uri = "administration/perform/correlate-ct";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoKorrelierenRequest apiKorrelieren = new CAPIJsonKoCoKorrelierenRequest();
                apiKorrelieren.CTID = CtId;
                apiKorrelieren.CORRELATION = correlation;
                var jsonContent = new StringContent(JsonSerializer.Serialize(apiKorrelieren), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Starts terminal discovery with an empty POST. It returns no terminals;
        /// KartenterminalAbrufen reads the resulting list.
        /// </summary>
        public async Task<bool> KartenterminalFinden()
        {
            string message = null;

            string uri = "administration/perform/discover-cts";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Identifies the terminal to delete by CTID in a JSON body. The verdict is in _okResp.
        /// </summary>
        public async Task<bool> KartenterminalLoeschen(string CtId)
        {
            string message = null;

            string uri = "administration/perform/delete-ct";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoDeleteCTID ctid = new CAPIJsonKoCoDeleteCTID();
                ctid.CTID = CtId;
                var jsonContent = new StringContent(JsonSerializer.Serialize(ctid), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns the list from the last KartenterminalAbrufen call, or null before the first one.
        /// </summary>
        public List<CAPIJsonKoCoKARTENTERMINAL> GetKartenterminals()
        {
            if (_kartenterminals != null)
                return _kartenterminals;
            return null;
        }

        /// <summary>
        /// Adds a terminal by network address, with port 4742 by default. The server's verdict
        /// lands in _okResp, and the return value reflects only the HTTP status.
        /// </summary>
        public async Task<bool> KartenterminalZuweisen(string ipAddress, int port = 4742, string macAddress = "", string hostname = "")
        {
            string message = null;

            string uri = "administration/perform/add-ct";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoKartenterminalRequest apikartenterminal = new CAPIJsonKoCoKartenterminalRequest();
                apikartenterminal.IP_ADRESS = ipAddress;
                apikartenterminal.TCP_PORT = port;
                apikartenterminal.MAC_ADRESS = macAddress;
                apikartenterminal.HOSTNAME = hostname;
                // Null properties are left out of the JSON. The defaults for MAC address and
                // hostname are empty strings, not null, so they are sent as empty values unless
                // the caller passes null.
                var jsonContent = new StringContent(JsonSerializer.Serialize(apikartenterminal, new JsonSerializerOptions()
                {
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                }), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Connects a known terminal by id in a single post. The request class names its property
        /// CtId, while the delete request names it CTID.
        /// </summary>
        public async Task<bool> KartenterminalVerbinden(string CtId)
        {
            string message = null;

            string uri = "administration/perform/connect-ct";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoConnectCTID ctid = new CAPIJsonKoCoConnectCTID();
                ctid.CtId = CtId;
                var jsonContent = new StringContent(JsonSerializer.Serialize(ctid), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Sends all terminal settings at once. With default options, a null hostname or admin
        /// password is written as JSON null instead of being left out as in KartenterminalZuweisen.
        /// AutomaticUpdate is passed through as the string given, false by default.
        /// </summary>
        public async Task<bool> KartenterminalAktualisieren(string ctid, string ipAddress, int port = 4742, string hostname = null, string adminUsername = "admin", string adminPassword = null, string AutomaticUpdate = "false")
        {
            string message = null;

            string uri = "administration/perform/update-ct";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoKartenterminalAktualisieren apikartenterminal = new CAPIJsonKoCoKartenterminalAktualisieren();
                apikartenterminal.CTID = ctid;
                apikartenterminal.IP_ADRESS = ipAddress;
                apikartenterminal.TCP_PORT = port;
                apikartenterminal.HOSTNAME = hostname;
                apikartenterminal.ADMIN_USERNAME = adminUsername;
                apikartenterminal.ADMIN_PASSWORD = adminPassword;
                apikartenterminal.MGM_KSR_AUTO_UPDATE_CT = AutomaticUpdate;
                var jsonContent = new StringContent(JsonSerializer.Serialize(apikartenterminal), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns the list from the last KartenAbrufen call, or null before the first one.
        /// </summary>
        public List<CAPIJsonKoCoKARTE> GetKarten()
        {
            if (_karten != null)
                return _karten;
            return null;
        }

        /// <summary>
        /// Pages through the card list 50 rows at a time into a local list, then publishes it to
        /// _karten. It stops on an empty page, when rows received reach the total, or on an HTTP
        /// failure. Example: a total of 120 arrives as 50, 50 and 20 rows, reaching 120 on page 3.
        /// The list is published even after a failed page, so GetKarten may then return only the
        /// earlier pages.
        /// </summary>
        public async Task<bool> KartenAbrufen()
        {
            string message = null;

            string uri = "administration/json-data/cards";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();
                HttpResponseMessage response = new HttpResponseMessage();
                List<CAPIJsonKoCoKARTE> karten = new List<CAPIJsonKoCoKARTE>();


                Boolean end = false;
                int page = 1;
                int rows = 50;
                int rowCurrent = 0;

                while (!end)
                {

                    string urlpage = $"{uri}?page={page}&rows={rows}";

                    request = new HttpRequestMessage(HttpMethod.Post, urlpage);
                    request.Headers.Add("Cookie", _jsessionid.ToString());
                    request.Headers.Add("X-TOKEN", _xtoken.Value);

                    response = await _client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        CAPIJsonKoCoKartenResponse resKarten = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoKartenResponse>();

                        // An empty page ends paging even if fewer rows than the total have
                        // arrived.
                        if (resKarten.rows.Count == 0)
                        {
                            // keine weiteren Karten gefunden => Ende
                            end = true;
                        }
                        else
                        {
                            rowCurrent += resKarten.rows.Count;
                            // The total is checked before this page's rows are added, but the rows
                            // are still added in the same pass.
                            if (rowCurrent >= resKarten.total)
                            {
                                // gleich sind wir schneller Fertig
                                end = true;
                            }
                            foreach (var karte in resKarten.rows)
                            {
                                karten.Add(karte);
                            }
                        }
                    }
                    else
                    {
                        message = await getResponse(response);
                        end = true;
                    }
                    page++;
                }

                _karten = karten;
                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Uses the same paging as KartenAbrufen for card terminals, 50 rows per page. The result
        /// replaces _kartenterminals even after a failed page.
        /// </summary>
        public async Task<bool> KartenterminalAbrufen()
        {
            string message = null;

            string uri = "administration/json-data/cardterminals";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage();
                HttpResponseMessage response = new HttpResponseMessage();
                List<CAPIJsonKoCoKARTENTERMINAL> kartenterminals = new List<CAPIJsonKoCoKARTENTERMINAL>();


                Boolean end = false;
                int page = 1;
                int rows = 50;
                int rowCurrent = 0;

                while (!end)
                {

                    string urlpage = $"{uri}?page={page}&rows={rows}";

                    request = new HttpRequestMessage(HttpMethod.Post, urlpage);
                    request.Headers.Add("Cookie", _jsessionid.ToString());
                    request.Headers.Add("X-TOKEN", _xtoken.Value);

                    response = await _client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        CAPIJsonKoCoKartenterminalResponse resKT = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoKartenterminalResponse>();

                        if (resKT.rows.Count == 0)
                        {
                            // keine weiteren Kartenterminals gefunden => Ende
                            end = true;
                        }
                        else
                        {
                            rowCurrent += resKT.rows.Count;
                            if (rowCurrent >= resKT.total)
                            {
                                // gleich sind wir schneller Fertig
                                end = true;
                            }
                            foreach (var karte in resKT.rows)
                            {
                                kartenterminals.Add(karte);
                            }
                        }
                    }
                    else
                    {
                        message = await getResponse(response);
                        end = true;
                    }
                    page++;
                }

                _kartenterminals = kartenterminals;
                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Pairs a terminal in two posts. The first starts pairing and returns an ACTION_ID. The
        /// second finishes it with that id, with FingerprintOK and Activate both sent as true, so
        /// the terminal is confirmed and activated in one call.
        /// </summary>
        public async Task<bool> KartenterminalPairen(string ctid)
        {
            string message = null;

            string uri = "administration/perform/pair-ct";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoKartenterminalPairingRequest1 jsonReq = new CAPIJsonKoCoKartenterminalPairingRequest1();
                jsonReq.CtId = ctid;
                var jsonContent = new StringContent(JsonSerializer.Serialize(jsonReq), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoKartenterminalPairingResponse pairingcontent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoKartenterminalPairingResponse>();

                    // A first answer with OK false stops the pairing before the finishing post is
                    // sent.
                    if (pairingcontent.OK)
                    {
                        // PinBoard
                        uri = "administration/perform/pair-ct-finishing";
                        HttpRequestMessage request2 = new HttpRequestMessage(HttpMethod.Post, uri);
                        request2.Headers.Add("Cookie", _jsessionid.ToString());
                        request2.Headers.Add("X-TOKEN", _xtoken.Value);
                        CAPIJsonKoCoKartenterminalPairingRequest2 jsonReq2 = new CAPIJsonKoCoKartenterminalPairingRequest2();
                        jsonReq2.FingerprintOK = true;
                        jsonReq2.ACTION_ID = pairingcontent.ACTION_ID;
                        jsonReq2.Activate = true;
                        jsonReq2.CtId = ctid;
                        jsonContent = new StringContent(JsonSerializer.Serialize(jsonReq2), Encoding.UTF8, "application/json");
                        request2.Content = jsonContent;
                        response = await _client.SendAsync(request2);

                        if (response.IsSuccessStatusCode)
                        {
                            CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                            _okResp = responseContent;
                            // Here a 2xx whose content says OK false counts as a failure, unlike
                            // most single-post methods.
                            if (!_okResp.OK)
                            {
                                message = string.IsNullOrEmpty(_okResp.MESSAGE) ? "Das Kartenterminal konnte nicht gepairt werden." : _okResp.MESSAGE;
                                _reasonPhrase = message;
                                return false;
                            }
                        }
                        else
                            message = await getResponse(response);
                    }
                    else
                    {
                        message = "Das Kartenterminal konnte nicht gepairt werden.";
                        _reasonPhrase = message;
                        return false;
                    }
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        public string GetPinStatus()
        {
            return _PINStatus;
        }

        /// <summary>
        /// Starts PIN verification for a card handle in the context of mandant, client system and
        /// workplace. On OK the returned status replaces _PINStatus; on OK false the old status
        /// stays and false is returned.
        /// </summary>
        public async Task<bool> KartenPinVerifizieren(string cardhandle, string mandantid, string clientsystemid, string workplaceid)
        {
            string message = null;

            string uri = "administration/perform/verify-pin";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoPINVerifyRequest pinReq = new CAPIJsonKoCoPINVerifyRequest();
                pinReq.MANDANT = mandantid;
                pinReq.CARDHANDLE = cardhandle;
                pinReq.CLIENTSYSTEM = clientsystemid;
                pinReq.WORKPLACE = workplaceid;
                var jsonContent = new StringContent(JsonSerializer.Serialize(pinReq), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoPINStatusResponse pinresp = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoPINStatusResponse>();

                    if (pinresp.OK)
                    {
                        _PINStatus = pinresp.PINSTATUS;
                    }
                    else
                    {
                        message = $"PIN-Status konnte nicht ermittelt werden.";
                        _reasonPhrase = message;
                        return false;
                    }
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Works like verification but only queries the status, so no workplace is sent.
        /// </summary>
        public async Task<bool> KartenPinStatusAbfrage(string cardhandle, string mandantid, string clientsystemid)
        {
            string message = null;

            string uri = "administration/perform/status-pin";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoPINStatusRequest pinreq = new CAPIJsonKoCoPINStatusRequest();
                pinreq.MANDANT = mandantid;
                pinreq.CARDHANDLE = cardhandle;
                pinreq.CLIENTSYSTEM = clientsystemid;
                var jsonContent = new StringContent(JsonSerializer.Serialize(pinreq), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoPINStatusResponse pinresp = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoPINStatusResponse>();

                    if (pinresp.OK)
                    {
                        _PINStatus = pinresp.PINSTATUS;
                    }
                    else
                    {
                        message = $"PIN-Status konnte nicht ermittelt werden.";
                        _reasonPhrase = message;
                        return false;
                    }
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;

            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        public CAPIJsonKoCoNetzwerkKonfiguration GetNetzwerkkonfigration()
        {
            return _netzwerkKonfiguration;
        }

        /// <summary>
        /// Reads the LAN and WAN settings into _netzwerkKonfiguration; the field keeps its previous
        /// value on failure.
        /// </summary>
        public async Task<bool> NetzkonfigurationAbruf()
        {
            string message = null;

            string uri = "administration/json-retrieve/lanwanservice";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoNetzwerkKonfiguration net = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoNetzwerkKonfiguration>();
                    _netzwerkKonfiguration = net;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Writes the whole network configuration object. true means only HTTP 2xx, and the content
        /// verdict is in _okResp.
        /// </summary>
        public async Task<bool> NetzkonfigurationAendern(CAPIJsonKoCoNetzwerkKonfiguration netzwerk)
        {
            string message = null;

            string uri = "administration/json-store/lanwanservice";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(netzwerk), Encoding.UTF8, "application/json");
                request.Content = jsonContent;


                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Uploads the TSL bytes as a multipart part whose name and file name are both tsl. A null
        /// array throws at its Length and is reported through the catch.
        /// </summary>
        public async Task<bool> TSLUpload(byte[] tslFile)
        {
            string message = null;

            string uri = "administration/upload/tsl";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var formContent = new MultipartFormDataContent();
                var bytecontent = new ByteArrayContent(tslFile, 0, tslFile.Length);
                formContent.Add(bytecontent, "tsl", "tsl");

                request.Content = formContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Uploads CRL bytes in the same form layout as TSLUpload, under the same part name and
        /// file name.
        /// </summary>
        public async Task<bool> CRLUpload(byte[] crlFile)
        {
            string message = null;

            string uri = "administration/upload/crl";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var formContent = new MultipartFormDataContent();
                var bytecontent = new ByteArrayContent(crlFile, 0, crlFile.Length);
                formContent.Add(bytecontent, "tsl", "tsl");
                request.Content = formContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Sends the time as text with two-digit day and month, a four-digit year and a 24-hour
        /// clock without fractions; a quarter past nine in the evening appears as 21:15:00. The
        /// DateTime is formatted as given, with no conversion between local time and UTC.
        /// </summary>
        public async Task<bool> SystemuhrStellen(DateTime Zeit)
        {
            string message = null;

            string uri = "administration/perform/set-systemtime";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoSystemuhr uhr = new CAPIJsonKoCoSystemuhr();
                uhr.TIME_TO_SET = Zeit.ToString("dd.MM.yyyy HH:mm:ss");
                var jsonContent = new StringContent(JsonSerializer.Serialize(uhr), Encoding.UTF8, "application/json");
                request.Content = jsonContent;


                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Asks the connector to fetch update information and ignores the response body. The
        /// results are read afterwards with KonnektorAktualisierungenAbrufen or
        /// KartenterminalAktualisierungenAbrufen.
        /// </summary>
        public async Task<bool> AktualisierungenErmitteln()
        {
            string message = null;

            string uri = "administration/perform/retrieve-updateinfo";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        public List<CAPIJsonKoCoKonnektorAktualisierungResponse> GetKonnektorAktualisierungen()
        {
            return _konnektorAktualisierungen;
        }

        /// <summary>
        /// Reads the connector update list as a JSON array into _konnektorAktualisierungen.
        /// </summary>
        public async Task<bool> KonnektorAktualisierungenAbrufen()
        {
            string message = null;

            string uri = "administration/json-arraydata/updates";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    List<CAPIJsonKoCoKonnektorAktualisierungResponse> konnektorupd = await response.Content.ReadFromJsonAsync<List<CAPIJsonKoCoKonnektorAktualisierungResponse>>();
                    _konnektorAktualisierungen = konnektorupd;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        public CAPIJsonKoCoAktualisierungAbruf GetKartenterminalAktualisierungen()
        {
            return _kartenterminalAktualisierungen;
        }

        /// <summary>
        /// Reads terminal updates as a single JSON object, not an array, into
        /// _kartenterminalAktualisierungen.
        /// </summary>
        public async Task<bool> KartenterminalAktualisierungenAbrufen()
        {
            string message = null;

            string uri = "administration/json-data/cardterminal-updates";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoAktualisierungAbruf ctupd = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoAktualisierungAbruf>();
                    _kartenterminalAktualisierungen = ctupd;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Schedules the updates described by the given plan object. true reflects only the HTTP
        /// status, and the verdict is in _okResp.
        /// </summary>
        public async Task<bool> AktualisierungPlanen(CAPIJsonKoCoAktualisierungPlanung AktualisierungPlanung)
        {
            string message = null;

            string uri = "administration/perform/perform-updates";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var jsonContent = new StringContent(JsonSerializer.Serialize(AktualisierungPlanung), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        public List<CAPIJsonKoCoAktualisierungStatusResponse> GetAktualisierungStatus()
        {
            return _aktualisierungStatus;
        }

        /// <summary>
        /// Reads the status of all updates as a JSON array into _aktualisierungStatus.
        /// </summary>
        public async Task<bool> AktualisierungenStatus()
        {
            string message = null;

            string uri = "administration/json-arraydata/all-update-status";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    List<CAPIJsonKoCoAktualisierungStatusResponse> updres = await response.Content.ReadFromJsonAsync<List<CAPIJsonKoCoAktualisierungStatusResponse>>();
                    _aktualisierungStatus = updres;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        /// <summary>
        /// Cancels one update job by id. Unlike the other methods, it sets the reason text on
        /// success too, to the server's MESSAGE, so GetReasonPhrase can return text after a
        /// successful call.
        /// </summary>
        public async Task<bool> AktualisierungenLoeschen(int update_id)
        {
            string responses = null;

            string uri = "administration/perform/cancel-update";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoAktualisierungDeleteJob job = new CAPIJsonKoCoAktualisierungDeleteJob();
                job.UPDATE_ID = update_id;
                var jsonContent = new StringContent(JsonSerializer.Serialize(job), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse repsonseMSG = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    responses = repsonseMSG.MESSAGE;
                }
                else
                {
                    string responsecontent = await getResponse(response);
                    responses = responsecontent;
                }

                _reasonPhrase = responses;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                responses = ex.Message;
            }
            _reasonPhrase = responses;
            return false;
        }

        public CAPIJsonKoCoStatusProduktinformationen getKonnektorVersion()
        {
            return _konnektorVersion;
        }

        /// <summary>
        /// Reads product and version information into _konnektorVersion, which getKonnektorVersion
        /// returns.
        /// </summary>
        public async Task<bool> StatusVersion()
        {
            string message = null;

            string uri = "administration/json-retrieve/infoservice";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoStatusProduktinformationen client = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoStatusProduktinformationen>();
                    _konnektorVersion = client;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        public List<CAPIJsonKoCoStatusOperationalState> getKonnektorOperationalStates()
        {
            return _konnektorOperationalStates;
        }

        public async Task<bool> StatusOperationsStates(long unixtime)
        {
            string message = null;

            // The value is appended as an underscore followed by the number, a query key with no
            // value, so each distinct value produces a distinct URL.
            string uri = $"administration/json-arraydata/operationalstates?_{unixtime}";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    List<CAPIJsonKoCoStatusOperationalState> status = await response.Content.ReadFromJsonAsync<List<CAPIJsonKoCoStatusOperationalState>>();
                    _konnektorOperationalStates = status;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;

            return false;
        }

        public async Task<bool> ConnectVPN(string action)
        {
            string message = null;

            // The action string becomes the last path segment under administration/perform,
            // unescaped, so the caller decides which perform command is sent.
            string uri = "administration/perform/" + action;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOKResponse responseContent = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    _okResp = responseContent;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Requests a one-time password for the user given as ID, sent as a JSON body on a GET. The
        /// answer is stored and read through getEinmalPasswort.
        /// </summary>
        public async Task<bool> GetEinmalPassword(string Benutzer)
        {
            string message = null;

            string uri = "administration/perform/generate-otp";
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                CAPIJsonKoCoOTP otp = new CAPIJsonKoCoOTP();
                otp.ID = Benutzer;
                var jsonContent = new StringContent(JsonSerializer.Serialize(otp), Encoding.UTF8, "application/json");
                request.Content = jsonContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    CAPIJsonKoCoOTPResponse content = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOTPResponse>();
                    _otp = content;
                }
                else
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }

        /// <summary>
        /// Returns null until a GetEinmalPassword call has succeeded; afterwards it returns the OTP
        /// text of that answer.
        /// </summary>
        public string getEinmalPasswort()
        {
            if (_otp == null)
                return null;
            return _otp.OTP;
        }

        /// <summary>
        /// Submits the password form with the old password, the new password, and the new password
        /// again as confirmation, all percent-escaped first. Success is judged by HTTP status only;
        /// the returned page is not examined. A null argument throws in EscapeDataString before the
        /// try, so that exception reaches the caller.
        /// </summary>
        public async Task<bool> ChangePassword(string oldPassword, string newPassword)
        {
            string message = null;
            string uri = "administration/pages/changepwdsubmit";

            oldPassword = Uri.EscapeDataString(oldPassword);
            newPassword = Uri.EscapeDataString(newPassword);

            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                var multipartContent = new StringContent($"password={oldPassword}&newPassword={newPassword}&newPasswordConfirmation={newPassword}", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                request.Content = multipartContent;

                HttpResponseMessage response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    message = await getResponse(response);

                _reasonPhrase = message;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            _reasonPhrase = message;
            return false;
        }
    
        /// <summary>
        /// Last system information answer, set only by a successful SystemInformationGetAsync.
        /// </summary>
        private CAPIJsonKoCoSystemInformation _systemInformation;
        /// <summary>
        /// Initialized at declaration because ProtokollSuchen clears it before filling. It holds
        /// the raw rows that getSystemProtocol converts.
        /// </summary>
        private List<CAPIJsonKoCoProtokolleintragRow> _systemProtocol = new List<CAPIJsonKoCoProtokolleintragRow>();

        public CAPIJsonKoCoSystemInformation getSystemInformationGet()
        {
            return _systemInformation;
        }

        /// <summary>
        /// Liest Neustart-Status und laufende Dienste des Konnektors.
        /// </summary>
        public async Task<bool> SystemInformationGetAsync()
        {
            // Sets _reasonPhrase directly instead of through a local message, and clears it
            // explicitly on success.
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "administration/json-retrieve/systeminformation");
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    _systemInformation = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoSystemInformation>();
                    _reasonPhrase = null;
                }
                else
                {
                    _reasonPhrase = await getResponse(response);
                }
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _reasonPhrase = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Startet den Kartendienst (CARD) des Konnektors neu.
        /// </summary>
        public async Task<bool> RestartCardActivation()
        {
            // A 2xx answer returns the server's OK flag. OK false therefore gives false with no
            // reason text set, and the previous text remains.
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "administration/perform/restart-card-service");
                request.Headers.Add("Cookie", _jsessionid.ToString());
                request.Headers.Add("X-TOKEN", _xtoken.Value);
                HttpResponseMessage response = await _client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    _okResp = await response.Content.ReadFromJsonAsync<CAPIJsonKoCoOKResponse>();
                    return _okResp.OK;
                }
                _reasonPhrase = await getResponse(response);
            }
            catch (Exception ex)
            {
                _reasonPhrase = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Die von ProtokollSuchen gefundenen Einträge in der Form des Rise-Systemprotokolls.
        /// </summary>
        public List<RiseConnector.APIModel.CAPIJsonRiseSystemProtocol> getSystemProtocol()
        {
            // Converts each stored log row on every call into a new list. The German timestamp is
            // parsed again and written in round-trip o format; a time parsed without a zone gets
            // no offset, so 10:54:18.123 becomes T10:54:18.1230000 after the date part. Severity
            // is copied as is, and the message joins TEXT and PARAMETERS with one space.
            return _systemProtocol.Select(r => new RiseConnector.APIModel.CAPIJsonRiseSystemProtocol
            {
                timeReported = DateTime.Parse(r.TIMESTAMP, new CultureInfo("de-DE")).ToString("o"),
                gematikSeverity = r.SEVERITY,
                msg = r.TEXT + " " + r.PARAMETERS
            }).ToList();
        }
}
}
