/*
 * Turns WireGuard .conf text into WireGuardConfigurationDetails objects and writes such an object
 * back as .conf text. ParsePerPeer reads the text line by line and tracks the current section. It
 * sends each key/value pair either into one shared interface object or into the dictionaries of
 * the current [Peer] section. After the last line it copies the interface data once per peer and
 * fills each copy from that peer's dictionaries, and ParseSingle takes the first of these results.
 * Bad lines are logged with Serilog and skipped rather than thrown, and an unexpected exception
 * yields whatever list was built so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Stellt Parsing-Funktionalitaet fuer WireGuard-Konfigurationsdateien (.conf) bereit.
/// </summary>
public static class WireGuardConfigParser
{
    /// <summary>
    /// Liest den Konfigurationstext ein und liefert die erste gefundene Peer-Sektion als einzelnes Objekt zurueck.
    /// Sind mehrere Peer-Sektionen vorhanden, muss <see cref="ParsePerPeer"/> genutzt werden.
    /// </summary>
    public static WireGuardConfigurationDetails ParseSingle(string konfigText)
    {
        // For non-blank input ParsePerPeer returns at least one entry unless an exception
        // occurred, so the fallback below is reached only for blank text or after a parse error;
        // it then yields an empty object rather than null.
        var liste = ParsePerPeer(konfigText);
        if (liste.Count > 0) { return liste[0]; }
        Serilog.Log.Warning("WireGuardParser => Keine gültigen Peer- oder Interface-Daten gefunden.");
        return new WireGuardConfigurationDetails();
    }

    /// <summary>
    /// Liest den Konfigurationstext ein und liefert für jeden gefundenen Peer ein eigenes Konfigurationsobjekt.
    /// Das Interface und Header-Daten werden dabei in jedes Peer-Objekt kopiert.
    /// </summary>
    public static List<WireGuardConfigurationDetails> ParsePerPeer(string konfigText)
    {
        var ergebnisListe = new List<WireGuardConfigurationDetails>();
        // Null, empty or whitespace-only text gives an empty list, not an exception.
        if (string.IsNullOrWhiteSpace(konfigText))
        {
            Serilog.Log.Warning("WireGuardParser => Leerer oder NULL-Konfigurationstext übergeben.");
            return ergebnisListe;
        }

        try
        {
            // Collects all [Interface] values, including those from repeated [Interface] sections
            // and from keys before any header; later values overwrite earlier ones, and unknown
            // interface keys go into interfaceExtra.
            var interfaceBasis = new WireGuardConfigurationDetails();
            var interfaceExtra = interfaceBasis.ExtraInterfaceFields;

            // One pair of case-insensitive dictionaries per [Peer] header, in file order; the pair
            // is added as soon as the header is read, so a [Peer] section with no keys still
            // produces its own result entry.
            var peerSektionenFelder = new List<(Dictionary<string, string> peerBasis, Dictionary<string, string> peerExtra)>();
            // These point at the newest pair while inside a [Peer] section and are null in any
            // other section, which is how key lines decide where they belong.
            Dictionary<string, string>? aktuellesPeerBasis = null;
            Dictionary<string, string>? aktuellesPeerExtra = null;

            string? aktuellerAbschnitt = null;

            using (var reader = new StringReader(konfigText))
            {
                string? zeile;
                while ((zeile = reader.ReadLine()) != null)
                {
                    // A byte order mark at the start would otherwise stop '[Interface]' on the
                    // first line from being recognised as a header.
                    if (zeile.Length > 0 && zeile[0] == '\uFEFF') { zeile = zeile.Substring(1); }

                    var saeuberteZeile = zeile.Trim();
                    if (string.IsNullOrEmpty(saeuberteZeile)) { continue; }
                    // Whole-line comments may start with '#' or ';'.
                    if (saeuberteZeile.StartsWith("#") || saeuberteZeile.StartsWith(";")) { continue; }

                    if (saeuberteZeile.StartsWith("[") && saeuberteZeile.EndsWith("]"))
                    {
                        // Brackets are removed and the name trimmed, so '[ Peer ]' and '[PEER]'
                        // both count as a peer section.
                        aktuellerAbschnitt = saeuberteZeile.Substring(1, saeuberteZeile.Length - 2).Trim();
                        if (aktuellerAbschnitt.Equals("peer", StringComparison.OrdinalIgnoreCase))
                        {
                            aktuellesPeerBasis = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            aktuellesPeerExtra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            peerSektionenFelder.Add((aktuellesPeerBasis, aktuellesPeerExtra));
                        }
                        else if (aktuellerAbschnitt.Equals("interface", StringComparison.OrdinalIgnoreCase))
                        {
                            aktuellesPeerBasis = null;
                            aktuellesPeerExtra = null;
                        }
                        else
                        {
                            // Keys under an unknown section are dropped, because the section name
                            // stays set and neither branch at the end of the loop matches it.
                            Serilog.Log.Warning("WireGuardParser => Unbekannter Abschnitt '{Abschnitt}' wird ignoriert.", aktuellerAbschnitt);
                            aktuellesPeerBasis = null;
                            aktuellesPeerExtra = null;
                        }
                        continue;
                    }

                    // Splits at the first '=', so base64 keys keep their '=' padding: 'PublicKey =
                    // abc=' gives key 'PublicKey' and value 'abc='. A line with no '=' or starting
                    // with '=' is skipped.
                    int trenner = saeuberteZeile.IndexOf('=');
                    if (trenner <= 0)
                    {
                        Serilog.Log.Warning("WireGuardParser => Zeile ohne gültiges Schlüssel/Wert-Paar ignoriert: '{Zeile}'.", zeile);
                        continue;
                    }

                    var schluessel = saeuberteZeile.Substring(0, trenner).Trim();
                    var rohWert = saeuberteZeile.Substring(trenner + 1).Trim();

                    if (string.IsNullOrEmpty(schluessel))
                    {
                        Serilog.Log.Warning("WireGuardParser => Leerer Schlüssel in Zeile ignoriert: '{Zeile}'.", zeile);
                        continue;
                    }

                    // Keys before any section header are taken as interface keys, and the section
                    // is set so that following lines are handled the same way.
                    if (aktuellerAbschnitt == null)
                    {
                        Serilog.Log.Warning("WireGuardParser => Schlüssel/Wert ohne Abschnitt, wird als [Interface] interpretiert: '{Zeile}'.", zeile);
                        aktuellerAbschnitt = "interface";
                    }

                    // The comment is cut before the quotes are stripped. For example, "\"abc\" #
                    // x" becomes "\"abc\"" and then "abc". A '#' inside quotes still ends the
                    // value.
                    string bereinigt = EntferneInlineKommentar(rohWert);
                    string wert = EntferneAnfuehrungszeichen(bereinigt);

                    if (aktuellerAbschnitt.Equals("interface", StringComparison.OrdinalIgnoreCase))
                    {
                        WendeInterfaceSchluesselAn(interfaceBasis, interfaceExtra, schluessel, wert);
                    }
                    else if (aktuellerAbschnitt.Equals("peer", StringComparison.OrdinalIgnoreCase)
                             && aktuellesPeerBasis != null && aktuellesPeerExtra != null)
                    {
                        WendePeerSchluesselAn(aktuellesPeerBasis, aktuellesPeerExtra, schluessel, wert);
                    }
                }
            }

            if (peerSektionenFelder.Count == 0)
            {
                // Keine Peer-Sektion vorhanden: Interface-Daten als einen Eintrag ohne Peer-Daten zurueckgeben.
                var einzelKopie = CopyInterfaceOhnePeerDaten(interfaceBasis, interfaceExtra);
                ergebnisListe.Add(einzelKopie);
                return ergebnisListe;
            }

            // Each peer is merged into a newly created details object carrying the interface
            // values; result order follows the order of the [Peer] headers.
            foreach (var (peerBasis, peerExtra) in peerSektionenFelder)
            {
                var gemergt = CopyInterfaceOhnePeerDaten(interfaceBasis, interfaceExtra);
                FuellenPeerDetails(gemergt, peerBasis, peerExtra);
                ergebnisListe.Add(gemergt);
            }

            return ergebnisListe;
        }
        catch (Exception ex)
        {
            // The returned list then holds only entries added before the failure, which is none if
            // the exception happened while lines were being read.
            Serilog.Log.Error(ex, "WireGuardParser => Unerwarteter Fehler beim Parsen der Konfiguration.");
            return ergebnisListe;
        }
    }

    /// <summary>
    /// Serialisiert die Konfigurationsdaten wieder in ein gueltiges WireGuard-Textformat.
    /// Interface-Felder stehen in der [Interface]-Sektion, Peer-Felder in der [Peer]-Sektion.
    /// </summary>
    public static string ToConf(WireGuardConfigurationDetails details)
    {
        // Always writes an [Interface] header, even with no interface fields, and at most one
        // [Peer] section built from this single object's peer fields; blank strings and null
        // numbers are left out.
        var sb = new System.Text.StringBuilder();

        // [Interface]-Sektion
        sb.AppendLine("[Interface]");
        if (!string.IsNullOrWhiteSpace(details.Address)) { sb.AppendLine($"Address = {details.Address}"); }
        if (details.ListenPort.HasValue) { sb.AppendLine($"ListenPort = {details.ListenPort.Value}"); }
        if (!string.IsNullOrWhiteSpace(details.PrivateKey)) { sb.AppendLine($"PrivateKey = {details.PrivateKey}"); }
        if (!string.IsNullOrWhiteSpace(details.DNS)) { sb.AppendLine($"DNS = {details.DNS}"); }
        if (details.MTU.HasValue) { sb.AppendLine($"MTU = {details.MTU.Value}"); }
        // Extra fields are sorted by key, ignoring case, so the same data always gives the same
        // text.
        foreach (var kv in details.ExtraInterfaceFields.OrderBy(z => z.Key, StringComparer.OrdinalIgnoreCase))
        {
            sb.AppendLine($"{kv.Key} = {kv.Value}");
        }

        // [Peer]-Sektion (nur ausgeben, wenn mindestens ein Peer-Feld gesetzt ist)
        bool peerVorhanden = !string.IsNullOrWhiteSpace(details.PublicKey)
                             || !string.IsNullOrWhiteSpace(details.PresharedKey)
                             || details.AllowedIPs.Any()
                             || !string.IsNullOrWhiteSpace(details.Endpoint)
                             || details.PersistentKeepalive.HasValue
                             || details.ExtraPeerFields.Any();
        // The [Peer] header is written only when at least one peer value or extra peer field is
        // present, so an interface-only object gives text with just the [Interface] section.
        if (peerVorhanden)
        {
            sb.AppendLine();
            sb.AppendLine("[Peer]");
            if (!string.IsNullOrWhiteSpace(details.PublicKey)) { sb.AppendLine($"PublicKey = {details.PublicKey}"); }
            if (!string.IsNullOrWhiteSpace(details.PresharedKey)) { sb.AppendLine($"PresharedKey = {details.PresharedKey}"); }
            // Parsing splits this line again at commas and whitespace, so entries that contain
            // neither come back unchanged.
            if (details.AllowedIPs.Any()) { sb.AppendLine($"AllowedIPs = {string.Join(", ", details.AllowedIPs)}"); }
            if (!string.IsNullOrWhiteSpace(details.Endpoint)) { sb.AppendLine($"Endpoint = {details.Endpoint}"); }
            if (details.PersistentKeepalive.HasValue) { sb.AppendLine($"PersistentKeepalive = {details.PersistentKeepalive.Value}"); }
            foreach (var kv in details.ExtraPeerFields.OrderBy(z => z.Key, StringComparer.OrdinalIgnoreCase))
            {
                sb.AppendLine($"{kv.Key} = {kv.Value}");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Creates a new details object with the interface scalars and a copy of each extra interface
    /// field; its peer properties keep whatever a newly constructed object has.
    /// </summary>
    private static WireGuardConfigurationDetails CopyInterfaceOhnePeerDaten(WireGuardConfigurationDetails interfaceBasis, Dictionary<string, string> interfaceExtra)
    {
        var kopie = new WireGuardConfigurationDetails
        {
            Address = interfaceBasis.Address,
            ListenPort = interfaceBasis.ListenPort,
            PrivateKey = interfaceBasis.PrivateKey,
            DNS = interfaceBasis.DNS,
            MTU = interfaceBasis.MTU
        };
        foreach (var kv in interfaceExtra) { kopie.ExtraInterfaceFields[kv.Key] = kv.Value; }
        return kopie;
    }

    private static string EntferneInlineKommentar(string wert)
    {
        int hash = wert.IndexOf('#');
        // Only '#' starts an inline comment; ';' is kept because hook commands use it to chain
        // commands. For example, "51820 # a" becomes "51820".
        if (hash >= 0) { wert = wert.Substring(0, hash); }
        return wert.Trim();
    }

    /// <summary>
    /// Removes one pair of double quotes only when it encloses the whole value, then trims the
    /// inside, e.g. '" wg0 "' becomes 'wg0'; a lone quote or a quote in the middle is kept.
    /// </summary>
    private static string EntferneAnfuehrungszeichen(string wert)
    {
        if (string.IsNullOrEmpty(wert)) { return wert; }
        if (wert.Length >= 2 && wert[0] == '"' && wert[wert.Length - 1] == '"')
        {
            return wert.Substring(1, wert.Length - 2).Trim();
        }
        return wert;
    }

    private static void WendeInterfaceSchluesselAn(WireGuardConfigurationDetails interfaceDetails, Dictionary<string, string> zusatzfelder, string schluessel, string wert)
    {
        // Keys are matched case-insensitively through ToLowerInvariant.
        switch (schluessel.ToLowerInvariant())
        {
            case "address":
                // A blank value sets the property to null, clearing any earlier value for the same
                // key.
                interfaceDetails.Address = string.IsNullOrWhiteSpace(wert) ? null : wert;
                break;
            case "listenport":
                // A value that is not an integer leaves the previous ListenPort, or null, in
                // place.
                if (int.TryParse(wert, out var lp)) { interfaceDetails.ListenPort = lp; }
                else { Serilog.Log.Warning("WireGuardParser => Ungültiger ListenPort-Wert '{Wert}', wird ignoriert.", wert); }
                break;
            case "privatekey":
                interfaceDetails.PrivateKey = string.IsNullOrWhiteSpace(wert) ? null : wert;
                break;
            case "dns":
                interfaceDetails.DNS = string.IsNullOrWhiteSpace(wert) ? null : wert;
                break;
            case "mtu":
                if (int.TryParse(wert, out var mtu)) { interfaceDetails.MTU = mtu; }
                else { Serilog.Log.Warning("WireGuardParser => Ungültiger MTU-Wert '{Wert}', wird ignoriert.", wert); }
                break;
            default:
                // Unbekannte Felder werden unter ihrem Originalnamen abgelegt
                if (!string.IsNullOrWhiteSpace(wert)) { zusatzfelder[schluessel] = wert; }
                break;
        }
    }

    private static void WendePeerSchluesselAn(Dictionary<string, string> peerFelder, Dictionary<string, string> zusatzfelder, string schluessel, string wert)
    {
        switch (schluessel.ToLowerInvariant())
        {
            case "publickey":
            case "presharedkey":
            case "allowedips":
            case "endpoint":
            case "persistentkeepalive":
                // Keys are stored lower-cased to match the lookups in FuellenPeerDetails. Unlike
                // extra fields, blank values are kept here. Repeated AllowedIPs lines accumulate.
                var k = schluessel.ToLowerInvariant();
                peerFelder[k] = k == "allowedips" && peerFelder.TryGetValue(k, out var bisher) ? bisher + "," + wert : wert;
                break;
            default:
                // peerExtra ignores case, so 'Foo' and 'foo' count as one key: the last line's
                // value wins while the first spelling is kept.
                if (!string.IsNullOrWhiteSpace(wert)) { zusatzfelder[schluessel] = wert; }
                break;
        }
    }

    private static void FuellenPeerDetails(WireGuardConfigurationDetails details, Dictionary<string, string> peerFelder, Dictionary<string, string> zusatzfelder)
    {
        // Only keys that were present are applied; a blank PublicKey, PresharedKey or Endpoint
        // line therefore sets the property to an empty string.
        if (peerFelder.TryGetValue("publickey", out var pub)) { details.PublicKey = pub; }
        if (peerFelder.TryGetValue("presharedkey", out var psk)) { details.PresharedKey = psk; }
        if (peerFelder.TryGetValue("allowedips", out var aips) && !string.IsNullOrWhiteSpace(aips))
        {
            var teile = aips.Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(x => x.Trim()).Where(x => x.Length > 0);
            details.AllowedIPs.AddRange(teile);
        }
        if (peerFelder.TryGetValue("endpoint", out var ep)) { details.Endpoint = ep; }
        if (peerFelder.TryGetValue("persistentkeepalive", out var pk))
        {
            // A value that is not an integer, including an empty one, is logged and leaves the
            // property unset.
            if (int.TryParse(pk, out var val)) { details.PersistentKeepalive = val; }
            else { Serilog.Log.Warning("WireGuardParser => Ungültiger PersistentKeepalive-Wert '{Wert}', wird ignoriert.", pk); }
        }
        // Extra peer fields are copied entry by entry into the result.
        foreach (var kv in zusatzfelder) { details.ExtraPeerFields[kv.Key] = kv.Value; }
    }
}
