/*
 * Seeds the monitoring event catalogue at startup. Exec builds one MasterData over the shared
 * context and awaits insertEvent for each event in turn. Each call passes an event name, a device
 * category (Kartenterminal or Konnektor), a German description and, for configurable checks, an
 * Ereignisparameter carrying a name, a default stored as text, a type label and two descriptions.
 * Partway through, it loads backup parameters and refreshes parameter descriptions through the
 * same context. At the end it prepares the WireGuard tools and restores interfaces. Every step is
 * awaited before the next one begins.
 */
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Services;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Models
{
    /// <summary>
    /// Does not create or dispose the context; it only passes the caller's instance to every
    /// startup step in Exec.
    /// </summary>
    public class Bootup
    {
        /// <summary>
        /// Shared by MasterData, BackupParameters, ParameterBeschreibungDictionary and the
        /// WireGuard restore, so all of them operate on this same context instance.
        /// </summary>
        private readonly TMSContext _context;

        public Bootup(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Nothing here catches exceptions. If any step throws, the sequence stops: later events
        /// stay unregistered and the WireGuard steps do not run. Callers must await the returned
        /// task to the end before relying on the catalogue.
        /// </summary>
        public async Task Exec()
        {
            // One MasterData instance serves all registrations below. Every call spells its
            // category out literally, and only two values occur here: Kartenterminal and
            // Konnektor.
            MasterData md = new(_context);
            // Events without configurable behaviour pass only a name, a category and a
            // description, with no Ereignisparameter.
            await md.insertEvent("CardTerminalNotReachable", "Kartenterminal", "Nimmt auf, wann ein Kartenterminal nicht erreicht werden kann (Per Ping).");
            await md.insertEvent("CardTerminalIsNotPaired", "Kartenterminal", "Es wird geprüft, ob ein Kartenterminal mindestens einmal gepairt ist, indem die Pairing-Parameter abgefragt werden. Für das Kartenterminal, das keine Pairing-Parameter besitzt, wird ein Bericht erstellt.");
            // Parameterdefault is always a string, even for numbers and flags. Here it is "180"
            // with the type label "Tage", and the object goes to the ExpiryDategSMCKT registration
            // that follows.
            Ereignisparameter EreignisparameterGsmcktSpan =
                new()
                {
                    Parametername = "GsmcktSpanTimeTillExpiredInDays",
                    Parameterdefault = "180",
                    Parametertyp = "Tage",
                    KurzeBeschreibung = "Vorwarnungszeitraum zum Ablauf der gSMC-KT [Tage]",
                    Beschreibung = "Zeitraum für die Ereignis-Vorwarnung zum Ablauf der gSMC-KT der Kartenterminal in Tagen, genutzt durch die Funktion ExpiryDategSMCKT"
                };
            await md.insertEvent("ExpiryDategSMCKT", "Kartenterminal", "Das Ablaufdatum von der gSMC-KT wird ermittelt. Wenn das Ablaufdatum sich innerhalb des angegebenen Zeitraumes befindet oder vergangen ist, wird ein Bericht erstellt.", EreignisparameterGsmcktSpan);

            // The default "1" with type "Stunden" sets a one-hour look-back window for
            // GetCardTerminalHistory, according to the parameter's own description.
            Ereignisparameter EreignisparameterRetrieveCTHist =
                new()
                {
                    Parametername = "RetrieveCardterminalHistoryLogsForTimespanInHours",
                    Parameterdefault = "1",
                    Parametertyp = "Stunden",
                    KurzeBeschreibung = "Zurückliegendes Zeitintervall [h]",
                    Beschreibung = "Der Parameter gibt das zurückliegende Zeitintervall in Stunden an."
                };
            await md.insertEvent("GetCardTerminalHistory", "Kartenterminal", "Die Funktion ruft Daten aus der Historie der Kartenterminals ab und erstellt einen Bericht, der Parameter gibt das zurückliegende Zeitintervall in Stunden an.", EreignisparameterRetrieveCTHist);

            // Filed under Kartenterminal, although its description concerns the link between
            // terminal and connector.
            await md.insertEvent("GetKonnektorConnectivityStatus", "Kartenterminal", "Überwacht den Verbindungsstatus zwischen Kartenterminal und Konnektor, um Verbindungsabbrüche und Wiederherstellungen zu tracken.");
            await md.insertEvent("GetSlotsInfo", "Kartenterminal", "Ermöglicht das Abfragen von herstellerspezifischer Information über die Slots des Kartenterminals, wie z.B. Steckzyklen oder Remote-Pin-Verfahren.");
            await md.insertEvent("SMCBNotVerified", "Kartenterminal", "Erkennt nicht verifizierte SMCB-Karten im Kartenterminal und meldet diese als Fehler. Diese Funktion wird aktuell nicht von Cherry ST-1506 Geräten unterstützt.");

            await md.insertEvent("KonnektorNotReachable", "Konnektor", "Nimmt auf, wann ein Konnektor nicht durch das TMS erreicht werden kann.");
            await md.insertEvent("CardterminalNotConnectedWithKonnektor", "Konnektor", "Prüft über den Konnektor, ob das Kartenterminal mit ihm verbunden ist.");

            // Flag parameters use the type label "Aktiv" and the string "true" as their default,
            // not a bool. ForceReconnect, MakeSISReconnect, MakeTIReconnect and SyncKontexte
            // follow the same pattern.
            Ereignisparameter EreignisparameterMakePinVerify =
                new()
                {
                    Parametername = "MakePinVerify",
                    Parameterdefault = "true",
                    Parametertyp = "Aktiv",
                    KurzeBeschreibung = "Bei Bedarf SMCB-PIN-Verifikation durchführen",
                    Beschreibung = "Wenn aktiv, dann wird eine Remote-PIN-Verifikation bei Bedarf durchgeführt."
                };
            await md.insertEvent("ProveAndVerifyPinSMCB", "Konnektor", "Prüft, ob eine SMC-B-Pin verifiziert ist. Wenn nein und das MakePinVerify-Flag ist aktiviert, wird eine Remote-PIN-Verifikation durchgeführt.", EreignisparameterMakePinVerify);

            Ereignisparameter EreignisparameterForceReconnect =
                new()
                {
                    Parametername = "ForceReconnect",
                    Parameterdefault = "true",
                    Parametertyp = "Aktiv",
                    KurzeBeschreibung = "Verbindungsaufbau bei Bedarf forcieren.",
                    Beschreibung = "Die Verbindung zwischen Konnektor und Kartenterminal wird überprüft und bei Bedarf forciert."
                };
            // Uses the same event name as the earlier parameterless
            // CardterminalNotConnectedWithKonnektor call, this time with the ForceReconnect
            // parameter and a different description. What a second registration of one name does
            // is decided inside insertEvent.
            await md.insertEvent("CardterminalNotConnectedWithKonnektor", "Konnektor", "Prüft, ob das Kartenterminal mit dem Konnektor verbunden ist und stellt die Verbindung sicher.", EreignisparameterForceReconnect);

            //Retrieve parameter set for sticking behaviour
            Ereignisparameter EreignisparameterEGKSticking =
                new()
                {
                    Parametername = "EGKPutInTimespanInDays",
                    Parameterdefault = "7",
                    Parametertyp = "Tage",
                    KurzeBeschreibung = "Zeitdauer für die Bestimmung der Steckzyklen [Tage]",
                    Beschreibung = "Zeitdauer für die Bestimmung der Steckzyklen [Tage]"
                };
            // The EGK and HBA events each carry their own parameter object with a distinct name,
            // both with the default "7" days.
            await md.insertEvent("GetEGKPutInBehaviour", "Kartenterminal", "Erhält das Steckverhalten von eGKs von jedem Kartenterminal über das Konnektor-Log.", EreignisparameterEGKSticking);

            Ereignisparameter EreignisparameterHBASticking =
                new()
                {
                    Parametername = "HBAPutInTimespanInDays",
                    Parameterdefault = "7",
                    Parametertyp = "Tage",
                    KurzeBeschreibung = "Zeitdauer für die Bestimmung der Steckzyklen [Tage]",
                    Beschreibung = "Zeitdauer für die Bestimmung der Steckzyklen [Tage]"
                };
            // Last registration before the backup and parameter-description steps run.
            await md.insertEvent("GetHBAPutInBehaviour", "Kartenterminal", "Erhält das Steckverhalten von HBAs von jedem Kartenterminal über das Konnektor-Log.", EreignisparameterHBASticking);

            // Runs partway through the sequence: after the events above have been inserted and
            // before the SIS, TI and later events. Moving this call changes which events already
            // exist in the context when it runs.
            await BackupParameters.ReadAsync(_context);
            // Follows the backup read, using the same context, and comes before the remaining
            // registrations.
            await ParameterBeschreibungDictionary.UpdateParameterBeschreibungenAsyncDuringBootup(_context);

            // Both reconnect parameter objects are built before either insertEvent call. Each
            // object is passed to exactly one event: SIS and TI respectively.
            Ereignisparameter EreignisparameterMakeSISReconnect =
               new()
               {
                   Parametername = "MakeSISReconnect",
                   Parameterdefault = "true",
                   Parametertyp = "Aktiv",
                   KurzeBeschreibung = "SIS-Verbindung bei Bedarf wiederherstellen",
                   Beschreibung = "Wenn aktiv, dann wird der Konnektor veranlasst, die SIS-Verbindung wiederherzustellen",
               };
            Ereignisparameter EreignisparameterTIStatus =
               new()
               {
                   Parametername = "MakeTIReconnect",
                   Parameterdefault = "true",
                   Parametertyp = "Aktiv",
                   KurzeBeschreibung = "TI-Verbindung bei Bedarf wiederherstellen",
                   Beschreibung = "Wenn aktiv, dann wird der Konnektor veranlasst, die registrierte TI-Verbindung wiederherzustellen."
               };
            await md.insertEvent("ProveSISStatus", "Konnektor", "Prüft die SIS-Verbindung und verlasst den Konnektor bei Bedarf, die SIS-Verbindung wiederherzustellen.", EreignisparameterMakeSISReconnect);
            await md.insertEvent("ProveTIStatus", "Konnektor", "Prüft die TI-Verbindung und verlasst den Konnektor bei Bedarf, die registrierte TI-Verbindung wiederherzustellen.", EreignisparameterTIStatus);

            // Default "14" days. Per its description, this is how long a card terminal must stay
            // unreachable before it is marked as shut down long-term.
            Ereignisparameter EreignisparameterShutdownThreshold =
                new()
                {
                    Parametername = "ShutdownThresholdDays",
                    Parameterdefault = "14",
                    Parametertyp = "Tage",
                    KurzeBeschreibung = "Anzahl Tage für Nichterreichbarkeit.",
                    Beschreibung = "Legt fest, wie viele Tage ein Kartenterminal nicht erreichbar sein muss, bevor es als langfristig abgeschaltet markiert wird."
                };
            await md.insertEvent("CardterminalsShutdownTracking", "Kartenterminal", "Eine Funktion, die die Verfolgung von Kartenterminals ermöglicht, die über einen längeren Zeitraum abgeschaltet sind.", EreignisparameterShutdownThreshold);

            Ereignisparameter EreignisparameterSMCBSpan =
                new()
                {
                    Parametername = "SMCBSpanTimeTillExpiredInDays",
                    Parameterdefault = "180",
                    Parametertyp = "Tage",
                    KurzeBeschreibung = "Vorwarnungszeitraum zum Ablauf der SMC-B [Tage]",
                    Beschreibung = "Zeitraum für die Ereignis-Vorwarnung zum Ablauf der SMC-B der Konnektren in Tagen, genutzt durch die Funktion ExpiryDategSMC-B"
                };
            // Mirrors the gSMC-KT expiry event for the SMC-B, with its own parameter and the same
            // default of "180" days.
            await md.insertEvent("ExpiryDateSMCB", "Konnektor", "Das Ablaufdatum von der SMC-B wird ermittelt. Wenn das Ablaufdatum sich innerhalb des angegebenen Zeitraumes befindet oder vergangen ist, wird ein Bericht erstellt.", EreignisparameterSMCBSpan);

            // Takes no parameter. Its description marks the run as NOK as soon as any card lacks a
            // known insert time.
            await md.insertEvent("GetCardInsertTime", "Konnektor", "Bericht über die Einsteckzeit der Karten in den Kartenterminals der Konnektoren. NOK, wenn mindestens eine Karte keine bekannte Einsteckzeit hat.");

            await md.insertEvent("GetOperatingStatistics", "Kartenterminal", "Konsolidierte Betriebsstatistik: Ermittelt Steckzyklen aller Slots sowie Verbindungsabbrüche (Konnektor und Terminal, seit Neustart und gesamt) in einem einzigen Aufruf pro Kartenterminal.");

            await md.insertEvent("BatteryStatus",
                "Kartenterminal",
                "Überwacht den Batteriestatus der Kartenterminals über den Selbsttest. " +
                "Wenn der Status nicht 'OK' enthält, wird ein Fehler gemeldet.");

            // The only parameter here with the type label "Dropdown". Its default is the literal
            // string "---".
            Ereignisparameter EreignisparameterConfigurationScript =
                new()
                {
                    Parametername = "ConfigurationScriptName",
                    Parameterdefault = "---",
                    Parametertyp = "Dropdown",
                    KurzeBeschreibung = "Konfigurationsskript",
                    Beschreibung = "Der Name eines bestehenden Konfigurationsskripts, das periodisch über das Monitoring ausgeführt werden soll."
                };
            // The script name reaches the event only through this parameter. No script is
            // referenced directly in this registration.
            await md.insertEvent("ExecuteConfigurationScript", "Kartenterminal", "Führt ein bestehendes Konfigurationsskript periodisch aus. Der Skriptname wird als Parameter angegeben.", EreignisparameterConfigurationScript);

            await md.insertEvent("RebootKonnektor", "Konnektor", "Diese Funktion initiiert einen automatisierten Neustart des Konnektors.");

            Ereignisparameter EreignisparameterNewKonnektorPW =
                new()
                {
                    Parametername = "NewKonnektorPassword",
                    Parameterdefault = "",
                    Parametertyp = "Belieblige alphanumerische Zeichenkette",
                    KurzeBeschreibung = "Neues Passwort (min. 12 Zeichen, 3 von 4: Klein-, Großbuchst., Zahl, Sonderzeichen.)",
                    Beschreibung = "Neues Passwort, das am Konnektor gesetzt werden soll, sofern es sich vom aktuellen Passwort unterscheidet"
                };
            // Pairs the event with the NewKonnektorPassword parameter built just above. Its
            // description says no change is made when the old and new passwords are identical.
            await md.insertEvent("ChangeKonnektorPassword", "Konnektor", "Diese Funktion führt in festen Intervallen einen Passwortechsel am Konnektor durch. Sind altes und neues Passwort identisch, wird kein Passwortwechsel durchgeführt.", EreignisparameterNewKonnektorPW);

            // Default "true": per its description, contexts that differ between connector and TMS
            // are added to or removed from the TMS. With any other setting the differences are
            // only reported.
            Ereignisparameter EreignisparameterSyncKontexte =
                new()
                {
                    Parametername = "SyncKontexte",
                    Parameterdefault = "true",
                    Parametertyp = "Aktiv",
                    KurzeBeschreibung = "Kontexte im TMS abgleichen",
                    Beschreibung = "Wenn aktiv, dann werden im Konnektor konfigurierte Kontexte, die im TMS fehlen, im TMS übernommen und im TMS vorhandene Kontexte, die im Konnektor nicht mehr konfiguriert sind, im TMS gelöscht. Andernfalls werden die Abweichungen nur im Bericht ausgewiesen."
                };
            // Its description marks the run as NOK as soon as any difference in Mandant,
            // Clientsystem or Arbeitsplatz contexts is detected.
            await md.insertEvent("SyncTMSKontexte", "Konnektor", "Vergleicht die im TMS konfigurierten Kontexte (Mandant, Clientsystem, Arbeitsplatz) mit den tatsächlichen im Konnektor. Geänderte Kontexte werden angezeigt und wenn der Parameter aktiviert ist, im TMS übernommen. Die Ausführung ist NOK, sobald eine Änderung wahrgenommen wurde.", EreignisparameterSyncKontexte);

            // WireGuard: make sure the tools are on the path and bring previously active interfaces back up.
            await WireGuardController.EnsureWireGuardInPathAsync();
            // Unlike the path check, this step receives the context. It runs only after every
            // earlier step has completed without throwing.
            await WireGuardController.RestoreActiveInterfacesAsync(_context);
        }
    }
}
