// Stand-in for a card terminal: the in-memory state one terminal keeps (device info, network,
// NTP, display and sound, pairing blocks, WireGuard/VPN, update state, SMC-B cards, users).
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace CardTerminalStub;

public class Terminal
{
    public string Dialect;
    public string Ip;
    public string Mac;
    public string Name;
    public Dictionary<string, string> Users = new();
    public HashSet<string> Sessions = new();
    public object Lock = new();

    // Cherry dialect: one object per Get/Set pair, read and written with the payload's own keys.
    public JsonObject Info, Announcement, Display, PinEntry, Ntp, Vpn, Mschap, Statistics;
    public JsonArray MultiWireguard;
    public bool WgKeys;
    public JsonObject[][] PairingKeys = new JsonObject[3][];
    public List<JsonObject> SmcbCards = new();
    public string SmcbKey;
    public string UpdateState = "idle";
    public string PendingPairing;
    public Dictionary<string, string> SessionUser = new();
    public MemoryStream Upload = new();
    public Dictionary<int, string> Pings = new();

    // Orga dialect: the property list and the Orga pairing blocks.
    public JsonObject Properties;
    public List<(int id, List<(int id, string name, string type)> keys)> Blocks = new();

    private JsonObject _factory;

    public static Terminal Cherry(string ip, int n, string pin)
    {
        var t = new Terminal { Dialect = "cherry", Ip = ip, Mac = $"00:1B:B5:00:00:{n:X2}", Name = $"ORS1-{n:D4}" };
        t.Users["admin"] = pin;
        t.Info = new JsonObject
        {
            ["activeInterface"] = "ethernet", ["deviceName"] = t.Name, ["deviceSerialNumber"] = $"SN{n:D8}",
            ["buildVersion"] = "b100", ["dns1"] = "127.0.0.53", ["dns2"] = "", ["environment"] = "PU",
            ["fwVersion"] = "3.1.0", ["fwGroupVersion"] = "3.1", ["gateway"] = "127.0.0.1", ["hwVersion"] = "1.0;ST-1506",
            ["ipAddress"] = ip, ["ipNetmask"] = "255.255.255.0", ["productShortName"] = "ST-1506", ["productType"] = "KT",
            ["productTypeVersion"] = "1.6.0", ["providerId"] = "DECHY", ["idleScreenMessage"] = "Bereit",
            ["remotepin1"] = "1", ["remotepin2"] = "2", ["remotepin3"] = "3", ["remotepin4"] = "4",
            ["bootloaderVersion"] = "1.0", ["ntpSyncServer"] = "", ["ntpSyncStatus"] = "synced", ["ntpSyncTimestamp"] = 0,
            ["terminalSignOffTimeout"] = 300, ["sicctPeerIp"] = "", ["lastSicctPeerIp"] = "", ["sicctPeerConnected"] = false,
            ["sicctConnectionStatus"] = "disconnected", ["kioskMode"] = false, ["remotePairing"] = true, ["useDhcp"] = false,
            ["networkMode"] = "static", ["ethernetMacAddress"] = t.Mac.ToLower(), ["usbMacAddress"] = "", ["usbHostMacAddress"] = "",
            ["smcktProductTypeVersion"] = "4.0.0", ["smcktSerialNumber"] = $"80276003600000{n:D6}", ["smcktPersonalization"] = "personalized",
            ["smcktExpirationDateAUT2"] = DateTime.Today.AddYears(3).ToString("yyyyMMdd")
        };
        t.Announcement = new JsonObject { ["active"] = "on", ["interval"] = 30, ["unicast"] = "off", ["unicastPort"] = 4742, ["unicastIp"] = "" };
        t.Display = new JsonObject { ["brightness"] = 80, ["timeout"] = 60, ["touchSound"] = "on" };
        t.PinEntry = new JsonObject { ["mode"] = "normal" };
        t.Ntp = new JsonObject { ["active"] = "off", ["serverList"] = "", ["minPollInterval"] = 6, ["maxPollInterval"] = 10 };
        t.Vpn = new JsonObject { ["useVpn"] = "off", ["sicctinterfaceLocal"] = true, ["webinterfaceAlwaysOn"] = true };
        t.Mschap = new JsonObject { ["mschapUsername"] = "", ["mschapClientIdType"] = "", ["mschapClientIdText"] = "" };
        t.Statistics = new JsonObject { ["cardInsertionCounterSlot1"] = 3, ["cardInsertionCounterSlot2"] = 0, ["cardInsertionCounterSlot3"] = 0, ["cardInsertionCounterSlot4"] = 0, ["sicctConnBreaksKonnektor"] = 0, ["sicctConnBreaksKonnektorTotal"] = 0, ["sicctConnBreaksDevice"] = 0, ["sicctConnBreaksDeviceTotal"] = 0 };
        t.MultiWireguard = new JsonArray();
        for (int b = 0; b < 3; b++) t.PairingKeys[b] = new JsonObject[3];
        t.PairingKeys[0][0] = NewKey();
        t.SmcbCards.Add(new JsonObject { ["slot"] = "2", ["iccsn"] = $"80276883110000{n:D6}", ["pinStatus"] = "transportPin", ["attemptsRemaining"] = 3 });
        t._factory = Snapshot(t);
        return t;
    }

    public static Terminal Orga(string ip, int n, string pin)
    {
        var t = new Terminal { Dialect = "orga", Ip = ip, Mac = $"00:0D:F8:00:00:{n:X2}", Name = $"ORGA6141-{n:D4}" };
        t.Users["admin"] = pin;
        t.Users["anonymous"] = "";
        t.Properties = new JsonObject
        {
            ["vendor_serialNumber"] = $"OR{n:D8}", ["sys_firmwareVersion"] = "3.9.0", ["sys_firmwareBuildDate"] = "2025-01-01",
            ["sys_terminalName"] = t.Name, ["sys_locale"] = "de_DE", ["update_allowedVersionSetId"] = 1, ["update_allowedVersionSet"] = "3.9.x",
            ["vendor_hardwareVersion"] = "2.0", ["vendor_deviceManufacturerId"] = "INGHC", ["vendor_deviceModelName"] = "ORGA 6141",
            ["vendor_productName"] = "ORGA 6141 online", ["vendor_ciVersion"] = "1.0", ["vendor_url_productInfo"] = "",
            ["vendor_productVersion"] = "3.9.0", ["sicct_tls_caList"] = "pu", ["net_hostname"] = t.Name.ToLower(),
            ["net_lan_dhcpEnabled"] = false, ["net_lan_ipAddr"] = ip, ["net_lan_subnetMask"] = "255.255.255.0",
            ["net_lan_gatewayIpAddr"] = "127.0.0.1", ["net_dns"] = "127.0.0.53", ["net_lan_macAddr"] = t.Mac.ToLower(),
            ["gui_kioskModeEnabled"] = false, ["gui_idleMessage"] = "Bereit", ["gui_smkt_expirationWarningEnabled"] = true,
            ["rmi_smcb_pinEnabled"] = true, ["rmi_pairingEHealthTerminal_enabled"] = true,
            ["card_smkt_iccsn"] = $"80276003550000{n:D6}", ["card_smkt_version"] = "4.0", ["card_smkt_slotNum"] = 4,
            ["card_smkt_autType"] = "RSA", ["card_smkt_autCed"] = "20240101", ["card_smkt_autCxd"] = "20290101",
            ["card_smkt_aut2Type"] = "ECC", ["card_smkt_aut2Ced"] = "20240101", ["card_smkt_aut2Cxd"] = DateTime.Today.AddYears(3).ToString("dd.MM.yyyy"),
            ["card_smkt_rpsType"] = "", ["card_smkt_rpsCed"] = "", ["card_smkt_rpsCxd"] = "",
            ["card_slot1_status"] = 1, ["card_slot2_status"] = 0, ["card_slot3_status"] = 0, ["card_slot4_status"] = 1,
            ["tls_connction_status"] = "disconnected", ["sicct_session_status"] = "closed", ["net_vpn_connected"] = false,
            ["net_vpn_shortInfo"] = "", ["net_vpn_client_enabled"] = false, ["net_vpn_client_name"] = "", ["net_vpn_client_configuration"] = "",
            ["sicct_keepAliveIntervalSec"] = 30, ["sicct_keepAliveTimeoutSec"] = 10, ["sicct_ipAddrUnicast"] = "0.0.0.0",
            ["sicct_blockReadTimeoutSec"] = 5, ["sicct_messageReadTimeoutSec"] = 10, ["sicct_maxErrors"] = 3, ["sicct_tls_acceptTimeoutSec"] = 10,
            ["sicct_announcementIntervalSec"] = 30, ["sicct_adminSessionEnabled"] = true, ["sicct_access_setStatusEnabled"] = true,
            ["sicct_access_downloadEnabled"] = true, ["sicct_tcpPort"] = 4742, ["sicct_udpPort"] = 4742,
            ["sound_keyClickEnabled"] = true, ["sound_acousticSignalingEnabled"] = true, ["sound_jingleEnabled"] = false,
            ["sound_volume"] = 5, ["sound_pinNoiseVolume"] = 3,
            ["sys_uptime_durationTotal"] = 1000, ["sys_uptime_durationSinceBoot"] = 100, ["sys_uptime_durationSinceFwUpdate"] = 500,
            ["sys_boot_countTotal"] = 10, ["sys_boot_countCold"] = 2,
            ["sicct_connDisconn_byTerm_countTotal"] = 0, ["sicct_connDisconn_byTerm_countSinceBoot"] = 0,
            ["sicct_connDisconn_byHost_countTotal"] = 0, ["sicct_connDisconn_byHost_countSinceBoot"] = 0,
            ["card_slot1_plugCycles"] = 4, ["card_slot2_plugCycles"] = 0, ["card_slot3_plugCycles"] = 0, ["card_slot4_plugCycles"] = 1,
            ["sys_ntp_enabled"] = false, ["sys_ntp_serverIpAddr"] = "", ["sys_locale_timeZone"] = "Europe/Berlin",
            ["tls_client_ipAddr"] = "", ["sicct_ipAddr"] = ip
        };
        t.Blocks.Add((1, new List<(int, string, string)> { (1, "Konnektor 1", "rsa") }));
        t.SmcbCards.Add(new JsonObject { ["iccsn"] = $"80276883110000{n:D6}", ["slotNo"] = 1, ["pinInfos"] = new JsonArray(new JsonObject { ["pinId"] = "SMCB-PIN", ["pinStatus"] = "transportPin", ["attemptsRemaining"] = 3 }) });
        t._factory = Snapshot(t);
        return t;
    }

    public static JsonObject NewKey()
    {
        // The fingerprint is 32 random bytes rather than a hash of any certificate, so it matches
        // no certificate a peer could check it against.
        var fp = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        return new JsonObject { ["certificateFingerprint"] = fp, ["key"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)) };
    }

    public string NewSession()
    {
        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
        lock (Lock) Sessions.Add(id);
        return id;
    }

    private static JsonObject Snapshot(Terminal t) => new JsonObject
    {
        ["info"] = t.Info?.DeepClone(), ["properties"] = t.Properties?.DeepClone(), ["users"] = new JsonObject(t.Users.Select(u => KeyValuePair.Create(u.Key, (JsonNode)JsonValue.Create(u.Value))))
    };

    /// <summary>Factory reset: device settings and passwords back to delivery state, pairing removed.</summary>
    public void FactoryReset()
    {
        lock (Lock)
        {
            if (Info != null) Info = (JsonObject)_factory["info"]!.DeepClone();
            if (Properties != null) Properties = (JsonObject)_factory["properties"]!.DeepClone();
            Users = _factory["users"]!.AsObject().ToDictionary(u => u.Key, u => (string)u.Value!);
            for (int b = 0; b < 3; b++) PairingKeys[b] = new JsonObject[3];
            Blocks.Clear();
            MultiWireguard = new JsonArray();
            WgKeys = false;
            Sessions.Clear();
        }
    }

    /// <summary>Copies the members of a Set payload into the state object.</summary>
    public static void Merge(JsonObject target, JsonNode payload, params string[] skip)
    {
        if (payload is not JsonObject p) return;
        foreach (var kv in p)
            if (!skip.Contains(kv.Key)) target[kv.Key] = kv.Value?.DeepClone();
    }
}
