using Microsoft.Extensions.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using TerminalManagementsystem.Data;
using System.Linq;
using System.Timers;
using TerminalManagementsystem.Models;
using BRIRENEX.Backup;
using System.Formats.Asn1;
using System.Xml;
using BRIRENEX.Konnektor.Models;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Serilog;
using BRIRENEX.Konnektor;
using System.IO.Compression;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController: BackgroundService
    {
#if false // Doppelt: gebaut wird changeKonnektorPassword in MonitoringServiceController.ChangeKonnektorPassword.cs
        /// <summary>
        /// Passwort im Konnektor ändern
        /// </summary>
        /// <returns></returns>
        private async Task<(JSONEventResult eventResult, bool success)> ChangeKonnektorPassword(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            JSONEventResult eventResult = new JSONEventResult();            
            bool success = false;
            try
            {
                // Password lesen
                if (!string.IsNullOrEmpty(ereignisaktion.Password))
                {
                    PasswordData? passwordData = JsonConvert.DeserializeObject<PasswordData>(ereignisaktion.Password);
                    
                    if (passwordData is not null)
                    {
                        BRIRENEX.Konnektor.Models.Konnektor Konnektor = _dbcontext.Konnektor
                            .Where(w => w.KonnektorId == ereignisaktion.KonnektorId)
                            .FirstOrDefault();

                        KonnektorUser konnektorUser = _dbcontext.KonnektorUser
                            .Where(w => w.VirtuelleKonnektorId == Konnektor.KonnektorId)
                            .Where(w => w.UserName == passwordData.user)
                            .FirstOrDefault();

                        if(konnektorUser is null)
                        {
                            Log.Error("MonitoringServiceController => ChangeKonnektorPassword: Konnektor User \"{User}\" nicht gefunden.", passwordData.user);
                            eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                            eventResult.errordescription = string.Format("Konnektor User \"{0}\" nicht gefunden.", passwordData.user);

                            return (eventResult, success);
                        }
                        try
                        {
                            var result1 = Konnektor.ChangePassword(passwordData.user, passwordData.old_password, passwordData.new_password);

                            if (result1.Item1 == 200)
                            {
                                var result2 = Konnektor.SavePassword(passwordData.user, passwordData.new_password);
                                
                                if (result2.Item1 == 200)
                                {
                                    success = true;
                                    // Passwort in der tmsuser Tabelle der TMS Datenbank ändern
                                    konnektorUser.Password = passwordData.new_password;
                                    _dbcontext.Update(konnektorUser);
                                    await _dbcontext.SaveChangesAsync();

                                    Log.Information("MonitoringServiceController => ChangeKonnektorPassword: Konnektorpassword User \"{User}\" geändert.", passwordData.user);
                                    eventResult.result = (int)JSONEventActionResult.OK;
                                    eventResult.errordescription = null;

                                    return (eventResult, success);
                                }

                                Log.Error("MonitoringServiceController => ChangeKonnektorPassword: Konnektorpassword user \"{user}\" nicht geändert.", passwordData.user);
                                eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                                eventResult.errordescription = KonnektorMiddlewareErrorText.GetErrortext(result2.Item1);
                            }
                            else
                            {
                                Log.Error("MonitoringServiceController => ChangeKonnektorPassword: Konnektorpassword user \"{user}\" nicht geändert.", passwordData.user);
                                eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                                eventResult.errordescription = KonnektorMiddlewareErrorText.GetErrortext(result1.Item1);
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Error("MonitoringServiceController => ChangeKonnektorPassword: Konnektorpassword user \"{user}\" nicht gefunden.", passwordData.user);
                            eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                            eventResult.errordescription = exc.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("MonitoringServiceController => ChangeKonnektorPassword: Konnektorpassword ändern: {0}", e.ToString());
                eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                eventResult.errordescription = e.ToString();
            }

            return (eventResult, success);
        }
#endif

#if false // Doppelt: gebaut wird SyncTMSKontexte in MonitoringServiceController.SyncTMSKontexte.cs
        /// <summary>
        /// TMS-Kontexte im Konnektor lesen und synchronisieren
        /// </summary>
        /// <returns></returns>
        private async Task<(JSONEventResult eventResult, bool success)> SyncTMSKontexte(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            JSONEventResult eventResult = new JSONEventResult();
            bool hasSent = false;
            bool success = false;
            JSONKonnektorContextInfos? konnektorContextInfos = null;
            try
            {
                // Password lesen
                if (!string.IsNullOrEmpty(ereignisaktion.Password))
                {
                    KonnektorKontext KonnektorKontext = _dbcontext.KonnektorKontext
                        .Where(w => w.KonnektorId == ereignisaktion.KonnektorId)
                        .FirstOrDefault();

                    BRIRENEX.Konnektor.Models.Konnektor Konnektor = _dbcontext.Konnektor
                        .Where(w => w.KonnektorId == ereignisaktion.KonnektorId)
                        .FirstOrDefault();
                    
                    KonnektorUser konnektorUser = _dbcontext.KonnektorUser
                        .Where(w=>w.VirtuelleKonnektorId == Konnektor.KonnektorId)
                        .Where(w => w.UserName == ereignisaktion.Password)
                        .FirstOrDefault();

                    if (konnektorUser is null)
                    {
                        Log.Error("MonitoringServiceController => SyncTMSKontexte: Konnektor User \"{User}\" nicht gefunden.", ereignisaktion.Password);
                        eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                        eventResult.errordescription = string.Format("Konnektor User \"{0}\" nicht gefunden.", ereignisaktion.Password);

                        return (eventResult, success);
                    }

                    try
                    {
                        var result1 = Konnektor.TSPListKontextInfos(konnektorUser.UserName, konnektorUser.Password, 10000);
                        if (result1.Item1 == 200)
                        {
                            List<KonnektorKontextView> konnektorKontexte = new List<KonnektorKontextView>();
                            string body = result1.Item3;
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(body);
                            XmlNodeList kmList = doc.GetElementsByTagName("Kontexte_in_Mandanten");
                            XmlDocument? tspContextList = kmList.Item(0)?.OwnerDocument;

                            if (tspContextList == null)
                            {
                                Log.Error("MonitoringServiceController => SyncTMSKontexte: Response parameter xml nicht vorhanden.");
                                eventResult.result = (int)JSONEventActionResult.KONNEKTORFEHLER;
                                eventResult.errordescription = "Response parameter xml nicht vorhanden.";

                                return (eventResult, success);
                            }

                            XmlNamespaceManager nsmgr = new XmlNamespaceManager(tspContextList.NameTable);
                            nsmgr.AddNamespace("ur", "http://ws.gematik.de/tel/ru/TSPServices/v1.0");

                            // Kontexte der einzelnen Mandanten in List<KonnektorKontextView> ablegen
                            foreach (XmlNode n in kmList)
                            {
                                var MandantIds = n.ChildNodes;
                                foreach (XmlNode mID in MandantIds)
                                {
                                    var ClientSystemNodes = mID.ChildNodes;
                                    foreach (XmlNode csNode in ClientSystemNodes)
                                    {
                                        var ClientSystemIds = csNode.ChildNodes;
                                        foreach (XmlNode csID in ClientSystemIds)
                                        {
                                            var WorkplaceNodes = csID.ChildNodes;
                                            foreach (XmlNode wpNode in WorkplaceNodes)
                                            {
                                                var WorkplaceIds = wpNode.ChildNodes;
                                                foreach (XmlNode wpID in WorkplaceIds)
                                                {
                                                    KonnektorKontextView kontext = new KonnektorKontextView();
                                                    kontext.KonnektorId = ereignisaktion.KonnektorId;
                                                    kontext.MandantId = mID.InnerText;
                                                    kontext.MandantInternalId = mID.Attributes["tsp:InternalID"].Value;
                                                    kontext.ClientSystemId = csID.InnerText;
                                                    kontext.ClientSystemInternalId = csID.Attributes["tsp:InternalID"].Value;
                                                    kontext.WorkplaceId = wpID.InnerText;
                                                    kontext.WorkplaceInternalId = wpID.Attributes["tsp:InternalID"].Value;
                                                    konnektorKontexte.Add(kontext);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Kontexte mit denen der Datenbank vergleichen
                            KonnektorParam? konnektorParam = ereignisaktion?.KonnektorParams?.Where(w => w.Name == "SyncKontexte").FirstOrDefault();
                            bool? syncKontexte = null;
                            if (konnektorParam is not null)
                            {
                                syncKontexte = Convert.ToBoolean(konnektorParam.Value);
                            }
                            konnektorContextInfos = await SyncTMSKontexteInDatenbank(_dbcontext, Konnektor, konnektorKontexte, syncKontexte ?? false);

                            eventResult.result = (int)JSONEventActionResult.OK;
                            eventResult.errordescription = null;
                            success = true;

                            // Geänderte Kontexte an WMS per HTTP(s) senden      
                            // bessere Lösung, da weniger JSON-Files
                            List<JSONActiveConnection> jSONActiveConnections = _dbcontext.JSONActiveConnection.ToList();
                            foreach (JSONActiveConnection connection in jSONActiveConnections)
                            {
                                if (!hasSent)
                                {
                                    JSONKonnektorContextInfos? kontextInfos = konnektorContextInfos as JSONKonnektorContextInfos;

                                    // Webservice des WMS
                                    hasSent = SendOneUpdateKontexteToWMS(connection.Url, "/MasterData/UpdateKontexte", kontextInfos);
                                }
                            }

                            return (eventResult, success);
                        }
                        else
                        {
                            Log.Error("MonitoringServiceController => SyncTMSKontexte: {0}", result1.Item3);
                            eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                            eventResult.errordescription = KonnektorMiddlewareErrorText.GetErrortext(result1.Item1);
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error("MonitoringServiceController => SyncTMSKontexte: {0}", exc.ToString());
                        eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                        eventResult.errordescription = exc.ToString();
                    }
                }                
            }
            catch (Exception e)
            {
                Log.Error("MonitoringServiceController => SyncTMSKontexte: {0}", e.ToString());
                eventResult.result = (int)JSONEventActionResult.BEARBEITUNGSFEHLER;
                eventResult.errordescription = e.ToString();
            }

            return (eventResult, success);
        }
#endif

        /// <summary>
        /// Unterschiede der TMS-Kontexte in der Datenbank mit dem Konnektor synchronisieren
        /// </summary>
        /// <param name="_dbcontext"></param>
        /// <param name="konnektor"></param>
        /// <param name="konnektorKontexte"></param>
        /// <param name="syncKontexte"></param>
        /// <returns></returns>
        private async Task<JSONKonnektorContextInfos> SyncTMSKontexteInDatenbank(TMSContext _dbcontext, BRIRENEX.Konnektor.Models.Konnektor konnektor, List<KonnektorKontextView> konnektorKontexte, bool syncKontexte)
        {
            List<KonnektorKontext> tmsKontexte = await _dbcontext.KonnektorKontext
                .Where(k => k.KonnektorId == konnektor.KonnektorId)
                .ToListAsync();

            var kontextInfos = new JSONKonnektorContextInfos()
            {
                ContextsOnKonnektor = konnektorKontexte.Count,
                ContextsInTMS = tmsKontexte.Count,
                ContextsStored = 0,
                ContextsDeleted = 0,
                NewContexts = new List<JSONKonnektorContext>(),
                ContextsOnlyInTMS = new List<JSONKonnektorContext>()
            };

            // Unbekannte Kontexte im Konnektor in Datenbank speichern
            foreach (var kontext in konnektorKontexte)
            {
                bool exists = tmsKontexte.Any(k => k.MandantId == kontext.MandantId 
                    && k.ClientSystemId == kontext.ClientSystemId 
                    && k.WorkplaceId == kontext.WorkplaceId)
                    || kontextInfos.NewContexts.Any(k=>k.MandantId == kontext.MandantId
                    && k.ClientSystemId == kontext.ClientSystemId
                    && k.WorkplaceId == kontext.WorkplaceId);
                if (!exists)
                {
                    kontextInfos.NewContexts.Add(new JSONKonnektorContext()
                    {
                        MandantId = kontext.MandantId,
                        ClientSystemId = kontext.ClientSystemId,
                        WorkplaceId = kontext.WorkplaceId
                    });

                    if (syncKontexte)
                    {
                        // Kontext in Datenbank speichern
                        KonnektorKontext konnektorKontext = new KonnektorKontext()
                        {
                            KonnektorId = konnektor.KonnektorId,
                            MandantId = kontext.MandantId,
                            MandantInternalId = kontext.MandantInternalId,
                            ClientSystemId = kontext.ClientSystemId,
                            ClientSystemInternalId = kontext.ClientSystemInternalId,
                            WorkplaceId = kontext.WorkplaceId,
                            WorkplaceInternalId = kontext.WorkplaceInternalId
                        };
                        _dbcontext.KonnektorKontext.Add(konnektorKontext);
                        await _dbcontext.SaveChangesAsync();

                        kontextInfos.ContextsStored = kontextInfos.ContextsStored + 1;

                        Log.Information("MonitoringServiceController => SyncTMSKontexte: Kontext MandantId=\"{MandantId}\", ClientsystemId=\"{ClientSystemId}\", ArbeitsplatzId=\"{WorkplaceId}\" des Konnektors \"{Konnektor}\" im TMS übernommen.", kontext.MandantId, kontext.ClientSystemId, kontext.WorkplaceId, konnektor.Bezeichnung);
                    }
                }
            }

            // Kontexte im TMS kontrollieren
            foreach (var kontext in tmsKontexte)
            {
                bool exists = konnektorKontexte.Any(k => k.MandantId == kontext.MandantId
                    && k.ClientSystemId == kontext.ClientSystemId
                    && k.WorkplaceId == kontext.WorkplaceId);
                if (!exists)
                {
                    kontextInfos.ContextsOnlyInTMS.Add(new JSONKonnektorContext()
                    {
                        MandantId = kontext.MandantId,
                        ClientSystemId = kontext.ClientSystemId,
                        WorkplaceId = kontext.WorkplaceId
                    });

                    if (syncKontexte)
                    {
                        // Kontext aus der Datenbank löschen
                        _dbcontext.KonnektorKontext.Remove(kontext);
                        await _dbcontext.SaveChangesAsync();

                        kontextInfos.ContextsDeleted = kontextInfos.ContextsDeleted + 1;

                        Log.Information("MonitoringServiceController => SyncTMSKontexte: Kontext MandantId=\"{MandantId}\", ClientsystemId=\"{ClientSystemId}\", ArbeitsplatzId=\"{WorkplaceId}\" des Konnektors \"{Konnektor}\" im TMS gelöscht.", kontext.MandantId, kontext.ClientSystemId, kontext.WorkplaceId, konnektor.Bezeichnung);
                    }
                }
            }
            
            return kontextInfos;
        }


        private long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            long unixTimestampTicks = (dateTime.ToUniversalTime() - unixStart).Ticks;
            long unixTimestamp = unixTimestampTicks / TimeSpan.TicksPerSecond;
            return unixTimestamp;
        }

        private string DateTimeToUnixTimestampMillisec(DateTime dateTime)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            long unixTimestampTicks = (dateTime.ToUniversalTime() - unixStart).Ticks;
            long unixTimestamp = unixTimestampTicks / TimeSpan.TicksPerMillisecond;
            return unixTimestamp.ToString();
        }
    }
}
