using System.Collections.Generic;
using BRIRENEX.Connected_Services;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.Net.NetworkInformation;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Runtime.InteropServices.JavaScript;
using System.Net.Http.Json;
using TerminalManagementsystem.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;
using MimeKit;
using System.Xml.XPath;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace BRIRENEX.Konnektor.Controllers
{
    public partial class KonnektorController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorController.cs
        private readonly TMSContext _context;
#endif

        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        #region Konnektoren übernehmen

        //Konnektoren
        public async Task<JsonResult> TakeKonnektoren(List<string> ipAddresses, string http)
        {
            string message = null, errormessage = null;

            if (ipAddresses != null && ipAddresses.Count > 0)
            {
                // Aufruf aller GetSDS() Anfragen
                foreach (string ipAddress in ipAddresses)
                {
                    // bei Fehlern soll TIMEOUT=10s angezeigt werden, s.u., wenn ipAddress nicht erreichbar ist
                    try
                    {
                        GetSDS getsds = new GetSDS(_context, "connector.sds");
                        ServiceDirectory.ConnectorServices connectorservices = await getsds.Get(ipAddress, http, null, null, null, null, 10000);

                        X509Certificate2 cert = getsds.getConnectorCertificate();

                        using (var transaction = _context.Database.BeginTransaction())
                        {
                            try
                            {
                                // SuperUser setzen
                                string benutzer = null;
                                if (connectorservices != null)
                                {
                                    string h = connectorservices.ProductInformation?.ProductIdentification?.ProductVendorID;

                                    if (h != null)
                                    {
                                        if (h == KonnektorProvider.getProviderIdSecunet() ||
                                            h == KonnektorProvider.getProviderIdeHex())
                                        {
                                            benutzer = "super";
                                        }
                                        else if (h == KonnektorProvider.getProviderIdKoCo())
                                        {
                                            benutzer = "koco-root";
                                        }
                                        else if (h == KonnektorProvider.getProviderIdRise())
                                        {
                                            benutzer = "superadmin";
                                        }
                                    }
                                }


                                // neuen Konnektor anlegen & in DB updaten
                                string konnektorname = connectorservices.ProductInformation.ProductMiscellaneous.ProductName;
                                string bezeichnung = konnektorname;
                                int i = 1;
                                while (await _context.Konnektor
                                .AnyAsync(b => b.Bezeichnung == bezeichnung))
                                {
                                    bezeichnung = $"{konnektorname}-{i}";
                                    // Zähler erhöhen
                                    i++;
                                }
                                string beschreibung = $"{connectorservices.ProductInformation.ProductTypeInformation.ProductType} von {connectorservices.ProductInformation.ProductMiscellaneous.ProductVendorName}," +
                                    $" erstellt am {DateTime.Now.ToString("dd.MM.yyyy")} um {DateTime.Now.ToString("HH:mm")}.";

                                // Zertifikat hinterlegen
                                string renew = await Parameters.GetParameter(_context, "KonnektorCertRenewed",
                                    "true", "true");
                                string konnektorcert = renew == "true" && cert != null ? Convert.ToBase64String(cert.RawData) : null;

                                BRIRENEX.Konnektor.Models.Konnektor newKonnektor = new BRIRENEX.Konnektor.Models.Konnektor()
                                {
                                    IPAddress = ipAddress,
                                    HttpSDS = http,
                                    Konnektorname = konnektorname,
                                    Bezeichnung = bezeichnung,
                                    Beschreibung = beschreibung,
                                    LANStatus = true,
                                    TLSMandatory = connectorservices.TLSMandatory,
                                    ClientAutMandatory = connectorservices.ClientAutMandatory,
                                    LANTimestamp = DateTime.Now,
                                    Benutzer = benutzer,
                                    KonnektorCert = konnektorcert
                                };

                                _context.Add(newKonnektor);
                                await _context.SaveChangesAsync();

                                Boolean saved = await getsds.UpdateConnectorServices(connectorservices, newKonnektor.KonnektorId) == "OK";

                                if (!saved)
                                {
                                    await transaction.RollbackAsync();
                                    errormessage += "Der Konnektor \"" + HtmlText(bezeichnung) + "\" wurde nicht erstellt, da keine" +
                                                    " Konnektor-Services verarbeitet werden konnten!<br/>";
                                }
                                else
                                {
                                    await transaction.CommitAsync();
                                    message += "Der Konnektor \"" + HtmlText(bezeichnung) + "\" wurde erfolgreich erstellt.<br/>";
                                }

                                benutzer = null;
                            }
                            catch (Exception ex)
                            {
                                await transaction.RollbackAsync();
                                _context.ChangeTracker.Clear();
                                errormessage += ex.GetBaseException().Message + "<br/>";
                                continue;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        errormessage += e.GetBaseException().Message;
                    }
                }
            }
            else
            {
                errormessage = "Es wurde kein Konnektor zur Übernahme markiert.";
            }

            return Json(new { errormessage, message });
        }

        #endregion

        #region Betriebszustände

        public async Task<JsonResult> ShowBetriebszustand(string bezeichnung)
        {
            string errormessage = null;
            string content = null;

            if (bezeichnung != null)
            {
                Models.Konnektor konnektor = await _context.Konnektor
                    .Where(k => k.Bezeichnung == bezeichnung)
                    .FirstOrDefaultAsync();

                if (konnektor != null)
                {
                    List<KonnektorBetriebsstatus> btlist = await _context.KonnektorBetriebsstatus.Include(b => b.Konnektor)
                        .Where(b => b.Konnektor.Bezeichnung.Equals(bezeichnung)).ToListAsync();

                    if (btlist.Count > 0)
                    {
                        content += "<table class=\"table table-bordered text-center\">";
                        content += "<thead class=\"table-header sticky-top\">";
                        content += "<tr>";
                        content += "<th class=\"text-start\">" +
                                   AttributeGetter.DisplayName<KonnektorBetriebsstatus>("ErrorCondition") +
                                   "</th>";
                        content += "<th>" + AttributeGetter.DisplayName<KonnektorBetriebsstatus>("ErrorType") +
                                   "</th>";
                        content += "<th>" + AttributeGetter.DisplayName<KonnektorBetriebsstatus>("Severity") +
                                   "</th>";
                        content += "<th>" + AttributeGetter.DisplayName<KonnektorBetriebsstatus>("ValidFrom") +
                                   "</th>";
                        content += "<th class=\"text-start\">" +
                                   AttributeGetter.DisplayName<KonnektorBetriebsstatus>("Beschreibung") +
                                   "</th>";
                        content += "</tr>";
                        content += "</thead>";
                        content += "<tbody>";
                        foreach (KonnektorBetriebsstatus bt in btlist)
                        {
                            content += "<tr>";
                            content += "<td class=\"text-start\">" + HtmlText(bt.ErrorCondition) + "</td>";
                            content += "<td>" + HtmlText(bt.ErrorType) + "</td>";
                            string severity = "";
                            if (bt.Severity.ToLower() == "error" ||
                                bt.Severity.ToLower() == "fatal")
                            {
                                severity = "text-danger";
                            }
                            else if (bt.Severity.ToLower() == "warning")
                            {
                                severity = "text-warning";
                            }
                            else
                            {
                                severity = "text-success";
                            }

                            content += $"<td class=\"{severity}\">{HtmlText(bt.Severity)}</td>";
                            content += "<td>" + bt.ValidFrom.ToString("dd.MM.yyyy HH:mm:ss") + "</td>";
                            content += "<td class=\"text-start\">" +
                                       string.Join("<br/>", bt.Beschreibung.Split(';').Select(s => WebUtility.HtmlEncode(s))) +
                                       "</td>";
                            content += "</tr>";
                        }

                        content += "</tbody>";
                        content += "</table>";
                    }
                    else
                    {
                        errormessage = "Es wurden zum Konnektor \"" + HtmlText(bezeichnung) +
                                       "\" keine Betriebszustandsmeldungen gefunden!";
                    }
                }
            }
            else
            {
                errormessage = "Konnektor Bezeichnung wurde nicht angegeben";
            }

            return Json(new { errormessage, content });
        }

        #endregion

        #region Details Konnektor

        //Details Konnektor
        public async Task<JsonResult> DetailsKonnektor(string bezeichnung, string message)
        {
            string details = null;
            string errormessage = null;

            if (bezeichnung != null)
            {
                try
                {
                    Models.Konnektor konnektor = await _context.Konnektor
                        .Where(k => k.Bezeichnung == bezeichnung)
                        .FirstOrDefaultAsync();

                    if (konnektor != null)
                    {
                        // Konnektorinfos
                        details = "<dl class=\"row\">";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("Bezeichnung") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" + HtmlText(konnektor.Bezeichnung) + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("Konnektorname") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" + HtmlText(konnektor.Konnektorname) + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("Beschreibung") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" + HtmlText(konnektor.Beschreibung) + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("IPAddress") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" + HtmlText(konnektor.IPAddress) + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("LANStatus") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" + (konnektor.LANStatus
                                       ? "<div class=\"green-dot\"></div>Online"
                                       : "<div class=\"grey-dot\"></div>Offline") + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("LANTimestamp") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" +
                                   konnektor.LANTimestamp.ToString("dd.MM.yyyy HH:mm:ss") + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("TLSMandatory") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" +
                                   (konnektor.TLSMandatory ? "<div class=\"green-dot\"></div>" : "<div class=\"grey-dot\"></div>") + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("ClientAutMandatory") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" +
                                   (konnektor.ClientAutMandatory ? "<div class=\"green-dot\"></div>" : "<div class=\"grey-dot\"></div>") + "</dd>";
                        details += "<dt class=\"col-sm-3\">" +
                                   AttributeGetter.DisplayName<Models.Konnektor>("HttpSDS") + "</dt>";
                        details += "<dd class=\"col-sm-9\">" + HtmlText(konnektor.HttpSDS) + "</dd>";
                        // Zertifikat
                        if (konnektor.KonnektorCert != null)
                        {
                            X509Certificate2 cert =
                                new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));
                            details += "<dt class=\"col-sm-3\">Konnektorzertifikat Ablauf</dt>";
                            details += "<dd class=\"col-sm-9\">" + cert.GetExpirationDateString() + "</dd>";
                        }

                        details += "</dl>";

                        // Produktinformation zum Konnektor ausgeben
                        KonnektorProduktInfo produktinfo = await _context.KonnektorProduktInfo
                            .Where(i => i.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();

                        if (produktinfo != null)
                        {
                            details += "<hr/>";

                            details += " <ul id=\"myUL\">";
                            details += "<li>";
                            details += "<span class=\"caret\"><b>Produktinformation</b></span>";
                            details += "<ul class=\"nested\">";
                            details += "<table class=\"table table-bordered text-center\">";
                            details += "<thead class=\"table-header\">";
                            details += "<tr>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "InformationDate") + "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductType") +
                                       "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductTypeVersion") + "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductVendorID") + "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductCode") +
                                       "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductVersion") + "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductVendorName") + "</th>";
                            details += "<th>" +
                                       AttributeGetter.DisplayName<KonnektorProduktInfo>(
                                           "ProductName") + "</th>";
                            details += "</tr>";
                            details += "</thead>";
                            details += "<tbody>";
                            details += "<tr>";
                            details += "<td>" + produktinfo.InformationDate.ToString("dd.MM.yyyy") + "</td>";
                            details += "<td>" +
                                       HtmlText(produktinfo.ProductType) +
                                       "</td>";
                            details += "<td>" +
                                       HtmlText(produktinfo.ProductTypeVersion) + "</td>";
                            details += "<td>" +
                                       HtmlText(produktinfo.ProductVendorID) + "</td>";
                            details += "<td>" +
                                       HtmlText(produktinfo.ProductCode) +
                                       "</td>";
                            details += "<td>" +
                                       HtmlText(produktinfo.ProductVersion) + "</td>";
                            details += "<td>" +
                                       HtmlText(produktinfo.ProductVendorName) + "</td>";
                            details += "<td>" + HtmlText(produktinfo.ProductName) + "</td>";
                            details += "</tr>";
                            details += "</tbody>";
                            details += "</table>";

                            details += "</ul>";
                            details += "</li>";
                            details += "</ul>";
                        }

                        // Serviceinformationen zum Konnektor ausgeben
                        List<KonnektorServiceInfo> konnektorServices = await _context.KonnektorServiceInfo
                            .Where(i => i.KonnektorId == konnektor.KonnektorId).ToListAsync();

                        if (konnektorServices.Count > 0)
                        {
                            List<int> sids = konnektorServices.Select(s => s.KonnektorServiceInfoId).ToList();

                            List<KonnektorServiceVersion> serviceversions = await _context.KonnektorServiceVersion
                                .Where(i => sids.Contains(i.KonnektorServiceInfoId)).ToListAsync();

                            details += "<hr/>";
                            details += " <ul id=\"myUL\">";
                            details += "<li>";
                            details += "<span class=\"caret\"><b>Service Informationen</b></span>";
                            details += "<ul class=\"nested\">";
                            foreach (KonnektorServiceInfo konnektorService in konnektorServices)
                            {
                                // Informationen zum Service
                                details += "<table class=\"table table-bordered\">";
                                details += "<thead class=\"table-header\">";
                                details += "<tr>";
                                details += "<th style=\"width: 80%; word-wrap: break-word; white-space: normal; text-align: left;\">" +
                                           AttributeGetter.DisplayName<KonnektorServiceInfo>("Abstract") + "</th>";
                                details += "<th style=\"width: 20%; text-align: left;\">" +
                                           AttributeGetter.DisplayName<KonnektorServiceInfo>("ServiceName") + "</th>";
                                details += "</tr>";
                                details += "</thead>";
                                details += "<tbody>";
                                details += "<tr>";
                                details += "<td style=\"width: 80%; word-wrap: break-word; white-space: normal; text-align: left;\">" + HtmlText(konnektorService.Abstract) + "</td>";
                                details += "<td style=\"width: 20%; text-align: left;\">" + HtmlText(konnektorService.ServiceName) + "</td>";
                                details += "</tr>";
                                details += "</tbody>";
                                details += "</table>";

                                // Versionen zu diesem Service
                                List<KonnektorServiceVersion> versions = serviceversions
                                    .Where(v => v.KonnektorServiceInfoId == konnektorService.KonnektorServiceInfoId).ToList();

                                if (versions.Count > 0)
                                {
                                    details += " <ul id=\"myUL\">";
                                    details += "<li>";
                                    details += "<span class=\"caret\"><b>Service Versionen</b></span>";
                                    details += "<ul class=\"nested\">";
                                    details += "<table class=\"table table-bordered\">";
                                    details += "<thead class=\"table-header\">";
                                    details += "<tr>";
                                    details += "<th>" +
                                               AttributeGetter
                                                   .DisplayName<KonnektorServiceVersion>("Abstract") +
                                               "</th>";
                                    details += "<th>" +
                                               AttributeGetter
                                                   .DisplayName<KonnektorServiceVersion>("Endpoint") +
                                               "</th>";
                                    details += "<th>" +
                                               AttributeGetter
                                                   .DisplayName<KonnektorServiceVersion>(
                                                       "EndpointTLS") + "</th>";
                                    details += "<th>" +
                                               AttributeGetter
                                                   .DisplayName<KonnektorServiceVersion>("WSDL") +
                                               "</th>";
                                    details += "<th>" +
                                               AttributeGetter
                                                   .DisplayName<KonnektorServiceVersion>("Version") +
                                               "</th>";
                                    details += "</tr>";
                                    details += "</thead>";
                                    details += "<tbody>";
                                    foreach (KonnektorServiceVersion version in versions)
                                    {
                                        details += "<tr>";
                                        details += "<td>" + HtmlText(version.Abstract) + "</td>";
                                        details += "<td>" + HtmlText(version.Endpoint) + "</td>";
                                        details += "<td>" + HtmlText(version.EndpointTLS) + "</td>";
                                        details += "<td>" + HtmlText(version.WSDL) + "</td>";
                                        details += "<td>" + HtmlText(version.Version) + "</td>";
                                        details += "</tr>";
                                    }


                                    details += "</tbody>";
                                    details += "</table>";
                                    details += "</ul>";
                                    details += "</li>";
                                    details += "</ul>";


                                    details += "<hr/>";
                                }
                            }

                            details += "</ul>";
                            details += "</li>";
                            details += "</ul>";

                            if (message != null)
                            {
                                details += "<hr/>";
                                details += "<div class=\"text-danger mt-3\">" + HtmlText(message) + "</div>";
                            }
                        }
                    }
                    else
                    {
                        errormessage = "Der Konnektor mit der Bezeichnung=\"" + HtmlText(bezeichnung) +
                                       "\" wurde nicht gefunden.";
                    }
                }
                catch (Exception e)
                {
                    errormessage = e.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "Konnektor Bezeichnung wurde nicht angegeben.";
            }

            return Json(new { errormessage, details });
        }

        #endregion

        #region Kontexte

        //Konnektor Kontext am mandantenfähigen Konnektor
        public string WriteKontexte(List<KonnektorKontextView> konKontexte)
        {
            string content = "<table class=\"table table-bordered text-center\">";
            content += "<thead class=\"table-header sticky-top\">";
            content += "<tr>";
            content += "<th>MandantId</th><th>ClientsystemId</th>" +
                       "<th>ArbeitsplatzId</th><th>Aktion</th>";
            content += "</tr>";
            content += "</thead>";
            content += "<tbody>";
            if (konKontexte.Count > 0)
            {
                foreach (KonnektorKontextView kon in konKontexte
                             .OrderBy(m => m.MandantId).ThenBy(c => c.ClientSystemId).ThenBy(w => w.WorkplaceId))
                {
                    content += "<tr>";
                    content += $"<td class=\"mandantid{(kon.MandantId == "N/A" ? " text-danger" : "")}\">{HtmlText(kon.MandantId)}</td>";
                    content += "<td class=\"mandantinternalid\" style=\"display:none;\">" + HtmlText(kon.MandantInternalId) + "</td>";
                    content += $"<td class=\"clientsystemid{(kon.ClientSystemId == "N/A" ? " text-danger" : "")}\">{HtmlText(kon.ClientSystemId)}</td>";
                    content += "<td class=\"clientsysteminternalid\" style=\"display:none;\">" + HtmlText(kon.ClientSystemInternalId) + "</td>";
                    content += $"<td class=\"workplaceid{(kon.WorkplaceId == "N/A" ? " text-danger" : "")}\">{HtmlText(kon.WorkplaceId)}</td>";
                    content += "<td class=\"workplaceinternalid\" style=\"display:none;\">" + HtmlText(kon.WorkplaceInternalId) + "</td>";
                    content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary edit me-2\" title=\"Kontext editieren\"><i class=\"fa fa-edit\"></i></button>";
                    content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Kontext gegen Konnektor prüfen\"><i class=\"fa fa-check\"></i></button>";
                    content += "<button class=\"btn btn-sm btn-outline-danger delete\" title=\"Kontext entfernen\"><i class=\"fa fa-trash-can\"></i></button></td>";
                    content += "</tr>";
                }
            }

            content += "</tbody>";
            content += "</table>";
            return content;
        }

        //Konnektor Kontext am Einzel-Konnektor
        public string WriteKontexte(List<KonnektorKontext> konKontexte)
        {
            string content = "<table class=\"table table-bordered text-center\">";
            content += "<thead class=\"table-header sticky-top\">";
            content += "<tr>";
            content += "<th>MandantId</th><th>ClientsystemId</th>" +
                       "<th>ArbeitsplatzId</th><th>Aktion</th>";
            content += "</tr>";
            content += "</thead>";
            content += "<tbody>";
            if (konKontexte.Count > 0)
            {
                foreach (KonnektorKontext kon in konKontexte
                             .OrderBy(m => m.MandantId).ThenBy(c => c.ClientSystemId).ThenBy(w => w.WorkplaceId))
                {
                    content += "<tr>";
                    content += $"<td class=\"mandantid{(kon.MandantId == "N/A" ? " text-danger" : "")}\">{HtmlText(kon.MandantId)}</td>";
                    content += "<td class=\"mandantinternalid\" style=\"display:none;\">" + HtmlText(kon.MandantInternalId) + "</td>";
                    content += $"<td class=\"clientsystemid{(kon.ClientSystemId == "N/A" ? " text-danger" : "")}\">{HtmlText(kon.ClientSystemId)}</td>";
                    content += "<td class=\"clientsysteminternalid\" style=\"display:none;\">" + HtmlText(kon.ClientSystemInternalId) + "</td>";
                    content += $"<td class=\"workplaceid{(kon.WorkplaceId == "N/A" ? " text-danger" : "")}\">{HtmlText(kon.WorkplaceId)}</td>";
                    content += "<td class=\"workplaceinternalid\" style=\"display:none;\">" + HtmlText(kon.WorkplaceInternalId) + "</td>";
                    content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary edit me-2\" title=\"Kontext editieren\"><i class=\"fa fa-edit\"></i></button>";
                    content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Kontext gegen Konnektor prüfen\"><i class=\"fa fa-check\"></i></button>";
                    content += "<button class=\"btn btn-sm btn-outline-danger delete\" title=\"Kontext entfernen\"><i class=\"fa fa-trash-can\"></i></button></td>";
                    content += "</tr>";
                }
            }

            content += "</tbody>";
            content += "</table>";
            return content;
        }

        #endregion
    }
}
