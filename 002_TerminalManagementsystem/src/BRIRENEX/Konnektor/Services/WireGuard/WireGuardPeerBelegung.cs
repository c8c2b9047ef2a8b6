using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIRENEX.Konnektor.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace BRIRENEX.Konnektor.Services.WireGuard
{
    /// <summary>
    /// Belegung der Client-Konfigurationen (WireGuardKartenterminal.Taken) anhand der Schlüsseltausch-Zeiten
    /// aus <c>wg show &lt;if&gt; dump</c> bzw. der Zuordnung im Boarding.
    /// </summary>
    public static class WireGuardPeerBelegung
    {
        /// <summary>
        /// Ein Schlüsseltausch gilt so lange als aktuell (Tunnel online), wie er höchstens so viele Sekunden zurückliegt.
        /// WireGuard erneuert die Sitzung spätestens nach 120 s, danach gilt sie nach 180 s als abgelaufen.
        /// </summary>
        public const long HandshakeGueltigSekunden = 180;

        /// <summary>
        /// Liefert den letzten Schlüsseltausch (Unix-Zeit) des Peers, der die Adresse der Client-Konfiguration
        /// in seinen AllowedIPs führt; 0, wenn keiner bekannt ist.
        /// </summary>
        public static long HandshakeEpoch(WireGuardKartenterminal kt, Dictionary<string, long> handshakesByIp)
        {
            if (kt == null || handshakesByIp == null || handshakesByIp.Count == 0) return 0;
            foreach (string adresse in WireGuardSubnetz.Aufteilen(kt.Details?.Address))
            {
                if (handshakesByIp.TryGetValue(adresse, out long hs)) return hs;
                if (handshakesByIp.TryGetValue(NormalizeAllowedIpKey(adresse), out hs)) return hs;
            }
            return 0;
        }

        /// <summary>
        /// Schlüssel einer AllowedIPs-Angabe für den Abgleich: erster Eintrag, ohne Leerzeichen, Host-Adressen ohne "/32".
        /// </summary>
        public static string NormalizeAllowedIpKey(string allowedIp)
        {
            string eintrag = WireGuardSubnetz.Aufteilen(allowedIp).FirstOrDefault() ?? string.Empty;
            return eintrag.EndsWith("/32", StringComparison.Ordinal) ? eintrag.Substring(0, eintrag.Length - 3) : eintrag;
        }

        /// <summary>Tunnel gilt als online, wenn der letzte Schlüsseltausch aktuell ist.</summary>
        public static bool TunnelOnline(long epoch, long nowUnix) => HandshakeAktuell(epoch, nowUnix);

        /// <summary>Ein Schlüsseltausch ist aktuell, wenn er stattfand und höchstens <see cref="HandshakeGueltigSekunden"/> zurückliegt.</summary>
        public static bool HandshakeAktuell(long handshake, long nowUnix) => handshake > 0 && nowUnix - handshake <= HandshakeGueltigSekunden;

        /// <summary>
        /// Markiert die Client-Konfigurationen mit aktuellem Schlüsseltausch als belegt (ohne zu speichern).
        /// Liefert die Anzahl der geänderten Konfigurationen.
        /// </summary>
        public static int BelegenNachHandshake(List<WireGuardKartenterminal> konfigurationen, Dictionary<string, long> handshakesByIp, long nowUnix)
        {
            int geaendert = 0;
            foreach (WireGuardKartenterminal kt in konfigurationen.Where(k => !k.Taken))
            {
                if (HandshakeAktuell(HandshakeEpoch(kt, handshakesByIp), nowUnix))
                {
                    kt.Taken = true;
                    geaendert++;
                }
            }
            return geaendert;
        }

        /// <summary>
        /// Setzt die angegebenen Client-Konfigurationen auf belegt und speichert.
        /// </summary>
        public static async Task BelegenAsync(TMSContext context, List<int> ktIds)
        {
            if (ktIds == null || ktIds.Count == 0) return;
            List<WireGuardKartenterminal> kts = await context.WireGuardKartenterminal.Where(k => ktIds.Contains(k.WireGuardKartenterminalId) && !k.Taken).ToListAsync();
            foreach (WireGuardKartenterminal kt in kts)
                kt.Taken = true;
            await context.SaveChangesAsync();
            Log.Information("WireGuardPeerBelegung => {Anzahl} Konfiguration(en) nach Schlüsseltausch als belegt markiert", kts.Count);
        }

        /// <summary>
        /// Gibt die Client-Konfigurationen frei, die den angegebenen Boarding-Einträgen zugeordnet sind, und speichert.
        /// </summary>
        public static async Task FreigebenAsync(TMSContext context, List<Boarding> boardings)
        {
            List<int> ktIds = boardings.Where(b => b.WireguardKartenterminalId.HasValue).Select(b => b.WireguardKartenterminalId!.Value).Distinct().ToList();
            if (ktIds.Count == 0) return;
            List<WireGuardKartenterminal> kts = await context.WireGuardKartenterminal.Where(k => ktIds.Contains(k.WireGuardKartenterminalId)).ToListAsync();
            foreach (WireGuardKartenterminal kt in kts)
            {
                kt.Taken = false;
                Log.Information($"WireGuardPeerBelegung => Konfiguration {kt.Name} wurde freigegeben");
            }
            await context.SaveChangesAsync();
        }
    }
}
