/*
 * Maps connector operating-state codes (EC_…) to German description texts and turns a reported
 * state string into readable text. GetBetriebszustandBeschreibung splits an optional parenthesised
 * argument off the code and looks the code up in the table. Where the text holds the #PARAMETER#
 * placeholder, it puts the argument in its place. For a code not in the table it returns "-". The
 * table and the lookup share no other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace TerminalManagementsystem.Models
{
    public static class BetriebszustandDictionary
    {
        /// <summary>
        /// Keys use the default case-sensitive ordinal string comparer, so a code must match its
        /// entry exactly, including case. The instance is public and static and is shared by every
        /// caller. Entries that contain #PARAMETER# expect the argument text from the lookup key,
        /// and the other entries ignore any argument.
        /// </summary>
        public static readonly Dictionary<string, string> BetriebsDictionary = new Dictionary<string, string>
        {
            { "EC_CardTerminal_Software_Out_Of_Date", "Software auf Kartenterminal #PARAMETER# ist nicht aktuell." },
            { "EC_CardTerminal_gSMC-KT_Certificate_Expires_Soon", "Das Zertifikat der gSMC-KT im Kartenterminal #PARAMETER# läuft in weniger als 5 Wochen ab." },
            { "EC_Connector_Software_Out_Of_Date", "I_KSRS_Download::list_Updatesl iefert mindestens eine UpdateInformation mit einer UpdateInformation/Firmware/FWVersion > aktuelle Version der Konnektorsoftware, deren UpdateInformation/Firmware/FWPriority = \"Kritisch\"." },

            { "EC_FW_Update_Available", "I_KSRS_Download::list_Updates liefert mindestens eine UpdateInformation mit einer UpdateInformation/Firmware/FWVersion > aktuelle Version der Konnektor- oder Kartenterminalsoftware." },
            { "EC_FW_Not_Valid_Status_Blocked", "Konnektor Firmware muss aktualisiert werden. Zugang zur TI momentan nicht erlaubt." },
            { "EC_Time_Sync_Not_Successful", "Der letzte Synchronisationsversuch der Systemzeit war nicht erfolgreich." },
            { "EC_TSL_Update_Not_Successful", "Das letzte Update der TSL war nicht erfolgreich." },
            { "EC_TSL_Expiring", "Das letzte Update der TSL war nicht erfolgreich." },
            { "EC_BNetzA_VL_Update_Not_Successful", "Das letzte Update der BNetzA-VL war nicht erfolgreich." },
            { "EC_BNetzA_VL_not_valid", "Systemzeit t mit t > NextUpdate-Element der BNetzA-VL." },
            { "EC_TSL_Trust_Anchor_Expiring", "Gültigkeit des Vertrauensankers ist noch nicht abgelaufen, läuft aber innerhalb von 30 Tagen ab." },
            { "EC_LOG_OVERFLOW", "Wenn im Rahmen der Regeln für die rollierende Speicherung von Logging-Einträgen Einträge gelöscht werden, die nicht älter als LOG_DAYS Tage sind, tritt der Fehlerzustand ein. Der Fehlerzustand kann nur durch einen Administrator wieder zurückgesetzt werden. Unter Protokoll wird die Liste der auslösenden Protokolle angegeben." },
            { "EC_CRL_Expiring", "Systemzeit t > NextUpdate der CRL – 3 Tage." },
            { "EC_Time_Sync_Pending_Warning", "MGM_LU_ONLINE=Enabled und keine erfolgreiche Synchronisation der Systemzeit seit d Tagen und d > NTP_WARN_PERIOD und d <= NTP_GRACE_PERIOD. Nach einer Korrektur oder Bestätigung der Systemzeit durch einen Administrator muss der Konnektor wie nach einer erfolgreichen Zeitsynchronisation verfahren, d.h., der Tagezähler wird auf 0 zurückgesetzt." },
            { "EC_TSL_Out_Of_Date_Within_Grace_Period", "Systemzeit t mit t > NextUpdate-Element der TSL und t <= NextUpdate-Element der TSL + CERT_TSL_DEFAULT_GRACE_PERIOD_DAYS und eine neue TSL ist nicht verfügbar." },
            { "EC_CardTerminal_Not_Available", "Kartenterminal #PARAMETER# ist nicht verfügbar. Dieser Betriebszustand bezieht sich auf die als „aktiv“ gekennzeichneten KTs." },

            { "EC_No_VPN_TI_Connection", "Kein sicherer Kanal (VPN) in die Telematikinfrastruktur aufgebaut. Der Wert 300 sec ist abgeleitet aus der maximalen Verbindungsaufbauzeit bei einem Standortausfall des VPN-Zugangsdienstes." },
            { "EC_No_VPN_SIS_Connection", "Kein sicherer Kanal (VPN) zu den Sicheren Internet Services aufgebaut. Der Wert 300 sec ist abgeleitet aus der maximalen Verbindungsaufbauzeit bei einem Standortausfall des VPN-Zugangsdienstes." },
            { "EC_No_Online_Connection", "Konnektor kann Dienste im Transportnetz nicht erreichen." },
            { "EC_IP_Adresses_Not_Available", "Die IP-Adressen des Netzkonnektors sind nicht oder falsch gesetzt." },
            { "EC_CRL_Out_Of_Date", "Systemzeit t > Next Update der CR." },
            { "EC_Firewall_Not_Reliable", "Firewall-Regeln konnten nicht fehlerfrei generiert werden oder beim Laden der Firewall Regeln ist ein Fehler aufgetreten." },

            { "EC_Random_Generator_Not_Reliable", "Der Zufallszahlengenerator kann die Anforderungen an die zu erzeugende Entropie nicht erfüllen." },
            { "EC_Secure_KeyStore_Not_Available", "Sicherer Zertifikats- und Schlüsselspeicher des Konnektors (gSMC-K oder Truststore) nicht verfügbar." },
            { "EC_Security_Log_Not_Writable", "Das Sicherheitslog kann nicht geschrieben werden." },
            { "EC_Software_Integrity_Check_Failed", "Eine oder mehrere konnektorinterne Integritätsprüfungen der aktiven Konnektorbestandteile sind fehlgeschlagen." },
            { "EC_Time_Difference_Intolerable", "Abweichung zwischen der lokalen Zeit und der per NTP empfangenen Zeit bei der Zeitsynchronisation größer als NTP_MAX_TIMEDIFFERENCE. Nach einer Korrektur oder Bestätigung der Systemzeit durch einen Administrator muss der Konnektor den Fehlerzustand zurücksetzen." },
            { "EC_Time_Sync_Pending_Critical", "MGM_LU_ONLINE=Enabled und keine erfolgreiche Synchronisation der Systemzeit seit d Tagen und d > NTP_GRACE_PERIOD. Nach einer Korrektur oder Bestätigung der Systemzeit durch einen Administrator muss der Konnektor wie nach einer erfolgreichen Zeitsynchronisation verfahren, d.h., der Tagezähler wird auf 0 zurückgesetzt." },
            { "EC_TSL_Trust_Anchor_Out_Of_Date", "Gültigkeit des Vertrauensankers ist abgelaufen." },
            { "EC_TSL_Out_Of_Date_Beyond_Grace_Period", "Systemzeit t mit t > NextUpdate-Element der TSL + CERT_TSL_DEFAULT_GRACE_ PERIOD_DAYS und eine neue TSL ist nicht verfügbar." },
            { "EC_CRYPTOPERATION_ALARM", "Gemäß TIP1-A_4597 wurde ein potentieller Missbrauch einer Kryptooperation erkannt. Nur der Administrator kann die Alarmmeldung zurücksetzen." },
            { "EC_OTHER_ERROR_STATE", "Herstellerspezifische Fehlerzustände, die per #PARAMETER# (von 1 aufsteigend nummeriert) identifiziert werden." },

            { "EC_NK_Certificate_Expiring", "Das C.NK.VPN-Zertifikat läuft bald ab. Systemzeit t > (Ablaufdatum von C.NK.VPN – 180 Tage)." },
            { "EC_NK_Certificate_Expired", "Das C.NK.VPN-Zertifikat ist abgelaufen. Systemzeit t > Ablaufdatum von C.NK.VPN." },

            { "EC_TLS_Client_Certificate_Security", "Das für die Authentifizierung gegenüber dem Clientsystem konfigurierte Zertifikat hat ein Sicherheitsniveau von weniger als 120bit. Zu verwenden ist ein RSA -Zertifikat mit mindestens 3000 bit Schlüssellänge oder ein ECC Zertifikat." }
        };

        /// <summary>
        /// Worked example: "EC_CardTerminal_Not_Available(KT-1)" splits into
        /// "EC_CardTerminal_Not_Available" and "KT-1)". The code is found, the closing character is
        /// dropped, and the result is "Kartenterminal KT-1 ist nicht verfügbar…". A plain code such
        /// as "EC_LOG_OVERFLOW" returns its text unchanged.
        /// </summary>
        public static string GetBetriebszustandBeschreibung(string key)
        {
            // Splits at every "(", so only the text between the first and the second "(" serves as
            // the argument. A key without "(" yields one part. A null key throws here, before any
            // lookup.
            var parts = key.Split("(");
            // Trim drops spaces around the code, so "EC_X (1)" still finds "EC_X".
            if (BetriebsDictionary.TryGetValue(parts[0].Trim(), out string? value))
            {
                // Both checks are needed. Without a parenthesised part, the placeholder stays
                // literally in the returned text. With an argument but no placeholder, the
                // argument is ignored.
                if (value.Contains("#PARAMETER#") && parts.Length > 1)
                {
                    // [..^1] removes the last character, which is taken to be the closing
                    // parenthesis: "KT-1)" becomes "KT-1". If nothing follows the "(", that part
                    // is empty and the range throws ArgumentOutOfRangeException. Replace
                    // substitutes every occurrence of the placeholder.
                    value = value.Replace("#PARAMETER#", parts[1][..^1]);
                }
                return value;
            }
            // Returned for any code not in the table, including an empty key or one that differs
            // only in case.
            return "-";
        }
    }
}
