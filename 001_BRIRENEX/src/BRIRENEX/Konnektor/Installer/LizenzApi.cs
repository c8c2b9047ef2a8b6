/*
 * Queries the licence server for a customer's values using HTTP Basic credentials, and returns
 * failures inside the response's Error field instead of throwing.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Net;
using System.Text.Json;
using System.Net.Http.Headers;

namespace BRIRENEX.Konnektor.Installer;

internal class LizenzApi
{
    private HttpClient _client;
    private readonly string _lizenceUrl = @"https://licence.example/lizenzserver/api/";
    public LizenzApi()
    {
        var handler = new HttpClientHandler();
        // Client certificates are not picked automatically; only ones added to the handler would
        // be sent.
        handler.ClientCertificateOptions = ClientCertificateOption.Manual;
        _client = new HttpClient(handler);
        _client.BaseAddress = new Uri(_lizenceUrl);
    }
    public async Task<LicenceCustomerValuesResponse> getCustomerValues(string benutzer, string passwort, string kundenkennung, string installation)
    {
        LicenceCustomerValuesResponse customerValues = new LicenceCustomerValuesResponse();
        var combined = benutzer + ":" + passwort;
        var authToken = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(combined));
        // Credentials go on the shared client's default headers, so each call replaces those set
        // by the previous call.
        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
        GetAuthTokenRequest data = new GetAuthTokenRequest
        {
            Kundenkennung = kundenkennung,
            Installation = installation
        };
        HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, @"GetCustomerValues");
        req.Headers.Clear();
        // The GET request carries Kundenkennung and Installation as a JSON body.
        req.Content = new StringContent(JsonSerializer.Serialize(data), System.Text.Encoding.UTF8, @"application/json");
        try
        {
            var response = await _client.SendAsync(req);
            if (response.IsSuccessStatusCode)
            {
                customerValues = await response.Content.ReadFromJsonAsync<LicenceCustomerValuesResponse>();
            }
            else
            {
                // For a non-success status, stores the numeric status code and the response body
                // text, read synchronously, e.g. 401 with the server's message.
                customerValues.Error = new Error {Errorcode = (int)response.StatusCode, Errormessage = response.Content.ReadAsStringAsync().Result };
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a network failure, becomes error code 99 with its message.
            customerValues.Error = new Error { Errorcode = 99, Errormessage = ex.Message };
        }
        return customerValues;
    }
}
