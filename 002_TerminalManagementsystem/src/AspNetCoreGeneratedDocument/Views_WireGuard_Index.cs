/*
 * Renders the WireGuard management page and the browser script that drives it. The server side
 * writes only a fixed skeleton: a header menu whose action buttons depend on the user's permission
 * list, an empty #WireGuardConnectionsPage container, and a set of Bootstrap modals whose logo,
 * action URLs and ListenPort bounds are filled in while rendering. Everything else happens in the
 * script. loadWireGuardConnectionsPage fetches the interface list as HTML and selects a row.
 * loadInterfaceDetailsPage then fetches that interface's clients and starts two polling loops,
 * which stop themselves once wgSelectedConfig no longer names their interface. The modals for
 * creating, importing, adding peers, deleting, releasing and mailing post to WireGuard controller
 * actions and then reload the list, keeping the current selection where they can.
 */
#pragma warning disable 1591
#pragma warning disable 1998

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.Extensions.Configuration;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using BRIRENEX.Konnektor.Models;
    using BRIRENEX.Konnektor.Services.WireGuard;

    /// <summary>
    /// Razor page class for the WireGuard index view, typed to a sequence of
    /// WireguardConfiguration. The Identifier metadata ties the class to the view path that the MVC
    /// view engine resolves, and the view engine fills the RazorInject properties at the bottom of
    /// the class before it calls ExecuteAsync.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/WireGuard/Index.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_WireGuard_Index : RazorPage<IEnumerable<WireguardConfiguration>>
    {
        /// <summary>
        /// Writes the whole page in a single pass. Literal chunks, permission checks and server
        /// values (logo, Url.Action results, port bounds) are interleaved in document order, so the
        /// order of the calls below is exactly the order of the HTML and script the browser
        /// receives.
        /// </summary>
        public override async Task ExecuteAsync()
        {
    // Sets the Title entry in ViewData. This page does not render that entry itself; it is only
    // available to whatever else reads ViewData.
    ViewData["Title"] = "WireGuard-Konfiguration";
    // Builds the ListenPort range once from the injected configuration. Its Min and Max are later
    // written as bare numbers into the create-form script, so the browser check and its error text
    // both use the same server-side bounds.
    var wgRange = WireGuardPortRange.FromConfiguration(WireGuardConfiguration);

    // Opens with page styles and the menu header. The body does not scroll, so the columns must
    // scroll on their own: setColheight in the script gives .col1 and .col2 explicit heights, and
    // the .col-body and .wg-col-body rules provide the scrolling. The .pin element switches the
    // submenu between fixed and collapsed. The two wgMenu alerts start with d-none, and
    // wgMenuAlertShow and wgMenuAlertHide toggle them to report results for the whole page.
    WriteLiteral(@"
<style media=""screen"">
    body {
        overflow: hidden;
    }

    #columns {
        height: 100vh;
        display: flex;
        width: 100%;
    }

    .col1 {
        flex: 1;
        border-right: 0.5px solid var(--colorGray30);
        margin-right: 10px;
        margin-left: 10px;
        padding-right: 10px;
    }

    .col2 {
        flex: 2;
    }

    .col-body {
        overflow-y: auto;
        overflow-x: hidden;
        height: 100%;
    }

    .col-header {
        margin-bottom: 10px;
    }
    .wg-columns { min-height: 0; }

    .wg-col {
        display: flex;
        flex-direction: column;
        min-height: 0;
    }

    .wg-col-body {
        flex: 1 1 auto;
        min-height: 0;
        overflow-y: auto;
        overflow-x: hidden;
    }


</style>

<div class=""menu"">
    <div class=""row align-items-end"">
        <div class=""col-10"">
            <h1 class=""titel"">
                <svg width=""1em"" height=""1em"" fill=""currentColor"" viewBox=""0 0 24 24"" role=""img"" xmlns=""http://www.w3.org/2000/svg"">
                    <path d=""M23.98 11.645S24.533 0 11.735 0C.418 0 .064 11.17.064 11.17S-1.6 24 11.997 24C25.04 24 23.98 11.645 23.98 11.645zM8.155 7.576c2.4-1.47 5.469-.571 6.618 1.638.218.419.246 1.063.108 1.503-.477 1.516-1.601 2.366-3.145 2.728.455-.39.817-.832.933-1.442a2.112 2.112 0 0 0-.364-1.677 2.14 2.14 0 0 0-2.465-.75c-.95.36-1.47 1.228-1.377 2.294.087.99.839 1.632 2.245 1.876-.21.111-.372.193-.53.281a5.113 5.113 0 0 0-1.644 1.43c-.143.192-.24.208-.458.075-2.827-1.729-3.009-6.067.078-7.956zM6.04 18.258c-.455.116-.895.286-1.359.438.227-1.532 2.021-2.943 3.539-2.782a3.91 3.91 0 0 0-.74 2.072c-.504.093-.98.155-1.44.272zM15.703 3.3c.448.017.898.01 1.347.02a2.324 2.324 0 0 1 .334.047 3.249 3.249 0 0 1-.34.434c-.16.15-.341.296-.573.069-.055-.055-.187-.042-.283-.044-.447-.005-.894-.02-1.34-.003a8.323 8.323 0 0 0-1.154.118c-.072.013-.178.25-.146.338.078.207.191.435.359.567.619.49 1.277.928 1.9 1.413.604.472 1.167.99 1.51 1.7.446.928.46 1.9.267 2.877-.322 1.63-1.147 2.98-2.483 3.962-.538.395-1.205.62-1.821.903-.543.25-1.1.465-1.644.712-.98.446-1.53 1.51-1.369 2.615.149 1.015 1.04 1.862 2.059 2.037 1.223.21 2.486-.586 2.785-1.83.336-1.397-.423-2.646-1.845-3.024l-.256-.066c.38-.17.708-.291 1.012-.458q.793-.437 1.558-.925c.15-.096.231-.096.36.014.977.846 1.56 1.898 1.724 3.187.27 2.135-.74 4.096-2.646 5.101-2.948 1.555-6.557-.215-7.208-3.484-.558-2.8 1.418-5.34 3.797-5.830 1.023-.211 1.958-.637 2.685-1.425.47-.508.697-.944.775-1.141a3.165 3.165 0 0 0 .217-1.158 2.71 2.71 0 0 0-.237-.992c-.248-.566-1.2-1.466-1.435-1.656l-2.24-1.754c-.079-.065-.168-.06-.36-.047-.23.016-.815.048-1.067-.018.204-.155.76-.38 1-.56-.726-.49-1.554-.314-2.315-.46.176-.328 1.046-.831 1.541-.888a7.323 7.323 0 0 0-.135-.822c-.03-.111-.154-.22-.263-.283-.262-.154-.541-.281-.843-.434a1.755 1.755 0 0 1 .906-.28 3.385 3.385 0 0 1 .908.088c.54.123.97.042 1.399-.324-.338-.136-.676-.26-1.003-.407a9.843 9.843 0 0 1-.942-.493c.85.118 1.671.437 2.54.32l.022-.118-2.018-.47c1.203-.11 2.323-.128 3.384.388.299.146.61.266.897.432.14.08.233.24.348.365.09.098.164.23.276.29.424.225.89.234 1.366.223l.01-.16c.479.15 1.017.702 1.017 1.105-.776 0-1.55-.003-2.325.004-.083 0-.165.061-.247.094.078.046.155.128.235.131z M14.703 2.153a.118.118 0 0 0-.016.19.179.179 0 0 0 .246.065c.075-.038.148-.078.238-.125-.072-.062-.13-.114-.19-.163-.106-.087-.193-.032-.278.033z"" />
                </svg>
                WireGuard-Konfiguration
            </h1>
        </div>

        <div class=""col-2 align-self-start"">
            <div class=""pin pin-fixed float-end"" title=""Header fixieren oder lösen beim Scrollen""><i class=""fa fa-link""></i></div>
        </div>
     </div>

    <div class=""submenu"">
        <div class=""row"">
            <div class=""col"">
                <div id=""wgMenuAlertDanger""
                     class=""alert alert-danger fade d-none mb-2 py-1 px-2 d-flex align-items-center""
                     role=""alert""
                     style=""min-height: 33px;"">
                    <div class=""message flex-grow-1""></div>
                    <button type=""button"" class=""btn-close ms-2"" aria-label=""Close""></button>
                </div>

                <div id=""wgMenuAlertSuccess""
                     class=""alert alert-success fade d-none mb-2 py-1 px-2 d-flex align-items-center""
                     role=""alert""
                     style=""min-height: 33px;"">
                    <div class=""message flex-grow-1""></div>
                    <button type=""button"" class=""btn-close ms-2"" aria-label=""Close""></button>
                </div>
            </div>

");

    // The add-peers button is rendered only for the Verbindung.Change permission, and it starts
    // with display:none even then. wgUpdateHeaderActions shows it only while the selected
    // interface row has data-teilnehmer-frei greater than zero. A user without this permission
    // never gets the #AddWireGuardPeers modal either.
    if(ViewBag.Berechtigung.Contains("Verbindung.Change"))
    {
      WriteLiteral(@"                <div class=""AddWireGuardPeersSpalte col-auto"" style=""display: none;"">
                    <button type=""button"" class=""AddWireGuardPeersButton btn btn-sm btn-outline-dark w-100 shadow mb-2""
                            data-bs-toggle=""modal"" data-bs-target=""#AddWireGuardPeers"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.5em"" height=""1.5em"" fill=""currentColor"" class=""bi bi-person-plus"" viewBox=""0 0 16 16"">
                            <path d=""M6 8a3 3 0 1 0 0-6 3 3 0 0 0 0 6m2-3a2 2 0 1 1-4 0 2 2 0 0 1 4 0m4 8c0 1-1 1-1 1H1s-1 0-1-1 1-4 6-4 6 3 6 4m-1-.004c-.001-.246-.154-.986-.832-1.664C9.516 10.68 8.289 10 6 10s-3.516.68-4.168 1.332c-.678.678-.83 1.418-.832 1.664z"" />
                            <path fill-rule=""evenodd"" d=""M13.5 5a.5.5 0 0 1 .5.5V7h1.5a.5.5 0 0 1 0 1H14v1.5a.5.5 0 0 1-1 0V8h-1.5a.5.5 0 0 1 0-1H13V5.5a.5.5 0 0 1 .5-.5"" />
                        </svg>
                        Teilnehmer hinzufügen
                    </button>
           ");
      WriteLiteral("     </div>\r\n");
    }

    // This column wrapper is written whatever the permissions, so the submenu keeps the same
    // column structure when the import button inside it is left out.
    WriteLiteral("\r\n            <div class=\"col-auto\">\r\n");

    // The import button needs Verbindung.Create. Its data-bs-target is #ImportWireGuard, which is
    // rendered under the same permission further down, so the button and its modal always appear
    // together.
    if(ViewBag.Berechtigung.Contains("Verbindung.Create"))
    {
      WriteLiteral(@"                    <button type=""button"" class=""btn btn-sm btn-outline-dark w-100 shadow mb-2""
                            data-bs-toggle=""modal"" data-bs-target=""#ImportWireGuard"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.5em"" height=""1.5em"" fill=""currentColor"" class=""bi bi-box-arrow-in-down"" viewBox=""0 0 16 16"">
                            <path fill-rule=""evenodd"" d=""M3.5 6a.5.5 0 0 0-.5.5v8a.5.5 0 0 0 .5.5h9a.5.5 0 0 0 .5-.5v-8a.5.5 0 0 0-.5-.5h-2a.5.5 0 0 1 0-1h2A1.5 1.5 0 0 1 14 6.5v8a1.5 1.5 0 0 1-1.5 1.5h-9A1.5 1.5 0 0 1 2 14.5v-8A1.5 1.5 0 0 1 3.5 5h2a.5.5 0 0 1 0 1z"" />
                            <path fill-rule=""evenodd"" d=""M7.646 11.854a.5.5 0 0 0 .708 0l3-3a.5.5 0 0 0-.708-.708L8.5 10.293V1.5a.5.5 0 0 0-1 0v8.793L5.354 8.146a.5.5 0 1 0-.708.708z"" />
                        </svg>
                        Konfiguration importieren
                    </button>
");
    }

    WriteLiteral("            </div>\r\n\r\n            <div class=\"col-auto\">\r\n");

    // The create button also needs Verbindung.Create, and it opens #CreateWireGuard. Opening that
    // modal is what triggers bindOnce and CreateLoadForm in the script.
    if(ViewBag.Berechtigung.Contains("Verbindung.Create"))
    {
      WriteLiteral(@"                    <button type=""button"" class=""WireGuardButton btn btn-sm btn-outline-dark w-100 shadow mb-2""
                            data-bs-toggle=""modal"" data-bs-target=""#CreateWireGuard"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.5em"" height=""1.5em"" fill=""currentColor"" class=""bi bi-plus-circle"" viewBox=""0 0 16 16"">
                            <path d=""M8 15A7 7 0 1 1 8 1a7 7 0 0 1 0 14m0 1A8 8 0 1 0 8 0a8 8 0 0 0 0 16"" />
                            <path d=""M8 4a.5.5 0 0 1 .5.5v3h3a.5.5 0 0 1 0 1h-3v3a.5.5 0 0 1-1 0v-3h-3a.5.5 0 0 1 0-1h3v-3A.5.5 0 0 1 8 4"" />
                        </svg>
                        Schnittstelle hinzufügen
                    </button>
");
    }

    // Closes the menu and writes the #WireGuardConnectionsPage container, whose loading text stays
    // until loadWireGuardConnectionsPage replaces it. The #WireGuardClientConfig modal opened here
    // has no permission check, because showClientConfigDetails fills its body and title for any
    // user who can view the page.
    WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n    <hr/>\r\n</div>\r\n\r\n<div id=\"WireGuardConnectionsPage\" class=\"mt-2\">\r\n    <div class=\"text-muted\">WireGuard-Schnittstellen werden geladen...</div>\r\n</div>\r\n\r\n<div class=\"modal fade\" id=\"WireGuardClientConfig\" data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"WireGuardClientConfigLabel\" aria-hidden=\"true\">\r\n    <div class=\"modal-dialog modal-lg\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header\">\r\n                <h5 class=\"modal-title\" id=\"WireGuardClientConfigLabel\">Weitere Informationen</h5>\r\n                <img");
    // Every modal header carries the logo. The src attribute of its img is filled from
    // Branding.Logo for the current request, and the same three-call pattern repeats for each
    // modal below.
    BeginWriteAttribute("src", " src=\"", 8724, "\"", 8744, 1);
    WriteAttributeValue("", 8730, Branding.Logo, 8730, 14, false);
    EndWriteAttribute();
    WriteLiteral(" />\r\n            </div>\r\n            <div class=\"modal-body\"></div>\r\n            <div class=\"modal-footer\">\r\n");

    // The client-config export button appears only when the permission list contains all four of
    // Verbindung.Read, Create, Change and Delete. Missing any one of them leaves only the close
    // button in this modal's footer.
    if (ViewBag.Berechtigung.Contains("Verbindung.Read") && ViewBag.Berechtigung.Contains("Verbindung.Create") && ViewBag.Berechtigung.Contains("Verbindung.Change") && ViewBag.Berechtigung.Contains("Verbindung.Delete"))
    {
      WriteLiteral("                    <button type=\"button\" onclick=\"ExportWireGuardClientConfigFunction()\" class=\"ExportWireGuardClientConfig btn btn-outline-dark shadow\">\r\n                        WireGuard Client-Konfiguration exportieren\r\n                    </button>\r\n");
    }

    WriteLiteral("                <button type=\"button\" class=\"Close btn btn-outline-dark shadow ms-3\" data-bs-dismiss=\"modal\">Schließen</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");

    // The create modal is rendered only with Verbindung.Create. Its body container
    // CreateWireGuardConfigContainer stays empty until CreateLoadForm posts to
    // CreateWireGuardConfig and inserts the form HTML that the server returns.
    if(ViewBag.Berechtigung.Contains("Verbindung.Create"))
    {
      WriteLiteral(@"    <div class=""modal fade"" id=""CreateWireGuard"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""WireGuardLabel"" aria-hidden=""true"">
        <div class=""modal-dialog modal-lg"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""WireGuardLabel"">Schnittstelle hinzufügen</h5>
                    <img");
      BeginWriteAttribute("src", " src=\"", 10060, "\"", 10080, 1);
      WriteAttributeValue("", 10066, Branding.Logo, 10066, 14, false);
      EndWriteAttribute();
      // These two alerts belong to the create modal and start hidden. createAlertShow picks one by
      // its class name, alert-danger or alert-success. The close buttons carry myAlertDanger and
      // myAlertSuccess, which the bound click handler uses to reset S.lastError and S.warningText
      // along with hiding the alerts.
      WriteLiteral(@" />
                </div>

                <div class=""alert alert-danger alert-dismissible"" role=""alert"" style=""display:none;"">
                    <div class=""row"">
                        <div class=""col-1"">
                            <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" role=""img"" aria-label=""Danger:""><use xlink:href=""#exclamation-triangle-fill"" /></svg>
                        </div>
                        <div class=""col-10"">
                            <div class=""message""></div>
                        </div>
                    </div>
                    <button type=""button"" class=""btn-close myAlertDanger"" aria-label=""Close""></button>
                </div>

                <div class=""alert alert-success alert-dismissible"" role=""alert"" style=""display:none;"">
                    <div class=""row"">
                        <div class=""col-1"">
                            <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" rol");
      WriteLiteral(@"e=""img"" aria-label=""Success:""><use xlink:href=""#check-circle-fill"" /></svg>
                        </div>
                        <div class=""col-10"">
                            <div class=""message""></div>
                        </div>
                    </div>
                    <button type=""button"" class=""btn-close myAlertSuccess"" aria-label=""Close""></button>
                </div>

                <div class=""modal-body"">
                    <div class=""alert alert-info py-2 mb-2"">
                        <i class=""fa fa-info-circle me-2""></i>
                        <b>Hinweis:</b> Eine WireGuard-Konfiguration entspricht einem <b>Mandanten</b>.
                        Pro Mandant können mehrere <b>Peers</b> angelegt werden.
                    </div>

                    <div class=""CreateWireGuardConfigContainer mb-3""></div>
                    <div class=""d-none"" id=""viaImport""></div>
                </div>

                <div class=""modal-footer"">
                    <button type=""button"" class=""SubmitWi");
      // SubmitWireGuard is the button that computeUi shows, hides, enables and disables. Its click
      // handler re-runs computeUi and submits only if the button is still visible afterwards.
      WriteLiteral("reGuard btn btn-outline-danger shadow\">Übernehmen</button>\r\n                    <button type=\"button\" class=\"Close btn btn-outline-dark shadow ms-3\" data-bs-dismiss=\"modal\">Schließen</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
    }

    WriteLiteral("\r\n");

    // The add-peers modal needs Verbindung.Change. Each tn-prefixed cell starts as a dash and is
    // filled by laden from the GetTeilnehmerErweiterung response; tnSchnittstelle is filled from
    // wgSelectedConfig when the modal opens.
    if(ViewBag.Berechtigung.Contains("Verbindung.Change"))
    {
      WriteLiteral(@"    <div class=""modal fade"" id=""AddWireGuardPeers"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""AddWireGuardPeersLabel"" aria-hidden=""true"">
        <div class=""modal-dialog modal-lg"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""AddWireGuardPeersLabel"">Teilnehmer hinzufügen</h5>
                    <img");
      BeginWriteAttribute("src", " src=\"", 12906, "\"", 12926, 1);
      WriteAttributeValue("", 12912, Branding.Logo, 12912, 14, false);
      EndWriteAttribute();
      WriteLiteral(@" />
                </div>

                <div class=""alert alert-danger alert-dismissible"" role=""alert"" style=""display:none;"">
                    <div class=""row"">
                        <div class=""col-1"">
                            <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" role=""img"" aria-label=""Danger:""><use xlink:href=""#exclamation-triangle-fill"" /></svg>
                        </div>
                        <div class=""col-10"">
                            <div class=""message""></div>
                        </div>
                    </div>
                    <button type=""button"" class=""btn-close"" aria-label=""Close""></button>
                </div>

                <div class=""alert alert-success alert-dismissible"" role=""alert"" style=""display:none;"">
                    <div class=""row"">
                        <div class=""col-1"">
                            <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" role=""img"" aria-label=""Success:""><use xlink:href");
      WriteLiteral(@"=""#check-circle-fill"" /></svg>
                        </div>
                        <div class=""col-10"">
                            <div class=""message""></div>
                        </div>
                    </div>
                    <button type=""button"" class=""btn-close"" aria-label=""Close""></button>
                </div>

                <div class=""modal-body"">
                    <table class=""table table-sm table-borderless w-100"" style=""font-size: 0.85em;"">
                        <colgroup><col style=""width:35%"" /><col style=""width:65%"" /></colgroup>
                        <tbody>
                            <tr><td class=""fw-bold"">Schnittstelle</td><td class=""tnSchnittstelle fw-bold"">-</td></tr>
                            <tr><td>Subnetz</td><td class=""tnSubnetz"">-</td></tr>
                            <tr><td>Serveradresse</td><td class=""tnServer"">-</td></tr>
                            <tr><td>Vorhandene Teilnehmer</td><td class=""tnVorhanden"">-</td></tr>
                  ");
      // The min and value attributes on TeilnehmerAnzahl only steer the browser's spinner. The
      // script reads the field with parseInt and falls back to 0, so typed text that is not a
      // number reaches the server as a count of 0.
      WriteLiteral(@"          <tr><td>Freie Adressen</td><td class=""tnFrei"">-</td></tr>
                            <tr><td>Anzahl neue Teilnehmer</td><td><input type=""number"" class=""form-control form-control-sm w-50"" name=""TeilnehmerAnzahl"" min=""1"" value=""1"" /></td></tr>
                            <tr><td>Neue Adressen</td><td class=""tnNeue"">-</td></tr>
                        </tbody>
                    </table>
                </div>
                <div class=""modal-footer"">
                    <button type=""button"" class=""SubmitTeilnehmer btn btn-outline-danger shadow"">Übernehmen</button>
                    <button type=""button"" class=""Close btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Schließen</button>
                </div>
            </div>
        </div>
    </div>
");
    }

    WriteLiteral("\r\n");

    // The import modal needs Verbindung.Create. Its body holds a drop zone, and the
    // ImportWireGuardContent container receives the server's preview HTML, including the hidden
    // #zielsystem, #fileNameHidden and #rawConfigHidden inputs that SubmitImport reads later.
    if(ViewBag.Berechtigung.Contains("Verbindung.Create"))
    {
      WriteLiteral(@"    <div class=""modal fade"" id=""ImportWireGuard"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""ImportWireGuardLabel"" aria-hidden=""true"">
        <div class=""modal-dialog modal-dialog-scrollable modal-lg"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""ImportWireGuardLabel"">WireGuard-Konfiguration importieren</h5>
                    <img");
      BeginWriteAttribute("src", " src=\"", 16315, "\"", 16335, 1);
      WriteAttributeValue("", 16321, Branding.Logo, 16321, 14, false);
      EndWriteAttribute();
      WriteLiteral(@" />
                </div>

                <div class=""alert alert-danger alert-dismissible"" role=""alert"" style=""display:none;"">
                    <div class=""row"">
                        <div class=""col-1"">
                            <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" role=""img"" aria-label=""Danger:""><use xlink:href=""#exclamation-triangle-fill"" /></svg>
                        </div>
                        <div class=""col-10"">
                            <div class=""message""></div>
                        </div>
                    </div>
                    <button type=""button"" class=""btn-close myAlertDanger"" aria-label=""Close""></button>
                </div>

                <div class=""alert alert-success alert-dismissible"" role=""alert"" style=""display:none;"">
                    <div class=""row"">
                        <div class=""col-1"">
                            <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" rol");
      WriteLiteral(@"e=""img"" aria-label=""Success:""><use xlink:href=""#check-circle-fill"" /></svg>
                        </div>
                        <div class=""col-10"">
                            <div class=""message""></div>
                        </div>
                    </div>
                    <button type=""button"" class=""btn-close myAlertSuccess"" aria-label=""Close""></button>
                </div>

                <div class=""modal-body"">
                    <div class=""row ImportWireGuardDropZone"">
                        <div class=""col-12 col-lg-8 offset-lg-2"">
                            <label class=""btn btn-outline-secondary w-100 mb-3"">
                                <svg xmlns=""http://www.w3.org/2000/svg"" width=""3em"" height=""3em"" fill=""currentColor"" class=""bi bi-box-arrow-in-down"" viewBox=""0 0 16 16"">
                                    <path fill-rule=""evenodd"" d=""M3.5 6a.5.5 0 0 0-.5.5v8a.5.5 0 0 0 .5.5h9a.5.5 0 0 0 .5-.5v-8a.5.5 0 0 0-.5-.5h-2a.5.5 0 0 1 0-1h2A1.5 1.5 0 0 1 14 6.5v8a1.5 1.5 0 0 1-1.5 1.5h-9A1.5 1.5 0 0 1 ");
      // The file input sits hidden inside the label, so clicking anywhere on the label opens the
      // file picker. Its change event and drops on the surrounding zone both go to wgImportUpload
      // with the first file only.
      WriteLiteral(@"2 14.5v-8A1.5 1.5 0 0 1 3.5 5h2a.5.5 0 0 1 0 1z"" />
                                    <path fill-rule=""evenodd"" d=""M7.646 11.854a.5.5 0 0 0 .708 0l3-3a.5.5 0 0 0-.708-.708L8.5 10.293V1.5a.5.5 0 0 0-1 0v8.793L5.354 8.146a.5.5 0 1 0-.708.708z"" />
                                </svg>
                                <span class=""importFileName"">Conf-Datei auswählen durch Anklicken oder Hineinziehen…</span><br /><br />
                                <input type=""file"" class=""loadWireGuardImportFile"" style=""display:none"" />
                            </label>
                            <div class=""text-muted small mb-3"">Tipp: Sie können die .conf oder .zip Datei einfach hier reinziehen (Drag &amp; Drop).</div>
                        </div>
                    </div>

                    <div class=""ImportWireGuardContent""></div>
                </div>

                <div class=""modal-footer"">
                    <button type=""button"" class=""SubmitImport btn btn-outline-danger shadow"" style=""");
      // SubmitImport starts hidden. wgImportUpload shows it only after a successful upload whose
      // response does not report success as false.
      WriteLiteral("display:none;\">Import speichern</button>\r\n                    <button type=\"button\" class=\"Close btn btn-outline-dark shadow ms-3\" data-bs-dismiss=\"modal\">Schließen</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
    }

    WriteLiteral("\r\n");

    // The delete modal needs Verbindung.Delete, and its body is empty. The DeleteWireGuard click
    // handler writes a hidden .dataname input holding the interface name into it, and
    // SubmitDeleteWireGuard reads that input back.
    if(ViewBag.Berechtigung.Contains("Verbindung.Delete"))
    {
      WriteLiteral(@"    <div class=""modal fade"" id=""DeleteWireGuard"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""DeleteWireGuardLabel"" aria-hidden=""true"">
        <div class=""modal-dialog"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""DeleteWireGuardLabel"">WireGuard-Konfiguration entfernen</h5>
                    <img");
      BeginWriteAttribute("src", " src=\"", 20164, "\"", 20184, 1);
      WriteAttributeValue("", 20170, Branding.Logo, 20170, 14, false);
      EndWriteAttribute();
      WriteLiteral(" />\r\n                </div>\r\n                <div class=\"modal-body\">\r\n                </div>\r\n                <div class=\"modal-footer\">\r\n                    <button type=\"button\" class=\"SubmitDeleteWireGuard btn btn-outline-danger shadow\">WireGuard-Konfiguration entfernen</button>\r\n                    <button type=\"button\" class=\"Close btn btn-outline-dark shadow ms-3\" data-bs-dismiss=\"modal\">Schließen</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
    }

    WriteLiteral("\r\n");

    // The release modal needs Verbindung.Change. releaseClientConfig fills its body with a hidden
    // .dataid input holding the client config id, and the submit handler posts that id.
    if(ViewBag.Berechtigung.Contains("Verbindung.Change"))
    {
      WriteLiteral(@"    <div class=""modal fade"" id=""ReleaseWireGuardClientConfig"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""ReleaseWireGuardClientConfigLabel"" aria-hidden=""true"">
        <div class=""modal-dialog"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""ReleaseWireGuardClientConfigLabel"">Konfiguration freigeben</h5>
                    <img");
      BeginWriteAttribute("src", " src=\"", 21213, "\"", 21233, 1);
      WriteAttributeValue("", 21219, Branding.Logo, 21219, 14, false);
      EndWriteAttribute();
      WriteLiteral(" />\r\n                </div>\r\n                <div class=\"modal-body\">\r\n                </div>\r\n                <div class=\"modal-footer\">\r\n                    <button type=\"button\" class=\"SubmitReleaseWireGuardClientConfig btn btn-outline-danger shadow\">Konfiguration freigeben</button>\r\n                    <button type=\"button\" class=\"Close btn btn-outline-dark shadow ms-3\" data-bs-dismiss=\"modal\">Schließen</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
    }

    // The e-mail modal has no permission check. Its own danger and success alerts are driven by
    // wgMailModalAlert, separate from the page-level alerts in the menu.
    WriteLiteral(@"
<div class=""modal fade"" id=""SendEMail"" tabindex=""-1"" role=""dialog"" aria-labelledby=""EMailAbfrageLabel"" aria-hidden=""true"">
    <div class=""modal-dialog"" role=""document"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h5 class=""modal-title"" id=""EMailAbfrageLabel"">
                    Konfiguration per E-Mail versenden
                </h5>
                <img");
    BeginWriteAttribute("src", " src=\"", 22145, "\"", 22165, 1);
    WriteAttributeValue("", 22151, Branding.Logo, 22151, 14, false);
    EndWriteAttribute();
    WriteLiteral(@" />
            </div>

            <div class=""alert alert-danger alert-dismissible"" role=""alert"" style=""display:none;"">
                <div class=""row"">
                    <div class=""col-1"">
                        <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" role=""img"" aria-label=""Danger:""><use xlink:href=""#exclamation-triangle-fill"" /></svg>
                    </div>
                    <div class=""col-10"">
                        <div class=""message""></div>
                    </div>
                </div>
                <button type=""button"" class=""btn-close myAlertDanger"" aria-label=""Close""></button>
            </div>

            <div class=""alert alert-success alert-dismissible"" role=""alert"" style=""display:none;"">
                <div class=""row"">
                    <div class=""col-1"">
                        <svg class=""bi flex-shrink-0 me-2"" width=""24"" height=""24"" role=""img"" aria-label=""Success:""><use xlink:href=""#check-circle-fill"" /></svg>
                  ");
    WriteLiteral(@"  </div>
                    <div class=""col-10"">
                        <div class=""message""></div>
                    </div>
                </div>
                <button type=""button"" class=""btn-close myAlertSuccess"" aria-label=""Close""></button>
            </div>

            <div class=""modal-body"">
                    <input type=""hidden"" id=""SendEmailConfigId""");
    // The attribute has no value parts, so SendEmailConfigId renders without a config id.
    // sendEmail or the shown.bs.modal handler fills it, and wgSendEmailResetModal clears it again
    // on close.
    BeginWriteAttribute("value", " value=\"", 23571, "\"", 23579, 0);
    EndWriteAttribute();
    // SendEmailPreview receives the configuration HTML from wgLoadSendEmailPreview.
    // EmailWireGuardContent is where wgMailModalAlert prepends its messages when the modal's alert
    // boxes cannot be found.
    WriteLiteral(@" />

                    <div class=""mb-2"">
                        <label for=""SendEmailAddress"" class=""form-label mb-1"">Empfänger-E-Mail:</label>
                        <input type=""email"" class=""form-control form-control-sm shadow w-75"" id=""SendEmailAddress"" placeholder=""name@domain.de"" autocomplete=""email"" />
                    </div>
                    <hr>
                    <div class=""mt-2"">
                        <div class=""fw-semibold"">Vorschau:</div>
                        <div id =""SendEmailPreview"">
                     </div>
                    <hr>
               <div class=""EmailWireGuardContent""></div>
            </div>

            <div class=""modal-footer"">
                <button type=""button"" class=""NewEMail btn btn-outline-dark shadow"">Konfiguration per Mail versenden</button>
                <button type=""button"" class=""CloseModal btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Schließen</button>
            </div>
        </div>
    </div>
</div>");
    // The script starts with a MutationObserver on the whole body subtree. It runs after every DOM
    // insertion, including each AJAX replacement of the list, and re-applies the outline button
    // class matching the html element's data-bs-theme. The mousedown/click handler on .wg-raw
    // stops propagation, so clicks inside those elements are not passed on to the delegated
    // handlers that select rows. The ready handler starts with changeStickyHeader, which slides
    // the submenu according to the stored fixed-menu status.
    WriteLiteral("\r\n\r\n\r\n<script>\r\n    const observer = new MutationObserver(() => {\r\n        const theme = document.documentElement.getAttribute(\'data-bs-theme\');\r\n        document.querySelectorAll(\'.btn-outline-dark\', \'btn-outline-light\').forEach(btn => {\r\n            btn.classList.remove(\'btn-outline-dark\', \'btn-outline-light\');\r\n            if(theme === \'dark\')\r\n            {\r\n                btn.classList.add(\'btn-outline-light\');\r\n            }\r\n            else\r\n            {\r\n                btn.classList.add(\'btn-outline-dark\');\r\n            }\r\n        });\r\n    });\r\n\r\n    observer.observe(document.body, {\r\n        childList: true,\r\n        subtree: true\r\n    });\r\n\r\n    $(document).on(\'mousedown click\', \'.wg-raw\', function (e) {\r\n        e.stopPropagation();\r\n    });\r\n\r\n    $(document).ready(function () {\r\n        function changeStickyHeader() {\r\n            if (getFixedMenuStatus() == \'true\') {\r\n                $(\'.submenu\').slideDown(\"slow\");\r\n            }\r\n            else {\r\n                $(\'.submenu\').slideUp(\"s");
    // setColheight runs 1000 ms after the slide begins because jQuery's "slow" lasts 600 ms;
    // measuring any earlier would read the menu height halfway through the animation. There are
    // two pin handlers. The direct one covers the header pin that exists at load. The delegated
    // one covers pins inside .col2 that arrive with AJAX content later. Both flip the status
    // string between 'true' and 'false'. The startup order is: clear the menu alerts, start
    // loading the list, then apply the header state.
    WriteLiteral(@"low"");
            }
            setTimeout(function () {
                setColheight();
            }, 1000);
        }

        $('.pin').on('click', function () {
            if (getFixedMenuStatus() == 'true') {
                setFixedMenuStatus('false');
            } else {
                setFixedMenuStatus('true');
            }
            changeStickyHeader();
        });

        $(document).on('click', '.col2 .pin', function () {
            if (getFixedMenuStatus() == 'true') {
                setFixedMenuStatus('false');
            } else {
                setFixedMenuStatus('true');
            }
            changeStickyHeader();
        });

        wgMenuAlertHide();
        loadWireGuardConnectionsPage();
        changeStickyHeader();
    });


    function setColheight() {
    const menuH = $('.menu').outerHeight() || 0;
    const col1HeaderH = $('.col1 .col-header').first().outerHeight() || 0;
    const col2HeaderH = $('.col2 .col-header').first().outer");
    // Gives each column the viewport height minus the menu, its own column header and a 12 px
    // margin. For a 150 px menu and a 40 px header this yields calc(100% - 150px - 40px - 12px).
    // outerHeight returns nothing for an empty selection, hence the || 0. The resize handler
    // defers through setTimeout 0. bsModalShow and bsModalHide prefer the Bootstrap 5 Modal API
    // and fall back to the jQuery plugin. They do nothing for an id that is not in the DOM, such
    // as a modal left out for missing permissions.
    WriteLiteral(@"Height() || 0;

    const h1 = `calc(100% - ${menuH}px - ${col1HeaderH}px - 12px)`;
    const h2 = `calc(100% - ${menuH}px - ${col2HeaderH}px - 12px)`;

    $('.col1').css('height', h1);
    $('.col2').css('height', h2);
}
$(window).on('resize', function () { setTimeout(setColheight, 0); });
    function bsModalShow(id) {
        const el = document.getElementById(id);
        if (!el) return;
        if (window.bootstrap && bootstrap.Modal) bootstrap.Modal.getOrCreateInstance(el).show();
        else if (window.jQuery && $(el).modal) $(el).modal('show');
    }

    function bsModalHide(id) {
        const el = document.getElementById(id);
        if (!el) return;
        if (window.bootstrap && bootstrap.Modal) bootstrap.Modal.getOrCreateInstance(el).hide();
        else if (window.jQuery && $(el).modal) $(el).modal('hide');
    }

    function wgAjaxErrorText(xhr) {
        try {
            if (xhr && xhr.responseJSON) {
                return xhr.responseJSON.message || xhr.respo");
    // wgAjaxErrorText tries each source of error text in turn: a JSON message or errormessage,
    // then the JSON itself, then the trimmed response text, then status and statusText. For
    // example, a 500 with an empty body gives "500 Internal Server Error". A network failure has
    // status 0, which is falsy, so it reaches the generic fallback. The menu alert helpers re-run
    // setColheight because showing or hiding an alert changes the menu height that the column
    // heights subtract.
    WriteLiteral(@"nseJSON.errormessage || JSON.stringify(xhr.responseJSON);
            }
        } catch (e) { }
        if (xhr && typeof xhr.responseText === 'string' && xhr.responseText.trim()) return xhr.responseText.trim();
        if (xhr && xhr.status) return (xhr.status + "" "" + (xhr.statusText || """")).trim();
        return ""Unbekannter Serverfehler"";
    }

    function wgGetMenuAlertContainers() {
        return $('#wgMenuAlertDanger, #wgMenuAlertSuccess');
    }

    function wgMenuAlertHide() {
        const $alerts = wgGetMenuAlertContainers();
        $alerts.find('.message').html('');
        $alerts.removeClass('show').addClass('d-none');
        setColheight();
    }

    function wgMenuAlertShow(message, alertType) {
        wgMenuAlertHide();
        const type = (alertType || '').toString().toLowerCase();
        const isSuccess = type.includes('success');
        const $target = isSuccess ? $('#wgMenuAlertSuccess') : $('#wgMenuAlertDanger');
        if ($target.length === 0) return");
    // wgMenuAlertShow hides both alerts first, so at most one is ever visible. Any alertType
    // string containing "success" selects the green box; everything else, including undefined,
    // selects the red one. wgSelectedConfig holds the decoded name of the selected interface. The
    // polling ticks, the add-peers modal, refresh and the visibility handler all read it.
    // stopInterfaceStatsReload also stops the KT polling, so every caller of it ends both loops.
    WriteLiteral(@";
        $target.find('.message').html(message || '');
        $target.removeClass('d-none').addClass('show');
        setColheight();
    }

    function WireGuardAlertShowFormular(message, alertType) {
        wgMenuAlertShow(message, alertType);
    }

    function WireGuardAlertHideFormular() {
        wgMenuAlertHide();
    }

    $(document).on('click', '#wgMenuAlertDanger .btn-close, #wgMenuAlertSuccess .btn-close', function () {
        const $a = $(this).closest('.alert');
        $a.find('.message').html('');
        $a.removeClass('show').addClass('d-none');
        setColheight();
    });

    let wgSelectedConfig = null;

    let wgInterfaceStatsInterval = null;

    function stopInterfaceStatsReload() {
        if (wgInterfaceStatsInterval) {
            clearInterval(wgInterfaceStatsInterval);
            wgInterfaceStatsInterval = null;
        }
        stopKtTakenReload();
    }

        function startInterfaceStatsReload(configName) {
            stopInter");
    // startInterfaceStatsReload stops any earlier loop first, so there is never more than one
    // stats interval. It looks up the handshake and transfer elements once and keeps those
    // references. This works because loadInterfaceDetailsPage stops the loop before it replaces
    // the details HTML. If neither element exists, no interval starts. Every 10000 ms a tick
    // checks whether its interface is still the selected one and cancels itself if not.
    WriteLiteral("faceStatsReload();\r\n\r\n            const $root = $(\"#WireGuardConnectionsPage\");\r\n            const $handshake = $root.find(\"#wg-interface-handshake\");\r\n            const $transfer = $root.find(\"#wg-interface-transfer\");\r\n\r\n            if ($handshake.length === 0 && $transfer.length === 0) return;\r\n\r\n            wgInterfaceStatsInterval = setInterval(() => {\r\n                if (!wgSelectedConfig || wgSelectedConfig !== configName) {\r\n                    stopInterfaceStatsReload();\r\n                    return;\r\n                }\r\n\r\n                $.ajax({\r\n                    type: \"GET\",\r\n                    url: \'");
    // The action URL is written straight into the single-quoted string of the script. The same
    // pattern supplies every endpoint the script calls.
    Write(Url.Action("GetInterfaceStatsLive", "WireGuard"));
    // cache:false makes jQuery append a timestamp parameter so that every poll reaches the server.
    // A reply with isKt true ends polling, and because stopInterfaceStatsReload also clears the KT
    // interval, both loops stop. A reply without success leaves the current text unchanged.
    // ktUpdateTakenCell treats true, 1 and "1" alike and writes data-taken as "1" or "0", which
    // wgUpdateClientActions reads.
    WriteLiteral("\',\r\n                    cache: false,\r\n                    data: { configName: configName },\r\n                    success: function (data) {\r\n                        if (data && data.isKt === true) {\r\n                            stopInterfaceStatsReload();\r\n                            return;\r\n                        }\r\n\r\n                        if (!data || !data.success) return;\r\n\r\n                        if ($handshake.length) $handshake.text(data.handshakeText || \"\");\r\n                        if ($transfer.length) $transfer.text(data.transferText || \"\");\r\n                    }\r\n                });\r\n            }, 10000);\r\n        }\r\n\r\n\r\n\r\n    let ktTakenInterval = null;\r\n\r\n    function stopKtTakenReload() {\r\n        if (ktTakenInterval) {\r\n            clearInterval(ktTakenInterval);\r\n            ktTakenInterval = null;\r\n        }\r\n    }\r\n\r\n    function ktUpdateTakenCell($cell, taken) {\r\n        if (!$cell || $cell.length === 0) return;\r\n        const isTaken = (taken === true || taken === 1 || taken === \"");
    // The release button column is shown only when a client row is marked, its taken cell reads
    // "1" and its online cell does not read "1". For example, a row with data-taken 1 and
    // data-online 0 shows it, while an online row hides it. getVisibleKtIds collects every
    // .kt-taken cell under the page root that has a data-ktid and drops ids that parseInt cannot
    // read as numbers.
    WriteLiteral("1\");\r\n        $cell.attr(\"data-taken\", isTaken ? \"1\" : \"0\");\r\n        const iconClass = isTaken ? \"fa fa-check text-success\" : \"fa fa-times text-danger\";\r\n        const text = isTaken ? \"Belegt\" : \"Frei\";\r\n        $cell.html(\"<i class=\'\" + iconClass + \" me-2\'></i>\" + text);\r\n    }\r\n\r\n    function wgUpdateClientActions() {\r\n        const $row = $(\"#WireGuardConnectionsPage\").find(\".wg-row.table-marked\").first();\r\n        const taken = $row.find(\"td.kt-taken\").attr(\"data-taken\") === \"1\";\r\n        const online = $row.find(\"td.kt-online\").attr(\"data-online\") === \"1\";\r\n\r\n        $(\'.ReleaseWireGuardClientConfigSpalte\').toggle($row.length > 0 && taken && !online);\r\n    }\r\n\r\nfunction getVisibleKtIds() {\r\n        const ids = [];\r\n        $(\"#WireGuardConnectionsPage\").find(\".kt-taken[data-ktid]\").each(function () {\r\n            const v = parseInt($(this).data(\"ktid\"));\r\n            if (!isNaN(v)) ids.push(v);\r\n        });\r\n        return ids;\r\n    }\r\n\r\n    function startKtTakenReload(configName) {\r\n        stopKtTake");
    // startKtTakenReload also stops any earlier loop first, and it needs the client table body
    // markableWireGuardConfig. If the details have no such body, no polling starts. Each tick
    // checks the selected interface exactly as the stats loop does.
    WriteLiteral("nReload();\r\n\r\n        const $root = $(\"#WireGuardConnectionsPage\");\r\n        const $tbody = $root.find(\"tbody.markableWireGuardConfig\");\r\n        if ($tbody.length === 0) return;\r\n\r\n        const tick = () => {\r\n            if (!wgSelectedConfig || wgSelectedConfig !== configName) {\r\n                stopKtTakenReload();\r\n                return;\r\n            }\r\n\r\n            $.ajax({\r\n                type: \"GET\",\r\n                url: \'");
    Write(Url.Action("GetKartenterminalTakenLive", "WireGuard"));
    // traditional:true sends the id list as repeated ktIds=… pairs instead of ktIds[]=…. Item
    // fields are read in either camelCase or PascalCase. A cell is located through tr[data-wg=id];
    // when no row has that id, ktUpdateTakenCell receives an empty set and returns. After all
    // cells are updated, the release action is re-evaluated against the new data-taken values.
    WriteLiteral("\',\r\n                cache: false,\r\n                data: { configName: configName, ktIds: getVisibleKtIds() },\r\n                traditional: true,\r\n                success: function (data) {\r\n                    if (!data || !data.success || !data.items) return;\r\n\r\n                    for (let i = 0; i < data.items.length; i++) {\r\n                        const it = data.items[i];\r\n                        const id = it ? (it.id != null ? it.id : it.Id) : null;\r\n                        if (id == null) continue;\r\n\r\n                        const takenVal = it ? (it.taken != null ? it.taken : it.Taken) : null;\r\n                        const taken = (takenVal === true || takenVal === 1 || takenVal === \"1\");\r\n\r\n                        const $row = $tbody.find(\"tr[data-wg=\'\" + id + \"\']\").first();\r\n                        const $cell = $row.find(\"td.kt-taken\").first();\r\n                        ktUpdateTakenCell($cell, taken);\r\n                    }\r\n\r\n                    wgUpdateClientActions();\r\n                }\r\n  ");
    // The first tick runs at once, so the cells are fresh without waiting the 15000 ms interval.
    // wgDecodeConfig reverses the percent-encoding of data-config and returns the raw text when
    // decodeURIComponent throws: "wg%20a" gives "wg a", while "50%" is returned unchanged.
    // wgEscapeHtml replaces & first, so the entities it adds for < > " ' are not escaped a second
    // time. wgUpdateHeaderActions shows the add-peers column only while the selected row reports
    // free addresses.
    WriteLiteral(@"          });
        };

        tick();
        ktTakenInterval = setInterval(tick, 15000);
    }

    function wgDecodeConfig(attrVal) {
        try { return decodeURIComponent(attrVal || """"); } catch (e) { return attrVal || """"; }
    }

    function wgEscapeHtml(s) {
        return String(s == null ? '' : s)
            .replace(/&/g, '&amp;')
            .replace(/</g, '&lt;')
            .replace(/>/g, '&gt;')
            .replace(/""/g, '&quot;')
            .replace(/'/g, '&#39;');
    }

    function wgGetSelectedRow() {
        const $root = $(""#WireGuardConnectionsPage"");
        return $root.find('.markableWireGuard .config-row.table-marked').first();
    }

    function wgUpdateHeaderActions() {
        const $root = $(""#WireGuardConnectionsPage"");
        const $row = wgGetSelectedRow();

        const $download = $root.find('.DownloadConfig').first();
        const $del = $root.find('.DeleteWireGuard').first();

        $('.AddWireGuardPeersSpalte').toggle($row.length > 0 && parseInt($row.attr('data-teilnehmer-frei') || ""0"", 10) > 0);

        if ($row.length === 0) {
            $download.prop('disabled', true).attr('data-name', '');
            $del.prop('disabled', true).attr('data-name', '');
            return;
     ");
    // With a row selected, download is enabled only when data-downloadable parses to 1, and delete
    // is always enabled. Both buttons get the decoded name in data-name, which their click
    // handlers require to be non-empty. wgSelectConfigByName finds the row by comparing
    // data-config with encodeURIComponent(configName), so it matches only that exact encoding.
    // With no match or no name, it selects the first row instead.
    WriteLiteral(@"   }

        const cfgName = wgDecodeConfig($row.attr('data-config'));
        const downloadable = parseInt($row.attr('data-downloadable') || ""0"", 10) === 1;

        $download.attr('data-name', cfgName).prop('disabled', !downloadable);
        $del.attr('data-name', cfgName).prop('disabled', false);
    }

    function wgSelectConfigByName(configName) {
        const $root = $(""#WireGuardConnectionsPage"");

        $root.find('.markableWireGuard .config-row').removeClass('table-marked');

        let $row = null;
        if (configName) {
            const encoded = encodeURIComponent(configName || """");
            $row = $root.find("".markableWireGuard .config-row[data-config='"" + encoded + ""']"").first();
        }
        if (!$row || $row.length === 0) $row = $root.find('.markableWireGuard .config-row').first();

        if ($row && $row.length) {
            $row.addClass('table-marked');
            wgSelectedConfig = wgDecodeConfig($row.attr('data-config'));
        } else {
 ");
    // With no rows at all, the selection becomes null and the details area shows a "none found"
    // note instead of loading anything. loadWireGuardConnectionsPage stops both polling loops
    // before the list is replaced, because the loops hold references to elements that are about to
    // be discarded.
    WriteLiteral("           wgSelectedConfig = null;\r\n        }\r\n\r\n        wgUpdateHeaderActions();\r\n\r\n        if (wgSelectedConfig) loadInterfaceDetailsPage(wgSelectedConfig);\r\n        else {\r\n            const $details = $root.find(\"#interfaceDetails\");\r\n            if ($details.length) $details.html(\"<p class=\'text-muted\'>Keine Schnittstellen gefunden.</p>\");\r\n        }\r\n    }\r\n\r\n    function loadWireGuardConnectionsPage(configName, isActive) {\r\n        const $root = $(\"#WireGuardConnectionsPage\");\r\n        if ($root.length === 0) return;\r\n\r\n        stopInterfaceStatsReload();\r\n\r\n        $root.html(\"<p class=\'text-muted\'>Bitte warten...</p>\");\r\n\r\n        $.get(\'");
    Write(Url.Action("GetWireGuardConnections", "WireGuard"));
    // jQuery sends configName and isActive as empty values when they are undefined. setColheight
    // runs three times, at once, after 0 ms and after 100 ms, to catch the layout at each point
    // after the HTML is inserted. The selection falls back to the current wgSelectedConfig, so a
    // plain reload keeps the same interface. With neither available, the first row is selected.
    WriteLiteral("\', { configName: configName, isActive: isActive })\r\n            .done(function (data) {\r\n                if (data && data.content) {\r\n                    $root.html(data.content);\r\n\r\n                if (typeof setColheight === \'function\') {\r\n                    setColheight();\r\n                    setTimeout(setColheight, 0);\r\n                    setTimeout(setColheight, 100);\r\n                }\r\n                    const wanted = configName || wgSelectedConfig;\r\n                    if (wanted) wgSelectConfigByName(wanted);\r\n                    else wgSelectConfigByName(null);\r\n                } else {\r\n                    $root.html(\"<p class=\'text-danger\'>Fehler beim Laden der WireGuard-Schnittstellen.</p>\");\r\n                }\r\n            })\r\n            .fail(function (xhr) {\r\n                $root.html(\"<p class=\'text-danger\'>Fehler beim Laden der WireGuard-Schnittstellen: \" + wgAjaxErrorText(xhr) + \"</p>\");\r\n            });\r\n    }\r\n\r\n    function loadInterfaceDetailsPage(configName) {\r\n        const $r");
    // loadInterfaceDetailsPage needs the #interfaceDetails element from the list HTML, so it can
    // only run after a successful list load. The interface name goes into the loading text through
    // wgEscapeHtml, because it comes from a data attribute.
    WriteLiteral("oot = $(\"#WireGuardConnectionsPage\");\r\n        if ($root.length === 0) return;\r\n\r\n        const $details = $root.find(\"#interfaceDetails\");\r\n        if ($details.length === 0) return;\r\n\r\n        stopInterfaceStatsReload();\r\n\r\n        $details.html(\"<p class=\'text-muted\'>Daten von der Schnittstelle \" + wgEscapeHtml(configName || \"\") + \" werden geladen...</p>\");\r\n\r\n        $.get(\'");
    Write(Url.Action("GetInterfaceDetails", "WireGuard"));
    // On a successful load, both polling loops restart for this interface and the release action
    // is re-evaluated for the new client rows. If the response holds neither content nor
    // errormessage, the loading text stays. The filter compares the lowercased query with the
    // lowercased first cell of each interface row, so "WG" matches "wg-office". If the selected
    // row is hidden by the filter, the first visible row is selected instead.
    WriteLiteral("\', { configName: configName })\r\n            .done(function (data) {\r\n                if (data && data.content) {\r\n                    $details.html(data.content);\r\n                    startInterfaceStatsReload(configName);\r\n                    startKtTakenReload(configName);\r\n                    wgUpdateClientActions();\r\n                } else if (data && data.errormessage) {\r\n                    $details.html(\"<p class=\'text-danger\'>\" + data.errormessage + \"</p>\");\r\n                }\r\n            })\r\n            .fail(function (xhr) {\r\n                $details.html(\"<p class=\'text-danger\'>Serverfehler: \" + wgAjaxErrorText(xhr) + \"</p>\");\r\n            });\r\n    }\r\n\r\n    $(document).on(\'input\', \'#WireGuardConnectionsPage #Filter\', function () {\r\n        const q = ($(this).val() || \'\').toString().toLowerCase();\r\n        const $root = $(\"#WireGuardConnectionsPage\");\r\n\r\n        $root.find(\'.markableWireGuard .config-row\').each(function () {\r\n            const name = ($(this).find(\'td:first\').text() || \'\').toLowerC");
    // If the filter hides every row, the selection becomes null while the old details stay on
    // screen. Their polling loops then stop on their next tick, when they find wgSelectedConfig no
    // longer matches.
    WriteLiteral(@"ase();
            $(this).toggle(name.includes(q));
        });

        const $marked = wgGetSelectedRow();
        if ($marked.length === 0 || !$marked.is(':visible')) {
            const $firstVisible = $root.find('.markableWireGuard .config-row:visible').first();
            if ($firstVisible.length) {
                $root.find('.markableWireGuard .config-row').removeClass('table-marked');
                $firstVisible.addClass('table-marked');
                wgSelectedConfig = wgDecodeConfig($firstVisible.attr('data-config'));
                wgUpdateHeaderActions();
                loadInterfaceDetailsPage(wgSelectedConfig);
            } else {
                wgSelectedConfig = null;
                wgUpdateHeaderActions();
            }
        }
    });

    $(document).on(""click"", ""#WireGuardConnectionsPage table .markableWireGuard td"", function (e) {
        if ($(e.target).closest(""button, a"").length) return;

        const $root = $(""#WireGuardConnectionsPage"");
      ");
    // Clicks on buttons or links inside an interface row are ignored by the row-selection handler,
    // so an action such as the status toggle does not also reselect the row and reload its
    // details. RefreshInterfaces reloads the list with the current selection. WgStatusToggle reads
    // data-active to decide which action to call: 1 means deactivate, anything else means
    // activate.
    WriteLiteral(@"  const $tr = $(this).closest('tr');

        $root.find(""table .markableWireGuard tr"").removeClass(""table-marked"");
        $tr.addClass(""table-marked"");

        wgSelectedConfig = wgDecodeConfig($tr.attr('data-config'));
        wgUpdateHeaderActions();
        loadInterfaceDetailsPage(wgSelectedConfig);
    });

    $(document).on('click', '#WireGuardConnectionsPage .RefreshInterfaces', function (e) {
        e.preventDefault();
        e.stopPropagation();
        loadWireGuardConnectionsPage(wgSelectedConfig);
    });

    $(document).on('click', '#WireGuardConnectionsPage .WgStatusToggle', function (e) {
        e.preventDefault();
        e.stopPropagation();

        const $btn = $(this);
        const $row = $btn.closest('tr');

        const cfgName = wgDecodeConfig($row.attr('data-config'));
        const isActiveNow = parseInt($row.attr('data-active') || ""0"", 10) === 1;

        const url = isActiveNow
            ? '");
    // The URL to post to is chosen in the browser from the two action URLs written here, according
    // to the row's current state.
    Write(Url.Action("DeactivateWireGuard", "WireGuard"));
    WriteLiteral("\'\r\n            : \'");
    Write(Url.Action("ActivateWireGuard", "WireGuard"));
    // The button stays disabled until the request ends, and every branch enables it again. The new
    // state comes from response.isActive, read as true, 1 or "1". If the reply has no isActive,
    // the state is simply flipped: a row with data-active 1 and no isActive in the reply becomes 0
    // and shows a red "Inaktiv" button. The row and the button both get the new data-active, so
    // the next click calls the opposite action.
    WriteLiteral("\';\r\n\r\n        $btn.prop(\'disabled\', true);\r\n\r\n        $.ajax({\r\n            type: \"POST\",\r\n            url: url,\r\n            data: { configName: cfgName },\r\n            success: function (response) {\r\n                if (response && response.success === true) {\r\n                    WireGuardAlertShowFormular(response.message || \"Status geändert.\", \'alert-success\');\r\n\r\n                    let newIsActive = (response.isActive === true || response.isActive === 1 || response.isActive === \"1\");\r\n\r\n                    if (typeof response.isActive === \'undefined\' || response.isActive === null) {\r\n                        newIsActive = !isActiveNow;\r\n                    }\r\n\r\n                    const newActiveVal = newIsActive ? 1 : 0;\r\n\r\n                    $row.attr(\'data-active\', newActiveVal);\r\n                    $btn.attr(\'data-active\', newActiveVal);\r\n\r\n                    $btn\r\n                        .removeClass(\'btn-danger btn-success\')\r\n                        .addClass(newIsActive ? \'btn-success\' : \'btn-");
    WriteLiteral("danger\')\r\n                        .text(newIsActive ? \'Aktiv\' : \'Inaktiv\')\r\n                        .attr(\'title\', newIsActive ? \'Klicken zum Deaktivieren\' : \'Klicken zum Aktivieren\');\r\n\r\n                    if (typeof wgUpdateHeaderActions === \'function\') {\r\n                        wgUpdateHeaderActions();\r\n                    }\r\n\r\n                    if ($row.hasClass(\'table-marked\')) {\r\n                        loadInterfaceDetailsPage(cfgName);\r\n                    }\r\n\r\n                    $btn.prop(\'disabled\', false);\r\n                } else {\r\n                    WireGuardAlertShowFormular((response && (response.message || response.errormessage)) || \"Aktion fehlgeschlagen.\", \'alert-danger\');\r\n                    $btn.prop(\'disabled\', false);\r\n                }\r\n            },\r\n            error: function (xhr) {\r\n                WireGuardAlertShowFormular(\"Serverfehler: \" + wgAjaxErrorText(xhr), \'alert-danger\');\r\n                $btn.prop(\'disabled\', false);\r\n            }\r\n        });\r\n    });\r\n\r\n\r\n    ");
    // DownloadConfig uses the name that wgUpdateHeaderActions stored on the button. The reply must
    // hold success and base64 fileContent before downloadFile is called; otherwise the server's
    // message or a fallback text appears in the menu alert.
    WriteLiteral("$(document).on(\'click\', \'#WireGuardConnectionsPage .DownloadConfig\', function (e) {\r\n        e.preventDefault();\r\n        e.stopPropagation();\r\n\r\n        const cfgName = ($(this).attr(\'data-name\') || \'\').trim();\r\n        if (!cfgName) return;\r\n\r\n        $.ajax({\r\n            type: \"GET\",\r\n            url: \'");
    Write(Url.Action("DownloadConfig", "WireGuard"));
    // Opening the delete dialog writes the name into a hidden input in the modal body and into the
    // question text. The name passes through wgEscapeHtml so that quotes or angle brackets in it
    // cannot break the inserted markup.
    WriteLiteral("\',\r\n            data: { configName: cfgName },\r\n            success: function (response) {\r\n                if (response && response.success && response.fileContent) {\r\n                    WireGuardAlertShowFormular(response.message || \"Download wird gestartet…\", \'alert-success\');\r\n                    downloadFile(response.fileContent, response.filename);\r\n                } else {\r\n                    WireGuardAlertShowFormular((response && (response.errormessage || response.message)) || \"Download fehlgeschlagen.\", \'alert-danger\');\r\n                }\r\n            },\r\n            error: function (xhr) {\r\n                WireGuardAlertShowFormular(\"Serverfehler beim Download: \" + wgAjaxErrorText(xhr), \'alert-danger\');\r\n            }\r\n        });\r\n    });\r\n\r\n    $(document).on(\'click\', \'#WireGuardConnectionsPage .DeleteWireGuard\', function (e) {\r\n        e.preventDefault();\r\n        e.stopPropagation();\r\n\r\n        const cfgName = ($(this).attr(\'data-name\') || \'\').trim();\r\n        if (!cfgName) return;\r\n\r\n       ");
    // The confirm handler reads the name back from the hidden input and hides the modal before the
    // request starts. On success it clears wgSelectedConfig and reloads, so the first remaining
    // interface becomes the selected one.
    WriteLiteral(" $(\'#DeleteWireGuard .modal-body\').html(\'<input type=\"hidden\" class=\"dataname\" value=\"\' + wgEscapeHtml(cfgName) + \'\"/>Wollen Sie die WireGuard-Konfigiuration \"\' + wgEscapeHtml(cfgName) + \'\" entfernen?\');\r\n        $(\'#DeleteWireGuard\').modal(\'show\');\r\n    });\r\n\r\n    $(document).on(\'click\', \'#DeleteWireGuard .SubmitDeleteWireGuard\', function (e) {\r\n        e.preventDefault();\r\n        e.stopPropagation();\r\n\r\n        const cfgName = ($(\'#DeleteWireGuard .dataname\').val() || \'\').trim();\r\n        $(\'#DeleteWireGuard\').modal(\'hide\');\r\n        $.ajax({\r\n            type: \"POST\",\r\n            url: \'");
    Write(Url.Action("DeleteWireGuardConfig", "WireGuard"));
    // releaseClientConfig takes the marked client row or, failing that, the first client row on
    // the page. The id comes from data-wg, and the first cell's text is used only in the question
    // shown to the user. It returns without opening anything when there are no client rows.
    WriteLiteral("\',\r\n            data: { configName: cfgName },\r\n            success: function (response) {\r\n                if (response && response.success) {\r\n                    WireGuardAlertShowFormular(response.message || \"Konfiguration wurde gelöscht.\", \'alert-success\');\r\n                    wgSelectedConfig = null;\r\n                    loadWireGuardConnectionsPage();\r\n                } else {\r\n                    WireGuardAlertShowFormular((response && (response.message || response.error)) || \"Löschen fehlgeschlagen.\", \'alert-danger\');\r\n                }\r\n            },\r\n            error: function (xhr) {\r\n                WireGuardAlertShowFormular(\"Serverfehler beim Löschen: \" + wgAjaxErrorText(xhr), \'alert-danger\');\r\n            }\r\n        });\r\n    });\r\n\r\n    function releaseClientConfig() {\r\n        const marked = document.querySelector(\".wg-row.table-marked\") || document.querySelector(\".wg-row\");\r\n        if (!marked) return;\r\n\r\n        const configId = marked.dataset.wg;\r\n        if (!configId) return;\r\n\r\n        const ip = ($(mar");
    // The release confirm handler posts the id as wireguardKartenterminalConfigId and reloads the
    // list with the current selection, so the taken state of the released client is refreshed.
    WriteLiteral("ked).find(\'td:first\').text() || \'\').trim();\r\n\r\n        $(\'#ReleaseWireGuardClientConfig .modal-body\').html(\'<input type=\"hidden\" class=\"dataid\" value=\"\' + wgEscapeHtml(configId) + \'\"/>Wollen Sie die Konfiguration \"\' + wgEscapeHtml(ip) + \'\" freigeben?\');\r\n        $(\'#ReleaseWireGuardClientConfig\').modal(\'show\');\r\n    }\r\n\r\n    $(document).on(\'click\', \'#ReleaseWireGuardClientConfig .SubmitReleaseWireGuardClientConfig\', function (e) {\r\n        e.preventDefault();\r\n        e.stopPropagation();\r\n\r\n        const configId = ($(\'#ReleaseWireGuardClientConfig .dataid\').val() || \'\').trim();\r\n        $(\'#ReleaseWireGuardClientConfig\').modal(\'hide\');\r\n        $.ajax({\r\n            type: \"POST\",\r\n            url: \'");
    Write(Url.Action("ReleaseWireGuardClientConfig", "WireGuard"));
    // downloadFile turns a base64 string into bytes with atob and charCodeAt, wraps them in a
    // text/plain Blob, and clicks a temporary anchor whose download attribute holds the filename,
    // or wireguard.conf when none is given. The anchor is added to the body only for the click and
    // removed straight afterwards.
    WriteLiteral("\',\r\n            data: { wireguardKartenterminalConfigId: configId },\r\n            success: function (response) {\r\n                if (response && response.success) {\r\n                    WireGuardAlertShowFormular(response.message || \"Konfiguration wurde freigegeben.\", \'alert-success\');\r\n                    loadWireGuardConnectionsPage(wgSelectedConfig);\r\n                } else {\r\n                    WireGuardAlertShowFormular((response && (response.errormessage || response.message)) || \"Freigeben fehlgeschlagen.\", \'alert-danger\');\r\n                }\r\n            },\r\n            error: function (xhr) {\r\n                WireGuardAlertShowFormular(\"Serverfehler beim Freigeben: \" + wgAjaxErrorText(xhr), \'alert-danger\');\r\n            }\r\n        });\r\n    });\r\n\r\n    function downloadFile(base64Data, filename) {\r\n        const byteCharacters = atob(base64Data);\r\n        const byteNumbers = new Array(byteCharacters.length);\r\n        for (let i = 0; i < byteCharacters.length; i++) byteNumbers[i] = byteCharacters.charC");
    // wgBase64ToUtf8Text decodes the bytes as UTF-8 when TextDecoder exists. Otherwise it maps
    // each byte to one character, so the two bytes C3 BC become two characters instead of "ü". Any
    // failure, such as invalid base64, gives "". wgMailModalAlert falls back to prepending a
    // coloured line to EmailWireGuardContent when the modal has no alert boxes.
    WriteLiteral("odeAt(i);\r\n\r\n        const byteArray = new Uint8Array(byteNumbers);\r\n        const blob = new Blob([byteArray], { type: \'text/plain\' });\r\n\r\n        const link = document.createElement(\"a\");\r\n        link.href = URL.createObjectURL(blob);\r\n        link.download = filename || \'wireguard.conf\';\r\n        document.body.appendChild(link);\r\n        link.click();\r\n        document.body.removeChild(link);\r\n    }\r\n\r\n    function wgBase64ToUtf8Text(base64) {\r\n        try {\r\n            const bin = atob(base64 || \"\");\r\n            const bytes = new Uint8Array(bin.length);\r\n            for (let i = 0; i < bin.length; i++) bytes[i] = bin.charCodeAt(i);\r\n            if (window.TextDecoder) return new TextDecoder(\"utf-8\").decode(bytes);\r\n            let s = \"\";\r\n            for (let i = 0; i < bytes.length; i++) s += String.fromCharCode(bytes[i]);\r\n            return s;\r\n        } catch (e) {\r\n            return \"\";\r\n        }\r\n    }\r\n\r\n    function wgMailModalAlert(modalSelector, msg, isSuccess) {\r\n        const $m = $(moda");
    // When both alert boxes exist, both are emptied and hidden before one is filled, so a success
    // message never sits next to an older error.
    WriteLiteral(@"lSelector);
        const $danger = $m.find('.alert-danger');
        const $success = $m.find('.alert-success');

        if ($danger.length === 0 || $success.length === 0) {
            const cls = isSuccess ? ""text-success"" : ""text-danger"";
            $m.find('.EmailWireGuardContent').prepend(""<div class='"" + cls + "" mb-2'>"" + (msg || """") + ""</div>"");
            return;
        }

        $danger.hide().find('.message').html('');
        $success.hide().find('.message').html('');

        const $al = isSuccess ? $success : $danger;
        $al.find('.message').html(msg || '');
        $al.show();
    }

    function wgMailModalAlertHide(modalSelector) {
        const $m = $(modalSelector);
        const $danger = $m.find('.alert-danger');
        const $success = $m.find('.alert-success');

        if ($danger.length === 0 || $success.length === 0) {
            $m.find('.EmailWireGuardContent').html('');
            return;
        }

        $danger.hide().find('.message').h");
    // wgSendEmailResetModal empties the hidden config id, the address and the preview. The shown
    // handler relies on the emptied id to decide whether it still has to pick a client itself.
    // wgLoadSendEmailPreview asks GetWireGuardConfig for the client's configuration and clears the
    // preview on any reply without success.
    WriteLiteral(@"tml('');
        $success.hide().find('.message').html('');
    }

    function wgSendEmailResetModal() {
        $('#SendEmailConfigId').val('');
        $('#SendEmailAddress').val('');
        $('.SendEmailPreview').html('');
        document.getElementById('SendEmailPreview').innerHTML = '';
    }

    function wgLoadSendEmailPreview(configId) {
        $.ajax({
            type: 'GET',
            url: '");
    Write(Url.Action("GetWireGuardConfig", "WireGuard"));
    // The preview is written as HTML only when config is not null, so a successful reply without a
    // config leaves the preview empty. When the modal opens, the shown handler returns early if
    // sendEmail has already set the id, so the preview is not loaded twice. Otherwise it takes the
    // marked or the first client row.
    WriteLiteral(@"',
            data: { wireguardKartenterminalConfigId: configId },
            success: function (data) {
                if (!data || !data.success) {
                    document.getElementById('SendEmailPreview').innerHTML = '';
                    var errorText =  data.errormessage || 'Konfiguration konnte nicht geladen werden.';
                    wgMailModalAlert('#SendEMail', errorText, false);
                    return;
                }

                if(data.config != null) {
                    document.getElementById('SendEmailPreview').innerHTML = data.config;
                }
            },
            error: function (xhr) {
                wgMailModalAlert('#SendEMail',  'Serverfehler: ' + wgAjaxErrorText(xhr), false);
            }
        });
    }

    $('#SendEMail').on('shown.bs.modal', function () {
        WireGuardAlertHideFormular();

        $('#SendEmailAddress').trigger('focus');

        const cfgId = ($('#SendEmailConfigId').val() || '').toString().");
    // Closing the modal resets its fields and alerts and shows the send button again. Sending
    // takes two steps. ValidateMailAddress must report success, as true or "true", before
    // PrepareWireGuardClientConfigEmail is posted. The send button is hidden between the steps so
    // that it cannot be pressed twice.
    WriteLiteral(@"trim();
        if (cfgId) return;

        const marked = document.querySelector("".wg-row.table-marked"") || document.querySelector("".wg-row"");
        const configId = marked ? marked.dataset.wg : null;
        if (!configId) return;

        $('#SendEmailConfigId').val(configId);
        wgLoadSendEmailPreview(configId);
    });


    $('#SendEMail').on('hidden.bs.modal', function () {
        wgSendEmailResetModal();
        wgMailModalAlertHide('#SendEMail');
        $('#SendEMail .NewEMail').show();
    });

    $(document).on('click', '#SendEMail .NewEMail', function (e) {
        e.preventDefault();

        const cfgId = ($('#SendEmailConfigId').val() || '').toString().trim();
        const email = ($('#SendEmailAddress').val() || '').toString().trim();

        if (!cfgId) {
            wgMailModalAlert('#SendEMail', 'Keine Konfiguration ausgewählt.', false);
            return;
        }
        if (!email) {
            wgMailModalAlert('#SendEMail', 'Bitte E-Mail-Adres");
    WriteLiteral("se eingeben.\', false);\r\n            return;\r\n        }\r\n\r\n        $.ajax({\r\n            type: \'GET\',\r\n            url: \'");
    Write(Url.Action("ValidateMailAddress", "WireGuard"));
    // After the address passes validation, the send button stays hidden until the send request
    // succeeds. If that request fails, the button comes back only through the hidden.bs.modal
    // reset when the dialog is closed.
    WriteLiteral("\',\r\n            data: { toEmail: email },\r\n            success: function (res) {\r\n                const ok = res && (res.success === true || res.success === \"true\");\r\n\r\n                if (!ok) {\r\n                    wgMailModalAlert(\'#SendEMail\',\r\n                        (res && (res.errormessage || res.message)) || \'Ungültige E-Mail-Adresse.\',\r\n                        false\r\n                    );\r\n                    return;\r\n                }\r\n\r\n                wgMailModalAlert(\'#SendEMail\',\r\n                    (res && res.message) || \'E-Mail-Adresse ok – Versand wird gestartet…\',\r\n                    true\r\n                );\r\n                $(\'#SendEMail .NewEMail\').hide();\r\n\r\n                $.ajax({\r\n                    type: \'POST\',\r\n                    url: \'");
    Write(Url.Action("PrepareWireGuardClientConfigEmail", "WireGuard"));
    WriteLiteral(@"',
                    data: { wireguardKartenterminalConfigId: cfgId, toEmail: email },
                    success: function (data) {
                        const sent = data && (data.success === true || data.success === ""true"");

                        if (sent) {
                            wgMailModalAlert('#SendEMail', data.message || 'E-Mail wurde versendet.', true);
                            $('#SendEMail .NewEMail').show();
                        } else {
                            wgMailModalAlert('#SendEMail',
                                (data && (data.errormessage || data.message)) || 'Versand fehlgeschlagen.',
                                false
                            );
                        }
                    },
                    error: function (xhr) {
                        wgMailModalAlert('#SendEMail', 'Serverfehler: ' + wgAjaxErrorText(xhr), false);
                    }
                });
            },
            error: function (xhr) {
   ");
    // sendEmail checks that a client row exists and has an id before doing anything else. It then
    // resets the modal and sets the hidden id before showing it, so the shown handler finds an id
    // and leaves the preview load to the call below. The interface name in the title is escaped,
    // because it comes from data-config.
    WriteLiteral(@"             wgMailModalAlert('#SendEMail', 'Serverfehler: ' + wgAjaxErrorText(xhr), false);
            }
        });
    });

    function sendEmail() {
        const marked = document.querySelector("".wg-row.table-marked"") || document.querySelector("".wg-row"");
        if (!marked) {
            wgMailModalAlert('#SendEMail', 'Bitte wählen Sie zuerst einen Client aus.', false);

            return;
        }

        const configId = marked.dataset.wg;
        if (!configId) {
            wgMailModalAlert('#SendEMail', 'Keine Konfigurations-ID gefunden.', false);
            return;
        }

        const configRow = document.querySelector("".config-row.table-marked"");
        const bezeichnung = configRow ? (decodeURIComponent(configRow.dataset.config || '') || '') : '';

        wgSendEmailResetModal();
        $('#SendEmailConfigId').val(configId);

        $('#SendEMail .modal-title').html('Konfiguration per E-Mail versenden' + (bezeichnung ? ' – ""' + wgEscapeHtml(bezeichnung) + '""' : ''));
");
    // The client-details modal is given a z-index of 1050 plus 10 for each modal already open.
    // With one other modal open, it gets 1060 and its backdrop gets 1059. The backdrop is adjusted
    // after a 0 ms timeout because Bootstrap adds it after the show event. Hiding the modal clears
    // the z-index and stops the client stats loop, the interface stats loop and the KT loop.
    WriteLiteral(@"        bsModalShow('SendEMail');

        wgLoadSendEmailPreview(configId);
    }

    $('#WireGuardClientConfig').on('show.bs.modal', function () {
        const base = 1050;
        const openModals = $('.modal.show').length;
        const z = base + (10 * openModals);
        $(this).css('z-index', z);
        window.setTimeout(function () {
            $('.modal-backdrop').last().css('z-index', z - 1);
        }, 0);
    });

    $('#WireGuardClientConfig').on('hidden.bs.modal', function () {
        $(this).css('z-index', '');
        stopReload2();
        stopInterfaceStatsReload();
    });

    function ExportWireGuardClientConfigFunction() {
        const marked = document.querySelector("".wg-row.table-marked"") || document.querySelector("".wg-row"");
        if (!marked) return;

        const configId = marked.dataset.wg;
        if (!configId) return;

        $.ajax({
            type: 'GET',
            url: '");
    // The export fetches a client configuration by id. A reply without success shows a browser
    // alert with the server's message.
    Write(Url.Action("ExportWireGuardClientConfigFunction", "WireGuard"));
    // On success the base64 file content is downloaded through a temporary anchor, with a UTF-8
    // text type and the name client.conf when the server sends none. This repeats the steps of
    // downloadFile inside the callback.
    WriteLiteral(@"',
            data: { wireguardKartenterminalConfigId: configId },
            success: function (data) {
                if (!data || !data.success) {
                    alert((data && data.errormessage) || ""Unbekannter Fehler."");
                    return;
                }

                const byteCharacters = atob(data.fileContentBase64);
                const byteNumbers = new Array(byteCharacters.length);
                for (let i = 0; i < byteCharacters.length; i++) byteNumbers[i] = byteCharacters.charCodeAt(i);

                const blob = new Blob([new Uint8Array(byteNumbers)], { type: 'text/plain;charset=utf-8' });
                const link = document.createElement('a');
                link.href = window.URL.createObjectURL(blob);
                link.download = data.fileName || ""client.conf"";
                document.body.appendChild(link);
                link.click();
                document.body.removeChild(link);
            }
        });
    }

    function sho");
    // showClientConfigDetails opens the modal at once with a waiting text and the escaped
    // interface name in the title, then loads the extended information for the marked or the first
    // client row.
    WriteLiteral(@"wClientConfigDetails() {
        WireGuardAlertHideFormular();
        const marked = document.querySelector("".wg-row.table-marked"") || document.querySelector("".wg-row"");
        if (!marked) return;

        const configRow = document.querySelector("".config-row.table-marked"");
        const bezeichnung = configRow ? (decodeURIComponent(configRow.dataset.config || '') || '') : '';
        const configId = marked.dataset.wg;

        $('#WireGuardClientConfig .modal-title').html('Weitere Informationen zur Client-Configuration ""' + wgEscapeHtml(bezeichnung) + '""');
        $('#WireGuardClientConfig .modal-body').html('Bitte warten...');
        bsModalShow('WireGuardClientConfig');

        $.ajax({
            type: 'POST',
            url: '");
    Write(Url.Action("ExtendedInfos", "WireGuard"));
    // An errormessage takes precedence over content. When content is present and a MAC comes back,
    // a second request to the Kartenterminal showDetails action fills the .cols element inside the
    // inserted content. After any successful reply, startWgStatsReload begins polling for this
    // client, whichever branch ran.
    WriteLiteral(@"',
            data: { wireguardKartenterminalConfigId: configId },
            success: function (data) {
                if (data && data.errormessage != null) {
                    $('#WireGuardClientConfig .modal-body').html(""<div class='text-danger'>"" + data.errormessage + ""</div>"");
                } else if (data && data.content != null) {
                    $('#WireGuardClientConfig .modal-body').html(data.content);
                        if (data.mac != null) {
                        var macs = [];
                            macs.push(data.mac);
                        if (macs.length > 0) {
                            $.ajax({
                                type: 'POST',
                                url: '");
    Write(Url.Action("showDetails", "Kartenterminal"));
    WriteLiteral(@"',
                                data: { Macs: macs, activateMenu: false },
                                success: function (data) {
                                    if (data.errormessage == null && data.details != null) {
                                        $('#WireGuardClientConfig .modal-body .cols').html(data.details);
                                    }
                                }
                            });
                        }
                    }
                } else {
                    $('#WireGuardClientConfig .modal-body').html(""<div class='text-danger'>Keine Daten erhalten.</div>"");
                }
                startWgStatsReload(configId);
            },
            error: function (xhr) {
                $('#WireGuardClientConfig .modal-body').html(""<div class='text-danger'>Serverfehler: "" + wgAjaxErrorText(xhr) + ""</div>"");
            }
        });
    }

    let wgStatsInterval = null;

    function startWgStatsReload(configId) {
 ");
    // startWgStatsReload calls stopReload only if such a function exists on the page, and it
    // clears its own earlier interval, so only one client stats loop runs. Unlike the interface
    // loops, its ticks never check the selection. Only closing the modal, hiding the tab or
    // leaving the page stops it.
    WriteLiteral("       if (typeof stopReload === \'function\') stopReload();\r\n        stopReload2();\r\n\r\n        wgStatsInterval = setInterval(() => {\r\n            $.ajax({\r\n                type: \'GET\',\r\n                url: \'");
    Write(Url.Action("GetWgStatsLive", "WireGuard"));
    // Every 10 seconds the returned HTML replaces #wg-live-stats, and replies without success are
    // ignored. When the tab becomes visible again, only the two interface loops restart, and only
    // if an interface is selected. The client stats loop stays stopped until the details dialog is
    // opened again.
    WriteLiteral("\',\r\n                data: { wireguardKartenterminalConfigId: configId },\r\n                success: function (data) {\r\n                    if (!data || !data.success) return;\r\n                    $(\"#wg-live-stats\").html(data.html);\r\n                }\r\n            });\r\n        }, 10000);\r\n    }\r\n\r\n    function stopReload2() {\r\n        if (wgStatsInterval) {\r\n            clearInterval(wgStatsInterval);\r\n            wgStatsInterval = null;\r\n        }\r\n    }\r\n\r\n    // Alle Polling-Loops beim Verlassen der Seite stoppen (verhindert verwaiste Requests)\r\n    $(window).on(\'beforeunload\', function () {\r\n        stopInterfaceStatsReload();\r\n        stopReload2();\r\n    });\r\n\r\n    // Polling pausieren wenn Tab nicht sichtbar, fortsetzen wenn sichtbar\r\n    document.addEventListener(\'visibilitychange\', function () {\r\n        if (document.hidden) {\r\n            stopInterfaceStatsReload();\r\n            stopReload2();\r\n        } else {\r\n            // Polling wieder starten wenn Tab wieder sichtbar und Config ausgewaehlt\r\n   ");
    // Clicking a cell in the client table marks that row and re-evaluates the release action.
    // Cells with the notmarkable class, and clicks on buttons, links or .ClientDetails, are
    // excluded from row marking. The ClientDetails handler opens the details dialog. The next
    // block is enclosed in its own function, so the create form's state and helpers stay out of
    // the global scope.
    WriteLiteral(@"         if (wgSelectedConfig) {
                startInterfaceStatsReload(wgSelectedConfig);
                startKtTakenReload(wgSelectedConfig);
            }
        }
    });

    $(document).on(""click"", ""#WireGuardConnectionsPage table .markableWireGuardConfig td:not(.notmarkable)"", function (e) {
        if ($(e.target).closest(""button, a, .ClientDetails"").length) return;

        const $tr = $(this).closest('tr');
        $(""#WireGuardConnectionsPage table .markableWireGuardConfig tr"").removeClass(""table-marked"");
        $tr.addClass(""table-marked"");
        wgUpdateClientActions();
    });

    $(document).on(""click"", ""#WireGuardConnectionsPage .ClientDetails"", function (e) {
        e.preventDefault();
        e.stopPropagation();
        showClientConfigDetails();
    });

    (function () {
        function createAlertHide() {
            const $m = $('#CreateWireGuard');
            $m.find('.alert').hide().find('.message').html('');
        }

        function create");
    // createAlertShow hides every alert in the create modal and then shows the one whose class
    // matches alertType. getForm looks for #newConfigForm inside the modal first and anywhere on
    // the page second. val returns the trimmed value, or an empty string when the form or the
    // field is missing, so the validators never see undefined.
    WriteLiteral(@"AlertShow(message, alertType) {
            const $m = $('#CreateWireGuard');
            createAlertHide();
            const $al = $m.find('.' + alertType);
            if ($al.length === 0) return;
            $al.find('.message').html(message || '');
            $al.show();
        }

        function setSubmitVisible(visible) {
            const $btn = $('#CreateWireGuard .modal-footer .SubmitWireGuard');
            if (visible) $btn.show();
            else $btn.hide();
        }

        function setSubmitEnabled(enabled) {
            $('#CreateWireGuard .modal-footer .SubmitWireGuard').prop('disabled', !enabled);
        }

        function getForm() {
            return document.querySelector(""#CreateWireGuard #newConfigForm"") || document.getElementById(""newConfigForm"");
        }

        function val(selector) {
            const f = getForm();
            if (!f) return """";
            const el = f.querySelector(selector);
            return (el && typeof el.value !== ");
    // okRes accepts either success or isValid as true. The debounce keeps one timer per key, and
    // each new call for that key cancels the pending one. Three keystrokes in the name field
    // within 400 ms therefore send only one ValidateConfigName request, with the last value. In S,
    // peer and keep start with remoteOk true because they have no server check. The other fields
    // start at null, which holds the submit button back until their server check passes.
    WriteLiteral(@"""undefined"") ? (el.value || """").toString().trim() : """";
        }

        function setVal(selector, value) {
            const f = getForm();
            if (!f) return;
            const el = f.querySelector(selector);
            if (!el) return;
            el.value = value;
        }

        function okRes(res) {
            return !!(res && (res.success === true || res.isValid === true));
        }

        function debounceFactory() {
            const timers = {};
            return function (key, fn, ms) {
                if (timers[key]) clearTimeout(timers[key]);
                timers[key] = setTimeout(fn, ms);
            };
        }
        const deb = debounceFactory();

        const S = {
            fields: {
                peer: { localOk: true, remoteOk: true, pending: false, msg: """" },
                keep: { localOk: true, remoteOk: true, pending: false, msg: """" },
                subnet: { localOk: true, remoteOk: null, pending: false, msg: """" },
        ");
    // computeUi checks the fields in BLOCK order. The keep field is not in BLOCK, so its state
    // never hides the submit button. The first check hides the button when any field fails locally
    // and shows that field's message once. S.lastError prevents the same alert from being redrawn
    // on every keystroke. A local failure without a message, such as an empty peer count, hides an
    // alert that is still showing.
    WriteLiteral(@"        name: { localOk: true, remoteOk: null, pending: false, msg: """" },
                port: { localOk: true, remoteOk: null, pending: false, msg: """" },
                endpoint: { localOk: true, remoteOk: null, pending: false, msg: """" }
            },
            lastError: """",
            warningText: """"
        };

        function mark(field, patch) {
            Object.assign(S.fields[field], patch);
        }

        function computeUi() {
            const BLOCK = [""subnet"", ""name"", ""port"", ""endpoint"", ""peer""];

            for (const k of BLOCK) {
                const f = S.fields[k];
                if (f.localOk === false) {
                    setSubmitVisible(false);
                    setSubmitEnabled(false);

                    if (f.msg && S.lastError !== f.msg) {
                        createAlertShow(f.msg, ""alert-danger"");
                        S.lastError = f.msg;
                    } else if (!f.msg && S.lastError) {
                        createAlertHi");
    // The second check holds the button back while any server check is pending, and it clears the
    // error alert so that no stale message is shown during the wait.
    WriteLiteral(@"de();
                        S.lastError = """";
                    }
                    return;
                }
            }

            for (const k of BLOCK) {
                const f = S.fields[k];
                if (f.pending) {
                    setSubmitVisible(false);
                    setSubmitEnabled(false);

                    if (S.lastError) {
                        createAlertHide();
                        S.lastError = """";
                    }
                    return;
                }
            }

            for (const k of BLOCK) {
                const f = S.fields[k];

                if (f.remoteOk === false) {
                    setSubmitVisible(false);
                    setSubmitEnabled(false);

                    if (f.msg && S.lastError !== f.msg) {
                        createAlertShow(f.msg, ""alert-danger"");
                        S.lastError = f.msg;
                    }
                    return;
                }

   ");
    // The third loop stops at the first field, in BLOCK order, that failed on the server (showing
    // its message) or has not been checked yet (remoteOk null, nothing shown). Only when all BLOCK
    // fields pass every check does the button appear. S.warningText, such as a subnet hint or a
    // reset notice, is then shown in the green alert.
    WriteLiteral(@"             if (f.remoteOk === null) {
                    setSubmitVisible(false);
                    setSubmitEnabled(false);

                    if (S.lastError) {
                        createAlertHide();
                        S.lastError = """";
                    }
                    return;
                }
            }

            setSubmitVisible(true);
            setSubmitEnabled(true);

            const warnMsg = (S.warningText || """").trim();
            if (warnMsg) {
                if (S.lastError !== warnMsg) {
                    // Erfolgsmeldungen immer grün anzeigen
                    createAlertShow(warnMsg, ""alert-success"");
                    S.lastError = warnMsg;
                }
            } else {
                if (S.lastError) {
                    createAlertHide();
                    S.lastError = """";
                }
            }
        }

        const syncGuard = { p2e: false, e2p: false };

        function parseEndpoint(end");
    // parseEndpoint splits host and port at the last colon, but handles bracketed IPv6 separately:
    // "[fd00::1]:51820" gives host "[fd00::1]" and port "51820", and "[fd00::1]" alone gives no
    // port. For "host:51820" the host is "host". A string with no colon, or with a colon only at
    // position 0, is all host. buildEndpoint joins the parts again and returns an empty string
    // without a host.
    WriteLiteral(@"pointRaw) {
            const s = (endpointRaw || """").trim();
            if (!s) return { host: """", port: """" };

            if (s.startsWith('[')) {
                const idx = s.lastIndexOf(']:');
                if (idx > 0) return { host: s.substring(0, idx + 1), port: s.substring(idx + 2) };
                return { host: s, port: """" };
            }

            const lastColon = s.lastIndexOf(':');
            if (lastColon <= 0) return { host: s, port: """" };
            return { host: s.substring(0, lastColon), port: s.substring(lastColon + 1) };
        }

        function buildEndpoint(host, port) {
            host = (host || """").trim();
            port = (port || """").toString().trim();
            if (!host) return """";
            return port ? (host + "":"" + port) : host;
        }

        function applyListenPortToEndpoint(listenPort) {
            if (syncGuard.p2e) return;
            const f = getForm();
            if (!f) return;
            const epEl = f.queryS");
    // applyListenPortToEndpoint replaces only the port of an endpoint that is already filled in.
    // For example, endpoint "host:1000" with ListenPort 2000 becomes "host:2000", while an empty
    // endpoint stays empty. The syncGuard flag blocks re-entry while the value is being written.
    WriteLiteral(@"elector(""[name='Client.Endpoint']"");
            if (!epEl) return;

            const endpoint = (epEl.value || """").trim();
            if (!endpoint) return;

            const parsed = parseEndpoint(endpoint);
            if (!parsed.host) return;

            const next = buildEndpoint(parsed.host, listenPort);
            if (next === endpoint) return;

            syncGuard.p2e = true;
            epEl.value = next;
            syncGuard.p2e = false;
        }

        function applyEndpointPortToListenPort(endpoint) {
            if (syncGuard.e2p) return;
            const parsed = parseEndpoint(endpoint);
            const epPort = (parsed.port || """").trim();
            if (!epPort) return;

            const f = getForm();
            if (!f) return;
            const pEl = f.querySelector(""[name='Server.ListenPort']"");
            if (!pEl) return;

            const cur = (pEl.value || """").trim();
            if (cur === epPort) return;

            syncGuard.e2p = ");
    // The endpoint's port is copied into ListenPort only when the endpoint has a port that differs
    // from the current one. subnetManuell records whether the user has typed a subnet.
    // subnetErgebnis keeps the last successful calculation, which the submit and blur handlers
    // use. subnetAnfrage counts requests, so that only the newest reply is applied.
    WriteLiteral(@"true;
            pEl.value = epPort;
            syncGuard.e2p = false;
        }


        let subnetManuell = false;
        let subnetErgebnis = null;
        let subnetAnfrage = 0;

        function zeigeSubnetzInfo(res) {
            const f = getForm();
            if (!f) return;
            const setzeText = function (id, text) {
                const el = f.querySelector(""#"" + id);
                if (el) el.textContent = (text === undefined || text === null || text === """") ? ""-"" : text;
            };
            if (res && res.success) {
                setzeText(""wgNetz"", res.subnetz + "" ("" + res.netzadresse + "" bis "" + res.broadcast + "")"");
                setzeText(""wgHosts"", res.hosts);
                setzeText(""wgServerAdresse"", res.serverAdresse + ""/32"");
                setzeText(""wgTeilnehmer"", res.ersterTeilnehmer === res.letzterTeilnehmer ? res.ersterTeilnehmer : res.ersterTeilnehmer + "" bis "" + res.letzterTeilnehmer);
                setzeText(""wgFrei"", res.freieP");
    // zeigeSubnetzInfo writes a dash for empty values. It shows a single participant address when
    // the first and last are equal, and "first bis last" otherwise. Any reply without success
    // empties all five fields.
    WriteLiteral(@"laetze);
            } else {
                [""wgNetz"", ""wgHosts"", ""wgServerAdresse"", ""wgTeilnehmer"", ""wgFrei""].forEach(function (id) { setzeText(id, """"); });
            }
        }

        function remoteSubnet() {
            const anzahl = parseInt(val(""[name='AnzahlDerPeer']""), 10);
            if (!S.fields.peer.localOk || isNaN(anzahl)) return;

            const eingabe = subnetManuell ? val(""[name='Subnetz']"") : """";
            const nr = ++subnetAnfrage;
            mark(""subnet"", { pending: true, remoteOk: null, msg: """" });
            computeUi();

            deb(""subnet"", function () {
                $.ajax({
                    url: '");
    Write(Url.Action("BerechneWireGuardSubnetz", "WireGuard"));
    // remoteSubnet needs a valid peer count. It sends the typed subnet only in manual mode;
    // otherwise it sends an empty one. The request number is raised before the 400 ms debounce, so
    // a reply whose nr no longer matches subnetAnfrage is dropped. The server's subnet replaces
    // the field unless the user is typing a manual subnet there and the field has focus. Its
    // hinweis becomes the green note.
    WriteLiteral(@"',
                    type: ""POST"",
                    data: { anzahlTeilnehmer: anzahl, subnetz: eingabe },
                    success: function (res) {
                        if (nr !== subnetAnfrage) return;
                        subnetErgebnis = (res && res.success) ? res : null;
                        zeigeSubnetzInfo(res);
                        if (res && res.success) {
                            if (!subnetManuell || !$(""#CreateWireGuard input[name='Subnetz']"").is("":focus"")) setVal(""[name='Subnetz']"", res.subnetz);
                            S.warningText = res.hinweis || """";
                            mark(""subnet"", { pending: false, remoteOk: true, msg: """" });
                        } else {
                            mark(""subnet"", { pending: false, remoteOk: false, msg: (res && res.message) || ""Das Subnetz ist ungültig."" });
                        }
                        computeUi();
                    },
                    error: function (xhr) {
               ");
    // A failed request clears the stored result and the info fields and marks the subnet as
    // failed, with the server error in the message. lastValidPeer and lastValidKeep are the values
    // that an out-of-range entry is reset to, starting at 1 and 25.
    WriteLiteral(@"         if (nr !== subnetAnfrage) return;
                        subnetErgebnis = null;
                        zeigeSubnetzInfo(null);
                        mark(""subnet"", { pending: false, remoteOk: false, msg: ""Serverfehler bei der Subnetzberechnung: "" + wgAjaxErrorText(xhr) });
                        computeUi();
                    }
                });
            }, 400);
        }

        let lastValidPeer = 1;
        let lastValidKeep = 25;

        const MAX_PEERS = 5000;
        const MAX_KEEPALIVE = 3600;

        function validatePeerLocal(raw, applyFix) {
            const trimmed = (raw || """").toString().trim();

            if (trimmed === """") {
                mark(""peer"", { localOk: false, msg: """" });
                S.warningText = """";
                return { ok: false };
            }

            const n = parseInt(trimmed, 10);

            if (!isNaN(n) && n >= 1 && n <= MAX_PEERS) {
                lastValidPeer = n;
                mark(""peer"", { l");
    // A count from 1 to 5000 is accepted and remembered. With applyFix, a count above 5000 puts
    // the last valid count back in the field and sets a warning: if 20 was last valid and 6000 is
    // typed, the field shows 20 again. An empty field fails without a message. Zero, negative
    // numbers and text fail with the range message. Since parseInt reads "12abc" as 12, that entry
    // is accepted.
    WriteLiteral(@"ocalOk: true, msg: """" });
                S.warningText = """";
                return { ok: true, value: n, fixed: false };
            }

            if (applyFix && !isNaN(n) && n > MAX_PEERS) {
                setVal(""[name='AnzahlDerPeer']"", lastValidPeer);
                mark(""peer"", { localOk: true, msg: """" });
                S.warningText = ""Warnung: Maximal "" + MAX_PEERS + "" Peers erlaubt. Wert wurde zurückgesetzt."";
                return { ok: true, value: lastValidPeer, fixed: true };
            }

            mark(""peer"", { localOk: false, msg: ""Bitte einen Wert zwischen 1 und "" + MAX_PEERS + "" eingeben."" });
            return { ok: false };
        }

        function validateKeepLocal(raw, applyFix) {
            const n = parseInt(raw, 10);

            if (!isNaN(n) && n >= 1 && n <= MAX_KEEPALIVE) {
                lastValidKeep = n;
                mark(""keep"", { localOk: true, msg: """" });
                S.warningText = """";
                return { ok: true, value:");
    // With applyFix, which every call shown here passes, any keepalive that is not a number from 1
    // to 3600 is replaced by the last valid one. Clearing the field or typing 0 therefore puts 25
    // back if nothing else was entered before.
    WriteLiteral(@" n, fixed: false };
            }

            if (applyFix) {
                setVal(""[name='PersistentKeepalive']"", lastValidKeep);
                mark(""keep"", { localOk: true, msg: """" });
                S.warningText = ""Warnung: Erhaltungsintervall darf max. 3600 sein. Wert wurde zurückgesetzt."";
                return { ok: true, value: lastValidKeep, fixed: true };
            }

            mark(""keep"", { localOk: false, msg: ""Erhaltungsintervall darf max. 3600 sein."" });
            return { ok: false };
        }

        function validateNameLocal(name) {
            if (!name) {
                mark(""name"", { localOk: false, msg: ""Interface-Name ist ungültig."" });
                return false;
            }
            mark(""name"", { localOk: true, msg: """" });
            return true;
        }

        function validatePortLocal(portRaw) {
            const n = parseInt(portRaw, 10);
            const $portInput = $(""#CreateWireGuard input[name='Server.ListenPort']"");
  ");
    // validatePortLocal checks the port against the range bounds written in here as number
    // literals. With bounds 50000 and 50100, for example, 49999 and non-numeric text fail at once,
    // with no request sent.
    WriteLiteral("          if (isNaN(n) || n < ");
    Write(wgRange.Min);
    WriteLiteral(" || n > ");
    Write(wgRange.Max);
    // A failing port gets the is-invalid class and the range message, which embeds the same
    // bounds.
    WriteLiteral(@") {
                $portInput.addClass('is-invalid').removeClass('is-valid');
                mark(""port"", { localOk: false, msg: ""ListenPort muss zwischen ");
    Write(wgRange.Min);
    WriteLiteral(" und ");
    Write(wgRange.Max);
    // A port that passes locally has remoteOk reset to null, which keeps the submit button back
    // until ValidateListenPort answers. The endpoint check fails for text shorter than three
    // characters and for a port outside 1 to 65535, so "host:0" fails while "host" alone passes.
    WriteLiteral(@" liegen. Ports ausserhalb dieses Bereichs sind nicht zulaessig!"" });
                return false;
            }
            // Kein is-valid hier setzen - wird erst nach Remote-Prüfung gesetzt
            $portInput.removeClass('is-invalid').removeClass('is-valid');
            mark(""port"", { localOk: true, remoteOk: null, msg: """" });
            return true;
        }

        function validateEndpointLocal(endpoint) {
            if (!endpoint || endpoint.length < 3) {
                mark(""endpoint"", { localOk: false, msg: ""Endpoint ist ungültig."" });
                return false;
            }
            const p = parseEndpoint(endpoint);
            if (p.port) {
                const n = parseInt(p.port, 10);
                if (isNaN(n) || n < 1 || n > 65535) {
                    mark(""endpoint"", { localOk: false, msg: ""Endpoint-Port ist ungültig (1..65535)."" });
                    return false;
                }
            }
            mark(""endpoint"", { localOk: true, msg:");
    // remoteName runs only when the name passed the local check. It marks the field pending and
    // then posts after 400 ms of quiet.
    WriteLiteral(@" """" });
            return true;
        }

        function remoteName(name) {
            if (!S.fields.name.localOk) return;

            mark(""name"", { pending: true, remoteOk: null, msg: """" });
            computeUi();

            deb(""name"", () => {
                $.ajax({
                    url: '");
    Write(Url.Action("ValidateConfigName", "WireGuard"));
    // A reply is dropped if the name field has changed since the request was sent, so a slow
    // answer for an older name cannot mark the current one. remotePort works the same way under
    // its own debounce key.
    WriteLiteral(@"',
                    type: ""POST"",
                    data: { configName: name },
                    success: function (res) {
                        if (val(""[name='Interface']"") !== name) return;
                        if (okRes(res)) mark(""name"", { pending: false, remoteOk: true, msg: """" });
                        else mark(""name"", { pending: false, remoteOk: false, msg: (res && (res.message || res.error)) || ""Interface-Name ist ungültig."" });
                        computeUi();
                    },
                    error: function (xhr) {
                        mark(""name"", { pending: false, remoteOk: false, msg: ""Serverfehler bei Name-Prüfung: "" + wgAjaxErrorText(xhr) });
                        computeUi();
                    }
                });
            }, 400);
        }

        function remotePort(listenPort) {
            if (!S.fields.port.localOk) return;

            mark(""port"", { pending: true, remoteOk: null, msg: """" });
            computeUi();

            deb(""p");
    WriteLiteral("ort\", () => {\r\n                $.ajax({\r\n                    url: \"");
    Write(Url.Action("ValidateListenPort", "WireGuard"));
    // A port reply is applied only when the field still holds the port that was sent, and it sets
    // is-valid or is-invalid on the input. Because the endpoint check is sent together with the
    // listen port, a finished port check re-checks the endpoint with that port.
    WriteLiteral(@""",
                    type: ""POST"",
                    data: { listenPort: listenPort },
                    success: function (res) {
                        if (val(""[name='Server.ListenPort']"") !== String(listenPort)) return;
                        var $pi = $(""#CreateWireGuard input[name='Server.ListenPort']"");
                        if (okRes(res)) {
                            mark(""port"", { pending: false, remoteOk: true, msg: """" });
                            $pi.removeClass('is-invalid').addClass('is-valid');
                        } else {
                            mark(""port"", { pending: false, remoteOk: false, msg: (res && (res.message || res.error)) || ""ListenPort ist ungültig / bereits belegt."" });
                            $pi.addClass('is-invalid').removeClass('is-valid');
                        }
                        computeUi();

                        const endpoint = val(""[name='Client.Endpoint']"");
                        if (endpoint) remoteEndpoint(endpoint, listenPort);");
    // remoteEndpoint needs both the endpoint and the port to pass locally. Without a listen port
    // argument it reads the current field. Sharing the endpoint debounce key means the re-check
    // started after a port reply replaces any endpoint check that is still waiting.
    WriteLiteral("\r\n                    },\r\n                    error: function (xhr) {\r\n                        mark(\"port\", { pending: false, remoteOk: false, msg: \"Serverfehler bei ListenPort-Prüfung: \" + wgAjaxErrorText(xhr) });\r\n                        $(\"#CreateWireGuard input[name=\'Server.ListenPort\']\").addClass(\'is-invalid\').removeClass(\'is-valid\');\r\n                        computeUi();\r\n                    }\r\n                });\r\n            }, 450);\r\n        }\r\n\r\n        function remoteEndpoint(endpoint, listenPortOpt) {\r\n            if (!S.fields.endpoint.localOk) return;\r\n\r\n            const listenPort = (listenPortOpt != null) ? listenPortOpt : val(\"[name=\'Server.ListenPort\']\");\r\n            if (!S.fields.port.localOk) return;\r\n\r\n            mark(\"endpoint\", { pending: true, remoteOk: null, msg: \"\" });\r\n            computeUi();\r\n\r\n            deb(\"endpoint\", () => {\r\n                $.ajax({\r\n                    url: \"");
    Write(Url.Action("ValidateEndpoint", "WireGuard"));
    // An endpoint reply is dropped if the endpoint field has changed since the request was sent.
    // resizeAutoExpand first sets the height to auto and then to scrollHeight, so a textarea
    // shrinks as well as grows.
    WriteLiteral(@""",
                    type: ""POST"",
                    data: { endpoint: endpoint, listenPort: listenPort },
                    success: function (res) {
                        if (val(""[name='Client.Endpoint']"") !== endpoint) return;
                        if (okRes(res)) mark(""endpoint"", { pending: false, remoteOk: true, msg: """" });
                        else mark(""endpoint"", { pending: false, remoteOk: false, msg: (res && (res.message || res.error)) || ""Endpoint ist ungültig."" });
                        computeUi();
                    },
                    error: function (xhr) {
                        mark(""endpoint"", { pending: false, remoteOk: false, msg: ""Serverfehler bei Endpoint-Prüfung: "" + wgAjaxErrorText(xhr) });
                        computeUi();
                    }
                });
            }, 450);
        }

        function resizeAutoExpand(el) {
            if (!el) return;
            el.style.height = ""auto"";
            el.style.height = (el.scrollHeight) + ""px"";");
    // CreateLoadForm clears both alert areas and hides and disables submit before it requests the
    // form. The server returns the form as HTML, which replaces the container.
    WriteLiteral(@"
        }

        function resizeAllAutoExpand() {
            const f = getForm();
            if (!f) return;
            const els = f.querySelectorAll("".auto-expand"");
            els.forEach(e => resizeAutoExpand(e));
        }

        function CreateLoadForm() {
            createAlertHide();
            WireGuardAlertHideFormular();
            setSubmitVisible(false);
            setSubmitEnabled(false);

            $('#CreateWireGuard .CreateWireGuardConfigContainer').html(""<p class='text-muted'>Bitte warten...</p>"");

            $.ajax({
                type: 'POST',
                url: '");
    Write(Url.Action("CreateWireGuardConfig", "WireGuard"));
    // After the form is inserted, every field state and the subnet variables are reset before any
    // validation runs. Otherwise states from the previous opening of the modal would decide the
    // submit button. The local checks run with applyFix, so values in the returned form that are
    // out of range are corrected as they are loaded.
    WriteLiteral(@"',
                success: function (data) {
                    if (data && data.errormessage) {
                        $('#CreateWireGuard .CreateWireGuardConfigContainer').html('');
                        createAlertShow(data.errormessage, 'alert-danger');
                        return;
                    }

                    $('#CreateWireGuard .CreateWireGuardConfigContainer').html(data && data.content ? data.content : """");
                    resizeAllAutoExpand();

                    mark(""peer"", { localOk: true, remoteOk: true, pending: false, msg: """" });
                    mark(""keep"", { localOk: true, remoteOk: true, pending: false, msg: """" });
                    mark(""subnet"", { localOk: true, remoteOk: null, pending: false, msg: """" });
                    mark(""name"", { localOk: true, remoteOk: null, pending: false, msg: """" });
                    mark(""port"", { localOk: true, remoteOk: null, pending: false, msg: """" });
                    mark(""endpoint"", { localOk: true");
    // The port and endpoint are kept in step in both directions before any server check starts.
    WriteLiteral(@", remoteOk: null, pending: false, msg: """" });
                    S.lastError = """";
                    S.warningText = """";
                    subnetManuell = false;
                    subnetErgebnis = null;

                    const peerRaw = val(""[name='AnzahlDerPeer']"");
                    validatePeerLocal(peerRaw, true);

                    const keepRaw = val(""[name='PersistentKeepalive']"");
                    validateKeepLocal(keepRaw, true);

                    const name = val(""[name='Interface']"");
                    validateNameLocal(name);

                    const port = val(""[name='Server.ListenPort']"");
                    validatePortLocal(port);

                    const endpoint = val(""[name='Client.Endpoint']"");
                    validateEndpointLocal(endpoint);

                    if (port) applyListenPortToEndpoint(port);
                    if (endpoint) applyEndpointPortToListenPort(endpoint);

                    if (S.fields.name.localOk) remoteNam");
    // Each server check reads the fields again through val, so it sees the values as corrected and
    // synchronised. The subnet calculation starts last, and computeUi sets the initial button
    // state while the checks are still pending.
    WriteLiteral(@"e(name);
                    if (S.fields.port.localOk) remotePort(val(""[name='Server.ListenPort']""));
                    if (S.fields.endpoint.localOk) remoteEndpoint(val(""[name='Client.Endpoint']""), val(""[name='Server.ListenPort']""));
                    remoteSubnet();

                    computeUi();
                },
                error: function (xhr) {
                    $('#CreateWireGuard .CreateWireGuardConfigContainer').html('');
                    createAlertShow(""Serverfehler beim Laden des Formulars: "" + wgAjaxErrorText(xhr), 'alert-danger');
                }
            });
        }

        let bound = false;

        function bindOnce() {
            if (bound) return;
            bound = true;

            $(document).on(""input"", ""#CreateWireGuard .auto-expand"", function () {
                resizeAutoExpand(this);
            });

            $(document).on(""input"", ""#CreateWireGuard input[name='AnzahlDerPeer']"", function () {
                const raw = ($");
    WriteLiteral(@"(this).val() || """").toString().trim();
                const r = validatePeerLocal(raw, true);
                if (r.ok) {
                    if (subnetManuell) setVal(""[name='Subnetz']"", val(""[name='Subnetz']"").split(""/"")[0]);
                    remoteSubnet();
                }
                computeUi();
            });

            $(document).on(""input"", ""#CreateWireGuard input[name='PersistentKeepalive']"", function () {
                const raw = ($(this).val() || """").toString().trim();
                validateKeepLocal(raw, true);
                computeUi();
            });

            $(document).on(""input"", ""#CreateWireGuard input[name='Interface']"", function () {
                S.warningText = """";
                const name = ($(this).val() || """").toString().trim();
                validateNameLocal(name);
                if (S.fields.name.localOk) remoteName(name);
                computeUi();
            });

            $(document).on(""input"", ""#CreateWireGuard input");
    // A ListenPort that passes locally is first written into the endpoint and then checked on the
    // server. An endpoint that passes locally first passes its port to ListenPort and then goes to
    // the server. Both handlers clear the green note first, so an old hint does not stay next to a
    // new entry.
    WriteLiteral(@"[name='Server.ListenPort']"", function () {
                S.warningText = """";
                const p = ($(this).val() || """").toString().trim();
                validatePortLocal(p);

                if (S.fields.port.localOk) applyListenPortToEndpoint(p);
                if (S.fields.port.localOk) remotePort(p);

                computeUi();
            });

            $(document).on(""input"", ""#CreateWireGuard input[name='Client.Endpoint']"", function () {
                S.warningText = """";
                const ep = ($(this).val() || """").toString().trim();
                validateEndpointLocal(ep);

                if (S.fields.endpoint.localOk) applyEndpointPortToListenPort(ep);
                if (S.fields.endpoint.localOk) remoteEndpoint(ep);

                computeUi();
            });


            $(document).on(""input"", ""#CreateWireGuard input[name='Subnetz']"", function () {
                S.warningText = """";
                subnetManuell = ($(this).val() || """").toString(");
    // Any non-empty subnet input switches to manual mode, and clearing the field returns to
    // automatic sizing. On blur, the field takes the subnet the server last returned. The PIN
    // field removes every non-digit character, so "12a3" becomes "123". The Subnetzverwaltung
    // checkbox enables the MandantId and StandardAdminPin fields when checked and disables them
    // when not.
    WriteLiteral(@").trim() !== """";
                remoteSubnet();
                computeUi();
            });

            $(document).on(""blur"", ""#CreateWireGuard input[name='Subnetz']"", function () {
                if (subnetManuell && subnetErgebnis && subnetErgebnis.subnetz) {
                    $(this).val(subnetErgebnis.subnetz);
                }
            });

            $(document).on(""input"", ""#CreateWireGuard input[name='StandardAdminPin']"", function () {
                const ziffern = ($(this).val() || """").toString().replace(/\D/g, """");
                if ($(this).val() !== ziffern) $(this).val(ziffern);
            });

            $(document).on(""change"", ""#CreateWireGuard input[name='Subnetzverwaltung']"", function () {
                $(""#CreateWireGuard select[name='MandantId'], #CreateWireGuard input[name='StandardAdminPin']"").prop(""disabled"", !$(this).is("":checked""));
            });

            $(document).on('click', '#CreateWireGuard .myAlertDanger, #CreateWireGuard .myAlertSuc");
    // Closing either create alert also resets S.lastError and S.warningText, so computeUi can show
    // the same message again later. The submit handler runs computeUi again and continues only if
    // the button is still visible. This blocks a submit that lands while a server check is
    // pending.
    WriteLiteral(@"cess', function () {
                createAlertHide();
                S.lastError = """";
                S.warningText = """";
            });

            $(document).on(""click"", ""#CreateWireGuard .SubmitWireGuard"", function (e) {
                e.preventDefault();
                e.stopPropagation();

                computeUi();
                if ($('#CreateWireGuard .modal-footer .SubmitWireGuard:visible').length === 0) return;

                const form = getForm();
                if (!form) {
                    createAlertShow(""Fehler: Kein Formular gefunden."", ""alert-danger"");
                    return;
                }

                setSubmitEnabled(false);

                const safeVal = (selector) => {
                    const el = form.querySelector(selector);
                    return (el && el.value && el.value.trim() !== """") ? el.value.trim() : null;
                };

                const Target = safeVal(""[name='Target']"");
                const AnzahlD");
    // The subnet sent is the last server result whenever there is one, and the typed text only
    // when there is not. This way the submitted subnet always has the prefix the server worked
    // out. safeVal returns null for missing or blank fields.
    WriteLiteral(@"erPeer = safeVal(""[name='AnzahlDerPeer']"");
                const configName = safeVal(""[name='Interface']"");
                const keepalive = safeVal(""[name='PersistentKeepalive']"");
                const serverPrivKey = safeVal(""[name='Server.PrivateKey']"");
                const serverPort = safeVal(""[name='Server.ListenPort']"");
                const clientEndpoint = safeVal(""[name='Client.Endpoint']"");
                const subnetz = subnetErgebnis ? subnetErgebnis.subnetz : safeVal(""[name='Subnetz']"");
                const subnetzverwaltungEl = form.querySelector(""[name='Subnetzverwaltung']"");
                const mandantId = safeVal(""[name='MandantId']"");
                const standardAdminPin = safeVal(""[name='StandardAdminPin']"");

                const formData = new FormData();
                formData.append(""Target"", Target);
                formData.append(""AnzahlDerPeer"", AnzahlDerPeer);
                formData.append(""configName"", configName);
                formData.append");
    // The Subnetzverwaltung checkbox is sent as a boolean, while mandantId and standardAdminPin
    // are added only when they have a value. A longer wait notice is shown above 10 peers, so 11
    // peers get it and 10 do not.
    WriteLiteral(@"(""serverPort"", serverPort);
                formData.append(""keepalive"", keepalive);
                formData.append(""serverPrivKey"", serverPrivKey);
                formData.append(""clientEndpoint"", clientEndpoint);
                formData.append(""subnetz"", subnetz);
                formData.append(""subnetzverwaltung"", !!(subnetzverwaltungEl && subnetzverwaltungEl.checked));
                if (mandantId) formData.append(""mandantId"", mandantId);
                if (standardAdminPin) formData.append(""standardAdminPin"", standardAdminPin);

                const peerCount = parseInt((AnzahlDerPeer || ""0""), 10);
                const waitMsg = (peerCount > 10)
                    ? ""Bitte warten… Bei mehr als 10 Peers kann das Speichern einige Zeit (ggf. mehrere Minuten) dauern.""
                    : ""Bitte warten…"";

                createAlertShow(waitMsg, ""alert-success"");

                $.ajax({
                    type: ""POST"",
                    url: """);
    Write(Url.Action("SubmitWireGuardConfig", "WireGuard"));
    // processData and contentType set to false let jQuery send the FormData as multipart without
    // serialising it. A reply with errormessage keeps the modal open and enables submit again.
    // Otherwise the modal closes, the menu alert reports the result, and the list reloads with the
    // new interface selected by its name.
    WriteLiteral(@""",
                    data: formData,
                    processData: false,
                    contentType: false,
                    cache: false,
                    success: function (data) {
                        if (data && data.errormessage) {
                            createAlertShow(data.errormessage, ""alert-danger"");
                            setSubmitEnabled(true);
                            return;
                        }

                        bsModalHide('CreateWireGuard');
                        WireGuardAlertShowFormular((data && data.message) || ""Gespeichert."", ""alert-success"");

                        const selected = configName || null;
                        loadWireGuardConnectionsPage(selected, null);
                    },
                    error: function (xhr) {
               ");
    // Every opening of the modal binds the handlers, which happens only the first time, and then
    // loads a fresh form. The add-peers block returns at once when its modal was not rendered for
    // the user. anfrage numbers the preview requests, and meldung hides every alert before it
    // shows the one given.
    WriteLiteral(@"         createAlertShow(""Serverfehler beim Speichern: "" + wgAjaxErrorText(xhr), ""alert-danger"");
                        setSubmitEnabled(true);
                    }
                });
            });
        }

        $('#CreateWireGuard').on('show.bs.modal', function () {
            bindOnce();
            CreateLoadForm();
        });
    })();

    (function () {
        const $m = $('#AddWireGuardPeers');
        if ($m.length === 0) return;
        let anfrage = 0;
        let timer = null;
        let configName = null;

        function meldung(text, art) {
            $m.find('.alert').hide().find('.message').html('');
            if (text) $m.find('.' + art).show().find('.message').html(text);
        }

        function laden() {
            const nr = ++anfrage;
            const anzahl = parseInt($m.find(""[name='TeilnehmerAnzahl']"").val(), 10) || 0;
            $m.find('.SubmitTeilnehmer').prop('disabled', true);
            $.ajax({
                url: '");
    Write(Url.Action("GetTeilnehmerErweiterung", "WireGuard"));
    // laden disables submit until a reply arrives and sends 0 when the count cannot be parsed. A
    // reply is dropped unless it answers the newest request. The existing and free counts are
    // shown only when the reply names a configuration, and the new addresses appear as a single
    // address or as "von bis".
    WriteLiteral(@"',
                type: 'POST',
                data: { configName: configName || """", anzahl: anzahl },
                success: function (res) {
                    if (nr !== anfrage) return;
                    $m.find('.tnSubnetz').text((res && res.subnetz) || '-');
                    $m.find('.tnServer').text((res && res.serverAdresse) || '-');
                    $m.find('.tnVorhanden').text(res && res.configName ? res.teilnehmer : '-');
                    $m.find('.tnFrei').text(res && res.configName ? res.frei : '-');
                    $m.find('.tnNeue').text(res && res.neueVon ? (res.neueVon === res.neueBis ? res.neueVon : res.neueVon + ' bis ' + res.neueBis) : '-');
                    meldung(res && !res.success ? res.message : '', 'alert-danger');
                    $m.find('.SubmitTeilnehmer').prop('disabled', !(res && res.success));
                },
                error: function (xhr) {
                    if (nr !== anfrage) return;
                    meldung('Serverfe");
    // Submit is enabled only by a reply with success, and any other reply shows its message as an
    // error. When the modal opens, it takes the selected interface from wgSelectedConfig, resets
    // the count to 1 and loads a preview. After that, typing waits 300 ms of quiet before a new
    // preview is requested.
    WriteLiteral(@"hler: ' + wgAjaxErrorText(xhr), 'alert-danger');
                }
            });
        }

        $m.on('show.bs.modal', function () {
            configName = wgSelectedConfig;
            meldung('', 'alert-danger');
            $m.find('.tnSchnittstelle').text(configName || '-');
            $m.find(""[name='TeilnehmerAnzahl']"").val(1);
            laden();
        });

        $m.on('click', '.alert .btn-close', function () {
            meldung('', 'alert-danger');
        });

        $m.on('input', ""[name='TeilnehmerAnzahl']"", function () {
            clearTimeout(timer);
            timer = setTimeout(laden, 300);
        });

        $m.on('click', '.SubmitTeilnehmer', function () {
            const anzahl = parseInt($m.find(""[name='TeilnehmerAnzahl']"").val(), 10) || 0;
            $m.find('.SubmitTeilnehmer').prop('disabled', true);
            meldung('Bitte warten…', 'alert-success');
            $.ajax({
                url: '");
    Write(Url.Action("SubmitTeilnehmerHinzufuegen", "WireGuard"));
    // A reply with errormessage keeps the modal open and enables submit again. Otherwise the modal
    // closes and the list reloads with the same interface selected, so its free count and the
    // add-peers button are updated.
    WriteLiteral(@"',
                type: 'POST',
                data: { configName: configName, anzahl: anzahl },
                success: function (data) {
                    if (data && data.errormessage) {
                        meldung(data.errormessage, 'alert-danger');
                        $m.find('.SubmitTeilnehmer').prop('disabled', false);
                        return;
                    }
                    bsModalHide('AddWireGuardPeers');
                    WireGuardAlertShowFormular((data && data.message) || 'Gespeichert.', 'alert-success');
                    loadWireGuardConnectionsPage(configName, null);
                },
                error: function (xhr) {
                    meldung('Serverfehler beim Speichern: ' + wgAjaxErrorText(xhr), 'alert-danger');
                    $m.find('.SubmitTeilnehmer').prop('disabled', false);
                }
            });
        });
    })();


    function wgImportResetUi() {
        const $m = $('#ImportWireGuard');
        i");
    // wgImportResetUi also empties the file input, so choosing the same file again still fires a
    // change event. wgImportUpdateHint reads #zielsystem and #rawConfigHidden from the preview the
    // server inserted, and it returns when that preview has no #importHint.
    WriteLiteral(@"f ($m.length === 0) return;

        $m.find('.alert').hide().find('.message').html('');
        $m.find('.ImportWireGuardContent').html('');
        $m.find('.SubmitImport').hide();
        $m.find('.importFileName').text('Conf-Datei auswählen durch Anklicken oder Hineinziehen…');
        $m.find('.loadWireGuardImportFile').val(null);
    }


    function wgImportUpdateHint() {
        const $m = $('#ImportWireGuard');
        const $hint = $m.find('#importHint');
        if ($hint.length === 0) return;

        const ziel = ($m.find('#zielsystem').val() || '').toString().trim();
        const raw = ($m.find('#rawConfigHidden').val() || '').toString();
        const isZip = raw.startsWith('ZIP1:');

        let text = '';
        let cls = 'alert-info';

        const zielLower = ziel.toLowerCase();

        const isKt = zielLower === 'kt' || zielLower.indexOf('kartenterminal') >= 0;

        $m.find('#importSubnetzBlock').toggle(isKt);

        if (isKt) {
            if (!isZip");
    // The target counts as KT when its value is exactly "kt" or contains "kartenterminal", in any
    // letter case, and only KT shows the subnet block. A raw config that starts with "ZIP1:"
    // counts as a ZIP upload. KT without a ZIP gets the amber warning about new key pairs.
    WriteLiteral(@") {
                cls = 'alert-warning';
                text = ""Hinweis: Bei Zielsystem <b>KT</b> und Upload einer <b>einzelnen Server-.conf</b> können die Client-PrivateKeys nicht aus den Peer-PublicKeys abgeleitet werden. Beim Speichern werden deshalb <b>neue Schlüsselpaare</b> für die Peers erzeugt und die <b>Peer-PublicKeys in der Server-Konfiguration ersetzt</b>."";
            } else {
                cls = 'alert-info';
                text = ""ZIP-Import für <b>KT</b>: Die ZIP muss <b>Server + passende Client-Konfigurationen</b> enthalten (Anzahl Clients = Anzahl Peers). Sind Client-PrivateKeys vorhanden und konsistent, werden die Keys unverändert übernommen. Fehlen PrivateKeys, werden sie beim Speichern neu ausgestellt."";
            }
        } else if (zielLower.indexOf('konnektor') >= 0) {
            cls = 'alert-info';
            text = ""Zielsystem <b>Konnektor</b>: Es wird die Server-Konfiguration gespeichert. Client-Konfigurationen in einer ZIP werden nicht benötigt und nicht als KT");
    // Every other target keeps the blue info style. Konnektor is recognised by a substring match,
    // and anything else gets the general text. Changing #zielsystem recalculates the hint straight
    // away.
    WriteLiteral(@"-Clients verarbeitet. Es findet <b>keine</b> automatische Neugenerierung von Peer-Schlüsseln statt."";
        } else {
            cls = 'alert-info';
            text = ""Zielsystem <b>Sonstiges</b>: Es wird die Server-Konfiguration gespeichert. Es findet <b>keine</b> automatische Neugenerierung von Peer-Schlüsseln statt."";
        }

        $hint
            .removeClass('alert-info alert-warning alert-danger')
            .addClass(cls)
            .html(text)
            .show();
    }

    $(document).on('change', '#ImportWireGuard #zielsystem', function () {
        wgImportUpdateHint();
    });


    function wgImportModalAlert(modalSelector, msg, isSuccess) {
        const $m = $(modalSelector);
        const $danger = $m.find('.alert-danger');
        const $success = $m.find('.alert-success');

        $danger.hide().find('.message').html('');
        $success.hide().find('.message').html('');

        if ($danger.length === 0 || $success.length === 0) {
            const ");
    // wgImportModalAlert hides both alerts before it checks that they exist, and it falls back to
    // prepending a coloured line to the import content. wgImportUpload shows the file name at once
    // and hides submit while the upload runs.
    WriteLiteral(@"cls = isSuccess ? ""text-success"" : ""text-danger"";
            $m.find('.ImportWireGuardContent').prepend(""<div class='"" + cls + "" mb-2'>"" + (msg || """") + ""</div>"");
            return;
        }

        const $al = isSuccess ? $success : $danger;
        $al.find('.message').html(msg || '');
        $al.show();
    }

    function wgImportUpload(file) {
        if (!file) return;

        const $m = $('#ImportWireGuard');
        if ($m.length === 0) return;

        $m.find('.SubmitImport').hide();
        $m.find('.ImportWireGuardContent').html(""<p class='text-muted'>Bitte warten...</p>"");
        $m.find('.importFileName').text(file.name || 'Datei ausgewählt');

        const formData = new FormData();
        formData.append(""file"", file);
        formData.append(""existingHtml"", """");

        $.ajax({
            type: 'POST',
            url: '");
    Write(Url.Action("ImportWireGuardConfig", "WireGuard"));
    // A reply with errormessage clears the preview. A reply with content shows the preview and
    // refreshes the hint for it. Submit then appears unless success is explicitly false, so a
    // preview that shows problems cannot be saved.
    WriteLiteral(@"',
            data: formData,
            processData: false,
            contentType: false,
            cache: false,
            success: function (data) {
                if (data && data.errormessage) {
                    $m.find('.ImportWireGuardContent').html('');
                    wgImportModalAlert('#ImportWireGuard', data.errormessage, false);
                    return;
                }

                if (data && data.content != null) {
                    $m.find('.ImportWireGuardContent').html(data.content);
                    wgImportUpdateHint();

                    if (data.success === false) {
                        $m.find('.SubmitImport').hide();
                    } else {
                        $m.find('.SubmitImport').show();
                        wgImportModalAlert('#ImportWireGuard', data.message || ""Datei erfolgreich eingelesen."", true);
                    }
                } else {
                    $m.find('.ImportWireGuardContent').html('');
               ");
    // The dragover handler must call preventDefault, or the browser will not let a file be dropped
    // on the zone and opens it instead. A drop hands only the first file to wgImportUpload.
    WriteLiteral(@"     wgImportModalAlert('#ImportWireGuard', ""Import-Antwort war leer."", false);
                }
            },
            error: function (xhr) {
                $m.find('.ImportWireGuardContent').html('');
                wgImportModalAlert('#ImportWireGuard', ""Import fehlgeschlagen: "" + wgAjaxErrorText(xhr), false);
            }
        });
    }

    $('#ImportWireGuard').on('show.bs.modal', function () {
        wgImportResetUi();
        WireGuardAlertHideFormular();
    });

    $(document).on('dragover', '#ImportWireGuard .ImportWireGuardDropZone, #ImportWireGuard .ImportWireGuard', function (e) {
        e.preventDefault();
        e.stopPropagation();
    });

    $(document).on('drop', '#ImportWireGuard .ImportWireGuardDropZone, #ImportWireGuard .ImportWireGuard', function (e) {
        e.preventDefault();
        e.stopPropagation();

        const files = e.originalEvent.dataTransfer.files;
        if (!files || files.length === 0) return;
        wgIm");
    // SubmitImport takes all of its data from the hidden fields in the server's preview. Without a
    // file name or raw config it asks for the file to be chosen again instead of posting.
    WriteLiteral(@"portUpload(files[0]);
    });

    $(document).on('change', '#ImportWireGuard .loadWireGuardImportFile', function () {
        const files = $(this).prop('files');
        if (!files || files.length === 0) return;
        wgImportUpload(files[0]);
    });

    $(document).on('click', '#ImportWireGuard .SubmitImport', function (e) {
        e.preventDefault();
        e.stopPropagation();

        const $m = $('#ImportWireGuard');
        if ($m.length === 0) return;

        const zielsystem = document.getElementById(""zielsystem"")?.value;
        const fileName = document.getElementById(""fileNameHidden"")?.value;
        const rawConfig = document.getElementById(""rawConfigHidden"")?.value;

        if (!fileName || !rawConfig) {
            wgImportModalAlert('#ImportWireGuard', ""Importdaten fehlen (fileName/rawConfig). Bitte Datei erneut auswählen."", false);
            return;
        }

        $m.find('.SubmitImport').hide();
        $m.find('.ImportWireGuardContent').append(""<h5 c");
    // A wait heading is added below the preview. Its import-wait class lets both outcomes remove
    // it.
    WriteLiteral(@"lass='mt-3 text-center import-wait'>Bitte warten...</h5>"");

        $.ajax({
            url: '");
    Write(Url.Action("ImportWireGuardConfigSave", "WireGuard"));
    // The three fields are sent url-encoded. A failed save shows the message and brings the submit
    // button back. On success, a file returned by the server is downloaded. The uploaded file name
    // then becomes wgSelectedConfig before the reload, and wgSelectConfigByName selects the first
    // row when no interface has that name. The modal closes 350 ms later, so the success message
    // stays visible until then.
    WriteLiteral(@"',
            method: 'POST',
            data: { fileName, zielsystem, rawConfig },
            success: function (response) {
                $('.import-wait').remove();

                if (!response || !response.success) {
                    wgImportModalAlert('#ImportWireGuard', (response && (response.errormessage || response.message)) || ""Import speichern fehlgeschlagen."", false);
                    $m.find('.SubmitImport').show();
                    return;
                }

                wgImportModalAlert('#ImportWireGuard', response.message || ""Import gespeichert."", true);

                if (response.fileContent && response.filename) {
                    downloadFile(response.fileContent, response.filename);
                }

                wgSelectedConfig = fileName || wgSelectedConfig;
                loadWireGuardConnectionsPage(wgSelectedConfig);

                window.setTimeout(function () { bsModalHide('ImportWireGuard'); }, 350);
            },
          ");
    // A server error removes the wait heading and shows submit again, so the same preview can be
    // saved once more without another upload.
    WriteLiteral(@"  error: function (xhr) {
                $('.import-wait').remove();
                wgImportModalAlert('#ImportWireGuard', ""Serverfehler beim Import speichern: "" + wgAjaxErrorText(xhr), false);
                $m.find('.SubmitImport').show();
            }
        });
    });

</script>
<script>
(function(){
    const root = document.getElementById('kt-peers-root');
    if(!root) return;
})();
</script>");
        }

        /// <summary>
        /// Configuration source injected by the view engine. It is read only once, at the start of
        /// ExecuteAsync, to build the ListenPort range.
        /// </summary>
        [RazorInject]
        public IConfiguration WireGuardConfiguration { get; private set; }

        [RazorInject]
        public global::BRIRENEX.Konnektor.Branding.OemLogoStyle LogoStyle { get; private set; }

        /// <summary>
        /// Per-request branding. Its Logo fills the src of every modal header image on this page.
        /// </summary>
        [RazorInject]
        public global::BRIRENEX.Konnektor.Branding.RequestBranding Branding { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// URL helper for the current request. Every endpoint the script calls is built through it,
        /// so the routes in the script follow the application's routing.
        /// </summary>
        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        [RazorInject]
        public IHtmlHelper<IEnumerable<WireguardConfiguration>> Html { get; private set; }
    }
}
#pragma warning restore 1998
#pragma warning restore 1591
