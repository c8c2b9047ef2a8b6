using APISecunetConnector.APIModel;
using SecunetConnectorAPI.CAPIControllers;
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RiseConnector.APIModel;
using RiseConnector.CAPIControllers;
using TerminalManagementsystem;
using TerminalManagementsystem.Controllers;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public partial class KonnektorServicesController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorServicesController.cs
        /// <summary>
        /// Also handed to RemotePairing in the pairing helpers.
        /// </summary>
        private readonly TMSContext _context;
#endif

        /// <summary>
        /// Removes a terminal from a Secunet or eHex connector by stepping its correlation back one
        /// state at a time and then deleting it. Returns (message, errormessage). Failures inside
        /// the try come back as the second value, never as an exception.
        /// </summary>
        private async Task<(String?,String?)> DeleteFromSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, Models.Boarding kt)
        {
            string? message = null;
            string? errormessage = null;
            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(con.IPAddress);

            try
            {
                capi.CreateClient(await apiTimeout());
                bool status = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);

                if (status)
                {
                    status = await capi.KartenterminalLesen();
                    if (status)
                    {
                        // Takes the first terminal whose MAC matches either stored MAC, compared
                        // case-insensitively, or whose hostname equals the SICCT name exactly.
                        var ktfound = capi.GetKartenterminals().Where(k => k.macAddress.ToLower() == kt.MacAdresse.ToLower()
                        || k.macAddress.ToLower() == kt.NetworkMacAdresse.ToLower()
                        || k.hostname == kt.SICCTName).FirstOrDefault();

                        if (ktfound != null)
                        {
                            var internalid = ktfound.internalId;
                            var correlation = ktfound.correlation;
                            int status2;
                            // The four blocks below form a chain: AKTIV, GEPAIRT, ZUGEWIESEN,
                            // BEKANNT. Each block runs only when the one before moved correlation
                            // on, so a terminal found in any of these states is taken down from
                            // that point. A failed step leaves correlation unchanged, which stops
                            // the chain.
                            if (correlation == "AKTIV")
                            {
                                status2 = await capi.KartenterminalDeaktivieren(internalid);
                                switch (status2)
                                {
                                    case 200:
                                        correlation = "GEPAIRT";
                                        break;

                                    case 400:
                                        // A 400 is reported as "already inactive", but it still
                                        // stops the chain because correlation stays AKTIV.
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": Kartenterminal kann nicht deaktiviert werden, Kartenterminal schon deaktiv?";
                                        break;

                                    case 404:
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true) + ", Kein Kartenterminal mit CtId=" + internalid + " gefunden.";
                                        break;

                                    default:
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true) + ", Fehler bei der Deaktivierung.";
                                        break;
                                }
                            }

                            if (correlation == "GEPAIRT")
                            {
                                status2 = await capi.KartenterminalPairingEntfernen(internalid);
                                switch (status2)
                                {
                                    case 200:
                                        correlation = "ZUGEWIESEN";
                                        break;
                                    default:
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true) + ", Fehler beim Entfernen des Pairings.";
                                        break;
                                }
                            }
                            if (correlation == "ZUGEWIESEN")
                            {
                                status = await capi.KartenterminalZuweisenZurueckziehen(internalid);
                                if (status)
                                {
                                    correlation = "BEKANNT";
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true) + ", Fehler bei, Entfernen des Pairings.";
                                }
                            }
                            // Only this last step sets a message. A terminal in a state outside
                            // the chain returns with both results null, which the caller treats as
                            // success.
                            if (correlation == "BEKANNT")
                            {
                                status = await capi.KartenterminalEntfernen(internalid);
                                if (status)
                                {
                                    message = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal wurde aus dem Konnektor entfernt.";
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                        }
                        else
                        {
                            errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                        }
                    }
                    else
                    {
                        // The terminal list could not be read, so the connector's reason phrase is
                        // reported.
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                }
                else
                {
                    // Login failed, so the connector's reason phrase is reported.
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                }
            }
            catch (Exception ex)
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }
        /// <summary>
        /// Assigns the terminal if the connector doesn't list it yet, steps it back to ASSIGNED,
        /// optionally waits for remote confirmation, then pairs it. Returns (message,
        /// errormessage).
        /// </summary>
        private async Task<(String?, String?)> PairingWithKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, Models.Boarding kt, bool remote)
        {
            string? message = null;
            string? errormessage = null;
            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress);

            try
            {
                // Pairing uses this fixed client timeout, while the delete helpers use
                // apiTimeout().
                capi.CreateClient(60000);
                bool status = await capi.Login(con.Benutzer, con.Passwort);

                if (status)
                {
                    status = await capi.KartenterminalAbrufen();
                    if (status)
                    {
                        var ktfound = capi.GetKartenterminals().Where(k => k.MAC_ADRESS.ToLower() == kt.MacAdresse.ToLower()
                        || k.MAC_ADRESS.ToLower() == kt.NetworkMacAdresse.ToLower()).FirstOrDefault();

                        if (ktfound == null)
                        {
                            // A terminal the connector doesn't know is first assigned by the
                            // address from getWireguardOrProxyIp and port 4742. The list is then
                            // read again to get its CTID and state.
                            status = await capi.KartenterminalZuweisen(await getWireguardOrProxyIp(kt), 4742);
                            if (status)
                            {
                                status = await capi.KartenterminalAbrufen();
                                if (status)
                                {
                                    // After the assignment only the network MAC is matched. If the
                                    // terminal is still not listed, ktfound stays null and an
                                    // error is returned.
                                    ktfound = capi.GetKartenterminals().Where(k => k.MAC_ADRESS.ToLower() == kt.NetworkMacAdresse.ToLower()).FirstOrDefault();
                                    if (ktfound == null)
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                                    }
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                            }
                        }

                        if (ktfound != null)
                        {
                            var correlation = ktfound.CORRELATION;
                            var internalid = ktfound.CTID;

                            // correlation is not updated after this call, so the branches below
                            // still test the original state. KNOWN goes to ASSIGNED here. PAIRED
                            // goes to ASSIGNED, and ACTIV goes to PAIRED and then ASSIGNED. Any
                            // other state goes straight on to pairing.
                            if (correlation == "KNOWN")
                            {
                                status = await capi.KartenterminalKorrelieren(internalid, "ASSIGNED");

                                if (!status)
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            // Each branch is guarded by errormessage, so a failed step skips the
                            // rest, including pairing.
                            if (errormessage == null && correlation == "PAIRED")
                            {
                                status = await capi.KartenterminalKorrelieren(internalid, "ASSIGNED");
                                if (!status)
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            else if (errormessage == null && correlation == "ACTIV")
                            {
                                status = await capi.KartenterminalKorrelieren(internalid, "PAIRED");
                                if (status)
                                {
                                    status = await capi.KartenterminalKorrelieren(internalid, "ASSIGNED");
                                    if (!status)
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                    }
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            if (errormessage == null)
                            {
                                if (remote)
                                {
                                    RemotePairing remotePairing = new RemotePairing(_context, MACAddress.GetIdFromProvider(kt.Hersteller), kt.IpAdresse, kt.Passwort);
                                    // PairingRequest runs on its own task so WaitForPairing can
                                    // wait while the request is still running. The wait's result
                                    // becomes errormessage, and KartenterminalPairen runs only if
                                    // it is null.
                                    var paircode = Task.Run(async () => await remotePairing.PairingRequest());
                                    errormessage = await remotePairing.WaitForPairing();
                                }
                                if (errormessage == null)
                                {
                                    status = await capi.KartenterminalPairen(internalid);
                                    if (status)
                                    {
                                        message = "Das Kartenterminal \"" + kt.SICCTName + "\" wurde erfolgreich gepairt und aktiviert.";
                                    }
                                    else
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                }
            }
            catch (Exception ex)
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }
        /// <summary>
        /// Removes a terminal from a KoCo connector, then deletes its entries from the connector's
        /// info model. Returns (message, errormessage).
        /// </summary>
        private async Task<(String?, String?)> DeleteFromKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, Models.Boarding kt)
        {
            string? message = null;
            string? errormessage = null;
            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress);

            try
            {
                capi.CreateClient(await apiTimeout());
                bool status = await capi.Login(con.Benutzer, con.Passwort);

                if (status)
                {
                    status = await capi.KartenterminalAbrufen();
                    if (status)
                    {
                        var ktfound = capi.GetKartenterminals().Where(k => k.MAC_ADRESS.ToLower() == kt.MacAdresse.ToLower()
                        || k.MAC_ADRESS.ToLower() == kt.NetworkMacAdresse.ToLower()
                        || k.HOSTNAME == kt.SICCTName).FirstOrDefault();

                        if (ktfound != null)
                        {
                            var internalid = ktfound.CTID;
                            status = await capi.KartenterminalLoeschen(internalid);
                            if (status)
                            {
                                message = "Das Kartenterminal wurde erfolgreich entfernt.";
                            }
                            // The info model is read and cleaned whether or not
                            // KartenterminalLoeschen succeeded. This step's outcome decides the
                            // final result.
                            status = await capi.AskForInfoModel();
                            if (status)
                            {
                                var infomodel = capi.GetInfoModel();
                                // Every entry tied to the terminal's CTID is dropped before the
                                // model is written back. Each of the four lists keys it by its own
                                // field.
                                infomodel.KARTENTERMINALS.RemoveAll(i => i.ID == internalid);
                                infomodel.KT2M.RemoveAll(i => i.ID_R == internalid);
                                infomodel.RPINKTS.RemoveAll(i => i.ID_KT == internalid);
                                infomodel.KT2AP.RemoveAll(i => i.ID_R == internalid);
                                status = await capi.StoreInfoModel(infomodel);
                                if (status)
                                {
                                    // Replaces the message set by the delete step.
                                    message = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal wurde aus dem Konnektor entfernt.";
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                            }
                        }
                        else
                        {
                            errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                        }
                    }
                    else
                    {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                }
            }
            catch (Exception ex)
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }

        /// <summary>
        /// Rise counterpart of the KoCo pairing. It uses the same flow with German state names, and
        /// a terminal in BEKANNT goes through KartenterminalAssign.
        /// </summary>
        private async Task<(String?, String?)> PairingWithRiseKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, Models.Boarding kt, bool remote)
        {
            string? message = null;
            string? errormessage = null;
            CAPIBibliothekRise capi = new CAPIBibliothekRise(con.IPAddress);

            try
            {
                capi.CreateClient(60000);
                bool status = await capi.Login(con.Benutzer, con.Passwort);

                if (status)
                {
                    status = await capi.KartenterminalAbrufen();
                    if (status)
                    {
                        var ktfound = capi.getKartenterminals().Where(k => k.MAC_ADDRESS.ToLower() == kt.MacAdresse.ToLower()
                        || k.MAC_ADDRESS.ToLower() == kt.NetworkMacAdresse.ToLower()).FirstOrDefault();

                        if (ktfound == null)
                        {
                            // Unlike the KoCo path, no port is passed with the address.
                            status = await capi.KartenterminalZuweisen(await getWireguardOrProxyIp(kt));
                            if (status)
                            {
                                status = await capi.KartenterminalAbrufen();
                                if (status)
                                {
                                    // Only the network MAC is matched after the assignment. If the
                                    // terminal is still not listed, an error is returned.
                                    ktfound = capi.getKartenterminals().Where(k => k.MAC_ADDRESS.ToLower() == kt.NetworkMacAdresse.ToLower()).FirstOrDefault();
                                    if (ktfound == null)
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                                    }
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                                }
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                            }
                        }

                        if (ktfound != null)
                        {
                            var correlation = ktfound.CORRELATION;
                            var internalid = ktfound.CTID;

                            // As in the KoCo path, correlation keeps its original value, so only
                            // one of the following branches can run.
                            if (correlation == "BEKANNT")
                            {
                                status = await capi.KartenterminalAssign(internalid);

                                if (!status) { errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true); }
                            }
                            if (errormessage == null && correlation == "GEPAIRT")
                            {
                                status = await capi.KartenterminalChangeCorrelation(internalid, "ZUGEWIESEN");
                                if (!status)
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                                }
                            }
                            else if (errormessage == null && correlation == "AKTIV")
                            {
                                status = await capi.KartenterminalChangeCorrelation(internalid, "GEPAIRT");
                                if (status)
                                {
                                    status = await capi.KartenterminalChangeCorrelation(internalid, "ZUGEWIESEN");
                                    if (!status)
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                                    }
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                                }
                            }
                            if (errormessage == null)
                            {
                                if (remote)
                                {
                                    // Same remote confirmation as the KoCo path: its result
                                    // becomes errormessage, and KartenterminalPairen runs only
                                    // if it is null.
                                    RemotePairing remotePairing = new RemotePairing(_context, MACAddress.GetIdFromProvider(kt.Hersteller), kt.IpAdresse, kt.Passwort);
                                    var paircode = Task.Run(async () => await remotePairing.PairingRequest());
                                    errormessage = await remotePairing.WaitForPairing();
                                }
                                if (errormessage == null)
                                {
                                    status = await capi.KartenterminalPairen(internalid);
                                    if (status)
                                    {
                                        message = "Das Kartenterminal \"" + kt.SICCTName + "\" wurde erfolgreich gepairt und aktiviert.";
                                    }
                                    else
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                }
            }
            catch (Exception ex)
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }
        /// <summary>
        /// Removes a terminal from a Rise connector with a single delete call. No info model
        /// cleanup follows.
        /// </summary>
        private async Task<(String?, String?)> DeleteFromRiseKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, Models.Boarding kt)
        {
            string? message = null;
            string? errormessage = null;
            CAPIBibliothekRise capi = new CAPIBibliothekRise(con.IPAddress);

            try
            {
                capi.CreateClient(await apiTimeout());
                bool status = await capi.Login(con.Benutzer, con.Passwort);

                if (status)
                {
                    status = await capi.KartenterminalAbrufen();
                    if (status)
                    {
                        var ktfound = capi.getKartenterminals().Where(k => k.MAC_ADDRESS.ToLower() == kt.MacAdresse.ToLower()
                        || k.MAC_ADDRESS.ToLower() == kt.NetworkMacAdresse.ToLower()
                        || k.HOSTNAME == kt.SICCTName).FirstOrDefault();

                        if (ktfound != null)
                        {
                            var internalid = ktfound.CTID;
                            status = await capi.KartenterminalLoeschen(internalid);
                            if (status)
                            {
                                message = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal wurde aus dem Konnektor entfernt.";
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                            }
                        }
                        else
                        {
                            errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                        }
                    }
                    else
                    {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                }
            }
            catch (Exception ex)
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }
        /// <summary>
        /// kt is the terminal's SICCT name, kon the target connector's Bezeichnung and pairedKon
        /// the connector it is currently on. A null remote means no remote confirmation. The result
        /// is JSON with errormessage and message.
        /// </summary>
        public async Task<JsonResult> PairingWithKonnektor(string kt, string kon, string pairedKon, bool? remote)
        {
            string? errormessage = null;
            string? message = null;
            if (kt != null)
            {
                if (kon != null)
                {
                    var kartenterminal = await _context.Boarding.Where(k => k.SICCTName == kt).FirstOrDefaultAsync();
                    if (kartenterminal != null)
                    {
                        var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                        if (konnektor != null)
                        {
                            if (pairedKon != null)
                            {
                                // Removal runs only when the terminal moves to a different
                                // connector. Re-pairing with the same connector skips it.
                                if (kon != pairedKon)
                                {
                                    // The old connector is found through its product info. If
                                    // there is no entry, or the vendor matches none of the
                                    // branches below, removal is skipped without an error.
                                    var pkonnektor = await _context.KonnektorProduktInfo.Include(p => p.Konnektor).Where(k => k.Konnektor.Bezeichnung == pairedKon).FirstOrDefaultAsync();
                                    if (pkonnektor != null)
                                    {
                                        // Secunet and eHex connectors share the Secunet API path,
                                        // here and for pairing below.
                                        if (pkonnektor.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || pkonnektor.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                                        {
                                            (message, errormessage) = await DeleteFromSecunetKonnektor(pkonnektor.Konnektor, kartenterminal);
                                        }
                                        else if (pkonnektor.ProductVendorID == KonnektorProvider.getProviderIdRise())
                                        {
                                            (message, errormessage) = await DeleteFromRiseKonnektor(pkonnektor.Konnektor, kartenterminal);
                                        }
                                        else if (pkonnektor.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                                        {
                                            (message, errormessage) = await DeleteFromKoCoKonnektor(pkonnektor.Konnektor, kartenterminal);
                                        }
                                    }
                                }
                            }
                            // A failed removal blocks both the pairing and the saved assignment. A
                            // terminal missing from the old connector also counts as a failure,
                            // since the delete helpers report that as an error.
                            if (errormessage == null)
                            {
                                var pinfo = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                                if (pinfo != null)
                                {
                                    // The pairing result replaces any message from the removal. If
                                    // the vendor matches none of the branches, no pairing call is
                                    // made, errormessage keeps its value from the removal step,
                                    // and the assignment below is still saved.
                                    if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || pinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                                    {
                                        (message, errormessage) = await PairingWithSecunetKonnektor(konnektor, kartenterminal, remote??false);
                                    }
                                    else if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                                    {
                                        (message, errormessage) = await PairingWithRiseKonnektor(konnektor, kartenterminal, remote ?? false);
                                    }
                                    else if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                                    {
                                        (message, errormessage) = await PairingWithKoCoKonnektor(konnektor, kartenterminal, remote ?? false);
                                    }

                                    // The database changes only after the connector side reported
                                    // no error, so a failed pairing leaves the stored assignment
                                    // on the old connector.
                                    if(errormessage == null)
                                    {
                                        // The assignment is stored by connector name, the same
                                        // Bezeichnung used for the lookups and the pairedKon
                                        // comparison above.
                                        kartenterminal.Konnektor = konnektor.Bezeichnung;
                                        _context.Boarding.Update(kartenterminal);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else
                                {
                                    errormessage = "Keine Produktinformation zum Konnektor " + kon + " gefunden!";
                                }
                            }
                        }
                        else
                        {
                            errormessage = "Der Konnektor " + kon + " wurde nicht gefunden!";
                        }
                    }
                    else
                    {
                        errormessage = "Das Kartenterminal " + kt + " wurde nicht gefunden!";
                    }
                }
                else
                {
                    errormessage = "Der Konnektor wurde nicht angegeben!";
                }
            }
            else
            {
                errormessage = "Das Kartenterminal wurde nicht angegeben!";
            }
            // Both fields are always sent. When errormessage is set, message can still hold text
            // from a step that succeeded.
            return Json(new { errormessage, message });
        }
    }
}
