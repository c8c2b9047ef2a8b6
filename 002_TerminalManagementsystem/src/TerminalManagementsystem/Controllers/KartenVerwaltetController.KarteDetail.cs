using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers; 

public partial class KartenVerwaltetController : Controller {
#if false // duplicate member; the built copy is in KartenVerwaltetController.cs
    private readonly TMSContext _context;
#endif

    private static string? Enc(object? value) => WebUtility.HtmlEncode(value?.ToString());

    public async Task<JsonResult> GetKarteDetail(string iccsn, string konnektor) {
        string? detail = null;
        string? errormessage = null;
        if (iccsn != null) {
            try {
                var karte = await _context.KarteVerwaltet.Where(k => k.ICCSN == iccsn).FirstOrDefaultAsync();
                if (karte != null) {
                    detail = "<dl class=\"row\">";
                    detail += "<dt class=\"col-12\"><h5>Karte Attribute<h5></dt>";
                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.CardType)) + "</dt>";
                    detail += "<dd class=\"col-8\">" + Enc(karte.CardType) + "</dd>";
                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.ICCSN)) + "</dt>";
                    detail += "<dd class=\"col-8\">" + Enc(karte.ICCSN) + "</dd>";
                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.CardHolderName)) + "</dt>";
                    detail += "<dd class=\"col-8\">" + Enc(karte.CardHolderName) + "</dd>";
                    if (karte.KVNR != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.KVNR)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.KVNR) + "</dd>";
                    }

                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.CertificateExpirationDate)) + "</dt>";
                    detail += $"<dd class=\"col-8\">{karte.CertificateExpirationDate}</dd>";
                    if (karte.KartenPin != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.KartenPin)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.KartenPin) + "</dd>";
                    }
                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.COSVersion)) + "</dt>";
                    detail += "<dd class=\"col-8\">" + Enc(karte.COSVersion) + "</dd>";
                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.ObjectSystemVersion)) + "</dt>";
                    detail += "<dd class=\"col-8\">" + Enc(karte.ObjectSystemVersion) + "</dd>";
                    if (karte.CardPTPersVersion != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.CardPTPersVersion)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.CardPTPersVersion) + "</dd>";
                    }
                    
                    if (karte.DataStructureVersion != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.DataStructureVersion)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.DataStructureVersion) + "</dd>";
                    }
                    if (karte.LoggingVersion != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.LoggingVersion)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.LoggingVersion) + "</dd>";
                    }
                    if (karte.ATRVersion != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.ATRVersion)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.ATRVersion) + "</dd>";
                    }
                    if (karte.GDOVersion != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.GDOVersion)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.GDOVersion) + "</dd>";
                    }
                    if (karte.KeyInfoVersion != null) {
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KarteVerwaltet>(nameof(karte.KeyInfoVersion)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(karte.KeyInfoVersion) + "</dd>";
                    }

                    KonnektorKarte? konnektorKarte = null;
                    if (konnektor != null) {
                        var konnektorKarten = await _context.KonnektorKarte.Include(k => k.KonnektorKontext)
                                                            .Include(k => k.KonnektorKontext.Konnektor)
                                                            .Where(k => k.ICCSN == iccsn)
                                                            .Where(k => k.KonnektorKontext.Konnektor.Bezeichnung == konnektor)
                                                            .ToListAsync();
                        if (konnektorKarten.Any()) {
                            konnektorKarte = konnektorKarten.First();
                        }
                    }

                    if (konnektorKarte != null) {
                        detail += "<dd class=\"col-12\"><hr/></dd>";
                        detail += "<dt class=\"col-12\"><h5>Zugehöriges Kartenterminal<h5></dt>";
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KonnektorKarte>(nameof(konnektorKarte.SlotId)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + Enc(konnektorKarte.SlotId) + "</dd>";
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KonnektorKarte>(nameof(konnektorKarte.InsertTime)) + "</dt>";
                        detail += "<dd class=\"col-8\">" + konnektorKarte.InsertTime.ToString("dd.MM.yyyy HH:mm:ss") + "</dd>";
                        var kartenterminal = await _context.KonnektorKartenterminal.Where(k => k.KonnektorKontextId == konnektorKarte.KonnektorKontextId)
                                                           .Where(k => k.CtId == konnektorKarte.CtId)
                                                           .FirstOrDefaultAsync();
                        if (kartenterminal != null) {
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(kartenterminal.CardTerminalName)) + "</dt>";
                            detail += "<dd class=\"col-8\">" + Enc(kartenterminal.CardTerminalName) + "</dd>";
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(kartenterminal.MACAddress)) + "</dt>";
                            detail += "<dd class=\"col-8\">" + Enc(kartenterminal.MACAddress) + "</dd>";
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(kartenterminal.IPAddress)) + "</dt>";
                            detail += "<dd class=\"col-8\">" + Enc(kartenterminal.IPAddress) + "</dd>";
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(kartenterminal.CtId)) + "</dt>";
                            detail += "<dd class=\"col-8\">" + Enc(kartenterminal.CtId) + "</dd>";

                            
                        }

                        if (karte.CardType != "SMCKT") {
                            var pinStati = await _context.KonnektorKarte.Include(k => k.KonnektorKontext)
                                                         .Include(k => k.KonnektorKontext.Konnektor)
                                                         .Where(k => k.ICCSN == karte.ICCSN)
                                                         .Select(k => new PinStatusItem {
                                                             Konnektor = k.KonnektorKontext.Konnektor.Bezeichnung,
                                                             MandantId = k.KonnektorKontext.MandantId,
                                                             PinStatus = k.PinStatus,
                                                             Pin2Status = k.Pin2Status,
                                                             GetPinStatusTimestamp = k.GetPinStatusTimestamp,
                                                             GetPin2StatusTimestamp = k.GetPin2StatusTimestamp
                                                         })
                                                         .GroupBy(k => k.MandantId)
                                                         .Select(k => k.First()).ToListAsync();
                            if (pinStati.Count > 0) {
                                detail += "<dd class=\"col-12\"><hr/></dd>";
                                detail += "<dt class=\"col-12\"><h5>PIN-Status<h5></dt>";
                                foreach (var pinstatus in pinStati) {
                                    if (pinstatus == pinStati.First()) {
                                        detail += "<dt class=\"col-4 mb-2\">" + AttributeGetter.DisplayName<PinStatusItem>(nameof(pinstatus.Konnektor)) + "</dt>";
                                        detail += "<dd class=\"col-8 mb-2\">" + Enc(pinstatus.Konnektor) + "</dd>";
                                    }
                                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<PinStatusItem>(nameof(pinstatus.MandantId)) + "</dt>";
                                    detail += "<dd class=\"col-8\">" + Enc(pinstatus.MandantId) + "</dd>";
                                    detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<PinStatusItem>(nameof(pinstatus.PinStatus)) + "</dt>";
                                    detail += "<dd class=\"col-8\">" + Enc(pinstatus.PinStatus) + "</dd>";
                                    detail += "<dt class=\"col-4 mb-1\">" + AttributeGetter.DisplayName<PinStatusItem>(nameof(pinstatus.GetPinStatusTimestamp)) + "</dt>";
                                    detail += "<dd class=\"col-8 mb-1\">" + pinstatus.GetPinStatusTimestamp.ToString("dd.MM.yyyy HH:mm:ss") + "</dd>";
                                    if (pinstatus == pinStati.Last() && pinstatus.Pin2Status != null) {
                                        detail += "<dt class=\"col-4 mt-1\">" + AttributeGetter.DisplayName<PinStatusItem>(nameof(pinstatus.Pin2Status)) + "</dt>";
                                        detail += "<dd class=\"col-8 mt-1\">" + Enc(pinstatus.Pin2Status) + "</dd>";
                                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<PinStatusItem>(nameof(pinstatus.GetPin2StatusTimestamp)) + "</dt>";
                                        detail += "<dd class=\"col-8\">" + pinstatus.GetPin2StatusTimestamp.ToString("dd.MM.yyyy HH:mm:ss") + "</dd>";

                                    }

                                }
                            }
                        }
                    }

                    detail += "</dl>";
                }
                else {
                    errormessage = "Es wurde keine Karte mit der ICCSN=\"" + Enc(iccsn) + "\" gefunden!";
                }
            }
            catch (Exception e) {
                errormessage = e.GetBaseException().Message;
            }
        }
        else {
            errormessage = "ICCSN bzw. Konnektor wurde nicht angegeben.";
        }

        return Json( new { errormessage = errormessage, detail = detail } );
    }

    public async Task<JsonResult> DeleteKarte(string iccsn) {
        string? errormessage = null;
        string? message = null;
        if (iccsn != null) {
            try {
                KarteVerwaltet? karte = await _context.KarteVerwaltet.Where(c => c.ICCSN == iccsn).FirstOrDefaultAsync();

                if (karte != null) {
                    _context.Remove(karte);
                    await _context.SaveChangesAsync();
                    message = "Die Karte mit der ICCSN=" + Enc(karte.ICCSN) + " wurde aus der Liste gelöscht.";
                }
                else {
                    errormessage = "Es wurde keine Karte mit der ICCSN=\"" + Enc(iccsn) + "\" gefunden!";
                }
            }
            catch (Exception e) {
                errormessage = e.GetBaseException().Message;
            }
        }
        else {
            errormessage = "ICCSN wurde nicht angegeben.";
        }

        return Json( new { errormessage = errormessage, message = message } );
    }

    public async Task<JsonResult> GetPins(string iccsn, bool remotePin = false) {
        string? errormessage = null;
        string? message = null;
        string? cardpin = null;
        string? cardterminalpin = null;
        string? workplaces = null;


        if (iccsn != null) {
            try {
                var karte = await _context.KarteVerwaltet.Where(k => k.ICCSN == iccsn).FirstOrDefaultAsync();
                if (karte != null) {
                    cardpin = karte.KartenPin;
                }

                // zunächst alle Konnektoren herausholen, die die Karte im Stack haben, da die Kontexte anderenfalls umfangreich werden können
                var konnektorKarten = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).Where(k => k.ICCSN == iccsn).ToListAsync();
                if (konnektorKarten.Count > 0) {
                    var kontexte = konnektorKarten.Select(k => k.KonnektorKontext).Distinct().ToList();
                    var kartenterminals = await _context.KonnektorKartenterminal.Include(kt => kt.KonnektorKontext).Where(kt => kontexte.Contains(kt.KonnektorKontext)).ToListAsync();
                    if (kartenterminals.Count > 0) {
                        var lwp = await _context.KonnektorWorkplace.Include(w => w.KonnektorKartenterminal).Where( w => kartenterminals.Contains(w.KonnektorKartenterminal)).ToListAsync();
                        if (kontexte.Count > 0) {
                            var kartenterminal = kartenterminals.Where( kt => kt.CtId == konnektorKarten.First().CtId).First();
                            var wps = lwp.Where( a => a.KonnektorKartenterminal.CardTerminalName == kartenterminal.CardTerminalName).Select( a => a.WorkplaceId).Distinct().ToList();
                            var kt = await _context.Boarding.Where( kt => kt.MacAdresse.ToLower() == kartenterminal.MACAddress.ToLower() || kt.NetworkMacAdresse.ToLower() == kartenterminal.MACAddress.ToLower()).FirstOrDefaultAsync();
                            if (kt != null) {
                                if (kt.licensed) {
                                    foreach (var kon in kontexte) {
                                        if (wps.Contains(kon.WorkplaceId)) {
                                            workplaces += $"<option value=\"{Enc(kon.MandantId)},{Enc(kon.ClientSystemId)},{Enc(kon.WorkplaceId)},{Enc(kon.KonnektorId)}\">{Enc(kon.MandantId)}, {Enc(kon.ClientSystemId)}, {Enc(kon.WorkplaceId)}</option>";
                                        }
                                        else if(!remotePin){
                                            workplaces += $"<option value=\"{Enc(kon.MandantId)},{Enc(kon.ClientSystemId)},{Enc(kon.WorkplaceId)},{Enc(kon.KonnektorId)}\">{Enc(kon.MandantId)}, {Enc(kon.ClientSystemId)}, {Enc(kon.WorkplaceId)} (entfernt)</option>";
                                        }
                                    }
                                    if (workplaces == null) {
                                        message = "Kein Arbeitsplatz für das Kartenterminal vorhanden.<br/>Ordnen Sie dem Kartenterminal " + Enc(kartenterminal.CardTerminalName) +
                                                  " einen lokalen Arbeitsplatz zu!";
                                    }
                                    else {
                                        cardterminalpin = kt.Passwort;
                                        if (remotePin) {
                                            message = $"Der VerifyPIN-Vorgang wird für die Karte mit der ICCSN={Enc(iccsn)} über das<br/>Kartenterminal \"{Enc(kartenterminal.CardTerminalName)}\" mit der IP-Adresse={Enc(kartenterminal.IPAddress)}<br/>für die oben eingestellte MandantId (Erster Wert im Aufrufkontext) durchgeführt,<br/>sobald Sie auf \"Karte verifizieren\" klicken.";
                                        }
                                        else {
                                            message = "Die PIN-Operation wird für die Karte mit der ICCSN=" + Enc(iccsn) +
                                                      " für den<br/>oben eingestellten Arbeitsplatz über das für den Arbeitsplatz eingestellte Kartenterminal durchgeführt.";
                                        }
                                    }
                                }
                                else {
                                    errormessage = "Das Kartenterminal " + Enc(kartenterminal.CardTerminalName) + " ist nicht lizensiert!";
                                }
                            }
                            else {
                                errormessage = "Das Kartenterminal " + Enc(kartenterminal.CardTerminalName) + " ist nicht in der Boarding-Liste!";
                            }
                        } else { 
                            errormessage = "Keine direkten Arbeitsplätze zur Karte mit der ICCSN=" + Enc(iccsn) + " gefunden.";
                        }
                    }
                    else {
                        errormessage = "Zur Karte mit der ICCSN=" + Enc(iccsn) + " wurde kein Kartenterminal gefunden.";
                    }
                }
                else {
                    errormessage = "Die Karte mit der ICCSN=" + Enc(iccsn) + " wurde nicht ale Konnektorkarte gefunden.";
                }

            }
            catch (Exception e) {
                errormessage = e.GetBaseException().Message;
            }

        }
        else {
            errormessage = "Die ICCSN wurde nicht angegeben.";
        }


        return Json( new { errormessage = errormessage, message = message, workplaces = workplaces, cardpin = cardpin, cardterminalpin = cardterminalpin } );
    }


}
