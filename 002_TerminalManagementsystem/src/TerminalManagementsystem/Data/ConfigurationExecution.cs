/*
 * Runs the bricks of one configuration in brickOrder against a single card terminal and stores all
 * of their answers as one KonfigurationReport row. ExecScripts picks the Cherry or the Orga branch
 * from the terminal's manufacturer. CherryBaustein and OrgaBaustein map each brick id to one or
 * more library calls, wrapped by Cherry or Orga. Those wrappers open a fresh WebSocket session,
 * log in, run the call, flatten only the last reply into field/value pairs with Felder and log
 * out. An exception in a brick becomes a "Fehler" entry and the remaining bricks still run, and
 * the report is written once after the last brick.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Führt die Skript-Bausteine einer Konfiguration auf einem Kartenterminal aus und schreibt je
    /// Kartenterminal einen KonfigurationReport.
    /// </summary>
    public partial class ConfigurationExecution
    {
        public SemaphoreSlim semaphoreKT;
        /// <summary>
        /// Its ContentRootPath is the only folder that UpdateDatei reads update files from.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        /// <summary>
        /// queueSize is both the initial and the maximum count of semaphoreKT, so it must be at
        /// least 1; SemaphoreSlim throws ArgumentOutOfRangeException otherwise.
        /// </summary>
        public ConfigurationExecution(int queueSize, IWebHostEnvironment env)
        {
            semaphoreKT = new SemaphoreSlim(queueSize, queueSize);
            _env = env;
        }

        /// <summary>
        /// Bricks run strictly one after another, each awaited before the next. The terminal
        /// therefore sees the steps in brickOrder, and one call produces exactly one report row no
        /// matter how many bricks fail.
        /// </summary>
        public async Task ExecScripts(TMSContext db, List<Brick> bricks, Kartenterminal kt, int konfigurationId, string benutzer)
        {
            // Taken before the first brick, so the stored StartExecution/EndExecution span covers
            // every session and every DelayInSec wait.
            DateTime start = DateTime.Now;
            List<BrickReport> reports = new List<BrickReport>();
            // Any manufacturer value other than the Cherry one goes down the Orga branch.
            bool cherry = kt.Hersteller == MACAddress.getProviderCherry();
            // OrderBy is stable and does not change the caller's list, so bricks with equal
            // brickOrder keep their list order.
            foreach (Brick brick in bricks.OrderBy(b => b.brickOrder))
            {
                ScriptResponse response;
                try
                {
                    // A brick without content is reported as a hint and never contacts the
                    // terminal.
                    response = brick.brickContent == null ? Antwort("Hinweis", "Baustein ohne Inhalt")
                             : cherry ? await CherryBaustein(brick.brickId, brick.brickContent, kt)
                             : await OrgaBaustein(brick.brickId, brick.brickContent, kt);
                }
                catch (Exception ex)
                {
                    // Catches everything the brick raises, such as connection, TLS, login parsing,
                    // missing request sub-objects or a missing update file. The error becomes a
                    // single Fehler field so the loop goes on with the next brick.
                    response = Antwort("Fehler", ex.Message);
                }
                // Flattens the answer to "Field=Value; Field=Value" purely for the debug log.
                Serilog.Log.Debug("ConfigurationExecution => {kt} {brick}: {antwort}", kt.SICCTName, brick.brickId, string.Join("; ", response.Responses.Select(r => r.Field + "=" + r.Value)));
                // The report keeps the brick's order, id and description, but brickContent now
                // holds the terminal's answer instead of the request.
                reports.Add(new BrickReport { brickOrder = brick.brickOrder, brickId = brick.brickId, brickDescription = brick.brickDescription, brickContent = response });
            }
            // All brick reports go into one row as a JSON array, serialized with System.Text.Json.
            db.KonfigurationReport.Add(new KonfigurationReport
            {
                KonfigurationId = konfigurationId,
                KartenterminalId = kt.KartenterminalId,
                ScriptResponse = JsonSerializer.Serialize(reports),
                StartExecution = start,
                EndExecution = DateTime.Now
            });
            // The single save point: if it throws, nothing of the run is stored and the
            // information log below is not written.
            await db.SaveChangesAsync();
            Serilog.Log.Information("ConfigurationExecution => Skript für Kartenterminal {kt} von {benutzer} ausgeführt", kt.SICCTName, benutzer);
        }

        /// <summary>
        /// Builds a response with exactly one field; value may be null.
        /// </summary>
        private static ScriptResponse Antwort(string field, string? value)
        {
            return new ScriptResponse { Responses = new List<ScriptResponseField> { new ScriptResponseField { Field = field, Value = value } } };
        }

        private static ScriptResponse NichtAusgewaehlt() => Antwort("Hinweis", "Baustein nicht ausgewählt");
        private static ScriptResponse NichtUnterstuetzt() => Antwort("Hinweis", "Baustein wird von diesem Kartenterminal nicht unterstützt");

        /// <summary>
        /// Antwort des Kartenterminals als Feld/Wert-Liste; verschachtelte Objekte mit Punkt verbunden.
        /// </summary>
        private static ScriptResponse Felder(JsonNode? node, Func<string, bool>? filter = null)
        {
            // Walks the reply recursively. Only leaf values become fields, and objects are only
            // descended into. Example: {"properties":{"a":1,"b":{"c":"x"}},"error":"e"} gives a=1,
            // b.c=x and Fehler=e.
            ScriptResponse response = new ScriptResponse();
            void add(string? name, JsonNode? n)
            {
                if (n is JsonObject o)
                {
                    // Keys at the top level have no prefix, and the top-level "properties" wrapper
                    // is dropped so its children also stay unprefixed; a nested "properties" key
                    // keeps its dotted name.
                    foreach (var kv in o) add(name == null || name == "properties" ? kv.Key : name + "." + kv.Key, kv.Value);
                }
                else if (name != null && (filter == null || filter(name)))
                {
                    // The filter sees the full dotted name before "error" is renamed, which is why
                    // CheckCard can keep "error". Arrays are kept as their JSON text, and a JSON
                    // null leaf gives a null value.
                    response.Responses.Add(new ScriptResponseField { Field = name == "error" ? "Fehler" : name, Value = n is JsonArray ? n.ToJsonString() : n?.ToString() });
                }
            }
            add(null, node);
            // A null payload, an empty object, a scalar at the root or a filter that rejects
            // everything all end up as the single field Ergebnis=OK.
            if (response.Responses.Count == 0) response.Responses.Add(new ScriptResponseField { Field = "Ergebnis", Value = "OK" });
            return response;
        }

        private bool VersionPasst(CTAPIInitiateFwUpdate update, Kartenterminal kt)
        {
            // Compares only the text before the first ':' of the stored version. For example,
            // version "3.1:abc" matches condition "3.1". A terminal without a stored version
            // matches only a null condition or "Alle Versionen".
            return update.condition == null || update.condition == "Alle Versionen" || (kt.Version != null && kt.Version.Split(":")[0] == update.condition);
        }

        private async Task<MemoryStream> UpdateDatei(string updateFile)
        {
            // Path.GetFileName drops any directory part, so "sub/fw.bin" is read as
            // ContentRootPath/fw.bin. The whole file is loaded into memory, and a missing file
            // throws, which ExecScripts records as Fehler.
            return new MemoryStream(await File.ReadAllBytesAsync(Path.Combine(_env.ContentRootPath, Path.GetFileName(updateFile))));
        }

        /// <summary>
        /// Needs no login. It sends one UDP datagram to port 4742 of the terminal and reports only
        /// that the request was sent; no reply is awaited. An unparsable address throws from
        /// IPAddress.Parse.
        /// </summary>
        private static ScriptResponse SendeAnnouncement(SendAnnouncement announcement, Kartenterminal kt)
        {
            // Das Kartenterminal antwortet auf die SICCT-Dienstsuche an die angegebene Adresse.
            byte[] message = CTBroadcasting.getCTBroadcastingMessage(IPAddress.Parse(announcement.ipAddress), (ushort)announcement.udpPort);
            using UdpClient udp = new UdpClient();
            udp.Send(message, message.Length, new IPEndPoint(IPAddress.Parse(kt.IpAdresse), 4742));
            return Antwort("Announcement", $"an {announcement.ipAddress}:{announcement.udpPort} angefordert");
        }

        /// <summary>
        /// Öffnet eine Sitzung am Cherry-Kartenterminal, führt den Aufruf aus und liefert die letzte Antwort.
        /// </summary>
        private static async Task<ScriptResponse> Cherry(Kartenterminal kt, Func<CherryCTAPIBibliothek, string, Task> call, Func<string, bool>? filter = null)
        {
            // A new client per brick means every brick opens and closes its own session.
            CherryCTAPIBibliothek ctapi = new CherryCTAPIBibliothek();
            await ctapi.CreateClient("wss://" + kt.IpAdresse + ":443");
            await ctapi.Login(kt.Benutzer, kt.Passwort);
            // The login reply is an envelope whose payload is deserialized a second time as
            // CTAPILoginResponse.
            CTAPILoginResponse? login = JsonSerializer.Deserialize<CTAPILoginResponse>(JsonSerializer.Deserialize<CTAPIMessage>(ctapi.GetResponseMessage())!.payload!.ToString()!);
            // A rejected login returns the terminal's error text without running the call.
            if (login!.error != null) return Antwort("Fehler", login.error);
            await call(ctapi, login.sessionId!);
            // Read after the whole call, so for multi-step calls such as SetIdle or TriggerPing
            // only the final reply is reported.
            ScriptResponse response = Felder(CherryPayload(ctapi), filter);
            // A failing logout is ignored so it cannot replace the brick's result.
            try { await ctapi.Logout(login.sessionId!); } catch (Exception) { }
            return response;
        }

        /// <summary>
        /// Parses the most recent message and returns its "payload" member, or null if there is
        /// none.
        /// </summary>
        private static JsonNode? CherryPayload(CherryCTAPIBibliothek ctapi) => JsonNode.Parse(ctapi.GetResponseMessage())?["payload"];

        /// <summary>
        /// Öffnet eine Sitzung am Orga-Kartenterminal, führt den Aufruf aus und liefert die letzte Antwort.
        /// </summary>
        private static async Task<ScriptResponse> Orga(Kartenterminal kt, Func<OrgaCTAPIBibliothek, string, Task> call)
        {
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            await ctapi.CreateClient("wss://" + kt.IpAdresse + ":443");
            await ctapi.Login(kt.Benutzer, kt.Passwort);
            OrgaCTAPIResponseModel? response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(ctapi.GetResponseMessage());
            // A failed login returns the exception text without running the call.
            if (response!.failure != null) return Antwort("Fehler", response.failure.exception?.ToString());
            // The session id comes from response.result.session.id of the login reply.
            string sessionId = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response!.result!.ToString()!)!.session!.id!;
            await call(ctapi, sessionId);
            // Taken from the last message after the call, just as with Cherry.
            ScriptResponse result = OrgaErgebnis(ctapi);
            try { await ctapi.Logout(sessionId); } catch (Exception) { }
            return result;
        }

        private static ScriptResponse OrgaErgebnis(OrgaCTAPIBibliothek ctapi)
        {
            JsonNode? node = JsonNode.Parse(ctapi.GetResponseMessage());
            // A failure reply is reported as the raw JSON of its exception, not flattened.
            if (node?["failure"] != null) return Antwort("Fehler", node["failure"]!["exception"]?.ToJsonString());
            // A success reply is flattened from response.result, whose top-level "properties"
            // wrapper Felder removes.
            return Felder(node?["response"]?["result"]);
        }

        /// <summary>
        /// Orga-Aufruf aus zwei Schritten: der zweite nur, wenn der erste gelang.
        /// </summary>
        private static async Task OrgaZweiSchritte(OrgaCTAPIBibliothek c, Func<Task> first, Func<Task> second)
        {
            await first();
            // If the first step failed, its failure stays as the last message, and OrgaErgebnis
            // reports that failure instead of a second reply.
            if (JsonNode.Parse(c.GetResponseMessage())?["failure"] == null) await second();
        }

        private async Task<ScriptResponse> CherryBaustein(string brickId, ScriptRequest r, Kartenterminal kt)
        {
            // Bricks named Get…, MakeReboot, CheckCard and the other bool?-flag bricks only run
            // when their flag is true. Setter bricks run unconditionally and dereference their
            // request sub-object, so a missing one throws and is recorded by ExecScripts.
            switch (brickId)
            {
                case "DelayInSec":
                    // Runs locally without any terminal session; null counts as 0. A negative
                    // value makes Task.Delay throw, which ends up as Fehler.
                    await Task.Delay(TimeSpan.FromSeconds(r.DelayInSec ?? 0));
                    return Antwort("Wartezeit", $"{r.DelayInSec ?? 0} Sekunden");
                case "GetDeviceInformation":
                    return r.GetDeviceInformation == true ? await Cherry(kt, (c, s) => c.GetDeviceInformation(s)) : NichtAusgewaehlt();
                case "GetDeviceStatus":
                    // This library call takes no session id, so the lambda ignores s.
                    return r.GetDeviceStatus == true ? await Cherry(kt, (c, s) => c.GetDeviceStatus()) : NichtAusgewaehlt();
                case "CheckCard":
                    // Uses the same status call as GetDeviceStatus but keeps only fields whose
                    // names start with "smckt", plus the error field.
                    return r.CheckCard == true ? await Cherry(kt, (c, s) => c.GetDeviceStatus(), f => f.StartsWith("smckt") || f == "error") : NichtAusgewaehlt();
                case "GetNtpConfiguration":
                    return r.GetNtpConfiguration == true ? await Cherry(kt, (c, s) => c.GetNTPConfiguration(s)) : NichtAusgewaehlt();
                case "SetNtpConfiguration":
                    // A null server list is sent as an empty string.
                    return await Cherry(kt, (c, s) => c.SetNTPConfiguration(s, r.SetNtpConfiguration!.active, r.SetNtpConfiguration.serverList ?? "", r.SetNtpConfiguration.minPollInterval, r.SetNtpConfiguration.maxPollInterval));
                case "MakeFactoryReset":
                    // The factory reset is confirmed with the password stored for this terminal.
                    return r.MakeFactoryReset == true ? await Cherry(kt, (c, s) => c.FactoryReset(s, kt.Passwort)) : NichtAusgewaehlt();
                case "MakeReboot":
                    return r.MakeReboot == true ? await Cherry(kt, (c, s) => c.Reboot(s)) : NichtAusgewaehlt();
                case "GetSMCBCardInfos":
                    return r.GetSMCBCardInfos == true ? await Cherry(kt, (c, s) => c.GetSmcbStatus(s)) : NichtAusgewaehlt();
                case "GetSicctEnvironment":
                    return await Cherry(kt, (c, s) => c.GetSICCTEnvironment(s, r.GetSicctEnvironment!.which));
                case "SetEnvironment":
                    return await Cherry(kt, (c, s) => c.SetEnvironment(s, r.SetEnvironment!.environment));
                case "SetIdle":
                    return await Cherry(kt, async (c, s) =>
                    {
                        // "-" steht für den bisherigen Gerätenamen.
                        string deviceName = r.SetIdle!.deviceName;
                        // The current name is read first and reused; if the reply has no
                        // deviceName, SICCTName is used instead.
                        if (deviceName == "-")
                        {
                            await c.GetDeviceInformation(s);
                            deviceName = CherryPayload(c)?["deviceName"]?.ToString() ?? kt.SICCTName;
                        }
                        await c.SetDeviceName(s, deviceName, r.SetIdle.idleScreenMessage ?? "");
                    });
                case "SetTerminalSignOff":
                    return await Cherry(kt, (c, s) => c.SetTerminalSignOff(s, r.SetTerminalSignOff!.terminalSignOffTimeout));
                case "SetKioskMode":
                    return await Cherry(kt, (c, s) => c.SetKioskMode(s, r.SetKioskMode!.kioskMode));
                case "GetNetworkConfiguration":
                    return await Cherry(kt, (c, s) => c.GetNetworkConfiguration(s, r.GetNetworkConfiguration!.activeInterface));
                case "SetNetworkConfiguration":
                    CTAPINetworkConfigurationRequest n = r.SetNetworkConfiguration!;
                    return await Cherry(kt, (c, s) => c.SetNetworkConfiguration(s, n.activeInterface, n.useDhcp, n.networkMode, n.ipAddress, n.ipNetmask, n.dns1, n.dns2, n.gateway, n.tcpPort, n.udpPort));
                case "InitiateUpdate":
                    // The version check runs before anything else, so a non-matching terminal gets
                    // only a hint.
                    if (!VersionPasst(r.InitiateUpdate!, kt)) return Antwort("Hinweis", $"Update nur für Version {r.InitiateUpdate.condition}");
                    // A local update file takes precedence over updateUrl. It is uploaded through
                    // CherryKTAttributes outside any session opened here.
                    if (r.InitiateUpdate.updateFile != null)
                    {
                        bool ok = await CherryKTAttributes.ImportUpdateFile(kt, await UpdateDatei(r.InitiateUpdate.updateFile));
                        // On failure the text comes from CherryKTAttributes.getErrorMessage.
                        return ok ? Antwort("Update", r.InitiateUpdate.updateFile + " übertragen") : Antwort("Fehler", CherryKTAttributes.getErrorMessage());
                    }
                    // Without a file, the terminal is told to fetch the firmware from updateUrl.
                    return await Cherry(kt, (c, s) => c.InitiateFwUpdate(s, r.InitiateUpdate.updateUrl));
                case "GetUpdateStatus":
                    return r.GetUpdateStatus == true ? await Cherry(kt, (c, s) => c.GetFwUpdateState(s)) : NichtAusgewaehlt();
                case "SetDisplaySettings":
                    return await Cherry(kt, (c, s) => c.SetDisplaySettings(s, r.SetDisplaySettings!.brightness, r.SetDisplaySettings.timeout, r.SetDisplaySettings.touchSound));
                case "SetPinEntry":
                    return await Cherry(kt, (c, s) => c.SetPinEntry(s, r.SetPinEntry!.mode));
                case "GetPinEntry":
                    return r.GetPinEntry == true ? await Cherry(kt, (c, s) => c.GetPinEntry(s)) : NichtAusgewaehlt();
                case "GetPairingInformation":
                    return r.GetPairingInformation == true ? await Cherry(kt, (c, s) => c.GetPairingInformation(s)) : NichtAusgewaehlt();
                case "DeletePairing":
                    return await Cherry(kt, (c, s) => c.DeletePairingBlock(s, r.DeletePairing!.blockId));
                case "SetRemotePin":
                    CTAPISetRemotePinRequest p = r.SetRemotePin!;
                    // The four remote PIN parts are joined in the order 1 to 4 into a single
                    // argument.
                    return await Cherry(kt, (c, s) => c.SetRemotePIN(s, p.remotepin1 + p.remotepin2 + p.remotepin3 + p.remotepin4));
                case "SetRemoteParameter":
                    // Die Remote-PIN-Belegung setzt der Baustein SetRemotePin.
                    return await Cherry(kt, (c, s) => c.SetRemotePairingMode(s, r.SetRemoteParameter!.remotePairing));
                case "GetServiceAnnouncement":
                    return r.GetServiceAnnouncement == true ? await Cherry(kt, (c, s) => c.GetServiceAnnouncement(s)) : NichtAusgewaehlt();
                case "SetServiceAnnouncement":
                    CTAPIServiceAnnouncement a = r.SetServiceAnnouncement!;
                    return await Cherry(kt, (c, s) => c.SetServiceAnnouncement(s, a.active, a.interval, a.unicast, a.unicastPort, a.unicastIp));
                case "GetPinpadInformation":
                    return r.GetPinpadInformation == true ? await Cherry(kt, (c, s) => c.GetPinpadInformation(s)) : NichtAusgewaehlt();
                case "SetPinpadConfiguration":
                    return await Cherry(kt, (c, s) => c.SetPinpadConfiguration(s, r.SetPinpadConfiguration!.enabled, r.SetPinpadConfiguration.udpPort));
                case "DeletePinpadPairing":
                    return r.DeletePinpadPairing == true ? await Cherry(kt, (c, s) => c.DeletePinpadPairing(s)) : NichtAusgewaehlt();
                case "GetSelftestStatus":
                    return await Cherry(kt, (c, s) => c.GetSelftestStatus(s, r.GetSelftestStatus!));
                case "TriggerPing":
                    return await Cherry(kt, async (c, s) =>
                    {
                        await c.TriggerPing(s, r.TriggerPing!.targetIp);
                        // The ping reply carries a sequenceNumber. If it is present, the status
                        // query for it runs and its reply becomes the result; otherwise the
                        // trigger reply is reported.
                        int? sequenceNumber = (int?)CherryPayload(c)?["sequenceNumber"];
                        if (sequenceNumber != null) await c.GetPingStatus(s, sequenceNumber);
                    });
                case "SendAnnouncement":
                    return SendeAnnouncement(r.SendAnnouncement!, kt);
                case "SetUserAndPassword":
                    SetUserPassword u = r.SetUserAndPassword!;
                    // The terminal's current password authenticates the change, alongside the old
                    // and new passwords from the brick.
                    return await Cherry(kt, (c, s) => c.SetLoginCredentials(s, u.user, kt.Passwort, u.passwordType, u.oldPassword, u.newPassword));
                case "GetCardterminalStatus":
                    return r.GetCardterminalStatus == true ? await Cherry(kt, (c, s) => c.GetStatistics(s)) : NichtAusgewaehlt();
                case "GetWireguardInformation":
                    return r.GetWireguardInformation == true ? await Cherry(kt, (c, s) => c.GetWireguardInformation(s)) : NichtAusgewaehlt();
                case "SwitchWireguard":
                    // Always runs: true switches to "wireguard", while false or null sends "off".
                    return await Cherry(kt, (c, s) => c.SetVpnConfiguration(s, new CTAPISetVpnConfigurationRequest { useVpn = r.SwitchWireguard == true ? "wireguard" : "off" }));
            }
            // Reached for ids this branch does not map, such as DHCPEnabled or SetSoundSettings on
            // a Cherry terminal.
            return NichtUnterstuetzt();
        }

        private async Task<ScriptResponse> OrgaBaustein(string brickId, ScriptRequest r, Kartenterminal kt)
        {
            // Same dispatch scheme as CherryBaustein, but with a different set of ids. For
            // example, MakeFactoryReset, TriggerPing and the pinpad bricks are not mapped here and
            // fall through to NichtUnterstuetzt.
            switch (brickId)
            {
                case "DelayInSec":
                    await Task.Delay(TimeSpan.FromSeconds(r.DelayInSec ?? 0));
                    return Antwort("Wartezeit", $"{r.DelayInSec ?? 0} Sekunden");
                case "GetDeviceInformation":
                    return r.GetDeviceInformation == true ? await Orga(kt, (c, s) => c.GetDeviceInformation(s)) : NichtAusgewaehlt();
                case "GetDeviceStatus":
                    return r.GetDeviceStatus == true ? await Orga(kt, (c, s) => c.GetDeviceStatus(s)) : NichtAusgewaehlt();
                case "CheckCard":
                    return r.CheckCard == true ? await Orga(kt, (c, s) => c.GetSMCKT(s)) : NichtAusgewaehlt();
                case "GetNtpConfiguration":
                    return r.GetNtpConfiguration == true ? await Orga(kt, (c, s) => c.GetNTPSettings(s)) : NichtAusgewaehlt();
                case "SetNtpConfiguration":
                    return await Orga(kt, async (c, s) =>
                    {
                        // Die Zeitzone bleibt, wie sie am Kartenterminal eingestellt ist.
                        await c.GetNTPSettings(s);
                        // Reads the terminal's current time zone so the set call writes it back
                        // unchanged; if the read failed, null is passed.
                        string? timeZone = JsonNode.Parse(c.GetResponseMessage())?["response"]?["result"]?["properties"]?["sys_locale_timeZone"]?.ToString();
                        // Only the exact value "on" enables NTP; anything else disables it.
                        await c.SetNTPSettings(s, r.SetNtpConfiguration!.active == "on", r.SetNtpConfiguration.serverList ?? "", timeZone);
                    });
                case "MakeReboot":
                    return r.MakeReboot == true ? await Orga(kt, (c, s) => c.Reboot(s)) : NichtAusgewaehlt();
                case "GetSMCBCardInfos":
                    return r.GetSMCBCardInfos == true ? await Orga(kt, (c, s) => c.GetCardInfo(s)) : NichtAusgewaehlt();
                case "GetSicctEnvironment":
                    return await Orga(kt, (c, s) => c.GetEnvironment(s, r.GetSicctEnvironment!.which));
                case "SetEnvironment":
                    // This branch sends the environment name in lower case.
                    return await Orga(kt, (c, s) => c.SetEnvironment(s, r.SetEnvironment!.environment.ToLower()));
                case "SetIdle":
                    // Only the idle message is set; deviceName from the brick is not used on Orga.
                    return await Orga(kt, (c, s) => c.SetIdleScreen(s, r.SetIdle!.idleScreenMessage ?? ""));
                case "SetKioskMode":
                    return await Orga(kt, (c, s) => c.SetKioskMode(s, r.SetKioskMode!.kioskMode));
                case "GetNetworkConfiguration":
                    return await Orga(kt, (c, s) => c.GetNetworkConfiguration(s));
                case "DHCPEnabled":
                    return await Orga(kt, async (c, s) =>
                    {
                        // Die übrigen Netzwerkwerte bleiben, wie das Kartenterminal sie meldet.
                        await c.GetNetworkConfiguration(s);
                        // Reads the current LAN settings so that only the DHCP flag changes when
                        // they are written back.
                        JsonNode? net = JsonNode.Parse(c.GetResponseMessage())?["response"]?["result"]?["properties"];
                        // The UDP port is passed before the TCP port. Either one falls back to
                        // 4742 when the terminal does not report it.
                        await c.SetNetworkConfiguration(s, net?["net_lan_ipAddr"]?.ToString(), r.DHCPEnabled == true, net?["net_lan_subnetMask"]?.ToString(), net?["net_dns"]?.ToString(), net?["net_lan_gatewayIpAddr"]?.ToString(), (int?)net?["sicct_udpPort"] ?? 4742, (int?)net?["sicct_tcpPort"] ?? 4742);
                    });
                case "InitiateUpdate":
                    if (!VersionPasst(r.InitiateUpdate!, kt)) return Antwort("Hinweis", $"Update nur für Version {r.InitiateUpdate.condition}");
                    // Orga supports only a local update file, not an update URL.
                    if (r.InitiateUpdate.updateFile == null) return Antwort("Fehler", "Keine Update-Datei angegeben");
                    OrgaCTAPIUpdateResult upload = await OrgaKTAttributes.ImportUpdateFile(kt, await UpdateDatei(r.InitiateUpdate.updateFile));
                    // A null upload result or one without a sessionid is reported with the error
                    // text from OrgaKTAttributes.
                    if (upload?.sessionid == null) return Antwort("Fehler", OrgaKTAttributes.getErrorMessage());
                    // The install result object is serialized to JSON and flattened like a
                    // terminal reply; upload and install go through OrgaKTAttributes, not through
                    // a session opened by Orga.
                    return Felder(JsonSerializer.SerializeToNode(await OrgaKTAttributes.UpdateInstall(upload.sessionid)));
                case "SetSoundSettings":
                    OrgaCTAPISoundParameter o = r.SetSoundSettings!;
                    return await Orga(kt, (c, s) => c.SetSoundSettings(s, o.sound_keyClickEnabled, o.sound_acousticSignalingEnabled, o.sound_jingleEnabled, o.sound_volume, o.sound_pinNoiseVolume));
                case "GetPairingInformation":
                    return r.GetPairingInformation == true ? await Orga(kt, (c, s) => c.GetPairingInformation(s)) : NichtAusgewaehlt();
                case "DeletePairing":
                    // The single block id from the brick is wrapped in a one-element list.
                    return await Orga(kt, (c, s) => c.DeletePairingBlock(s, new List<int> { r.DeletePairing!.blockId }));
                case "SetRemoteParameter":
                    // Pairing is enabled only if enabling the remote PIN succeeded.
                    return await Orga(kt, (c, s) => OrgaZweiSchritte(c, () => c.SetRemotePinEnabled(s, r.SetRemoteParameter!.remotePin), () => c.SetRemotePairingEnabled(s, r.SetRemoteParameter!.remotePairing)));
                case "GetServiceAnnouncement":
                    return r.GetServiceAnnouncement == true ? await Orga(kt, (c, s) => c.GetServiceAnnouncement(s)) : NichtAusgewaehlt();
                case "SetServiceAnnouncement":
                    // Umkehrung der Übernahme in KonfigurationController.getScriptFromKT: Intervall in Minuten, "off" = 0 bzw. 0.0.0.0.
                    CTAPIServiceAnnouncement a = r.SetServiceAnnouncement!;
                    // With active "on" and interval 5, the value 300 is sent; any other active
                    // value sends 0. When unicast is not "on", the address is replaced by 0.0.0.0.
                    return await Orga(kt, (c, s) => c.SetServiceAnnouncement(s, a.active == "on" ? a.interval * 60 : 0, a.unicastPort, a.unicast == "on" ? a.unicastIp : "0.0.0.0"));
                case "SendAnnouncement":
                    return SendeAnnouncement(r.SendAnnouncement!, kt);
                case "SetUserAndPassword":
                    SetUserPassword u = r.SetUserAndPassword!;
                    // Unlike Cherry, the Orga call needs no separate current password.
                    return await Orga(kt, (c, s) => c.SetLoginCredentials(s, u.user, u.oldPassword, u.newPassword));
                case "GetCardterminalStatus":
                    return r.GetCardterminalStatus == true ? await Orga(kt, (c, s) => c.GetDeviceStatistics(s)) : NichtAusgewaehlt();
                case "GetWireguardInformation":
                    return r.GetWireguardInformation == true ? await Orga(kt, (c, s) => c.GetWireguardInformation(s)) : NichtAusgewaehlt();
                case "SwitchWireguard":
                    // Null is treated the same as false.
                    return await Orga(kt, (c, s) => c.SwitchWireguardInformation(s, r.SwitchWireguard == true));
            }
            return NichtUnterstuetzt();
        }
    }
}
