using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Text;
using Microsoft.Extensions.Configuration;
using BRIRENEX.Konnektor.Models;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Mvc.Formatters;
using System.Net.Http.Headers;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Reflection.Metadata;
using Microsoft.Extensions.Hosting;
using System.Net.NetworkInformation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using TerminalManagementsystem.Controllers;

namespace BRIRENEX.Konnektor.Controllers
{
    public partial class KonnektorController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorController.cs
        private readonly TMSContext _context;
        private IConfiguration _configuration;
        static private KonnektorExport? _konnektorExport = null;
#endif

        /// <summary>
        /// Importiert Karten (SMC-B) aus dem json von einem Konfigurations-Export
        /// </summary>
        /// <param name="kon">ConnectorHost</param>
        /// <param name="ks" >Kartenbezeichnungen</param>
        /// <returns>json mit errormessage</returns>
        public async Task<IActionResult> ImportKonfigKarten(string? kon, List<string> ks)
        {
            string? errormessage = null;
            string? message = "<hr/>";

            if (ks.Count > 0)
            {
                if (kon != null)
                {
                    try
                    {
                        _konnektorExport.Karten.RemoveAll(k => !ks.Contains(k.Icssn));

                        var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                        if (konnektor != null)
                        {
                            if (konnektor.LANStatus)
                            {
                                var konnektorService = new KonnektorServicesController(_context, _configuration);

                                foreach (var smcb in _konnektorExport.Karten)
                                {
                                    // create smcbname
                                    var ticks = DateTime.Now.Ticks.ToString();
                                    var smcbname = "TMS-SMCB-" + ticks.Substring(ticks.Length - 6);

                                    var res = await konnektorService.SMCBKonfigurationSubmit(konnektor.KonnektorId, smcb.Icssn, smcb.MandantIds, smcbname);

                                    var json = System.Text.Json.JsonSerializer.Serialize(res.Value);
                                    var jres = JsonSerializer.Deserialize<jres>(json);

                                    if (jres != null)
                                    {
                                        if (jres.errormessage != null)
                                        {
                                            errormessage = jres.errormessage;
                                            message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Karten: " + errormessage + "</div></div>";
                                            break;
                                        }
                                        else if (jres.message != null)
                                        {
                                            message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">" + jres.message + "</div></div>";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                errormessage = "Der Konnektor \"" + kon + "\" ist nicht online!";
                                message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Karten: " + errormessage + "</div></div>";
                            }
                        }
                        else
                        {
                            errormessage = "Der Konnektor \"" + kon + "\" wurde nicht in der Konnektorliste gefunden!";
                            message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Karten: " + errormessage + "</div></div>";
                        }
                    }
                    catch (Exception ex)
                    {
                        errormessage = ex.Message;
                        message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Karten: " + errormessage + "</div></div>";
                    }
                }
                else
                {
                    errormessage = "Es wurden nicht alle notwendigen Parameter übergeben!";
                    message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Karten: " + errormessage + "</div></div>";
                }
            }
            else
            {
                message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Es wurden keine Karten ausgewählt!</div></div>";
            }

            return new JsonResult(new { errormessage, message });
        }

        public async Task<JsonResult> GetKonnektorCredentials(string? bezeichnung)
        {
            String? benutzer = null;
            String? passwort = null;

            if (bezeichnung != null)
            {
                try
                {
                    var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                    if (konnektor != null)
                    {
                        benutzer = konnektor.Benutzer;
                        passwort = konnektor.Passwort;
                    }
                }
                catch(Exception) 
                { }
            }

            return Json(new { benutzer, passwort });
        }

        /// <summary>
        /// reads the ClientsystemId-List for the given ConnectorDescription (Bezeichnung)
        /// </summary>
        /// <param name="bezeichnung">ConnectorDescription (Bezeichnung)</param>
        /// <returns>List of all ClientsystemIds for the specified Connector</returns>
        public async Task<JsonResult> GetClientsysteme(string? bezeichnung, string? clientsystemid)
        {
            string? clientsysteme = null;
            string? errormessage = null;
            string? certIssuer = null;
            string? certvalidity = null;
            string? username = null;
            string? passwort = null;
            string? cert = null;
            string? concert = null;
            string? concertIssuer = null;
            string? concertvalidity = null;
            string? cls = null;

            if (bezeichnung != null)
            {
                try
                {
                    // collect all distinct clientsystems
                    var Clientsystems = await _context.KonnektorKontext.Include(k => k.Konnektor).Where(k => k.Konnektor.Bezeichnung == bezeichnung).Select(k => k.ClientSystemId).Distinct().Select(c => c).OrderBy(c => c).ToListAsync();
                    if (Clientsystems.Count() > 0)
                    {
                        foreach (var c in Clientsystems)
                        {
                            if ((clientsystemid == null && c == Clientsystems.First()) || c == clientsystemid)
                            {
                                clientsysteme += "<option value=\"" + c + "\" selected>" + c + "</option>";
                                cls = c;
                            }
                            else
                            {
                                clientsysteme += "<option value=\"" + c + "\">" + c + "</option>";
                            }
                        }
                    }
                    else
                    {
                        cls = "SDS";
                        clientsysteme += "<option value=\"" + cls + "\">" + cls + "</option>";
                    }

                    // collect the clientsystem-information
                    var csinfo = await _context.KonnektorClientConnection.Include(k => k.Konnektor).Where(c => c.Konnektor.Bezeichnung == bezeichnung).Where(c => c.ClientSystemId == cls).FirstOrDefaultAsync();
                    if (csinfo != null)
                    {
                        username = csinfo.ClientUser;
                        passwort = csinfo.ClientPasswort;

                        if(csinfo.ClientCert != null)
                        {
                            X509Certificate2 clientcert = new X509Certificate2(Convert.FromBase64String(csinfo.ClientCert));
                            certIssuer = clientcert.Issuer;
                            certvalidity = clientcert.NotAfter.ToString("dd.MM.yyyy HH:mm:ss");
                            cert = csinfo.ClientCert;
                        }

                        if (csinfo.Konnektor.KonnektorCert != null)
                        {
                            X509Certificate2 konnektorcert = new X509Certificate2(Convert.FromBase64String(csinfo.Konnektor.KonnektorCert));
                            concertIssuer = konnektorcert.Issuer;
                            concertvalidity = konnektorcert.NotAfter.ToString("dd.MM.yyyy HH:mm:ss");
                            concert = csinfo.Konnektor.KonnektorCert;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "Konnektor Bezeichnung wurde nicht angegeben.";
            }

            return Json(new { errormessage, clientsysteme, certIssuer, certvalidity, cert, username, passwort, concertIssuer, concertvalidity, concert });
        }

        /// <summary>
        /// GetIssuerFromCertFile from the offered PKCS12-file
        /// </summary>
        /// <param name="file">Zertifikatsdatei</param>
        /// <param name="password">Passwort</param>
        public async Task<JsonResult> GetIssuerFromCertFile(IFormFile? file, string? password)
        {
            string? errormessage = null;
            string? message = null;
            string? certIssuer = null;
            string? certvalidity = null;
            string? cert = null;

            if (file != null && 
                (file.ContentType.Contains("cert") || file.ContentType.Contains("pkcs12") || file.ContentType.Contains("pem") || file.ContentType.Contains("octet-stream")))
            {
                if (password != null)
                {
                    try
                    {
                        using (var mStream = new MemoryStream((Int32)file.Length))
                        {
                            await file.CopyToAsync(mStream);
                            mStream.Position = 0;

                            X509Certificate2? clientCert;

                            clientCert = new X509Certificate2(mStream.ToArray(), password, X509KeyStorageFlags.Exportable);
                            
                            if (clientCert != null)
                            {
                                if (clientCert.HasPrivateKey)
                                {
                                    cert = Convert.ToBase64String(clientCert.Export(X509ContentType.Pfx));
                                    certIssuer = clientCert.Issuer;
                                    certvalidity = clientCert.NotAfter.ToString("dd.MM.yyyy HH:mm:ss");
                                    message = "Das Zertifikat konnte erfolgreich gelesen werden. Es ist gültig bis " + certvalidity + ".";
                                }
                                else
                                {
                                    errormessage = "Der Private Schlüssel konnte nicht eingelesen werden!";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errormessage = ex.GetBaseException().Message;
                    }
                }
                else
                {
                    try
                    {
                        using (var mStream = new MemoryStream((Int32)file.Length))
                        {
                            await file.CopyToAsync(mStream);
                            mStream.Position = 0;

                            X509Certificate2? clientCert = null;

                            if (file.FileName.EndsWith(".pem") || file.FileName.EndsWith(".PEM"))
                            {
                                var clientKey = Encoding.UTF8.GetString(mStream.ToArray());

                                clientCert = X509Certificate2.CreateFromPem(clientKey, clientKey);
                            }
                            else
                            {
                                errormessage = "Die Zertifikatsdatei \"" + file.FileName + "\" hat nicht das richtige Format.";
                            }

                            if (clientCert != null)
                            {
                                if (clientCert.HasPrivateKey)
                                {
                                    cert = Convert.ToBase64String(clientCert.Export(X509ContentType.Pfx));
                                    certIssuer = clientCert.Issuer;
                                    certvalidity = clientCert.NotAfter.ToString("dd.MM.yyyy HH:mm:ss");
                                    message = "Das Zertifikat konnte erfolgreich gelesen werden. Es ist gültig bis " + certvalidity + ".";
                                }
                                else
                                {
                                    errormessage = "Der Private Schlüssel konnte nicht eingelesen werden!";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errormessage = ex.GetBaseException().Message;
                    }
                }
            }
            else
            {
                errormessage = "Die Zertifikatsdatei \"" + file?.FileName + "\" hat nicht das richtige Format.";
            }

            return new JsonResult(new { errormessage, message, certIssuer, certvalidity, cert });
        }

        /// <summary>
        /// reads the ConnectorCertificate from the i-du
        /// </summary>
        /// <param name="bezeichnung">Konnektor Bezeichnung</param>
        public async Task<JsonResult> FetchConnectorCertificate(string? bezeichnung)
        {
            string? errormessage = null;
            string? concertIssuer = null;
            string? concertvalidity = null;
            string? concert = null;

            if (bezeichnung != null)
            {
                try
                {
                    var konnektor = await _context.Konnektor.Where(p => p.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                    if (konnektor != null)
                    {
                        // convert konnektorcert from base64 to byte-stream
                        X509Certificate2 konCert = konnektor.KonnektorCert == null ? null : new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));

                        // get client_certificate from Connection - if any
                        X509Certificate2? clientCert = null;
                        String? clientuser = null;
                        String? clientpassword = null;

                        var cs = await _context.KonnektorClientConnection.Where(v => v.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                        if (cs != null)
                        {
                            if (cs.ClientCert != null)
                            {
                                // convert client certificate to byte-stream
                                clientCert = new X509Certificate2(Convert.FromBase64String(cs.ClientCert));
                            }
                            clientuser = cs.ClientUser;
                            clientpassword = cs.ClientPasswort;
                        }

                        // connect to the i-du
                        var getsds = new BRIRENEX.Connected_Services.GetSDS(_context, "connector.sds");

                        var reply = await getsds.Get(konnektor.IPAddress, httpSDS: "https", ConnectorCertificate: konCert, ClientCertificate: clientCert, clientUser: clientuser, clientPassword: clientpassword);

                        var newconCert = getsds.getConnectorCertificate();
                        if(newconCert != null)
                        {
                            concertIssuer = newconCert.Issuer;
                            concertvalidity = newconCert.GetExpirationDateString();
                            concert = Convert.ToBase64String(newconCert.RawData);
                        }
                        
                    }
                    else
                    {
                        errormessage = "Der Konnektor wurde mit der Bezeichnung=\"" + bezeichnung + "\" nicht gefunden.";
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            } 
            else
            {
                errormessage = "Die Konnektorbezeichnung wurde nicht angegeben.";
            }

            return new JsonResult(new { errormessage, concertIssuer, concertvalidity, concert });
        }

        /// <summary>
        /// Speichert die Client-Konfiguration für einen Konnektor und dessen ClientsystemId
        /// </summary>
        /// <param name="bezeichnung">der Konnektorname</param>
        /// <param name="clientsystemid">die Clientsystem-Id des Konnektors</param>
        /// <param name="certificate">Das Client-Zertifikat (falls vorhanden) mit privatem Schlüssel im PKCS12-Format als Base64-String kodiert oder null</param>
        /// <param name="username">Der Benutzername (falls vorhanden) zur Authentifizierung bei der Verwendung des Clientsystems oder null</param>
        /// <param name="password">Das Passwort (falls vorhanden) zur Authentifizierung bei der Verwendung des Clientsystems oder null</param>
        /// <returns>
        /// {
        ///   errormessage: Fehlermeldung oder null,
        ///   message: ausgeführte Operationen(Führt der String in Html. Der Anwender sollte in jedem Fall nochmal wissen, was genau vorgefallen ist bzw. was gerade passiert.) oder null
        /// }
        /// </returns>
        public async Task<JsonResult> StoreClientsystemConnection(String? bezeichnung, String? clientsystemid, string? certificate, String? username, String? password, string? concertificate)
        {
            String? errormessage = null;
            String? message = null;

            if (bezeichnung != null)
            {
                try
                {
                    // fetch the connection with the given Connector name and clientsystemid if it exists
                    var conconfig = await _context.KonnektorClientConnection.Include(c => c.Konnektor).Where(k => k.Konnektor.Bezeichnung == bezeichnung).Where(k => k.ClientSystemId == clientsystemid).FirstOrDefaultAsync();
                    if (conconfig != null)
                    {
                        if (certificate == null && username == null && password == null)
                        {
                            // delete Clientconnection configuration
                            _context.KonnektorClientConnection.Remove(conconfig);
                            await _context.SaveChangesAsync();
                            message = "Die Authentifikationsparameter für die ClientsystemId=\"" + clientsystemid + "\" zum Konnektor \"" + bezeichnung + "\" wurden gelöscht.<br/>";
                        }
                        else
                        {
                            if (conconfig.ClientCert != certificate)
                            {
                                // update ClientCertificate
                                conconfig.ClientCert = certificate;
                                message = "Das Client-Zertifikat für die ClientsystemId=\"" + clientsystemid + "\" zum Konnektor \"" + bezeichnung + "\" wurde aktualisiert.<br/>";
                            }

                            if (conconfig.ClientUser != username || conconfig.ClientPasswort != password)
                            {
                                // update Username/Password
                                conconfig.ClientUser = username;
                                conconfig.ClientPasswort = password;
                                message += "Die Client-Credentials für die ClientsystemId=\"" + clientsystemid + "\" zum Konnektor \"" + bezeichnung + "\" wurde aktualisiert.<br/>";
                            }

                            if (message != null)
                            {
                                // update the ClientConnection within DB
                                _context.KonnektorClientConnection.Update(conconfig);
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                message = "Die Authentifikationsparameter für die ClientsystemId=\"" + clientsystemid + "\" zum Konnektor \"" + bezeichnung + "\" wurden nicht geändert.<br/>";
                            }
                        }
                    }
                    else
                    {
                        // Is there any Certificate, Username/Password so add or change a new entry
                        if(certificate != null || username != null || password != null)
                        {
                            var konnektorId = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).Select(k => (int?)k.KonnektorId).FirstOrDefaultAsync();
                            if (konnektorId != null)
                            {
                                // create a new Clientconnection
                                conconfig = new KonnektorClientConnection
                                {
                                    KonnektorId = konnektorId.Value,
                                    ClientSystemId = clientsystemid,
                                    ClientCert = certificate,
                                    ClientUser = username,
                                    ClientPasswort = password,
                                };

                                _context.KonnektorClientConnection.Add(conconfig);
                                await _context.SaveChangesAsync();

                                message = "Die Authentifikationsparameter für die ClientsystemId=\"" + clientsystemid + "\" zum Konnektor \"" + bezeichnung + "\" wurden hinzugefügt.<br/>";
                            }
                        }
                        else
                        {
                            message = "Es wurden keine Authentifikationsparameter für die ClientsystemId=\"" + clientsystemid + "\" zum Konnektor \"" + bezeichnung + "\" erstellt.<br/>";
                        }
                    }

                    var kon = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                    if (kon != null)
                    {
                        string? tmessage = null;
                        if (kon.KonnektorCert == null && concertificate != null)
                        {
                            kon.KonnektorCert = concertificate;
                            tmessage = "Das Konnektorzertifikat zum Konnektor \"" + bezeichnung + "\" wurde hinzugefügt.";
                        }
                        else if (kon.KonnektorCert != null && concertificate == null)
                        {
                            kon.KonnektorCert = concertificate;
                            tmessage = "Das Konnektorzertifikat zum Konnektor \"" + bezeichnung + "\" wurde gelöscht.";
                        }
                        else if (kon.KonnektorCert != concertificate)
                        {
                            kon.KonnektorCert = concertificate;
                            tmessage = "Das Konnektorzertifikat zum Konnektor \"" + bezeichnung + "\" wurde aktualisiert.";
                        }

                        if (tmessage != null)
                        {
                            _context.Konnektor.Update(kon);
                            await _context.SaveChangesAsync();

                            message += tmessage;
                        }
                        else
                        {
                            message += "Das Konnektorzertifikat zum Konnektor \"" + bezeichnung + "\" wurde nicht geändert.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            }
            else
            {
                errormessage = "Konnektor Bezeichnung wurde nicht angegeben.";
            }

            return new JsonResult(new { errormessage, message });
        }

        public async Task<JsonResult> DeleteKonnektor(List<string> bezeichnungen)
        {
            string? message = null;
            string? errormessage = null;

            if (bezeichnungen.Any())
            {
                try
                {
                    foreach (var bezeichnung in bezeichnungen)
                    {
                        var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
                        if (konnektor != null)
                        {
                            // check for kartenterminal proxy dependency
                            var pexist = await _context.ProxyKartenterminal.Where(p => p.KonnektorId == konnektor.KonnektorId).AnyAsync();
                            if (pexist == true)
                            {
                                errormessage = "Der Konnektor " + bezeichnung + " ist noch mindestens in einer Kartenterminal Proxy Definition vorhanden. Bitte löschen Sie zuerst die entsprechenden Proxy-Einträge!";
                                break;
                            }
                            else
                            {
                                _context.Remove(konnektor);
                                await _context.SaveChangesAsync();

                                message += "Der Konnektor \"" + bezeichnung + "\" wurde gelöscht.<br/>";
                            }
                        }
                        else
                        {
                            errormessage = "Der Konnektor mit der Bezeichnung=\"" + bezeichnung + "\" wurde nicht gefunden.";
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "Konnektor Bezeichnung wurde nicht angegeben.";
            }

            return Json(new { errormessage, message });
        }

        public string ConvertToPEM(X509Certificate2 cert)
        {
            var certPem = new string(PemEncoding.Write("CERTIFICATE", cert.RawData));

            string? privateKeyText = null;

            using (ECDsa? ecdsa = cert.GetECDsaPrivateKey())
            {
                if (ecdsa != null)
                {
                    privateKeyText = new string(PemEncoding.Write("PRIVATE KEY", ecdsa.ExportPkcs8PrivateKey()));
                }
                else
                {
                    using (RSA? rsa = cert.GetRSAPrivateKey())
                    {
                        if (rsa != null)
                        {
                            privateKeyText = new string(PemEncoding.Write("PRIVATE KEY", rsa.ExportPkcs8PrivateKey()));
                        }
                        else
                        {
                            using (DSA? dsa = cert.GetDSAPrivateKey())
                            {
                                if (dsa != null)
                                {
                                    privateKeyText = new string(PemEncoding.Write("PRIVATE KEY", dsa.ExportPkcs8PrivateKey()));
                                }
                            }
                        }
                    }
                }
            }

            var pem = certPem + "\n" + privateKeyText;

            return pem;
        }

        /// <summary>
        /// Download ClientSystem-Zertifikat from a specific connector with a specific clientsystemid
        /// Format of the filename is:
        /// Client-Zertifikat-&lt;ClientSystemId>-&lt;Connector-Bezeichnung>-&lt;timestamp>.zip
        /// </summary>
        /// <param name="bezeichnung">Konnektor Bezeichnung</param>
        /// <param name="clientsystemid">ClientsystemId</param>
        /// <param name="clientCert">Base64 kodiertes Zertifikat im PKCS12-Format</param>
        /// <param name="pem">wether to download PEM (pem=true) or PKCS#12 (pem=false)</param>
        /// <returns>Zip-Datei, die zum Download angeboten wird</returns>
        [HttpPost]
        public async Task<IActionResult> DownloadClientCert(string? bezeichnung, string? clientsystemid, string? clientCert, bool pem)
        {
            try
            {
                if (bezeichnung != null && clientsystemid != null && clientCert != null)
                {
                    var filename = "Client-Zertifikat-" + clientsystemid + "-" + bezeichnung + "-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm");
                    var dlext = (pem == true) ? ".pem" : ".p12";

                    var certificate = Convert.FromBase64String(clientCert);
                    var password = TerminalManagementsystem.Data.Password.RandomPassword(16);

                    // load p12 Certificate
                    var clientcert = new X509Certificate2(certificate, "", X509KeyStorageFlags.Exportable);
                    byte[] certBytes = new byte[0];
                    byte[] passBytes = new byte[0];
                    if (pem)
                    {
                        // export to pem variable
                        var pemText = ConvertToPEM(clientcert);

                        // Convert PEM to byte array
                        certBytes = Encoding.UTF8.GetBytes(pemText);
                    }
                    else
                    {
                        // write to byte-Array
                        certBytes = clientcert.Export(X509ContentType.Pfx, password);
                        passBytes = Encoding.UTF8.GetBytes(password);
                    }

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                        {
                            // add file into memory-Archive
                            var zipArchiveEntry = archive.CreateEntry(filename + dlext);

                            using (var certStream = zipArchiveEntry.Open())
                            {
                                await certStream.WriteAsync(certBytes, 0, certBytes.Length);
                            }

                            if (pem == false)
                            {
                                zipArchiveEntry = archive.CreateEntry(filename + ".password");

                                using (var certStream = zipArchiveEntry.Open())
                                {
                                    await certStream.WriteAsync(passBytes, 0, passBytes.Length);
                                }
                            }
                        }

                        var contents = memoryStream.ToArray();
                        var fname = filename + ".zip";
                        var hdr = $"attachment; filename=\"" + fname + "\"";
                        Response.Headers.Add("Content-Disposition", hdr);

                        return File(contents, "application/zip");
                    }
                }
                else
                {
                    return Ok();
                }
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }

        }
    }
}
