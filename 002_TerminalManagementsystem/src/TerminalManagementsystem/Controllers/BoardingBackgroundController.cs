/*
 * Runs a periodic background job that discovers card terminals and keeps their Boarding records,
 * managed Kartenterminal rows, WireGuard peer assignments and per-subnet statistics in step with
 * what it finds. ExecuteAsync ticks once a second, renews the shared TMSContext and calls DoWork
 * whenever the BoardingInterval parameter has elapsed. DoWork reads its settings and runs one of
 * two paths: NetzwerkBoarding pings every address of each active subnet and listens for UDP
 * discovery replies, while KonnektorBoarding works from the terminal list stored for the
 * Konnektor. Both paths probe each terminal's API through ProofAccessAndLicence, create or update
 * Boarding rows, mirror changes through UpdateKartenterminal, recheck missed entries in
 * UpdateBoardingNotInList and store statistics. All methods share the single _dbcontext field and
 * must run one after another, and CleanUpKartenterminalsAsync runs last.
 */
using LizenzServer.Data;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.WireGuard;

namespace TerminalManagementsystem.Controllers;
/// <summary>
/// Registered as a BackgroundService, so the host calls ExecuteAsync once at startup, and the loop
/// there drives all other methods until shutdown.
/// </summary>
public class BoardingBackgroundController : BackgroundService
{
    /// <summary>
	/// Complete constructor injection:
	/// - operational request to database & KONNEKTOR context passed via constructor Dependency Injection
	/// - singleton configuration passed also via constructor Dependency Injection
	/// </summary>
	private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Replaced by a context from a fresh scope before every DoWork run and on each reload while
    /// boarding is paused. Every helper reads the field at call time, so no helper should keep its
    /// own reference to it across runs.
    /// </summary>
    private TMSContext _dbcontext;
    private Microsoft.Extensions.Configuration.IConfiguration _configuration;
    /// <summary>
    /// Initial count 1, so only one caller at a time runs the UDP discovery phase of
    /// NetzwerkBoarding (tryBoardingKT), which opens and closes the shared CTBroadcasting port.
    /// </summary>
    private SemaphoreSlim _semaphoreUDP;
    public BoardingBackgroundController(IServiceScopeFactory serviceScopeFactory, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        _serviceScopeFactory = serviceScopeFactory;
        this._configuration = configuration;
        // This first context only serves the initial getInterval call in ExecuteAsync; it is
        // swapped for a new one before the first DoWork.
        _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
        _semaphoreUDP = new SemaphoreSlim(1);
    }

    /// <summary>
    /// Relevant for Network- and Konnektorboarding
    /// </summary>
    /// <param name="IpAddress"></param>
    /// <param name="myIpAddress"></param>
    /// <param name="myPort"></param>
    /// <param name="kttcpport"></param>
    /// <param name="udptimeout"></param>
    /// <returns></returns>
    private CardterminalBCResponse SendAndReceiveUniCast(string IpAddress, IPAddress myIpAddress, int myPort, int kttcpport, int udptimeout)
    {
        // A complete open, send, receive and close cycle on CTBroadcasting for a single terminal.
        // Callers use only whether the result is null, treating null as no discovery reply within
        // udptimeout.
        CTBroadcasting.Open(myPort);
        var KtBCResponse = CTBroadcasting.SendAndReceiveUniCast(myIpAddress, myPort, IpAddress, kttcpport, udptimeout);
        CTBroadcasting.Close();
        return KtBCResponse;
    }
    /// <summary>
    /// Relevant for Network- and Konnektorboarding
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <returns></returns>
    private async Task<Subnet?> getSubnet(string ipAddress)
    {
        // Loads every subnet and tests membership in memory with Network.IsIpInSubnet. The first
        // CIDR that contains the address wins, so with overlapping subnets the result depends on
        // the order the rows come back. Null means the address lies in no configured subnet.
        List<Subnet> subnets = await _dbcontext.Subnet.ToListAsync();
        Subnet? subnet = subnets
                            .Where(s => Network.IsIpInSubnet(s.CIDR, ipAddress))
                            .FirstOrDefault();
        return subnet;
    }
    /// <summary>
    /// Relevant for Konnektorboarding
    /// </summary>
    /// <param name="kt"></param>
    /// <param name="online"></param>
    /// <param name="spanTimeForReachability"></param>
    /// <returns></returns>
    private Kartenterminal SetErreichbarkeit(Kartenterminal kt, bool online, int spanTimeForReachability = 180)
    {
        // Counts online and offline observations inside a window that starts at
        // ErreichbarkeitStartzeit. If that start lies spanTimeForReachability days or more in the
        // past, the window restarts now with only the current observation. Example: span 180 and a
        // start 200 days ago with online true gives Erreichbar 1 and NichtErreichbar 0.
        if (DateTime.Compare(kt.ErreichbarkeitStartzeit, DateTime.Now.AddDays(-spanTimeForReachability)) <= 0)
        {
            kt.ErreichbarkeitStartzeit = DateTime.Now;
            kt.Erreichbar = online ? 1 : 0;
            kt.NichtErreichbar = !online ? 1 : 0;
        }
        else
        {
            if (online)
            {
                // Guards against int overflow: once a counter sits at Int32.MaxValue, the window
                // restarts and both counters are reset instead of incremented past the limit.
                if (kt.Erreichbar == Int32.MaxValue)
                {
                    kt.ErreichbarkeitStartzeit = DateTime.Now;
                    kt.Erreichbar = 1;
                    kt.NichtErreichbar = 0;
                }
                else
                {
                    kt.Erreichbar++;
                }
            }
            else
            {
                if (kt.NichtErreichbar == Int32.MaxValue)
                {
                    kt.ErreichbarkeitStartzeit = DateTime.Now;
                    kt.Erreichbar = 0;
                    kt.NichtErreichbar = 1;
                }
                else
                {
                    kt.NichtErreichbar++;
                }
            }
        }
        // The same instance is returned after being modified; the caller still has to Update and
        // save it.
        return kt;
    }
    /// <summary>
    /// Relevant for Network- and Konnektorboarding
    /// </summary>
    /// <param name="boarding"></param>
    /// <returns></returns>
    private async Task SetWireguardId(Boarding boarding)
    {
        string ipCIDR = "Address = " + boarding.IpAdresse;
        var wg = await _dbcontext.WireGuardKartenterminal
            .Where(c => c.RawConfigContent.Contains(ipCIDR))
            .FirstOrDefaultAsync();
        if (wg != null)
        {
            // This runs only when the peer changes. The boarding is switched to the found peer,
            // that peer is marked taken, and the previously linked peer, if any, is released so it
            // can be assigned elsewhere. All three changes are saved together.
            if (boarding.WireguardKartenterminalId != wg.WireGuardKartenterminalId)
            {
                var wgid = boarding.WireguardKartenterminalId;
                boarding.WireguardKartenterminalId = wg.WireGuardKartenterminalId;
                wg.Taken = true;
                _dbcontext.WireGuardKartenterminal.Update(wg);
                _dbcontext.Boarding.Update(boarding);
                if (wgid != null)
                {
                    var oldwg = _dbcontext.WireGuardKartenterminal.Where(c => c.WireGuardKartenterminalId == wgid).FirstOrDefault();
                    if (oldwg != null)
                    {
                        oldwg.Taken = false;
                        _dbcontext.WireGuardKartenterminal.Update(oldwg);
                    }
                }
                await _dbcontext.SaveChangesAsync();
                Serilog.Log.Information("BoardingBackGroundController => KT mit WG-Konfiguration über das Boarding gefunden: " + boarding.SICCTName + ", " + boarding.IpAdresse);
            }
            // Also covers a boarding already linked to this peer whose Taken flag was cleared
            // elsewhere. This change is persisted by the final SaveChangesAsync below.
            if (wg.Taken == false)
            {
                wg.Taken = true;
                _dbcontext.WireGuardKartenterminal.Update(wg);
                Serilog.Log.Information($"BoardingBackGroundController => WG-Konfiguration {wg.Name} ist belegt: {boarding.SICCTName}, {boarding.IpAdresse}");
            }
            var wgconfig = await _dbcontext.WireguardConfiguration
                .Where(w => w.WireguardConfigurationId == wg.WireguardConfigurationId)
                .FirstOrDefaultAsync();
            if (wgconfig != null)
            {
                // ActivStatusSince is set only once, when the first boarding uses a peer of this
                // configuration, and is kept after that.
                if (wgconfig.ActivStatusSince == null)
                {
                    wgconfig.ActivStatusSince = DateTime.Now;
                    _dbcontext.WireguardConfiguration.Update(wgconfig);
                }
            }
            await _dbcontext.SaveChangesAsync();
        }
    }
    /// <summary>
    /// Relevant for Konnektorboarding
    /// </summary>
    /// <param name="ktip"></param>
    /// <returns></returns>
    private async Task<string?> getOwnAddress(string ktip)
    {
        string? ownip = null;
        string ipCIDR = "Address = " + ktip;
        var wgkt = await _dbcontext.WireGuardKartenterminal
            .Where(c => c.RawConfigContent.Contains(ipCIDR))
            .FirstOrDefaultAsync();
        if (wgkt != null)
        {
            var wgconfig = await _dbcontext.WireguardConfiguration
                .Where(wg => wg.WireguardConfigurationId == wgkt.WireguardConfigurationId)
                .FirstOrDefaultAsync();
            // Null when no configuration row matches the peer's WireguardConfigurationId.
            ownip = wgconfig?.Details.Address.Replace("/32", "");
        }
        else
        {
            ownip = Network.GetOwnIpAddressDirect().Item1;
        }
        return ownip;
    }
    /// <summary>
    /// Relevant for Konnektorsboarding
    /// </summary>
    /// <param name="boarding"></param>
    /// <param name="firstconnected"></param>
    /// <param name="firstnotconnected"></param>
    /// <param name="firstonline"></param>
    /// <param name="firstnotonline"></param>
    /// <param name="spanTimeForReachability"></param>
    /// <returns></returns>
    private async Task<Kartenterminal?> UpdateKartenterminal(Boarding boarding, bool firstconnected, bool firstnotconnected, bool firstonline, bool firstnotonline, int spanTimeForReachability)
    {
        // Acts only on terminals already imported into management, meaning a Kartenterminal row
        // with this BoardingId exists; otherwise nothing is written and null is returned. Callers
        // pass transition flags that they computed before overwriting the boarding's timestamps.
        var kartenterminalVerwaltet = await _dbcontext.Kartenterminal.Where(kt => kt.BoardingId == boarding.BoardingId).FirstOrDefaultAsync();
        if (kartenterminalVerwaltet is not null)
        {
            // change protocol
            KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_dbcontext);
            // Transitions of connection and online state are written as protocol entries. Within
            // each pair at most one message is written, and the "first" flag takes precedence.
            if (firstconnected)
            {
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Kartenterminal mit Konnektor " + (boarding.Konnektor != null ? boarding.Konnektor : "") + " verbunden.");
            }
            else if (firstnotconnected)
            {
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Kartenterminal hat die Verbindung mit Konnektor " + (boarding.Konnektor != null ? boarding.Konnektor : "") + " verloren.");
            }
            if (firstonline)
            {
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Kartenterminal online");
            }
            else if (firstnotonline)
            {
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Kartenterminal offline");
            }
            // Each field that differs from the boarding is copied over and logged by name only.
            // The protocol therefore records which field changed, but not its old or new value.
            if (kartenterminalVerwaltet.SICCTName != boarding.SICCTName)
            {
                kartenterminalVerwaltet.SICCTName = boarding.SICCTName;
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "SICCT-Name geändert");
            }
            if (kartenterminalVerwaltet.IpAdresse != boarding.IpAdresse)
            {
                kartenterminalVerwaltet.IpAdresse = boarding.IpAdresse;
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "IP-Adresse geändert");
            }
            if (kartenterminalVerwaltet.MacAdresse != boarding.MacAdresse)
            {
                kartenterminalVerwaltet.MacAdresse = boarding.MacAdresse;
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "MAC-Adresse geändert");
            }
            if (kartenterminalVerwaltet.ActiveInterface != boarding.ActiveInterface)
            {
                kartenterminalVerwaltet.ActiveInterface = boarding.ActiveInterface;
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Aktives Interface geändert");
            }
            if (kartenterminalVerwaltet.Version != boarding.Version)
            {
                kartenterminalVerwaltet.Version = boarding.Version;
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Version geändert");
            }
            if (kartenterminalVerwaltet.Passwort != boarding.Passwort)
            {
                kartenterminalVerwaltet.Passwort = boarding.Passwort;
                await protokoll.Schreibe(kartenterminalVerwaltet.KartenterminalId, "BoardingBackgroundController", "Passwort geändert");
            }
            // Online means FirstOnline is later than FirstNotOnline; a tie, including two sentinel
            // values, counts as offline. The reachability counters change on every call, so each
            // boarding pass adds exactly one observation for an imported terminal.
            kartenterminalVerwaltet = SetErreichbarkeit(kartenterminalVerwaltet, DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0, spanTimeForReachability);
            _dbcontext.Kartenterminal.Update(kartenterminalVerwaltet);
            await _dbcontext.SaveChangesAsync();
        }
        return kartenterminalVerwaltet;
    }
    /// <summary>
    /// Relevant for Networkboarding
    /// </summary>
    /// <param name="standardUser"></param>
    /// <param name="standardPin"></param>
    /// <param name="pingtimeout"></param>
    /// <param name="myPort"></param>
    /// <param name="kttcpport"></param>
    /// <param name="udptimeout"></param>
    /// <param name="apitimeout"></param>
    /// <param name="AnzStatistik"></param>
    /// <param name="spanTimeForReachability"></param>
    /// <returns></returns>
    private async Task<List<(string mac, string ip)>> NetzwerkBoarding(string standardUser, string standardPin, int pingtimeout, int myPort, int kttcpport, int udptimeout, int apitimeout, int AnzStatistik, int spanTimeForReachability)
    {
        // Collects MacAdresse and IpAdresse of every terminal found in this pass;
        // UpdateBoardingNotInList uses the pairs to tell which boardings of a subnet were missed.
        // Any exception in the subnet loop ends the whole pass, is logged below, and the list
        // built so far is returned.
        List<(string mac, string ip)> FoundCTlist = new List<(string mac, string ip)>();
        try
        {
            int queueUnicasts = 10;
            var SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext,
                "QueueSizeUnicastsInBoarding", queueUnicasts.ToString(), queueUnicasts.ToString());
            // Sets the batch size for concurrent UDP unicasts. Non-numeric text or values outside
            // 1..1024 keep the default 10, so "2000" stays 10.
            if (int.TryParse(SParam, out var intValUnicasts) && intValUnicasts > 0 && intValUnicasts <= 1024)
            {
                queueUnicasts = intValUnicasts;
            }
            int queuePings = 1024;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext,
                "QueueSizePingsInBoarding", queuePings.ToString(), queuePings.ToString());
            // Sets the concurrency value passed to Network.PingAsync, with the same 1..1024 rule
            // and a default of 1024.
            if (int.TryParse(SParam, out var intValPings) && intValPings > 0 && intValPings <= 1024)
            {
                queuePings = intValPings;
            }
            var (aktprobelegt, gesamtprobelegt) = await JWTLizenz.PackageLicenseParameter(this._configuration, this._dbcontext, "Freies Kartenterminal");
            // A non-zero total for the free-terminal license package makes every terminal with
            // accepted credentials count as licensed in ProofAccessAndLicence.
            bool freeLicence = gesamtprobelegt > 0;

            List<Subnet> subnets = await _dbcontext.Subnet.ToListAsync();
            if (subnets.Count > 0)
            {
                // Subnets are handled one after another in IP order via IPComparer, so UDP
                // discovery never overlaps between subnets within one pass.
                foreach (Subnet subnet in subnets
                                                .OrderBy(s => s.CIDR, new IPComparer()))
                {
                    if (subnet.Active)
                    {
                        /// get all Ipaddresses from subnet
                        List<IPAddress> adressraum = Network.getIpList(subnet.CIDR);
                        // One statistics record is kept per subnet and pass. AnzNetzAdressen is
                        // the full address count of the CIDR, not the number of live hosts.
                        BoardingStatistik boardingStatistik = new BoardingStatistik()
                        {
                            SubnetId = subnet.SubnetId,
                            BoardingTimestamp = DateTime.Now,
                            AnzNetzAdressen = adressraum.Count
                        };
                        // The stopwatch covers pinging, discovery and updating of found terminals.
                        // UpdateBoardingNotInList runs after it is stopped, so its time is not
                        // counted.
                        Stopwatch timer = new Stopwatch();
                        timer.Start();
                        if (adressraum.Count > 0)
                        {
                            IPAddress myIpAddress;
                            // Without a configured OwnIpAddress, the local address is chosen from
                            // the subnet's address list by Network.GetOwnIpAddress. A configured
                            // value must be valid IP text, otherwise IPAddress.Parse throws and
                            // the pass ends in the outer catch.
                            if (subnet.OwnIpAddress == null)
                            {
                                myIpAddress = Network.GetOwnIpAddress(adressraum);
                            }
                            else
                            {
                                myIpAddress = IPAddress.Parse(subnet.OwnIpAddress);
                            }
                            /// try to ping all
                            List<System.Net.NetworkInformation.PingReply> ReplyList = await Network.PingAsync(adressraum, queuePings, pingtimeout);
                            // AnzPings counts the replies returned by PingAsync, and only their
                            // addresses take part in the discovery that follows.
                            boardingStatistik.AnzPings += ReplyList.Count;
                            /// if ping succesed,
                            /// wait for dedicated time (timeout parameter)
                            /// and listen to udp boarding
                            /// filter broadcast response ip to list
                            /// 
                            /// only one in time!
                            await _semaphoreUDP.WaitAsync();
                            // Starts empty, so a failing discovery yields no responses. The
                            // exception is logged, the semaphore is released in finally, and the
                            // subnet still goes on to the not-found check and statistics.
                            List<CardterminalBCResponse> ctResponses = new List<CardterminalBCResponse>();
                            try
                            {
                                ctResponses = await tryBoardingKT(ReplyList, queueUnicasts, myIpAddress, myPort, kttcpport, subnet, udptimeout, apitimeout);
                            }
                            catch (Exception exception)
                            {
                                Serilog.Log.Error("BoardingBackgroundController => " + exception.Message);
                            }
                            finally
                            {
                                _semaphoreUDP.Release();
                            }

                            /// for better performance
                            List<string> foundIpAddresses = new List<string>();

                            /// loop all answeres from udp boarding
                            foreach (var ctResponse in ctResponses)
                            {
                                // Keeps only responses from addresses that answered this subnet's
                                // ping, and handles each IP once even when it sent several
                                // replies.
                                if (ReplyList
                                        .Select(r => r.Address.ToString())
                                        .ToList()
                                        .Contains(ctResponse.ipAddress)
                                    && !foundIpAddresses.Contains(ctResponse.ipAddress)
                                )
                                {
                                    foundIpAddresses.Add(ctResponse.ipAddress);
                                    bool licenced = false;
                                    string? serialNumber = null;
                                    string? macAdresse = null;
                                    string? devicename = null;
                                    string? pin = null;
                                    string? activeInterface = null;
                                    string? hersteller = null;
                                    string? version = null;
                                    // MAC comparison here ignores case. The
                                    // KonnektorKartenterminal row kkt, if present, supplies the
                                    // connection state and the Konnektor name.
                                    var kkt = await _dbcontext.KonnektorKartenterminal
                                        .Include(kt => kt.KonnektorKontext)
                                        .Include(kt => kt.KonnektorKontext.Konnektor)
                                        .Where(kt => kt.MACAddress.ToUpper() == ctResponse.macAddress.ToUpper())
                                        .FirstOrDefaultAsync();
                                    // The boarding is matched on either the discovery MAC
                                    // (NetworkMacAdresse) or the MAC reported by the device API
                                    // (MacAdresse), so it is still found when the two differ.
                                    Boarding? boarding = await _dbcontext.Boarding
                                                                            .Where(b => b.NetworkMacAdresse.ToLower() == ctResponse.macAddress.ToLower() || b.MacAdresse.ToLower() == ctResponse.macAddress.ToLower())
                                                                            .FirstOrDefaultAsync();
                                    if (boarding != null)
                                    {
                                        /// status connected
                                        bool firstconnected = (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) <= 0) && (kkt != null && kkt.Connected);
                                        // Each state is kept as a pair of timestamps, and the
                                        // later one wins. A transition flag is true only when the
                                        // stored state disagrees with what is observed now.
                                        // Example: FirstConnected 09:00, FirstNotConnected 10:00
                                        // and kkt.Connected makes firstconnected true, so
                                        // FirstConnected becomes now. A missing Konnektor row
                                        // counts as not connected.
                                        bool firstnotconnected = (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) > 0) && ((kkt != null && !kkt.Connected) || kkt == null);
                                        /// status online
                                        bool firstonline = (DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) <= 0);

                                        /// save Ip
                                        boarding.IpAdresse = ctResponse.ipAddress;
                                        boarding.NetworkMacAdresse = ctResponse.macAddress.ToUpper();
                                        // Only the timestamp of a transition is moved, so the
                                        // start of an ongoing state is kept. A terminal that
                                        // answered discovery is online, so FirstNotOnline is not
                                        // touched here.
                                        boarding.FirstOnline = firstonline ? DateTime.Now : boarding.FirstOnline;
                                        boarding.FirstConnected = firstconnected ? DateTime.Now : boarding.FirstConnected;
                                        boarding.FirstNotConnected = firstnotconnected ? DateTime.Now : boarding.FirstNotConnected;
                                        // Without a Konnektor row, the literal "Unknown" is stored
                                        // as the name.
                                        boarding.Konnektor = kkt != null ? kkt.KonnektorKontext.Konnektor.Bezeichnung : "Unknown";
                                        boarding.SICCTName = ctResponse.sicctTerminalname;
                                        boarding.SubnetId = subnet.SubnetId;
                                        // A response counts as UDP-boarded when it carries a
                                        // protocol version. Entries built by the API fallback in
                                        // tryBoardingKT do not set protocollVersion.
                                        boarding.BoardedByUdp = (ctResponse.protocollVersion != null);


                                        if (boarding.BoardedByUdp)
                                        {
                                            boardingStatistik.AnzUdps++;
                                        }

                                        // The API is probed only with a stored password. Passwort
                                        // is cleared after a rejected login, so such terminals are
                                        // not probed again and are updated from discovery data
                                        // alone.
                                        if (boarding.Passwort != null)
                                        {
                                            //check Attributes
                                            var result = await ProofAccessAndLicence(boarding.IpAdresse, boarding.SICCTName, boarding.MacAdresse, boarding.Benutzer, boarding.Passwort, apitimeout, freeLicence);
                                            serialNumber = result.serialNumber;
                                            macAdresse = result.macAdresse;
                                            devicename = result.devicename;
                                            licenced = result.licensed;
                                            pin = result.pin;
                                            activeInterface = result.activeInterface;
                                            version = result.version;
                                            hersteller = result.hersteller;
                                            // ProofAccessAndLicence returns the password on an
                                            // accepted login, "false" on a refused login, and null
                                            // when the call failed for another reason. The first
                                            // case overwrites the device attributes, the second
                                            // drops the stored password, and the third leaves
                                            // everything unchanged.
                                            if (pin != null && pin != "false")
                                            {
                                                boarding.licensed = licenced;
                                                boarding.SerialNumber = serialNumber;
                                                boarding.ActiveInterface = activeInterface;
                                                boarding.MacAdresse = macAdresse;
                                                boarding.SICCTName = devicename;
                                                boarding.Version = version;
                                            }
                                            else if (pin == "false")
                                            {
                                                boarding.Passwort = null;
                                            }
                                            // The manufacturer is filled when empty, and an
                                            // unknown manufacturer is replaced by a detected
                                            // value. A known manufacturer is never overwritten.
                                            boarding.Hersteller = ((boarding.Hersteller == null || (boarding.Hersteller == MACAddress.getProviderUnknown() && hersteller != null) ? hersteller : boarding.Hersteller));
                                        }
                                        // An entry stays imported only while it is licensed.
                                        // Losing the license clears AlreadyImported, and
                                        // CleanUpKartenterminalsAsync then removes its managed
                                        // Kartenterminal row at the end of the pass.
                                        boarding.AlreadyImported = boarding.AlreadyImported && boarding.licensed;
                                        _dbcontext.Boarding.Update(boarding);
                                        await _dbcontext.SaveChangesAsync();
                                        boardingStatistik.AnzKtsGef++;
                                        FoundCTlist.Add((boarding.MacAdresse, boarding.IpAdresse));
                                        // firstnotonline is passed as false because a terminal
                                        // that answered discovery is online. The call has an
                                        // effect only if the boarding has a managed Kartenterminal
                                        // row.
                                        await UpdateKartenterminal(boarding, firstconnected, firstnotconnected, firstonline, false, spanTimeForReachability);
                                        Serilog.Log.Information("BoardingBackgroundController => Kartenterminal " + boarding.SICCTName + " updated");
                                    }
                                    else
                                    {
                                        // No Boarding
                                        var result = await ProofAccessAndLicence(ctResponse.ipAddress, ctResponse.sicctTerminalname, ctResponse.macAddress, standardUser ?? "admin", subnet.StandardAdminPin ?? "12345678", apitimeout, freeLicence);
                                        serialNumber = result.serialNumber;
                                        macAdresse = result.macAdresse;
                                        devicename = result.devicename;
                                        licenced = result.licensed;
                                        pin = result.pin;
                                        activeInterface = result.activeInterface;
                                        version = result.version;
                                        hersteller = result.hersteller;
                                        // A terminal whose MAC changed is recognised by its serial
                                        // number. The serial is only known when the API accepted
                                        // the credentials; otherwise a new entry is created below.
                                        if (serialNumber != null)
                                        {
                                            boarding = await _dbcontext.Boarding.Where(b => b.SerialNumber == serialNumber).FirstOrDefaultAsync();
                                        }
                                        if (boarding != null)
                                        {
                                            // boarding found, update
                                            bool firstonline = (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) <= 0) && (kkt != null && kkt.Connected);
                                            bool firstnotconnected = (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) > 0) && ((kkt != null && !kkt.Connected) || kkt == null);
                                            bool firstconnected = (DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) <= 0);

                                            boarding.IpAdresse = ctResponse.ipAddress;
                                            boarding.MacAdresse = macAdresse.ToUpper();
                                            boarding.NetworkMacAdresse = ctResponse.macAddress.ToUpper();
                                            boarding.FirstOnline = firstconnected ? DateTime.Now : boarding.FirstOnline;
                                            boarding.FirstConnected = firstonline ? DateTime.Now : boarding.FirstConnected;
                                            boarding.FirstNotConnected = firstnotconnected ? DateTime.Now : boarding.FirstNotConnected;
                                            boarding.Konnektor = kkt != null ? kkt.KonnektorKontext.Konnektor.Bezeichnung : "Unknown";
                                            boarding.SICCTName = ctResponse.sicctTerminalname;
                                            // A refused login is stored as a null password, so the
                                            // terminal is not probed with it again. Otherwise the
                                            // probe's value is stored, which is null after a
                                            // failed call.
                                            boarding.Passwort = pin != "false" ? pin : null;
                                            // The license flag changes only on an accepted login.
                                            boarding.licensed = pin != "false" && pin != null ? licenced : boarding.licensed;
                                            boarding.ActiveInterface = activeInterface;
                                            boarding.SubnetId = subnet.SubnetId;
                                            boarding.BoardedByUdp = (ctResponse.protocollVersion != null);
                                            boarding.Hersteller = ((boarding.Hersteller == null || (boarding.Hersteller == MACAddress.getProviderUnknown() && hersteller != null) ? hersteller : boarding.Hersteller));
                                            boarding.Version = version;
                                            if (boarding.BoardedByUdp)
                                            {
                                                boardingStatistik.AnzUdps++;
                                            }
                                            _dbcontext.Boarding.Update(boarding);
                                            await _dbcontext.SaveChangesAsync();
                                            boardingStatistik.AnzKtsGef++;
                                            FoundCTlist.Add((boarding.MacAdresse, boarding.IpAdresse));
                                            await UpdateKartenterminal(boarding, firstonline, firstnotconnected, firstconnected, false, spanTimeForReachability);
                                            Serilog.Log.Information("BoardingBackgroundController => Kartenterminal " + boarding.SICCTName + " updated");
                                        }
                                        else
                                        {
                                            // no boarding found, add
                                            boarding = new Boarding()
                                            {
                                                IpAdresse = ctResponse.ipAddress,
                                                SerialNumber = serialNumber,
                                                FirstOnline = DateTime.Now,
                                                FirstNotOnline = System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                                                SICCTName = ctResponse.sicctTerminalname,
                                                SubnetId = subnet.SubnetId,
                                                MacAdresse = macAdresse.ToUpper(),
                                                NetworkMacAdresse = ctResponse.macAddress.ToUpper(),
                                                Hersteller = hersteller,
                                                Benutzer = standardUser,
                                                Passwort = pin != "false" ? pin : null,
                                                ActiveInterface = activeInterface,
                                                licensed = licenced,
                                                BoardedByUdp = (ctResponse.protocollVersion != null),
                                                Konnektor = kkt != null ? kkt.KonnektorKontext.Konnektor.Bezeichnung : "Unknown",
                                                FirstConnected = (kkt != null && kkt.Connected) ? DateTime.Now : System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                                                FirstNotConnected = (kkt != null && !kkt.Connected) ? DateTime.Now : System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                                                Version = version,
                                                AlreadyImported = false
                                            };
                                            // A new entry is not imported yet, so no
                                            // Kartenterminal update follows. SqlDateTime.MinValue
                                            // serves as the "never" timestamp and, being the
                                            // earliest value, loses every later-wins comparison.
                                            _dbcontext.Boarding.Add(boarding);
                                            await _dbcontext.SaveChangesAsync();
                                            if (boarding.BoardedByUdp)
                                            {
                                                boardingStatistik.AnzUdps++;
                                            }
                                            boardingStatistik.AnzKtsGef++;
                                            boardingStatistik.AnzKtsNeu++;
                                            FoundCTlist.Add((boarding.MacAdresse, boarding.IpAdresse));
                                            Serilog.Log.Information("BoardingBackgroundController => Kartenterminal " + boarding.SICCTName + " added");
                                        }
                                    }
                                    
                                    // Runs for every handled response, whether new or updated, so
                                    // the peer assignment follows IP changes found in this pass.
                                    await SetWireguardId(boarding);

                                    // reduce memory usage
                                    pin = null;
                                    activeInterface = null;
                                    hersteller = null;
                                    macAdresse = null;
                                    version = null;
                                }
                            }
                       }
                        // Timing stops before the not-found check, whose counts fill AnzKtsNGef
                        // and AnzKtsGel. The record is then stored under the per-subnet limit
                        // AnzStatistik. A subnet whose address list is empty still gets a record
                        // with zero counts.
                        timer.Stop();
                        boardingStatistik.BoardingDurationInMs = (int)timer.Elapsed.TotalMilliseconds;
                        (boardingStatistik.AnzKtsNGef, boardingStatistik.AnzKtsGel) = await UpdateBoardingNotInList(FoundCTlist, subnet.SubnetId, pingtimeout, myPort, kttcpport, udptimeout, apitimeout, spanTimeForReachability, freeLicence);
                        await insertBoardingStatistik(boardingStatistik, AnzStatistik);
                    }
                    else
                    {
                        //deactivated Subnet
                        List<Boarding> boarding = await _dbcontext.Boarding.Where(b => b.SubnetId == subnet.SubnetId).ToListAsync();
                        // For a deactivated subnet nothing is scanned. Every boarding in it that
                        // is recorded as online or connected is switched to offline and not
                        // connected as of now, and UDP boarding is cleared. No statistics record
                        // is written.
                        if (boarding.Any())
                        {
                            foreach (var kartenterminal in boarding)
                            {
                                if(DateTime.Compare(kartenterminal.FirstOnline, kartenterminal.FirstNotOnline) > 0)
                                {
                                    kartenterminal.FirstNotOnline = DateTime.Now;
                                }
                                if (DateTime.Compare(kartenterminal.FirstConnected, kartenterminal.FirstNotConnected) > 0)
                                {
                                    kartenterminal.FirstNotConnected = DateTime.Now;
                                }
                                kartenterminal.BoardedByUdp = false;
                                _dbcontext.Boarding.Update(kartenterminal);
                                await _dbcontext.SaveChangesAsync();
                                // All flags are false because the transition timestamps were set
                                // directly above, so no protocol entries are written. The managed
                                // row still gets one offline reachability observation.
                                await UpdateKartenterminal(kartenterminal, false, false, false, false, spanTimeForReachability);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // GetBaseException returns the innermost exception, so the log shows the root cause
            // rather than a wrapping exception.
            string exstring = ex.GetBaseException().Message;
            Serilog.Log.Error("BoardingBackgroundController => {Fehler}", exstring);
        }
        return FoundCTlist;
    }
    /// <summary>
    /// Relevant for Networkboarding
    /// </summary>
    /// <returns></returns>
    private async Task CleanUpKartenterminalsAsync()
    {
        // Try to find corresponding Boardingentries
        var kterminalToDelete = await _dbcontext.Kartenterminal
                                                     .Where(k => !_dbcontext.Boarding.Select(b => b.BoardingId).Contains(k.BoardingId))
                                                     .ToListAsync();
        // Removes managed Kartenterminal rows whose BoardingId has no Boarding left, for example
        // after UpdateBoardingNotInList deleted an entry. The Contains check is evaluated as a
        // subquery in the database.
        if (kterminalToDelete.Any())
        {
            _dbcontext.Kartenterminal.RemoveRange(kterminalToDelete);
            await _dbcontext.SaveChangesAsync();
        }

        // Remove Kartenterminals of Boardingentries that are not imported
        var kterminalToDelete2 = await _dbcontext.Kartenterminal
                                    .Where(k =>
                                        _dbcontext.Boarding
                                            .Where(b => !b.AlreadyImported)
                                            .Select(b => b.BoardingId)
                                            .Contains(k.BoardingId)
                                    )
                                    .ToListAsync();
        // Removes managed rows of boardings marked as not imported, which includes entries that
        // lost their license in this pass. Rows deleted by the first query have no boarding, so
        // they cannot match this one.
        if (kterminalToDelete2.Any())
        {
            _dbcontext.Kartenterminal.RemoveRange(kterminalToDelete2);
            await _dbcontext.SaveChangesAsync();
        }
    }
    /// <summary>
    /// Relevant for Konnektorboarding
    /// </summary>
    /// <param name="standardUser"></param>
    /// <param name="standardPin"></param>
    /// <param name="pingtimeout"></param>
    /// <param name="myPort"></param>
    /// <param name="kttcpport"></param>
    /// <param name="udptimeout"></param>
    /// <param name="apitimeout"></param>
    /// <param name="AnzStatistik"></param>
    /// <param name="spanTimeForReachability"></param>
    /// <returns></returns>
    private async Task<List<(string mac, string ip)>> KonnektorBoarding(string standardUser, string standardPin, int pingtimeout, int myPort, int kttcpport, int udptimeout, int apitimeout, int AnzStatistik, int spanTimeForReachability)
    {
        // Works from the terminal list stored for the Konnektor instead of scanning address
        // ranges, and returns pairs in the same form as NetzwerkBoarding for the log in DoWork.
        List<(string mac, string ip)> FoundCTlist = new List<(string mac, string ip)>();

        // Statistics are gathered per subnet during the loop and written only afterwards, because
        // terminals of one subnet can appear anywhere in the list.
        List<BoardingStatistik> boardingStatistikListe = new List<BoardingStatistik>();
        // All boardings are loaded once up front and matched in memory. Entries created in this
        // pass are not added to this list.
        List<Boarding> boardingListe = await _dbcontext.Boarding.ToListAsync();

        var kartenterminals = await _dbcontext.KonnektorKartenterminal
                                                    .Include(kt => kt.KonnektorKontext).Include(k => k.KonnektorKontext.Konnektor)
                                                    .ToListAsync();
        // With no Konnektor terminals the method returns at once, skipping statistics and the
        // not-found check for every subnet.
        if (kartenterminals.Count == 0)
        {
            return FoundCTlist;
        }
        List<KonnektorKartenterminalProduktInfo> produktInfos = await _dbcontext.KonnektorKartenterminalProduktInfo.ToListAsync();
        var (aktprobelegt, gesamtprobelegt) = await JWTLizenz.PackageLicenseParameter(this._configuration, this._dbcontext, "Freies Kartenterminal");
        bool freeLicence = gesamtprobelegt > 0;
        Stopwatch timer = new Stopwatch();
        timer.Start();
        // Each distinct MACAddress is handled once, with exact, case-sensitive grouping. Among
        // rows with that MAC a connected one is preferred, so a terminal listed under several
        // Konnektor contexts counts as connected if any of them reports it.
        foreach (var kartenterminal in
                                        kartenterminals
                                            .GroupBy(kt => kt.MACAddress)
                                            .Select(kt => kt.First()))
        {
            var kt = kartenterminals.Where(k => k.MACAddress == kartenterminal.MACAddress).Where(g => g.Connected).FirstOrDefault();
            if (kt == null)
                kt = kartenterminal;

            var produktInfo = produktInfos.Where(p => p.KonnektorKartenterminalId == kt.KonnektorKartenterminalId).FirstOrDefault();
            // Compares NetworkMacAdresse exactly against the uppercased MAC, which matches the
            // uppercase form that both boarding paths store.
            var boarding = boardingListe.Where(k => k.NetworkMacAdresse == kt.MACAddress.ToUpper()).FirstOrDefault();
            // The subnet is derived from the terminal's IP. A terminal in no configured subnet is
            // skipped entirely, with no boarding and no statistics.
            var subnet = await getSubnet(kt.IPAddress);
            bool newBoardingStatsistik = false;
            // Only terminals in an active subnet are pinged and probed. For an inactive subnet, an
            // existing boarding is just marked offline in the else branch below.
            if (subnet != null && subnet.Active)
            {
                var boardingStatistik = boardingStatistikListe.Where(b => b.SubnetId == subnet.SubnetId).FirstOrDefault();
                if (boardingStatistik == null)
                {
                    boardingStatistik = new BoardingStatistik()
                    {
                        SubnetId = subnet.SubnetId,
                        BoardingTimestamp = DateTime.Now,
                    };
                    newBoardingStatsistik = true;
                }
                // Ping
                string? hersteller = null;
                string? serialNumber = null;
                string? macAdresse = null;
                string? devicename = null;
                string? activeInterface = null;
                string? version = null;
                bool licensed = false;
                bool boardedByUdp = false;
                string? pin = null;
                var pingsender = new Ping();
                // A single ping sets isonline. Without a reply no UDP or API request is made, but
                // the boarding is still created or updated with the offline state.
                PingReply reply = await pingsender.SendPingAsync(IPAddress.Parse(kt.IPAddress), pingtimeout);
                bool isonline = (reply.Status == IPStatus.Success);
                if (isonline)
                {
                    boardingStatistik.AnzPings++;
                    var myIpAddress = subnet.OwnIpAddress;
                    if (myIpAddress == null)
                    {
                        var ip = await getOwnAddress(kt.IPAddress);
                        myIpAddress = ip;
                    }
                    // Unicast discovery uses the configured ports and timeout; only whether a
                    // reply arrived is used afterwards.
                    var ctUdpResponse = SendAndReceiveUniCast(kt.IPAddress, IPAddress.Parse(myIpAddress), myPort, kttcpport, udptimeout);
                    boardedByUdp = (ctUdpResponse != null);
                    if (boardedByUdp)
                    {
                        boardingStatistik.AnzUdps++;
                    }

                    // get attributes
                    var ctUser = standardUser;
                    // Known terminals use their stored credentials, and new ones use the standard
                    // user and PIN. A known terminal whose password was cleared after a refused
                    // login is not probed.
                    var ctPin = standardPin;
                    if (boarding != null)
                    {
                        ctUser = boarding.Benutzer;
                        ctPin = boarding.Passwort;
                    }
                    if (boarding == null || ctPin != null)
                    {
                        var result = await ProofAccessAndLicence(kt.IPAddress, kt.CardTerminalName, kt.MACAddress, ctUser, ctPin, apitimeout, freeLicence);
                        serialNumber = result.serialNumber;
                        macAdresse = result.macAdresse;
                        devicename = result.devicename;
                        licensed = result.licensed;
                        pin = result.pin;
                        activeInterface = result.activeInterface;
                        version = result.version;
                        hersteller = result.hersteller;
                    }
                }
                // Gaps are filled from the Konnektor's product info: a missing or unknown
                // manufacturer is derived from ProductVendorID, and a missing version is taken
                // from ProductVersion.
                if (produktInfo != null && produktInfo.ProductVendorID != null)
                {
                    if (hersteller == null || hersteller == MACAddress.getProviderUnknown())
                    {
                        hersteller = MACAddress.GetProviderFromId(produktInfo.ProductVendorID);
                    }
                    if (version == null)
                    {
                        version = produktInfo.ProductVersion;
                    }
                }
                // Remaining gaps fall back to what the Konnektor knows, so an offline or unprobed
                // terminal still gets a MAC and a name.
                if (macAdresse == null)
                {
                    macAdresse = kt.MACAddress.ToUpper();
                }
                if (devicename == null)
                {
                    devicename = kt.CardTerminalName;
                }
                if (activeInterface == null)
                {
                    // Without an API answer the interface is set to "ethernet" only when the
                    // manufacturer equals the one derived from the MAC; otherwise it stays null.
                    activeInterface = hersteller == MACAddress.GetProvider(kt.MACAddress) ? "ethernet" : null;
                }
                // A new boarding records both states from this single observation: the current
                // state gets now, and the opposite state gets SqlDateTime.MinValue. Example:
                // online but not connected gives FirstOnline now, FirstNotOnline min,
                // FirstConnected min and FirstNotConnected now.
                if (boarding == null)
                {
                    // Neues KT Boarding
                    Boarding boardingEntry = new Boarding()
                    {
                        SubnetId = subnet.SubnetId,
                        Konnektor = kt.KonnektorKontext.Konnektor.Bezeichnung,
                        SICCTName = devicename,
                        MacAdresse = macAdresse.ToUpper(),
                        NetworkMacAdresse = kt.MACAddress.ToUpper(),
                        IpAdresse = kt.IPAddress,
                        FirstConnected = kt.Connected ? DateTime.Now : System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                        FirstNotConnected = kt.Connected ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : DateTime.Now,
                        FirstOnline = isonline ? DateTime.Now : System.Data.SqlTypes.SqlDateTime.MinValue.Value,
                        FirstNotOnline = isonline ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : DateTime.Now,
                        Benutzer = standardUser,
                        Passwort = pin != "false" ? pin : null,
                        SerialNumber = serialNumber,
                        ActiveInterface = activeInterface,
                        AlreadyImported = false,
                        licensed = licensed,
                        BoardedByUdp = boardedByUdp,
                        Version = version,
                        Hersteller = hersteller
                    };
                    // Assigned so that SetWireguardId and FoundCTlist below work on the saved
                    // entry.
                    boarding = boardingEntry;
                    _dbcontext.Boarding.Add(boardingEntry);
                    await _dbcontext.SaveChangesAsync();
                    boardingStatistik.AnzKtsNeu++;
                    boardingStatistik.AnzKtsGef++;
                    Serilog.Log.Information("BoardingBackgroundController => Kartenterminal " + boardingEntry.SICCTName + " added");
                }
                else
                {
                    // KT exists
                    boarding.Konnektor = kt.KonnektorKontext.Konnektor.Bezeichnung;
                    // Values from the Konnektor overwrite the boarding on every pass. SerialNumber
                    // is only filled when still empty, and Version is only replaced by a non-null
                    // value.
                    boarding.SubnetId = subnet.SubnetId;
                    boarding.IpAdresse = kt.IPAddress;
                    boarding.NetworkMacAdresse = kt.MACAddress.ToUpper();
                    boarding.SICCTName = kt.CardTerminalName;
                    boarding.SerialNumber ??= serialNumber;
                    boarding.Version = version ?? boarding.Version;
                    // The probe result is handled in three ways, as in NetzwerkBoarding. An
                    // accepted login updates the license and device data, a refused login clears
                    // the stored password, and a failed call changes nothing.
                    if (pin != null && pin != "false")
                    {
                        boarding.licensed = licensed;
                        boarding.SerialNumber = serialNumber ?? boarding.SerialNumber;
                        boarding.ActiveInterface = activeInterface ?? boarding.ActiveInterface;
                        boarding.MacAdresse = macAdresse ?? boarding.MacAdresse;
                    }
                    else if (pin == "false")
                    {
                        boarding.Passwort = null;
                    }
                    /// update konnektor connected status
                    bool firstconnected = (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) <= 0) && kt.Connected;
                    // Both directions of each transition are computed here. Example: a boarding
                    // stored as online whose ping now fails gets firstnotonline, and
                    // FirstNotOnline becomes now.
                    bool firstnotconnected = (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) > 0) && !kt.Connected;
                    boarding.FirstConnected = firstconnected ? DateTime.Now : boarding.FirstConnected;
                    boarding.FirstNotConnected = firstnotconnected ? DateTime.Now : boarding.FirstNotConnected;
                    /// update Ping Online Status 
                    bool firstonline = (DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) <= 0) && isonline;
                    bool firstnotonline = (DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0) && !isonline;
                    boarding.FirstOnline = firstonline ? DateTime.Now : boarding.FirstOnline;
                    boarding.FirstNotOnline = firstnotonline ? DateTime.Now : boarding.FirstNotOnline;
                    boarding.BoardedByUdp = boardedByUdp;
                    // As in NetzwerkBoarding, an unlicensed boarding loses its imported flag, and
                    // the cleanup at the end of DoWork removes its managed row.
                    boarding.AlreadyImported = boarding.AlreadyImported && boarding.licensed;
                    _dbcontext.Boarding.Update(boarding);
                    await _dbcontext.SaveChangesAsync();
                    boardingStatistik.AnzKtsGef++;

                    // The four flags let UpdateKartenterminal write a protocol entry for each
                    // change of connection or online state.
                    await UpdateKartenterminal(boarding, firstconnected, firstnotconnected, firstonline, firstnotonline, spanTimeForReachability);
                    Serilog.Log.Information("BoardingBackgroundController => Kartenterminal " + boarding.SICCTName + " updated");
                }
                // Wireguard
                await SetWireguardId(boarding);
                // Added even when the ping failed, so UpdateBoardingNotInList skips this terminal.
                // AnzNetzAdressen counts terminals handled in the subnet, not addresses in its
                // CIDR.
                FoundCTlist.Add((boarding.MacAdresse, boarding.IpAdresse));
                boardingStatistik.AnzNetzAdressen++;
                // The record is listed only when first created, so later terminals of the same
                // subnet update the same instance.
                if (newBoardingStatsistik)
                {
                    boardingStatistikListe.Add(boardingStatistik);
                }
                // reduce memory usage
                hersteller = null;
                serialNumber = null;
                macAdresse = null;
                devicename = null;
                activeInterface = null;
                version = null;
                pin = null;
            }
            else if(subnet != null && boarding != null)
            {
                // The subnet is known but inactive: an existing boarding is switched to offline
                // and not connected unless it already is, without pinging it.
                if (DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0)
                {
                    boarding.FirstNotOnline = DateTime.Now;
                }
                if (DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) > 0)
                {
                    boarding.FirstNotConnected = DateTime.Now;
                }
                boarding.BoardedByUdp = false;
                _dbcontext.Boarding.UpdateRange(boarding);
                await _dbcontext.SaveChangesAsync();
                await UpdateKartenterminal(boarding, false, false, false, false, spanTimeForReachability);
            }
        }
        timer.Stop();
        // Only subnets with at least one handled terminal get the not-found check and a statistics
        // record. BoardingDurationInMs is the time of the whole pass and is the same value for
        // every subnet.
        foreach (var boardingStatistik in boardingStatistikListe)
        {
            (boardingStatistik.AnzKtsNGef, boardingStatistik.AnzKtsGel) = await UpdateBoardingNotInList(FoundCTlist, boardingStatistik.SubnetId, pingtimeout, myPort, kttcpport, udptimeout, apitimeout, spanTimeForReachability, freeLicence);
            boardingStatistik.BoardingDurationInMs = (int)timer.Elapsed.TotalMilliseconds;
            await insertBoardingStatistik(boardingStatistik, AnzStatistik);
        }
        return FoundCTlist;
    }
    /// <summary>
    /// Relevant for Networkboarding and Konnektorboarding
    /// </summary>
    /// <param name="CTListFound"></param>
    /// <param name="subnetid"></param>
    /// <param name="pingTimeout"></param>
    /// <param name="myPort"></param>
    /// <param name="kttcpport"></param>
    /// <param name="udptimeout"></param>
    /// <param name="apitimeout"></param>
    /// <param name="spanTimeForReachability"></param>
    /// <param name="freeLicence"></param>
    /// <returns></returns>
    private async Task<(int AnzKtsNGef, int AnzKtsGel)> UpdateBoardingNotInList(List<(string mac, string ip)> CTListFound, int subnetid, int pingTimeout, int myPort, int kttcpport, int udptimeout, int apitimeout, int spanTimeForReachability, bool freeLicence)
    {
        // Boardings of the subnet whose MacAdresse and IpAdresse pair is not in the found list are
        // rechecked one by one. The method returns how many were missed and how many were deleted
        // by the age rule.
        List<Boarding> boarding = await _dbcontext.Boarding
                                                        .Where(kt => kt.SubnetId == subnetid)
                                                        .ToListAsync();
        if (boarding.Count > 0)
        {
            boarding = boarding
                            .Where(kt => !CTListFound.Where(k => k.mac == kt.MacAdresse && k.ip == kt.IpAdresse).Any())
                            .ToList();
        }
        int AnzKtsGel = 0;
        // AnzKtsNGef is counted before rechecking, so it includes entries that are removed later
        // in this loop.
        int AnzKtsNGef = boarding.Count();
        if (AnzKtsNGef > 0)
        {
            /// delete after time
            int DaysNotOnline = 180;
            var SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext,
                "DeleteBoardingOfflineAfterDays", "180", "180");
            string strDaysNotOnline;
            strDaysNotOnline = SParam;
            // Retention is limited to 1..180 days, so "365" or "0" keeps 180.
            if (int.TryParse(strDaysNotOnline, out var intVal) && intVal > 0 && intVal <= 180)
            {
                DaysNotOnline = intVal;
            }
            foreach (Boarding kartenterminal in boarding)
            {
                CardterminalBCResponse? ctUdpResponse = null;
                bool isonline = false;
                try
                {
                    // Each entry gets a fresh ping. Any failure in this block, such as unparsable
                    // IP text, is logged, and the entry still goes through the state update below
                    // with isonline as it stood at that point.
                    var pingsender = new Ping();
                    PingReply reply = await pingsender.SendPingAsync(IPAddress.Parse(kartenterminal.IpAdresse), pingTimeout);
                    isonline = (reply.Status == IPStatus.Success);
                    if (isonline)
                    {
                        var subnet = await getSubnet(reply.Address.ToString());
                        if (subnet != null && subnet.Active)
                        {
                            var myIpAddress = subnet.OwnIpAddress;
                            if (myIpAddress == null)
                            {
                                var ip = await getOwnAddress(kartenterminal.IpAdresse);
                                myIpAddress = ip;
                            }
                            ctUdpResponse = SendAndReceiveUniCast(reply.Address.ToString(), IPAddress.Parse(myIpAddress), myPort, kttcpport, udptimeout);
                            // A reachable device without a UDP reply whose SerialNumber is shared
                            // by another boarding is handled as a duplicate: its WireGuard peer is
                            // released, and the boarding plus any managed row are removed. The
                            // loop then moves on without counting it in AnzKtsGel.
                            if(ctUdpResponse == null)
                            {
                                bool ch = await _dbcontext.Boarding
                                    .Where(b => b.BoardingId != kartenterminal.BoardingId)
                                    .Where(b => b.SerialNumber == kartenterminal.SerialNumber)
                                    .AnyAsync();
                                if (ch)
                                {
                                    await WireGuardPeerBelegung.FreigebenAsync(this._dbcontext,
                                        new List<Boarding>() { kartenterminal });
                                    _dbcontext.Boarding.Remove(kartenterminal);
                                    await _dbcontext.SaveChangesAsync();
                                    if (kartenterminal.AlreadyImported)
                                    {
                                        var kartenterminalVerwaltet = await _dbcontext.Kartenterminal
                                                                                        .Where(kt => kt.BoardingId == kartenterminal.BoardingId)
                                                                                        .FirstOrDefaultAsync();
                                        if (kartenterminalVerwaltet is not null)
                                        {
                                            _dbcontext.Kartenterminal.Remove(kartenterminalVerwaltet);
                                            await _dbcontext.SaveChangesAsync();
                                        }
                                    }
                                    continue;
                                }
                            }
                            bool licensed = false;
                            string? serialNumber = null;
                            string? macAdresse = null;
                            string? devicename = null;
                            string? pin = null;
                            // Starts as "ethernet" but is overwritten by the probe result, and is
                            // only stored when the login is accepted.
                            string? activeInterface = "ethernet";
                            string? hersteller = null;
                            string? version = null;

                            pin = kartenterminal.Passwort;
                            if (pin != null)
                            {
                                var result = await ProofAccessAndLicence(kartenterminal.IpAdresse, kartenterminal.SICCTName, kartenterminal.MacAdresse, kartenterminal.Benutzer, pin, apitimeout, freeLicence);
                                serialNumber = result.serialNumber;
                                macAdresse = result.macAdresse;
                                devicename = result.devicename;
                                licensed = result.licensed;
                                pin = result.pin;
                                activeInterface = result.activeInterface;
                                version = result.version;
                                hersteller = result.hersteller;
                                // An accepted login refreshes the device data, keeping old values
                                // wherever the device returned null.
                                if (pin != null && pin != "false")
                                {
                                    kartenterminal.MacAdresse = macAdresse ?? kartenterminal.MacAdresse;
                                    kartenterminal.SerialNumber = serialNumber ?? kartenterminal.SerialNumber;
                                    kartenterminal.ActiveInterface = activeInterface ?? kartenterminal.ActiveInterface;
                                    kartenterminal.Version = version ?? kartenterminal.Version;
                                    kartenterminal.Passwort = pin;
                                    kartenterminal.licensed = licensed;
                                }
                            }
                            // Inside an active subnet, online means the API answered, whether it
                            // accepted or refused the login. With no stored password or a failed
                            // call, the terminal counts as offline even though it answered the
                            // ping.
                            isonline = (pin != null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    string fehlertext = exception.Message + (exception.InnerException != null ? "=>" + exception.InnerException.Message : "");
                    Serilog.Log.Error("BoardingBackgroundController => Fehler beim Ping Retry der nicht geboardeten Kartenterminals, Ursache: " + fehlertext);
                }
                try
                {
                    /// update konnektor connected status
                    var kkt = await _dbcontext.KonnektorKartenterminal
                        .Include(kt => kt.KonnektorKontext)
                        .Include(kt => kt.KonnektorKontext.Konnektor)
                        .Where(kt => kt.MACAddress.ToUpper() == kartenterminal.MacAdresse.ToUpper())
                        .FirstOrDefaultAsync();

                    // The connection state comes from the Konnektor row matched case-insensitively
                    // by the boarding's MacAdresse; no matching row means not connected.
                    bool firstconnected = (DateTime.Compare(kartenterminal.FirstConnected, kartenterminal.FirstNotConnected) <= 0) && (kkt != null && kkt.Connected);
                    bool firstnotconnected = (DateTime.Compare(kartenterminal.FirstConnected, kartenterminal.FirstNotConnected) > 0) && ((kkt != null && !kkt.Connected) || kkt == null);
                    /// update Ping Online Status 
                    bool firstonline = (DateTime.Compare(kartenterminal.FirstOnline, kartenterminal.FirstNotOnline) <= 0) && isonline;
                    bool firstnotonline = (DateTime.Compare(kartenterminal.FirstOnline, kartenterminal.FirstNotOnline) > 0) && !isonline;
                    kartenterminal.FirstOnline = firstonline ? DateTime.Now : kartenterminal.FirstOnline;
                    kartenterminal.FirstNotOnline = firstnotonline ? DateTime.Now : kartenterminal.FirstNotOnline;
                    kartenterminal.FirstConnected = firstconnected ? DateTime.Now : kartenterminal.FirstConnected;
                    kartenterminal.FirstNotConnected = firstnotconnected ? DateTime.Now : kartenterminal.FirstNotConnected;
                    // Reflects only this round's unicast, so it is false whenever the ping failed
                    // or the subnet is inactive.
                    kartenterminal.BoardedByUdp = ctUdpResponse != null;
                    kartenterminal.Konnektor = kkt != null ? kkt.KonnektorKontext.Konnektor.Bezeichnung : "Unknown";
                    kartenterminal.AlreadyImported = kartenterminal.AlreadyImported && kartenterminal.licensed;

                    _dbcontext.Boarding.Update(kartenterminal);
                    await _dbcontext.SaveChangesAsync();
                    // Runs before the age check, so the returned managed row can be removed
                    // together with the boarding.
                    var kartenterminalVerwaltet = await UpdateKartenterminal(kartenterminal, firstconnected, firstnotconnected, firstonline, firstnotonline, spanTimeForReachability);
                    // remove boarding if not found in the last xx days
                    if (DaysNotOnline != 0 && !firstonline && !firstnotonline)
                    {
                        // Age rule: when neither online transition happened this round and
                        // FirstNotOnline is later than the sentinel, the boarding is removed once
                        // FirstNotOnline plus DaysNotOnline lies in the past. Its managed row (if
                        // imported) and its WireGuard peer go with it. Example: 180 days and a
                        // FirstNotOnline 181 days ago.
                        if (System.Data.SqlTypes.SqlDateTime.MinValue.Value < kartenterminal.FirstNotOnline)
                        {
                            if (DateTime.Compare(kartenterminal.FirstNotOnline.AddDays(DaysNotOnline), DateTime.Now) < 0)
                            {
                                if (kartenterminal.AlreadyImported && kartenterminalVerwaltet != null)
                                {
                                    _dbcontext.Kartenterminal.Remove(kartenterminalVerwaltet);
                                    await _dbcontext.SaveChangesAsync();
                                }
                                await WireGuardPeerBelegung.FreigebenAsync(this._dbcontext,
                                    new List<Boarding>() { kartenterminal });
                                _dbcontext.Boarding.Remove(kartenterminal);
                                await _dbcontext.SaveChangesAsync();
                                AnzKtsGel++;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    string fehlertext = exception.Message + (exception.InnerException != null ? "=>" + exception.InnerException.Message : "");
                    Serilog.Log.Error("BoardingBackgroundController => Fehler beim Update der geboardeten Kartenterminals, Ursache: " + fehlertext);
                }
                ctUdpResponse = null;
            }
        }
        return (AnzKtsNGef, AnzKtsGel);
    }
    /// <summary>
    /// Relevant for all Boardings
    /// </summary>
    /// <param name="IPAdresse"></param>
    /// <param name="devicename"></param>
    /// <param name="macAddress"></param>
    /// <param name="Benutzer"></param>
    /// <param name="Passwort"></param>
    /// <param name="apitimeout"></param>
    /// <param name="freeLicence"></param>
    /// <returns></returns>
    private async Task<(string? serialNumber, string? macAdresse, string? devicename, bool licensed, string? pin, string? activeInterface, string? version, string hersteller)>
        ProofAccessAndLicence(string IPAdresse, string? devicename, string macAddress, string? Benutzer, string? Passwort, int apitimeout, bool freeLicence)
    {
        string? serialNumber = null;
        string? pin = null;
        string? activeInterface = null;
        // The provider looked up from the MAC selects the API. One provider value uses the
        // device-status call of the first branch; every other value, including an unknown
        // provider, uses the device-info call of the second branch.
        string hersteller = MACAddress.GetProvider(macAddress);
        string? version = null;
        bool licensed = false;

        if (hersteller == MACAddress.getProviderWorldline())
        {
            // OrgaTerm
            var result = await OrgaKTAttributes.getDeviceStatus(IPAdresse, Benutzer, Passwort, apitimeout);
            // On success the given password is returned as pin. Only the listed authentication or
            // guard-time messages set pin to "false"; any other error leaves it null, so callers
            // keep their stored password.
            if (result.errormessage == null)
            {
                pin = Passwort;
                // From here on macAddress holds the MAC reported by the device. This value is
                // returned and used for the license check.
                macAddress = result.net_lan_macAddr?.ToUpper();
                activeInterface = "ethernet";
                devicename = result.sys_terminalName;
                serialNumber = result.vendor_serialNumber;
                version = result.sys_firmwareVersion + ":" + result.vendor_hardwareVersion;
            }
            else if (result.errormessage.Contains("Authentication failed") || result.errormessage.Contains("Guard time active"))
            {
                pin = "false";
            }
        }
        else
        {
            // Cherry Ehealth 2.0
            var result = await CherryKTAttributes.getDeviceInfo(IPAdresse, Benutzer, Passwort, apitimeout);
            if (result.error == null)
            {
                pin = Passwort;
                macAddress = result.ethernetMacAddress.ToUpper();
                activeInterface = result.activeInterface;
                hersteller = MACAddress.getProviderCherry();
                devicename = result.deviceName;
                serialNumber = result.deviceSerialNumber;
                // Only the part of hwVersion before the first ';' is kept: fwVersion "3.1" with
                // hwVersion "B;rev2" gives "3.1:B". On success, the manufacturer is set to this
                // branch's fixed provider value.
                version = result.fwVersion + ":" + result.hwVersion.Split(';')[0];
            }
            else if (result.error.Contains("Invalid credentials") || result.error.Contains("Invalid input") || result.error.Contains("Login disabled"))
            {
                pin = "false";
            }
        }
        // The license is evaluated only after an accepted login. A free-terminal package licenses
        // every device; otherwise JWTLizenz checks the device-reported MAC.
        if (pin != null && pin != "false")
        {
            if (!freeLicence)
            {
                licensed = await JWTLizenz.KtIsLicensed(this._configuration, this._dbcontext, macAddress);
            }
            else
            {
                licensed = true;
            }

        }
        return (serialNumber, macAddress, devicename, licensed, pin, activeInterface, version, hersteller);
    }
    /// <summary>
    /// Relevant for all Boardings
    /// </summary>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    private async Task<(DateTime timeInterval, int interval)> getInterval(int defaultValue = 30)
    {
        // Returns the next due time and the interval in seconds; "300" gives now plus five
        // minutes. defaultValue applies only when the stored text is null or not a number. Zero or
        // negative values are passed through and pause boarding in ExecuteAsync.
        int interval = defaultValue;
        var SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "BoardingInterval", "300", "300");
        string strinterval;
        strinterval = SParam;
        if (strinterval != null && int.TryParse(strinterval, out int intInterval))
        {
            interval = intInterval;
        }
        DateTime timeInterval = DateTime.Now.AddSeconds(interval);
        return (timeInterval, interval);
    }
    /// <summary>
    /// Relevant for Networkboarding
    /// </summary>
    /// <param name="ReplyList"></param>
    /// <param name="unicastQueue"></param>
    /// <param name="myIpAddress"></param>
    /// <param name="myPort"></param>
    /// <param name="kttcpport"></param>
    /// <param name="subnet"></param>
    /// <param name="timeout"></param>
    /// <param name="apitimeout"></param>
    /// <returns></returns>
    private async Task<List<CardterminalBCResponse>> tryBoardingKT(List<PingReply> ReplyList, int unicastQueue, IPAddress myIpAddress, int myPort, int kttcpport, Subnet subnet, int timeout, int apitimeout)
    {
        // Finds discovery-capable terminals among the pinged hosts. A UDP listener is started for
        // the replying addresses, a unicast is sent to each, and the listener's collected
        // responses are returned, optionally completed by API probes. Must run under
        // _semaphoreUDP, because it opens and closes the shared CTBroadcasting port.
        List<Task> tasks = new List<Task>();
        List<CardterminalBCResponse> CardterminalBCResponses = new List<CardterminalBCResponse>();
        List<string> ipAddresses = new List<string>();

        // With no ping replies no listener is started, but the port is still opened and
        // StopUdpListener is still called.
        if (ReplyList.Any())
        {
            ipAddresses = ReplyList.Select(ip => ip.Address.ToString()).ToList();
            await CTBroadcasting.StartUdpListener(ipAddresses);
        }
        else
        {
            Serilog.Log.Warning("BoardingBackgroundController => Ping-ReplyList is empty for Subnet " + subnet.CIDR);
        }

        // UDP open Port open/close outside of loop for performance sake
        CTBroadcasting.Open(myPort);
        foreach (var theIPAddress in ReplyList)
        {
            // Sends run in parallel batches of unicastQueue: 25 addresses with a queue of 10 wait
            // after 10 and 20 sends, and once more for the last 5. Replies are not read here; the
            // listener gathers them.
            var task = Task.Run(() =>
            {
                CTBroadcasting.SendUniCast(myIpAddress, myPort, theIPAddress.Address.ToString(), kttcpport, timeout);
            });
            tasks.Add(task);
            // queue-size => wait for the Unicast packages to return
            if (tasks.Count >= unicastQueue)
            {
                await Task.WhenAll(tasks.ToArray());
                tasks.Clear();
            }
        }
        await Task.WhenAll(tasks.ToArray());
        tasks.Clear();

        // at this point only Multicast ans Unicast entries
        CardterminalBCResponses.AddRange(await CTBroadcasting.StopUdpListener(timeout));
        CTBroadcasting.Close();

        string? strParam = "false";
        var SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
            "BoardingViaAPI", strParam, strParam);
        strParam = SParam;

        // The API fallback runs only when the BoardingViaAPI parameter reads "true", in any letter
        // case.
        if (strParam != null && strParam.ToLower() == "true")
        {
            // try to insert already found devices for remaining questions
            var foundIPAddresses = CardterminalBCResponses.Select(ip => ip.ipAddress).ToList();
            // Only hosts that answered the ping but not the UDP discovery are probed, again in
            // batches of unicastQueue. The first API that answers without error wins, and the list
            // is locked because the tasks add to it concurrently.
            foreach (var theIPAddress in ReplyList
                .Where(ip => !foundIPAddresses.Contains(ip.Address.ToString())))
            {
                var task = Task.Run(async () =>
                {
                    // try cherry answer
                    var deviceStatus = await CherryKTAttributes.getDeviceStatus(theIPAddress.Address.ToString(), apitimeout);
                    if (deviceStatus.ipAddress != null && deviceStatus.error == null) 
                    {
                        lock (CardterminalBCResponses)
                        {
                            CardterminalBCResponses.Add(new CardterminalBCResponse() 
                            {
                                ipAddress = theIPAddress.Address.ToString(),
                                macAddress = deviceStatus.macAddress,
                                sicctTerminalname = deviceStatus.deviceName,
                                tcpPort = kttcpport
                            });
                        }
                    }
                    else
                    {
                        // try orgaterm answer
                        var orgaDeviceStatus = await OrgaKTAttributes.getDeviceStatus(theIPAddress.Address.ToString(), "anonymous", "", apitimeout);
                        if (orgaDeviceStatus.errormessage == null) 
                        {
                            lock (CardterminalBCResponses)
                            {
                                CardterminalBCResponses.Add(new CardterminalBCResponse()
                                {
                                    ipAddress = theIPAddress.Address.ToString(),
                                    macAddress = orgaDeviceStatus.net_lan_macAddr.ToUpper(),
                                    sicctTerminalname = orgaDeviceStatus.sys_terminalName,
                                    tcpPort = orgaDeviceStatus.sicct_udpPort
                                });
                            }
                        }
                    }
                });
                tasks.Add(task);
                // queue-size => wait for the Unicast packages to return
                if (tasks.Count >= unicastQueue)
                {
                    await Task.WhenAll(tasks.ToArray());
                    tasks.Clear();
                }
            }
            await Task.WhenAll(tasks.ToArray());
            tasks.Clear();
        }

        return CardterminalBCResponses;
    }
    /// <summary>
    /// Relevant for all Boardings
    /// </summary>
    /// <param name="boardingStatistik"></param>
    /// <param name="maxEntries"></param>
    /// <returns></returns>
    private async Task insertBoardingStatistik(BoardingStatistik boardingStatistik, int maxEntries)
    {
        // Keeps at most maxEntries records per subnet, ordered oldest first. Extra records are
        // deleted one at a time, and once the limit is reached the oldest row is overwritten in
        // place.
        var boardingStats = await this._dbcontext.BoardingStatistik
                    .Where(b => b.SubnetId == boardingStatistik.SubnetId)
                    .OrderBy(b => b.BoardingTimestamp)
                    .ToListAsync();
        // in case maxEntries are reduced through parameters
        var AnzDbEntries = boardingStats.Count;
        // Example: maxEntries 10 with 12 stored rows deletes the two oldest, and the oldest
        // remaining row is then overwritten; with 5 stored rows a new one is added instead.
        while (AnzDbEntries > maxEntries)
        {
            this._dbcontext.Remove(boardingStats.First());
            await this._dbcontext.SaveChangesAsync();
            boardingStats.Remove(boardingStats.First());
            AnzDbEntries = boardingStats.Count();
        }
        // last entries as expected?
        if (boardingStats.Count == maxEntries)
        {
            var entry = boardingStats.First();
            // The overwritten row gets the new timestamp, so it becomes the newest and the next
            // call overwrites the next oldest row.
            entry.SubnetId = boardingStatistik.SubnetId;
            entry.BoardingTimestamp = boardingStatistik.BoardingTimestamp;
            entry.BoardingDurationInMs = boardingStatistik.BoardingDurationInMs;
            entry.AnzNetzAdressen = boardingStatistik.AnzNetzAdressen;
            entry.AnzPings = boardingStatistik.AnzPings;
            entry.AnzUdps = boardingStatistik.AnzUdps;
            entry.AnzKtsNeu = boardingStatistik.AnzKtsNeu;
            entry.AnzKtsGel = boardingStatistik.AnzKtsGel;
            entry.AnzKtsGef = boardingStatistik.AnzKtsGef;
            entry.AnzKtsNGef = boardingStatistik.AnzKtsNGef;
            this._dbcontext.BoardingStatistik.Update(entry);
        }
        else
        {
            this._dbcontext.BoardingStatistik.Add(boardingStatistik);
        }
        await this._dbcontext.SaveChangesAsync();
    }
    /// <summary>
    /// Relevant for all ProcessBingings
    /// </summary>
    /// <returns></returns>
    private async Task DoWork()
    {
        /// see parameters
        /// System UDP-Port, Default = 4742 (see sicct specification)
        /// CardterminalPort (for broadcast response), Default = 4742 (see sicct specification)
        /// Timeout of opended udp port, Default = 300,
        /// Timeout for Kartenterminal API (Https) response, Default = 1000
        /// Timeout for Ping, Default = 200
        /// Count of Statistikentries, Default = 10
        try
        {
            // Each numeric setting is read with its default. int.Parse throws on non-numeric text;
            // the catch below logs it and skips the whole pass until the value is corrected.
            int myPort = 4742;
            var SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "TMSDiscoveryPort", myPort.ToString(), myPort.ToString());
            string strmyPort;
            strmyPort = SParam;
            if (strmyPort != null) myPort = int.Parse(strmyPort);

            int kttcpport = 4742;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "KTDiscoveryPort", kttcpport.ToString(), kttcpport.ToString());
            string strkttcpport;
            strkttcpport = SParam;
            if (strkttcpport != null) kttcpport = int.Parse(strkttcpport);

            int timeout = 300;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "KTDiscoveryTimeout", timeout.ToString(), timeout.ToString());
            string strtimeout;
            strtimeout = SParam;
            if (strtimeout != null) timeout = int.Parse(strtimeout);

            int apitimeout = 1000;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "KTBoardingAPITimeout", apitimeout.ToString(), apitimeout.ToString());
            string strapitimeout;
            strapitimeout = SParam;
            if (strapitimeout != null) apitimeout = int.Parse(strapitimeout);

            int pingtimeout = 200;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "KTBoardingPingTimeout", pingtimeout.ToString(), pingtimeout.ToString());
            string strpingtimeout;
            strpingtimeout = SParam;
            if (strpingtimeout != null) pingtimeout = int.Parse(strpingtimeout);

            int AnzStatistik = 10;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "BoardingStatisticMaxCntPerSubnet", "10", "10");
            string strAnzStatistik;
            strAnzStatistik = SParam;
            // The statistics count per subnet is limited to 1..10 and the reachability window to
            // 1..365 days. Out-of-range or non-numeric values keep the defaults.
            if (int.TryParse(strAnzStatistik, out var intVal1) && intVal1 > 0 && intVal1 <= 10)
            {
                AnzStatistik = intVal1;
            }

            int SpanTimeForReachability = 180;
            SParam = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "SpanTimeForReachabilityDays", "180", "180");
            string strSpanTimeForReachability;
            strSpanTimeForReachability = SParam;
            if (int.TryParse(strSpanTimeForReachability, out var intVal3) && intVal3 > 0 && intVal3 <= 365)
            {
                SpanTimeForReachability = intVal3;
            }

            var standarduser = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "StandardKtAdminUser", "admin", "admin");
            var standardpin = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext,
                "StandardKtAdminPin", "12345678", "12345678");
            var boardingType = await TerminalManagementsystem.Data.Parameters.GetParameter(this._dbcontext, "BoardingType", "Netzwerk", "Netzwerk");
            // Only "Konnektor" selects Konnektor boarding, and null or "Netzwerk" select network
            // boarding. Any other value runs neither, leaving only the cleanup.
            var networkBoarding = boardingType == null || boardingType == "Netzwerk";
            var konnektorBoarding = boardingType == "Konnektor";
            if (konnektorBoarding)
            {
                // Konnektor boarding needs a Konnektor license package. When both counts are zero,
                // this run falls back to network boarding and the stored BoardingType is switched
                // to "Netzwerk" for later runs.
                var (AktLicConnectors, TotLicConnectors) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(this._configuration, this._dbcontext, "Konnektor");
                if (AktLicConnectors == 0 && TotLicConnectors == 0)
                {
                    konnektorBoarding = false;
                    networkBoarding = true;
                    await TerminalManagementsystem.Data.Parameters.SetParameter(this._dbcontext, "BoardingType", "Netzwerk");
                }
            }

            // try Boarding
            List<(string mac, string ip)> CTListFound = new List<(string mac, string ip)>();

            if (konnektorBoarding)
            {
                CTListFound = await KonnektorBoarding(standarduser, standardpin, pingtimeout, myPort, kttcpport, timeout, apitimeout, AnzStatistik, SpanTimeForReachability);
                Serilog.Log.Information($"BoardingBackgroundController => {CTListFound.Count()} Kartenterminals found via Konnektor-Boarding!");
            }
            else if (networkBoarding)
            {
                CTListFound = await NetzwerkBoarding(standarduser, standardpin, pingtimeout, myPort, kttcpport, timeout, apitimeout, AnzStatistik, SpanTimeForReachability);
                Serilog.Log.Information($"BoardingBackgroundController => {CTListFound.Count()} Kartenterminals found via Network-Boarding!");
            }
            // Cleanup runs after either boarding path, and also when neither ran; an exception in
            // it is caught by the same handler.
            await CleanUpKartenterminalsAsync();
        }
        catch (Exception ex)
        {
            string exstring = ex.GetBaseException().Message;
            Serilog.Log.Error("BoardingBackgroundController => {Fehler}", exstring);
        }
    }
    /// <summary>
    /// Relevant for all ProcessBingings
    /// </summary>
    /// <param name="stoppingToken"></param>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Ticks once per second. Because the next due time is computed after DoWork returns, the
        // effective period is BoardingInterval seconds plus the duration of the run.
        var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        try
        {
            // period has two roles: a positive value logs "Started" on the next active tick, and
            // while boarding is paused it counts ticks down to the next parameter reload.
            int period = 1;
            // Read initial parameter
            var (timeInterval, interval) = await getInterval();
            try
            {
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    if (interval > 0)
                    {
                        if (period > 0)
                        {
                            Serilog.Log.Information("BoardingBackgroundController => Started");
                            period = 0;
                        }
                        // A context from a fresh scope is used for each run, so entities tracked
                        // in the previous run do not pile up.
                        if (DateTime.Compare(timeInterval, DateTime.Now) <= 0)
                        {
                            // for performance sake
                            this._dbcontext.Dispose();
                            this._dbcontext = this._serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();

                            await DoWork();

                            (timeInterval, interval) = await getInterval();
                        }
                    }
                    else
                    {
                        // While paused, the interval is re-read every 60 ticks. period is set to
                        // 61 at a reload and decremented on each tick, so it reaches 1 again 60
                        // ticks later. When boarding resumes, period is still positive and
                        // "Started" is logged again.
                        if (period <= 1)
                        {
                            // for performance sake
                            this._dbcontext.Dispose();
                            this._dbcontext = this._serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
                            (timeInterval, interval) = await getInterval();
                            if (interval <= 0)
                            {
                                Serilog.Log.Information("BoardingBackgroundController => Boarding paused because of BoardingInterval <= 0");
                            }
                            period = 61;
                        }
                        period -= 1;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // CancellationToken was canceled, stop the background service
                Serilog.Log.Information("BoardingBackgroundController => Stopped");
                // WaitForNextTickAsync throws OperationCanceledException once stoppingToken is
                // cancelled. A DoWork already in progress does not receive the token, so it
                // finishes before the loop notices.
                return;
            }
        }
        finally
        {
            // Disposes the timer on every exit path, including an exception from the initial
            // getInterval.
            timer?.Dispose();
        }
    }
}
