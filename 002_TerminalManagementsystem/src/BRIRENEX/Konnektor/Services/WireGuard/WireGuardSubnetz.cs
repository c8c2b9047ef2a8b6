using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Konnektor.Services.WireGuard
{
    /// <summary>
    /// Ein von WireGuard (oder dem Host) belegter IPv4-Bereich.
    /// </summary>
    public class WireGuardBelegung
    {
        public string Netz { get; set; } = string.Empty;
        public string Quelle { get; set; } = string.Empty;
        /// <summary>
        /// Start and Ende are inclusive bounds, and every overlap test compares them as b.Start
        /// &lt;= end &amp;&amp; start &lt;= b.Ende.
        /// </summary>
        public uint Start { get; set; }
        public uint Ende { get; set; }
    }

    /// <summary>
    /// Ergebnis der Subnetzberechnung für eine Schnittstelle.
    /// </summary>
    public class WireGuardSubnetzErgebnis
    {
        /// <summary>
        /// Only Fuelle sets this to true; every error path returns with Fehler set instead.
        /// </summary>
        public bool Gueltig { get; set; }
        public string Fehler { get; set; }
        public string Hinweis { get; set; }
        /// <summary>
        /// This is set only after a conflict, and then always holds a CIDR string with the
        /// requested prefix.
        /// </summary>
        public object Vorschlag { get; set; }
        public string Subnetz { get; set; }
        public string Netzadresse { get; set; }
        public string Broadcast { get; set; }
        public int Hosts { get; set; }
        public string ServerAdresse { get; set; }
        public int Suffix { get; set; }
        public List<string> Teilnehmer { get; set; } = new List<string>();
        public int FreiePlaetze { get; set; }
    }

    /// <summary>
    /// Berechnet Subnetze für WireGuard-Schnittstellen: Netzadresse, Serveradresse (erste nutzbare Adresse)
    /// und Teilnehmeradressen (die folgenden), frei von bereits belegten Bereichen.
    /// </summary>
    public static class WireGuardSubnetz
    {
        public const int MaxTeilnehmer = 5000;
        private static readonly uint BereichStart = 0x0A000000; // 10.0.0.0
        private static readonly uint BereichEnde = 0x0AFFFFFF;  // 10.255.255.255

        /// <summary>
        /// Berechnet das Subnetz für <paramref name="anzahlTeilnehmer"/> Teilnehmer plus Server.
        /// </summary>
        /// <param name="serielleWireGuardInterfaceNr">Gewünschtes Subnetz (z.B. 10.100.0.0/24 oder nur die Netzadresse); leer = nächstes freies Subnetz im Bereich 10.0.0.0/8.</param>
        public static WireGuardSubnetzErgebnis Berechne(int anzahlTeilnehmer, string? serielleWireGuardInterfaceNr, List<WireGuardBelegung> belegteNetze)
        {
            var ergebnis = new WireGuardSubnetzErgebnis();
            belegteNetze ??= new List<WireGuardBelegung>();
            if (anzahlTeilnehmer < 1 || anzahlTeilnehmer > MaxTeilnehmer)
            {
                ergebnis.Fehler = $"Die Anzahl der Teilnehmer muss zwischen 1 und {MaxTeilnehmer} liegen.";
                return ergebnis;
            }

            // Server + Teilnehmer müssen in die nutzbaren Adressen passen
            int benoetigt = 30;
            // Shrinks the prefix until server plus participants fit, e.g. 10 participants need 11
            // addresses: /29 offers 6, /28 offers 14, so benoetigt ends at 28. With MaxTeilnehmer
            // 5000 the loop stops at /19 (8190), so it never reaches 8.
            while (benoetigt > 8 && NutzbareAdressen(benoetigt) < anzahlTeilnehmer + 1)
                benoetigt--;

            string eingabe = serielleWireGuardInterfaceNr?.Trim();
            // Null or whitespace-only input switches to automatic placement.
            if (string.IsNullOrEmpty(eingabe))
            {
                uint? frei = SucheFreiesNetz(benoetigt, belegteNetze);
                if (frei == null)
                {
                    ergebnis.Fehler = $"Im Bereich 10.0.0.0/8 ist kein freies Subnetz /{benoetigt} mehr verfügbar.";
                    return ergebnis;
                }
                return Fuelle(ergebnis, frei.Value, benoetigt, anzahlTeilnehmer);
            }

            string[] teile = eingabe.Split('/');
            // A bare address without a prefix takes the smallest fitting prefix benoetigt.
            int suffix = benoetigt;
            if (teile.Length > 2 || !IPAddress.TryParse(teile[0].Trim(), out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork
                || (teile.Length == 2 && (!int.TryParse(teile[1].Trim(), out suffix) || suffix < 8 || suffix > 30)))
            {
                ergebnis.Fehler = $"Ungültiges Subnetz \"{eingabe}\". Erwartet wird eine IPv4-Netzadresse mit Präfix /8 bis /30, z.B. 10.100.0.0/24.";
                return ergebnis;
            }
            // A longer prefix means a smaller network, e.g. /29 for 10 participants offers 6 - 1 =
            // 5 participant places.
            if (suffix > benoetigt)
            {
                ergebnis.Fehler = $"Das Subnetz /{suffix} bietet nur {NutzbareAdressen(suffix) - 1} Teilnehmerplätze. Für {anzahlTeilnehmer} Teilnehmer wird mindestens /{benoetigt} benötigt.";
                return ergebnis;
            }

            uint netz = ToUInt(ip) & Maske(suffix);
            uint ende = netz | ~Maske(suffix);
            if (netz != ToUInt(ip))
                ergebnis.Hinweis = $"Die Eingabe wurde auf die Netzadresse {ToIp(netz)}/{suffix} korrigiert.";

            // Any overlap counts, including a single occupied /32 address inside the requested
            // range.
            WireGuardBelegung konflikt = belegteNetze.FirstOrDefault(b => b.Start <= ende && netz <= b.Ende);
            if (konflikt != null)
            {
                // The correction note is dropped so that a failed result carries only the error.
                ergebnis.Hinweis = null;
                ergebnis.Fehler = $"Das Subnetz {ToIp(netz)}/{suffix} überschneidet sich mit {konflikt.Netz} ({konflikt.Quelle}).";
                // The suggestion keeps the user's prefix rather than benoetigt.
                uint? vorschlag = SucheFreiesNetz(suffix, belegteNetze);
                if (vorschlag != null)
                    ergebnis.Vorschlag = $"{ToIp(vorschlag.Value)}/{suffix}";
                return ergebnis;
            }
            return Fuelle(ergebnis, netz, suffix, anzahlTeilnehmer);
        }

        /// <summary>Zerlegt eine kommagetrennte Adressangabe (z.B. "10.0.0.1/24, fd00::1") in ihre Einträge.</summary>
        public static IEnumerable<string> Aufteilen(string? address)
        {
            // Entries are trimmed and empty ones skipped, so null or "" yields nothing.
            return (address ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Sammelt die belegten Bereiche: Subnetze und Adressen der Schnittstellen, Adressen ihrer Peers und
        /// Teilnehmer sowie die neutralisierten (lokalen) Netze.
        /// </summary>
        public static List<WireGuardBelegung> ErmittleBelegung(List<WireguardConfiguration> schnittstellen, List<WireGuardKartenterminal> terminals, List<string> neutralisiert)
        {
            var belegung = new List<WireGuardBelegung>();
            foreach (WireguardConfiguration s in schnittstellen)
            {
                string quelle = "Schnittstelle " + s.Name;
                Hinzufuegen(belegung, s.Subnet, quelle);
                foreach (string adresse in Aufteilen(s.Details?.Address))
                    Hinzufuegen(belegung, adresse, quelle);
                // Peer AllowedIPs count as occupied too; IPv6 entries drop out because Bereich
                // returns null for them.
                foreach (WireGuardConfigurationDetails peer in WireGuardConfigurationDetails.ParsePerPeer(s.RawConfigContent ?? string.Empty))
                    foreach (string adresse in peer.AllowedIPs)
                        Hinzufuegen(belegung, adresse, quelle);
            }
            foreach (WireGuardKartenterminal t in terminals)
                foreach (string adresse in Aufteilen(t.Details?.Address))
                    Hinzufuegen(belegung, adresse, "Teilnehmer " + t.Name);
            foreach (string netz in neutralisiert ?? new List<string>())
                Hinzufuegen(belegung, netz, "lokales Netz");
            return belegung;
        }

        /// <summary>Liefert Netzadresse und Broadcast eines IPv4-CIDR (ohne Präfix = /32), sonst null.</summary>
        public static (uint start, uint ende)? Bereich(string? cidr)
        {
            if (string.IsNullOrWhiteSpace(cidr)) return null;
            string[] teile = cidr.Trim().Split('/');
            int suffix = 32;
            if (teile.Length > 2 || !IPAddress.TryParse(teile[0].Trim(), out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork
                || (teile.Length == 2 && (!int.TryParse(teile[1].Trim(), out suffix) || suffix < 0 || suffix > 32)))
                return null;
            uint start = ToUInt(ip) & Maske(suffix);
            return (start, start | ~Maske(suffix));
        }

        internal static uint ToUInt(IPAddress ip) => TerminalManagementsystem.Data.Network.IpToUInt(ip);

        internal static string ToIp(uint wert) => TerminalManagementsystem.Data.Network.UIntToIp(wert).ToString();

        private static void Hinzufuegen(List<WireGuardBelegung> belegung, string? netz, string quelle)
        {
            var bereich = Bereich(netz);
            // 0.0.0.0/0 (Standardroute in AllowedIPs) belegt keinen Adressbereich
            if (bereich == null || netz!.Trim().EndsWith("/0")) return;
            belegung.Add(new WireGuardBelegung { Netz = netz.Trim(), Quelle = quelle, Start = bereich.Value.start, Ende = bereich.Value.ende });
        }

        /// <summary>
        /// Suffix 0 needs its own case because C# masks a uint shift count to five bits, so
        /// shifting by 32 would leave all ones instead of zero.
        /// </summary>
        private static uint Maske(int suffix) => suffix == 0 ? 0 : uint.MaxValue << (32 - suffix);

        /// <summary>
        /// Network and broadcast addresses are excluded, e.g. /24 gives 256 - 2 = 254 and /8 gives
        /// 16777214.
        /// </summary>
        private static int NutzbareAdressen(int suffix) => (int)((1L << (32 - suffix)) - 2);

        private static uint? SucheFreiesNetz(int suffix, List<WireGuardBelegung> belegteNetze)
        {
            // Block size and cursor are ulong, so the end-of-range sum is computed without uint
            // overflow.
            ulong groesse = 1UL << (32 - suffix);
            ulong aktuell = BereichStart;
            while (aktuell + groesse - 1 <= BereichEnde)
            {
                ulong ende = aktuell + groesse - 1;
                // The overlapping range that ends highest is taken so one jump clears all ranges
                // overlapping this block.
                WireGuardBelegung konflikt = belegteNetze.Where(b => b.Start <= ende && aktuell <= b.Ende).OrderByDescending(b => b.Ende).FirstOrDefault();
                if (konflikt == null)
                    return (uint)aktuell;
                // zum nächsten ausgerichteten Block hinter dem belegten Bereich springen
                aktuell = ((konflikt.Ende + 1UL + groesse - 1) / groesse) * groesse;
            }
            return null;
        }

        private static WireGuardSubnetzErgebnis Fuelle(WireGuardSubnetzErgebnis ergebnis, uint netz, int suffix, int anzahlTeilnehmer)
        {
            int hosts = NutzbareAdressen(suffix);
            ergebnis.Gueltig = true;
            ergebnis.Subnetz = $"{ToIp(netz)}/{suffix}";
            ergebnis.Netzadresse = ToIp(netz);
            ergebnis.Broadcast = ToIp(netz | ~Maske(suffix));
            ergebnis.Hosts = hosts;
            ergebnis.ServerAdresse = ToIp(netz + 1);
            ergebnis.Suffix = suffix;
            ergebnis.Teilnehmer = Enumerable.Range(2, anzahlTeilnehmer).Select(i => ToIp(netz + (uint)i)).ToList();
            ergebnis.FreiePlaetze = hosts - 1 - anzahlTeilnehmer;
            return ergebnis;
        }
    }
}
