using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

using APIModelSecunet = APISecunetConnector.APIModel;
using APIModelRise = RiseConnector.APIModel;
using APIModelKoCo = KoCoConnector.APIModel;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public partial class KonnektorServicesController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorServicesController.cs
        private readonly Data.TMSContext _context;
#endif

        /// <summary>
        /// Connects the terminal with the given MAC to a Secunet or eHex connector. Every path sets
        /// exactly one of the two strings, and each is prefixed with the connector's Bezeichnung.
        /// Exceptions from any step are caught and returned as errormessage rather than thrown.
        /// </summary>
        private async Task<(string message, string errormessage)> ConnectWithSecunetKonnektor(Konnektor con, string macaddress)
        {
            string errormessage = null;
            string message = null;

            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                // The client has to exist before the login call, and it takes the timeout from
                // apiTimeout.
                capi.CreateClient(await apiTimeout());
                // Each later step runs only if the previous one returned true. A failed login,
                // read or connect reports the client's reason phrase instead of a fixed text.
                if (await capi.BenutzerAnmelden(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalLesen())
                    {
                        // The MAC match ignores case, and only the first match is used. A null MAC
                        // on either side throws here, and the catch below turns that into an error
                        // message.
                        var k = capi.GetKartenterminals().Where(k => k.macAddress.ToLower() == macaddress.ToLower()).FirstOrDefault();
                        if (k != null)
                        {
                            // The connect call takes the connector's own terminal ID, not the MAC
                            // that was used to find the entry.
                            var ctid = k.internalId;
                            if (await capi.KartenterminalVerbinden(ctid))
                            {
                                message = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal wurde mit dem Konnektor verbunden.";
                            } else {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                            };
                        } else {
                            // The terminal may be registered locally yet unknown to this
                            // connector. That case gets its own message, because no reason phrase
                            // from the client applies.
                            errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                        }
                    } else {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                } else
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
        /// Rise counterpart of ConnectWithSecunetKonnektor, with the same order of steps and the
        /// same rule that exactly one of the two strings is set.
        /// </summary>
        private async Task<(string message, string errormessage)> ConnectWithRiseKonnektor(Konnektor con, string macaddress)
        {
            string errormessage = null;
            string message = null;

            var capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalAbrufen())
                    {
                        // Same case-insensitive, first-match lookup as for Secunet, but on this
                        // client's MAC field.
                        var k = capi.getKartenterminals().Where(k => k.MAC_ADDRESS.ToLower() == macaddress.ToLower()).FirstOrDefault();
                        if (k != null)
                        {
                            var ctid = k.CTID;
                            if (await capi.KartenterminalConnect(ctid))
                            {
                                message = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal wurde mit dem Konnektor verbunden.";
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                            };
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
        /// KoCo counterpart of ConnectWithSecunetKonnektor, with the same order of steps and the
        /// same one-string-set rule.
        /// </summary>
        private async Task<(string message, string errormessage)> ConnectWithKoCoKonnektor(Konnektor con, string macaddress)
        {
            string errormessage = null;
            string message = null;

            var capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalAbrufen())
                    {
                        var k = capi.GetKartenterminals().Where(k => k.MAC_ADRESS.ToLower() == macaddress.ToLower()).FirstOrDefault();
                        if (k != null)
                        {
                            var ctid = k.CTID;
                            if (await capi.KartenterminalVerbinden(ctid))
                            {
                                message = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal wurde mit dem Konnektor verbunden.";
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                            };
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
        /// JSON endpoint. The terminal is looked up by its SICCT name and the connector by its
        /// Bezeichnung, and then the vendor-specific connect runs. The checks run in this order, so
        /// when both arguments are missing only the terminal message is reported.
        /// </summary>
        public async Task<IActionResult> ConnectWithKonnektor(string kt, string kon)
        {
            string? errormessage = null;
            string? message = null;

            if (kt != null)
            {
                if (kon != null)
                {
                    // Only the first Boarding row with this SICCT name is used. Its
                    // NetworkMacAdresse is what gets matched on the connector.
                    var kartenterminal = await _context.Boarding.Where(k => k.SICCTName == kt).FirstOrDefaultAsync();
                    if (kartenterminal != null)
                    {
                        var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                        if (konnektor != null)
                        {
                            // Only the first product info row of the connector decides which
                            // vendor client is used.
                            var info = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                            if (info != null)
                            {
                                // The eHex vendor ID goes through the Secunet client as well. A
                                // vendor ID that matches none of these branches leaves both
                                // message and errormessage null, so the JSON carries neither a
                                // success nor an error text.
                                if (info.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || info.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                                {
                                    (message, errormessage) = await ConnectWithSecunetKonnektor(info.Konnektor, kartenterminal.NetworkMacAdresse);
                                }
                                else if (info.ProductVendorID == KonnektorProvider.getProviderIdRise())
                                {
                                    (message, errormessage) = await ConnectWithRiseKonnektor(info.Konnektor, kartenterminal.NetworkMacAdresse);
                                }
                                else if (info.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                                {
                                    (message, errormessage) = await ConnectWithKoCoKonnektor(info.Konnektor, kartenterminal.NetworkMacAdresse);
                                }
                            }
                            else
                            {
                                errormessage = "Keine Produktinformation zum Konnektor " + kon + " gefunden!";
                            }
                        }
                        else { errormessage = "Der Konnektor " + kon + " wurde nicht gefunden!"; }
                    }
                    else { errormessage = "Das Kartenterminal " + kt + " wurde nicht gefunden!"; }
                }
                else { errormessage = "Der Konnektor wurde nicht angegeben!"; }
            }
            else { errormessage = "Das Kartenterminal wurde nicht angegeben!"; }

            // Both keys are always present. On success errormessage is null, and on failure
            // message is null.
            return Json(new { errormessage = errormessage, message = message });
        }

        /// <summary>
        /// Same lookup chain and vendor dispatch as ConnectWithKonnektor, but it hands the tracked
        /// Konnektor and Boarding entities to the vendor-specific delete.
        /// </summary>
        public async Task<IActionResult> DeleteFromKonnektor(string kt, string kon)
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
                            var info = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                            if (info != null)
                            {
                                // eHex connectors are handled by the Secunet delete. Other vendor
                                // IDs leave both strings null.
                                if (info.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || info.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                                {
                                    (message, errormessage) = await DeleteFromSecunetKonnektor(konnektor, kartenterminal);
                                }
                                else if (info.ProductVendorID == KonnektorProvider.getProviderIdRise())
                                {
                                    (message, errormessage) = await DeleteFromRiseKonnektor(konnektor, kartenterminal);
                                }
                                else if (info.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                                {
                                    (message, errormessage) = await DeleteFromKoCoKonnektor(konnektor, kartenterminal);
                                }
                            }
                            else {
                                errormessage = "Keine Produktinformation zum Konnektor "+kon+" gefunden!";
                            }

                        }
                        else { errormessage = "Der Konnektor " + kon + " wurde nicht gefunden!"; }
                    }
                    else { errormessage = "Das Kartenterminal " + kt + " wurde nicht gefunden!"; }
                }
                else { errormessage = "Der Konnektor wurde nicht angegeben!"; }
            }
            else { errormessage = "Das Kartenterminal wurde nicht angegeben!"; }

            return Json(new { errormessage = errormessage, message = message });
        }

        /// <summary>
        /// Returns the terminal list and the info model from one login. The two reads are
        /// independent: a failed terminal read still lets the info model be read. Null means that
        /// the read failed, was not reached, or that an exception occurred. Exceptions are
        /// swallowed, so a value read before the exception is still returned.
        /// </summary>
        private async Task<(APIModelSecunet.CAPIInfomodell? infomodell, List<APIModelSecunet.CAPIKartenterminal>? kts)> GetInfoModellAndKTsFromSecunetKonnektor(Konnektor con)
        {
            APIModelSecunet.CAPIInfomodell? infomodell = null;
            List<APIModelSecunet.CAPIKartenterminal>? kts = null;

            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.BenutzerAnmelden(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalLesen())
                    {
                        kts = capi.GetKartenterminals();
                    }

                    // Runs whether or not the terminal read succeeded, so either tuple element can
                    // be null on its own.
                    if (await capi.InfomodellLesen())
                    {
                        infomodell = capi.GetInfomodell();
                    }
                }
            }
            catch (Exception ex) { }

            return (infomodell, kts);
        }

        /// <summary>
        /// Like GetInfoModellAndKTsFromSecunetKonnektor, but it reads the card list instead of the
        /// terminals. It follows the same independent-null rules.
        /// </summary>
        private async Task<(APIModelSecunet.CAPIInfomodell? infomodell, List<APIModelSecunet.CAPIKarte>? ks)> GetInfoModellAndCardsFromSecunetKonnektor(Konnektor con)
        {
            APIModelSecunet.CAPIInfomodell? infomodell = null;
            List<APIModelSecunet.CAPIKarte>? ks = null;

            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.BenutzerAnmelden(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenLesen())
                    {
                        ks = capi.GetKartenListe();
                    }

                    if (await capi.InfomodellLesen())
                    {
                        infomodell = capi.GetInfomodell();
                    }
                }
            }
            catch (Exception ex) { }

            return (infomodell, ks);
        }

        /// <summary>
        /// KoCo variant that reads the terminals and the info model. A failed login or any
        /// exception yields (null, null), with no reason given.
        /// </summary>
        private async Task<(APIModelKoCo.CAPIJsonKoCoInfomodell? infomodell, List<APIModelKoCo.CAPIJsonKoCoKARTENTERMINAL>? kts)> GetInfoModellAndKTsFromKoCoKonnektor(Konnektor con)
        {
            APIModelKoCo.CAPIJsonKoCoInfomodell? infomodell = null;
            List<APIModelKoCo.CAPIJsonKoCoKARTENTERMINAL>? kts = null;

            var capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalAbrufen())
                    {
                        kts = capi.GetKartenterminals();
                    }

                    if (await capi.AskForInfoModel())
                    {
                        infomodell = capi.GetInfoModel();
                    }
                }
            }
            catch (Exception ex) { }

            return (infomodell, kts);
        }

        /// <summary>
        /// KoCo variant that reads the cards and the info model. Each element is null if its own
        /// read failed.
        /// </summary>
        private async Task<(APIModelKoCo.CAPIJsonKoCoInfomodell? infomodell, List<APIModelKoCo.CAPIJsonKoCoKARTE>? ks)> GetInfoModellAndCardsFromKoCoKonnektor(Konnektor con)
        {
            APIModelKoCo.CAPIJsonKoCoInfomodell? infomodell = null;
            List<APIModelKoCo.CAPIJsonKoCoKARTE>? ks = null;

            var capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenAbrufen())
                    {
                        ks = capi.GetKarten();
                    }

                    if (await capi.AskForInfoModel())
                    {
                        infomodell = capi.GetInfoModel();
                    }
                }
            }
            catch (Exception ex) { }

            return (infomodell, ks);
        }

        /// <summary>
        /// Rise variant that reads the terminal states and the info model. The same
        /// independent-null rules apply.
        /// </summary>
        private async Task<(APIModelRise.CAPIJsonRiseInfomodell? infomodell, List<APIModelRise.CAPIJsonRiseCardTerminalState>? kts)> GetInfoModellAndKTsFromRiseKonnektor(Konnektor con)
        {
            APIModelRise.CAPIJsonRiseInfomodell? infomodell = null;
            List<APIModelRise.CAPIJsonRiseCardTerminalState>? kts = null;

            var capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalAbrufen())
                    {
                        kts = capi.getKartenterminals();
                    }

                    if (await capi.AskForInfoModel())
                    {
                        infomodell = capi.getInfoModel();
                    }
                }
            }
            catch (Exception ex) { }

            return (infomodell, kts);
        }

        /// <summary>
        /// Rise variant that reads the cards and the info model. The same independent-null rules
        /// apply.
        /// </summary>
        private async Task<(APIModelRise.CAPIJsonRiseInfomodell? infomodell, List<APIModelRise.CAPIJsonRiseKarte>? ks)> GetInfoModellAndCardsFromRiseKonnektor(Konnektor con)
        {
            APIModelRise.CAPIJsonRiseInfomodell? infomodell = null;
            List<APIModelRise.CAPIJsonRiseKarte>? ks = null;

            var capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenAbrufen())
                    {
                        ks = capi.getKarten();
                    }

                    if (await capi.AskForInfoModel())
                    {
                        infomodell = capi.getInfoModel();
                    }
                }
            }
            catch (Exception ex) { }

            return (infomodell, ks);
        }

        /// <summary>
        /// Returns only the terminal list. Null covers a failed login, a failed read and a
        /// swallowed exception alike, so callers cannot tell these apart.
        /// </summary>
        private async Task<List<APIModelSecunet.CAPIKartenterminal>?> GetKTsFromSecunetKonnektor(Konnektor con)
        {
            List<APIModelSecunet.CAPIKartenterminal>? kts = null;

            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.BenutzerAnmelden(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalLesen())
                    {
                        kts = capi.GetKartenterminals();
                    }
                }
            }
            catch (Exception ex) { }

            return kts;
        }

        /// <summary>
        /// KoCo terminal list. Null on any failure, including exceptions, which are swallowed.
        /// </summary>
        private async Task<List<APIModelKoCo.CAPIJsonKoCoKARTENTERMINAL>?> GetKTsFromKoCoKonnektor(Konnektor con)
        {
            List<APIModelKoCo.CAPIJsonKoCoKARTENTERMINAL>? kts = null;

            var capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalAbrufen())
                    {
                        kts = capi.GetKartenterminals();
                    }
                }
            }
            catch (Exception ex) { }

            return kts;
        }

        /// <summary>
        /// Rise terminal states. Null on any failure, including exceptions, which are swallowed.
        /// </summary>
        private async Task<List<APIModelRise.CAPIJsonRiseCardTerminalState>?> GetKTsFromRiseKonnektor(Konnektor con)
        {
            List<APIModelRise.CAPIJsonRiseCardTerminalState>? kts = null;

            var capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.KartenterminalAbrufen())
                    {
                        kts = capi.getKartenterminals();
                    }
                }
            }
            catch (Exception ex) { }

            return kts;
        }
    }
}
