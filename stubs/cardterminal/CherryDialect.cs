// Stand-in for a card terminal in the Cherry dialect: management API over WebSocket (subprotocol
// cobra, {header, payloadType, payload}), binary firmware upload frames, and the SMC-B PIN channel
// (subprotocol cobra-smcb, {Header, PayloadType, Payload}) with AES-CMAC challenge.
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace CardTerminalStub;

public static class CherryDialect
{
    private static readonly string[] Open = { "GetApiVersionRequest", "LoginRequest", "LogoutRequest", "GetDeviceStatusRequest" };

    public static async Task Run(Terminal t, Connection c)
    {
        while (await c.ReceiveAsync() is { } frame)
        {
            if (frame.type == WebSocketMessageType.Binary)
            {
                await c.SendAsync(Envelope(null, null, "UploadFwUpdateResponse", Upload(t, frame.data)));
                continue;
            }
            var msg = JsonNode.Parse(frame.data)!.AsObject();
            var header = msg["header"]?.AsObject();
            var msgId = (string)header?["msgId"];
            var session = (string)header?["sessionId"];
            var type = (string)msg["payloadType"] ?? "";
            var payload = msg["payload"] ?? new JsonObject();
            JsonObject answer;
            bool known;
            lock (t.Lock) known = session != null && t.Sessions.Contains(session);
            if (!Open.Contains(type) && !known) answer = Error("Invalid session");
            else answer = Handle(t, c, type, payload, session);
            if (answer["error"] != null) Console.WriteLine($"{t.Ip} {type}: {answer["error"]}");
            await c.SendAsync(Envelope(msgId, session, type.Replace("Request", "Response"), answer));
        }
    }

    private static string Envelope(string inReplyTo, string session, string type, JsonObject payload)
    {
        var header = new JsonObject { ["msgId"] = NewId() };
        if (inReplyTo != null) header["inReplyToId"] = inReplyTo;
        if (session != null) header["sessionId"] = session;
        return new JsonObject { ["header"] = header, ["payloadType"] = type, ["payload"] = payload }.ToJsonString();
    }

    private static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
    private static JsonObject Error(string text) => new() { ["error"] = text };
    private static JsonObject Ok() => new();

    private static JsonObject Handle(Terminal t, Connection c, string type, JsonNode p, string session)
    {
        lock (t.Lock)
        {
            switch (type)
            {
                case "GetApiVersionRequest": return new JsonObject { ["apiVersion"] = "4.0" };
                case "LoginRequest":
                    var user = (string)p["username"] ?? "";
                    if (!t.Users.TryGetValue(user, out var pw) || pw != (string)p["password"]) return Error("Invalid credentials");
                    var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
                    t.Sessions.Add(id);
                    return new JsonObject { ["sessionId"] = id };
                case "LogoutRequest":
                    if (session != null) t.Sessions.Remove(session);
                    return Ok();
                case "GetDeviceStatusRequest":
                    return new JsonObject
                    {
                        ["deviceName"] = t.Info["deviceName"]?.DeepClone(), ["deviceSerialNumber"] = t.Info["deviceSerialNumber"]?.DeepClone(),
                        ["fwVersion"] = t.Info["fwVersion"]?.DeepClone(), ["hwVersion"] = t.Info["hwVersion"]?.DeepClone(),
                        ["ipAddress"] = t.Ip, ["macAddress"] = t.Mac.ToLower(), ["sicctConnectionStatus"] = t.Info["sicctConnectionStatus"]?.DeepClone(),
                        ["sicctPeerConnected"] = t.Info["sicctPeerConnected"]?.DeepClone(), ["lastSicctPeerIp"] = t.Info["lastSicctPeerIp"]?.DeepClone(),
                        ["vpnStatus"] = VpnStatus(t), ["wireguardStatus"] = WireguardStatus(t).status,
                        ["multiWireguardStatus"] = new JsonArray(t.MultiWireguard.Select(w => (JsonNode)JsonValue.Create(MultiStatus((string)w["config"]))).ToArray()),
                        ["environment"] = t.Info["environment"]?.DeepClone(), ["environmentVersion"] = "1",
                        ["smcktPersonalization"] = t.Info["smcktPersonalization"]?.DeepClone(), ["smcktExpirationDateAUT2"] = t.Info["smcktExpirationDateAUT2"]?.DeepClone()
                    };
                case "GetDeviceInformationRequest": return (JsonObject)t.Info.DeepClone();
                case "RebootRequest":
                    t.Sessions.Clear();
                    t.Info["ntpSyncTimestamp"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    return Ok();
                case "FactoryResetRequest":
                    if ((string)p["adminPassword"] != t.Users["admin"]) return Error("Invalid credentials");
                    t.FactoryReset();
                    return Ok();
                case "GetPairingInformationRequest":
                    var blocks = new JsonObject();
                    for (int b = 0; b < 3; b++)
                    {
                        var block = new JsonObject { ["isUsed"] = t.PairingKeys[b].Any(k => k != null) };
                        for (int k = 0; k < 3; k++) if (t.PairingKeys[b][k] != null) block[$"key{k + 1}"] = t.PairingKeys[b][k].DeepClone();
                        blocks[$"pairingBlock{b + 1}"] = block;
                    }
                    return new JsonObject { ["pairingBlocks"] = blocks };
                case "DeletePairingKeyRequest":
                    {
                        int b = (int)p["blockId"] - 1, k = (int)p["keyId"] - 1;
                        if (b < 0 || b > 2 || k < 0 || k > 2 || t.PairingKeys[b][k] == null) return Error("Invalid input");
                        t.PairingKeys[b][k] = null;
                        return Ok();
                    }
                case "DeletePairingBlockRequest":
                    {
                        int b = (int)p["blockId"] - 1;
                        if (b < 0 || b > 2) return Error("Invalid input");
                        t.PairingKeys[b] = new JsonObject[3];
                        return Ok();
                    }
                case "SetLoginCredentialsRequest":
                    {
                        var u = (string)p["username"] ?? "admin";
                        var admin = (string)p["adminPassword"];
                        var old = (string)p["passwordUser"];
                        if (admin != t.Users["admin"] && (!t.Users.TryGetValue(u, out var cur) || cur != old)) return Error("Invalid credentials");
                        var np = (string)p["newPassword"];
                        if (string.IsNullOrEmpty(np) || np.Length < 4) return Error("Invalid input");
                        t.Users[u] = np;
                        return Ok();
                    }
                case "SetActiveInterfaceRequest": t.Info["activeInterface"] = p["activeInterface"]?.DeepClone(); return Ok();
                case "SetTerminalSignOffRequest": t.Info["terminalSignOffTimeout"] = p["terminalSignOffTimeout"]?.DeepClone(); return Ok();
                case "SetKioskModeRequest": t.Info["kioskMode"] = p["kioskMode"]?.DeepClone(); return Ok();
                case "SetEnvironmentRequest": t.Info["environment"] = p["environment"]?.DeepClone(); return Ok();
                case "GetNetworkConfigurationRequest":
                    return new JsonObject { ["activeInterface"] = t.Info["activeInterface"]?.DeepClone(), ["useDhcp"] = t.Info["useDhcp"]?.DeepClone(), ["ipAddress"] = t.Info["ipAddress"]?.DeepClone(), ["ipNetmask"] = t.Info["ipNetmask"]?.DeepClone(), ["gateway"] = t.Info["gateway"]?.DeepClone() };
                case "SetNetworkConfigurationRequest":
                    if (p["ipAddress"] != null && !System.Net.IPAddress.TryParse((string)p["ipAddress"], out _)) return Error("Invalid input");
                    Terminal.Merge(t.Info, p, "tcpPort", "udpPort");
                    return Ok();
                case "SetDeviceNameRequest":
                    if (string.IsNullOrEmpty((string)p["deviceName"])) return Error("Invalid input");
                    Terminal.Merge(t.Info, p);
                    return Ok();
                case "InitiateFwUpdateRequest":
                    var url = (string)p["updateUrl"];
                    if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out _)) return Error("Invalid input");
                    // In this stub nothing is downloaded. The state keeps "downloading" and the
                    // URL until a binary upload overwrites it, whereas a real terminal fetches the
                    // image from the URL.
                    t.UpdateState = "downloading " + url;
                    return Ok();
                case "GetUpdateStateRequest": return new JsonObject { ["state"] = t.UpdateState };
                case "GetDisplaySettingsRequest": return (JsonObject)t.Display.DeepClone();
                case "SetDisplaySettingsRequest":
                    if ((int?)p["brightness"] is < 0 or > 100) return Error("Invalid input");
                    Terminal.Merge(t.Display, p); return Ok();
                case "GetPinEntryRequest": return (JsonObject)t.PinEntry.DeepClone();
                case "SetPinEntryRequest": Terminal.Merge(t.PinEntry, p); return Ok();
                case "SetRemotePinRequest": Terminal.Merge(t.Info, p); return Ok();
                case "GetServiceAnnouncementRequest": return (JsonObject)t.Announcement.DeepClone();
                case "SetServiceAnnouncementRequest": Terminal.Merge(t.Announcement, p); return Ok();
                case "GetNtpConfigurationRequest": return (JsonObject)t.Ntp.DeepClone();
                case "SetNtpConfigurationRequest":
                    Terminal.Merge(t.Ntp, p);
                    t.Info["ntpSyncServer"] = (string)p["active"] == "on" ? p["serverList"]?.DeepClone() : "";
                    return Ok();
                case "GetSicctEnvironmentRequest": return new JsonObject { ["environment"] = t.Info["environment"]?.DeepClone() };
                case "GetPinpadInformationRequest": return new JsonObject { ["enabled"] = "off" };
                // These requests are answered Ok while their payload is ignored in this stub, so
                // pinpad settings are neither stored nor applied. The pinpad is always reported as
                // off just above.
                case "SetPinpadConfigurationRequest": case "DeletePinpadPairingRequest": return Ok();
                case "TriggerSelftestRequest": return Ok();
                // Triggering a self test does nothing in this stub, and the status is fixed: every
                // check reports success, slots 1 and 2 show an inserted card and the rest are
                // empty. A real terminal reports the state of its own slots and battery.
                case "GetSelftestStatusRequest":
                    var st = new JsonObject();
                    foreach (var s in new[] { "slot1", "slot2", "slot3", "slot4", "battery" })
                        st[s] = new JsonObject { ["status"] = "success", ["message"] = s == "slot1" || s == "slot2" ? "Karte gesteckt" : "leer" };
                    return st;
                case "TriggerPingRequest":
                    {
                        var target = (string)p["targetIp"];
                        if (!System.Net.IPAddress.TryParse(target, out var ip)) return Error("Invalid input");
                        var seq = t.Pings.Count + 1;
                        // The ping goes out from the machine running this stub with a 500 ms
                        // timeout, unlike a real terminal, which pings from its own network
                        // interface. The result is stored before the reply, so
                        // GetPingStatusRequest never sees a ping still running.
                        try { t.Pings[seq] = new Ping().Send(ip, 500).Status == IPStatus.Success ? "success" : "timeout"; }
                        catch (Exception) { t.Pings[seq] = "unreachable"; }
                        return new JsonObject { ["sequenceNumber"] = seq };
                    }
                case "GetPingStatusRequest":
                    {
                        var seq = (int?)p["sequenceNumber"];
                        if (seq == null) return new JsonObject { ["pingResult"] = t.Pings.Count == 0 ? "none" : t.Pings[t.Pings.Count] };
                        return t.Pings.TryGetValue(seq.Value, out var r) ? new JsonObject { ["pingResult"] = r } : Error("Invalid input");
                    }
                case "GetWireguardInformationRequest":
                    {
                        var (status, information) = WireguardStatus(t);
                        var wg = new JsonObject { ["status"] = status, ["clientIp"] = t.Vpn["wireguardClientIp"]?.DeepClone() };
                        if (information != null) wg["information"] = information;
                        return wg;
                    }
                case "SetWireguardConfigurationRequest":
                    // In this stub the keys are not kept. A private key only sets the WgKeys flag
                    // that WireguardStatus checks, unlike a real terminal, which keeps the
                    // configuration it accepts.
                    if (string.IsNullOrEmpty((string)p["clientPrivateKey"]) && string.IsNullOrEmpty((string)p["peerPresharedKey"])) return Error("Invalid input");
                    if (!string.IsNullOrEmpty((string)p["clientPrivateKey"])) t.WgKeys = true;
                    return Ok();
                case "GetVpnConfigurationRequest":
                    {
                        var idx = (int?)p["wireguardInterfaceIndex"];
                        if (idx != null && idx >= 0 && idx < t.MultiWireguard.Count)
                            return new JsonObject { ["useVpn"] = t.Vpn["useVpn"]?.DeepClone(), ["wireguardClientIp"] = t.MultiWireguard[idx.Value]!["name"]?.DeepClone() };
                        return (JsonObject)t.Vpn.DeepClone();
                    }
                case "SetVpnConfigurationRequest":
                    if (p["serverIpAddress"] is JsonNode sip && !string.IsNullOrEmpty((string)sip) && !System.Net.IPAddress.TryParse((string)sip, out _) && Uri.CheckHostName((string)sip) == UriHostNameType.Unknown) return Error("Invalid input");
                    Terminal.Merge(t.Vpn, p, "wireguardInterfaceIndex");
                    return Ok();
                case "GetVpnMschapConfigurationRequest": return (JsonObject)t.Mschap.DeepClone();
                case "SetVpnMschapConfigurationRequest": Terminal.Merge(t.Mschap, p, "mschapPassword"); return Ok();
                case "GetMultiWireguardConfigurationRequest": return new JsonObject { ["configuration"] = t.MultiWireguard.DeepClone() };
                case "SetMultiWireguardConfigurationRequest":
                    if (p["configuration"] is not JsonArray list || list.Count > 4) return Error("Invalid input");
                    t.MultiWireguard = (JsonArray)list.DeepClone();
                    return Ok();
                case "SetRemotePairingModeRequest": t.Info["remotePairing"] = p["remotePairing"]?.DeepClone(); return Ok();
                case "SetOutputSessionRequest":
                    if ((string)p["outputType"] != "pairingRequest") return Error("Invalid input");
                    if (!(bool)t.Info["remotePairing"]) return Error("Remote pairing disabled");
                    var requestId = NewId();
                    t.PendingPairing = requestId;
                    // A connector asks for pairing shortly after the session is opened.
                    _ = Task.Delay(500).ContinueWith(_ => c.SendAsync(Envelope(null, session, "WsOutputRequest", new JsonObject
                    {
                        ["messageType"] = "pairingRequest", ["message"] = "Konnektor 127.0.0.31 möchte sich mit dem Kartenterminal pairen. Bestätigen?", ["timeout"] = 60, ["requestId"] = requestId
                    })));
                    return Ok();
                case "WsOutputResponse":
                    {
                        var rid = (string)p["requestId"];
                        if (rid == null || rid != t.PendingPairing) return new JsonObject { ["error"] = "Invalid requestId", ["requestId"] = rid };
                        t.PendingPairing = null;
                        if ((string)p["code"] != "accept") return new JsonObject { ["reason"] = "Pairing abgelehnt", ["requestId"] = rid };
                        for (int b = 0; b < 3; b++)
                            for (int k = 0; k < 3; k++)
                                if (t.PairingKeys[b][k] == null)
                                {
                                    t.PairingKeys[b][k] = Terminal.NewKey();
                                    return new JsonObject { ["reason"] = $"Pairing gespeichert in Block {b + 1}, Schlüssel {k + 1}", ["requestId"] = rid };
                                }
                        return new JsonObject { ["error"] = "Pairing memory full", ["requestId"] = rid };
                    }
                case "GetStatisticsRequest": return (JsonObject)t.Statistics.DeepClone();
                case "GetSmcbStatusRequest": return new JsonObject { ["smcbCardData"] = new JsonArray(t.SmcbCards.Select(s => s.DeepClone()).ToArray()) };
                case "SmcbAuthenticationRequest":
                    t.SmcbKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    return new JsonObject { ["key"] = t.SmcbKey };
                // This stub never reads a card and always answers "No card", unlike a real
                // terminal with an eGK inserted.
                case "GetEgkDataRequest": return Error("No card");
                default: return Error("Unknown payloadType " + type);
            }
        }
    }

    private static (string status, string information) WireguardStatus(Terminal t)
    {
        if ((string)t.Vpn["useVpn"] != "wireguard") return ("down", null);
        if (!t.WgKeys) return ("down", "8");
        if (string.IsNullOrEmpty((string)t.Vpn["wireguardPeerAddress"])) return ("down", "12");
        if (string.IsNullOrEmpty((string)t.Vpn["wireguardClientIp"])) return ("down", "10");
        return ("up", null);
    }

    private static string VpnStatus(Terminal t)
    {
        var use = (string)t.Vpn["useVpn"];
        return (use == "ipsec" || use == "mschap") && !string.IsNullOrEmpty((string)t.Vpn["serverIpAddress"]) ? "up" : "down";
    }

    private static string MultiStatus(string config)
    {
        if (string.IsNullOrEmpty(config)) return "off";
        return config.Contains("PrivateKey") && config.Contains("Endpoint") ? "up" : "error: 8";
    }

    /// <summary>Binary upload frame: 00 'BIN' session(16) msgId(16) int32 BE (1 = more, 2 = last) data.</summary>
    private static JsonObject Upload(Terminal t, byte[] data)
    {
        if (data.Length < 40 || data[0] != 0 || Encoding.ASCII.GetString(data, 1, 3) != "BIN") return Error("Invalid input");
        var session = Convert.ToHexString(data, 4, 16).ToLower();
        lock (t.Lock)
        {
            if (!t.Sessions.Contains(session)) return Error("Invalid session");
            int kind = (data[36] << 24) | (data[37] << 16) | (data[38] << 8) | data[39];
            t.Upload.Write(data, 40, data.Length - 40);
            if (kind == 2)
            {
                var firstLine = Encoding.UTF8.GetString(t.Upload.ToArray()).Split('\n')[0].Trim();
                var version = firstLine.StartsWith("version=") ? firstLine[8..] : null;
                t.UpdateState = version != null ? "installed" : "failed: invalid image";
                if (version != null) t.Info["fwVersion"] = version;
                t.Upload = new MemoryStream();
            }
            else t.UpdateState = "uploading";
        }
        return Ok();
    }

    /// <summary>SMC-B PIN channel: challenge with the key from SmcbAuthenticationRequest, then the PIN dialogue.</summary>
    public static async Task SmcbChannel(Terminal t, Connection c)
    {
        var challenge = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var challengeId = NewId();
        await c.SendAsync(Smcb(challengeId, null, null, "AuthenticateRequest", new JsonObject { ["Challenge"] = challenge }));
        string session = null, inputId = null;
        while (await c.ReceiveAsync() is { } frame)
        {
            var msg = JsonNode.Parse(frame.data)!.AsObject();
            var type = (string)msg["PayloadType"] ?? (string)msg["payloadType"];
            var header = msg["Header"] ?? msg["header"];
            var msgId = (string)header?["MsgId"] ?? (string)header?["msgId"];
            var reply = (string)header?["InReplyToId"];
            var p = msg["Payload"] ?? msg["payload"];
            switch (type)
            {
                case "AuthenticateResponse":
                    string key;
                    lock (t.Lock) key = t.SmcbKey;
                    if (reply != challengeId) { await c.SendAsync(Smcb(NewId(), msgId, null, "Notify", new JsonObject { ["Code"] = 6 })); break; }
                    if (key == null || (string)p?["Response"] != AesCmac(key, challenge)) { await c.SendAsync(Smcb(NewId(), msgId, null, "Notify", new JsonObject { ["Code"] = 3 })); break; }
                    session = t.NewSession();
                    await c.SendAsync(Smcb(NewId(), msgId, session, "Notify", new JsonObject { ["Code"] = 0 }));
                    // The connector starts the PIN verification of the SMC-B shortly afterwards.
                    inputId = NewId();
                    var card = t.SmcbCards.FirstOrDefault();
                    var text = $"Bitte SMC-B-PIN für die Karte {(string)card?["iccsn"]} eingeben";
                    _ = Task.Delay(500).ContinueWith(_ => c.SendAsync(Smcb(inputId, null, session, "InputPinRequest", new JsonObject { ["Message"] = text })));
                    break;
                case "InputPinResponse":
                    if (session == null) { await c.SendAsync(Smcb(NewId(), msgId, null, "Notify", new JsonObject { ["Code"] = 2 })); break; }
                    if (reply != inputId) { await c.SendAsync(Smcb(NewId(), msgId, session, "Notify", new JsonObject { ["Code"] = 6 })); break; }
                    var code = (string)p?["Code"];
                    var pin = (string)p?["Pin"];
                    int result = 0;
                    if (code == "Pin")
                    {
                        // Any PIN of 4 to 12 digits marks the first SMC-B as verified in this
                        // stub, and a wrong PIN is never counted against attemptsRemaining. A real
                        // SMC-B checks the PIN against the card itself and counts failed tries.
                        if (pin == null) result = 9;
                        else if (!pin.All(char.IsDigit)) result = 10;
                        else if (pin.Length < 4 || pin.Length > 12) result = 11;
                        else lock (t.Lock) { var card2 = t.SmcbCards.FirstOrDefault(); if (card2 != null) { card2["pinStatus"] = "verified"; card2["attemptsRemaining"] = 3; } }
                    }
                    else if (code == "CancelButton") { if (pin != null) result = 12; }
                    else result = 13;
                    await c.SendAsync(Smcb(NewId(), msgId, session, "Notify", new JsonObject { ["Code"] = result }));
                    break;
                case "LogoutRequest":
                    if (session != null) lock (t.Lock) t.Sessions.Remove(session);
                    await c.SendAsync(Envelope(msgId, session, "LogoutResponse", Ok()));
                    break;
                default:
                    await c.SendAsync(Smcb(NewId(), msgId, session, "Notify", new JsonObject { ["Code"] = 1 }));
                    break;
            }
        }
    }

    private static string Smcb(string msgId, string inReplyTo, string session, string type, JsonObject payload)
    {
        var header = new JsonObject { ["MsgId"] = msgId };
        if (inReplyTo != null) header["InReplyToId"] = inReplyTo;
        if (session != null) header["SessionId"] = session;
        return new JsonObject { ["Header"] = header, ["PayloadType"] = type, ["Payload"] = payload }.ToJsonString();
    }

    /// <summary>AES-CMAC (RFC 4493), upper-case hex.</summary>
    public static string AesCmac(string hexKey, string hexData)
    {
        using var aes = Aes.Create();
        aes.Key = Convert.FromHexString(hexKey);
        byte[] Enc(byte[] b) => aes.EncryptEcb(b, PaddingMode.None);
        byte[] Shift(byte[] b)
        {
            var r = new byte[16];
            for (int i = 0; i < 16; i++) r[i] = (byte)((b[i] << 1) | (i < 15 ? b[i + 1] >> 7 : 0));
            if ((b[0] & 0x80) != 0) r[15] ^= 0x87;
            return r;
        }
        var k1 = Shift(Enc(new byte[16]));
        var k2 = Shift(k1);
        var data = Convert.FromHexString(hexData);
        int blocks = Math.Max(1, (data.Length + 15) / 16);
        bool complete = data.Length > 0 && data.Length % 16 == 0;
        var last = new byte[16];
        int start = (blocks - 1) * 16;
        for (int i = 0; i < 16; i++)
        {
            if (start + i < data.Length) last[i] = data[start + i];
            else if (start + i == data.Length) last[i] = 0x80;
            last[i] ^= complete ? k1[i] : k2[i];
        }
        var x = new byte[16];
        for (int b = 0; b < blocks; b++)
        {
            var y = new byte[16];
            for (int i = 0; i < 16; i++) y[i] = (byte)(x[i] ^ (b == blocks - 1 ? last[i] : data[b * 16 + i]));
            x = Enc(y);
        }
        return Convert.ToHexString(x);
    }
}
