/*
 * Wraps the license server calls in one HttpClient per instance, so the Bearer header set after
 * login applies to every later request of that LizenzApi object. Customer id and installation come
 * from environment variables, falling back to configuration, and go into the request bodies. Each
 * public method builds its request and hands it to SendAsync, which turns the reply into a tuple
 * of parsed result and error text.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using TmsApi.Models;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Abfragen beim Lizenzserver über den benannten HttpClient "LizenzToken" (Basisadresse LizenzUrl).
    /// Erst holt getAuthTokenAsync mit Benutzer und Passwort ein Token, die übrigen Abfragen senden es mit.
    /// Jede Abfrage liefert im Fehlerfall eine Fehlermeldung statt einer Ausnahme.
    /// </summary>
    public class LizenzApi
    {
        private readonly HttpClient _client;
        private readonly string? _kundenkennung;
        private readonly string? _installation;

        /// <summary>
        /// A non-empty environment variable takes precedence; an empty or missing one falls back to
        /// the configuration key of the same name, which may itself be null.
        /// </summary>
        public LizenzApi(IHttpClientFactory clientFactory, IConfiguration configuration)
        {
            _client = clientFactory.CreateClient("LizenzToken");
            var kh = Environment.GetEnvironmentVariable("Kundenkennung");
            var ih = Environment.GetEnvironmentVariable("Installation");
            _kundenkennung = !string.IsNullOrEmpty(kh) ? kh : configuration["Kundenkennung"];
            _installation = !string.IsNullOrEmpty(ih) ? ih : configuration["Installation"];
        }

        /// <summary>
        /// Sends user:password as Base64 Basic credentials and returns null on success or the error
        /// text. Only a parsed reply without error stores its Token as the default Bearer header,
        /// replacing any earlier one. On failure the previous header stays in place.
        /// </summary>
        public async Task<string?> getAuthTokenAsync(string benutzer, string passwort)
        {
            var authToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(benutzer + ":" + passwort));
            var req = new HttpRequestMessage(HttpMethod.Post, "GetAuthToken");
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", authToken);
            req.Content = Json(new GetAuthTokenRequest { Kundenkennung = _kundenkennung, Installation = _installation });
            (GetAuthTokenResponse? response, string? error) = await SendAsync<GetAuthTokenResponse>(req, r => r.Error);
            if (response != null && error == null)
            {
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.Token);
            }
            return error;
        }

        public Task<(MacAddressesResponse?, string?)> LicenceKtAsync(string macAddress)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "LicenceKT")
            {
                Content = Json(new KTLicenceMacAddresse { MacAddress = macAddress, Installation = _installation })
            };
            return SendAsync<MacAddressesResponse>(req, r => r.Error);
        }

        public Task<(MacAddressesResponse?, string?)> KTLicenceSwapAsync(string oldMacAddress, string newMacAddress)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "KTLicenceSwap")
            {
                Content = Json(new KTSwapMacAddresses { OldMacAddress = oldMacAddress, NewMacAddress = newMacAddress, Installation = _installation })
            };
            return SendAsync<MacAddressesResponse>(req, r => r.Error);
        }

        public Task<(KTLicenceMaxAccountResponse?, string?)> KTLicenceExtendAsync(int maxCount)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "KTLicenceExtend")
            {
                Content = Json(new KTLicenceMaxAccount { MaxCount = maxCount })
            };
            return SendAsync<KTLicenceMaxAccountResponse>(req, r => r.Error);
        }

        public Task<(GetLicenceFileResponse?, string?)> getLicenceFileAsync()
        {
            return SendAsync<GetLicenceFileResponse>(new HttpRequestMessage(HttpMethod.Get, "GetLicenceFile"), r => r.Error);
        }

        /// <summary>
        /// Serializes with default System.Text.Json options, so property names are sent as declared
        /// in the C# models.
        /// </summary>
        private static StringContent Json(object data)
        {
            return new StringContent(JsonSerializer.Serialize(data), System.Text.Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Sendet die Anfrage und liest die Antwort. Eine Fehlerantwort des Servers (Error gesetzt oder
        /// Status ungleich 2xx) und jede Ausnahme werden zur Fehlermeldung.
        /// </summary>
        private async Task<(T?, string?)> SendAsync<T>(HttpRequestMessage req, Func<T, Error?> fehler) where T : class
        {
            try
            {
                using var response = await _client.SendAsync(req);
                string body = await response.Content.ReadAsStringAsync();
                T? result = null;
                try
                {
                    result = JsonSerializer.Deserialize<T>(body);
                }
                catch (JsonException) { }
                // The Error field is checked before the status code, so a server error object wins
                // even on a non-2xx reply, and the parsed result is returned alongside the
                // message. A body that isn't valid JSON for T leaves result null and falls through
                // to the status check. That check reports the numeric status plus the raw body:
                // status 500 with body X gives "Lizenzserver: 500 X".
                Error? error = result != null ? fehler(result) : null;
                if (error != null)
                {
                    return (result, $"Lizenzserver: {error.Errormessage} ({error.Errorcode})");
                }
                if (!response.IsSuccessStatusCode || result == null)
                {
                    return (null, $"Lizenzserver: {(int)response.StatusCode} {body}");
                }
                return (result, null);
            }
            catch (Exception ex)
            {
                // Transport failures such as timeouts or refused connections are logged with the
                // request path and reported with the innermost exception message.
                Serilog.Log.Error("LizenzApi => {Pfad}: {Fehler}", req.RequestUri, ex.GetBaseException().Message);
                return (null, "Der Lizenzserver ist nicht erreichbar: " + ex.GetBaseException().Message);
            }
        }
    }
}
