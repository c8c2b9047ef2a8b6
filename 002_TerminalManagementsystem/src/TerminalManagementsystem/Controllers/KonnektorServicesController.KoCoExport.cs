/*
 * Reads a connector's configuration through its management client and turns it into exportable
 * data, in two ways. ExportDataKoCoKonnektor logs in, loads the info model and the card terminal
 * list, and serializes contexts, the terminals they use, SMC-B cards per Mandant and the caller's
 * client authentications into indented UTF-8 JSON. GetConfigKoCoKonnektor uses the database to
 * pick an SMC-B in a known, boarded card terminal, verifies its stored PIN remotely, and then asks
 * the connector for its configuration export, returning the file bytes and the password read back
 * from the client. Both report handled failures as an empty byte array plus a message; only the
 * first also turns exceptions into a message.
 */
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using System.Linq;
using System.Text;
using System.Text.Json;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// Returns the JSON bytes and a null message on success, otherwise an empty array with the
        /// CAPI reason phrase or, for exceptions, the exception message prefixed with the connector
        /// address. Client authentications are not read from the connector but copied from the
        /// caller's list.
        /// </summary>
        public static async Task<(byte[], string)> ExportDataKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, List<KonnektorClientConnection> clientauths)
        {
            byte[] nbytes = new byte[0];
            CAPIJsonKoCoInfomodell _Infomodel = new CAPIJsonKoCoInfomodell();
            List<CAPIJsonKoCoKARTENTERMINAL> kts = new List<CAPIJsonKoCoKARTENTERMINAL>();

            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress, null);

            try
            {
                // Created inside the try so a setup failure also becomes a message; the fixed
                // value 10000 is passed here where GetConfigKoCoKonnektor passes apiTimeout().
                capi.CreateClient(10000);  // <-- hier den CAPIClient anlegen
                if (await capi.Login(con.Benutzer, con.Passwort))                                      // <-- hier das Login im Konnektor ausführen
                {
                    if (await capi.AskForInfoModel())                                                      // <-- hier die bestehende Konfiguration im Konnektor anfragen
                    {
                        _Infomodel = capi.GetInfoModel();
                        // A connector that returns no context entries is reported as an error, so
                        // the terminal list is only fetched when there is something to export.
                        if (_Infomodel.CSAPS.Count > 0)
                        {
                            if (await capi.KartenterminalAbrufen())
                            {
                                kts = capi.GetKartenterminals();
                            }
                            else
                            {
                                return (nbytes, capi.GetReasonPhrase(true));
                            }
                        }
                        else
                        {
                            return (nbytes, $"Der Konnektor \"{con.IPAddress}\" hat keine Kontexte geliefert.");
                        }
                    }
                    else
                    {
                        return (nbytes, capi.GetReasonPhrase(true));
                    }
                }
                else
                {
                    return (nbytes, capi.GetReasonPhrase(true));
                }

                List<KonnektorKontextExport> Kontexte = new List<KonnektorKontextExport>();
                List<KonnektorKartenterminalExport> Kartenterminals = new List<KonnektorKartenterminalExport>();

                foreach (var csaps in _Infomodel.CSAPS)
                {
                    // KT2M links a Mandant (ID_L) to terminal IDs (ID_R); only these terminals can
                    // appear in this context.
                    List<string> ktAssignedtoMandant = _Infomodel.KT2M.Where(m => m.ID_L == csaps.ID_M).Select(c => c.ID_R).ToList();
                    // Local (KT2AP) and remote (KTE2AP) terminals of the workplace are both
                    // narrowed to the Mandant's terminals. Example: KT2M gives ct1, ct2, ct3;
                    // KT2AP has ct1 and KTE2AP has ct2 and ct4 for this workplace; then spkt is
                    // [ct1], rsct is [ct2] and ct4 is dropped.
                    List<string> spkt = _Infomodel.KT2AP.Where(c => c.ID_L == csaps.ID_AP && ktAssignedtoMandant.Contains(c.ID_R)).Select(c => c.ID_R).ToList();
                    List<string> rsct = _Infomodel.KTE2AP.Where(c => c.ID_L == csaps.ID_AP && ktAssignedtoMandant.Contains(c.ID_R)).Select(c => c.ID_R).ToList();
                    // Each terminal used by at least one context is listed once overall, even when
                    // contexts share it; in the example ct1 and ct2 are added, ct3 is not because
                    // this workplace uses neither list for it.
                    foreach (var ctid in ktAssignedtoMandant)
                    {
                        if (spkt.Contains(ctid) || rsct.Contains(ctid))
                        {
                            if (!Kartenterminals.Select(c => c.CtId).Contains(ctid))
                            {
                                var KTData = kts.Where(c => c.CTID == ctid).FirstOrDefault();
                                // A terminal ID with no entry in the fetched terminal list is left
                                // out of the terminal section but still appears in the context's
                                // lists.
                                if (KTData != null)
                                {
                                    Kartenterminals.Add(new KonnektorKartenterminalExport { KartenterminalName = KTData.HOSTNAME, MACAdresse = KTData.MAC_ADRESS, CtId = KTData.CTID });
                                }
                            }
                        }
                    }

                    // Remote-PIN terminals are matched on both Mandant and workplace and are not
                    // narrowed through KT2M like the two lists above.
                    Kontexte.Add(
                        new KonnektorKontextExport
                        {
                            MandantId = csaps.ID_M,
                            ClientSystemId = csaps.ID_CS,
                            ArbeitsplatzId = csaps.ID_AP,
                            LokalKartenterminals = spkt,
                            RemoteKartenterminals = rsct,
                            RemotePinKartenterminals = _Infomodel.RPINKTS.Where(c => c.ID_M == csaps.ID_M).Where(x => x.ID_AP == csaps.ID_AP)
                                                        .Select(c => c.ID_KT).ToList()
                        }
                        );
                }

                List<KonnektorKartenExport> Karten = new List<KonnektorKartenExport>();
                // SMB2M links a Mandant (ID_L) to an SMC-B entry (ID_R); the result keeps one
                // entry per ICCSN collecting all its Mandants, so (M1, s1) and (M2, s1) give one
                // card with MandantIds [M1, M2].
                foreach (var smcb in _Infomodel.SMB2M)
                {
                    // First throws when the SMC-B entry has no match in SMBEN; the catch below
                    // then turns the whole export into an error message.
                    string iccsn = _Infomodel.SMBEN.Where(s => s.ID == smcb.ID_R).Select(s => s.ICCSN).First();
                    KonnektorKartenExport? KartenData = Karten.Where(k => k.Icssn == iccsn).FirstOrDefault();
                    if (KartenData == null)
                    {
                        Karten.Add(new KonnektorKartenExport { Icssn = iccsn, Kartentyp = "SMCB", MandantIds = new List<string> { smcb.ID_L } });
                    }
                    else
                    {
                        if (!KartenData.MandantIds.Contains(smcb.ID_L))
                        {
                            KartenData.MandantIds.Add(smcb.ID_L);
                        }
                    }
                }

                List<KonnektorClientAuthentifikationExport> Clientauths = new List<KonnektorClientAuthentifikationExport>();
                foreach (var ca in clientauths)
                {
                    Clientauths.Add(new KonnektorClientAuthentifikationExport
                    {
                        ClientSystemId = ca.ClientSystemId,
                        ClientZertifikat = ca.ClientCert,
                        ClientBenutzer = ca.ClientUser,
                        ClientPasswort = ca.ClientPasswort
                    });
                }

                KonnektorExport ko = new KonnektorExport
                {
                    Kontexte = Kontexte,
                    Kartenterminals = Kartenterminals,
                    Karten = Karten,
                    Authentifikationen = Clientauths
                };

                // Null properties are left out of the JSON, and the output is indented.
                string jsonString = JsonSerializer.Serialize(ko, new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                    WriteIndented = true
                });

                byte[] jsondata = Encoding.UTF8.GetBytes(jsonString);

                // A null message marks success for the caller.
                return (jsondata, null);
            }
            catch (Exception e)
            {
                return (nbytes, $"Konnektor \"{con.IPAddress}\": {e.Message}");
            }
        }


        /// <summary>
        /// Returns (configuration bytes, password from the client, null) on success and (empty
        /// array, null, message) otherwise. There is no catch here, so exceptions from the client,
        /// the database queries or int.Parse reach the caller.
        /// </summary>
        public async Task<(byte[], string, string)> GetConfigKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con)
        {
            byte[] nbytes = new byte[0];
            CAPIBibliothekKoCo? capi = new CAPIBibliothekKoCo(con.IPAddress, null);
            capi.CreateClient(await apiTimeout());                                //  <-- hier den CAPIClient anlegen
            if (await capi.Login(con.Benutzer, con.Passwort))                     // <-- hier das Login im Konnektor ausführen
            {
                // Gibt es eine SMC-B, die diesem Konnektor zugeordnet ist?
                List <BRIRENEX.Konnektor.Models.KonnektorKarte> Cards = await _context.KonnektorKarte
                    .Include(k => k.KonnektorKontext)
                    .Where(k => k.KonnektorKontext.KonnektorId == con.KonnektorId &&
                                k.CardType == "SMCB")
                    .GroupBy(k => k.CtId)
                    .Select(k => k.First())
                    .ToListAsync();
                // The query keeps the first SMCB card of each terminal ID among this connector's
                // contexts, so Cards holds at most one card per CtId.
                if (Cards.Any())
                {
                    // Jetzt das dazugehörende KT holen
                    BRIRENEX.Konnektor.Models.KonnektorKartenterminal? KonnektorKartenterminal = null;
                    BRIRENEX.Konnektor.Models.KonnektorKarte? Card = null;
                    // The first card whose terminal is also stored for the same connector wins; if
                    // none matches, the last lookup leaves KonnektorKartenterminal null, so Card
                    // is set whenever the terminal is.
                    foreach (BRIRENEX.Konnektor.Models.KonnektorKarte card in Cards)
                    {
                        KonnektorKartenterminal = await _context.KonnektorKartenterminal
                            .Include(kt => kt.KonnektorKontext)
                            .Where(kt => kt.CtId == card.CtId)
                            .Where(kt => kt.KonnektorKontext.KonnektorId == card.KonnektorKontext.KonnektorId)
                            .FirstOrDefaultAsync();
                        if (KonnektorKartenterminal != null)
                        {
                            Card = card;
                            break;
                        }
                    }
                    // Product information is loaded here but only checked once a PIN is known, so
                    // missing boarding, card or PIN is reported first. The boarding entry is
                    // matched on the terminal's MAC address ignoring case.
                    if (KonnektorKartenterminal != null)
                    {
                        // in den Produktinfos nach der ProductInformation suchen
                        KonnektorKartenterminalProduktInfo? ktProduktInfo = await _context.KonnektorKartenterminalProduktInfo
                            .Include(k => k.KonnektorKartenterminal)
                            .Where(k => k.KonnektorKartenterminalId == KonnektorKartenterminal.KonnektorKartenterminalId)
                            .FirstOrDefaultAsync();
                        // Jetzt den Boundingeintrag suchen
                        Boarding? boarding = await _context.Boarding.Where(b => b.MacAdresse.ToLower() == KonnektorKartenterminal.MACAddress.ToLower()).FirstOrDefaultAsync();
                        if (boarding != null)
                        {
                            // The managed card is looked up by the chosen card's ICCSN to get its
                            // stored PIN.
                            BRIRENEX.Konnektor.Models.KarteVerwaltet? karte = await _context.KarteVerwaltet.Where(k => k.ICCSN == Card.ICCSN).FirstOrDefaultAsync();
                            if (karte != null)
                            {
                                // Without a stored PIN the card cannot be verified remotely, so
                                // the export is not attempted.
                                if (karte.KartenPin != null)
                                {
                                    // Wait value read as text with default "1000" and parsed
                                    // below; a non-numeric value makes int.Parse throw.
                                    string pinVerifyDelay = await Parameters.GetParameter(_context, "WaitForPinVerifyDelay", "1000", "1000");
                                    if (ktProduktInfo == null)
                                    {
                                        return (nbytes, null, $"Für das Kartenterminal {KonnektorKartenterminal.CardTerminalName} ist keine Produktinformation vorhanden!");
                                    }
                                    // Built from the terminal's vendor ID, the boarding entry's IP
                                    // address and password, and the card's ICCSN and PIN.
                                    RemoteVerifyPin? remotePinVerify = new(_context, ktProduktInfo.ProductVendorID, boarding.IpAdresse, Card.ICCSN, boarding.Passwort, karte.KartenPin);

                                    // The SMC-B authentication request runs on its own task and is
                                    // not awaited, so WaitForPinVerify can wait for its outcome at
                                    // the same time.
                                    Task RemoteSMCBRequest = Task.Run(async () => await remotePinVerify.SMCBAuthentifizierungRequest());

                                    string? response = await remotePinVerify.WaitForPinVerify(int.Parse(pinVerifyDelay));

                                    // A null response or one containing "already connected" in any
                                    // case counts as a verified card; any other text is returned
                                    // as the error.
                                    if (response == null || response.IndexOf("already connected", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        // The export is requested for the chosen card's ICCSN.
                                        CAPIJsonKoCoExportConfigICCSN export = new CAPIJsonKoCoExportConfigICCSN { iccsn = Card.ICCSN };
                                        // <-- hier die Konfigurationsdaten vom Konnektor exportieren
                                        if (await capi.ExportKonfiguratonsdaten(export))
                                        {
                                            // Password and download stream are read from the
                                            // client only after the export call has succeeded.
                                            string pwd = capi.GetPassword();

                                            // <-- hier holen wir den Downloadstream ab
                                            Stream stream = capi.GetDownloadstream();

                                            using (var memstream = new MemoryStream())
                                            {
                                                // The stream is copied into memory so plain bytes
                                                // can be returned; the MemoryStream is disposed
                                                // after ToArray has made its copy.
                                                stream.CopyTo(memstream);

                                                return (memstream.ToArray(), pwd, null);
                                            }
                                        }
                                        else
                                        {
                                            return (nbytes, null, capi.GetReasonPhrase(true));
                                        }
                                    }
                                    else
                                    {
                                        return (nbytes, null, response);
                                    }
                                }
                                else
                                {
                                    return (nbytes, null, $"Für die SMC-B {Card.ICCSN} ist keine PIN definiert!");
                                }
                            }
                            else
                            {
                                return (nbytes, null, $"Die SMC-B {Card.ICCSN} ist nicht als verwaltete Karte aufgeführt!");
                            }
                        }
                        else
                        {
                            return (nbytes, null, $"Das Kartenterminal {KonnektorKartenterminal.CardTerminalName} ist nicht in der Boarding-Liste!");
                        }
                    }
                    else
                    {
                        // Reached when none of the cards' terminals is stored for this connector.
                        return (nbytes, null, $"Kein Kartenterminal als Träger einer SMC-B gefunden!");
                    }
                }
                else
                {
                    // Reached when no context of this connector has an SMCB card in the database.
                    return (nbytes, null, $"Keine dem Mandanten zugeordnete SMC-B gefunden!");
                }
            }
            else
            {
                // Login failed, so the reason phrase from the client is returned.
                return (nbytes, null, capi.GetReasonPhrase(true));
            }
        }
    }
}
