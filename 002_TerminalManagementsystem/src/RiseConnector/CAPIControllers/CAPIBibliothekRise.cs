/*
 * Wraps the HTTPS management API of a connector, reachable at a given IP on port 8443, in one
 * stateful client object. A caller first runs CreateClient, then Login, which captures the
 * JSESSIONID cookie; later requests copy that cookie into a hand-built Cookie header, and most
 * also add Referer, Host and X-Requested-With headers. Each request method returns true only for a
 * success status and deserializes the JSON reply into a private field, which a matching get method
 * hands out. Error text, or null after a success, goes into one shared reason field read through
 * getReasonPhrase. Exceptions are caught and become false plus their message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.Security;
using TerminalManagementsystem.Data;
using RiseConnector.APIModel;

namespace RiseConnector.CAPIControllers
{
    /// <summary>
    /// Holds one HttpClient, its cookie container and the last reply of each request kind, so an
    /// instance is tied to one connector and one login session. The fields are plain and have no
    /// locking. Every async method overwrites _reasonPhrase and its own cache field, so calls
    /// running at the same time on one instance share and overwrite that state.
    /// </summary>
    public class CAPIBibliothekRise
    {

        private readonly string _urlConnector;
        /// <summary>
        /// Created by CreateClient. Calling a request method before that throws inside its try
        /// block, which ends as a false return with the exception message as reason.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// The handler stores the server's Set-Cookie replies here, and Login reads the JSESSIONID
        /// cookie back out of it after a successful login.
        /// </summary>
        private CookieContainer _cookies;
        /// <summary>
        /// The session cookie captured by Login and sent by every later method as its ToString form
        /// in a Cookie header. It stays null until a successful Login finds a cookie with that
        /// name. While it is null, ToString throws and each method returns false with the exception
        /// message.
        /// </summary>
        private Cookie _jsessionid;

        /// <summary>
        /// Holds the last failure text: the response body, a fixed message for a failed login, or
        /// an exception message. Every request that succeeds resets it to null, so it only ever
        /// describes the most recent call.
        /// </summary>
        private string _reasonPhrase;

        // Response Data's
        private CAPIJsonRiseLoginResponse _loginResponse;
        /// <summary>
        /// Each field from here on caches the deserialized body of the last successful call of one
        /// request kind, and its get method returns that object as is. A failed call leaves the
        /// previous value in place, so a getter can return data from an earlier call even after the
        /// latest call returned false.
        /// </summary>
        private CAPIJsonRiseInfomodell _infomodell;
        private CAPIJsonRiseCardTerminalStateList _cardterminalStateList;
        private CAPIJsonRiseConnectorStatusCheck _connectorState;
        private CAPIJsonRiseCardTerminalState _cardterminalState;
        private CAPIJsonRiseClientsystemConfig _clientsystemConfig;
        private CAPIJsonRiseConnectorRegistrationState _registrationState;
        private CAPIJsonRiseConnectorRegistrationResponse _registrationResponse;
        private CAPIJsonRiseKartenListe _kartenListe;
        private CAPIJsonRiseLanWanConfig _lanWanConfig;
        /// <summary>
        /// Written by KartenterminalAktualisieren, the finalize step of KartenterminalPairen,
        /// KartenterminalConnect, KartenterminalDisconnect, KartenterminalChangeCorrelation,
        /// UploadArchiveFile and ConnectVPN. getSuccessResponse therefore returns whichever of
        /// these succeeded last.
        /// </summary>
        private CAPIJsonRiseSuccessResponse _successResponse;
        private CAPIJsonRiseVerifyResponse _verifyResponse;
        private CAPIJsonRisePinStatus _pinStatus;
        private CAPIJsonRiseGenClientCertificateResponse _clientCert;
        private List<CAPIJsonRiseClientCertificate> _clientCertList;
        private CAPIJsonRiseArchive _archiveFile;
        private CAPIJsonRiseArchiveVerified _verfifyArchiveFile;
        /// <summary>
        /// Filled by both SystemProtocol and CommonProtocol, so it holds the entries of whichever
        /// of the two succeeded last.
        /// </summary>
        private List<CAPIJsonRiseSystemProtocol> _systemProtocolList;
        private List<CAPIJsonRiseLicence> _licenceList;
        /// <summary>
        /// Written by both KsrUpdateRefresh and KsrUpdateState, which deserialize the same reply
        /// type.
        /// </summary>
        private CAPIJsonRiseUpdatesState _updatesState;
        private List<CAPIJsonRiseUpdateInformationType> _updateApprovalList;
        private List<CAPIJsonRiseUpdateJob> _updateJobs;
        /// <summary>
        /// An optional certificate from the constructor. When it is set, CreateClient's validation
        /// callback accepts the server only if the server certificate's hash string equals this
        /// certificate's hash string.
        /// </summary>
        private X509Certificate2 _ConnectorCertificate;
        private List<CAPIJsonRiseOperationalState> _connectorOperationalStates;


        /// <summary>
        /// Only stores the base URL and the optional certificate. No connection is made until
        /// CreateClient and Login run. The IP string is inserted unchanged between the scheme and
        /// the port.
        /// </summary>
        public CAPIBibliothekRise(string IPAddress, X509Certificate2 certificate = null)
        {
            _urlConnector = "https://" + IPAddress + ":8443";
            _ConnectorCertificate = certificate;
        }

        /// <summary>
        /// Pretty-prints a JSON string for HTML display by walking it one character at a time,
        /// tracking whether the character is inside a quoted string and how deeply braces and
        /// brackets nest. Outside strings it drops whitespace and writes colons as ": ". After each
        /// comma, opening brace or opening bracket it adds crlf plus one indent per level; before
        /// each closing one it adds the same. With the defaults, {"a":[1,2]} becomes {, a break and
        /// one indent, "a": [, a break and two indents, 1, a comma, a break and two indents, 2, a
        /// break and one indent, ], then a break and }.
        /// </summary>
        public String FormatJson(String json, String indent = "&nbsp;&nbsp;&nbsp;", String crlf = "<br/>")
        {
            // These counters are captured by the query expressions and change as side effects
            // while String.Concat enumerates the query once, in order. A second enumeration would
            // start from the changed values.
            var indentation = 0;
            var quoteCount = 0;
            var escapeCount = 0;

            // A null input is treated as an empty string and yields an empty result.
            var result =
                from ch in json ?? string.Empty
                let escaped = (ch == '\\' ? escapeCount++ : escapeCount > 0 ? escapeCount-- : escapeCount) > 0
                let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
                let unquoted = quotes % 2 == 0
                let colon = ch == ':' && unquoted ? ": " : null
                let nospace = char.IsWhiteSpace(ch) && unquoted ? String.Empty : null
                let lineBreak = ch == ',' && unquoted ? ch + crlf + String.Concat(Enumerable.Repeat(indent, indentation)) : null
                let openChar = (ch == '{' || ch == '[') && unquoted ? ch + crlf + String.Concat(Enumerable.Repeat(indent, ++indentation)) : ch.ToString()
                let closeChar = (ch == '}' || ch == ']') && unquoted ? crlf + String.Concat(Enumerable.Repeat(indent, --indentation)) + ch : ch.ToString()
                select colon ?? nospace ?? lineBreak ?? (
                    openChar.Length > 1 ? openChar : closeChar
                );

            return String.Concat(result);
        }
        /// <summary>
        /// Turns a failed response into error text: the raw body decoded as UTF-8, or, when the
        /// body is empty, HttpResponseMessage.ToString(), which lists the status code, reason
        /// phrase and headers. A failed HTTP call therefore never leaves an empty string as its
        /// reason.
        /// </summary>
        private async Task<string> getResponse(HttpResponseMessage response)
        {
            string m;
            byte[] res = await response.Content.ReadAsByteArrayAsync();
            byte[] s = res;
            m = Encoding.UTF8.GetString(s);
            if (m.Length == 0)
            { // falls aus irgendwelchen gründen mal der content leer ist, wird die Textdarstellung des Response verwendet
                m = response.ToString();
            }
            return m;
        }

        /// <summary>
        /// Returns null when the most recent call succeeded. By default the text goes through
        /// FormatJson, so a JSON error body shows as indented HTML with &amp;nbsp; and &lt;br/&gt;.
        /// Plain text is also changed by this: for an exception message, every space outside quotes
        /// is removed and each colon gets a space after it. Pass asText true to get the stored text
        /// unchanged.
        /// </summary>
        public string getReasonPhrase(bool asText = false)
        {
            if (_reasonPhrase != null)
            {
                if (!asText)
                    return FormatJson(_reasonPhrase);
                else
                    return _reasonPhrase;
            }
            return null;
        }

        /// <summary>
        /// Must run before Login and every other request. Each call builds a new handler, cookie
        /// container and HttpClient on the base URL and replaces the previous ones; _jsessionid is
        /// not cleared. timeout is in milliseconds, so the default of 10000 allows 10 seconds per
        /// request, and an exceeded timeout surfaces as an exception that the request methods turn
        /// into false.
        /// </summary>
        public void CreateClient(int timeout = 10000)
        {
            var handler = new HttpClientHandler();
            // When a certificate was passed to the constructor, the result depends only on whether
            // the two certificate hash strings are equal; sslPolicyErrors and the chain are not
            // consulted.
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, sslPolicyErrors) =>
            {
                if (_ConnectorCertificate != null)
                {
                    if(cert.GetCertHashString() == _ConnectorCertificate.GetCertHashString()) return true;
                }
                else
                {
                    return true;
                }
                return false ;
            };
            // Login needs this reference to read the JSESSIONID cookie that the handler stores
            // from the login reply.
            _cookies = new CookieContainer();
            handler.CookieContainer = _cookies;
            handler.UseCookies = true;
            _client = new HttpClient(handler);
            _client.BaseAddress = new Uri(_urlConnector);
            _client.Timeout = TimeSpan.FromMilliseconds(timeout);
        }

        /// <summary>
        /// Posts username and password as a JSON CAPIJsonRiseLogin body to api/v1/auth/login. On a
        /// success status it captures the JSESSIONID cookie and caches the login reply, and returns
        /// true. The credentials are held only in local variables and the request body.
        /// </summary>
        public async Task<bool> Login(string username, string password)
        {
            string m = null;
            bool ret;
            var t = new CAPIJsonRiseLogin() { user = username, password = password };
            var cs = JsonSerializer.Serialize(t);
            var cts = new StringContent(cs, Encoding.UTF8, "application/json");

            try
            {
                var cookies = _cookies.GetCookies(_client.BaseAddress).Cast<Cookie>();
                Cookie jsession = cookies.Where(c => c.Name == "JSESSIONID").FirstOrDefault();

                var urlPath = "api/v1/auth/login";
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                // Login sets only Referer and Accept. The later methods also add the Cookie, Host
                // and X-Requested-With headers.
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Accept", "application/json, text/plain, */*");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    // The cookies are read again after the reply because the handler has only now
                    // stored the server's Set-Cookie value. If no cookie named JSESSIONID came
                    // back, _jsessionid becomes null even though Login returns true, and every
                    // later request then fails through its catch block.
                    cookies = _cookies.GetCookies(_client.BaseAddress).Cast<Cookie>();
                    _jsessionid = cookies.Where(c => c.Name == "JSESSIONID").FirstOrDefault();

                    // ReadFromJsonAsync uses the web serializer defaults, which match property
                    // names without regard to case. The JsonSerializer.Serialize calls used for
                    // request bodies here use default options, which keep the C# property names as
                    // written.
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseLoginResponse>();
                    _loginResponse = r;
                }
                else
                {
                    string resonsephrase = response.ReasonPhrase;
                    // A rejected login reports this fixed text, not the server's body or status,
                    // so getReasonPhrase carries no server detail for this case.
                    m = "Login war nicht erfolgreich!";
                }
                // m is still null after a success, which clears any error left by an earlier call.
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        // Reached only from the catch block: the exception message becomes the reason, and the
        // method reports failure.
        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Null until Login has succeeded once. A later failed login keeps the earlier reply.
        /// </summary>
        public CAPIJsonRiseLoginResponse getLoginReponse()
        {
            return _loginResponse;
        }

        /// <summary>
        /// Reads the flag from the cached login reply, so a successful Login must come first.
        /// Before that _loginResponse is null and this call throws NullReferenceException;
        /// ChangePassword does not update the flag.
        /// </summary>
        public bool getPasswordChange()
        {
            return _loginResponse.passwordChangeRequired;
        }

        /// <summary>
        /// Posts an empty request to api/v1/mgm/reboot. Only the status code is evaluated; on
        /// success the reply body is not read and nothing is cached.
        /// </summary>
        public async Task<bool> Reboot()
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/mgm/reboot";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                // This header is built from _jsessionid on every request instead of being left to
                // the handler's cookie container. The same block of four headers repeats in nearly
                // every method below.
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                // The Host value is the base URL with the scheme removed, i.e. X:8443.
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the model from the last successful AskForInfoModel or StoreInfoModel, or null if
        /// neither has succeeded.
        /// </summary>
        public CAPIJsonRiseInfomodell getInfoModel()
        {
            return _infomodell;
        }

        /// <summary>
        /// GETs api/v1/infomodel/config and replaces _infomodell with the reply. Read the result
        /// with getInfoModel.
        /// </summary>
        public async Task<bool> AskForInfoModel()
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/infomodel/config";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseInfomodell>();
                    _infomodell = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// PUTs the whole info model to the same path that AskForInfoModel reads. On success
        /// _infomodell takes the connector's reply, not the object passed in, so getInfoModel then
        /// shows the model as the connector returned it. On failure the cached model stays as it
        /// was.
        /// </summary>
        public async Task<bool> StoreInfoModel(CAPIJsonRiseInfomodell infomodell)
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/infomodel/config";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var cs = JsonSerializer.Serialize(infomodell);
                var cts = new StringContent(cs, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseInfomodell>();
                    _infomodell = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Unwraps CTM_CT_LIST from the last successful KartenterminalAbrufen. If that call never
        /// succeeded, the wrapper is null and this throws NullReferenceException. If the reply had
        /// no list, the result is null.
        /// </summary>
        public List<CAPIJsonRiseCardTerminalState> getKartenterminals()
        {
            return _cardterminalStateList.CTM_CT_LIST;
        }

        /// <summary>
        /// GETs api/v1/ctm/state and keeps the whole wrapper object. The terminal list inside it is
        /// reached through getKartenterminals.
        /// </summary>
        public async Task<bool> KartenterminalAbrufen()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/state";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseCardTerminalStateList>();
                    _cardterminalStateList = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Several calls write this object (see the field declaration), so read it right after the
        /// call whose reply is wanted.
        /// </summary>
        public CAPIJsonRiseSuccessResponse getSuccessResponse()
        {
            return _successResponse;
        }

        /// <summary>
        /// POSTs the modify object to api/v1/ctm/terminals/modify-terminal. On success it stores
        /// the reply as the shared success response; the terminal list from KartenterminalAbrufen
        /// is not refreshed.
        /// </summary>
        public async Task<bool> KartenterminalAktualisieren(CAPIJsonRiseCardTerminalModify KTModify)
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/ctm/terminals/modify-terminal";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var cs = JsonSerializer.Serialize(KTModify);
                var cts = new StringContent(cs, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                    _successResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Unwraps CM_CARD_LIST from the last successful KartenAbrufen in the same way
        /// getKartenterminals works. It throws NullReferenceException if KartenAbrufen never
        /// succeeded.
        /// </summary>
        public List<CAPIJsonRiseKarte> getKarten()
        {
            return _kartenListe.CM_CARD_LIST;
        }

        /// <summary>
        /// GETs api/v1/card/state and caches the card list wrapper. getKarten reads the list from
        /// it.
        /// </summary>
        public async Task<bool> KartenAbrufen()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/card/state";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseKartenListe>();
                    _kartenListe = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the reply of the last successful StatusCheck, or null before one.
        /// </summary>
        public CAPIJsonRiseConnectorStatusCheck getKonnektorStatusCheck()
        {
            return _connectorState;
        }

        /// <summary>
        /// GETs api/v1/status/check and caches the reply for getKonnektorStatusCheck. A failure
        /// leaves the earlier status in place.
        /// </summary>
        public async Task<bool> StatusCheck()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/status/check";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseConnectorStatusCheck>();
                    _connectorState = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the list from the last successful KonnektorOperationalStates, or null before
        /// one.
        /// </summary>
        public List<CAPIJsonRiseOperationalState> getKonnektorOperationalStates()
        {
            return _connectorOperationalStates;
        }

        /// <summary>
        /// GETs api/v1/mgm/operationalState/errorCondition. The reply is a bare JSON array and is
        /// deserialized straight into a list with no wrapper object.
        /// </summary>
        public async Task<bool> KonnektorOperationalStates()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/operationalState/errorCondition";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<List<CAPIJsonRiseOperationalState>>();
                    _connectorOperationalStates = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the config from the last successful AbrufenClientKonfiguration or
        /// AendernClientKonfiguration.
        /// </summary>
        public CAPIJsonRiseClientsystemConfig getClientKonfiguration()
        {
            return _clientsystemConfig;
        }

        /// <summary>
        /// GETs the client system configuration from api/v1/ancl/config, the same path that
        /// AendernClientKonfiguration writes with PUT.
        /// </summary>
        public async Task<bool> AbrufenClientKonfiguration()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ancl/config";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseClientsystemConfig>();
                    _clientsystemConfig = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;

        }

        /// <summary>
        /// PUTs the full configuration to api/v1/ancl/config. As in StoreInfoModel, the cached
        /// config is replaced with the connector's reply, so getClientKonfiguration reflects the
        /// state after the write.
        /// </summary>
        public async Task<bool> AendernClientKonfiguration(CAPIJsonRiseClientsystemConfig clientConfig)
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/ancl/config";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var cs = JsonSerializer.Serialize(clientConfig);
                var cts = new StringContent(cs, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseClientsystemConfig>();
                    _clientsystemConfig = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the state from the last successful AbrufenRegistrierungskonfiguration.
        /// ExecRegistrierung does not write this field.
        /// </summary>
        public CAPIJsonRiseConnectorRegistrationState getRegistrierungsstatus()
        {
            return _registrationState;
        }

        /// <summary>
        /// GETs api/v1/mgm/registration into _registrationState. ExecRegistrierung uses the same
        /// path with POST or DELETE, and its reply goes to _registrationResponse instead.
        /// </summary>
        public async Task<bool> AbrufenRegistrierungskonfiguration()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/registration";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string x = await response.Content.ReadAsStringAsync();
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseConnectorRegistrationState>();
                    _registrationState = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;

        }

        /// <summary>
        /// Returns the LAN/WAN config from the last successful NetzkonfigurationAbruf or
        /// NetzkonfigurationAendern.
        /// </summary>
        public CAPIJsonRiseLanWanConfig getNetzwerkkonfigration()
        {
            return _lanWanConfig;
        }

        /// <summary>
        /// GETs api/v1/anlw/lanwan/config and caches the reply for getNetzwerkkonfigration.
        /// </summary>
        public async Task<bool> NetzkonfigurationAbruf()
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/anlw/lanwan/config";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseLanWanConfig>();
                    _lanWanConfig = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// PUTs the complete LAN/WAN configuration and, on success, replaces the cached one with
        /// the connector's reply. Because this can change the connector's network settings, the
        /// session's base URL is not changed by this call.
        /// </summary>
        public async Task<bool> NetzkonfigurationAendern(CAPIJsonRiseLanWanConfig lanwanconfig)
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/anlw/lanwan/config";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var cs = JsonSerializer.Serialize(lanwanconfig);
                var cts = new StringContent(cs, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseLanWanConfig>();
                    _lanWanConfig = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the reply of the last successful ExecRegistrierung, for both register and
        /// deregister.
        /// </summary>
        public CAPIJsonRiseConnectorRegistrationResponse getRegistrierungsResponse()
        {
            return _registrationResponse;
        }

        /// <summary>
        /// With Deregistrierung false, POSTs contractid and smcbiccsn in a
        /// CAPIJsonRiseConnectorRegistration body to api/v1/mgm/registration. With true, it sends a
        /// DELETE to the same path with no body, and both string arguments are ignored. Either
        /// reply lands in _registrationResponse.
        /// </summary>
        public async Task<bool> ExecRegistrierung(string contractid, string smcbiccsn, bool Deregistrierung = false)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/registration";
            try
            {
                HttpRequestMessage Message;
                if (Deregistrierung)
                {
                    Message = new HttpRequestMessage(HttpMethod.Delete, urlPath);
                }
                else
                {
                    Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                    var kreg = new CAPIJsonRiseConnectorRegistration() { MGM_ZGDP_CONTRACTID = contractid, MGM_ZGDP_SMCB = smcbiccsn };
                    var jregserial = JsonSerializer.Serialize(kreg);
                    var jreg = new StringContent(jregserial, Encoding.UTF8, "application/json");
                    Message.Content = jreg;
                }
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseConnectorRegistrationResponse>();
                    _registrationResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs an empty request to api/v1/ctm/terminals/discover and reports only the status.
        /// Nothing from a success reply is read or stored, and the cached terminal list is not
        /// refreshed.
        /// </summary>
        public async Task<bool> KartenterminalFinden()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/discover";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs a CAPIJsonRiseCardterminalAdd to api/v1/ctm/terminals/add. Only ipaddress is
        /// required. The optional values default to null and, under default serializer options,
        /// appear in the JSON as null. Only the status code is evaluated on success.
        /// </summary>
        public async Task<bool> KartenterminalZuweisen(string ipaddress, string? macaddress = null, string? hostname = null, int? tcpPort = null)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/add";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var kct = new CAPIJsonRiseCardterminalAdd() { ipAddress = ipaddress, macAddress = macaddress, hostname = hostname, tcpPort = tcpPort };
                var jctserial = JsonSerializer.Serialize(kct);
                var jct = new StringContent(jctserial, Encoding.UTF8, "application/json");
                Message.Content = jct;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Wraps the given string in a CAPIJsonRiseTsl object and PUTs it to api/v1/cert/updateTsl.
        /// The string is placed in the JSON unchanged, and only the status code is evaluated.
        /// </summary>
        public async Task<bool> TSLUpload(string tslfile)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/cert/updateTsl";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var tsl = new CAPIJsonRiseTsl() { tsl = tslfile };
                var ctsserial = JsonSerializer.Serialize(tsl);
                var cts = new StringContent(ctsserial, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Same shape as TSLUpload, but for CRL content: the string goes into a CAPIJsonRiseCrl and
        /// is PUT to api/v1/cert/updateCrl.
        /// </summary>
        public async Task<bool> CRLUpload(string crlfile)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/cert/updateCrl";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var crl = new CAPIJsonRiseCrl() { crl = crlfile };
                var crlserial = JsonSerializer.Serialize(crl);
                var ccrl = new StringContent(crlserial, Encoding.UTF8, "application/json");
                Message.Content = ccrl;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }


        /// <summary>
        /// POSTs {ctId} to api/v1/ctm/terminals/assign. The same CAPIJsonRiseCardterminalAssign
        /// body type is reused by the pairing, session and delete calls below. Only the status is
        /// evaluated.
        /// </summary>
        public async Task<bool> KartenterminalAssign(string ctId)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/assign";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var asignct = new CAPIJsonRiseCardterminalAssign() { ctId = ctId };
                var asignctserial = JsonSerializer.Serialize(asignct);
                var asignctcts = new StringContent(asignctserial, Encoding.UTF8, "application/json");
                Message.Content = asignctcts;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Pairs a terminal in two requests. It POSTs the ctId to the initialize path, then sends
        /// the initialize reply back to the finalize path. The finalize request runs only when
        /// initialize succeeded, and _successResponse is set only when finalize succeeds.
        /// </summary>
        public async Task<bool> KartenterminalPairen(string ctId)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/pairing/initialize";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var asignct = new CAPIJsonRiseCardterminalAssign() { ctId = ctId };
                var asignctserial = JsonSerializer.Serialize(asignct);
                var asignctcts = new StringContent(asignctserial, Encoding.UTF8, "application/json");
                Message.Content = asignctcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    // The initialize reply is kept only in this local variable and serialized back
                    // as the finalize body. Any JSON field that CAPIJsonRiseCardterminalPairing
                    // does not declare is dropped in this round trip.
                    var pairing = await response.Content.ReadFromJsonAsync<CAPIJsonRiseCardterminalPairing>();

                    urlPath = "api/v1/ctm/terminals/pairing/finalize";
                    // A new HttpRequestMessage is needed because a request message cannot be sent
                    // twice, so all four headers are set again.
                    Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                    Message.Headers.Add("Cookie", _jsessionid.ToString());
                    Message.Headers.Add("Referer", _urlConnector + "/");
                    Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                    Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                    var finishpairingserial = JsonSerializer.Serialize(pairing);
                    var finishpairingserialcts = new StringContent(finishpairingserial, Encoding.UTF8, "application/json");
                    Message.Content = finishpairingserialcts;

                    // response is reassigned here, so when initialize succeeded the return value
                    // and reason text describe the finalize step. Otherwise they describe
                    // initialize.
                    response = await _client.SendAsync(Message);
                    if(response.IsSuccessStatusCode)
                    {
                        var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                        _successResponse = r;
                    }
                    else
                    {
                        m = await getResponse(response);
                    }
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs {ctId} to api/v1/ctm/terminals/end-session and stores the reply as the shared
        /// success response. KartenterminalConnect is the matching begin-session call.
        /// </summary>
        public async Task<bool> KartenterminalDisconnect(string ctId)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/end-session";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var asignct = new CAPIJsonRiseCardterminalAssign() { ctId = ctId };
                var asignctserial = JsonSerializer.Serialize(asignct);
                var asignctcts = new StringContent(asignctserial, Encoding.UTF8, "application/json");
                Message.Content = asignctcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                    _successResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs {ctId} to api/v1/ctm/terminals/begin-session. It mirrors KartenterminalDisconnect
        /// and shares _successResponse with it.
        /// </summary>
        public async Task<bool> KartenterminalConnect(string ctId)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/begin-session";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var asignct = new CAPIJsonRiseCardterminalAssign() { ctId = ctId };
                var asignctserial = JsonSerializer.Serialize(asignct);
                var asignctcts = new StringContent(asignctserial, Encoding.UTF8, "application/json");
                Message.Content = asignctcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                    _successResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs ctId and correlation together in one CAPIJsonRiseCardterminalChangeCorrelation
        /// body to api/v1/ctm/terminals/change-correlation. The reply becomes the shared success
        /// response.
        /// </summary>
        public async Task<bool> KartenterminalChangeCorrelation(string ctId, string correlation)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals/change-correlation";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var changecorr = new CAPIJsonRiseCardterminalChangeCorrelation() { correlation = correlation, ctId = ctId };
                var changecorrserial = JsonSerializer.Serialize(changecorr);
                var changecorrcts = new StringContent(changecorrserial, Encoding.UTF8, "application/json");
                Message.Content = changecorrcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                    _successResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the reply of the last successful KartenterminalLoeschen; no other method writes
        /// _cardterminalState.
        /// </summary>
        public CAPIJsonRiseCardTerminalState getCardterminalState()
        {
            return _cardterminalState;
        }

        /// <summary>
        /// Sends a DELETE to api/v1/ctm/terminals with the terminal id in a JSON body rather than
        /// in the path. On success the reply is cached as a single CAPIJsonRiseCardTerminalState.
        /// </summary>
        public async Task<bool> KartenterminalLoeschen(string ctId)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ctm/terminals";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Delete, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var asignct = new CAPIJsonRiseCardterminalAssign() { ctId = ctId };
                var asignctserial = JsonSerializer.Serialize(asignct);
                var asignctcts = new StringContent(asignctserial, Encoding.UTF8, "application/json");
                Message.Content = asignctcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseCardTerminalState>();
                    _cardterminalState = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the reply of the last successful KartenPinVerifizieren.
        /// </summary>
        public CAPIJsonRiseVerifyResponse getVerifyResponse()
        {
            return _verifyResponse;
        }

        /// <summary>
        /// POSTs the card handle and the mandant, client system and workplace ids to
        /// api/v1/card/pin/verify. It uses the same CAPIJsonRiseVerifyKontext body as
        /// KartenPinStatusAbfrage, but verifyAllContexts defaults to true here and to false there.
        /// </summary>
        public async Task<bool> KartenPinVerifizieren(string CardHandle, string MandantId, string ClientSystemId, string WorkplaceId, bool verifyAllContexts = true)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/card/pin/verify";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var verifykontext = new CAPIJsonRiseVerifyKontext() { cardHandle = CardHandle, mandantId = MandantId, csId = ClientSystemId, workplaceId = WorkplaceId, verifyAllContexts = verifyAllContexts };
                var verifykontextserial = JsonSerializer.Serialize(verifykontext);
                var verifykontextcts = new StringContent(verifykontextserial, Encoding.UTF8, "application/json");
                Message.Content = verifykontextcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseVerifyResponse>();
                    _verifyResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the reply of the last successful KartenPinStatusAbfrage.
        /// </summary>
        public CAPIJsonRisePinStatus getPinStatus()
        {
            return _pinStatus;
        }

        /// <summary>
        /// POSTs the same context body as KartenPinVerifizieren, but to api/v1/card/pin/status, and
        /// caches the reply for getPinStatus.
        /// </summary>
        public async Task<bool> KartenPinStatusAbfrage(string CardHandle, string MandantId, string ClientSystemId, string WorkplaceId, bool verifyAllContexts = false)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/card/pin/status";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var verifykontext = new CAPIJsonRiseVerifyKontext() { cardHandle = CardHandle, mandantId = MandantId, csId = ClientSystemId, workplaceId = WorkplaceId, verifyAllContexts = verifyAllContexts };
                var verifykontextserial = JsonSerializer.Serialize(verifykontext);
                var verifykontextcts = new StringContent(verifykontextserial, Encoding.UTF8, "application/json");
                Message.Content = verifykontextcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRisePinStatus>();
                    _pinStatus = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Holds the reply of ErzeugenClientzertifikat, from either the POST or the fallback GET.
        /// </summary>
        public CAPIJsonRiseGenClientCertificateResponse getClientCert()
        {
            return _clientCert;
        }

        /// <summary>
        /// POSTs a certificate request for clientid. If that POST returns 404, the method GETs the
        /// certificate for the same id and uses that reply instead.
        /// </summary>
        public async Task<bool> ErzeugenClientzertifikat(string clientid)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ancl/clientCert";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                // The algorithm is the fixed string ECC_SEC_P256R1. keystorePassword is the value
                // returned by Password.RandomPassword(16); it is sent in this request and not kept
                // by this class.
                var clientCert = new CAPIJsonRiseGenClientCertificateRequest() { clientSystemId = clientid, algorithm = "ECC_SEC_P256R1", keystorePassword = Password.RandomPassword(16) };
                var clientCertserial = JsonSerializer.Serialize(clientCert);
                var clientCertcts = new StringContent(clientCertserial, Encoding.UTF8, "application/json");
                Message.Content = clientCertcts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseGenClientCertificateResponse>();
                    _clientCert = r;
                }
                else // falls Zertifikat schon existiert wird es hier dann entsprechend geholt!
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)//404
                {
                    urlPath = "api/v1/ancl/clientCert/" + clientid;
                    Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                    Message.Headers.Add("Cookie", _jsessionid.ToString());
                    Message.Headers.Add("Referer", _urlConnector + "/");
                    Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                    Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                    response = await _client.SendAsync(Message);
                    if (response.IsSuccessStatusCode)
                    {
                        var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseGenClientCertificateResponse>();
                        _clientCert = r;
                    }
                    else
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)//404
                    {
                        m = await getResponse(response);
                    }
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the list from the last successful DownloadClientzertifikate.
        /// UploadClientzertifikat does not change it.
        /// </summary>
        public List<CAPIJsonRiseClientCertificate> getClientCertList()
        {
            return _clientCertList;
        }

        /// <summary>
        /// GETs api/v1/ancl/clientCertList. The reply is a bare JSON array of client certificates.
        /// </summary>
        public async Task<bool> DownloadClientzertifikate()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ancl/clientCertList";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<List<CAPIJsonRiseClientCertificate>>();
                    _clientCertList = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// PUTs the complete list to the same path that DownloadClientzertifikate reads. Only
        /// success is checked, and the cached list is not updated, so getClientCertList still shows
        /// the last download.
        /// </summary>
        public async Task<bool> UploadClientzertifikat(List<CAPIJsonRiseClientCertificate> clientcertlist)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ancl/clientCertList";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var ClientCertserial = JsonSerializer.Serialize(clientcertlist);
                var ClientCertcts = new StringContent(ClientCertserial, Encoding.UTF8, "application/json");
                Message.Content = ClientCertcts;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the archive from the last successful DownloadArchiveFile.
        /// </summary>
        public CAPIJsonRiseArchive getArchiveFile()
        {
            return _archiveFile;
        }

        /// <summary>
        /// GETs api/v1/mgm/export with a fixed query string, so no argument changes what is
        /// requested. The archive arrives as JSON and is cached for getArchiveFile.
        /// </summary>
        public async Task<bool> DownloadArchiveFile()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/export?iccsn=0&workplaceId=0&mandantId=0&csId=0&autoSelect=true";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseArchive>();
                    _archiveFile = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the reply of the last successful UploadArchiveFileVerify.
        /// </summary>
        public CAPIJsonRiseArchiveVerified getArchiveFileVerified()
        {
            return _verfifyArchiveFile;
        }

        /// <summary>
        /// PUTs an archive object, such as the one from getArchiveFile, to
        /// api/v1/mgm/import/verify. On success it caches the reply for getArchiveFileVerified.
        /// </summary>
        public async Task<bool> UploadArchiveFileVerify(CAPIJsonRiseArchive archivefile)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/import/verify";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var archiverfileserial = JsonSerializer.Serialize(archivefile);
                var archivefilects = new StringContent(archiverfileserial, Encoding.UTF8, "application/json");
                Message.Content = archivefilects;

                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string k = await response.Content.ReadAsStringAsync();
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseArchiveVerified>();
                    _verfifyArchiveFile = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// PUTs a CAPIJsonRiseArchiveVerify object, not the archive itself, to api/v1/mgm/import.
        /// The reply becomes the shared success response.
        /// </summary>
        public async Task<bool> UploadArchiveFile(CAPIJsonRiseArchiveVerify verify)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/import";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var verifyserial = JsonSerializer.Serialize(verify);
                var verifycts = new StringContent(verifyserial, Encoding.UTF8, "application/json");
                Message.Content = verifycts;

                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                    _successResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the list from the last successful LicenceList.
        /// </summary>
        public List<CAPIJsonRiseLicence> getLicenceList()
        {
            return _licenceList;
        }

        /// <summary>
        /// GETs api/v1/mgm/licenses and caches the bare JSON array for getLicenceList.
        /// </summary>
        public async Task<bool> LicenceList()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/mgm/licenses";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<List<CAPIJsonRiseLicence>>();
                    _licenceList = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the log entries of whichever of SystemProtocol and CommonProtocol succeeded
        /// last.
        /// </summary>
        public List<CAPIJsonRiseSystemProtocol> getSystemProtocol()
        {
            return _systemProtocolList;
        }

        /// <summary>
        /// GETs system log entries between From and To with sortDirection=Descending, severity=Info
        /// and message set to ctid. Both dates get millisecond digits and a literal Z; this method
        /// does not convert From or To, whatever their Kind.
        /// </summary>
        public async Task<bool> SystemProtocol(DateTime From, DateTime To, string ctid)
        {
            string m = null;
            bool ret;
            var urlPath = $"api/v1/log/konn/system?sortDirection=Descending&dateFrom={From:yyyy-MM-ddTHH:mm:ss.fffZ}&dateTo={To:yyyy-MM-ddTHH:mm:ss.fffZ}&message={ctid}&severity=Info";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<List<CAPIJsonRiseSystemProtocol>>();
                    _systemProtocolList = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Generalizes SystemProtocol. protokollName and protokollType choose the log path, so the
        /// defaults give api/v1/log/konn/system. No severity filter is sent, and a null
        /// searchString interpolates to nothing, leaving message= empty.
        /// </summary>
        public async Task<bool> CommonProtocol(DateTime From, DateTime To, string protokollName = "konn", string protokollType = "system", string searchString = null)
        {
            string m = null;
            bool ret;
            var urlPath = $"api/v1/log/{protokollName}/{protokollType}?sortDirection=Descending&dateFrom={From:yyyy-MM-ddTHH:mm:ss.fffZ}&dateTo={To:yyyy-MM-ddTHH:mm:ss.fffZ}&message={searchString}";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<List<CAPIJsonRiseSystemProtocol>>();
                    _systemProtocolList = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// PUTs the time as NTP_TIME, formatted as yyyy-MM-dd HH:mm:ss. Milliseconds and any offset
        /// or Kind information are dropped, and the value is sent as given, without conversion.
        /// Only the status code is evaluated.
        /// </summary>
        public async Task<bool> SystemuhrStellen(DateTime systemzeit)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ntp/time";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var zeit = new CAPIJsonRiseNTPTime() { NTP_TIME = systemzeit.ToString("yyyy-MM-dd HH:mm:ss") };
                var zeitserial = JsonSerializer.Serialize(zeit);
                var zeitcts = new StringContent(zeitserial, Encoding.UTF8, "application/json");
                Message.Content = zeitcts;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs the schedule object unchanged to api/v1/ksr/updates/queue/schedule. KsrUpdateQueue
        /// reads the api/v1/ksr/updates/queue path and does not run as part of this call.
        /// </summary>
        public async Task<bool> AktualisierungPlanen(CAPIJsonRiseUpdateCardTerminalSchedule schedule)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/queue/schedule";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var scheduleterm = schedule;
                var scheduletermserial = JsonSerializer.Serialize(scheduleterm);
                var scheduletermcts = new StringContent(scheduletermserial, Encoding.UTF8, "application/json");
                Message.Content = scheduletermcts;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the state from the last successful KsrUpdateRefresh or KsrUpdateState.
        /// </summary>
        public CAPIJsonRiseUpdatesState getKsrUpdateState()
        {
            return _updatesState;
        }

        /// <summary>
        /// POSTs to api/v1/ksr/updates/refresh and caches the reply as the same type that
        /// KsrUpdateState reads. Both write _updatesState, so getKsrUpdateState shows whichever ran
        /// last.
        /// </summary>
        public async Task<bool> KsrUpdateRefresh()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/refresh";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string x = await response.Content.ReadAsStringAsync();
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseUpdatesState>();
                    _updatesState = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// GETs api/v1/ksr/updates/state, with no request body, and caches the reply for
        /// getKsrUpdateState.
        /// </summary>
        public async Task<bool> KsrUpdateState()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/state";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string x = await response.Content.ReadAsStringAsync();
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseUpdatesState>();
                    _updatesState = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the list from the last successful KsrUpdateApprove.
        /// </summary>
        public List<CAPIJsonRiseUpdateInformationType> getKsrUpdateApprovalList()
        {
            return _updateApprovalList;
        }

        /// <summary>
        /// PUTs to api/v1/ksr/updates/approve and caches the reply array for
        /// getKsrUpdateApprovalList.
        /// </summary>
        public async Task<bool> KsrUpdateApprove(CAPIJsonRiseUpdateSelectedfirmwarepackage approvepackage)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/approve";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                // The single package is wrapped in a one-element list, so the body is a JSON array
                // holding one package object.
                var pack = new List<CAPIJsonRiseUpdateSelectedfirmwarepackage> { approvepackage };
                var packserial = JsonSerializer.Serialize(pack);
                var package = new StringContent(packserial, Encoding.UTF8, "application/json");
                Message.Content = package;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string ba = await response.Content.ReadAsStringAsync();
                    var r = await response.Content.ReadFromJsonAsync<List<CAPIJsonRiseUpdateInformationType>>();
                    _updateApprovalList = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Returns the jobs from the last successful KsrUpdateQueue. KsrUpdateDeleteJob does not
        /// change this list.
        /// </summary>
        public List<CAPIJsonRiseUpdateJob> getUpdateJobs()
        {
            return _updateJobs;
        }

        /// <summary>
        /// GETs api/v1/ksr/updates/queue. Unlike the bare-array calls, this reply is a wrapper
        /// object, and only its firmwareUpdateJobs list is kept.
        /// </summary>
        public async Task<bool> KsrUpdateQueue()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/queue";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Get, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string ba = await response.Content.ReadAsStringAsync();
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseUpdateJobs>();
                    // If the body deserializes to null, this dereference throws, and the catch
                    // turns it into false with the exception message.
                    _updateJobs = r.firmwareUpdateJobs;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// Deletes one queue entry by appending jobid to the path, so jobid 42 gives
        /// api/v1/ksr/updates/queue/42. Nothing from a success reply is stored, and _updateJobs is
        /// not refreshed.
        /// </summary>
        public async Task<bool> KsrUpdateDeleteJob(string jobid)
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/queue/" + jobid;
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Delete, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string x = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// POSTs an empty request to api/v1/ksr/updates/clearCache. Only the status code matters;
        /// nothing cached in this class is changed.
        /// </summary>
        public async Task<bool> KsrUpdateClearCache()
        {
            string m = null;
            bool ret;
            var urlPath = "api/v1/ksr/updates/clearCache";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Post, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    string x = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }



        /// <summary>
        /// PUTs the CAPIJsonRiseVPNConnect object to api/v1/vpn/onlineState and stores the reply as
        /// the shared success response.
        /// </summary>
        public async Task<bool> ConnectVPN(CAPIJsonRiseVPNConnect connect)
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/vpn/onlineState";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var cs = JsonSerializer.Serialize(connect);
                var cts = new StringContent(cs, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    var r = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSuccessResponse>();
                    _successResponse = r;
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

        /// <summary>
        /// PUTs the current and new password to api/v1/users/current/changePassword for the
        /// logged-in session. The cached login reply, including passwordChangeRequired, is not
        /// updated, so getPasswordChange keeps its old value until Login runs again.
        /// </summary>
        public async Task<bool> ChangePassword(string oldPassword, string newPassword)
        {
            string m = null;
            bool ret;

            var urlPath = "api/v1/users/current/changePassword";
            try
            {
                var Message = new HttpRequestMessage(HttpMethod.Put, urlPath);
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("Referer", _urlConnector + "/");
                Message.Headers.Add("Host", _urlConnector.Replace("https://", ""));
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var passwobj = new CAPIJsonRiseChangePassword() { currentPassword = oldPassword, newPassword = newPassword };
                var cs = JsonSerializer.Serialize(passwobj);
                var cts = new StringContent(cs, Encoding.UTF8, "application/json");
                Message.Content = cts;
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                ret = response.IsSuccessStatusCode;
                return ret;
            }
            catch (Exception e)
            {
                m = e.Message;
                goto Err;
            }

        Err:
            _reasonPhrase = m;
            return false;
        }

    
        /// <summary>
        /// Declared next to its two methods and filled only by SystemInformationGet.
        /// </summary>
        private CAPIJsonRiseSystemInformation _systemInformation;

        /// <summary>
        /// Returns null until SystemInformationGet has succeeded once.
        /// </summary>
        public CAPIJsonRiseSystemInformation getSystemInformationGet()
        {
            return _systemInformation;
        }

        /// <summary>
        /// Liest Neustart-Status und laufende Dienste des Konnektors.
        /// </summary>
        public async Task<bool> SystemInformationGet()
        {
            string m = null;
            try
            {
                // Unlike the methods above, this one sends only the Cookie and X-Requested-With
                // headers, without Referer or Host. It returns straight from the catch block
                // instead of jumping to a label.
                var Message = new HttpRequestMessage(HttpMethod.Get, "api/v1/mgm/systemInformation");
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (response.IsSuccessStatusCode)
                {
                    // A failed call leaves the previous information in place for
                    // getSystemInformationGet.
                    _systemInformation = await response.Content.ReadFromJsonAsync<CAPIJsonRiseSystemInformation>();
                }
                else
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _reasonPhrase = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Startet den Kartendienst (CARD) des Konnektors neu.
        /// </summary>
        public async Task<bool> RestartCardActivation()
        {
            string m = null;
            try
            {
                // No body is sent, and only the status code matters. The reply body is read only
                // on failure, for the reason text, and like SystemInformationGet this call omits
                // the Referer and Host headers.
                var Message = new HttpRequestMessage(HttpMethod.Post, "api/v1/mgm/services/CARD/restart");
                Message.Headers.Add("Cookie", _jsessionid.ToString());
                Message.Headers.Add("X-Requested-With", "RISEHttpRequest");
                var response = await _client.SendAsync(Message);
                if (!response.IsSuccessStatusCode)
                {
                    m = await getResponse(response);
                }
                _reasonPhrase = m;
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _reasonPhrase = e.Message;
                return false;
            }
        }
}

}
