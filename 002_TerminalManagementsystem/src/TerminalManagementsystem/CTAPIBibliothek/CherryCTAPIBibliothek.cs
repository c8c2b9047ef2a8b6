/*
 * Drives a card terminal over a WebSocket, using JSON requests and replies plus one binary upload
 * format. CreateClient opens the socket, sets the serializer to drop null fields and asks the
 * terminal for its API version, which is cached and later decides whether Login forces the login.
 * Each request method builds a message with a fresh message id, an optional session id, a payload
 * type string and a payload, sends it and waits for one reply. The reply text stays in a shared
 * field that callers read with GetResponseMessage. The id, the reply and the receive token all
 * live in fields, so calls must be awaited one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Text;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TerminalManagementsystem.Models;
using System.Text.Json.Serialization;
using System.Globalization;

namespace TerminalManagementsystem.CTAPIBibliothek
{
    /// <summary>
    /// One instance holds one connection. CreateClient must run before any other request, because
    /// every send and receive uses the socket it creates.
    /// </summary>
    class CherryCTAPIBibliothek
    {
        #region Attribute
        /// <summary>
        /// Created by CreateClient and used by every send and receive. It is null until then, so
        /// any request made earlier fails on it.
        /// </summary>
        ClientWebSocket _client;
        /// <summary>
        /// Serializer settings shared by all requests. CreateClient switches them to omit null
        /// properties, which is how optional payload fields such as forceLogin, tcpPort or
        /// wireguardInterfaceIndex are left out of the JSON.
        /// </summary>
        JsonSerializerOptions _options = new JsonSerializerOptions();
        /// <summary>
        /// Id of the most recent request. Every request method replaces it, and uploadFwUpdate
        /// reuses one id for all chunks of an upload.
        /// </summary>
        string _msgid;
        /// <summary>
        /// Text of the last complete message received. Each successful ReceiveAsync overwrites it;
        /// when a receive throws, it keeps the previous reply.
        /// </summary>
        string _responseMessage;
        /// <summary>
        /// Default receive timeout per fragment, in milliseconds. CreateClient replaces it with its
        /// CancelTimout argument, which also bounds the connect.
        /// </summary>
        int _timeout = 5000;
        /// <summary>
        /// Token source of the receive in progress, kept in a field so CancelOutputRequestMessage
        /// can stop that wait from outside. A new one is created for every fragment read.
        /// </summary>
        CancellationTokenSource _cancellationTokenSMCBAuth;
        /// <summary>
        /// Cached API version. It stays null until CurrentApiVersion has parsed a reply; after
        /// that, this instance does not request it again.
        /// </summary>
        float? _currentApiVersion;
        #endregion
        /// <summary>
        /// Opens the connection and then, still inside this call, completes a GetApiVersionRequest
        /// round trip, so the caller gets a client whose version is already known. The connect wait
        /// is bounded by CancelTimout: 5000 gives 5 seconds, and a longer connect throws from
        /// ConnectAsync.
        /// </summary>
        public async Task CreateClient(string url, int CancelTimout = 5000, string Subprotocol = "cobra")
        {
            _timeout = CancelTimout;
            CancellationTokenSource cts = new CancellationTokenSource(new TimeSpan(0, 0, 0, 0, _timeout));
            Uri serverUri = new Uri(url);
            _client = new ClientWebSocket();
            // The subprotocol is offered during the handshake; the default is cobra.
            _client.Options.AddSubProtocol(Subprotocol);
            _client.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, policyErrors) =>
            {
                return true;
            };
            await _client.ConnectAsync(serverUri, cts.Token);
            // System.Text.Json options become read-only once they have been used to serialize, and
            // setting them then throws InvalidOperationException. The guard therefore assigns only
            // while the value differs, so a second CreateClient on the same instance leaves the
            // already-set property untouched.
            if (_options.DefaultIgnoreCondition != JsonIgnoreCondition.WhenWritingNull) { _options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull; }
            // Runs before any login, which this request does not need; the cached result feeds the
            // forceLogin choice in Login.
            await CurrentApiVersion();
        }

        /// <summary>
        /// Sends the whole string as one UTF-8 text frame with end-of-message set. Unlike
        /// receiving, it has no timeout.
        /// </summary>
        private async Task SendAsync(string data)
        {
            await _client.SendAsync(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        /// <summary>
        /// Binary variant, used only by uploadFwUpdate; the array must already start with the
        /// header from getBinaryHeader.
        /// </summary>
        private async Task SendAsync(byte[] data)
        {
            await _client.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
        }

        /// <summary>
        /// Collects one complete message, however many fragments it spans, into a memory stream and
        /// decodes it as UTF-8 into _responseMessage. CancelTimout falls back to _timeout;
        /// GetOutputRequestMessage passes a longer value to wait for something to happen on the
        /// terminal.
        /// </summary>
        private async Task ReceiveAsync(int? CancelTimout = null)
        {
            // Each read takes at most 2048 bytes, so a 5000-byte message needs at least three
            // rounds of the loop.
            var buffer = new ArraySegment<byte>(new byte[2048]);
            if (CancelTimout == null) { CancelTimout = _timeout; }

            using (var ms = new MemoryStream())
            {
                try
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        // The timeout restarts for every fragment, so it limits the wait for each
                        // fragment, not for the whole message. Storing the source in the field
                        // lets CancelOutputRequestMessage cancel exactly this read.
                        _cancellationTokenSMCBAuth = new CancellationTokenSource(new TimeSpan(0, 0, 0, 0, CancelTimout.Value));
                        result = await _client.ReceiveAsync(buffer, _cancellationTokenSMCBAuth.Token);
                        // Only the first result.Count bytes of the buffer belong to this fragment;
                        // the rest may still hold bytes from an earlier round.
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    }
                    while (!result.EndOfMessage);

                    // Rewinds so the reader starts at the first byte written, not at the end of
                    // the stream.
                    ms.Seek(0, SeekOrigin.Begin);

                    using (var reader = new StreamReader(ms, Encoding.UTF8))
                    {
                        // Decoding only after the loop keeps a multi-byte UTF-8 character intact
                        // even when it was split across two fragments.
                        _responseMessage = await reader.ReadToEndAsync();
                    }
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
        }

        /// <summary>
        /// Returns the raw JSON of the last reply, which callers parse themselves. It describes a
        /// request only when read right after that request has been awaited.
        /// </summary>
        public string GetResponseMessage()
        {
            return _responseMessage;
        }

        /// <summary>
        /// Cancels the receive that is currently waiting, so the awaiting call ends with an
        /// exception instead of a reply. The null check makes it do nothing before the first
        /// receive.
        /// </summary>
        public void CancelOutputRequestMessage()
        {
            _cancellationTokenSMCBAuth?.Cancel();
        }


        #region Helper
        /// <summary>
        /// Derives an id from the local time to the hundredth of a second. The 16-digit
        /// yyyyMMddHHmmssff stamp is hashed with SHA-1, the hex digits are joined, lowercased and
        /// cut to the first 32. Two calls within the same hundredth of a second therefore return
        /// the same id. The 32 hex digits decode to exactly 16 bytes in the binary header.
        /// </summary>
        private string getMsgId()
        {
            string dateTime = DateTime.Now.ToString("yyyyMMddHHmmssff");
            SHA1 sha1 = SHA1.Create();
            byte[] hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(dateTime));
            // BitConverter writes the hash as dash-separated pairs. Removing the dashes leaves 40
            // hex digits, so the cut to 32 always has enough characters.
            var hash = BitConverter.ToString(hashBytes);
            return hash.Replace("-", "").ToLower().Substring(0, 32);
        }
        #endregion
        /// <summary>
        /// Login an das Kartenterminal
        /// </summary>
        /// <returns>
        /// LoginRequestPayload = Sobald die Login-Nachricht erfolgreich ausgetauscht wurde, wird der Client authorisiert Nachrichten an das Kartenterminal zu senden. Optional kann in der Login-Nachricht eingestellt werden, dass eine bereits bestehende Verbindung, die kein LogOut hatte, überschrieben wird.
        /// SessionId ist nur in der Success-Antwort relevant und enthalten ist
        /// </returns>
        public async Task Login(string username, string password)
        {
            // A null password stops the login before anything is sent; an empty string still goes
            // out.
            if (password == null)
                throw new Exception("Das Kartenterminal-Passwort ist nicht gesetzt und kann in der Boarding-Liste für dieses Kartenterminal gesetzt werden.");
            _msgid = getMsgId();
            // forceLogin is true only when the cached version is at least 4. Otherwise it is null
            // and the options drop it. With version 3.5 the field is absent, with 4.0 it is sent
            // as true, and a null version also compares false.
            CTAPIMessage loginrequest = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid },
                payloadType = "LoginRequest",
                payload = new CTAPILoginRequest { username = username, password = password, forceLogin = (_currentApiVersion >= 4 ? true : null) }
            };
            string request = JsonSerializer.Serialize(loginrequest, _options);

            await SendAsync(request);
            // The reply, which carries the session id on success, is left for GetResponseMessage.
            // The caller must pass that id to the later requests.
            await ReceiveAsync();
        }
        /// <summary>
        /// Abmelden am Kartenterminal
        /// </summary>
        /// <returns>
        /// LoginResponsePayload = Antwort auf einen LogOut-Request des Clients. Die sessionId die der Client mit dem LoginRequest erhalten hat, wird durch das Terminal invalidiert.
        ///  ErrorPayload
        /// </returns>
        public async Task Logout(string sessionid)
        {
            // Carries the session id in the header and an empty anonymous payload, which
            // serializes as {}.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "LogoutRequest",
                payload = new { }
            };
            string reqeust = JsonSerializer.Serialize(request, _options);

            await SendAsync(reqeust);
            await ReceiveAsync();
        }
        /// <summary>
        /// Aktuelle ApiVersion ist da vorhanden Cache den vorhanden sonst das Terminal fragen
        /// </summary>
        public async Task<float?> CurrentApiVersion()
        {
            // Only the first call asks the terminal; later calls return the cached value without
            // any network traffic.
            if (_currentApiVersion == null)
            {
                // GetApiVersion leaves its reply in _responseMessage, which is read back straight
                // away.
                await GetApiVersion();
                string json = GetResponseMessage();
                CTAPIMessage apiMessage = JsonSerializer.Deserialize<CTAPIMessage>(json);
                // The payload is turned back into JSON text and deserialized a second time, this
                // time into the version type.
                CTAPIApiVersion apiVersion = JsonSerializer.Deserialize<CTAPIApiVersion>(apiMessage.payload.ToString());
                // Invariant culture makes a version string such as "4.1" parse as 4.1 even where
                // the decimal separator is a comma. A non-numeric string throws FormatException
                // here, which also aborts CreateClient.
                _currentApiVersion = float.Parse(apiVersion.apiVersion, CultureInfo.InvariantCulture);
            }

            return _currentApiVersion;
        }
        /// <summary>
        /// Dieser Request ist möglich vor dem Login-Request möglich.
        /// </summary>
        public async Task GetApiVersion()
        {
            // The header has no session id, because this request is answered without a login.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid },
                payloadType = "GetApiVersionRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Übersetzt die vom Kartenlesegerät über WireGuard VPN-Information ins Deutsche
        /// </summary>
        /// <returns>Null oder Klartextfehlermeldung</returns>
        public string getWiregardError(string information)
        {
            // Maps the code strings "1" to "12" to German texts. Any other value, including null,
            // matches no case and returns null, so callers can tell an unknown code from a known
            // one.
            string code = null;
            switch (information)
            {
                case "1": code = "DNS Dienst nicht verfügbar"; break;
                case "2": code = "DNS Fehler - Server Name unbekannt"; break;
                case "3": code = "Interner Fehler"; break;
                case "4": code = "Route nicht setzbar"; break;
                case "5": code = "Konflikt mit SICCT port Nummer"; break;
                case "6": code = "Konflikt mit SICCT-LITE port Nummer"; break;
                case "7": code = "Keine Verbindung mit Server vorhanden"; break;
                case "8": code = "Kein privater Schlüssel für Terminal/Client gesetzt"; break;
                case "9": code = "Keine zugelassenen IP Adressbereiche gesetzt"; break;
                case "10": code = "Keine IP Adresse für Terminal/Client gesetzt"; break;
                case "11": code = "Kein öffentlicher Schlüssel für Server/Peer gesetzt"; break;
                case "12": code = "Keine Server Adresse gesetzt"; break;
            }
            return code;
        }
        /// <summary>
        /// Neustart des Kartenterminals
        /// </summary>
        public async Task Reboot(string sessionid)
        {
            // The reply is awaited like any other. If the terminal sends none before it restarts,
            // this call ends with the receive timeout.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "RebootRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Kartenlesegerät zurücksetzen
        /// </summary>
        public async Task FactoryReset(string sessionid, string adminPassword)
        {
            // Needs both the session and the admin password, which goes into the payload.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "FactoryResetRequest",
                payload = new CTAPIFactoryResetRequest() { adminPassword = adminPassword }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Gerätestatus abfragen keine Login erforderlich
        /// </summary>
        public async Task GetDeviceStatus()
        {
            // Sent without a session id, so it works before Login, just as GetApiVersion does.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid },
                payloadType = "GetDeviceStatusRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Same pattern with a session id and an empty payload; the reply is left for the caller to
        /// parse.
        /// </summary>
        public async Task GetDeviceInformation(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetDeviceInformationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Verwaltete Kartenterminals auflisten
        /// </summary>
        public async Task GetPairingInformation(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetPairingInformationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Löscht ein bestimmetes Pairing
        /// </summary>
        public async Task DeletePairingKey(string sessionid, int blockId, int keyId)
        {
            // Both numbers go into the payload unchanged; this method does no range check.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "DeletePairingKeyRequest",
                payload = new CTAPIDeletePairingKeyRequest() { blockId = blockId, keyId = keyId }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Löscht alle Pairings eines bestimmten Blocks
        /// </summary>
        public async Task DeletePairingBlock(string sessionid, int blockId)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "DeletePairingBlockRequest",
                payload = new CTAPIDeletePairingBlockRequest() { blockId = blockId }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Setzt Login-Benutzernamen Kennwort etc.
        /// </summary>
        public async Task SetLoginCredentials(string sessionid, string username, string passwort, string passworttype, string passwortuser, string newpasswort)
        {
            // The argument named passwort is sent as adminPassword, and the others map one to one.
            // Null arguments are dropped from the JSON by the shared options.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetLoginCredentialsRequest",
                payload = new CTAPISetLoginCredentialsRequest()
                {
                    username = username,
                    adminPassword = passwort,
                    passwordType = passworttype,
                    passwordUser = passwortuser,
                    newPassword = newpasswort
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Schnittstelle aktivieren, wobei derzeit immer entweder die production, oder diagnose Environment Interface aktiv ist.
        /// </summary>
        public async Task SetActiveInterface(string sessionid, string activeInterface)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetActiveInterfaceRequest",
                payload = new CTAPIActiveInterface() { activeInterface = activeInterface }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task SetTerminalSignOff(string sessionid, int terminalSignOffTimeout)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetTerminalSignOffRequest",
                payload = new CTAPISetTerminSignOffRequest() { terminalSignOffTimeout = terminalSignOffTimeout }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Kioskmode ein/aus des Kartenleser leider aber nur bei Installieren des App Moduls
        /// </summary>
        public async Task SetKioskMode(string sessionid, bool kioskMode)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetKioskModeRequest",
                payload = new CTAPISetKioskModeRequest() { kioskMode = kioskMode }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Schaltet zwischen Test und Produktivbetrieb um
        /// </summary>
        public async Task SetEnvironment(string sessionid, string environment)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetEnvironmentRequest",
                payload = new CTAPISetEnvironmentRequest() { environment = environment }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Holen der Netzwerkeinstellung
        /// </summary>
        public async Task GetNetworkConfiguration(string sessionid, string activeInterface)
        {
            // Asks for the settings of one interface, named by the same activeInterface field that
            // SetActiveInterface sends.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetNetworkConfigurationRequest",
                payload = new CTAPIGetNetworkConfigurationRequest() { activeInterface = activeInterface }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Setzen der Netzwerkeinstellung
        /// </summary>
        public async Task SetNetworkConfiguration(string sessionid, string activeInterface, bool? useDhcp, string networkMode, string ipAddress, string ipNetmask, string dns1, string dns2, string gateway, int? tcpport = null, int? updport = null)
        {
            // useDhcp, tcpport and updport are nullable, and a null one is left out of the JSON,
            // so only the values given are sent. The updport argument fills udpPort.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetNetworkConfigurationRequest",
                payload = new CTAPINetworkConfigurationRequest()
                {
                    activeInterface = activeInterface,
                    useDhcp = useDhcp,
                    networkMode = networkMode,
                    ipAddress = ipAddress,
                    ipNetmask = ipNetmask,
                    dns1 = dns1,
                    dns2 = dns2,
                    gateway = gateway,
                    tcpPort = tcpport,
                    udpPort = updport
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Setze Gerätename
        /// </summary>
        public async Task SetDeviceName(string sessionid, string deviceName, string idleScreenMessage)
        {
            // Sends the device name and the idle screen message together in one payload.
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetDeviceNameRequest",
                payload = new CTAPIDeviceNameRequest() { deviceName = deviceName, idleScreenMessage = idleScreenMessage }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        #region newtask
        /// <summary>
        /// Reads a hex string two digits at a time, so "0aFF" gives {0x0A, 0xFF}. An odd length
        /// makes the last Substring throw ArgumentOutOfRangeException, and a non-hex digit makes
        /// Convert.ToByte throw FormatException.
        /// </summary>
        private byte[] StringToByteArray(String hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Builds the prefix of a binary frame in this order: one zero byte, the ASCII letters BIN,
        /// the session id and the message id decoded from hex, then msgType as four big-endian
        /// bytes. With a 32-digit session id the header is 1 + 3 + 16 + 16 + 4 = 40 bytes.
        /// </summary>
        private List<byte> getBinaryHeader(string messageId, string sessionid, int msgType = 1)
        {
            List<byte> data = new List<byte>() { 0x00 };
            data.AddRange(Encoding.UTF8.GetBytes("BIN"));
            data.AddRange(StringToByteArray(sessionid));
            data.AddRange(StringToByteArray(messageId));
            var bytes = BitConverter.GetBytes(msgType);

            // BitConverter uses the machine's byte order. Reversing on little-endian machines
            // makes msgType 2 come out as 00 00 00 02 on every machine.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            data.AddRange(bytes);

            return data;
        }

        /// <summary>
        /// Sends the image in chunks of at most 32767 bytes. Each chunk gets a fresh header with
        /// the same message id, and the method waits for a reply after each chunk before sending
        /// the next. Chunks marked 0x01 are followed by more, and the last is marked 0x02. An empty
        /// array sends nothing at all.
        /// </summary>
        public async Task uploadFwUpdate(string sessionid, byte[] data)
        {
            _msgid = getMsgId();
            List<byte> list = new List<byte>();
            // Int16.MaxValue, which is 32767, serves as the chunk size and as the loop step.
            short blocksize = System.Int16.MaxValue;

            for (int i = 0; i < data.Length; i += blocksize)
            {
                // The comparison is strict, so a remainder of exactly 32767 goes to the else
                // branch as the final chunk. For 70000 bytes, i=0 and i=32767 send full 0x01
                // chunks, and i=65534 sends the last 4466 bytes as 0x02.
                if ((data.Length - i) > (blocksize))
                {
                    byte[] result = new byte[blocksize];
                    Array.Copy(data, i, result, 0, blocksize);
                    list = getBinaryHeader(_msgid, sessionid, 0x01);
                    list.AddRange(result);
                }
                else
                {
                    // Here the remainder is at most 32767, so the cast to short cannot overflow.
                    short anzahl = (short)(data.Length - i);
                    byte[] result = new byte[anzahl];
                    Array.Copy(data, i, result, 0, anzahl);
                    list = getBinaryHeader(_msgid, sessionid, 0x02);
                    list.AddRange(result);
                }

                await SendAsync(list.ToArray());
                // Each reply replaces the one before, so after the loop only the answer to the
                // final chunk is left in _responseMessage.
                await ReceiveAsync();
            }
        }

        /// <summary>
        /// Passes an update URL to the terminal in the payload; this method sends no image bytes
        /// itself.
        /// </summary>
        public async Task InitiateFwUpdate(string sessionid, string url)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "InitiateFwUpdateRequest",
                payload = new CTAPIInitiateFwUpdateRequest()
                {
                    updateUrl = url
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// The payload type sent is GetUpdateStateRequest, whose wording differs from the method
        /// name.
        /// </summary>
        public async Task GetFwUpdateState(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetUpdateStateRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task GetDisplaySettings(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetDisplaySettingsRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// The sounds argument is sent as touchSound. Brightness and timeout are plain ints, so
        /// they always appear in the JSON.
        /// </summary>
        public async Task SetDisplaySettings(string sessionid, int Brightness, int Timeout, string sounds)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetDisplaySettingsRequest",
                payload = new CTAPISetDisplaySettingsRequest()
                {
                    brightness = Brightness,
                    timeout = Timeout,
                    touchSound = sounds
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task GetPinEntry(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetPinEntryRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// The single string argument becomes the payload's mode field.
        /// </summary>
        public async Task SetPinEntry(string sessionid, string Verwuerfelung)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetPinEntryRequest",
                payload = new CTAPISetPinEntryRequest()
                {
                    mode = Verwuerfelung
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// Splits the first four characters into four one-character fields, so "1234" becomes "1",
        /// "2", "3", "4". Characters after the fourth are dropped. A shorter string throws
        /// ArgumentOutOfRangeException and null throws NullReferenceException, both before anything
        /// is sent.
        /// </summary>
        public async Task SetRemotePIN(string sessionid, string remotePin)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetRemotePinRequest",
                payload = new CTAPISetRemotePinRequest()
                {
                    remotepin1 = remotePin.Substring(0, 1),
                    remotepin2 = remotePin.Substring(1, 1),
                    remotepin3 = remotePin.Substring(2, 1),
                    remotepin4 = remotePin.Substring(3, 1)
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task GetServiceAnnouncement(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetServiceAnnouncementRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// The unicCastIp argument fills unicastIp. active and unicast are strings, while interval
        /// and unicastPort are ints and always present.
        /// </summary>
        public async Task SetServiceAnnouncement(string sessionid, string active, int interval, string unicast, int unicastPort, string unicCastIp)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetServiceAnnouncementRequest",
                payload = new CTAPIServiceAnnouncement()
                {
                    active = active,
                    interval = interval,
                    unicast = unicast,
                    unicastPort = unicastPort,
                    unicastIp = unicCastIp
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// Only the immediate reply to this request is read here.
        /// </summary>
        public async Task SmcbAuthenticationRequest(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SmcbAuthenticationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// Sends nothing and waits with the default timeout, so a message that comes later than
        /// that throws instead of being returned.
        /// </summary>
        public async Task GetSmcbAuthenticationRequestChallenge()
        {
            // Nach einem SmcbAuthenticationRequest kann man über GetSmcbAuthenticationRequestChallenge auf den QrCode warten
            await ReceiveAsync();
        }

        /// <summary>
        /// Sends nothing and, by default, waits up to 30 seconds per fragment for a message the
        /// terminal pushes. CancelOutputRequestMessage can end the wait earlier.
        /// </summary>
        public async Task GetOutputRequestMessage(int Timeout = 30000)
        {
            await ReceiveAsync(Timeout);
        }

        /// <summary>
        /// Maps the codes 0 to 13 to English texts. Any other number returns "Not found", unlike
        /// getWiregardError, which returns null.
        /// </summary>
        public string GetNotifyMessage(int Code)
        {
            string code = "Not found";
            switch (Code)
            {
                case 0: code = "All good"; break;
                case 1: code = "Failed to decode JSON data"; break;
                case 2: code = "Message requires authentication"; break;
                case 3: code = "Authentication not successful"; break;
                case 4: code = "Invalid SessionId fielda"; break;
                case 5: code = "Invalid or missing MessageId field"; break;
                case 6: code = "Invalid InReplyToId field"; break;
                case 7: code = "Missing InReplyToId field"; break;
                case 8: code = "Invalid InvalidChallengeResponse field"; break;
                case 9: code = "Missing Pin field"; break;
                case 10: code = "Invalid Pin field"; break;
                case 11: code = "Invalid Pin length"; break;
                case 12: code = "Pin field present, but not expecteda"; break;
                case 13: code = "The code from a output response was invalid"; break;
            }
            return code;
        }

        /// <summary>
        /// Answers a message sent by the terminal: the header names that message through
        /// InReplyToId and carries no session id, and the payload holds the cmac as Response.
        /// </summary>
        public async Task GetSmcbAuthenticationResponseChallenge(string inReplyToId, string cmac)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                Header = new CTAPIHeader() { MsgId = _msgid, InReplyToId = inReplyToId },
                PayloadType = "AuthenticateResponse",
                Payload = new CTAPISmcbAuthenticationResponseChallenge() { Response = cmac }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// Sends the payload built by the caller as it is, with both the session id and the id of
        /// the message being answered in the header.
        /// </summary>
        public async Task InputPinResponse(string sessionid, string inReplyToId, CTAPIInputPinResponse inputPinResponse)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                Header = new CTAPIHeader() { MsgId = _msgid, SessionId = sessionid, InReplyToId = inReplyToId },
                PayloadType = "InputPinResponse",
                Payload = inputPinResponse
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task GetNTPConfiguration(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetNtpConfigurationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        /// <summary>
        /// The server list is passed on as one string, and the two poll intervals as ints that are
        /// always present.
        /// </summary>
        public async Task SetNTPConfiguration(string sessionid, string active, string serverList, int minPollInterval, int maxPollInterval)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetNtpConfigurationRequest",
                payload = new CTAPISetNtpConfigurationRequest()
                {
                    active = active,
                    serverList = serverList,
                    minPollInterval = minPollInterval,
                    maxPollInterval = maxPollInterval
                }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task GetSICCTEnvironment(string sessionid, int which)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetSicctEnvironmentRequest",
                payload = new CTAPIGetSicctEnvironmentRequest() { which = which }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }

        public async Task GetPinpadInformation(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetPinpadInformationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// enabled is a string, not a bool, and goes out unchanged together with the UDP port.
        /// </summary>
        public async Task SetPinpadConfiguration(string sessionid, string enabled, int udpPort)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetPinpadConfigurationRequest",
                payload = new CTAPISetPinpadConfigurationRequest() { enabled = enabled, udpPort = udpPort }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task DeletePinpadPairing(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "DeletePinpadPairingRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// The payload object comes from the caller; TriggerSelftest sends the same type under a
        /// different payload type.
        /// </summary>
        public async Task GetSelftestStatus(string sessionid, CTAPIGetSelftestStatusRequest getSelftestStatus)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetSelftestStatusRequest",
                payload = getSelftestStatus
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task TriggerSelftest(string sessionid, CTAPIGetSelftestStatusRequest getSelftestStatus)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "TriggerSelftestRequest",
                payload = getSelftestStatus
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Without a sequence number the field is omitted, and the payload serializes as {}.
        /// </summary>
        public async Task GetPingStatus(string sessionid, int? sequenceNumber = null)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetPingStatusRequest",
                payload = new CTAPIGetPingStatusRequest() { sequenceNumber = sequenceNumber }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task TriggerPing(string sessionid, string targetIp)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "TriggerPingRequest",
                payload = new CTAPITriggerPingRequest() { targetIp = targetIp }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task GetWireguardInformation(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetWireguardInformationRequest",
                payload = new { }                
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// With both keys null the payload stays an empty object. If either key is given, a typed
        /// payload replaces it, and the key that is null is omitted by the shared options.
        /// </summary>
        public async Task SetWireguardConfiguration(string sessionid, string peerPresharedKey = null, string clientPrivateKey = null)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetWireguardConfigurationRequest",
                payload = new { }
            };
            if (peerPresharedKey != null || clientPrivateKey != null)
            {
                request.payload = new CTAPISetWireguardConfiguratioRequest { peerPresharedKey = peerPresharedKey, clientPrivateKey = clientPrivateKey };
            }
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task GetVpnConfiguration(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetVpnConfigurationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Same request as the overload above, but the payload names one interface index, which is
        /// always sent because it is an int.
        /// </summary>
        public async Task GetVpnConfiguration(string sessionid, int wireguardInterfaceIndex)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetVpnConfigurationRequest",
                payload = new { wireguardInterfaceIndex = wireguardInterfaceIndex }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task SetVpnConfiguration(string sessionid, CTAPISetVpnConfigurationRequest vpnConfiguration)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetVpnConfigurationRequest",
                payload = vpnConfiguration
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task GetVpnMschapConfiguration(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetVpnMschapConfigurationRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task SetVpnMschapConfiguration(string sessionid, CTAPISetVpnMschapConfigurationRequest mschapConfiguration)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetVpnMschapConfigurationRequest",
                payload = mschapConfiguration
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// A null index is dropped, so the default call sends {}, while an index of 1 sends
        /// {"wireguardInterfaceIndex":1}.
        /// </summary>
        public async Task GetMultiWireguardConfiguration(string sessionid, int? wireguardInterfaceIndex = null)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetMultiWireguardConfigurationRequest",
                payload = new { wireguardInterfaceIndex = wireguardInterfaceIndex }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// The list is wrapped in a configuration property; a null list is omitted, which leaves
        /// the payload as {}.
        /// </summary>
        public async Task SetMultiWireguardConfiguration(string sessionid, List<CTAPIMultiWireguardConfiguration> configuration)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetMultiWireguardConfigurationRequest",
                payload = new { configuration = configuration }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// The remotePairing flag defaults to true, so a call with only the session id sends
        /// {"remotePairing":true}.
        /// </summary>
        public async Task SetRemotePairingMode(string sessionid, bool remotePairing = true)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetRemotePairingModeRequest",
                payload = new { remotePairing = remotePairing }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// The output type defaults to pairingRequest when no other value is given.
        /// </summary>
        public async Task SetOutputSession(string sessionid, string outputType = "pairingRequest")
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "SetOutputSessionRequest",
                payload = new { outputType = outputType }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Answers by requestId with the code accept unless another code is given; the session id
        /// goes in the header, not an InReplyToId.
        /// </summary>
        public async Task WsOutputResponse(string sessionid, string requestId, string code = "accept")
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "WsOutputResponse",
                payload = new { code = code, requestId = requestId }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task GetStatistics(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetStatisticsRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        public async Task GetSmcbStatus(string sessionid)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetSmcbStatusRequest",
                payload = new { }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        /// <summary>
        /// Sends the caller's public key string as pubKey; the reply comes back through
        /// GetResponseMessage like every other reply.
        /// </summary>
        public async Task GetEgkData(string sessionid, string pubKey)
        {
            _msgid = getMsgId();
            CTAPIMessage request = new CTAPIMessage()
            {
                header = new CTAPIHeader() { msgId = _msgid, sessionId = sessionid },
                payloadType = "GetEgkDataRequest",
                payload = new { pubKey = pubKey }
            };
            string json = JsonSerializer.Serialize(request, _options);

            await SendAsync(json);
            await ReceiveAsync();
        }
        #endregion
    }
}
