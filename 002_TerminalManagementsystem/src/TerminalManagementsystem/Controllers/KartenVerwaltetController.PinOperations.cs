using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CardService;
using KMMS.Connected_Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KartenVerwaltetController : Controller
    {
#if false // duplicate member; the built copy is in KartenVerwaltetController.cs
        private readonly TMSContext _context;
#endif

        public async Task<JsonResult> PinVerify(string? ipAddress, string? provider, string? passwort, string? smcbPin, string? iccsn, string kontext, bool remotePin)
        {
            string? errormessage = null;
            string? message = null;
            string? pinstatus = null;

            if (ipAddress != null && provider != null)
            {
                if (passwort != null)
                {
                    try
                    {
                        KonnektorKarte? konnektorKarte = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).Include(k => k.KonnektorKontext.Konnektor).FirstOrDefaultAsync(k => k.ICCSN == iccsn);

                        if (konnektorKarte != null)
                        {
                            List<KonnektorWorkplace> ktArbeitsplaetze = await _context.KonnektorWorkplace.Include(w => w.KonnektorKartenterminal).Include(w => w.KonnektorKartenterminal.KonnektorKontext).Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && w.KonnektorKartenterminal.CtId == konnektorKarte.CtId).ToListAsync();

                            if (ktArbeitsplaetze.Count > 0)
                            {
                                KonnektorServiceVersion? versionInfo = await _context.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && s.KonnektorServiceInfo.ServiceName == "CardService" && s.Version == "8.1.2").FirstOrDefaultAsync();

                                string? CardServiceEndpoint = null;
                                if (versionInfo != null)
                                {
                                    if (versionInfo.Endpoint != null)
                                    {
                                        CardServiceEndpoint = versionInfo.Endpoint;
                                    }
                                    else
                                    {
                                        CardServiceEndpoint = versionInfo.EndpointTLS;
                                    }
                                }

                                if (CardServiceEndpoint != null)
                                {
                                    string? pintyp = null;
                                    List<string> arbeitsplaetze = ktArbeitsplaetze.Select(a => a.WorkplaceId).Distinct().ToList();

                                    switch (konnektorKarte.CardType)
                                    {
                                        case "EGK":
                                            pintyp = "PIN.CH";
                                            break;
                                        case "HBA":
                                            pintyp = "PIN.CH";
                                            break;
                                        case "SMCB":
                                            pintyp = "PIN.SMC";
                                            break;
                                    }

                                    ContextType ctx = new ContextType
                                    {
                                        MandantId = konnektorKarte.KonnektorKontext.MandantId,
                                        ClientSystemId = konnektorKarte.KonnektorKontext.ClientSystemId,
                                        WorkplaceId = konnektorKarte.KonnektorKontext.WorkplaceId,
                                        UserId = null
                                    };
                                    PinVerify verifyValue = new PinVerify()
                                    {
                                        CardHandle = konnektorKarte.CardHandle,
                                        PinTyp = pintyp,
                                        Context = ctx
                                    };
                                    if (pintyp == "PIN.CH" && remotePin)
                                    {
                                        verifyValue.Password = passwort;
                                    }

                                    X509Certificate2? konnCertificate = null;
                                    if (konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert != null)
                                    {
                                        konnCertificate = new X509Certificate2(Convert.FromBase64String(konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert));
                                    }

                                    KonnektorClientConnection? kCon = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && k.ClientSystemId == konnektorKarte.KonnektorKontext.ClientSystemId).FirstOrDefaultAsync();

                                    X509Certificate2? TMSCertificate = null;
                                    string? TMSUser = null;
                                    string? TMSPasswort = null;
                                    if (kCon != null)
                                    {
                                        if (kCon.ClientCert != null)
                                        {
                                            TMSCertificate = new X509Certificate2(Convert.FromBase64String(kCon.ClientCert));
                                        }
                                        TMSUser = kCon.ClientUser;
                                        TMSPasswort = kCon.ClientPasswort;
                                    }

                                    try
                                    {
                                        if (provider == "secunet")
                                        {
                                            OperatePIN operatePIN = new OperatePIN(_context);
                                            string[] ktxt = kontext.Split('/');
                                            var workplaceIds = ktxt[0].Split(":>");

                                            KonnektorKartenterminal? kKartenterminal = await _context.KonnektorKartenterminal.Where(k => k.CtId == konnektorKarte.CtId).FirstOrDefaultAsync();

                                            if (kKartenterminal != null)
                                            {
                                                if (ktxt.Length == 5 && workplaceIds.Length == 3)
                                                {
                                                    ContextGet ctxGet = new ContextGet()
                                                    {
                                                        MandantId = ktxt[3],
                                                        ClientSystemId = ktxt[1],
                                                        WorkplaceId = workplaceIds[2],
                                                    };

                                                    var verifyResponse = await operatePIN.PinVerifySecunet(ipAddress, int.Parse(await Parameters.GetParameter(_context, "KTDiscoveryPort", "4742", "4742")), verifyValue.PinTyp, passwort, (konnektorKarte.CardType == "HBA" ? smcbPin : null), remotePin, "30", iccsn, false, ctxGet);

                                                    message = $"Ergebnis {konnektorKarte.CardType} {iccsn}: " + verifyResponse.Message;
                                                    pinstatus = "VERIFIED";
                                                }
                                                else
                                                {
                                                    errormessage = "Der Kontext kann nicht aus der Anzeige gelesen werden.";
                                                }
                                            }
                                            else
                                            {
                                                errormessage = "Das Kartenterminal konnte nicht gefunden werden.";
                                            }
                                        }
                                        else if (provider == "kocobox")
                                        {
                                            if (iccsn == null || kontext == null)
                                            {
                                                errormessage = "Die ICCSN und/oder Kontext wurden nicht angegeben.";
                                            }
                                        }
                                        else
                                        {
                                            OperatePIN operatePIN = new OperatePIN(_context);
                                            var verifyResponse = await operatePIN.PinVerify(CardServiceEndpoint, verifyValue, konnCertificate, TMSCertificate, TMSUser, TMSPasswort);

                                            var PinResult = verifyResponse.PinResult.ToString();
                                            var LeftTries = verifyResponse.LeftTries;
                                            if (LeftTries != null)
                                            {
                                                message = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {PinResult}, Anzahl der restlichen Versuche => {LeftTries}";

                                                // Statusänderung in der TMS.Database nachziehen
                                                konnektorKarte.PinStatus = PinResult == "REJECTED" ? $"VERIFIABLE (Versuche={LeftTries})" : PinResult;

                                                // Änderungen in Tabelle KonnektorKarte abspeichern
                                                _context.KonnektorKarte.Update(konnektorKarte);
                                                await _context.SaveChangesAsync();
                                            }
                                            else
                                            {
                                                message = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {PinResult}";

                                                if (PinResult.ToLower() == "ok")
                                                {
                                                    // Statusänderung in der TMS.Database nachziehen
                                                    konnektorKarte.PinStatus = "VERIFIABLE (Versuche=3)";

                                                    // Änderungen in Tabelle KonnektorKarte abspeichern
                                                    _context.KonnektorKarte.Update(konnektorKarte);
                                                    await _context.SaveChangesAsync();

                                                    KarteVerwaltet? karteVerwaltet = await _context.KarteVerwaltet.Where(k => k.ICCSN == iccsn).FirstOrDefaultAsync();

                                                    if (karteVerwaltet != null)
                                                    {
                                                        karteVerwaltet.KartenPin = null;
                                                        _context.KarteVerwaltet.Update(karteVerwaltet);
                                                        await _context.SaveChangesAsync();
                                                    }                                               
                                                }
                                            }
                                            pinstatus = konnektorKarte.PinStatus;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        errormessage = e.GetBaseException().Message;
                                    }
                                }
                                else
                                {
                                    errormessage = "Der Kartenservice konnte zum Konnektor \"" + konnektorKarte.KonnektorKontext.Konnektor.Bezeichnung + "\" nicht bestimmt werden.";
                                }
                            }
                            else
                            {
                                errormessage = "Der Arbeitsplatz zur Karte " + konnektorKarte.ICCSN + " konnten nicht gefunden werden.";
                            }
                        }
                        else
                        {
                            errormessage = "Die Karte mit der ICCSN=" + (iccsn ?? "") + " wurde nicht als Konnektorkarte gefunden.";
                        }
                    }
                    catch (Exception e)
                    {
                        errormessage = e.GetBaseException().Message;
                    }
                }
                else
                {
                    errormessage = "Passwort ist nicht belegt.";
                }
            }
            else
            {
                errormessage = "IP-Adresse und/oder Provider sind nicht belegt.";
            }

            return Json(new { errormessage, message, pinstatus });
        }

        public async Task<JsonResult> StartPinChange(string? iccsn, string kontext, string? pintype = null)
        {
            string? errormessage = null;
            string? message = null;
            string? pinoption = null;

            if (iccsn != null)
            {
                try
                {
                    KonnektorKarte? konnektorKarte = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).FirstOrDefaultAsync(k => k.ICCSN == iccsn);

                    if (konnektorKarte != null)
                    {
                        List<KonnektorWorkplace> ktArbeitsplaetze = await _context.KonnektorWorkplace.Include(w => w.KonnektorKartenterminal).Include(w => w.KonnektorKartenterminal.KonnektorKontext).Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && w.KonnektorKartenterminal.CtId == konnektorKarte.CtId).ToListAsync();

                        if (ktArbeitsplaetze.Count > 0)
                        {
                            // Kartenterminalprodukt zum Arbeitsplatz bestimmen
                            KonnektorKartenterminalProduktInfo? kKartenterminalInfo = await _context.KonnektorKartenterminalProduktInfo.Include(p => p.KonnektorKartenterminal).Include(w => w.KonnektorKartenterminal.KonnektorKontext).Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(kt => kt.KonnektorKartenterminal.CtId == konnektorKarte.CtId).FirstOrDefaultAsync();

                            if (kKartenterminalInfo != null)
                            {
                                if (konnektorKarte.CardType == "HBA" && pintype == null)
                                {
                                    pinoption =  "<div class=\"row\">"
                                               + "<div class=\"col-1\"></div>"
                                               + "<div class=\"col-6 text-end\">Wählen Sie den PIN-Typ aus:</div>"
                                               + "<div class=\"col-4 text-start\"><input type=\"radio\" id=\"PIN.CH\" name=\"ChangePinType\" value=\"PIN.CH\" checked /><label for=\"PIN.CH\" class=\"ms-1\">PIN.CH</label><br/><input type=\"radio\" id=\"PIN.QES\" name=\"ChangePinType\" value=\"PIN.QES\" /><label for=\"PIN.QES\" class=\"ms-1\">PIN.QES</label></div></div>";
                                }
                                else
                                {
                                    message = "Der PIN-Wechselvorgang wird für die Karte mit der <br/>"
                                                + $"ICCSN={konnektorKarte.ICCSN} über das <br/>"
                                                + $"Kartenterminal \"{kKartenterminalInfo.KonnektorKartenterminal.CardTerminalName}\" mit der <br/>"
                                                + $"IP-Adresse={kKartenterminalInfo.KonnektorKartenterminal.IPAddress} durchgeführt. <br/>"
                                                + "Geben Sie am Kartenterminal die Transport-PIN ein...";
                                }
                            }
                            else
                            {
                                errormessage = "Zur Karte mit der ICCSN=" + iccsn + " wurde kein Kartenterminalprodukt gefunden.";
                            }
                        }
                        else
                        {
                            errormessage = "Der Arbeitsplatz zur Karte " + konnektorKarte.ICCSN + " konnten nicht gefunden werden.";
                        }
                    }
                    else
                    {
                        errormessage = "Die Karte mit der ICCSN=" + iccsn + " wurde nicht als Konnektorkarte gefunden.";
                    }
                }
                catch (Exception e)
                {
                    errormessage = e.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "ICCSN wurde nicht angegeben.";
            }

            return Json(new { errormessage, message, option = pinoption });
        }

        public async Task<JsonResult> PinChange(string? iccsn, string kontext, string? pintype = null)
        {
            string? errormessage = null;
            string? message = null;
            string? pinstatus = null;

            if (iccsn != null)
            {
                try
                {
                    KonnektorKarte? konnektorKarte = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).Include(k => k.KonnektorKontext.Konnektor).FirstOrDefaultAsync(k => k.ICCSN == iccsn);

                    if (konnektorKarte != null)
                    {
                        List<KonnektorWorkplace> ktArbeitsplaetze = await _context.KonnektorWorkplace
                            .Include(w => w.KonnektorKartenterminal)
                            .Include(w => w.KonnektorKartenterminal.KonnektorKontext)
                            .Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && w.KonnektorKartenterminal.CtId == konnektorKarte.CtId)
                            .ToListAsync();

                        if (ktArbeitsplaetze.Count > 0)
                        {
                            KonnektorServiceVersion? versionInfo = await _context.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && s.KonnektorServiceInfo.ServiceName == "CardService" && s.Version == "8.1.2").FirstOrDefaultAsync();

                            string? CardServiceEndpoint = null;
                            if (versionInfo != null)
                            {
                                if (versionInfo.Endpoint != null)
                                {
                                    CardServiceEndpoint = versionInfo.Endpoint;
                                }
                                else
                                {
                                    CardServiceEndpoint = versionInfo.EndpointTLS;
                                }
                            }

                            if (CardServiceEndpoint != null)
                            {
                                string? pintyp = null;
                                string? userid = null;
                                switch (konnektorKarte.CardType)
                                {
                                    case "EGK":
                                        pintyp = "PIN.CH";
                                        break;
                                    case "HBA":
                                        pintyp = pintype ?? "PIN.CH";
                                        userid = "TMS" + konnektorKarte.ICCSN;
                                        break;
                                    case "SMCB":
                                        pintyp = "PIN.SMC";
                                        break;
                                }

                                List<string> arbeitsplaetze = ktArbeitsplaetze.Select(a => a.WorkplaceId).Distinct().ToList();

                                KonnektorKontext? konnektorKontext = await _context.KonnektorKontext.Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(k => arbeitsplaetze.Contains(k.WorkplaceId)).FirstOrDefaultAsync();

                                if (konnektorKontext != null)
                                {
                                    ChangePin changePin = new ChangePin()
                                    {
                                        CardHandle = konnektorKarte.CardHandle,
                                        PinTyp = pintyp,
                                        Context = new ContextType()
                                        {
                                            MandantId = konnektorKontext.MandantId,
                                            ClientSystemId = konnektorKontext.ClientSystemId,
                                            WorkplaceId = konnektorKontext.WorkplaceId,
                                            UserId = userid
                                        }
                                    };

                                    X509Certificate2? konnCertificate = null;
                                    if (konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert != null)
                                    {
                                        konnCertificate = new X509Certificate2(Convert.FromBase64String(konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert));
                                    }

                                    KonnektorClientConnection? kCon = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(k => k.ClientSystemId == konnektorKontext.ClientSystemId).FirstOrDefaultAsync();

                                    X509Certificate2? TMSCertificate = null;
                                    string? TMSUser = null;
                                    string? TMSPasswort = null;
                                    if (kCon != null)
                                    {
                                        if (kCon.ClientCert != null)
                                        {
                                            TMSCertificate = new X509Certificate2(Convert.FromBase64String(kCon.ClientCert));
                                        }
                                        TMSUser = kCon.ClientUser;
                                        TMSPasswort = kCon.ClientPasswort;
                                    }

                                    try
                                    {
                                        OperatePIN operatePIN = new OperatePIN(_context);
                                        var changePinResponse = await operatePIN.ChangePin(CardServiceEndpoint, changePin, konnCertificate, TMSCertificate, TMSUser, TMSPasswort, 100000);

                                        if (changePinResponse.Status.Error != null)
                                        {
                                            errormessage = string.Empty;
                                            foreach (ErrorTrace t in changePinResponse.Status.Error.Trace)
                                            {
                                                errormessage += t.ErrorText;

                                                if (t != changePinResponse.Status.Error.Trace.Last())
                                                {
                                                    errormessage += " | ";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var PinResult = changePinResponse.PinResult.ToString();
                                            var LeftTries = changePinResponse.LeftTries;
                                            if (LeftTries != null)
                                            {
                                                message = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {PinResult}, Anzahl der restlichen Versuche => {LeftTries}";

                                                // Statusänderung in der TMS.Database nachziehen
                                                konnektorKarte.PinStatus = PinResult == "REJECTED" ? $"VERIFIABLE (Versuche={LeftTries})" : PinResult;

                                                // Änderungen in Tabelle KonnektorKarte abspeichern
                                                _context.KonnektorKarte.Update(konnektorKarte);
                                                await _context.SaveChangesAsync();
                                            }
                                            else
                                            {
                                                message = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {PinResult}";

                                                if (PinResult.ToLower() == "ok")
                                                {
                                                    // Statusänderung in der TMS.Database nachziehen
                                                    konnektorKarte.PinStatus = "VERIFIABLE (Versuche=3)";

                                                    // Änderungen in Tabelle KonnektorKarte abspeichern
                                                    _context.KonnektorKarte.Update(konnektorKarte);
                                                    await _context.SaveChangesAsync();

                                                    KarteVerwaltet? karteVerwaltet = await _context.KarteVerwaltet.Where(k => k.ICCSN == iccsn).FirstOrDefaultAsync();

                                                    if (karteVerwaltet != null)
                                                    {
                                                        karteVerwaltet.KartenPin = null;
                                                        _context.KarteVerwaltet.Update(karteVerwaltet);
                                                        await _context.SaveChangesAsync();
                                                    }
                                                }
                                            }
                                            pinstatus = konnektorKarte.PinStatus;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        errormessage = e.GetBaseException().Message;
                                    }
                                }
                                else
                                {
                                    if (arbeitsplaetze.Count == 1)
                                    {
                                        errormessage = "Der Arbeitsplatz " + String.Join(",", arbeitsplaetze) + " konnte in den Kontexten nicht gefunden werden.";
                                    }
                                    else
                                    {
                                        errormessage = "Die Arbeitsplätze " + String.Join(",", arbeitsplaetze) + " konnten in den Kontexten nicht gefunden werden.";
                                    }
                                }
                            }
                            else
                            {
                                errormessage = "Der Kartenservice konnte zum Konnektor \"" + konnektorKarte.KonnektorKontext.Konnektor.Bezeichnung + "\" nicht bestimmt werden.";
                            }
                        }
                        else
                        {
                            errormessage = "Der Arbeitsplatz zur Karte " + konnektorKarte.ICCSN + " konnten nicht gefunden werden.";
                        }
                    }
                    else
                    {
                        errormessage = "Die Karte mit der ICCSN=" + iccsn + " wurde nicht als Konnektorkarte gefunden.";
                    }
                }
                catch (Exception e)
                {
                    errormessage = e.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "ICCSN wurde nicht angegeben.";
            }

            return Json(new { errormessage, message, pinstatus });
        }

        public async Task<JsonResult> StartPinUnblock(string? iccsn, string? pintype = null)
        {
            string? errormessage = null;
            string? message = null;
            string? pinoption = null;

            if (iccsn != null)
            {
                try
                {
                    KonnektorKarte? konnektorKarte = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).FirstOrDefaultAsync(k => k.ICCSN == iccsn);

                    if (konnektorKarte != null)
                    {
                        // Kartenterminalprodukt zum Arbeitsplatz bestimmen
                        KonnektorKartenterminalProduktInfo? kKartenterminalInfo = await _context.KonnektorKartenterminalProduktInfo.Include(p => p.KonnektorKartenterminal).Include(w => w.KonnektorKartenterminal.KonnektorKontext).Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(kt => kt.KonnektorKartenterminal.CtId == konnektorKarte.CtId).FirstOrDefaultAsync();

                        if (kKartenterminalInfo != null)
                        {
                            if (konnektorKarte.CardType == "HBA" && pintype == null)
                            {
                                pinoption = "<div class=\"row\">"
                                           + "<div class=\"col-1\"></div>"
                                           + "<div class=\"col-6 text-end\">Wählen Sie den PIN-Typ aus:</div>"
                                           + "<div class=\"col-4 text-start\"><input type=\"radio\" id=\"PIN.CH\" name=\"ChangePinType\" value=\"PIN.CH\" checked /><label for=\"PIN.CH\" class=\"ms-1\">PIN.CH</label><br/><input type=\"radio\" id=\"PIN.QES\" name=\"ChangePinType\" value=\"PIN.QES\" /><label for=\"PIN.QES\" class=\"ms-1\">PIN.QES</label></div></div>";
                            }
                            else
                            {
                                message = $"Der UnblockPIN-Vorgang wird für die Karte mit der <br/>" +
                                            $"ICCSN={konnektorKarte.ICCSN} über das <br/>" +
                                            $"Kartenterminal \"{kKartenterminalInfo.KonnektorKartenterminal.CardTerminalName}\" mit der <br/>" +
                                            $"IP-Adresse={kKartenterminalInfo.KonnektorKartenterminal.IPAddress} durchgeführt. <br/>" +
                                            $"Geben Sie am Kartenterminal die PUK ein...";
                            }
                        }
                        else
                        {
                            errormessage = "Zur Karte mit der ICCSN=" + iccsn + " wurde kein Kartenterminalprodukt gefunden.";
                        }
                    }
                    else
                    {
                        errormessage = "Die Karte mit der ICCSN=" + iccsn + " wurde nicht als Konnektorkarte gefunden.";
                    }
                }
                catch (Exception e)
                {
                    errormessage = e.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "ICCSN wurde nicht angegeben.";
            }

            return Json(new { errormessage, message, option = pinoption });
        }

        public async Task<JsonResult> PinUnblock(string? iccsn, string? pintype = null)
        {
            string? errormessage = null;
            string? message = null;
            string? pinstatus = null;

            if (iccsn != null)
            {
                try
                {
                    KonnektorKarte? konnektorKarte = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).Include(k => k.KonnektorKontext.Konnektor).FirstOrDefaultAsync(k => k.ICCSN == iccsn);

                    if (konnektorKarte != null)
                    {
                        List<KonnektorWorkplace> ktArbeitsplaetze = await _context.KonnektorWorkplace.Include(w => w.KonnektorKartenterminal).Include(w => w.KonnektorKartenterminal.KonnektorKontext).Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && w.KonnektorKartenterminal.CtId == konnektorKarte.CtId).ToListAsync();

                        if (ktArbeitsplaetze.Count > 0)
                        {
                            KonnektorServiceVersion? versionInfo = await _context.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId && s.KonnektorServiceInfo.ServiceName == "CardService" && s.Version == "8.1.2").FirstOrDefaultAsync();

                            string? CardServiceEndpoint = null;
                            if (versionInfo != null)
                            {
                                if (versionInfo.Endpoint != null)
                                {
                                    CardServiceEndpoint = versionInfo.Endpoint;
                                }
                                else
                                {
                                    CardServiceEndpoint = versionInfo.EndpointTLS;
                                }
                            }

                            if (CardServiceEndpoint != null)
                            {
                                string? pintyp = null;
                                string? userid = null;
                                switch (konnektorKarte.CardType)
                                {
                                    case "EGK":
                                        pintyp = "PIN.CH";
                                        break;
                                    case "HBA":
                                        pintyp = pintype ?? "PIN.CH";
                                        userid = "TMS" + konnektorKarte.ICCSN;
                                        break;
                                    case "SMCB":
                                        pintyp = "PIN.SMC";
                                        break;
                                }

                                List<string> arbeitsplaetze = ktArbeitsplaetze.Select(a => a.WorkplaceId).Distinct().ToList();

                                KonnektorKontext? kontext = await _context.KonnektorKontext.Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(k => arbeitsplaetze.Contains(k.WorkplaceId)).FirstOrDefaultAsync();

                                if (kontext != null)
                                {
                                    UnblockPin unblockPin = new UnblockPin()
                                    {
                                        CardHandle = konnektorKarte.CardHandle,
                                        PinTyp = pintyp,
                                        SetNewPin = true,
                                        SetNewPinSpecified = true,
                                        Context = new ContextType()
                                        {
                                            MandantId = kontext.MandantId,
                                            ClientSystemId = kontext.ClientSystemId,
                                            WorkplaceId = kontext.WorkplaceId,
                                            UserId = userid
                                        }
                                    };

                                    X509Certificate2? konnCertificate = null;
                                    if (konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert != null)
                                    {
                                        konnCertificate = new X509Certificate2(Convert.FromBase64String(konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert));
                                    }

                                    KonnektorClientConnection? kCon = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(k => k.ClientSystemId == kontext.ClientSystemId).FirstOrDefaultAsync();

                                    X509Certificate2? TMSCertificate = null;
                                    string? TMSUser = null;
                                    string? TMSPasswort = null;
                                    if (kCon != null)
                                    {
                                        if (kCon.ClientCert != null)
                                        {
                                            TMSCertificate = new X509Certificate2(Convert.FromBase64String(kCon.ClientCert));
                                        }
                                        TMSUser = kCon.ClientUser;
                                        TMSPasswort = kCon.ClientPasswort;
                                    }

                                    try
                                    {
                                        OperatePIN operatePIN = new OperatePIN(_context);
                                        var unblockPinResponse = await operatePIN.UnblockPin(CardServiceEndpoint, unblockPin, konnCertificate, TMSCertificate, TMSUser, TMSPasswort, 100000);

                                        if (unblockPinResponse.Status.Error != null)
                                        {
                                            errormessage = string.Empty;
                                            foreach (ErrorTrace t in unblockPinResponse.Status.Error.Trace)
                                            {
                                                errormessage += t.ErrorText;

                                                if (t != unblockPinResponse.Status.Error.Trace.Last())
                                                {
                                                    errormessage += " | ";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var PinResult = unblockPinResponse.PinResult.ToString();
                                            var LeftTries = unblockPinResponse.LeftTries;
                                            if (LeftTries != null)
                                            {
                                                message = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {PinResult}, Anzahl der restlichen Versuche => {LeftTries}";

                                                // Statusänderung in der TMS.Database nachziehen
                                                konnektorKarte.PinStatus = PinResult == "REJECTED" ? "BLOCKED" : PinResult;

                                                // Änderungen in Tabelle KonnektorKarte abspeichern
                                                _context.KonnektorKarte.Update(konnektorKarte);
                                                await _context.SaveChangesAsync();
                                            }
                                            else
                                            {
                                                message = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {PinResult}";

                                                if (PinResult.ToLower() == "ok")
                                                {
                                                    // Statusänderung in der TMS.Database nachziehen
                                                    konnektorKarte.PinStatus = "VERIFIABLE (Versuche=3)";

                                                    // Änderungen in Tabelle KonnektorKarte abspeichern
                                                    _context.KonnektorKarte.Update(konnektorKarte);
                                                    await _context.SaveChangesAsync();

                                                    KarteVerwaltet? karteVerwaltet = await _context.KarteVerwaltet.Where(k => k.ICCSN == iccsn).FirstOrDefaultAsync();

                                                    if (karteVerwaltet != null)
                                                    {
                                                        karteVerwaltet.KartenPin = null;
                                                        _context.KarteVerwaltet.Update(karteVerwaltet);
                                                        await _context.SaveChangesAsync();
                                                    }
                                                }
                                            }
                                            pinstatus = konnektorKarte.PinStatus;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        errormessage = e.GetBaseException().Message;
                                    }
                                }
                                else
                                {
                                    if (arbeitsplaetze.Count == 1)
                                    {
                                        errormessage = "Der Arbeitsplatz " + String.Join(",", arbeitsplaetze) + " konnte in den Kontexten nicht gefunden werden.";
                                    }
                                    else
                                    {
                                        errormessage = "Die Arbeitsplätze " + String.Join(",", arbeitsplaetze) + " konnten in den Kontexten nicht gefunden werden.";
                                    }
                                }
                            }
                            else
                            {
                                errormessage = "Der Kartenservice konnte zum Konnektor \"" + konnektorKarte.KonnektorKontext.Konnektor.Bezeichnung + "\" nicht bestimmt werden.";
                            }
                        }
                        else
                        {
                            errormessage = "Der Arbeitsplatz zur Karte " + konnektorKarte.ICCSN + " konnten nicht gefunden werden.";
                        }
                    }
                    else
                    {
                        errormessage = "Die Karte mit der ICCSN=" + iccsn + " wurde nicht als Konnektorkarte gefunden.";
                    }
                }
                catch (Exception e)
                {
                    errormessage = e.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "ICCSN wurde nicht angegeben.";
            }

            return Json(new { errormessage, message, pinstatus });
        }

        #region Export

        [HttpPost]
        public async Task<IActionResult> Export()
        {
            try
            {
                // Alle gesammelten Karten in einer Liste holen
                List<KarteVerwaltet> kartenList = await _context.KarteVerwaltet
                    .OrderBy(b => b.CardType).ThenBy(b => b.ICCSN)
                    .ToListAsync();

                if (kartenList.Count > 0)
                {
                    List<string>? showColumns = await _context.PageColumnVisibility.Where(p => p.Benutzer == User.Identity.Name && p.SeitenName == "TMSGesammelteKarten" && p.Sichtbar).Select(p => p.Spaltenbezeichnung).ToListAsync();

                // StringBuilder für die CSV-Datei erstellen
                StringBuilder csvString = new StringBuilder();

                    // Header für die CSV-Datei
                    string csvHeader = AttributeGetter.DisplayName<KarteVerwaltet>("CardType") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("ICCSN") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("CardHolderName") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("KVNR") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("CertificateExpirationDate") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("COSVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("ObjectSystemVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("CardPTPersVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("DataStructureVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("LoggingVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("ATRVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("GDOVersion") + ";";
                        csvHeader += AttributeGetter.DisplayName<KarteVerwaltet>("KeyInfoVersion") + ";";

                    // Header-Zeile zur CSV-Datei hinzufügen
                    csvString.AppendLine(csvHeader);

                    // CSV-Zeilen hinzufügen
                    foreach (KarteVerwaltet k in kartenList)
                    {
                        csvString.Append(string.Format("{0};=\"{1}\";\"{2}\";{3};{4};{5};{6};{7};{8};{9};{10};{11};{12}",
                            k.CardType,
                            k.ICCSN,
                            k.CardHolderName,
                            k.KVNR,
                            k.CertificateExpirationDate,
                            k.COSVersion,
                            k.ObjectSystemVersion,
                            k.CardPTPersVersion,
                            k.DataStructureVersion,
                            k.LoggingVersion,
                            k.ATRVersion,
                            k.GDOVersion,
                            k.KeyInfoVersion)
                            );

                        if (k != kartenList.Last())
                        {
                            csvString.AppendLine();
                        }
                    }

                    string filename = "VerwalteteKarten-Liste-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".csv";

                    // Umwandeln der CSV-Datei in ein Byte-Array
                    byte[] csvBytes = System.Text.Encoding.Unicode.GetPreamble().Concat(System.Text.Encoding.Unicode.GetBytes(csvString.ToString())).ToArray();

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
                        {
                            var entry = archive.CreateEntry(filename);
                            using (var entryStream = entry.Open())
                            {
                                await entryStream.WriteAsync(csvBytes, 0, csvBytes.Length);
                            }
                        }

                        byte[] fileBytes = memoryStream.ToArray();
                        string dateiname = filename.Replace(".csv", ".zip");
                        string header = "attachment; filename=\"" + dateiname + "\"";
                        this.Response.Headers.Add("Content-Disposition", header);

                        // Rückgabe des Export-Ergebnisses
                        return File(fileBytes, "application/zip");
                    }
                }
            }
            catch (Exception e)
            {
                return StatusCode(500, e.Message);
            }

            return NoContent();
        }

        #endregion Export
    }
}
