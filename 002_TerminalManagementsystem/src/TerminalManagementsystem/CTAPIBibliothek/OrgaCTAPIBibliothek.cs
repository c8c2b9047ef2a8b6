/*
 * Drives a card terminal's JSON management interface over one WebSocket connection. CreateClient
 * opens the socket and fixes the serializer options. Every public call after that builds a request
 * object, serializes it, sends it as one text message and waits for exactly one reply. Each
 * request carries a fresh GUID token from GetNewUUID, a service name and an anonymous method
 * object whose property names become the JSON keys; most also carry a caller-supplied sessionId.
 * The reply text and the token are kept in fields that the next call overwrites, so callers read
 * GetResponseMessage and GetUUID straight after each await. Calls on one instance must not
 * overlap, because they share the socket, the reply field and the cancellation source.
 */
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.CTAPIBibliothek
{
    internal class OrgaCTAPIBibliothek
    {

        /// <summary>
        /// The single connection used by every send and receive. It is null until CreateClient
        /// runs, so calling any request method first fails with a NullReferenceException.
        /// </summary>
        private ClientWebSocket _client;
        /// <summary>
        /// Token of the most recent request, replaced by every GetNewUUID call. A caller can
        /// compare it with the token in the reply it reads.
        /// </summary>
        private string _uuid;
        /// <summary>
        /// Text of the last complete message received. ReceiveAsync overwrites it, and it is left
        /// unchanged when a receive fails.
        /// </summary>
        private string _responseMessage;
        /// <summary>
        /// Cancellation source for the frame wait that is currently running. ReceiveAsync replaces
        /// it for every frame, so CancelOutputRequestMessage can only reach the wait in progress.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        /// <summary>
        /// Shared by every Serialize call in this class. It is configured in CreateClient before
        /// any request is serialized.
        /// </summary>
        private JsonSerializerOptions _options = new JsonSerializerOptions();
        /// <summary>
        /// Default per-frame receive timeout in milliseconds. CreateClient replaces it, and
        /// ReceiveAsync uses it when the caller passes no timeout.
        /// </summary>
        private int _timeout = 5000;


        public async Task CreateClient(string url, int CancelTimout = 5000)
        {
            _timeout = CancelTimout;
            // The five-argument TimeSpan is days, hours, minutes, seconds and milliseconds, so
            // 5000 gives a five-second limit. This source only guards ConnectAsync.
            var cancellationTokenSource = new CancellationTokenSource(new TimeSpan(0, 0, 0, 0, CancelTimout));
            var uri = new Uri(url);

            _client = new ClientWebSocket();
            _client.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;

            await _client.ConnectAsync(uri, cancellationTokenSource.Token);


            // JsonSerializerOptions cannot be changed once a serialization has used them. The
            // check skips the assignment when CreateClient runs a second time on the same
            // instance, which would otherwise throw. With WhenWritingNull, any member whose value
            // is null is left out of the JSON. For example, a null tls_caList in SetConfig sends
            // no sicct_tls_caList key at all.
            if (_options.DefaultIgnoreCondition != JsonIgnoreCondition.WhenWritingNull)
                _options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;

        }
        /// <summary>
        /// Sends the JSON as one UTF-8 text frame with end-of-message set. No cancellation token is
        /// passed, so only the receive side has a time limit.
        /// </summary>
        private async Task SendAsync(string data)
        {
            await _client.SendAsync(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        /// <summary>
        /// Sends the bytes as one binary message with end-of-message set.
        /// </summary>
        private async Task SendAsync(byte[] data)
        {
            await _client.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
        }


        /// <summary>
        /// Reads one whole WebSocket message into _responseMessage. The timeout applies to each
        /// frame wait, not to the whole message. A null timeout falls back to _timeout.
        /// </summary>
        private async Task ReceiveAsync(int? CancelTimout = null)
        {

            // A 2048-byte scratch buffer is reused for every frame. Longer messages arrive as
            // several reads that are appended to the stream. For example, a 5000-byte reply takes
            // at least three reads: 2048, 2048 and 904 bytes.
            var buffer = new ArraySegment<byte>(new byte[2048]);

            // For example, after CreateClient(url, 8000), Login waits up to 8000 ms per frame,
            // while GetOutputRequestMessage passes its own 30000.
            CancelTimout ??= _timeout;


            using (var ms = new MemoryStream())
            {
                try
                {
                    WebSocketReceiveResult result;


                    do
                    {
                        // A new source for each frame restarts the clock, so a slow multi-frame
                        // reply can take several timeouts in total. Storing the source in the
                        // field is what lets CancelOutputRequestMessage stop this wait from
                        // another thread.
                        _cancellationToken = new CancellationTokenSource(new TimeSpan(0, 0, 0, 0, (int)CancelTimout));
                        result = await _client.ReceiveAsync(buffer, _cancellationToken.Token);
                        // Only result.Count bytes are copied, always from the start of the buffer.
                        // Bytes left in the buffer from an earlier, longer frame are not copied.
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    } while (!result.EndOfMessage);


                    // The stream position is at the end after the writes, so it has to be rewound
                    // or the reader would return nothing.
                    ms.Seek(0, SeekOrigin.Begin);

                    // The text is decoded only after all frames are joined. A UTF-8 character
                    // split across two frames would be corrupted if each frame were decoded on its
                    // own.
                    using (var reader = new StreamReader(ms, Encoding.UTF8))
                    {
                        _responseMessage = await reader.ReadToEndAsync();
                    }

                }
                catch (Exception)
                {
                    // Every failure surfaces as this one exception with a fixed message: a real
                    // timeout, a cancel from CancelOutputRequestMessage, a closed socket or a
                    // decode error. Callers cannot tell these apart by exception type.
                    throw new Exception("Timeout der Wartezeit auf die Antwort");
                }
            }
        }
        /// <summary>
        /// Receives one message without sending anything first, waiting up to 30 seconds per frame
        /// by default. It is the way to pick up a message the terminal pushes after a subscription
        /// call. The result is read afterwards through GetResponseMessage.
        /// </summary>
        public async Task GetOutputRequestMessage(int Timeout = 30000)
        {
            await ReceiveAsync(Timeout);
        }
        /// <summary>
        /// Cancels the frame wait in progress, which makes the pending receive throw the timeout
        /// exception. It does nothing if no receive has started yet.
        /// </summary>
        public void CancelOutputRequestMessage()
        {
            _cancellationToken?.Cancel();
        }
        /// <summary>
        /// Returns the text of the last received message. It stays valid only until the next
        /// request or receive overwrites it.
        /// </summary>
        public string GetResponseMessage()
        {
            return _responseMessage;
        }
        /// <summary>
        /// Returns the token of the last request without creating a new one.
        /// </summary>
        public string GetUUID()
        {
            return _uuid;
        }
        /// <summary>
        /// Creates and stores a new token. Every request builder calls it, so each message sent
        /// gets its own token.
        /// </summary>
        public string GetNewUUID()
        {
            _uuid = Guid.NewGuid().ToString();
            return _uuid;
        }


        /// <summary>
        /// Sends an Auth basicAuth request with the given user and password and waits for the
        /// reply. The password is checked before anything is sent. The username is not checked; a
        /// null username is left out of the JSON because of the WhenWritingNull option.
        /// </summary>
        public async Task Login(string username, string password)
        {


            if (password == null)
                throw new Exception("Das Kartenterminal-Passwort ist nicht gesetzt und kann in der Boarding-Liste für dieses Kartenterminal gesetzt werden.");

            // The nested anonymous objects serialize under their property names. The shape is
            // request, then token, service and method, and method holds basicAuth with user and
            // credentials. Renaming a property changes the JSON key that is sent.
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Auth",
                    method = new { basicAuth = new { user = username, credentials = password } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);


            await ReceiveAsync();

        }
        /// <summary>
        /// Sends Auth close for the given session and waits for the reply. This class does not
        /// close the socket itself.
        /// </summary>
        public async Task Logout(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Auth",
                    method = new { close = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);


            await ReceiveAsync();



        }
        /// <summary>
        /// Sends Auth keepAlive for the session. The reply shares the same timeout as every other
        /// request.
        /// </summary>
        public async Task keepAlive(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Auth",
                    method = new { keepAlive = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);


            await ReceiveAsync();



        }
        /// <summary>
        /// Asks the System service to reboot. Only the acknowledgement that arrives within the
        /// timeout is read here.
        /// </summary>
        public async Task Reboot(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "System",
                    method = new { reboot = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);


            await ReceiveAsync();



        }
        /// <summary>
        /// Reads a broad set of properties in one getProperties call. The set is the
        /// GetDeviceShortInformation list plus the uptime, boot and connect counters, the plug
        /// cycles and the four card slot statuses. The reply is one JSON message, so it can span
        /// several 2048-byte frames in ReceiveAsync.
        /// </summary>
        public async Task GetDeviceInformation(string sessionId)
        {

            var pars = new List<string>
            {
                "vendor_serialNumber",
                "sys_firmwareVersion",
                "sys_firmwareBuildDate",
                "sys_terminalName",
                "sys_locale",
                "update_allowedVersionSetId",
                "update_allowedVersionSet",
                "vendor_hardwareVersion",
                "vendor_deviceManufacturerId",
                "vendor_deviceModelName",
                "vendor_productName",
                "vendor_ciVersion",
                "vendor_url_productInfo",
                "vendor_productVersion",
                "sicct_tls_caList",
                "net_hostname",
                "net_lan_dhcpEnabled",
                "net_lan_ipAddr",
                "net_lan_subnetMask",
                "net_lan_gatewayIpAddr",
                "net_dns",
                "net_lan_macAddr",
                "sys_terminalName",
                "gui_kioskModeEnabled",
                "gui_idleMessage",
                "gui_smkt_expirationWarningEnabled",
                "rmi_smcb_pinEnabled",
                "rmi_pairingEHealthTerminal_enabled",
                "card_smkt_iccsn",
                "card_smkt_version",
                "card_smkt_slotNum",
                "card_smkt_autType",
                "card_smkt_autCed",
                "card_smkt_autCxd",
                "card_smkt_aut2Type",
                "card_smkt_aut2Ced",
                "card_smkt_aut2Cxd",
                "card_smkt_rpsType",
                "card_smkt_rpsCed",
                "card_smkt_rpsCxd",
                "card_slot1_status",
                "card_slot2_status",
                "card_slot3_status",
                "card_slot4_status",
                "tls_connction_status",
                "sicct_session_status",
                "net_vpn_connected",
                "net_vpn_shortInfo",
                "net_vpn_client_enabled",
                "net_vpn_client_name",
                "net_vpn_client_configuration",
                "sicct_keepAliveIntervalSec",
                "sicct_keepAliveTimeoutSec",
                "sicct_ipAddrUnicast",
                "sicct_blockReadTimeoutSec",
                "sicct_messageReadTimeoutSec",
                "sicct_maxErrors",
                "sicct_tls_acceptTimeoutSec",
                "sicct_announcementIntervalSec",
                "sicct_adminSessionEnabled",
                "sicct_access_setStatusEnabled",
                "sicct_access_downloadEnabled",
                "sicct_tcpPort",
                "sicct_udpPort",
                "sound_keyClickEnabled",
                "sound_acousticSignalingEnabled",
                "sound_jingleEnabled",
                "sound_volume",
                "sound_pinNoiseVolume",
                "sys_uptime_durationTotal",
                "sys_uptime_durationSinceBoot",
                "sys_uptime_durationSinceFwUpdate",
                "sys_boot_countTotal",
                "sys_boot_countCold",
                "sicct_connDisconn_byTerm_countTotal",
                "sicct_connDisconn_byTerm_countSinceBoot",
                "sicct_connDisconn_byHost_countTotal",
                "sicct_connDisconn_byHost_countSinceBoot",
                "card_slot1_plugCycles",
                "card_slot2_plugCycles",
                "card_slot3_plugCycles",
                "card_slot4_plugCycles",
                "sys_ntp_enabled",
                "sys_ntp_serverIpAddr",
                "sys_locale_timeZone"
            };



            // The anonymous member sessionId takes its JSON key from the parameter name, and the
            // list is serialized as a JSON array under propertyIds.
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Sends the same property list as GetDeviceInformation without the counters, plug cycles
        /// and card slot statuses, which keeps the reply smaller.
        /// </summary>
        public async Task GetDeviceShortInformation(string sessionId)
        {

            var pars = new List<string>
            {
                "vendor_serialNumber",
                "sys_firmwareVersion",
                "sys_firmwareBuildDate",
                "sys_terminalName",
                "sys_locale",
                "update_allowedVersionSetId",
                "update_allowedVersionSet",
                "vendor_hardwareVersion",
                "vendor_deviceManufacturerId",
                "vendor_deviceModelName",
                "vendor_productName",
                "vendor_ciVersion",
                "vendor_url_productInfo",
                "vendor_productVersion",
                "sicct_tls_caList",
                "net_hostname",
                "net_lan_dhcpEnabled",
                "net_lan_ipAddr",
                "net_lan_subnetMask",
                "net_lan_gatewayIpAddr",
                "net_dns",
                "net_lan_macAddr",
                "sys_terminalName",
                "gui_kioskModeEnabled",
                "gui_idleMessage",
                "gui_smkt_expirationWarningEnabled",
                "rmi_smcb_pinEnabled",
                "rmi_pairingEHealthTerminal_enabled",
                "card_smkt_iccsn",
                "card_smkt_version",
                "card_smkt_slotNum",
                "card_smkt_autType",
                "card_smkt_autCed",
                "card_smkt_autCxd",
                "card_smkt_aut2Type",
                "card_smkt_aut2Ced",
                "card_smkt_aut2Cxd",
                "card_smkt_rpsType",
                "card_smkt_rpsCed",
                "card_smkt_rpsCxd",
                "tls_connction_status",
                "sicct_session_status",
                "net_vpn_connected",
                "net_vpn_shortInfo",
                "net_vpn_client_enabled",
                "net_vpn_client_name",
                "net_vpn_client_configuration",
                "sicct_keepAliveIntervalSec",
                "sicct_keepAliveTimeoutSec",
                "sicct_ipAddrUnicast",
                "sicct_blockReadTimeoutSec",
                "sicct_messageReadTimeoutSec",
                "sicct_maxErrors",
                "sicct_tls_acceptTimeoutSec",
                "sicct_announcementIntervalSec",
                "sicct_adminSessionEnabled",
                "sicct_access_setStatusEnabled",
                "sicct_access_downloadEnabled",
                "sicct_tcpPort",
                "sicct_udpPort",
                "sound_keyClickEnabled",
                "sound_acousticSignalingEnabled",
                "sound_jingleEnabled",
                "sound_volume",
                "sound_pinNoiseVolume",
                "sys_ntp_enabled",
                "sys_ntp_serverIpAddr",
                "sys_locale_timeZone"
            };



            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Requests only the counters and the slot state: uptime, boot counts, connect and
        /// disconnect counts, plug cycles per slot and the four slot statuses.
        /// </summary>
        public async Task GetDeviceStatistics(string sessionId)
        {

            var pars = new List<string>
            {
                "sys_uptime_durationTotal",
                "sys_uptime_durationSinceBoot",
                "sys_uptime_durationSinceFwUpdate",
                "sys_boot_countTotal",
                "sys_boot_countCold",
                "sicct_connDisconn_byTerm_countTotal",
                "sicct_connDisconn_byTerm_countSinceBoot",
                "sicct_connDisconn_byHost_countTotal",
                "sicct_connDisconn_byHost_countSinceBoot",
                "card_slot1_plugCycles",
                "card_slot2_plugCycles",
                "card_slot3_plugCycles",
                "card_slot4_plugCycles",
                "card_slot1_status",
                "card_slot2_status",
                "card_slot3_status",
                "card_slot4_status"
            };



            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Requests a compact status set. It includes tls_client_ipAddr and sicct_ipAddr, which
        /// neither of the device-information lists asks for.
        /// </summary>
        public async Task GetDeviceStatus(string sessionId)
        {

            var pars = new List<string>
            {
                "sys_terminalName",
                "net_hostname",
                "sys_firmwareVersion",
                "vendor_serialNumber",
                "net_lan_ipAddr",
                "net_lan_macAddr",
                "tls_client_ipAddr",
                "sicct_ipAddr",
                "tls_connction_status",
                "net_vpn_connected",
                "sicct_tls_caList",
                "sicct_session_status",
                "vendor_hardwareVersion",
                "card_smkt_iccsn",
                "card_smkt_autCxd",
                "card_smkt_aut2Cxd",
                "card_smkt_autType",
                "card_smkt_aut2Type"
            };



            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }

        /// <summary>
        /// Reads the idle message and the expiration warning flag together with sys_ntp_enabled in
        /// one request.
        /// </summary>
        public async Task GetIdleScreen(string sessionId)
        {

            var pars = new List<string>
            {
                "gui_idleMessage",
                "gui_smkt_expirationWarningEnabled",
                "sys_ntp_enabled",
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Writes the idle message and the expiration warning flag together. The flag defaults to
        /// true, so a call that gives only a message also switches the warning on.
        /// </summary>
        public async Task SetIdleScreen(string sessionId, string idleScreenMessage, bool smcktExpirationWarningEnabled = true)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { gui_idleMessage = idleScreenMessage, gui_smkt_expirationWarningEnabled = smcktExpirationWarningEnabled } } }
                }

            };




            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Writes six settings in one setProperties call. Each argument maps to one key, for
        /// example newdeviceName to sys_terminalName and tls_caList to sicct_tls_caList. An
        /// argument passed as null is dropped from the JSON rather than sent as null.
        /// </summary>
        public async Task SetConfig(string sessionId, string newdeviceName, string newhostname, string idleScreenMessage, bool kioskModeEnabled, bool smkt_expirationWarningEnabled, string tls_caList)
        {



            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { gui_idleMessage = idleScreenMessage, sys_terminalName = newdeviceName, net_hostname = newhostname, gui_kioskModeEnabled = kioskModeEnabled, gui_smkt_expirationWarningEnabled = smkt_expirationWarningEnabled, sicct_tls_caList = tls_caList } } }
                }

            };




            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Reads the LAN settings and the two SICCT ports in one call.
        /// </summary>
        public async Task GetNetworkConfiguration(string sessionId)
        {

            var pars = new List<string>
            {
                "net_lan_dhcpEnabled",
                "net_lan_ipAddr",
                "net_lan_subnetMask",
                "net_lan_gatewayIpAddr",
                "net_dns",
                "sicct_tcpPort",
                "sicct_udpPort"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Builds one of two payloads depending on dhcp. Both default ports are 4742.
        /// </summary>
        public async Task SetNetworkConfiguration(string sessionId, string newipAddress, bool dhcp, string ipNetmask, string dns, string gateway, int udpPort = 4742, int tcpPort = 4742)
        {
            OrgaCTAPIRequestModel? requestmodel = new OrgaCTAPIRequestModel();
            // With dhcp true, only the DHCP flag, DNS and the two ports are sent, and
            // newipAddress, ipNetmask and gateway are ignored. Otherwise the static address, mask
            // and gateway go under the keys ending in Static, with net_lan_dhcpOptEnabled fixed to
            // true.
            if (dhcp)
            {
                requestmodel = new OrgaCTAPIRequestModel()
                {
                    request = new OrgaCTAPIRequest()
                    {
                        token = GetNewUUID(),
                        service = "Settings",
                        method = new { setProperties = new { sessionId, properties = new { net_lan_dhcpEnabled = dhcp, net_dns = dns, sicct_udpPort = udpPort, sicct_tcpPort = tcpPort } } }
                    }

                };
            }
            else
            {
                requestmodel = new OrgaCTAPIRequestModel()
                {
                    request = new OrgaCTAPIRequest()
                    {
                        token = GetNewUUID(),
                        service = "Settings",
                        method = new { setProperties = new { sessionId, properties = new { net_lan_dhcpEnabled = dhcp, net_lan_dhcpOptEnabled = true, net_lan_ipAddrStatic = newipAddress, net_lan_subnetMaskStatic = ipNetmask, net_lan_gatewayIpAddrStatic = gateway, net_dns = dns, sicct_udpPort = udpPort, sicct_tcpPort = tcpPort } } }
                    }

                };
            }

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Writes seven SICCT settings at once. The three flags and four numbers map one-to-one
        /// onto sicct_ keys, and the numbers are sent unchanged with no range check here.
        /// </summary>
        public async Task SetSicctParameter(string sessionId, bool adminSessionEnabled, bool access_setStatusEnabled, bool access_downloadEnabled, int blockReadTimeoutSec, int messageReadTimeoutSec, int maxErrors, int tls_acceptTimeoutSec)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { sicct_adminSessionEnabled = adminSessionEnabled, sicct_access_setStatusEnabled = access_setStatusEnabled, sicct_access_downloadEnabled = access_downloadEnabled, sicct_blockReadTimeoutSec = blockReadTimeoutSec, sicct_messageReadTimeoutSec = messageReadTimeoutSec, sicct_maxErrors = maxErrors, sicct_tls_acceptTimeoutSec = tls_acceptTimeoutSec } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Writes the announcement interval, the unicast address and the two keepAlive values. The
        /// announcement interval and the unicast address are the same keys SetServiceAnnouncement
        /// writes.
        /// </summary>
        public async Task SetKonnektorInterface(string sessionId, int announcementIntervalSec, string ipAddrUnicast, int keepAliveIntervalSec, int keepAliveTimeoutSec)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { sicct_announcementIntervalSec = announcementIntervalSec, sicct_keepAliveIntervalSec = keepAliveIntervalSec, sicct_keepAliveTimeoutSec = keepAliveTimeoutSec, sicct_ipAddrUnicast = ipAddrUnicast } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// The properties object uses the parameters directly, so the parameter names are the JSON
        /// keys. Renaming a parameter changes the key sent to the terminal.
        /// </summary>
        public async Task SetSoundSettings(string sessionId, bool sound_keyClickEnabled, bool sound_acousticSignalingEnabled, bool sound_jingleEnabled, int sound_volume, int sound_pinNoiseVolume)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { sound_keyClickEnabled, sound_acousticSignalingEnabled, sound_jingleEnabled, sound_volume, sound_pinNoiseVolume } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Reads the three values that SetServiceAnnouncement writes.
        /// </summary>
        public async Task GetServiceAnnouncement(string sessionId)
        {


            var pars = new List<string>
            {
                "sicct_announcementIntervalSec",
                "sicct_udpPort",
                "sicct_ipAddrUnicast"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Keys come from the parameter names. Unlike SetKonnektorInterface, this call also sets
        /// sicct_udpPort.
        /// </summary>
        public async Task SetServiceAnnouncement(string sessionId, int sicct_announcementIntervalSec, int sicct_udpPort, string sicct_ipAddrUnicast)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { sicct_announcementIntervalSec, sicct_ipAddrUnicast, sicct_udpPort } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Writes the single rmi_smcb_pinEnabled flag, with the key taken from the parameter name.
        /// </summary>
        public async Task SetRemotePinEnabled(string sessionId, bool rmi_smcb_pinEnabled)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { rmi_smcb_pinEnabled } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Reads the NTP flag, the server address and the time zone.
        /// </summary>
        public async Task GetNTPSettings(string sessionId)
        {

            var pars = new List<string>
            {
                "sys_ntp_enabled",
                "sys_ntp_serverIpAddr",
                "sys_locale_timeZone"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Writes the three NTP values under keys taken from the parameter names. A null server
        /// address or time zone is left out of the JSON.
        /// </summary>
        public async Task SetNTPSettings(string sessionId, bool sys_ntp_enabled, string sys_ntp_serverIpAddr, string sys_locale_timeZone)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { sys_ntp_enabled, sys_ntp_serverIpAddr, sys_locale_timeZone } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Writes only gui_kioskModeEnabled and leaves the other settings out of the request.
        /// </summary>
        public async Task SetKioskMode(string sessionId, bool kioskModeEnabled)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { gui_kioskModeEnabled = kioskModeEnabled } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Writes the given string to sicct_tls_caList, the same key SetConfig sets. GetEnvironment
        /// does not read this key back.
        /// </summary>
        public async Task SetEnvironment(string sessionId, string environment)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { sicct_tls_caList = environment } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Builds the property list from which. A value of 1, 2, 3 or 8 asks for one tsl_ version
        /// property. Any other value, including the default 15, asks for all five. For example,
        /// which = 2 sends only tsl_ruVersion, while which = 4 sends the full list, including
        /// tsl_suVersion, which no single value selects.
        /// </summary>
        public async Task GetEnvironment(string sessionId, int which = 15)
        {


            var pars = new List<string>();

            if (which == 1)
            {
                pars.Add("tsl_puVersion");
            }
            else if (which == 2)
            {
                pars.Add("tsl_ruVersion");
            }
            else if (which == 3)
            {
                pars.Add("tsl_tuVersion");
            }
            else if (which == 8)
            {
                pars.Add("tsl_luVersion");
            }
            else
            {
                var p = new List<string>
                {
                    "tsl_puVersion",
                    "tsl_ruVersion",
                    "tsl_tuVersion",
                    "tsl_luVersion",
                    "tsl_suVersion"
                };

                pars.AddRange(p);
            }



            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Reads the twelve card_smkt_ properties in one call.
        /// </summary>
        public async Task GetSMCKT(string sessionId)
        {

            var pars = new List<string>
            {
                "card_smkt_iccsn",
                "card_smkt_version",
                "card_smkt_slotNum",
                "card_smkt_autType",
                "card_smkt_autCed",
                "card_smkt_autCxd",
                "card_smkt_aut2Type",
                "card_smkt_aut2Ced",
                "card_smkt_aut2Cxd",
                "card_smkt_rpsType",
                "card_smkt_rpsCed",
                "card_smkt_rpsCxd"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Calls Pairing getInfo. Unlike the settings reads, this request sends no property list.
        /// </summary>
        public async Task GetPairingInformation(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Pairing",
                    method = new { getInfo = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Sends the user name with the current and the new credential. All three are serialized in
        /// plain text inside the JSON message.
        /// </summary>
        public async Task SetLoginCredentials(string sessionId, string user, string oldpassword, string newpassword)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Auth",
                    method = new { basicAuthSetCredential = new { sessionId, user, currentCredential = oldpassword, newCredential = newpassword } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Opens a firmware transmission. The Update calls are independent here, so the caller
        /// orders them: begin, one or more transmit calls, end, then install, or abort instead.
        /// </summary>
        public async Task UploadFwUpdateBeginTransmission(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Update",
                    method = new { beginTransmission = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Sends one chunk of the firmware as the data string, unchanged. Each chunk waits for its
        /// own reply before the caller can send the next, and the caller sets the chunk size.
        /// </summary>
        public async Task UploadFwUpdateTransmitData(string sessionId, string dataBasic64)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Update",
                    method = new { transmit = new { sessionId, data = dataBasic64 } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Closes the transmission started by UploadFwUpdateBeginTransmission.
        /// </summary>
        public async Task UploadFwUpdateEndTransmission(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Update",
                    method = new { endTransmission = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }


        /// <summary>
        /// Asks the Update service to install what was transmitted. Only the reply that arrives
        /// within the timeout is read here.
        /// </summary>
        public async Task UploadFwUpdateInstall(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Update",
                    method = new { install = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Sends Update abort for the session, as a separate path from end and install.
        /// </summary>
        public async Task UploadFwUpdateAbort(string sessionId)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Update",
                    method = new { abort = new { sessionId } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Reads the firmware and version properties, for checking the state before or after an
        /// update.
        /// </summary>
        public async Task GetFwUpdateState(string sessionId)
        {

            var pars = new List<string>
            {
                "sys_firmwareVersion",
                "sys_firmwareBuildDate",
                "update_allowedVersionSetId",
                "update_allowedVersionSet",
                "vendor_hardwareVersion",
                "vendor_productVersion"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Writes rmi_pairingEHealthTerminal_enabled from pairingEnabled.
        /// </summary>
        public async Task SetRemotePairingEnabled(string sessionId, bool pairingEnabled)
        {
            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { rmi_pairingEHealthTerminal_enabled = pairingEnabled } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Asks the Smartcard service for card info, with the single specification smcb sent as a
        /// one-element array.
        /// </summary>
        public async Task GetCardInfo(string sessionId)
        {

            var pars = new List<string>
            {
                "smcb"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Smartcard",
                    method = new { getCardInfo = new { sessionId, cardSpecifications = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Uses the subscription envelope (subscription, token, service, topic) instead of request
        /// and method. Only the first reply is read here; later pushed messages need
        /// GetOutputRequestMessage.
        /// </summary>
        public async Task PinVerificationSubscription(string sessionId, string iccsn)
        {

            var requestmodel = new OrgaCTAPISubscriptionModel()
            {
                subscription = new OrgaCTAPISubscription
                {
                    token = GetNewUUID(),
                    service = "Smartcard",
                    topic = new { pinVerificationTopic = new { sessionId, iccsn } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Cancels by subscription ID alone, without a session ID. The ID is whatever the caller
        /// took from the subscription reply.
        /// </summary>
        public async Task PinVerificationSubscriptionCancellation(string subscriptionid)
        {

            var requestmodel = new OrgaCTAPISubscriptionCancellationModel()
            {
                cancellation = new OrgaCTAPISubscriptionCancellation
                {
                    token = GetNewUUID(),
                    service = "Smartcard",
                    subscriptionId = subscriptionid
                }
            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Sends the PIN together with the card's iccsn and pinId. The PIN travels as a JSON string
        /// inside the message.
        /// </summary>
        public async Task PinVerifyEvent(string sessionId, string iccsn, string pinid, string pin)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Smartcard",
                    method = new { verifyPin = new { sessionId, iccsn, pinId = pinid, pin } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Sends the same card and pin identifiers as PinVerifyEvent, without a PIN.
        /// </summary>
        public async Task AbortPinVerification(string sessionId, string iccsn, string pinid)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Smartcard",
                    method = new { abortPinVerification = new { sessionId, iccsn, pinId = pinid } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }


        /// <summary>
        /// Subscribes to Dialog requests whose purpose is pairingEHealthTerminal, using the
        /// subscription envelope like PinVerificationSubscription.
        /// </summary>
        public async Task PairingSubscription(string sessionId)
        {

            var requestmodel = new OrgaCTAPISubscriptionModel()
            {
                subscription = new OrgaCTAPISubscription
                {
                    token = GetNewUUID(),
                    service = "Dialog",
                    topic = new { dialogRequestTopic = new { sessionId, purposes = new List<string> { "pairingEHealthTerminal" } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Cancels a Dialog subscription by its ID.
        /// </summary>
        public async Task PairingSubscriptionCancellation(string subscriptionid)
        {

            var requestmodel = new OrgaCTAPISubscriptionCancellationModel()
            {
                cancellation = new OrgaCTAPISubscriptionCancellation
                {
                    token = GetNewUUID(),
                    service = "Dialog",
                    subscriptionId = subscriptionid
                }
            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Submits an answer to a dialog. behavior defaults to confirmed, so leaving it out
        /// confirms the pairing dialog.
        /// </summary>
        public async Task PairingEvent(string sessionId, string dialogid, string behavior = "confirmed")
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Dialog",
                    method = new { submit = new { sessionId, dialogSubmission = new { dialogId = dialogid, behavior } } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();

        }
        /// <summary>
        /// Sends the list of block IDs as a JSON array under the key blockIds, taken from the
        /// parameter name.
        /// </summary>
        public async Task DeletePairingBlock(string sessionId, List<int> blockIds)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Pairing",
                    method = new { deleteBlock = new { sessionId, blockIds } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Deletes public keys inside one block, sending the key IDs as publicKeyIds.
        /// </summary>
        public async Task DeletePairingKey(string sessionId, int blockId, List<int> keyIds)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Pairing",
                    method = new { deletePublicKey = new { sessionId, blockId, publicKeyIds = keyIds } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Reads the five net_vpn_ properties, covering connection state and client configuration.
        /// </summary>
        public async Task GetWireguardInformation(string sessionId)
        {

            var pars = new List<string>
            {
                "net_vpn_connected",
                "net_vpn_shortInfo",
                "net_vpn_client_enabled",
                "net_vpn_client_name",
                "net_vpn_client_configuration"
            };


            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { getProperties = new { sessionId, propertyIds = pars } }
                }

            };

            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }
        /// <summary>
        /// Always sets the client name to the fixed value wireguard, together with the enabled flag
        /// and the configuration text. The flag defaults to true.
        /// </summary>
        public async Task SetWireguardInformation(string sessionId, string wireguardConfiguration, bool wireguardEnabled = true)
        {



            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { net_vpn_client_name = "wireguard", net_vpn_client_enabled = wireguardEnabled, net_vpn_client_configuration = wireguardConfiguration } } }
                }

            };




            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();



        }
        /// <summary>
        /// Sends only the name and the enabled flag, with no configuration key, to switch the
        /// client on or off.
        /// </summary>
        public async Task SwitchWireguardInformation(string sessionId, bool wireguardEnabled = true)
        {

            var requestmodel = new OrgaCTAPIRequestModel()
            {
                request = new OrgaCTAPIRequest()
                {
                    token = GetNewUUID(),
                    service = "Settings",
                    method = new { setProperties = new { sessionId, properties = new { net_vpn_client_name = "wireguard", net_vpn_client_enabled = wireguardEnabled } } }
                }

            };




            var json = JsonSerializer.Serialize(requestmodel, _options);

            await SendAsync(json);

            await ReceiveAsync();


        }

    }
}
