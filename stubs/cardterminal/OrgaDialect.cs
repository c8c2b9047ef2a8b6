// Stand-in for a card terminal in the Orga dialect: {"request":{token,service,method}} answered by
// {"response":{token,result}} or {"failure":{token,exception}}, subscriptions answered with a
// subscription id and followed by {"notification":{service,subscriptionId,event}}.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace CardTerminalStub;

public static class OrgaDialect
{
    public static async Task Run(Terminal t, Connection c)
    {
        var subscriptions = new Dictionary<string, string>();
        while (await c.ReceiveAsync() is { } frame)
        {
            var msg = JsonNode.Parse(frame.data)!.AsObject();
            JsonObject answer;
            if (msg["request"] is JsonObject req)
            {
                var token = (string)req["token"];
                var method = req["method"]?.AsObject().FirstOrDefault();
                try
                {
                    var result = Handle(t, (string)req["service"], method?.Key ?? "", method?.Value ?? new JsonObject());
                    answer = new JsonObject { ["response"] = new JsonObject { ["token"] = token, ["result"] = result } };
                }
                catch (OrgaException e)
                {
                    answer = new JsonObject { ["failure"] = new JsonObject { ["token"] = token, ["exception"] = e.Body } };
                    Console.WriteLine($"{t.Ip} {(string)req["service"]}.{method?.Key}: {e.Body.ToJsonString()}");
                }
            }
            else if (msg["subscription"] is JsonObject sub)
            {
                var token = (string)sub["token"];
                var topic = sub["topic"]?.AsObject().FirstOrDefault();
                var session = (string)topic?.Value?["sessionId"];
                if (!Valid(t, session))
                {
                    answer = new JsonObject { ["failure"] = new JsonObject { ["token"] = token, ["exception"] = Auth("Invalid session") } };
                }
                else
                {
                    var id = Guid.NewGuid().ToString();
                    subscriptions[id] = topic?.Key;
                    answer = new JsonObject { ["response"] = new JsonObject { ["token"] = token, ["result"] = id } };
                    var ev = Event(t, topic?.Key, topic?.Value);
                    if (ev != null)
                    {
                        var service = (string)sub["service"];
                        _ = Task.Delay(500).ContinueWith(_ => c.SendAsync(new JsonObject { ["notification"] = new JsonObject { ["service"] = service, ["subscriptionId"] = id, ["event"] = ev } }.ToJsonString()));
                    }
                }
            }
            else if (msg["cancellation"] is JsonObject can)
            {
                var removed = subscriptions.Remove((string)can["subscriptionId"] ?? "");
                answer = removed
                    ? new JsonObject { ["response"] = new JsonObject { ["token"] = (string)can["token"], ["result"] = null } }
                    : new JsonObject { ["failure"] = new JsonObject { ["token"] = (string)can["token"], ["exception"] = new JsonObject { ["subscriptionException"] = new JsonObject { ["description"] = "Unknown subscription" } } } };
            }
            else answer = new JsonObject { ["failure"] = new JsonObject { ["exception"] = new JsonObject { ["unexpectedRequestException"] = new JsonObject { ["description"] = "Unknown message" } } } };
            await c.SendAsync(answer.ToJsonString());
        }
    }

    private class OrgaException : Exception
    {
        public JsonObject Body;
        public OrgaException(JsonObject body) { Body = body; }
    }

    private static JsonObject Auth(string description) => new() { ["authException"] = new JsonObject { ["error"] = "AUTH_FAILED", ["description"] = description } };
    private static OrgaException Invalid(string text) => new(new JsonObject { ["invalidArgumentException"] = new JsonObject { ["description"] = text } });
    private static bool Valid(Terminal t, string session) { lock (t.Lock) return session != null && t.Sessions.Contains(session); }

    /// <summary>The event the terminal sends on a subscription: the PIN or pairing dialogue it starts.</summary>
    private static JsonObject Event(Terminal t, string topic, JsonNode args)
    {
        if (topic == "pinVerificationTopic")
            return new JsonObject { ["pinVerificationEvent"] = new JsonObject { ["iccsn"] = (string)args?["iccsn"], ["pinId"] = "SMCB-PIN", ["minPinLength"] = 4, ["maxPinLength"] = 8, ["dialogMsg"] = $"PIN-Eingabe für SMC-B {(string)args?["iccsn"]} angefordert", ["pinPrompt"] = "PIN:", ["successMsg"] = "PIN korrekt", ["abortMsg"] = "Abbruch", ["idleTimeoutSeconds"] = 60, ["overallTimeoutSeconds"] = 300 } };
        if (topic == "dialogRequestTopic")
        {
            var dialogId = Guid.NewGuid().ToString();
            lock (t.Lock) t.PendingPairing = dialogId;
            return new JsonObject { ["dialogPromptEvent"] = new JsonObject { ["dialogId"] = dialogId, ["purpose"] = "pairingEHealthTerminal", ["severity"] = "info", ["priority"] = 1, ["title"] = "Pairing", ["message"] = "Konnektor 127.0.0.31 möchte sich mit dem Kartenterminal pairen. Bestätigen?", ["confirmationButton"] = "OK", ["rejectionButton"] = "Abbruch", ["submitTimeoutSeconds"] = 60 } };
        }
        return null;
    }

    private static JsonNode Handle(Terminal t, string service, string method, JsonNode a)
    {
        lock (t.Lock)
        {
            if (service == "Auth" && method == "basicAuth")
            {
                var user = (string)a["user"] ?? "";
                if (!t.Users.TryGetValue(user, out var pw) || pw != ((string)a["credentials"] ?? ""))
                    throw new OrgaException(Auth("Authentication failed"));
                var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
                t.Sessions.Add(id);
                t.SessionUser[id] = user;
                return new JsonObject { ["session"] = new JsonObject { ["id"] = id } };
            }
            var session = (string)a["sessionId"];
            if (session == null || !t.Sessions.Contains(session)) throw new OrgaException(Auth("Invalid session"));
            var anonymous = t.SessionUser.TryGetValue(session, out var su) && su == "anonymous";
            if (anonymous && !(service == "Settings" && method == "getProperties") && !(service == "Auth" && method == "close"))
                throw new OrgaException(new JsonObject { ["accessDeniedException"] = new JsonObject { ["description"] = "Access denied" } });
            switch (service + "." + method)
            {
                case "Auth.close": t.Sessions.Remove(session); return null;
                case "Auth.keepAlive": return null;
                case "Auth.basicAuthSetCredential":
                    {
                        var user = (string)a["user"] ?? "admin";
                        if (!t.Users.TryGetValue(user, out var cur) || cur != (string)a["currentCredential"]) throw new OrgaException(Auth("Authentication failed"));
                        var np = (string)a["newCredential"];
                        if (string.IsNullOrEmpty(np) || np.Length < 4) throw Invalid("newCredential too short");
                        t.Users[user] = np;
                        return null;
                    }
                case "System.reboot":
                    t.Sessions.Clear();
                    t.Properties["sys_boot_countTotal"] = (int)t.Properties["sys_boot_countTotal"] + 1;
                    t.Properties["sys_uptime_durationSinceBoot"] = 0;
                    return null;
                case "System.factoryReset": t.FactoryReset(); return null;
                case "Settings.getProperties":
                    {
                        var props = new JsonObject();
                        var ids = a["propertyIds"] as JsonArray;
                        foreach (var idNode in ids ?? new JsonArray())
                        {
                            var id = (string)idNode;
                            if (id != null && t.Properties.TryGetPropertyValue(id, out var v)) props[id] = v?.DeepClone();
                        }
                        if (anonymous) foreach (var k in props.Select(p => p.Key).Where(k => !k.StartsWith("net_") && !k.StartsWith("vendor_") && !k.StartsWith("sys_") && !k.StartsWith("sicct_") && !k.StartsWith("tls_")).ToList()) props.Remove(k);
                        return new JsonObject { ["properties"] = props };
                    }
                case "Settings.setProperties":
                    {
                        var props = a["properties"] as JsonObject ?? new JsonObject();
                        var invalid = new JsonArray();
                        foreach (var kv in props)
                        {
                            if (kv.Key.EndsWith("Static") || kv.Key == "net_lan_dhcpOptEnabled") continue;
                            if (!t.Properties.ContainsKey(kv.Key)) invalid.Add(new JsonObject { ["propertyId"] = kv.Key, ["invalidValue"] = kv.Value?.DeepClone(), ["issue"] = "unknown property" });
                            else if ((kv.Key == "sound_volume" || kv.Key == "sound_pinNoiseVolume") && ((int?)kv.Value is < 0 or > 100)) invalid.Add(new JsonObject { ["propertyId"] = kv.Key, ["invalidValue"] = kv.Value?.DeepClone(), ["issue"] = "out of range 0..100" });
                        }
                        if (invalid.Count > 0) throw new OrgaException(new JsonObject { ["invalidPropertiesException"] = new JsonObject { ["invalidProperties"] = invalid } });
                        foreach (var kv in props)
                        {
                            if (kv.Key == "net_lan_ipAddrStatic") t.Properties["net_lan_ipAddr"] = kv.Value?.DeepClone();
                            else if (kv.Key == "net_lan_subnetMaskStatic") t.Properties["net_lan_subnetMask"] = kv.Value?.DeepClone();
                            else if (kv.Key == "net_lan_gatewayIpAddrStatic") t.Properties["net_lan_gatewayIpAddr"] = kv.Value?.DeepClone();
                            else if (t.Properties.ContainsKey(kv.Key)) t.Properties[kv.Key] = kv.Value?.DeepClone();
                        }
                        if (props.ContainsKey("net_vpn_client_enabled") || props.ContainsKey("net_vpn_client_configuration"))
                        {
                            var on = (bool?)t.Properties["net_vpn_client_enabled"] == true && !string.IsNullOrEmpty((string)t.Properties["net_vpn_client_configuration"]);
                            t.Properties["net_vpn_connected"] = on;
                            t.Properties["net_vpn_shortInfo"] = on ? "wireguard up" : "";
                        }
                        return null;
                    }
                case "Pairing.getInfo":
                    return new JsonObject { ["blocks"] = new JsonArray(t.Blocks.Select(b => (JsonNode)new JsonObject { ["id"] = b.id, ["publicKeys"] = new JsonArray(b.keys.Select(k => (JsonNode)new JsonObject { ["id"] = k.id, ["name"] = k.name, ["type"] = k.type }).ToArray()) }).ToArray()) };
                case "Pairing.deleteBlock":
                    {
                        var ids = (a["blockIds"] as JsonArray ?? new JsonArray()).Select(x => (int)x).ToList();
                        if (ids.Any(id => !t.Blocks.Any(b => b.id == id))) throw Invalid("Unknown blockId");
                        t.Blocks.RemoveAll(b => ids.Contains(b.id));
                        return null;
                    }
                case "Pairing.deletePublicKey":
                    {
                        var block = t.Blocks.FirstOrDefault(b => b.id == (int)a["blockId"]);
                        if (block.keys == null) throw Invalid("Unknown blockId");
                        var ids = (a["publicKeyIds"] as JsonArray ?? new JsonArray()).Select(x => (int)x).ToList();
                        block.keys.RemoveAll(k => ids.Contains(k.id));
                        return null;
                    }
                case "Smartcard.getCardInfo":
                    return new JsonObject { ["cardInfos"] = new JsonArray(t.SmcbCards.Select(s => s.DeepClone()).ToArray()) };
                case "Smartcard.verifyPin":
                    {
                        var card = t.SmcbCards.FirstOrDefault(s => (string)s["iccsn"] == (string)a["iccsn"]);
                        if (card == null) throw new OrgaException(new JsonObject { ["invalidIccsnException"] = new JsonObject { ["description"] = "Unknown ICCSN" } });
                        var pin = (string)a["pin"] ?? "";
                        var info = card["pinInfos"]![0]!;
                        // Any PIN of four or more digits counts as correct here, and only a
                        // shorter or non-numeric one counts as wrong; a real card compares the PIN
                        // with the one it stores.
                        if (pin.Length < 4 || !pin.All(char.IsDigit))
                        {
                            // The retry counter is lowered with no floor, and the card never
                            // becomes blocked here; a real card blocks the PIN once its retry
                            // counter reaches zero.
                            info["attemptsRemaining"] = (int)info["attemptsRemaining"] - 1;
                            throw new OrgaException(new JsonObject { ["pinException"] = new JsonObject { ["error"] = "PIN_WRONG", ["description"] = "PIN falsch", ["attemptsRemaining"] = info["attemptsRemaining"]!.DeepClone() } });
                        }
                        info["pinStatus"] = "verified";
                        info["attemptsRemaining"] = 3;
                        return null;
                    }
                case "Smartcard.abortPinVerification": return null;
                case "Dialog.submit":
                    {
                        var sub = a["dialogSubmission"];
                        if ((string)sub?["dialogId"] != t.PendingPairing) throw Invalid("Unknown dialogId");
                        t.PendingPairing = null;
                        if ((string)sub?["behavior"] == "confirmed")
                        {
                            var id = t.Blocks.Count == 0 ? 1 : t.Blocks.Max(b => b.id) + 1;
                            t.Blocks.Add((id, new List<(int, string, string)> { (1, $"Konnektor {id}", "rsa") }));
                        }
                        return null;
                    }
                case "Update.beginTransmission":
                    t.Upload = new MemoryStream();
                    return new JsonObject { ["maxDataLength"] = 4096, ["moreDataNeeded"] = true, ["sessionid"] = session };
                case "Update.transmit":
                    {
                        var data = Convert.FromBase64String((string)a["data"] ?? "");
                        t.Upload.Write(data);
                        return new JsonObject { ["moreDataNeeded"] = data.Length == 4096 };
                    }
                case "Update.endTransmission":
                    {
                        var firstLine = System.Text.Encoding.UTF8.GetString(t.Upload.ToArray()).Split('\n')[0].Trim();
                        var version = firstLine.StartsWith("version=") ? firstLine[8..] : null;
                        t.UpdateState = version ?? "";
                        var current = (string)t.Properties["sys_firmwareVersion"];
                        // The checksum and signature flags are not computed from the image. Both
                        // are reported true exactly when the upload's first line starts with
                        // version=, whereas a real terminal checks the transmitted firmware
                        // itself.
                        return new JsonObject
                        {
                            ["title"] = "Firmware " + (version ?? "?"), ["estimatedRebootSeconds"] = 60, ["sessionid"] = session,
                            ["supportedHardware"] = new JsonArray("2.0"),
                            ["validity"] = new JsonObject { ["size"] = t.Upload.Length > 0, ["format"] = version != null, ["checksum"] = version != null, ["signature"] = version != null, ["compatibility"] = true, ["effectivity"] = true, ["version"] = version != null && version != current },
                            ["versionPolicy"] = new JsonObject { ["currentVersionWhitelistId"] = 1, ["currentVersionWhitelist"] = new JsonArray(current), ["updateVersionWhitelistId"] = 1, ["updateVersionWhitelist"] = new JsonArray(version ?? ""), ["willInstall"] = version != null },
                            ["firmwareComponents"] = new JsonArray(new JsonObject { ["name"] = "firmware", ["currentVersion"] = current, ["updateVersion"] = version, ["change"] = "update", ["willInstall"] = version != null })
                        };
                    }
                case "Update.install":
                    {
                        if (string.IsNullOrEmpty(t.UpdateState)) throw new OrgaException(new JsonObject { ["updateException"] = new JsonObject { ["error"] = "NO_VALID_UPDATE", ["description"] = "Kein gültiges Update übertragen" } });
                        t.Properties["sys_firmwareVersion"] = t.UpdateState;
                        t.UpdateState = "";
                        return new JsonObject { ["title"] = "Installation gestartet", ["estimatedRebootSeconds"] = 60 };
                    }
                case "Update.abort": t.Upload = new MemoryStream(); t.UpdateState = ""; return null;
                default: throw new OrgaException(new JsonObject { ["rpcException"] = new JsonObject { ["error"] = "UNKNOWN_METHOD", ["description"] = service + "." + method } });
            }
        }
    }
}
