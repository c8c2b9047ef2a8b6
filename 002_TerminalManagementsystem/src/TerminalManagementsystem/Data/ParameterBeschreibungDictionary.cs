/*
 * Holds the fixed catalogue of known parameter names with their German descriptions, plus a small
 * set of names marked as internally managed. GetParameterBeschreibung answers single lookups from
 * the catalogue. The boot routine makes the Parameter table agree with the catalogue: rows with a
 * listed name get the catalogue text, and rows with an unlisted name are deleted, all in one save.
 * Both read the same static dictionary, so a new parameter needs an entry here, or its row is
 * removed the next time the boot routine runs.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

public static class ParameterBeschreibungDictionary
{
    /// <summary>
    /// Matching ignores case, unlike ParameterDictionary, which uses the default ordinal,
    /// case-sensitive comparer. So "lizenz" counts as internally managed even though
    /// GetParameterBeschreibung("lizenz") returns null. Both names here also have catalogue
    /// entries, so the boot routine keeps their rows.
    /// </summary>
    public static readonly IReadOnlySet<string> InternallyManaged =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BackupSettings",
            "Lizenz"
        };

    /// <summary>
    /// Is a plain set lookup with the case-insensitive comparer. For a null key, HashSet.Contains
    /// returns false rather than throwing.
    /// </summary>
    public static bool IsInternallyManaged(string key) => InternallyManaged.Contains(key);

    /// <summary>
    /// The collection initializer calls Add for each pair, so a repeated key would throw when the
    /// type is first initialized. Each key is a Parametername as stored in the Parameter table.
    /// Each value is the text written to Parameterbeschreibung, both at boot and by
    /// Parameters.GetParameter and SetParameter.
    /// </summary>
    public static readonly Dictionary<string, string> ParameterDictionary = new Dictionary<string, string>
    {
        { "BackupDirectory", "Verzeichnis auf dem TMS-Server, in dem die Backups abgelegt werden." },
        { "BackupMinimumVersion", "Älteste TMS-Version, deren Backups noch eingespielt werden dürfen. Backups aus älteren Versionen werden abgelehnt." },
        { "BackupSettings", "Einstellungen des zyklischen Backups als JSON-Objekt (Active, IntervalInHours, Keep, Tables). Wird über die Backup-Einstellungen gepflegt." },
        { "BoardingInterval", "Intervall in Sekunden, mit dem das TMS nach Kartenterminals in den eingestellten Subnetzen sucht." },
        { "BoardingStatisticMaxCntPerSubnet", "Maximale Anzahl an Boarding-Statistikeinträgen, bevor rotiert wird (1-10)."},
        { "BoardingType", "Einstellung des Boardings per Konnektor oder Netzwerk, Default=Netzwerk."},
        { "BoardingViaAPI", "Wenn aktiv, dann wird beim Netzwerk-Boarding das Kartenterminal zusätzlich mittels API gesucht, wenn keine UDP-Antwort erhalten wurde."},
        { "CardTypesForManagedCards", "Kartentypen, die mit in die Kartenverwaltung aufgenommen werden (getrennt durch ;)." },
        { "ConfigurationInterval", "Intervall in Sekunden, mit dem das TMS die eingestellten Konfigurations-Skript-Jobs ausführt."},
        { "DashboardRefreshInSec", "Ladezyklus des Browserinhaltes im Dashboard in Sekunden. Wenn auf 0 gesetzt, dann erfolgt kein automatischer Refresh." },
        { "DeleteBoardingOfflineAfterDays", "Wenn ein Boarding länger als die hier festgelegte Anzahl an Tagen offline ist, wird dieser gelöscht." },
        { "DeleteKartenterminalhistorieLogAfterDays", "Anzahl Tage, die die Karteninformationen im Karten-History-Log verbleiben, bevor diese gelöscht werden." },
        { "DeleteMonitoringLogAfterDays", "Anzahl Tage, die die Monitorhistorie im Monitoring-Log verbleibt, bevor diese gelöscht wird." },
        { "DeleteProxyKartenterminalLogAfterDays", "Anzahl Tage, die die Proxy-Logs im Proxy-Log verbleiben, bevor diese gelöscht werden." },
        { "KartenterminalHistorieRefreshInSec", "Ladezyklus des Browserinhaltes der Kartenterminalhistorie-Funktion in Sekunden. Wenn auf 0 gesetzt, dann erfolgt kein automatischer Refresh." },
        { "KartenterminalProxyRefreshInSec", "Ladezyklus des Browserinhaltes der Kartenterminal Proxy Seite in Sekunden, sobald diese im Live Modus läuft."},
        { "KonnektorAPITimeout", "Timeout für den Konnektorzugang über API in ms, Default=30000"},
        { "KonnektorCertRenewed", "Gibt an, ob das Konnektorzertifikat im Rahmen des Anlege- und Aktualisierungsvorgangs automatisch erneuert werden soll."},
        { "KonnektorListeRefreshInSec", "Ladezyklus des Browserinhaltes der Konnektorliste in Sekunden. Wenn auf 0 gesetzt, dann erfolgt kein automatischer Refresh." },
        { "KonnektorProveInterval", "Intervall in Sekunden, mit dem das TMS die Anbindung an die Konnektoren via connector.sds prüft." },
        { "KonnektorRessourcenRefreshInSec", "Ladezyklus des Browserinhaltes der KonnektorRessourcen in Sekunden. Wenn auf 0 gesetzt, dann erfolgt kein automatischer Refresh." },
        { "KonnektorRessourcesInterval", "Intervall in Sekunden, mit dem das TMS alle Ressourcen (Kartenterminals und Karten) von den Konnektoren abfragt." },
        { "KonnektorSoapTimeout", "Wartezeit auf eine SOAP-Nachricht in msec, bis der Konnektor antwortet." },
        { "KTBoardingAPITimeout", "Timeout für die API-Abfrage beim Boarding von Kartenterminals"},
        { "KTBoardingPingTimeout", "Timeout für Ping-Antworten beim Boarding von Kartenterminals"},
        { "KTDiscoveryPort", "Kartenterminal-Socketport für Discovery (Boarding von Kartenterminals)" },
        { "KTDiscoveryTimeout", "Timeout für Discovery (Boarding von Kartenterminals)." },
        { "Lizenz", "Name der Lizenz" },
        { "ManagedCardsRefreshInSec", "Ladezyklus des Browserinhaltes der Gesammelten Karten in Sekunden. Wenn auf 0 gesetzt, dann erfolgt kein automatischer Refresh." },
        { "MonitoringRefreshInSec", "Ladezyklus des Browserinhaltes der Monitoring-Funktion in Sekunden. Wenn auf 0 gesetzt, dann erfolgt kein automatischer Refresh." },
        { "MonitoringServiceProcessStatus", "Zustand des Monitoring-Service-Prozesses." },
        { "MonitoringWriteTotalReport", "Gibt an, ob ein Gesamtbericht im Monitoring-Service für die Gesamtauswertung geschrieben wird." },
        { "MonitorSendAttachmentHtml", "Gibt an, ob ein Attachment in HTML-Format bei einem Monitor-Ereignis mitgeschickt wird." },
        { "MonitorSendAttachmentJson", "Gibt an, ob ein Attachment in Json-Format bei einem Monitor-Ereignis mitgeschickt wird." },
        { "ProxyAnnouncementTimeout", "Timeout für das Abfragen der Sertvice Announcement Nachrichten im Proxy in Sekunden."},
        { "ProxyDiscoveryInterval", "Intervall für das Senden der Service Discovery an die Kartenterminals im Proxy in Sekunden."},
        { "ProxyServiceStatus", "Gibt den Status des Kartenterminal Proxy Services an."},
        { "QueueSizeKTsInConfig", "Anzahl der KTs, die gleichzeitig über das Konfigurations-Skript konfiguriert werden (1-32)." },
        { "QueueSizePingsInBoarding", "Anzahl der Pings, die gleichzeitig im Boarding-Prozess an die möglichen Subnet-Adressen abgesetzt werden (1-1024)." },
        { "QueueSizeUnicastsInBoarding", "Anzahl der KTs, die gleichzeitig im Boarding-Prozess innerhalb eines Subnetzes mit Unicast abgefragt wird (1-1024)." },
        { "SDSTimeout", "Timeout bei der SDS-Abfrage in ms bei einem Konnektor."},
        { "ShowAdditionalInfo", "Ausgabe der Zusatzinformationen zu jedem Kartenterminal in der Kartenterminal-Liste" },
        { "ShowNetworkMacAddress", "Ausgabe der Netzwerk MAC-Adresse zu jedem Kartenterminal in der Boarding-Liste" },
        { "SpanTimeForReachabilityDays", "Verweildauer in Tagen für die Berechnung der Erreichbarkeit von Kartenterminals (1-365)" },
        { "StandardKtAdminPin", "Standard-Admin-PIN für den API-Zugang zu den Kartenterminals." },
        { "StandardCardPin", "Standard-PIN für Karten der Kartenverwaltung." },
        { "StandardInfoSubjectList", "Liste der zur Verfügung stehenden Felder für die Zusatzinformationen in der Kartenterminalliste" },
        { "StandardPageSize", "Anzahl der Datensätze, die standardmäßig in der Boarding- und Kartenterminalliste pro Page ausgegeben werden" },
        { "StandardPlatformIpAddress", "Standard-IP-Adresse der Plattform, auf der die TMS-Applikation läuft." },
        { "StandardCherryAdminUser", "Standard-Admin-Benutzer für den API-Zugang zu den ST-1506-Kartenterminals" },
        { "StandardKtAdminUser", "Standard-Admin-Benutzer für den API-Zugang zu allen Kartenterminals" },
        { "TMSDiscoveryPort", "TMS-Socketport für Discovery (Boarding von Kartenterminals)." },
        { "WaitForPinVerifyDelay", "Verzögerung in msec auf die vom TMS gesteuerte Authentifizierungsfreigabe während der automatischen PIN-Verifikation. Wenn beim Remote-PIN-Verfahren trotzdem noch die Display-Abfrage erfolgt, muss dieser Wert erhöht werden (0-5000)." },
        { "WaitingTimeForPinVerifyInSec", "Wartezeit auf ein PinVerify in sec, bis das Kartenterminal beim manuellen RemotePIN-Verfahren wieder freigegeben wird." },
        { "WaitingTimeForRemotePairingInSec", "Wartezeit auf ein Pairing in sec, bis das Kartenterminal beim manuellen Remote Pairing wieder freigegeben wird." },
        { "GsmcktSpanTimeTillExpiredInDays", "Tage vor Ablauf des gSMC-KT-Zertifikats, ab denen das Monitoring warnt, wenn die Ereignisaktion keinen eigenen Wert hat." },
        { "SMCBSpanTimeTillExpiredInDays", "Tage vor Ablauf des SMC-B-Zertifikats, ab denen das Monitoring warnt, wenn die Ereignisaktion keinen eigenen Wert hat." },
        { "ProxyOwnPublicIpAddress", "Eigene öffentliche IP-Adresse des Kartenterminal-Proxys, die den Konnektoren mitgeteilt wird." }
    };

    /// <summary>
    /// Returns null for any name not in the catalogue, including a case variant of a listed one.
    /// Parameters turns that null into "Keine Beschreibung" before storing it.
    /// </summary>
    public static string? GetParameterBeschreibung(string key)
    {
        return ParameterDictionary.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// Issues one query per catalogue entry, then one full table load, and saves once at the end.
    /// If any step fails, nothing written here is saved.
    /// </summary>
    public static async Task UpdateParameterBeschreibungenAsyncDuringBootup(TMSContext dbcontext)
    {
        foreach (var entry in ParameterDictionary)
        {
            // Only the first matching row gets the catalogue text. Any further rows with the same
            // name keep their old description and are not removed here, because their name is
            // listed.
            var param = await dbcontext.Parameter.Where(p => p.Parametername == entry.Key).FirstOrDefaultAsync();
            if (param != null)
            {
                param.Parameterbeschreibung = entry.Value;
                dbcontext.Parameter.Update(param);
            }
        }

        // Rows loaded by the loop above are already tracked. EF Core's identity resolution
        // therefore returns those same instances here, with their pending description changes
        // intact.
        var dbparameters = await dbcontext.Parameter.ToListAsync();
        foreach (var dbparam in dbparameters)
        {
            // Deletes every row whose name is absent from the catalogue under case-sensitive
            // comparison. For example, a row named "backupdirectory" would be marked for removal
            // even though "BackupDirectory" is listed.
            if (!ParameterDictionary.ContainsKey(dbparam.Parametername))
                dbcontext.Parameter.Remove(dbparam);
        }

        // Applies the description updates and the deletions together in one round of changes.
        await dbcontext.SaveChangesAsync();
    }
}
