// Stand-in for connector devices (Konnektoren): the in-memory state of one connector.
// Every dialect (Secunet-type REST, Rise-type REST, KoCo-type, SDS/SOAP) reads and writes this state.
namespace ConnectorStub;

public class User
{
    public string Name;
    public string Password;
    public bool MustChange;
}

public class Terminal
{
    public string CtId;
    public string InternalId;
    public string Ip;
    public int Port = 4742;
    public string Mac;
    public string Hostname;
    public string Correlation = "AKTIV";
    public bool Connected = true;
    public int Slots = 4;
}

public class PinState
{
    public string Status;   // VERIFIABLE, VERIFIED, TRANSPORT_PIN, BLOCKED
    public int LeftTries;
}

public class Card
{
    public string Handle;
    public string Type;     // SMCB, HBA, EGK
    public string Iccsn;
    public string CtId;
    public int Slot;
    public DateTime InsertTime;
    public string Holder;
    public DateTime Expiry;
    public Dictionary<string, PinState> Pins = new();
}

public class Entity
{
    public string InternalId;
    public string Id;
    public List<string> CtIds = new();   // terminals assigned (mandant) or local terminals (workplace)
    public List<string> Smbs = new();    // managed SMC-B (ICCSN) of a mandant
}

public class ClientCert
{
    public string Id;
    public string ClientSystemId;
    public string Password;
    public byte[] Pkcs12;
    public string Pem;
}

public class CallContext
{
    public string M;   // internal ids
    public string Cs;
    public string Wp;
}

public class OpState
{
    public string Condition;
    public string Severity;
    public string Type;
    public bool Value = true;
    public DateTime ValidFrom;
    public Dictionary<string, string> Parameters = new();
}

public class LogEntry
{
    public long Id;
    public DateTime Time;
    public string Severity;   // Info, Warning, Error
    public string Type;       // OP, SEC, PERF
    public string Topic;
    public string Parameters;
    public string Text => Topic;
}

public class Route
{
    public string Network;
    public string NextHop;
}

public class Connector
{
    public string Ip;
    public string Vendor;           // SECUN, EHEXP, RISEG, KOCOC
    public string ProductName;
    public string VendorName;
    public string FwVersion = "5.1.2";
    public string HwVersion = "2.0.0";
    public readonly object Lock = new();

    public Dictionary<string, User> Users = new();
    public Dictionary<string, string> Sessions = new();   // session token -> user name (empty while not logged in)

    public bool TiUp = true, SisUp = false;
    public bool SisAvailable = false;   // no SIS access booked: a SIS connect fails
    public DateTime TiSince = DateTime.UtcNow.AddHours(-1), SisSince = DateTime.UtcNow.AddHours(-1);
    public bool RebootRequired;
    public int Reboots;
    public List<string> Services = new() { "CARD", "EVENT", "CERTIFICATE" };

    public List<Entity> Mandanten = new();
    public List<Entity> ClientSystems = new();
    public List<Entity> Workplaces = new();
    public List<CallContext> Contexts = new();
    public List<Terminal> Terminals = new();
    public List<Card> Cards = new();
    public List<OpState> OpStates = new();
    public List<Route> Routes = new();
    public List<LogEntry> Logs = new();
    public string InternetMode = "KEINER";
    public Dictionary<string, byte[]> Backups = new();   // token/reference -> archive
    public List<ClientCert> ClientCerts = new();
    public Dictionary<string, string> SmbIds = new();   // KoCo-type: ID of a managed SMC-B in the info model, by ICCSN
    public Dictionary<string, string> Pending = new();   // confirmation token -> purpose
    private int _next = 1;

    public string NextId(string prefix) => prefix + (_next++).ToString("D4");

    public void Log(string severity, string type, string topic, string parameters)
    {
        Logs.Add(new LogEntry { Id = Logs.Count + 1, Time = DateTime.Now, Severity = severity, Type = type, Topic = topic, Parameters = parameters });
    }

    public Entity Mandant(string internalId) => Mandanten.FirstOrDefault(m => m.InternalId == internalId);

    /// <summary>Context given by external ids; null when the connector does not know it.</summary>
    public CallContext FindContext(string mandantId, string clientSystemId, string workplaceId)
    {
        return Contexts.FirstOrDefault(c =>
            Mandanten.Any(m => m.InternalId == c.M && m.Id == mandantId) &&
            ClientSystems.Any(s => s.InternalId == c.Cs && s.Id == clientSystemId) &&
            Workplaces.Any(w => w.InternalId == c.Wp && w.Id == workplaceId));
    }

    public List<Terminal> TerminalsOf(CallContext ctx)
    {
        var wp = Workplaces.First(w => w.InternalId == ctx.Wp);
        var m = Mandant(ctx.M);
        return Terminals.Where(t => wp.CtIds.Contains(t.CtId) && m.CtIds.Contains(t.CtId)).ToList();
    }

    public List<Card> CardsOf(CallContext ctx)
    {
        var cts = TerminalsOf(ctx).Select(t => t.CtId).ToList();
        return Cards.Where(c => cts.Contains(c.CtId)).ToList();
    }

    public Terminal Term(string id) => Terminals.FirstOrDefault(t => t.InternalId == id || t.CtId == id);

    public void RemoveTerminal(Terminal t)
    {
        Terminals.Remove(t);
        foreach (var e in Mandanten.Concat(Workplaces)) e.CtIds.Remove(t.CtId);
        Cards.RemoveAll(c => c.CtId == t.CtId);
    }

    /// <summary>A client certificate for a client system (ECC P-256, self-signed), kept in a password-protected PKCS#12.</summary>
    public ClientCert NewClientCert(string clientSystemId, string password)
    {
        using var key = System.Security.Cryptography.ECDsa.Create(System.Security.Cryptography.ECCurve.NamedCurves.nistP256);
        var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=" + clientSystemId, key, System.Security.Cryptography.HashAlgorithmName.SHA256);
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        var c = new ClientCert
        {
            Id = NextId("cert-"), ClientSystemId = clientSystemId, Password = password,
            Pkcs12 = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pkcs12, password),
            Pem = cert.ExportCertificatePem()
        };
        ClientCerts.Add(c);
        return c;
    }

    /// <summary>A client certificate uploaded for a client system (PEM, with its PKCS#12 where one was sent).</summary>
    public ClientCert AddClientCert(string clientSystemId, string pem, byte[] pkcs12 = null, string password = null)
    {
        var c = new ClientCert { Id = NextId("cert-"), ClientSystemId = clientSystemId, Password = password, Pkcs12 = pkcs12, Pem = pem };
        ClientCerts.Add(c);
        return c;
    }

    public Terminal AddTerminal(string ip, int port, string mac, string hostname)
    {
        var t = new Terminal
        {
            CtId = NextId("CT_ID_"),
            Ip = ip,
            Port = port,
            Mac = mac ?? "00:0D:F8:00:00:" + (Terminals.Count + 1).ToString("X2"),
            Hostname = hostname ?? "kt" + (Terminals.Count + 1),
            Correlation = "BEKANNT",
            Connected = false
        };
        t.InternalId = "kt-" + t.CtId;
        Terminals.Add(t);
        return t;
    }

    /// <summary>A connector of the given vendor with one mandant, client system, workplace, terminal and three cards.</summary>
    public static Connector Create(string ip, string vendor)
    {
        var k = new Connector { Ip = ip, Vendor = vendor };
        (k.VendorName, k.ProductName) = vendor switch
        {
            "RISEG" => ("RISE GmbH", "Konnektor R"),
            "KOCOC" => ("KoCo Connector GmbH", "Konnektor K"),
            "EHEXP" => ("eHealth Experts GmbH", "Konnektor E"),
            _ => ("secunet Security Networks AG", "Konnektor S")
        };
        k.Users["admin"] = new User { Name = "admin", Password = "Konnektor1!" };
        k.Users["neu"] = new User { Name = "neu", Password = "Start1234!", MustChange = true };

        var m = new Entity { InternalId = k.NextId("m-"), Id = "Mandant1" };
        var cs = new Entity { InternalId = k.NextId("cs-"), Id = "CS1" };
        var wp = new Entity { InternalId = k.NextId("wp-"), Id = "AP1" };
        k.Mandanten.Add(m); k.ClientSystems.Add(cs); k.Workplaces.Add(wp);
        k.Contexts.Add(new CallContext { M = m.InternalId, Cs = cs.InternalId, Wp = wp.InternalId });

        // The Cherry terminal of stubs/cardterminal (its first terminal, 127.0.0.21).
        var t = k.AddTerminal("127.0.0.21", 4742, "00:1B:B5:00:00:01", "kt-empfang");
        t.Correlation = "AKTIV"; t.Connected = true;
        m.CtIds.Add(t.CtId); wp.CtIds.Add(t.CtId);

        var now = DateTime.Now;
        k.Cards.Add(new Card
        {
            Handle = "SMCB-1", Type = "SMCB", Iccsn = "80276883110000017222", CtId = t.CtId, Slot = 1, InsertTime = now.AddDays(-2),
            Holder = "Praxis Dr. Muster", Expiry = now.AddYears(3).Date,
            Pins = { ["PIN.SMC"] = new PinState { Status = "VERIFIABLE", LeftTries = 3 } }
        });
        k.Cards.Add(new Card
        {
            Handle = "HBA-1", Type = "HBA", Iccsn = "80276883110000017333", CtId = t.CtId, Slot = 2, InsertTime = now.AddDays(-1),
            Holder = "Dr. Erika Muster", Expiry = now.AddYears(2).Date,
            Pins = { ["PIN.CH"] = new PinState { Status = "TRANSPORT_PIN", LeftTries = 3 }, ["PIN.QES"] = new PinState { Status = "BLOCKED", LeftTries = 0 } }
        });
        k.Cards.Add(new Card
        {
            Handle = "EGK-1", Type = "EGK", Iccsn = "80276883110000017444", CtId = t.CtId, Slot = 3, InsertTime = now,
            Holder = "Max Mustermann", Expiry = now.AddYears(4).Date
        });

        k.OpStates.Add(new OpState { Condition = "EC_CardTerminal_Software_Out_Of_Date", Severity = "Warning", Type = "Operation", ValidFrom = now.AddMinutes(-30), Parameters = { ["CtID"] = t.CtId } });
        k.Routes.Add(new Route { Network = "10.10.0.0/16", NextHop = "192.168.1.1" });
        k.Log("Info", "OP", "CARD/INSERTED", $"CardHandle={k.Cards[0].Handle}%CtID={t.CtId}");
        k.Log("Info", "OP", "CARD/CONNECTION/DOWN", $"CtID={t.CtId}");
        k.Log("Info", "OP", "CARD/CONNECTION/UP", $"CtID={t.CtId}");
        return k;
    }

    /// <summary>
    /// SetVpn in this stub builds or tears down no VPN tunnel, unlike a real connector. It only
    /// flips the TI or SIS flag, resets that flag's since-time and writes a log entry, and it does
    /// so only when the state actually changes.
    /// </summary>
    public void SetVpn(string which, bool up)
    {
        if (which == "TI" && TiUp != up) { TiUp = up; TiSince = DateTime.UtcNow; Log("Info", "OP", up ? "NETWORK/VPN_TI/UP" : "NETWORK/VPN_TI/DOWN", ""); }
        if (which == "SIS" && SisUp != up) { SisUp = up; SisSince = DateTime.UtcNow; Log("Info", "OP", up ? "NETWORK/VPN_SIS/UP" : "NETWORK/VPN_SIS/DOWN", ""); }
    }

    /// <summary>
    /// Reboot in this stub restarts nothing, whereas a real connector restarts the device. It only
    /// counts the reboot, clears the reboot-required flag, drops every session token so that
    /// clients must log in again, and writes a SYSTEM/REBOOT log entry.
    /// </summary>
    public void Reboot()
    {
        Reboots++;
        RebootRequired = false;
        Sessions.Clear();
        Log("Info", "OP", "SYSTEM/REBOOT", "");
    }

    /// <summary>The whole configuration as the archive of a backup (JSON).</summary>
    public byte[] Export()
    {
        var data = new { Mandanten, ClientSystems, Workplaces, Contexts, Terminals, Routes };
        return System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(data, new System.Text.Json.JsonSerializerOptions { IncludeFields = true }));
    }

    public class Archive
    {
        public List<Entity> Mandanten;
        public List<Entity> ClientSystems;
        public List<Entity> Workplaces;
        public List<CallContext> Contexts;
        public List<Terminal> Terminals;
        public List<Route> Routes;
    }

    public static Archive Read(byte[] data)
    {
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<Archive>(data, new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
        }
        catch
        {
            return null;
        }
    }

    public void Import(Archive a, IEnumerable<string> ctIds)
    {
        Mandanten = a.Mandanten; ClientSystems = a.ClientSystems; Workplaces = a.Workplaces; Contexts = a.Contexts; Routes = a.Routes;
        if (ctIds != null)
        {
            var keep = ctIds.ToHashSet();
            // Selected terminals come from the archive, all others stay as they are.
            Terminals = Terminals.Where(t => !keep.Contains(t.CtId)).Concat(a.Terminals.Where(t => keep.Contains(t.CtId))).ToList();
        }
        RebootRequired = true;
        Log("Info", "OP", "SYSTEM/BACKUP/IMPORTED", "");
    }
}
