using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Statische Hilfsklasse für netzwerkbezogene Operationen wie Adapterinformationen,
    /// IP- und Netzwerkberechnungen sowie Konnektivitätstests.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// Sucht nach einem Netzwerkadapter, dessen Name oder Beschreibung die angegebene Zeichenfolge enthält.
        /// </summary>
        /// <param name="adapterNameSearch">Der zu suchende Adapter- oder Beschreibungsname.</param>
        /// <returns>Gibt das passende NetworkAdapterInfo oder null zurück wenn nicht gefunden.</returns>
        public static NetworkAdapterInfo? GetAdapterByHandlerName(string adapterNameSearch)
        {
            // Returns the first match in adapter enumeration order. An adapter with several IPv4
            // addresses appears several times, so its first address wins.
            List<NetworkAdapterInfo> allAdapters = Network.GetAllActiveAdapters();
            return allAdapters.FirstOrDefault(a => a.AdapterName.Contains(adapterNameSearch, StringComparison.OrdinalIgnoreCase) || a.Description.Contains(adapterNameSearch, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sucht nach dem Netzwerkadapter, der der angegebenen IP-Adresse zugeordnet ist.
        /// </summary>
        /// <param name="ipAddress">Die IP-Adresse, deren Adapter gesucht wird.</param>
        /// <returns>Gibt das passende NetworkAdapterInfo oder null zurück wenn nicht gefunden.</returns>
        public static NetworkAdapterInfo? GetAdapterByIpAddress(IPAddress ipAddress)
        {
            List<NetworkAdapterInfo> allAdapters = GetAllActiveAdapters();
            // Only IPv4 entries are in the list, so an IPv6 address never matches.
            return allAdapters.FirstOrDefault(a => a.IpAddress.Equals(ipAddress));
        }

        /// <summary>
        /// Sucht nach dem Netzwerkadapter, der der angegebenen IP-Adresse (als String) zugeordnet ist.
        /// </summary>
        /// <param name="ipAddressString">Die IP-Adresse als Zeichenkette.</param>
        /// <returns>Gibt das passende NetworkAdapterInfo oder null zurück wenn nicht gefunden bzw. ungültig.</returns>
        public static NetworkAdapterInfo? GetAdapterByIpAddress(string ipAddressString)
        {
            // An unparsable string gives null rather than an exception.
            if (IPAddress.TryParse(ipAddressString, out IPAddress? ipAddress))
            {
                return GetAdapterByIpAddress(ipAddress);
            }
            return null;
        }

        /// <summary>
        /// Ruft alle aktiven und IPv4-basierten Netzwerkadapter sowie deren relevante Netzwerkdaten ab.
        /// </summary>
        /// <returns>Eine Liste von NetworkAdapterInfo-Objekten für alle aktiven IPv4-Adapter.</returns>
        public static List<NetworkAdapterInfo> GetAllActiveAdapters()
        {
            // Holds one entry per IPv4 unicast address. A multi-homed adapter therefore gives
            // several entries with the same name.
            List<NetworkAdapterInfo> activeAdapters = new List<NetworkAdapterInfo>();
            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in allInterfaces)
            {
                // Nur aktive Netzwerkadapter berücksichtigen
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties ipProps = ni.GetIPProperties();
                    foreach (UnicastIPAddressInformation ipInfo in ipProps.UnicastAddresses)
                    {                        // Wir suchen nach IPv4-Adressen 
                        // Addresses without an IPv4 mask are skipped, because the network and
                        // broadcast calculations below need one.
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork && ipInfo.IPv4Mask != null)
                        {
                            IPAddress ipAddress = ipInfo.Address;
                            IPAddress subnetMask = ipInfo.IPv4Mask;
                                                // Berechne Netzwerkadresse und Broadcast-Adresse
                            IPAddress networkAddress = CalculateNetworkAddress(ipAddress, subnetMask);
                            IPAddress broadcastAddress = CalculateBroadcastAddress(networkAddress, subnetMask);
                            int cidrLength = CalculateCidrLength(subnetMask);
                            activeAdapters.Add(new NetworkAdapterInfo 
                            { 
                                AdapterName = ni.Name, 
                                Description = ni.Description, 
                                IpAddress = ipAddress, 
                                SubnetMask = subnetMask, 
                                NetworkAddress = networkAddress, 
                                BroadcastAddress = broadcastAddress, 
                                CidrPrefixLength = cidrLength 
                            });
                        }
                    }
                }
            }

            return activeAdapters;
        }

        /// <summary>
        /// Berechnet die Netzwerkadresse anhand einer IP-Adresse und der Subnetzmaske.
        /// </summary>
        /// <param name="ip">Die IP-Adresse im Netzwerk.</param>
        /// <param name="mask">Die Subnetzmaske.</param>
        /// <returns>Die berechnete Netzwerkadresse.</returns>
        public static IPAddress CalculateNetworkAddress(IPAddress ip, IPAddress mask)
        {
            // Both addresses must be the same family. An IPv6 address with a 4-byte mask indexes
            // past the end of the mask array.
            byte[] ipAddressBytes = ip.GetAddressBytes();
            byte[] subnetMaskBytes = mask.GetAddressBytes();
            byte[] networkAddressBytes = new byte[ipAddressBytes.Length];
            for (int i = 0; i < ipAddressBytes.Length; i++)
            {
                networkAddressBytes[i] = (byte)(ipAddressBytes[i] & subnetMaskBytes[i]);
            }
            return new IPAddress(networkAddressBytes);
        }

        /// <summary>
        /// Berechnet die Broadcast-Adresse anhand der Netzwerkadresse und der Subnetzmaske.
        /// </summary>
        /// <param name="networkAddress">Die Netzwerkadresse.</param>
        /// <param name="mask">Die Subnetzmaske.</param>
        /// <returns>Die berechnete Broadcast-Adresse.</returns>
        public static IPAddress CalculateBroadcastAddress(IPAddress networkAddress, IPAddress mask)
        {
            byte[] networkAddressBytes = networkAddress.GetAddressBytes();
            byte[] subnetMaskBytes = mask.GetAddressBytes();
            byte[] broadcastAddressBytes = new byte[networkAddressBytes.Length];
            for (int i = 0; i < networkAddressBytes.Length; i++)
            {
                // The ~ operator widens to int, and the cast keeps the low 8 bits. Example: 0 |
                // ~255 gives 0, and 0 | ~0 gives 255.
                broadcastAddressBytes[i] = (byte)(networkAddressBytes[i] | ~subnetMaskBytes[i]);
            }
            return new IPAddress(broadcastAddressBytes);
        }

        /// <summary>
        /// Berechnet die CIDR-Präfixlänge anhand der Subnetzmaske.
        /// </summary>
        /// <param name="mask">Die Subnetzmaske.</param>
        /// <returns>Die CIDR-Präfixlänge als ganzzahlige Zahl.</returns>
        public static int CalculateCidrLength(IPAddress mask)
        {
            byte[] maskBytes = mask.GetAddressBytes();
            int prefixLength = 0;
            foreach (byte b in maskBytes)
            {
                // Zähle die Anzahl der gesetzten Bits pro Byte (0 bis 8 Bits)
                for (int bitPosition = 7; bitPosition >= 0; bitPosition--)
                {
                    if ((b & (1 << bitPosition)) != 0)
                    {
                        prefixLength++;
                    }
                }
            }

            return prefixLength;
        }

        /// <summary>
        /// Wandelt eine IP-Adresse in einen vorzeichenlosen 32-Bit-Integer um.
        /// </summary>
        /// <param name="ip">Die IP-Adresse.</param>
        /// <returns>Die IP-Adresse als vorzeichenloser 32-Bit-Ganzzahl.</returns>
        internal static uint IpToUInt(IPAddress ip)
        {
            byte[] bytes = ip.GetAddressBytes();
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Wandelt einen vorzeichenlosen 32-Bit-Integer in eine IP-Adresse um.
        /// </summary>
        /// <param name="ipUint">Der vorzeichenlose 32-Bit-Integer der IP-Adresse.</param>
        /// <returns>Die entsprechende IP-Adresse.</returns>
        internal static IPAddress UIntToIp(uint ipUint)
        {
            // Inverse of IpToUInt, so UIntToIp(IpToUInt(x)) gives x back for any IPv4 address.
            var bytes = BitConverter.GetBytes(ipUint);
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return new IPAddress(bytes);
        }

        /// <summary>
        /// Ermittelt die eigene lokale IP-Adresse, die aus der angegebenen Liste von IP-Adressen
        /// am ehesten zutrifft.
        /// </summary>
        /// <param name="theListofIPs">Eine Liste bekannter IP-Adressen, von denen eine verwendet wird.</param>
        /// <returns>Die passende lokale IP-Adresse.</returns>
        public static IPAddress GetOwnIpAddress(List<IPAddress> theListofIPs)
        {
            string strHostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);

            // Keeps only host DNS addresses that are IPv4 and also appear in the given list.
            IEnumerable<IPAddress?> adressen = ipEntry
                .AddressList
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .Where(a => theListofIPs.Contains(a));

            IPAddress? ownIp = adressen.FirstOrDefault();

            if (ownIp == null)
            {
                // Connecting a UDP socket sends no packet. It only makes the OS pick a route and
                // local address, which LocalEndPoint then reports. It throws a SocketException
                // when no route exists.
                using (Socket s = new Socket(AddressFamily.InterNetwork,
                                           SocketType.Dgram,
                                           ProtocolType.IP))
                {
                    s.Connect("8.8.8.8", 65530);
                    IPEndPoint? endPoint = s.LocalEndPoint as IPEndPoint;
                    if (endPoint != null)
                        ownIp = endPoint.Address;
                }
            }
            return ownIp;
        }

        /// <summary>
        /// Ermittelt die eigene lokale IP-Adresse, die einem aktiven Netzwerkadapter (mit gültigem Gateway)
        /// und gültiger IPv4-Unicast-Adresse zugeordnet ist. Adapter, deren Adresse sich nicht binden
        /// oder verbinden lässt, werden übersprungen.
        /// </summary>
        /// <returns>Die gefundene lokale IPv4-Adresse oder null wenn nicht identifizierbar.</returns>
        public static IPAddress? GetOwnIpAddress()
        {
            // The first adapter that is up, has a gateway and has a bindable IPv4 address wins, so
            // enumeration order decides between several.
            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Schnittstelle muss aktiv sein
                if (netInterface.OperationalStatus != OperationalStatus.Up) continue;

                var properties = netInterface.GetIPProperties();
                // Eine Standardroute (Default Gateway) ist die klarste Definition einer "Hauptverbindung"
                var gateway = properties.GatewayAddresses.FirstOrDefault();
                // Adapters without a gateway are skipped, such as loopback or host-only networks.
                if (gateway == null) continue;

                // Suche die zugehörige IPv4-Unicast-Adresse
                var unicast = properties.UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);

                // Only the adapter's first IPv4 unicast address is tried.
                if (unicast != null)
                {
                    try
                    {
                        // Verifiziere, dass diese Adresse überhaupt für Verbindungen genutzt werden kann
                        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                        {
                            // Bind führt zu einem Fehler, wenn die IP-Adresse nicht korrekt konfiguriert ist
                            socket.Bind(new IPEndPoint(unicast.Address, 0));

                            // Connecting after Bind checks that a route exists from this specific
                            // source address, not just any local address.
                            socket.Connect("8.8.8.8", 65530);
                            return unicast.Address;
                        }
                    }
                    catch
                    {
                        // Falls Bind fehlschlägt, überspringe den Adapter
                        continue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ermittelt asynchron die eigene öffentliche IP-Adresse, indem verschiedene Webdienste abgefragt werden.
        /// </summary>
        /// <returns>Die öffentliche IP-Adresse oder null, falls diese nicht ermittelt werden konnte.</returns>
        public static async Task<IPAddress?> GetPublicIpAddress()
        {
            // Services are tried in order, and the first response that parses as an IP address
            // wins. With a 3 s timeout each, a full failure takes about 9 s.
            string? ip = null;
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    using (HttpClient http = new HttpClient() { Timeout = TimeSpan.FromSeconds(3) })
                    {
                        string[] serviceUrls = { "https://api.ipify.org", "https://checkip.amazonaws.com", "https://ifconfig.me/ip" };

                        foreach (var url in serviceUrls)
                        {
                            try
                            {
                                string? result = await http.GetStringAsync(url);
                                if (result != null)
                                {
                                    ip = result.Trim();
                                }
                                // A response may be an error page or other text, which TryParse
                                // rejects, so the next service is tried.
                                if (IPAddress.TryParse(ip, out IPAddress? ipAddress))
                                {
                                    return ipAddress;
                                }
                            }
                            catch
                            {
                                // Ignorieren, nächster Dienst
                            }
                        }
                    }
                }
                catch
                {
                    // Fehler beim HttpClient-Start ignorieren
                }
            }
            return null;
        }
        
        /// <summary>
        /// Ermittelt direkt die eigene lokale IP-Adresse über Netzwerkschnittstellen und alternativ
        /// über einen Socket-Verbindungsaufbau.
        /// </summary>
        /// <returns>Ein Tupel bestehend aus der ermittelten IP-Adresse und einem Statustext („Erfolg“ oder „Fehler“).</returns>
        public static (string, string) GetOwnIpAddressDirect()
        {
            // Schritt 1: Versuche, die IP-Adresse über die Netzwerkschnittstellen zu finden
            IPAddress? fallbackIp = null; // Adresse eines Adapters, dessen Verbindungsprüfung fehlgeschlagen ist
            // An adapter that passes the bind and connect check returns at once. Failed adapters
            // only record their address as a fallback.
            foreach (var ifaceStat in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ifaceStat.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties props = ifaceStat.GetIPProperties();

                    // Prüfen, ob ein Default Gateway vorhanden ist (für IPv4)
                    GatewayIPAddressInformation? gateway = props.GatewayAddresses.FirstOrDefault();
                    if (gateway != null)
                    {
                        // Suche nach einer IPv4-Adresse
                        UnicastIPAddressInformation? addr = props.UnicastAddresses
                            .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);

                        if (addr != null)
                        {
                            try
                            {
                                // Die Adresse wird an den Socket gebunden.
                                // Fehler hier bedeuten, dass die Adresse für eine Verbindung nicht geeignet ist.
                                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                                {
                                    socket.Bind(new IPEndPoint(addr.Address, 0));
                                    socket.Connect("8.8.8.8", 65530);

                                    // Erfolg: Die Adresse ist sowohl konfiguriert als auch gebunden
                                    return (addr.Address.ToString(), "Erfolg: IP-Adresse gefunden.");
                                }
                            }
                            catch
                            {
                                // Overwritten by every failing adapter, so the last failing one is
                                // kept.
                                fallbackIp = addr.Address;
                            }
                        }
                    }
                }
            }

            // Schritt 2: Fallback zum ursprünglichen Verfahren per Socket-Verbindung
            // Dieser Block wird nur erreicht, wenn keine voll funktionsfähige IP gefunden wurde.
            if (fallbackIp == null)
            {
                using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    try
                    {
                        // Socket-Verbindung zur Ermittlung der lokalen IP
                        s.Connect("8.8.8.8", 65530);
                        IPEndPoint? endPoint = s.LocalEndPoint as IPEndPoint;

                        IPAddress? ownIp;
                        // Explizit prüfen, ob endPoint null ist
                        if (endPoint == null)
                        {
                            throw new Exception("Konnte keine lokale IP-Adresse ermitteln.");
                        }
                        ownIp = endPoint.Address;
                        return (ownIp.ToString(), "Erfolg: Fallback-IP-Adresse gefunden.");
                    }
                    catch (Exception ex)
                    {
                        // On failure the address is empty. Callers must check the status text,
                        // which starts with "Fehler".
                        return (string.Empty, "Fehler: " + ex.Message);
                    }
                }
            }
            // This address failed its bind or connect check but is still returned, with a status
            // text that says so.
            return (fallbackIp.ToString(), "Erfolg: Fallback-IP-Adresse verwendet.");
        }

        /// <summary>
        /// Ermittelt die lokale IP-Adresse und gibt eine angepasste Adresse als Zeichenkette zurück,
        /// indem das letzte Segment durch die Ziffer 1 ersetzt wird.
        /// </summary>
        /// <returns>Die modifizierte lokale IP-Adresse als Zeichenkette.</returns>
        public static string GetFirstHub()
        {
            IPAddress ownIp;
            // Throws when no route exists, because no fallback is caught here.
            using (Socket s = new Socket(AddressFamily.InterNetwork,
                                       SocketType.Dgram,
                                       ProtocolType.IP))
            {
                s.Connect("8.8.8.8", 65530);
                IPEndPoint ep = s.LocalEndPoint as IPEndPoint;
                ownIp = ep.Address;
            }

            var bytes = ownIp.GetAddressBytes();
            if (bytes.Length == 4) bytes[3] = 1;
            var result = new IPAddress(bytes);
            return result.ToString();
        }

        /// <summary>
        /// Ruft die Subnetzmaske der übergebenen IP-Adresse ab, falls sie vorhanden ist.
        /// </summary>
        /// <param name="ipAddress">Die IP-Adresse, für die die Subnetzmaske gesucht wird.</param>
        /// <returns>Die passende Subnetzmaske oder die gesuchte IP, falls keine Subnetzmaske ermittelt werden konnte.</returns>
        public static IPAddress GetSubnetMask(IPAddress ipAddress)
        {
            // Durchsuche alle Netzwerkschnittstellen nach einer Übereinstimmung
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Searches all adapters, including inactive ones.
                foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork && ipAddress.Equals(ua.Address))
                    {
                        return ua.IPv4Mask;
                    }
                }
            }
            // When nothing matches, the input itself is returned. Callers can detect this only by
            // comparing the result with the argument.
            return ipAddress;
        }

        /// <summary>
        /// Berechnet die Broadcast-Adresse anhand der gegebenen IP-Adresse und der Subnetzmaske.
        /// </summary>
        /// <param name="address">Die IP-Adresse des Hosts.</param>
        /// <param name="mask">Die Subnetzmaske.</param>
        /// <returns>Die berechnete Broadcast-Adresse.</returns>
        public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress mask)
        {
            // Konvertierung in 32-Bit-Ganzzahlen
            uint ip = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            uint hostMask = BitConverter.ToUInt32(mask.GetAddressBytes(), 0);

            // Berechnung der Broadcast-Adresse: setze alle Host-Bits auf 1 und behalte Netzwerkteil
            uint broadcastUint = ip | (~hostMask);
            return new IPAddress(BitConverter.GetBytes(broadcastUint));
        }

        /// <summary>
        /// Prüft, ob die übergebene Zeichenkette eine gültige MAC-Adresse darstellt (Format: XX:XX:XX:XX:XX:XX).
        /// </summary>
        /// <param name="macAddress">Die zu prüfende MAC-Adresse.</param>
        /// <returns>True, wenn die MAC-Adresse gültig ist, sonst false.</returns>
        public static bool IsMacAddress(string macAddress)
        {	// Validiere, ob MAC-Adresse ein gültiges Format aufweist
            if (macAddress != null)
            {
                // Only upper-case hex with colon separators matches. "00:0D:F8:01:02:03" passes,
                // but the lower-case form fails.
                var regex = new System.Text.RegularExpressions.Regex("^([0-9A-F]{2}:){5}([0-9A-F]{2})$");
                return regex.IsMatch(macAddress);
            }
            return false;
        }

        /// <summary>
        /// Prüft, ob die übergebene Zeichenkette eine gültige IPv4-Adresse darstellt.
        /// </summary>
        /// <param name="ipAddress">Die zu prüfende IP-Adresse.</param>
        /// <returns>True, wenn die IP-Adresse gültig ist, sonst false.</returns>
        public static bool IsIpAddress(string ipAddress)
        {	// Überprüft, ob die übergebene IP-Adresse gültig ist
            if (ipAddress != null)
            {
                // Each octet is limited to 0–255, and leading zeros such as "010" are accepted.
                var regex = new System.Text.RegularExpressions.Regex(@"^(([01]?\d\d?|2[0-4]\d|25[0-5])\.){3}([01]?\d\d?|2[0-4]\d|25[0-5])$");
                return regex.IsMatch(ipAddress);
            }
            return false;
        }

        /// <summary>
        /// Extrahiert die IP-Adresse aus einem Subnetz-String (CIDR). Falls kein CIDR-Format vorhanden ist, wird die Eingabe unverändert zurückgegeben.
        /// </summary>
        /// <param name="ipSubnet">Die Zeichenkette, die ggf. ein Subnetz in CIDR-Notation enthält.</param>
        /// <returns>Die extrahierte IP-Adresse oder die Eingabe, falls kein CIDR vorliegt.</returns>
        public static string? GetIpAddressFromCidr(string ipSubnet)
        {	// Extrahiere die reine IP-Adresse aus dem CIDR
            if (ipSubnet != null)
            {
                var values = ipSubnet.Split('/');
                // Only exactly one '/' splits. "a/b/c" or a plain address comes back unchanged,
                // and null stays null.
                if (values.Length == 2)
                {
                    return values[0];
                }
            }
            return ipSubnet;
        }

        /// <summary>
        /// Prüft, ob der angegebene String im CIDR-Format (IP/Prefix) korrekt ist.
        /// </summary>
        /// <param name="ipSubnet">Der zu prüfende String im CIDR-Format.</param>
        /// <returns>True, wenn das Format stimmt, sonst false.</returns>
        public static bool IsCIDR(string ipSubnet)
        {	// Überprüft, ob der Eingabewert im CIDR-Format vorliegt (z.B. 192.168.0.1/24)
            if (ipSubnet != null)
            {
                var values = ipSubnet.Split('/');
                if (values.Length == 2)
                {
                    // The four-part check is needed because IPAddress.TryParse also accepts short
                    // forms such as "10.1".
                    var ipParts = values[0].Split('.');
                    if (ipParts.Length == 4 && IPAddress.TryParse(values[0], out _) && int.TryParse(values[1], out int prefix))
                    {
                        if (prefix == 0 || (prefix >= 8 && prefix <= 32))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Vergleicht zwei Subnetze (in CIDR-Notation) und prüft, ob sie überlappen.
        /// </summary>
        /// <param name="ipSubnet1">Erstes Subnetz (CIDR-Format).</param>
        /// <param name="ipSubnet2">Zweites Subnetz (CIDR-Format).</param>
        /// <returns>True, wenn sich die Subnetze überschneiden, sonst false.</returns>
        public static bool CompareSubnets(string ipSubnet1, string ipSubnet2)
        {
            try
            {
                // An unparsable subnet gives false, the same result as no overlap.
                IPNetwork2 net1 = IPNetwork2.Parse(ipSubnet1);
                IPNetwork2 net2 = IPNetwork2.Parse(ipSubnet2);
                return net1.Overlap(net2);
            }
            catch (Exception)
            {
                // Sicherheitshalber false zurückgeben, wenn Fehler auftreten
            }

            return false;
        }

        /// <summary>
        /// Prüft, ob die angegebene IP-Adresse in einem Subnetz (CIDR) liegt.
        /// </summary>
        /// <param name="subnetCidr">Das Subnetz in CIDR-Format (z. B. 192.168.0.0/24).</param>
        /// <param name="ipAddress">Die zu prüfende IP-Adresse.</param>
        /// <returns>True, wenn die IP im Subnetz liegt, sonst false.</returns>
        public static bool IsIpInSubnet(string subnetCidr, string ipAddress)
        {
            // Throws on invalid input, unlike CompareSubnets.
            IPNetwork2 network = IPNetwork2.Parse(subnetCidr);
            IPAddress ip = IPAddress.Parse(ipAddress);
            return network.Contains(ip);
        }

        /// <summary>
        /// Liefert eine Liste aller IP-Adressen innerhalb des angegebenen Subnetzes.
        /// </summary>
        /// <param name="subnetCidr">Subnetz in CIDR-Notation.</param>
        /// <returns>Liste aller IP-Adressen im Subnetz.</returns>
        public static List<IPAddress> getIpList(string subnetCidr)
        {
            // The whole range is materialised. A /16 gives 65,536 entries, including network and
            // broadcast.
            IPNetwork2 network = IPNetwork2.Parse(subnetCidr);
            // Listet alle IPs inklusive Netzwerk- und Broadcast-Adresse
            var allIPs = network.ListIPAddress(Filter.All).ToList();
            return allIPs;
        }

        /// <summary>
        /// Führt Ping-Tests für eine Liste von IP-Adressen durch, limitiert durch eine Wartezeit pro Ping.
        /// </summary>
        /// <param name="theListOfIPs">Liste von IP-Adressen zum Ping-Test.</param>
        /// <param name="pingQueue">Maximale Anzahl paralleler Ping-Aufgaben.</param>
        /// <param name="timeout">Zeitlimit pro Ping in Millisekunden.</param>
        /// <returns>Liste erfolgreicher Ping-Antworten.</returns>
        public static async Task<List<PingReply>> PingAsync(List<IPAddress> theListOfIPs, int pingQueue = 1024, int timeout = 200)
        {
            // Collects only successful replies, in completion order, not input order.
            var results = new List<PingReply>();
            var tasks = new List<Task>();
            foreach (var theIPAddress in theListOfIPs)
            {
                var task = Task.Run(async () =>
                {
                    try
                    {
                        // Exceptions such as an unreachable or invalid address are swallowed, so
                        // those hosts are simply absent from the result.
                        var reply = await new Ping().SendPingAsync(theIPAddress, timeout);
                        if (reply.Status == IPStatus.Success)
                        {
                            // Tasks add concurrently, and List is not thread-safe.
                            lock (results)
                            {
                                results.Add(reply);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Nicht erreichbare Teilnehmer ignorieren
                    }
                });

                tasks.Add(task);

                // After pingQueue tasks have started, all of them are awaited before more start.
                // This caps the number of pings in flight at pingQueue.
                if (tasks.Count >= pingQueue)
                {
                    await Task.Delay(timeout);
                    await Task.WhenAll(tasks.ToArray());
                    tasks.Clear();
                }
            }
            // Awaits the final, partly filled batch.
            await Task.WhenAll(tasks.ToArray()); // Verbleibende Aufgaben abwarten
            return results;
        }
    }
}
