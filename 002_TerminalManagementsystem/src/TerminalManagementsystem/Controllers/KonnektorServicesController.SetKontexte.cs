/*
 * Two JSON actions talk to a Konnektor over the vendor client library that matches its stored
 * ProductVendorID (Secunet and eHex share one library, KoCo and Rise have their own). Both actions
 * follow the same order: look up the Konnektor by Bezeichnung, create the client with the
 * configured timeout, log in, stop if the Konnektor demands a password change, do the work, and
 * then save the credentials if they differ from the stored ones. SetKonnektorKontexte compares the
 * Konnektor's call contexts with a submitted list and either returns an HTML warning about
 * contexts that would be removed or writes the list to the Konnektor. LoadKonnektorClientCert
 * creates a new client system certificate on the Konnektor, reads it back as PKCS#12, and returns
 * it base64-encoded with its issuer and expiry. Both actions report success, errors and the
 * passwordchange flag in the JSON result, not through exceptions.
 */
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using Microsoft.Extensions.Configuration;
using TerminalManagementsystem.Controllers;
using System.Net.NetworkInformation;
using APISecunetConnector.APIModel;
using SecunetConnectorAPI.CAPIControllers;
using KoCoConnector.APIModel;
using RiseConnector.APIModel;
using System.Text.Json;
using BRIRENEX.Konnektor.Controllers;
using BRIRENEX.Konnektor.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using KoCoConnector.CAPIControllers;
using RiseConnector.CAPIControllers;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;


namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController: Controller
    {

        /// <summary>
        /// Writes the submitted context list to the Konnektor named by bezeichnung. When force is
        /// false, it first collects every context the Konnektor has that is missing from
        /// kontexteString. Any such context blocks the write and produces the discrepancy HTML
        /// instead. A second call with force set to true skips the comparison and runs the vendor
        /// sync. The JSON result always carries the list that was deserialized or synced back, so
        /// the page can resend it.
        /// </summary>
        public async Task<JsonResult> SetKonnektorKontexte(string bezeichnung, string benutzer, string passwort, string kontexteString, Boolean force = false)
        {
            // These locals are returned as they stand, so any value that no branch sets reaches
            // the client as null or false.
            string message = null;
            string errormessage = null, discrepancy = null;
            string kontexte = null;
            // count stays null unless the rendering block at the end runs, so the client can tell
            // a rendered list from an error.
            int? count = null;
            Boolean passwordchange = false;
            // This call runs before the try block, so malformed JSON in kontexteString leaves the
            // method as an exception and not as an errormessage.
            List<KonnektorKontextView> konkontexte = JsonSerializer.Deserialize<List<KonnektorKontextView>>(kontexteString);
            if(bezeichnung != null)
            {
                try
                {
                    // A missing user or password stops everything before the database is touched,
                    // and the credentials are checked before each vendor login.
                    if(benutzer != null && passwort != null)
                    {

                        // The Konnektor is found by its display name, and the first match is used
                        // if the name is not unique.
                        Konnektor? kon = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                        if(kon != null)
                        {

                            // Holds (Mandant, ClientSystem, Arbeitsplatz) triples that exist on
                            // the Konnektor but not in the submitted list. It is shared by all
                            // vendor branches and read again after them to build the warning.
                            List<(string mid, string csid, string apid)> notFoundKontexte = new List<(string mid, string csid, string apid)>();
                            // The vendor is taken from the first product info row of this
                            // Konnektor, and a missing row gives null here.
                            string? providerId = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == kon.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
                            // Secunet and eHex Konnektoren are driven through the same
                            // CAPIBibliothekSecunet client.
                            if(providerId == KonnektorProvider.getProviderIdSecunet() || providerId == KonnektorProvider.getProviderIdeHex())
                            {
                                    CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(kon.IPAddress);
                                    // The HTTP client must exist before the login call, and its
                                    // timeout comes from the awaited apiTimeout value.
                                    capi.CreateClient(await apiTimeout());
                                    if(await capi.BenutzerAnmelden(benutzer, passwort))
                                    {
 
                                        // If the Konnektor requires a new password after login,
                                        // the whole block below is skipped. Only the flag reaches
                                        // the client, and the stored credentials stay as they
                                        // were.
                                        passwordchange = capi.getPasswordChange();
                                        if(!passwordchange)
                                        {
                                        // InfomodellLesen fills the client's info model, which
                                        // GetInfomodell then returns, so the read must succeed
                                        // first.
                                        if(await capi.InfomodellLesen())
                                        {
                                            CAPIInfomodell cinfomodell = capi.GetInfomodell();
                                            // With force set, notFoundKontexte stays empty, so the
                                            // sync below always runs.
                                            if(!force)
                                            {
                                                foreach (CAPIAufrufkontextMapping aufrufkontext in cinfomodell.aufrufkontexte) {
                                                    // A Konnektor context counts as present only when
                                                    // all three IDs match one submitted entry. For
                                                    // example, the same Mandant and client system on a
                                                    // different Arbeitsplatz is still reported as
                                                    // missing.
                                                    Boolean found = konkontexte.Any(k => { return k.WorkplaceId == aufrufkontext.arbeitsplatzId && k.MandantId == aufrufkontext.mandantId && k.ClientSystemId == aufrufkontext.clientSystemId; });
                                          if(!found) {
                                                        notFoundKontexte.Add((aufrufkontext.mandantId, aufrufkontext.clientSystemId, aufrufkontext.arbeitsplatzId));
                                                    }
                                                }
                                            }
                                            // One missing context is enough to skip the sync, so
                                            // nothing is written to the Konnektor until the user
                                            // confirms.
                                            if(!notFoundKontexte.Any())
                                            {
                                                (errormessage, konkontexte) = await syncContextWithSecunetConnector(capi, cinfomodell, konkontexte);
                                            }
                                            // This message is overwritten at the end in every path
                                            // where errormessage stays null, so it only serves as
                                            // an interim value.
                                            if(errormessage == null)
                                            {
                                                message = "Die Kontextliste wurde an den Konnektor " + bezeichnung + " übertragen.";
                                            }
                                        }
                                        else 
                                        {
                                            // A failed info model read still lets the credential
                                            // update below run, because the login itself
                                            // succeeded.
                                            errormessage = "Konnektor \"" + bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                        }
                                        // The credentials are written back only after a successful
                                        // login without a required password change, and only when
                                        // they differ from the stored values. Later calls
                                        // therefore reuse credentials that are known to work.
                                        if(kon.Benutzer != benutzer || kon.Passwort != passwort)
                                        {
                                            kon.Benutzer = benutzer;
                                            kon.Passwort = passwort;
                                            _context.Konnektor.Update(kon);
                                            await _context.SaveChangesAsync();
                                        }
                                        }
                                    }
                                    else 
                                    {
                                       // The login failure reason comes from the client library
                                       // and is prefixed with the Konnektor name.
                                       errormessage = "Konnektor \"" + bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                    }
                            }
                            else if(providerId == KonnektorProvider.getProviderIdKoCo())
                            {
                                    // KoCo uses its own client type, written with its full
                                    // namespace.
                                    KoCoConnector.CAPIControllers.CAPIBibliothekKoCo capikoco = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(kon.IPAddress);
                                    capikoco.CreateClient(await apiTimeout());
                                    if(await capikoco.Login(benutzer, passwort))
                                    {
 
                                        passwordchange = capikoco.getPasswordChange();
                                        if(!passwordchange)
                                        {
                                        // AskForInfoModel loads the KoCo info model that
                                        // GetInfoModel returns below.
                                        if(await capikoco.AskForInfoModel())
                                        {
                                            CAPIJsonKoCoInfomodell cinfomodell = capikoco.GetInfoModel();
                                            // The comparison runs only when the Konnektor reports
                                            // at least one CSAPS entry, so an empty KoCo model
                                            // never produces a discrepancy.
                                            if(!force && cinfomodell.CSAPS.Count > 0)
                                            {
                                                foreach (CAPIJsonKoCoCSAPS aufrufkontext in cinfomodell.CSAPS) {
                                                    // KoCo stores each context as one flat CSAPS entry,
                                                    // and the three IDs are compared the same way as for
                                                    // Secunet.
                                                    Boolean found = konkontexte.Any(k => { return k.WorkplaceId == aufrufkontext.ID_AP && k.MandantId == aufrufkontext.ID_M && k.ClientSystemId == aufrufkontext.ID_CS; });
                                                    if(!found) {
                                                        notFoundKontexte.Add((aufrufkontext.ID_M, aufrufkontext.ID_CS, aufrufkontext.ID_AP));
                                                    }
                                                }
                                            }
                                            if(!notFoundKontexte.Any())
                                            {
                                                // For KoCo the sync changes the info model object
                                                // locally. Nothing reaches the Konnektor until
                                                // StoreInfoModel writes the whole model back.
                                                cinfomodell = syncContextWithKoCoConnector(cinfomodell, konkontexte);
                                                // The write result decides between the transfer
                                                // message and the client's reason phrase.
                                                Boolean modelwrited = await capikoco.StoreInfoModel(cinfomodell);
                                                if(modelwrited) {
                                                    message = "Die Kontextliste wurde an den Konnektor " + bezeichnung + " übertragen.";
                                                } else {
                                                    errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                                }
                                            }
                                        }
                                        else 
                                        {
                                            errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                        }
                                        // This is the same conditional credential update as in the
                                        // Secunet branch, reached after any info model outcome
                                        // once login succeeded.
                                        if(kon.Benutzer != benutzer || kon.Passwort != passwort)
                                        {
                                            kon.Benutzer = benutzer;
                                            kon.Passwort = passwort;
                                            _context.Konnektor.Update(kon);
                                            await _context.SaveChangesAsync();
                                        }
                                        }
                                    }
                                    else 
                                    {
                                       errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                    }
                            }
                            else if(providerId == KonnektorProvider.getProviderIdRise())
                            {
                                    // Rise Konnektoren use CAPIBibliothekRise, whose getter
                                    // methods start with a lowercase letter.
                                    CAPIBibliothekRise capirise = new CAPIBibliothekRise(kon.IPAddress);
                                    capirise.CreateClient(await apiTimeout());
                                    if(await capirise.Login(benutzer, passwort))
                                    {
 
                                        passwordchange = capirise.getPasswordChange();
                                        if(!passwordchange)
                                        {
                                        if(await capirise.AskForInfoModel())
                                        {
                                            CAPIJsonRiseInfomodell cinfomodell = capirise.getInfoModel();
                                            // The Rise model nests contexts by Mandant, so the
                                            // comparison walks every client system and workplace
                                            // pair inside each Mandant.
                                            if(!force && cinfomodell.mandants.Count > 0)
                                            {
                                                foreach(RiseConnector.APIModel.CAPIJsonRiseMandant mandant in cinfomodell.mandants)
                                                {
                                                    foreach (CAPIJsonRiseClientSystemWorkplace csws in mandant.clientSystemWorkplaces) {
                                                        // The Mandant ID comes from the outer loop, and the
                                                        // client system and workplace IDs come from the
                                                        // inner pair.
                                                        Boolean found = konkontexte.Any(k => { return k.WorkplaceId == csws.workplaceId && k.MandantId == mandant.mandantId && k.ClientSystemId == csws.clientSystemId; });
                                                        if(!found) {
                                                            notFoundKontexte.Add((mandant.mandantId, csws.clientSystemId, csws.workplaceId));
                                                        }
                                                    }
                                                }
                                            }
                                            if(!notFoundKontexte.Any())
                                            {
                                                // As with KoCo, the sync returns a changed model
                                                // that must be stored with StoreInfoModel to take
                                                // effect.
                                                cinfomodell = syncContextWithRiseConnector(cinfomodell, konkontexte);
                                                Boolean modelwrited = await capirise.StoreInfoModel(cinfomodell);
                                                if(modelwrited) {
                                                    message = "Die Kontextliste wurde an den Konnektor " + bezeichnung + " übertragen.";
                                                } else {
                                                    errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                                                }
                                            }
                                        }
                                        else 
                                        {
                                            errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                                        }
                                        // The credentials are saved only after a successful Rise
                                        // login without a password change request.
                                        if(kon.Benutzer != benutzer || kon.Passwort != passwort)
                                        {
                                            kon.Benutzer = benutzer;
                                            kon.Passwort = passwort;
                                            _context.Konnektor.Update(kon);
                                            await _context.SaveChangesAsync();
                                        }
                                        }
                                    }
                                    else 
                                    {
                                       errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                                    }
                            }
                            else
                            {
                                    // Any other vendor ID, including none, ends here without a
                                    // connection attempt.
                                    errormessage = "Konnektorhersteller wird nicht unterstützt!";
                            }
                            // The warning is built whenever contexts were found missing, and those
                            // contexts block the write in every vendor branch.
                            if(notFoundKontexte.Any())
                            {
                                discrepancy = "<b>Wichtig:</b> Es wurde eine Diskrepanz zwischen dem Infomodell des TMS und dem Konnektor festgestellt. Wenn Sie jetzt fortfahren und auf <b>Kontexte übertragen</b> klicken, ";
                                // The sentence takes singular or plural form from the number of
                                // missing contexts. One context gives "wird der … Kontext", two or
                                // more give "werden die … Kontexte".
                                if(notFoundKontexte.Count == 1)
                                {
                                    discrepancy += "wird der in der folgenden Tabelle dargestellte Kontext dauerhaft aus dem Infomodell des Konnektors gelöscht:";
                                }
                                else
                                {
                                    discrepancy += "werden die in der folgenden Tabelle dargestellten Kontexte dauerhaft aus dem Infomodell des Konnektors gelöscht:";
                                }
                                discrepancy += "</br>";
                                discrepancy += "</br>";
                                // The Bootstrap table classes and sticky header are for the page
                                // that shows this HTML fragment.
                                discrepancy += "<table class=\"table table-bordered text-center\">";
                                discrepancy += "<thead class=\"table-header align-middle sticky-top\">";
                                discrepancy += "<tr><th>MandantId</th><th>ClientSystemId</th><th>ArbeitsplatzId</th></tr>";
                                discrepancy += "</thead><tbody>";
                                foreach((string mid, string csid, string apid) in notFoundKontexte)
                                {
                                    // The IDs come from the Konnektor and are HTML-encoded before
                                    // they are placed in the table cells.
                                    discrepancy += $"<tr><td>{System.Net.WebUtility.HtmlEncode(mid)}</td><td>{System.Net.WebUtility.HtmlEncode(csid)}</td><td>{System.Net.WebUtility.HtmlEncode(apid)}</td></tr>";
                                }
                                discrepancy += "</tbody></table>";
                                discrepancy += "</br>";
                                discrepancy += "Möchten Sie wirklich fortfahren?";
                            }
                            // This block runs whenever no error was recorded, including when a
                            // discrepancy blocked the write, so the page always receives the
                            // current list.
                            if(errormessage == null)
                            {
                                // A hidden input carries the Konnektor name with the rendered
                                // list, HTML-encoded because it is placed in an attribute value.
                                kontexte = "<input type=\"hidden\" class=\"bezeichnung\" value=\"" + System.Net.WebUtility.HtmlEncode(bezeichnung) + "\"/>";
                                // A KonnektorController is built on the same context and
                                // configuration only so that its WriteKontexte HTML rendering can
                                // be reused here.
                                var karteiController = new KonnektorController(_context, _configuration); 
                                kontexte += karteiController.WriteKontexte(konkontexte);
                                count = konkontexte.Count;
                                // With a discrepancy the success message is cleared, so the client
                                // shows only the warning and the confirmation question.
                                message = discrepancy == null ? "Die Kontexte wurden erfolgreich übertragen." : null;
                            }
                        }
                        else
                        {
                            errormessage = "Konnektor " + bezeichnung + " wurde nicht gefunden!";
                        } 
                    }

                    else 
                    {
                        errormessage = "Bitte geben Sie Benutzer und Passwort für den Konnektorzugang ein!";
                    }
                } catch (Exception ex) {
                    // The innermost exception's message is returned, which for database or HTTP
                    // errors is usually the root cause.
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else 
            {
                errormessage = "Konnektorbezeichnung wurde nicht übergeben!";
            }
            // The context list is serialized back in every outcome, so the page can resubmit it,
            // for example with force set after confirming a discrepancy.
            return Json (new
            {
                message = message,
                errormessage = errormessage,
                kontexte = kontexte,
                konkontexte = JsonSerializer.Serialize(konkontexte),
                count = count,
                discrepancy = discrepancy,
                passwordchange = passwordchange
            });
        }

        /// <summary>
        /// Creates a new certificate for the given client system on the Konnektor and returns it as
        /// a base64 PFX with issuer and expiry. Each vendor has its own way to produce the
        /// certificate and its password. The shared block near the end turns the parsed
        /// X509Certificate2 into the JSON fields. passw and certificate must both be set by a
        /// vendor branch, otherwise the method reports that no password was found.
        /// </summary>
        public async Task<JsonResult> LoadKonnektorClientCert(string bezeichnung, string benutzer, string passwort, string clientsystemid)
        {
            string? message = null, errormessage = null;
            string? certIssuer = null;
            string? certvalidity = null;
            // passw holds the PKCS#12 password, which this code generates for Secunet and reads
            // from the Konnektor's response for KoCo and Rise.
            string? passw = null;
            string? cert = null;
            bool passwordchange = false;
            // The parsed certificate stays null if parsing fails, and the final check then turns
            // that into an error.
            X509Certificate2? certificate = null;
            if(bezeichnung != null)
            {
                try
                {
                    if(benutzer != null && passwort != null)
                    {

                        Konnektor? kon = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                        if(kon != null)
                        {

                            string? providerId = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == kon.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
                            if(providerId == KonnektorProvider.getProviderIdSecunet() || providerId == KonnektorProvider.getProviderIdeHex())
                            {
                                    // Secunet addresses client systems by an internal ID stored in
                                    // the local KonnektorKontext table for this Konnektor. If that
                                    // ID is missing, no connection is made.
                                    string? clientsysteInternalId = await _context.KonnektorKontext.Where(k => k.KonnektorId == kon.KonnektorId).Where(k => k.ClientSystemId == clientsystemid).Select(k => k.ClientSystemInternalId).FirstOrDefaultAsync();
                                    if(clientsysteInternalId != null)
                                    {
                                        CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(kon.IPAddress);
                                        capi.CreateClient(await apiTimeout());
                                        if(await capi.BenutzerAnmelden(benutzer, passwort))
                                        {
                                            passwordchange = capi.getPasswordChange();
                                            if(!passwordchange)
                                            {
                                                // The PKCS#12 password is generated here, 16
                                                // characters long, and sent with the request, so the
                                                // same value can decrypt the downloaded file.
                                                passw = Password.RandomPassword(16);
                                                // generateNew asks the Konnektor to create a new ECC
                                                // key pair.
                                                CAPIClientSystemCertificate newcert = new CAPIClientSystemCertificate()
                                                {
                                                    cryptType = "ECC",
                                                    generateNew = true,
                                                    password = passw
                                                };
                                                if(await capi.ClientsystemZertifikatAnlegen(clientsysteInternalId, newcert))
                                                {

                                                    // The client system is read again after creation
                                                    // because the new certificate's internal ID is
                                                    // needed for the download.
                                                    if(await capi.ClientsystemLesen(clientsysteInternalId))
                                                    {
                                                        CAPIClientsystem clientsystem = capi.GetClientsystem();
                                                        // The last certificate in the list is taken as the
                                                        // one just created, and an empty list throws, which
                                                        // the outer catch reports.
                                                        newcert = clientsystem.certificates.Last();
                                                        await capi.ClientsystemZertifikatDownload(clientsysteInternalId, newcert.internalId);
                                                        Stream? dstr = capi.GetDownloadstream();
                                                        // The download stream is buffered into memory
                                                        // because the X509Certificate2 constructor used here
                                                        // takes a byte array.
                                                        MemoryStream ms = new MemoryStream(); 
                                                        dstr.CopyTo(ms);
                                                        try
                                                        {
                                                            // Exportable is needed so the key can be exported
                                                            // again as PFX at the end of the method.
                                                            certificate = new X509Certificate2(ms.ToArray(), passw, X509KeyStorageFlags.Exportable);
                                                        }
                                                        catch(Exception e)
                                                        {
                                                            // A parse failure goes into message and not
                                                            // errormessage. The final check then reports a
                                                            // missing password because certificate is still
                                                            // null.
                                                            message = e.Message;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        errormessage = "Konnektor \"" + bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                                    }
                                                }
                                                else 
                                                {
                                                    errormessage = "Konnektor \"" + bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                                }
                                                // The credentials are saved whether or not the
                                                // certificate steps succeeded, as long as login
                                                // worked and no password change is needed.
                                                if(kon.Benutzer != benutzer || kon.Passwort != passwort)
                                                {
                                                    kon.Benutzer = benutzer;
                                                    kon.Passwort = passwort;
                                                    _context.Konnektor.Update(kon);
                                                    await _context.SaveChangesAsync();
                                                }
                                            }
                                        }
                                        else 
                                        {
                                            errormessage = "Konnektor \"" + bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                        }
                                    }
                                    else
                                    {
                                       // This message covers a client system ID that has no
                                       // internal ID recorded for this Konnektor.
                                       errormessage = "Interne ClientsystemId nicht gefunden.";
                                    }
                            }
                            else if(providerId == KonnektorProvider.getProviderIdKoCo())
                            {
                                    CAPIBibliothekKoCo capikoco = new CAPIBibliothekKoCo(kon.IPAddress);
                                    capikoco.CreateClient(await apiTimeout());
                                    if(await capikoco.Login(benutzer, passwort))
                                    {
                                        passwordchange = capikoco.getPasswordChange();
                                        if(!passwordchange)
                                        {
                                            // KoCo removes the client system's existing
                                            // certificate before generating a new one, and a
                                            // failed delete stops the process.
                                            CAPIJsonKoCoClientCertDelete deletecert = new CAPIJsonKoCoClientCertDelete()
                                            {
                                                CS_ID = clientsystemid
                                            };
                                            if(await capikoco.LoeschenClientzertifikat(deletecert))
                                            {
                                                // The product version is read from the first product
                                                // info row and decides which algorithm name the
                                                // Konnektor accepts.
                                                string? productTypeVersion = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == kon.KonnektorId).Select(p => p.ProductTypeVersion).FirstOrDefaultAsync();
                                                string pv = productTypeVersion!;
                                                string algo = "ECC";
                                                // Only the first character of the version is parsed.
                                                // For example, "6.2.0" gives 6, which selects the
                                                // curve name, while "5.1.0" keeps plain "ECC". A
                                                // null or non-numeric version throws, and the outer
                                                // catch handles it.
                                                if(int.Parse(pv.Substring(0, 1)) >= 6)
                                                {
                                                    algo = "ECC_SEC_P256_R1";
                                                }
                                                if(await capikoco.ErzeugenClientzertifikat(clientsystemid, algo))
                                                {
                                                    // The generation response is a ZIP archive
                                                    // downloaded by the previous call.
                                                    Stream? dstr = capikoco.GetDownloadstream();
                                                    MemoryStream ms = new MemoryStream();
                                                    if(dstr != null)
                                                    {
                                                        // Entries are matched by file extension regardless
                                                        // of case. A .txt entry supplies the password, and
                                                        // .p12 entries are copied into the memory buffer.
                                                        using (var archive = new ZipArchive(dstr))
                                                        {
                                                            foreach(var entry in archive.Entries)
                                                            {
                                                                if(entry.FullName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    using var cstr = entry.Open();
                                                                    using var streamReader = new StreamReader(cstr);
                                                                    // If there are several .txt entries, passw keeps the
                                                                    // text of the last one read.
                                                                    passw = streamReader.ReadToEnd();
                                                                }
                                                                if(entry.FullName.EndsWith(".p12", StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    using var cstr = entry.Open();
                                                                    cstr.CopyTo(ms); 
                                                                }
                                                            }
                                                        }
                                                        // The buffer is parsed even if no .p12 entry was
                                                        // found, and the resulting exception text then goes
                                                        // into message.
                                                        try
                                                        {
                                                            certificate = new X509Certificate2(ms.ToArray(), passw, X509KeyStorageFlags.Exportable);
                                                        }
                                                        catch(Exception e)
                                                        {
                                                            message = e.Message;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                                    }
                                                }
                                                else 
                                                {
                                                    errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                                }
                                                // For KoCo the credential update runs only after the
                                                // old certificate was deleted successfully.
                                                if(kon.Benutzer != benutzer || kon.Passwort != passwort)
                                                {
                                                    kon.Benutzer = benutzer;
                                                    kon.Passwort = passwort;
                                                    _context.Konnektor.Update(kon);
                                                    await _context.SaveChangesAsync();
                                                }
                                            }
                                            else 
                                            {
                                                // Reached when the delete request fails, before any
                                                // new certificate is requested.
                                                errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                            }
                                        }
                                    }
                                    else 
                                    {
                                       errormessage = "Konnektor \"" + bezeichnung + "\": " + capikoco.GetReasonPhrase(true);
                                    }
                            }
                            else if(providerId == KonnektorProvider.getProviderIdRise())
                            {
                                    CAPIBibliothekRise capirise = new CAPIBibliothekRise(kon.IPAddress);
                                    capirise.CreateClient(await apiTimeout());
                                    if(await capirise.Login(benutzer, passwort))
                                    {
 
                                        passwordchange = capirise.getPasswordChange();
                                        if(!passwordchange)
                                        {
                                            // The existing client certificate list is downloaded
                                            // first, because the upload below replaces the list on
                                            // the Konnektor.
                                            if(await capirise.DownloadClientzertifikate())
                                            {
                                                List<CAPIJsonRiseClientCertificate> clientCertificates = capirise.getClientCertList();
                                                // ErzeugenClientzertifikat stores its response,
                                                // which getClientCert returns next, including the
                                                // keystore password and the base64 PKCS#12.
                                                if(await capirise.ErzeugenClientzertifikat(clientsystemid))
                                                {
                                                    CAPIJsonRiseGenClientCertificateResponse? newClientCert = capirise.getClientCert();
                                                    if(newClientCert != null)
                                                    {
                                                        passw = newClientCert.keystorePassword;
                                                        // The new certificate is appended to the downloaded
                                                        // list, so the upload keeps all existing
                                                        // certificates and adds this one.
                                                        clientCertificates.Add(new CAPIJsonRiseClientCertificate()
                                                        {
                                                            clientSystemId = clientsystemid,
                                                            pemCertificate = newClientCert.pemCertificate,
                                                            readableCertificate  = newClientCert.readableCertificate,
                                                            id = newClientCert.id
                                                        });
                                                        // The certificate is parsed only after the upload
                                                        // succeeds, so a certificate is never returned to
                                                        // the caller unless the Konnektor accepted the new
                                                        // list.
                                                        if(await capirise.UploadClientzertifikat(clientCertificates))
                                                        {
                                                            // The PKCS#12 bytes come from the generation
                                                            // response, not from the uploaded list.
                                                            byte[] bytes = Convert.FromBase64String(newClientCert.base64EncodedPKCS12!);
                                                            try
                                                            {
                                                                certificate = new X509Certificate2(bytes!, passw, X509KeyStorageFlags.Exportable);
                                                            }
                                                            catch(Exception e)
                                                            {
                                                                message = e.Message;
                                                            }
                                                        }
                                                        else 
                                                        {
                                                            errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                                                        } 
                                                    }
                                                    else
                                                    {
                                                        errormessage = "Konnektor \"" + bezeichnung + "\": Kein Client-Zertifikat zurückgemeldet.";
                                                    }
                                                }
                                                else 
                                                {
                                                    errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                                                }
                                                // The Rise credential update runs once the
                                                // certificate list download has succeeded, whatever
                                                // happens after that.
                                                if(kon.Benutzer != benutzer || kon.Passwort != passwort)
                                                {
                                                    kon.Benutzer = benutzer;
                                                    kon.Passwort = passwort;
                                                    _context.Konnektor.Update(kon);
                                                    await _context.SaveChangesAsync();
                                                }
                                            }
                                            else 
                                            {
                                                errormessage = "Konnektor \"" + bezeichnung + "\": " + capirise.getReasonPhrase(true);
                                            }
                                        }
                                    }
                                    else 
                                    {
                                       // In the Rise branch the login failure text is the reason
                                       // phrase alone, without the Konnektor name prefix.
                                       errormessage = capirise.getReasonPhrase(true);
                                    }
                            }
                            else
                            {
                                    errormessage = "Konnektorhersteller wird nicht unterstützt!";
                            }
                        }
                        else
                        {
                            errormessage = "Konnektor " + bezeichnung + " wurde nicht gefunden!";
                        }
                        // The result fields are filled only when no branch recorded an error and
                        // no password change is pending. An unknown vendor or an unknown Konnektor
                        // already has an errormessage at this point.
                        if(errormessage == null && !passwordchange)
                        {
                            if(passw != null && certificate != null)
                            {
                                // The certificate with its private key is exported as PFX without
                                // a password and base64-encoded for the JSON response.
                                cert = Convert.ToBase64String(certificate.Export(X509ContentType.Pfx));
                                certIssuer = certificate.Issuer;
                                // NotAfter is formatted as day.month.year with a 24-hour time and
                                // is reused in the success message.
                                certvalidity = certificate.NotAfter.ToString("dd.MM.yyyy HH:mm:ss");
                                message = "Das Client-Zertifikat wurde erfolgreich im Konnektor angelegt und konnte erfolgreich gelesen werden. Es ist gültig bis " + certvalidity + ".";
                            }
                            else
                            {
                                // This error also covers a certificate that failed to parse, whose
                                // exception text stays in message.
                                errormessage = "Es wurde keine Passwort für das Zertifikat gefunden!";
                            }
                        }
                    }

                    else 
                    {
                        errormessage = "Bitte geben Sie Benutzer und Passwort für den Konnektorzugang ein!";
                    }
                } 
                catch (Exception ex)
                {
                    // Any exception thrown inside the try block, including a failed version parse
                    // or an empty certificate list, is reduced to the innermost message.
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "Konnektorbezeichnung wurde nicht übergeben!";
            }
            // cert is null unless the PFX export ran, and passwordchange tells the page to ask for
            // a new Konnektor password instead of showing a certificate.
            return Json (new
            {
                message = message,
                errormessage = errormessage,
                certissuer = certIssuer,
                certvalidity = certvalidity,
                cert = cert,
                passwordchange = passwordchange
            });
        }
    }
}
