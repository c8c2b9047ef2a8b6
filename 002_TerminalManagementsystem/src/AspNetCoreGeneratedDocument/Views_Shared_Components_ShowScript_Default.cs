/*
 * Renders one editable HTML card for each Brick in the model, with the card's inputs prefilled
 * from that brick's stored settings and with inline jQuery that makes the controls interactive.
 * ExecuteAsync first builds three id lists that decide, per brick, whether the card gets the
 * clonable class and copy icon and which of two compatibility badges it shows, and then filters
 * the model through a fourth exclusion list. The brick id then picks at most one body section, and
 * each section reads only the matching member of brickContent. The client script gets its server
 * URLs from Url.Action for the Konfiguration controller's SetUpdateFile and GetZusatzInfoFields
 * actions. A shared script block follows every rendered card and wires up the idle-text pattern
 * buttons, the password toggles and the extra-info select.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using TerminalManagementsystem.Models;

    /// <summary>
    /// Razor page whose Model is the sequence of bricks to render. The view engine assigns the
    /// injected properties below before it calls ExecuteAsync. ExecuteAsync writes all of its
    /// output synchronously to the page's writer.
    /// </summary>
    internal sealed class Views_Shared_Components_ShowScript_Default : RazorPage<IEnumerable<Brick>>
    {
        /// <summary>
        /// [RazorInject] marks the property for the view activator. The activator resolves the
        /// value from the request's services and assigns it before ExecuteAsync runs. The private
        /// setter means the page body cannot replace it.
        /// </summary>
        [RazorInject]
        public BRIRENEX.Konnektor.Branding.OemLogoStyle LogoStyle { get; private set; }

        [RazorInject]
        public BRIRENEX.Konnektor.Branding.RequestBranding Branding { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// Turns controller and action names into URLs at render time. The emitted jQuery posts to
        /// those URLs, so a routing change is picked up here and nothing is hard-coded.
        /// </summary>
        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// Typed to the page's model. The page body calls only its DisplayNameFor, which supplies
        /// the label text for the self-test checkboxes.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<IEnumerable<Brick>> Html { get; private set; }

        /// <summary>
        /// Writes the markup in document order: a line break, then one card for each brick that
        /// passes the filter and has non-null content. Nothing is awaited. An exception thrown
        /// while one brick renders is caught inside the loop, so later bricks still render, and any
        /// markup already written for the failing brick stays in the output.
        /// </summary>
        public override Task ExecuteAsync()
        {
            // WriteLiteral writes its text unencoded. Values from the model go through Write or
            // WriteAttributeValue, which HTML-encode them.
            WriteLiteral("\r\n");

            // Ids whose cards get the extra clonable CSS class and the copy icon. Membership is
            // tested with List.Contains, which for strings compares ordinally and
            // case-sensitively, so an entry must match brickId exactly. The order of the entries
            // has no effect.
            List<string> clonableList = new List<string> {
                "DelayInSec",
                "GetDeviceInformation",
                "GetNtpConfiguration",
                "GetWireguardInformation",
                "MakeReboot",
                "SetIdle",
                "GetPinEntry",
                "GetUpdateStatus",
                "GetPairingInformation",
                "GetServiceAnnouncement",
                "GetSicctEnvironment",
                "GetNetworkConfiguration",
                "GetPinpadInformation",
                "SendAnnouncement",
                "SetDisplaySettings",
                "SetKioskMode",
                "GetSMCBCardInfos",
                "TriggerPing",
                "GetCardterminalStatus",
            };

            // Ids that the Where filter below drops from the output entirely. While the list is
            // empty every brick passes the filter; adding an id hides that brick's card and leaves
            // the model untouched.
            List<string> notInThisFirmwareList = new List<string> {
            };

            // Ids that receive the first compatibility badge in the card header. Only Contains
            // reads this list, so an id listed twice behaves the same as one listed once. An id
            // may also appear in orgaList and then shows both badges.
            List<string> cherryList = new List<string> {
                "DelayInSec",
                "GetDeviceInformation",
                "GetDeviceStatus",
                "GetNtpConfiguration",
                "SetNtpConfiguration",
                "GetWireguardInformation",
                "SwitchWireguard",
                "MakeReboot",
                "MakeFactoryReset",
                "CheckCard",
                "GetSicctEnvironment",
                "SetEnvironment",
                "SetActiveInterface",
                "SetIdle",
                "SetTerminalSignOff",
                "SetKioskMode",
                "GetNetworkConfiguration",
                "SetNetworkConfiguration",
                "InitiateUpdate",
                "GetUpdateStatus",
                "SetDisplaySettings",
                "SetPinEntry",
                "GetSMCBCardInfos",
                "GetPinEntry",
                "SetRemotePin",
                "SetRemoteParameter",
                "GetPairingInformation",
                "DeletePairing",
                "GetServiceAnnouncement",
                "GetSelftestStatus",
                "TriggerPing",
                "SetServiceAnnouncement",
                "GetPinpadInformation",
                "SetPinpadConfiguration",
                "DeletePinpadPairing",
                "GetSelftestStatus",
                "SendAnnouncement",
                "SetUserAndPassword",
                "GetCardterminalStatus",
            };

            // Ids that receive the second compatibility badge. Some ids, such as DHCPEnabled and
            // SetSoundSettings, appear here but not in cherryList, so their cards carry only this
            // badge. The two lists are independent and are checked separately for every brick.
            List<string> orgaList = new List<string> {
                "DelayInSec",
                "GetDeviceInformation",
                "GetDeviceStatus",
                "GetNtpConfiguration",
                "SetNtpConfiguration",
                "GetWireguardInformation",
                "SwitchWireguard",
                "MakeReboot",
                "SetIdle",
                "GetPairingInformation",
                "DeletePairing",
                "CheckCard",
                "GetSMCBCardInfos",
                "GetSicctEnvironment",
                "SetEnvironment",
                "SetKioskMode",
                "GetNetworkConfiguration",
                "DHCPEnabled",
                "InitiateUpdate",
                "SetSoundSettings",
                "GetServiceAnnouncement",
                "SetServiceAnnouncement",
                "SetRemoteParameter",
                "SendAnnouncement",
                "SetUserAndPassword",
                "GetCardterminalStatus",
            };

            WriteLiteral("\r\n");

            // Where is evaluated lazily as the loop advances, so the exclusion list is checked
            // once per brick, in model order. Cards appear in the same order as the model
            // sequence.
            foreach (var r in Model.Where(b => !notInThisFirmwareList.Contains(b.brickId)))
            {
                // The try covers one brick's whole card. If, for example, a nested settings object
                // on brickContent is null, reading its members throws a NullReferenceException;
                // that ends the card early, and the empty catch lets the loop carry on with the
                // next brick.
                try
                {
                    // script holds the brick's stored settings. Each body section below reads only
                    // the member named after its brick id; the SetIdle section, for example, reads
                    // script.SetIdle.
                    var script = r.brickContent;
                    var brickid = r.brickId;
                    // The three flags are computed once per brick and reused for the class
                    // attribute, the header badges and the copy icon.
                    var isClonable = clonableList.Contains(brickid);
                    var isCherry = cherryList.Contains(brickid);
                    var isOrga = orgaList.Contains(brickid);
                    // A brick with null content writes nothing at all, not even its header, so it
                    // vanishes from the page just as an excluded id does.
                    if (script != null)
                    {
                        WriteLiteral("            <div");
                        // The class attribute is built from two value parts: the literal brick,
                        // and either clonable or an empty string behind a space prefix. The last
                        // argument, 2, is that part count. A clonable id yields class="brick
                        // clonable"; for any other id the second part adds no class name.
                        BeginWriteAttribute("class", " class=\"", 2472, "\"", 2515, 2);
                        WriteAttributeValue("", 2480, "brick", 2480, 5, true);
                        WriteAttributeValue(" ", 2485, isClonable ? "clonable" : "", 2486, 29, false);
                        EndWriteAttribute();
                        // brickid puts the raw id on the card element, HTML-encoded. The title
                        // attribute repeats it so the id shows as a tooltip on hover.
                        BeginWriteAttribute("brickid", " brickid=\"", 2516, "\"", 2534, 1);
                        WriteAttributeValue("", 2526, brickid, 2526, 8, false);
                        EndWriteAttribute();
                        BeginWriteAttribute("title", " title=\"", 2535, "\"", 2551, 1);
                        WriteAttributeValue("", 2543, brickid, 2543, 8, false);
                        EndWriteAttribute();
                        // Only the header is marked draggable, not the body that holds the inputs,
                        // so the mouse can still select text inside the inputs.
                        WriteLiteral(">\r\n                <div class=\"brick-header\" draggable=\"true\">\r\n                    <h6>\r\n                        ");
                        // Write HTML-encodes the description, so any markup characters in it show
                        // as text and are not parsed.
                        Write(r.brickDescription);
                        WriteLiteral("\r\n                    </h6>\r\n");
                        // The badge checks are separate ifs, not else-ifs, so a brick that is in
                        // both lists shows both badges, in this order.
                        if (isCherry)
                        {
                            WriteLiteral("                        <div class=\"brickcompatibility\" title=\"Kompatibel für ST-1506\">\r\n                            <pem>CHRY</pem>\r\n                        </div>\r\n");
                        }
                        if (isOrga)
                        {
                            WriteLiteral("                        <div class=\"brickcompatibility\" title=\"Kompatibel für Orga 6141/Neo\">\r\n                            <pem>ORGA</pem>\r\n                        </div>\r\n");
                        }
                        // The copy icon comes after the badges and is emitted only for clonable
                        // ids, matching the clonable class added to the card element.
                        if (isClonable)
                        {
                            WriteLiteral("                        <div class=\"brickcopy\" title=\"Skript-Baustein kann kopiert werden\">\r\n                            <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-copy\" viewBox=\"0 0 16 16\">\r\n                                <path fill-rule=\"evenodd\" d=\"M4 2a2 2 0 0 1 2-2h8a2 2 0 0 1 2 2v8a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2zm2-1a1 1 0 0 0-1 1v8a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1zM2 5a1 1 0 0 0-1 1v8a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1v-1h1v1a2 2 0 0 1-2 2H2a2 2 0 0 1-2-2V6a2 2 0 0 1 2-2h1v1z\" />\r\n                            </svg>\r\n                        </div>\r\n");
                        }
                        // Every card gets the delete icon, whatever lists it is in. This literal
                        // also closes the header and opens the body row; the body row's closing
                        // tags are written after all the id-specific sections.
                        WriteLiteral("                    <div class=\"brickdelete\" title=\"Skript-Baustein entfernen\">\r\n                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-x-lg\" viewBox=\"0 0 16 16\">\r\n                            <path d=\"M2.146 2.854a.5.5 0 1 1 .708-.708L8 7.293l5.146-5.147a.5.5 0 0 1 .708.708L8.707 8l5.147 5.146a.5.5 0 0 1-.708.708L8 8.707l-5.146 5.147a.5.5 0 0 1-.708-.708L7.293 8z\" />\r\n                        </svg>\r\n                    </div>\r\n                </div>\r\n                <div class=\"brick-body row align-items-center\">\r\n");
                        // Each id-specific section is chosen by string equality on brickid. An id
                        // can equal only one literal, so at most one section renders, even though
                        // the tests are split across several separate if statements below. An id
                        // that matches none of them produces a card with an empty body.
                        if (brickid == "DelayInSec")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Wartezeit in Sekunden</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <input type=\"number\" class=\"form-control bg-dark text-white DelayInSec w-auto\" min=\"1\" max=\"3600\"");
                            // The number input is prefilled with the stored delay. Its min and max
                            // only steer the browser's spinner and validation; they do not change
                            // the value written here.
                            BeginWriteAttribute("value", " value=\"", 4930, "\"", 4956, 1);
                            WriteAttributeValue("", 4938, script.DelayInSec, 4938, 18, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetDeviceInformation")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Geräteinformationen abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetDeviceInformation\"");
                            // With a single value part, Razor drops the attribute for a false or
                            // null value and writes checked="checked" for true, so the switch
                            // starts in the stored state. The other one-flag checkboxes below work
                            // the same way.
                            BeginWriteAttribute("checked", " checked=\"", 5495, "\"", 5533, 1);
                            WriteAttributeValue("", 5505, script.GetDeviceInformation, 5505, 28, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetDeviceStatus")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Gerätestatus abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetDeviceStatus\"");
                            // Same one-flag switch, bound to GetDeviceStatus. A false or null flag
                            // leaves the checked attribute out, so the switch starts off.
                            BeginWriteAttribute("checked", " checked=\"", 6091, "\"", 6124, 1);
                            WriteAttributeValue("", 6101, script.GetDeviceStatus, 6101, 23, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetNtpConfiguration")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>NTP-Konfiguration abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetNtpConfiguration\"");
                            // Same one-flag switch, bound to GetNtpConfiguration. This is the
                            // read-only query; editing the NTP settings has its own section below.
                            BeginWriteAttribute("checked", " checked=\"", 6695, "\"", 6732, 1);
                            WriteAttributeValue("", 6705, script.GetNtpConfiguration, 6705, 27, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetCardterminalStatus")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Betriebszustände abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetCardterminalStatus\"");
                            // Same one-flag switch, bound to GetCardterminalStatus. The input's
                            // class repeats the brick id, as in the other query sections.
                            BeginWriteAttribute("checked", " checked=\"", 7306, "\"", 7345, 1);
                            WriteAttributeValue("", 7316, script.GetCardterminalStatus, 7316, 29, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetNtpConfiguration")
                        {
                            WriteLiteral("                        <div class=\"col-1 text-end ntpActiveLabel mt-4\">\r\n");
                            // The label column starts in the state given by active == "on". The
                            // comparison is exact, so any other value, including null, shows the
                            // deactivate label together with an unchecked switch.
                            if (script.SetNtpConfiguration.active == "on")
                            {
                                WriteLiteral("                                <label>Aktivieren</label>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                                <label>Deaktivieren</label>\r\n");
                            }
                            // The switch calls changeNtpActive on every change. That function is
                            // defined in the script block written at the end of this section,
                            // which the browser has parsed before anyone can toggle the switch.
                            WriteLiteral("                        </div>\r\n                        <div class=\"col-1 mt-4\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input ntpActive\" type=\"checkbox\" role=\"switch\" onchange=\"changeNtpActive();\"");
                            BeginWriteAttribute("checked", " checked=\"", 8257, "\"", 8309, 1);
                            WriteAttributeValue("", 8267, script.SetNtpConfiguration.active == "on", 8267, 42, false);
                            EndWriteAttribute();
                            // The server list is rendered twice: as an editable text input and as
                            // a plain div. changeNtpActive shows exactly one of them, the input
                            // while active and the div otherwise, so a deactivated configuration
                            // still shows its servers read-only.
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Server-Liste</label>\r\n                        </div>\r\n                        <div class=\"col-2 text-start\">\r\n                            <input type=\"text\" class=\"form-control ntpServerList bg-dark text-light\"");
                            BeginWriteAttribute("value", " value=\"", 8682, "\"", 8728, 1);
                            WriteAttributeValue("", 8690, script.SetNtpConfiguration.serverList, 8690, 38, false);
                            EndWriteAttribute();
                            // oninput copies the typed text into the div with .html(), so the
                            // read-only view keeps up with edits and shows the latest list after
                            // the switch is turned off. The div's initial content is written
                            // HTML-encoded by Write.
                            WriteLiteral(" oninput=\"$('div.ntpServerList').html($(this).val())\" />\r\n                            <div class=\"ntpServerList\">\r\n                                ");
                            Write(script.SetNtpConfiguration.serverList);
                            // The slider stores an exponent between 3 and 16, not a number of
                            // seconds. The span next to it shows 2 raised to that exponent.
                            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Min Polling Intervall (CHRY)</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start\">\r\n                            <input type=\"range\" min=\"3\" max=\"16\" class=\"ntpMinPollInterval w-100\"");
                            BeginWriteAttribute("value", " value=\"", 9296, "\"", 9347, 1);
                            WriteAttributeValue("", 9304, script.SetNtpConfiguration.minPollInterval, 9304, 43, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <span class=\"ntpMinPollIntervalcnt\">");
                            // Math.Pow returns a double, and ToString formats it. A stored
                            // minPollInterval of 6 shows 64; the slider limits 3 and 16 show 8 and
                            // 65536.
                            Write(Math.Pow(2, script.SetNtpConfiguration.minPollInterval).ToString());
                            // The maximum-exponent slider runs from 4 to 17, so its span shows
                            // values from 16 up to 131072, computed the same way as for the
                            // minimum.
                            WriteLiteral("</span>\r\n                        </div>\r\n                        <div class=\"col-6\"></div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Max Polling Intervall (CHRY)</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start\">\r\n                            <input type=\"range\" min=\"4\" max=\"17\" class=\"ntpMaxPollInterval w-100\"");
                            BeginWriteAttribute("value", " value=\"", 9988, "\"", 10039, 1);
                            WriteAttributeValue("", 9996, script.SetNtpConfiguration.maxPollInterval, 9996, 43, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <span class=\"ntpMaxPollIntervalcnt\">");
                            Write(Math.Pow(2, script.SetNtpConfiguration.maxPollInterval).ToString());
                            // changeNtpActive switches between the input and the div, enables or
                            // disables both sliders, and rewrites the label column from the
                            // checkbox state. It selects elements by class, so it acts on every
                            // NTP card on the page, and is(':checked') is true when any matching
                            // checkbox is checked.
                            WriteLiteral("</span>\r\n                        </div>\r\n                        <script>\r\n                            function changeNtpActive() {\r\n                            if ($('.ntpActive').is(':checked')) {\r\n                            $('input.ntpServerList').show();\r\n                            $('div.ntpServerList').hide();\r\n                            $('.ntpMinPollInterval').prop(\"disabled\", false);\r\n                            $('.ntpMaxPollInterval').prop(\"disabled\", false);\r\n                            $('.ntpActiveLabel').html('<label>Aktivieren</label>');\r\n                            }\r\n                            else {\r\n                            $('input.ntpServerList').hide();\r\n                            $('div.ntpServerList').show();\r\n                            $('.ntpMinPollInterval').prop(\"disabled\", true);\r\n                            $('.ntpMaxPollInterval').prop(\"disabled\", true);\r\n                            $('.ntpActiveLabel').html('<label>Daktivieren</label>');\r\n                            ");
                            // changeNtpActive runs right after its definition, so the visible
                            // controls match the rendered checkbox before any user input. The
                            // delegated input handlers on document recompute 2^value on every
                            // slider move, mirroring the server-side Math.Pow output. Each
                            // rendered NTP card adds another pair of these handlers, and they all
                            // write the same text.
                            WriteLiteral("}\r\n                            }\r\n\r\n                            changeNtpActive();\r\n\r\n                            $(document).on('input', '.ntpMinPollInterval', function () {\r\n                            var minPoll = $(this).val();\r\n                            $('.ntpMinPollIntervalcnt').html(Math.pow(2.0, minPoll));\r\n                            })\r\n\r\n                            $(document).on('input', '.ntpMaxPollInterval', function () {\r\n                            var maxPoll = $(this).val();\r\n                            $('.ntpMaxPollIntervalcnt').html(Math.pow(2.0, maxPoll));\r\n                            })\r\n                        </script>\r\n");
                        }
                        else if (brickid == "MakeFactoryReset")
                        {
                            // The factory-reset and reboot sections are one-flag switches. The
                            // checkbox only shows the stored flag; nothing on this page carries
                            // out the action.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Werksreset durchführen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input MakeFactoryReset\"");
                            BeginWriteAttribute("checked", " checked=\"", 12435, "\"", 12469, 1);
                            WriteAttributeValue("", 12445, script.MakeFactoryReset, 12445, 24, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "MakeReboot")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Reboot durchführen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input MakeReboot\"");
                            // Same checked-attribute rule as the other one-flag switches, bound to
                            // MakeReboot.
                            BeginWriteAttribute("checked", " checked=\"", 13003, "\"", 13031, 1);
                            WriteAttributeValue("", 13013, script.MakeReboot, 13013, 18, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "CheckCard")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>gSMC-KT prüfen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input CheckCard\"");
                            // One-flag switch for CheckCard. A false or null flag renders the
                            // switch off.
                            BeginWriteAttribute("checked", " checked=\"", 13559, "\"", 13586, 1);
                            WriteAttributeValue("", 13569, script.CheckCard, 13569, 17, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetSMCBCardInfos")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>SMC-B Informationen abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetSMCBCardInfos\"");
                            // One-flag switch for GetSMCBCardInfos, built like the other query
                            // sections.
                            BeginWriteAttribute("checked", " checked=\"", 14142, "\"", 14176, 1);
                            WriteAttributeValue("", 14152, script.GetSMCBCardInfos, 14152, 24, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetSicctEnvironment")
                        {
                            // The select marks the option whose numeric value equals
                            // GetSicctEnvironment.which; each Write emits either selected or an
                            // empty string inside the option's opening tag. If which matches none
                            // of 1, 2, 3, 8 or 15, no option is marked and the browser shows the
                            // first one.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Parameter abfragen der Umgebung</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <select class=\"form-select bg-dark text-light shadow w-auto GetSicctEnvironment\">\r\n                                ");
                            WriteLiteral("<option value=\"1\" ");
                            Write(script.GetSicctEnvironment.which == 1 ? "selected" : "");
                            WriteLiteral(">PU</option>\r\n                                ");
                            WriteLiteral("<option value=\"2\" ");
                            Write(script.GetSicctEnvironment.which == 2 ? "selected" : "");
                            WriteLiteral(">RU</option>\r\n                                ");
                            WriteLiteral("<option value=\"3\" ");
                            Write(script.GetSicctEnvironment.which == 3 ? "selected" : "");
                            WriteLiteral(">TU</option>\r\n                                ");
                            WriteLiteral("<option value=\"8\" ");
                            Write(script.GetSicctEnvironment.which == 8 ? "selected" : "");
                            WriteLiteral(">SICCTLITE/LU</option>\r\n                                ");
                            WriteLiteral("<option value=\"15\" ");
                            Write(script.GetSicctEnvironment.which == 15 ? "selected" : "");
                            WriteLiteral(">Alle</option>\r\n                            </select>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetEnvironment")
                        {
                            // Same option-marking pattern, here with string values. The comparison
                            // is exact and case-sensitive, so a stored value in any other case
                            // falls back to the first option.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Setze folgende Umgebung</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <select class=\"bg-dark text-light form-select shadow w-auto SetEnvironment\">\r\n                                ");
                            WriteLiteral("<option value=\"PU\" ");
                            Write(script.SetEnvironment.environment == "PU" ? "selected" : "");
                            WriteLiteral(">PU</option>\r\n                                ");
                            WriteLiteral("<option value=\"RU\" ");
                            Write(script.SetEnvironment.environment == "RU" ? "selected" : "");
                            WriteLiteral(">RU</option>\r\n                                ");
                            WriteLiteral("<option value=\"TU\" ");
                            Write(script.SetEnvironment.environment == "TU" ? "selected" : "");
                            WriteLiteral(">TU</option>\r\n                            </select>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetIdle")
                        {
                            // maxlength limits the idle text input to 32 characters when the user
                            // types. The wrapper has the fixed id idleWrapper; the shared script
                            // finds a card's text input and pattern controls by climbing from the
                            // clicked control to the closest element with that id.
                            WriteLiteral("                        <div class=\"col-12\" id=\"idleWrapper\">\r\n                            <div class=\"row align-items-center\">\r\n                                <div class=\"col-2 text-end\">\r\n                                    <label>Idle Bildschirmtext</label>\r\n                                </div>\r\n                                <div class=\"col-6 text-start\">\r\n                                    <input type=\"text\" class=\"form-control bg-dark text-white idleText\" maxlength=\"32\" placeholder=\"Idle-Text...\"");
                            BeginWriteAttribute("value", " value=\"", 16861, "\"", 16902, 1);
                            // The stored idle message is written HTML-encoded into value. If it is
                            // exactly .ORIGINAL., setOriginalSwitch later checks the switch and
                            // disables this input.
                            WriteAttributeValue("", 16869, script.SetIdle.idleScreenMessage, 16869, 33, false);
                            EndWriteAttribute();
                            // The switch is rendered unchecked; setOriginalSwitch in the shared
                            // script sets it from the text. The pattern buttons insert tokens into
                            // the text, and the extra-info select is emitted empty and filled by
                            // fillZusatzInfo with field names from the server.
                            WriteLiteral(" />\r\n                                </div>\r\n                                <div class=\"col-1 text-end\">\r\n                                    <div class=\"form-switch\">\r\n                                        <input type=\"checkbox\" class=\"form-check-input idleOriginal\" title=\"Zurücksetzen auf Originaltext\">\r\n                                    </div>\r\n                                </div>\r\n                                <div class=\"col-3 text-start\">Originaler Bildschirmtext</div>\r\n                                <div class=\"col-1 pattern\"></div>\r\n                                <div class=\"col-2 pattern mt-3\">\r\n                                    <button class=\"btn btn-sm btn-secondary idleDeviceName w-100\" title=\"Muster für Gereätename\">Gerätename</button>\r\n                                </div>\r\n                                <div class=\"col-2 pattern mt-3\">\r\n                                    <button class=\"btn btn-sm btn-secondary idleDeviceSerial w-100\" title=\"Muster für Seriennummer\">Seriennummer<");
                            WriteLiteral("/button>\r\n                                </div>\r\n                                <div class=\"col-2 pattern mt-3\">\r\n                                    <button class=\"btn btn-sm btn-secondary idleIpAdress w-100\" title=\"Muster für IP-Adresse\">IP-Adresse</button>\r\n                                </div>\r\n                                <div class=\"col-2 pattern mt-3\">\r\n                                    <button class=\"btn btn-sm btn-secondary idleMacAdress w-100\" title=\"Muster für MAC-Adresse\">MAC-Adresse</button>\r\n                                </div>\r\n                                <div class=\"col-2 pattern mt-3\">\r\n                                    <select class=\"form-select shadow bg-dark text-white zusatzInfo\" title=\"Muster für Zusatzinformation\">\r\n                                    </select>\r\n                                </div>\r\n                                <div class=\"col-5 pattern\"></div>\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetTerminalSignOff")
                        {
                            // The slider limits the timeout to 120 through 999. The browser clamps
                            // an out-of-range stored value to those limits on the slider, while
                            // the counter span shows the stored number unchanged until the slider
                            // moves.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Terminal Sign-Off Timeout</label>\r\n                        </div>\r\n                        <div class=\"col-6\">\r\n                            <input type=\"range\" min=\"120\" max=\"999\" class=\"w-75 terminalSignOffTimeout mt-1 me-2\"");
                            BeginWriteAttribute("value", " value=\"", 19359, "\"", 19416, 1);
                            WriteAttributeValue("", 19367, script.SetTerminalSignOff.terminalSignOffTimeout, 19367, 49, false);
                            EndWriteAttribute();
                            WriteLiteral(" /><span class=\"terminalSignOffTimeoutcnt\">");
                            Write(script.SetTerminalSignOff.terminalSignOffTimeout);
                            // The delegated handler copies the slider value into the counter span
                            // on every input event. It targets classes, so it updates every
                            // sign-off card on the page at once.
                            WriteLiteral("</span><span class=\"d-inline ms-1\">sec</span>\r\n                        </div>\r\n                        <div class=\"col-3\"></div>\r\n                        <script>\r\n                            $(document).on('input', '.terminalSignOffTimeout', function () {\r\n                            $('.terminalSignOffTimeoutcnt').html($(this).val());\r\n                            })\r\n                        </script>\r\n");
                        }
                        else if (brickid == "SetKioskMode")
                        {
                            // Kiosk mode uses the class kioskMode on its input instead of the
                            // brick id. The checked state follows SetKioskMode.kioskMode under the
                            // usual one-value rule.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Kiosk-Mode einschalten</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input kioskMode\"");
                            BeginWriteAttribute("checked", " checked=\"", 20383, "\"", 20423, 1);
                            WriteAttributeValue("", 20393, script.SetKioskMode.kioskMode, 20393, 30, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetNetworkConfiguration")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Netzwerkkonfiguration für Interface</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div");
                            BeginWriteAttribute("class", " class=\"", 20874, "\"", 20882, 0);
                            EndWriteAttribute();
                            // This select reads its initial state from
                            // GetNetworkConfiguration.activeInterface. It has the class
                            // getnetworkInterface, which keeps it apart from the
                            // networkActiveInterface select of the set-configuration brick.
                            WriteLiteral(">\r\n                                <select class=\"form-select shadow bg-dark text-light w-auto getnetworkInterface\">\r\n                                    ");
                            WriteLiteral("<option value=\"ethernet\" ");
                            // Each option is marked when activeInterface equals its value exactly.
                            // An unknown or null value marks nothing, and the browser shows the
                            // first option, ethernet.
                            Write(script.GetNetworkConfiguration.activeInterface == "ethernet" ? "selected" : "");
                            WriteLiteral(">ethernet</option>\r\n                                    ");
                            WriteLiteral("<option value=\"usbRndis\" ");
                            Write(script.GetNetworkConfiguration.activeInterface == "usbRndis" ? "selected" : "");
                            WriteLiteral(">usbRndis</option>\r\n                                    ");
                            WriteLiteral("<option value=\"usbCdcEcm\" ");
                            Write(script.GetNetworkConfiguration.activeInterface == "usbCdcEcm" ? "selected" : "");
                            WriteLiteral(">usbCdcEcm</option>\r\n                                    ");
                            WriteLiteral("<option value=\"usbCdcNcm\" ");
                            Write(script.GetNetworkConfiguration.activeInterface == "usbCdcNcm" ? "selected" : "");
                            WriteLiteral(">usbCdcNcm</option>\r\n                                </select>\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetNetworkConfiguration")
                        {
                            // Pairs an interface select with a network-mode select. Each select is
                            // marked independently from SetNetworkConfiguration, so any mode can
                            // be shown alongside any interface.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Netzwerkkonfiguration für Interface</label>\r\n                        </div>\r\n                        <div class=\"col-3\">\r\n                            <select class=\"form-select shadow bg-dark text-light w-auto networkActiveInterface\">\r\n                                ");
                            WriteLiteral("<option value=\"ethernet\" ");
                            Write(script.SetNetworkConfiguration.activeInterface == "ethernet" ? "selected" : "");
                            WriteLiteral(">ethernet</option>\r\n                                ");
                            WriteLiteral("<option value=\"usbRndis\" ");
                            Write(script.SetNetworkConfiguration.activeInterface == "usbRndis" ? "selected" : "");
                            WriteLiteral(">usbRndis</option>\r\n                                ");
                            WriteLiteral("<option value=\"usbCdcEcm\" ");
                            Write(script.SetNetworkConfiguration.activeInterface == "usbCdcEcm" ? "selected" : "");
                            WriteLiteral(">usbCdcEcm</option>\r\n                                ");
                            WriteLiteral("<option value=\"usbCdcNcm\" ");
                            Write(script.SetNetworkConfiguration.activeInterface == "usbCdcNcm" ? "selected" : "");
                            WriteLiteral(">usbCdcNcm</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-3 text-end\">\r\n                            <label>Netzwerk-Modus</label>\r\n                        </div>\r\n                        <div class=\"col-3\">\r\n                            <select class=\"form-select bg-dark text-light shadow w-auto networkMode\">\r\n                                ");
                            // The option values are the stored mode strings, and the visible text
                            // of the last two differs from them. The comparison uses the value, so
                            // Rfc3927 is matched against the stored string, not the label.
                            WriteLiteral("<option value=\"Dhcp\" ");
                            Write(script.SetNetworkConfiguration.networkMode == "Dhcp" ? "selected" : "");
                            WriteLiteral(">Dhcp</option>\r\n                                ");
                            WriteLiteral("<option value=\"StaticIp\" ");
                            Write(script.SetNetworkConfiguration.networkMode == "StaticIp" ? "selected" : "");
                            WriteLiteral(">Statische IP</option>\r\n                                ");
                            WriteLiteral("<option value=\"Rfc3927\" ");
                            Write(script.SetNetworkConfiguration.networkMode == "Rfc3927" ? "selected" : "");
                            WriteLiteral(">Link Local Ip</option>\r\n                            </select>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "DHCPEnabled")
                        {
                            // Maps the DHCPEnabled flag onto a two-option select: true marks Dhcp
                            // and false marks StaticIp. The select has the class networkModeOrga,
                            // distinct from the networkMode class of the other mode select.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Netzwerk-Modus</label>\r\n                        </div>\r\n                        <div class=\"col-3\">\r\n                            <select class=\"form-select shadow bg-dark text-light w-auto networkModeOrga\">\r\n                                ");
                            WriteLiteral("<option value=\"Dhcp\" ");
                            // If neither comparison holds, as with a null value on a nullable
                            // flag, no option is marked and the browser shows Dhcp first.
                            Write(script.DHCPEnabled == true ? "selected" : "");
                            WriteLiteral(">Dhcp</option>\r\n                                ");
                            WriteLiteral("<option value=\"StaticIp\" ");
                            Write(script.DHCPEnabled == false ? "selected" : "");
                            WriteLiteral(">Statische IP</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-6\">\r\n                        </div>\r\n");
                        }
                        else if (brickid == "InitiateUpdate")
                        {
                            WriteLiteral("                        <div class=\"col-2 text-end\">\r\n                            <label>Update-URL (nur CHRY)</label>\r\n                        </div>\r\n                        <div class=\"col-4\">\r\n                            <input type=\"text\" class=\"form-control bg-dark text-white updateUrl\" placeholder=\"http://....\"");
                            BeginWriteAttribute("value", " value=\"", 24923, "\"", 25013, 1);
                            // The conditional turns a null URL into an empty string. A null single
                            // value would make Razor omit the value attribute; this way value=""
                            // is always written.
                            WriteAttributeValue("", 24931, script.InitiateUpdate.updateUrl != null ? script.InitiateUpdate.updateUrl : "", 24931, 82, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Update-Datei</label>\r\n                        </div>\r\n                        <div class=\"col-3\">\r\n                            <div class=\"upload-area\">\r\n                                <label class=\"btn btn-secondary w-100\">\r\n");
                            // The span shows the stored file name if there is one, and otherwise a
                            // prompt. The upload script later replaces this same span's text,
                            // first with a wait message and then with the returned file name.
                            if (script.InitiateUpdate.updateFile != null)
                            {
                                WriteLiteral("                                        <span class=\"updateFileName\">");
                                Write(script.InitiateUpdate.updateFile);
                                WriteLiteral("</span>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                                        <span class=\"updateFileName\">Datei auswählen durch Anklicken oder Hineinziehen...</span>\r\n");
                            }
                            // The hidden file input sits inside the label, so clicking the label
                            // opens the browser's file chooser. Its change event starts the upload
                            // in the script below.
                            WriteLiteral("                                    <Input type=\"file\" class=\"loadUpdateFile\" style=\"display:none\" />\r\n                                </label>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-1\"></div>\r\n                        <div class=\"col-8 mt-2 text-end\">\r\n                            <label>Update nur, falls Firmwareversion gleich</label>\r\n                        </div>\r\n                        <div class=\"col-3 mt-2\">\r\n                            <select class=\"form-select w-auto bg-dark text-white shadow condition\">\r\n");
                            // Versionen is a dynamic ViewBag entry. When it is set, every entry is
                            // listed and the one equal to condition is marked. When it is null, a
                            // single option carrying the stored condition is written, so the
                            // current choice is kept even without a version list.
                            if (ViewBag.Versionen != null)
                            {
                                // The typed loop variable converts each dynamic item to string at
                                // run time. A non-string item makes that conversion throw, and the
                                // surrounding catch then ends this card.
                                foreach (string v in ViewBag.Versionen)
                                {
                                    WriteLiteral("                                        <option value=\"");
                                    Write(v);
                                    WriteLiteral("\" ");
                                    // Marks the version that equals the stored condition. If
                                    // condition is not in the list, nothing is marked and the
                                    // first version shows.
                                    Write(v == script.InitiateUpdate.condition ? "selected" : "");
                                    WriteLiteral(">");
                                    Write(v);
                                    WriteLiteral("</option>\r\n");
                                }
                            }
                            else
                            {
                                WriteLiteral("                                    <option value=\"");
                                // The condition is written twice, encoded, as the option value and
                                // as its text. A null condition produces an empty option, because
                                // Write outputs nothing for null.
                                Write(script.InitiateUpdate.condition);
                                WriteLiteral("\">");
                                Write(script.InitiateUpdate.condition);
                                WriteLiteral("</option>\r\n");
                            }
                            // The change handler shows a wait text and sends the first chosen file
                            // as multipart form data under the field name file. Setting
                            // processData and contentType to false stops jQuery from serializing
                            // the FormData and lets the browser set the multipart boundary.
                            WriteLiteral("                            </select>\r\n                        </div>\r\n                        <div class=\"col-1\"></div>\r\n                        <script>\r\n                            $(document).on('change', '.loadUpdateFile', function () {\r\n                                var fileToUpload = $(this).prop('files');\r\n                                $('.updateFileName').html('Bitte warten...');\r\n                                var formData = new FormData();\r\n                                formData.append(\"file\", fileToUpload[0]);\r\n                                $.ajax({\r\n                                    type: 'POST',\r\n                                    url: '");
                            // Url.Action resolves the action URL at render time. Write
                            // HTML-encodes it before it lands inside the JavaScript string
                            // literal.
                            Write(Url.Action("SetUpdateFile", "Konfiguration"));
                            // On success, a non-null filename replaces the wait text and clears
                            // the update URL input, so a chosen file and a URL are not both left
                            // filled in; if the response has no filename, the wait text stays. The
                            // dragover handler cancels the default action so that the browser
                            // accepts a drop on the upload area instead of opening the file.
                            WriteLiteral("',\r\n                                    data: formData,\r\n                                    processData: false,\r\n                                    contentType: false,\r\n                                    cache: false,\r\n                                    success: function (data) {\r\n                                        if (data.filename != null) {\r\n                                            $('.updateFileName').html(data.filename);\r\n                                            $('.updateUrl').val('');\r\n                                        }\r\n                                    }\r\n                                });\r\n                            });\r\n\r\n                            $('.upload-area').on('dragover', function (event) {\r\n                                event.stopPropagation();\r\n                                event.preventDefault();\r\n                            }).on('drop', function (event) {\r\n                                event.stopPropagation();\r\n                                event.pre");
                            // The drop handler repeats the upload, taking the first file from
                            // dataTransfer on the underlying native event, because jQuery's own
                            // event object does not expose dataTransfer.
                            WriteLiteral("ventDefault();\r\n\r\n                                var fileToUpload = event.originalEvent.dataTransfer.files;\r\n                                $('.updateFileName').html('Bitte warten...');\r\n                                var formData = new FormData();\r\n                                formData.append(\"file\", fileToUpload[0]);\r\n                                $.ajax({\r\n                                    type: 'POST',\r\n                                    url: '");
                            // Same action URL as the change handler, resolved a second time for
                            // the drop path.
                            Write(Url.Action("SetUpdateFile", "Konfiguration"));
                            WriteLiteral("',\r\n                                    data: formData,\r\n                                    processData: false,\r\n                                    contentType: false,\r\n                                    cache: false,\r\n                                    success: function (data) {\r\n                                        if (data.filename != null) {\r\n                                            $('.updateFileName').html(data.filename);\r\n                                            $('.updateUrl').val('');\r\n                                        }\r\n                                    }\r\n                                });\r\n                            });\r\n                        </script>\r\n");
                        }
                        else if (brickid == "GetUpdateStatus")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Update-Status abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input updateStatus\"");
                            // One-flag switch for GetUpdateStatus; the input carries the class
                            // updateStatus.
                            BeginWriteAttribute("checked", " checked=\"", 30520, "\"", 30553, 1);
                            WriteAttributeValue("", 30530, script.GetUpdateStatus, 30530, 23, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetDisplaySettings")
                        {
                            // Brightness is a 10 to 100 slider. The span beside it shows the
                            // stored value followed by a percent sign, and the input handler at
                            // the end of this section keeps it up to date.
                            WriteLiteral("                        <div class=\"col-2 text-end\">\r\n                            <label>Helligkeit</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start mt-1\">\r\n                            <input type=\"range\" min=\"10\" max=\"100\" class=\"brightness w-100\"");
                            BeginWriteAttribute("value", " value=\"", 31049, "\"", 31094, 1);
                            WriteAttributeValue("", 31057, script.SetDisplaySettings.brightness, 31057, 37, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <span class=\"me-1 brightnessShow\">");
                            Write(script.SetDisplaySettings.brightness);
                            WriteLiteral("</span>%\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Bildschirm-Timeout</label>\r\n                        </div>\r\n                        <div class=\"col-4 d-inline\">\r\n                            <input type=\"number\" min=\"0\" max=\"59\" class=\"screentimeoutMin form-control bg-dark text-white text-center w-auto me-2 d-inline\"");
                            BeginWriteAttribute("value", " value=\"", 31687, "\"", 31736, 1);
                            // The stored timeout is in seconds and is split into minutes and
                            // remaining seconds across two number inputs. For an integer timeout
                            // of 125, timeout / 60 gives 2 here, and the seconds field below gets
                            // 125 - 2 * 60 = 5.
                            WriteAttributeValue("", 31695, script.SetDisplaySettings.timeout / 60, 31695, 41, false);
                            EndWriteAttribute();
                            WriteLiteral(" /><span class=\"d-inline\">min</span>\r\n                        </div>\r\n                        <div class=\"col-2 text-end mt-2\">\r\n                            <label>Berührungston</label>\r\n                        </div>\r\n                        <div class=\"col-3 tex-start mt-2\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input touchSound\" type=\"checkbox\" role=\"switch\"");
                            BeginWriteAttribute("checked", " checked=\"", 32186, "\"", 32243, 1);
                            // Touch sound is checked only when the stored string is exactly on.
                            WriteAttributeValue("", 32196, script.SetDisplaySettings.touchSound == "on", 32196, 47, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-3\"></div>\r\n                        <div class=\"col-4 mt-2\">\r\n                            <input type=\"number\" min=\"0\" max=\"59\" class=\"screentimeoutSec form-control bg-dark text-white text-center w-auto me-2 d-inline\"");
                            BeginWriteAttribute("value", " value=\"", 32573, "\"", 32666, 1);
                            // This is the remainder after whole minutes, the same as timeout % 60
                            // for integer values. Both fields declare a range of 0 to 59, so a
                            // timeout of 3700 seconds shows 61 minutes and 40 seconds, with the
                            // minute value above that input's max.
                            WriteAttributeValue("", 32581, script.SetDisplaySettings.timeout - script.SetDisplaySettings.timeout / 60 * 60, 32581, 85, false);
                            EndWriteAttribute();
                            // Only the brightness display updates live; the two timeout inputs
                            // have no handler in this section.
                            WriteLiteral(" /><span class=\"d-inline\">sec</span>\r\n                        </div>\r\n                        <script>\r\n                            $(document).on('input', '.brightness', function () {\r\n                                $('.brightnessShow').html($(this).val());\r\n                            })\r\n                        </script>\r\n");
                        }
                        else if (brickid == "SetSoundSettings")
                        {
                            // Sound settings use two switches for key click and acoustic signals
                            // and two 0 to 100 sliders for the volumes. Each switch takes its
                            // checked state directly from a stored flag.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Tastenklick</label>\r\n                        </div>\r\n                        <div class=\"col-3 tex-start\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input sound_keyClickEnabled\" type=\"checkbox\" role=\"switch\"");
                            BeginWriteAttribute("checked", " checked=\"", 33502, "\"", 33558, 1);
                            WriteAttributeValue("", 33512, script.SetSoundSettings.sound_keyClickEnabled, 33512, 46, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Lautstärke</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start\">\r\n                            <input type=\"range\" min=\"0\" max=\"100\" class=\"sound_volume w-100\"");
                            BeginWriteAttribute("value", " value=\"", 33921, "\"", 33966, 1);
                            // The volume slider and its percent span both start from sound_volume.
                            // The span changes only when the slider fires an input event.
                            WriteAttributeValue("", 33929, script.SetSoundSettings.sound_volume, 33929, 37, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <span class=\"me-1 sound_volumeShow\">");
                            Write(script.SetSoundSettings.sound_volume);
                            WriteLiteral("</span>%\r\n                        </div>\r\n                        <div class=\"col-3 text-end mt-2\">\r\n                            <label>Akustische Signale</label>\r\n                        </div>\r\n                        <div class=\"col-3 tex-start mt-2\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input sound_acousticSignalingEnabled\" type=\"checkbox\" role=\"switch\"");
                            BeginWriteAttribute("checked", " checked=\"", 34607, "\"", 34672, 1);
                            WriteAttributeValue("", 34617, script.SetSoundSettings.sound_acousticSignalingEnabled, 34617, 55, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end mt-2\">\r\n                            <label>Lautstärke PIN Schutz</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start mt-2\">\r\n                            <input type=\"range\" min=\"0\" max=\"100\" class=\"sound_pinNoiseVolume w-100\"");
                            BeginWriteAttribute("value", " value=\"", 35064, "\"", 35117, 1);
                            // The PIN-noise volume follows the same slider-plus-span pattern as
                            // the main volume.
                            WriteAttributeValue("", 35072, script.SetSoundSettings.sound_pinNoiseVolume, 35072, 45, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-1 text-start mt-2\">\r\n                            <span class=\"me-1 sound_pinNoiseVolumeShow\">");
                            Write(script.SetSoundSettings.sound_pinNoiseVolume);
                            WriteLiteral("</span>%\r\n                        </div>\r\n                        <div class=\"col-3 text-end mt-2\">\r\n                            <label>Start Jingle</label>\r\n                        </div>\r\n                        <div class=\"col-3 tex-start mt-2\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input sound_jingleEnabled\" type=\"checkbox\" role=\"switch\"");
                            BeginWriteAttribute("checked", " checked=\"", 35762, "\"", 35816, 1);
                            WriteAttributeValue("", 35772, script.SetSoundSettings.sound_jingleEnabled, 35772, 44, false);
                            EndWriteAttribute();
                            // The two delegated handlers copy each volume slider's value into its
                            // span, like the brightness handler.
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <script>\r\n                            $(document).on('input', '.sound_volume', function () {\r\n                                $('.sound_volumeShow').html($(this).val());\r\n                            })\r\n\r\n                            $(document).on('input', '.sound_pinNoiseVolume', function () {\r\n                                $('.sound_pinNoiseVolumeShow').html($(this).val());\r\n                            })\r\n                        </script>\r\n");
                        }
                        else if (brickid == "SetPinEntry")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Verwürfelung bei PIN-Eingabe</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input setPinEntry\"");
                            BeginWriteAttribute("checked", " checked=\"", 36837, "\"", 36888, 1);
                            // The switch is on only when mode equals scrambled exactly; any other
                            // stored mode, null included, renders it off.
                            WriteAttributeValue("", 36847, script.SetPinEntry.mode == "scrambled", 36847, 41, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetPinEntry")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>PIN Eingabe Einstellung abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input getPinEntry\"");
                            BeginWriteAttribute("checked", " checked=\"", 37440, "\"", 37469, 1);
                            // One-flag switch for GetPinEntry; its class getPinEntry starts with a
                            // lowercase letter, unlike most query sections.
                            WriteAttributeValue("", 37450, script.GetPinEntry, 37450, 19, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetRemotePin")
                        {
                            // The four slot selects share one pattern: remotepin1 through
                            // remotepin4 hold the value 0, 1 or 2 as a string, and the matching
                            // option is marked. The comparison is with strings, so a value must be
                            // exactly "0", "1" or "2" to be selected; otherwise the first option
                            // shows.
                            WriteLiteral("                        <div class=\"col-1 text-end\">\r\n                            <label>Slot-1</label>\r\n                        </div>\r\n                        <div class=\"col-2\">\r\n                            <select class=\"form-select shadow w-auto bg-dark text-light slot1\">\r\n                                ");
                            WriteLiteral("<option value=\"0\" ");
                            Write(script.SetRemotePin.remotepin1 == "0" ? "selected" : "");
                            WriteLiteral(">Deaktiviert</option>\r\n                                <option value=\"1\" ");
                            Write(script.SetRemotePin.remotepin1 == "1" ? "selected" : "");
                            WriteLiteral(">PIN-Pad</option>\r\n                                <option value=\"2\" ");
                            Write(script.SetRemotePin.remotepin1 == "2" ? "selected" : "");
                            WriteLiteral(">WEB-Service</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-1 text-end\">\r\n                            <label>Slot-2</label>\r\n                        </div>\r\n                        <div class=\"col-2\">\r\n                            <select class=\"form-select shadow w-auto bg-dark text-light slot2\">\r\n                                ");
                            WriteLiteral("<option value=\"0\" ");
                            Write(script.SetRemotePin.remotepin2 == "0" ? "selected" : "");
                            WriteLiteral(">Deaktiviert</option>\r\n                                <option value=\"1\" ");
                            Write(script.SetRemotePin.remotepin2 == "1" ? "selected" : "");
                            WriteLiteral(">PIN-Pad</option>\r\n                                <option value=\"2\" ");
                            Write(script.SetRemotePin.remotepin2 == "2" ? "selected" : "");
                            WriteLiteral(">WEB-Service</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-1 text-end\">\r\n                            <label>Slot-3</label>\r\n                        </div>\r\n                        <div class=\"col-2\">\r\n                            <select class=\"form-select shadow w-auto bg-dark text-light slot3\">\r\n                                ");
                            WriteLiteral("<option value=\"0\" ");
                            Write(script.SetRemotePin.remotepin3 == "0" ? "selected" : "");
                            WriteLiteral(">Deaktiviert</option>\r\n                                <option value=\"1\" ");
                            Write(script.SetRemotePin.remotepin3 == "1" ? "selected" : "");
                            WriteLiteral(">PIN-Pad</option>\r\n                                <option value=\"2\" ");
                            Write(script.SetRemotePin.remotepin3 == "2" ? "selected" : "");
                            WriteLiteral(">WEB-Service</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-1 text-end\">\r\n                            <label>Slot-4</label>\r\n                        </div>\r\n                        <div class=\"col-2\">\r\n                            <select class=\"form-select shadow w-auto bg-dark text-light slot4\">\r\n                                ");
                            WriteLiteral("<option value=\"0\" ");
                            Write(script.SetRemotePin.remotepin4 == "0" ? "selected" : "");
                            WriteLiteral(">Deaktiviert</option>\r\n                                <option value=\"1\" ");
                            Write(script.SetRemotePin.remotepin4 == "1" ? "selected" : "");
                            WriteLiteral(">PIN-Pad</option>\r\n                                <option value=\"2\" ");
                            Write(script.SetRemotePin.remotepin4 == "2" ? "selected" : "");
                            WriteLiteral(">WEB-Service</option>\r\n                            </select>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetRemoteParameter")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end SetRemotePinEnabled\">\r\n");
                            // The label text is chosen from remotePin before the switch is
                            // written. remotePin is used directly as an if condition, so it is a
                            // plain bool.
                            if (script.SetRemoteParameter.remotePin)
                            {
                                WriteLiteral("                                <label>Remote SMC-B PIN einschalten</label>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                                <label>Remote SMC-B PIN ausschalten</label>\r\n");
                            }
                            WriteLiteral("                        </div>\r\n                        <div class=\"col-3\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input rmi_smcb_pinEnabled\"");
                            BeginWriteAttribute("checked", " checked=\"", 41377, "\"", 41423, 1);
                            WriteAttributeValue("", 41387, script.SetRemoteParameter.remotePin, 41387, 36, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-3 text-end SetRemotePairingEnabled\">\r\n");
                            // The pairing label is chosen the same way from remotePairing.
                            if (script.SetRemoteParameter.remotePairing)
                            {
                                WriteLiteral("                                <label>Remote Pairing einschalten</label>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                                <label>Remote Pairing ausschalten</label>\r\n");
                            }
                            WriteLiteral("                        </div>\r\n                        <div class=\"col-3\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input rmi_pairingEHealthTerminal_enabled\"");
                            BeginWriteAttribute("checked", " checked=\"", 42210, "\"", 42260, 1);
                            WriteAttributeValue("", 42220, script.SetRemoteParameter.remotePairing, 42220, 40, false);
                            EndWriteAttribute();
                            // The click handlers make each label follow its switch after the page
                            // has loaded. They are bound directly to the elements that exist when
                            // each copy of the script runs, so with two such cards a switch runs
                            // its handler twice, with the same result.
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n                        <script>\r\n                            $('.rmi_smcb_pinEnabled').on('click', function() {\r\n                                if ($(this).is(':checked')) {\r\n                                    $('.SetRemotePinEnabled').html('<label>Remote SMC-B PIN einschalten</label>');\r\n                                }\r\n                                else {\r\n                                    $('.SetRemotePinEnabled').html('<label>Remote SMC-B PIN ausschalten</label>');\r\n                                }\r\n                            })\r\n                            $('.rmi_pairingEHealthTerminal_enabled').on('click', function() {\r\n                                if ($(this).is(':checked')) {\r\n                                    $('.SetRemotePairingEnabled').html('<label>Remote Pairing einschalten</label>');\r\n                                }\r\n                                else {\r\n                                    $('.SetRemotePa");
                            WriteLiteral("iringEnabled').html('<label>Remote Pairing ausschalten</label>');\r\n                                }\r\n                            })\r\n                        </script>\r\n");
                        }
                        else if (brickid == "GetPairingInformation")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Pairinginformation abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetPairingInformation\"");
                            BeginWriteAttribute("checked", " checked=\"", 43958, "\"", 43997, 1);
                            // One-flag switch for GetPairingInformation.
                            WriteAttributeValue("", 43968, script.GetPairingInformation, 43968, 29, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "DeletePairing")
                        {
                            // The block select marks the option equal to blockId. Value 0 is the
                            // option that targets all blocks; it is listed last even though its
                            // value is the smallest.
                            WriteLiteral("                        <div class=\"col-3 mt-1 text-end\">\r\n                            <label>Lösche folgenden Block:</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <select class=\"blockId form-select shadow w-auto bg-dark text-light activeInterface\">\r\n                                ");
                            WriteLiteral("<option value=\"1\" ");
                            Write(script.DeletePairing.blockId == 1 ? "selected" : "");
                            WriteLiteral(">Block 1</option>\r\n                                ");
                            WriteLiteral("<option value=\"2\" ");
                            Write(script.DeletePairing.blockId == 2 ? "selected" : "");
                            WriteLiteral(">Block 2</option>\r\n                                ");
                            WriteLiteral("<option value=\"3\" ");
                            Write(script.DeletePairing.blockId == 3 ? "selected" : "");
                            WriteLiteral(">Block 3</option>\r\n                                ");
                            WriteLiteral("<option value=\"0\" ");
                            Write(script.DeletePairing.blockId == 0 ? "selected" : "");
                            WriteLiteral(">Alle</option>\r\n                            </select>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "GetServiceAnnouncement")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Service Announcement Parameter abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetServiceAnnouncement\"");
                            BeginWriteAttribute("checked", " checked=\"", 45579, "\"", 45619, 1);
                            // One-flag switch for GetServiceAnnouncement. The editable
                            // announcement settings are in the next section.
                            WriteAttributeValue("", 45589, script.GetServiceAnnouncement, 45589, 30, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetServiceAnnouncement")
                        {
                            // The active switch, the interval slider and the unicast controls all
                            // start from SetServiceAnnouncement. active and unicast are strings
                            // that count as checked only when they equal on.
                            WriteLiteral("                        <div class=\"col-2 text-end\">\r\n                            <label>Aktiv</label>\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input serviceAnnouncementActive\" type=\"checkbox\" role=\"switch\" onchange=\"changeServiceAnnouncementActive();\"");
                            BeginWriteAttribute("checked", " checked=\"", 46249, "\"", 46304, 1);
                            WriteAttributeValue("", 46259, script.SetServiceAnnouncement.active == "on", 46259, 45, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Intervall</label>\r\n                        </div>\r\n                        <div class=\"col-4\">\r\n                            <input type=\"range\" min=\"1\" max=\"30\"");
                            BeginWriteAttribute("value", " value=\"", 46627, "\"", 46674, 1);
                            // The interval runs from 1 to 30, and the span next to the slider
                            // shows it in minutes.
                            WriteAttributeValue("", 46635, script.SetServiceAnnouncement.interval, 46635, 39, false);
                            EndWriteAttribute();
                            WriteLiteral(" class=\"serviceAnnouncementInterval w-100\" />\r\n                        </div>\r\n                        <div class=\"col-2 text-start\">\r\n                            <span class=\"me-1 serviceAnnouncementIntervalmin\">");
                            Write(script.SetServiceAnnouncement.interval);
                            WriteLiteral("</span>\r\n                            <span>min</span>\r\n                        </div>\r\n                        <div class=\"col-1\"></div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Unicast</label>\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <div class=\"form-check form-switch\">\r\n                                <input class=\"form-check-input serviceAnnouncementUnicast\" type=\"checkbox\" role=\"switch\" onchange=\"changeServiceAnnouncementUnicast();\"");
                            BeginWriteAttribute("checked", " checked=\"", 47492, "\"", 47548, 1);
                            WriteAttributeValue("", 47502, script.SetServiceAnnouncement.unicast == "on", 47502, 46, false);
                            EndWriteAttribute();
                            // Port and IP each have an editable input and a read-only div.
                            // changeServiceAnnouncementUnicast shows the inputs only while unicast
                            // is checked.
                            WriteLiteral(" />\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Unicast Port</label><br />\r\n                        </div>\r\n                        <div class=\"col-2\">\r\n                            <input type=\"number\" class=\"form-control bg-dark text-light text-center serviceAnnouncementEditable serviceAnnouncementUnicastPort\" min=\"0\" max=\"65535\"");
                            BeginWriteAttribute("value", " value=\"", 47995, "\"", 48045, 1);
                            WriteAttributeValue("", 48003, script.SetServiceAnnouncement.unicastPort, 48003, 42, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            <div class=\"serviceAnnouncementNotEditable serviceAnnouncementUnicastPortNotEditable\">");
                            Write(script.SetServiceAnnouncement.unicastPort);
                            // Typing in the IP field calls the unicast toggle. While unicast is
                            // on, the toggle only shows the editable controls again.
                            WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Unicast IP-Adresse</label><br />\r\n                        </div>\r\n                        <div class=\"col-2\">\r\n                            <input class=\"form-control bg-dark text-light text-center serviceAnnouncementEditable serviceAnnouncementIpAddress\" oninput=\"changeServiceAnnouncementUnicast();\"");
                            BeginWriteAttribute("value", " value=\"", 48636, "\"", 48684, 1);
                            WriteAttributeValue("", 48644, script.SetServiceAnnouncement.unicastIp, 48644, 40, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                            <div class=\"serviceAnnouncementNotEditable serviceAnnouncementIpAddressNotEditable\">");
                            Write(script.SetServiceAnnouncement.unicastIp);
                            WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"col-1\"></div>\r\n");
                            // changeServiceAnnouncementActive disables the interval slider while
                            // the active switch is off. In the unicast toggle, the unchecked
                            // branch first copies the current input values into the read-only divs
                            // and then swaps visibility, so the read-only view shows the latest
                            // edits and not the rendered values.
                            WriteLiteral("                        <script>\r\n                            function changeServiceAnnouncementActive() {\r\n                                if ($('.serviceAnnouncementActive').is(':checked')) {\r\n                                    $('.serviceAnnouncementInterval').prop(\"disabled\", false);\r\n                                }\r\n                                else {\r\n                                    $('.serviceAnnouncementInterval').prop(\"disabled\", true);\r\n                                }\r\n                            }\r\n\r\n                            changeServiceAnnouncementActive();\r\n\r\n                            function changeServiceAnnouncementUnicast() {\r\n                                if ($('.serviceAnnouncementUnicast').is(':checked')) {\r\n                                    $('.serviceAnnouncementNotEditable').hide();\r\n                                    $('.serviceAnnouncementEditable').show();\r\n                                }\r\n                                else {\r\n                              ");
                            // Both toggles run once as soon as the script loads, so the controls
                            // match the rendered checkboxes. The delegated handler keeps the
                            // minutes span in step with the interval slider.
                            WriteLiteral("      $('.serviceAnnouncementIpAddressNotEditable').html($('.serviceAnnouncementIpAddress').val());\r\n                                    $('.serviceAnnouncementUnicastPortNotEditable').html($('.serviceAnnouncementUnicastPort').val());\r\n\r\n                                    $('.serviceAnnouncementNotEditable').show();\r\n                                    $('.serviceAnnouncementEditable').hide();\r\n                                }\r\n                            }\r\n\r\n                            changeServiceAnnouncementUnicast();\r\n\r\n                            $(document).on('input', '.serviceAnnouncementInterval', function () {\r\n                                $('.serviceAnnouncementIntervalmin').html($(this).val());\r\n                            })\r\n                        </script>\r\n");
                        }
                        else if (brickid == "GetPinpadInformation")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>PinPad-Information abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetPinpadInformation\"");
                            BeginWriteAttribute("checked", " checked=\"", 51241, "\"", 51279, 1);
                            // One-flag switch for GetPinpadInformation.
                            WriteAttributeValue("", 51251, script.GetPinpadInformation, 51251, 28, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }
                        else if (brickid == "SetPinpadConfiguration")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Unterstützung PinPad einschalten</label>\r\n                        </div>\r\n                        <div class=\"col-1 text-start\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input pinpadEnabled\"");
                            BeginWriteAttribute("checked", " checked=\"", 51853, "\"", 51916, 1);
                            // Pinpad support is on only when enabled holds the string enabled. The
                            // UDP port input's attributes limit it to 1024 through 65535 in the
                            // browser.
                            WriteAttributeValue("", 51863, script.SetPinpadConfiguration.enabled == "enabled", 51863, 53, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>UDP-Port</label>\r\n                        </div>\r\n                        <div class=\"col-6 text-start\">\r\n                            <input type=\"number\" min=\"1024\" max=\"65535\" class=\"form-control bg-dark text-white pinpadUdpPort w-auto\"");
                            BeginWriteAttribute("value", " value=\"", 52315, "\"", 52361, 1);
                            WriteAttributeValue("", 52323, script.SetPinpadConfiguration.udpPort, 52323, 38, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n");
                        }
                        else if (brickid == "DeletePinpadPairing")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>PinPad Pairing löschen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input DeletePinpadPairing\"");
                            BeginWriteAttribute("checked", " checked=\"", 52883, "\"", 52920, 1);
                            // One-flag switch for DeletePinpadPairing; as with reboot, the
                            // checkbox only shows the stored flag.
                            WriteAttributeValue("", 52893, script.DeletePinpadPairing, 52893, 27, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n");
                        }

                        // The self-test section is a separate if after the long chain. It renders
                        // a grid with one checkbox per self-test item, each checked from its own
                        // flag in GetSelftestStatus.
                        if (brickid == "GetSelftestStatus")
                        {
                            WriteLiteral("                        <div class=\"col-1\">\r\n                        </div>\r\n                        <div class=\"col-11 row\">\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"seAppletVersionGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 53369, "\"", 53420, 1);
                            WriteAttributeValue("", 53379, script.GetSelftestStatus.seAppletVersion, 53379, 41, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            // The text after each checkbox comes from Html.DisplayNameFor. The
                            // lambda ignores its model parameter and reads the property from the
                            // captured script, so the name is looked up for that property
                            // expression.
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.seAppletVersion));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"seAppletAuthenticateGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 53682, "\"", 53738, 1);
                            WriteAttributeValue("", 53692, script.GetSelftestStatus.seAppletAuthenticate, 53692, 46, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.seAppletAuthenticate));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"seAppletSelftestGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 54001, "\"", 54053, 1);
                            WriteAttributeValue("", 54011, script.GetSelftestStatus.seAppletSelftest, 54011, 42, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.seAppletSelftest));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"seAppletEntropyGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 54311, "\"", 54362, 1);
                            WriteAttributeValue("", 54321, script.GetSelftestStatus.seAppletEntropy, 54321, 41, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.seAppletEntropy));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"openSslGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 54611, "\"", 54654, 1);
                            WriteAttributeValue("", 54621, script.GetSelftestStatus.openSsl, 54621, 33, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.openSsl));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"configStoreGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 54899, "\"", 54946, 1);
                            WriteAttributeValue("", 54909, script.GetSelftestStatus.configStore, 54909, 37, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.configStore));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"rootFsGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 55190, "\"", 55232, 1);
                            WriteAttributeValue("", 55200, script.GetSelftestStatus.rootFs, 55200, 32, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.rootFs));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"batteryGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 55472, "\"", 55515, 1);
                            WriteAttributeValue("", 55482, script.GetSelftestStatus.battery, 55482, 33, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.battery));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"tslPuGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 55754, "\"", 55795, 1);
                            WriteAttributeValue("", 55764, script.GetSelftestStatus.tslPu, 55764, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.tslPu));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"tslRuGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 56032, "\"", 56073, 1);
                            WriteAttributeValue("", 56042, script.GetSelftestStatus.tslRu, 56042, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.tslRu));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"tslTuGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 56310, "\"", 56351, 1);
                            WriteAttributeValue("", 56320, script.GetSelftestStatus.tslTu, 56320, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.tslTu));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"tslSicctliteclientGet me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 56601, "\"", 56655, 1);
                            WriteAttributeValue("", 56611, script.GetSelftestStatus.tslSicctliteclient, 56611, 44, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.tslSicctliteclient));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"slot1Get me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 56905, "\"", 56946, 1);
                            WriteAttributeValue("", 56915, script.GetSelftestStatus.slot1, 56915, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.slot1));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"slot2Get me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 57183, "\"", 57224, 1);
                            WriteAttributeValue("", 57193, script.GetSelftestStatus.slot2, 57193, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.slot2));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"slot3Get me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 57461, "\"", 57502, 1);
                            WriteAttributeValue("", 57471, script.GetSelftestStatus.slot3, 57471, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.slot3));
                            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-3 text-start\">\r\n                                <input type=\"checkbox\" class=\"slot4Get me-1\"");
                            BeginWriteAttribute("checked", " checked=\"", 57739, "\"", 57780, 1);
                            WriteAttributeValue("", 57749, script.GetSelftestStatus.slot4, 57749, 31, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(Html.DisplayNameFor(model => script.GetSelftestStatus.slot4));
                            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n");
                        }

                        // TriggerPing, SendAnnouncement and SetUserAndPassword form their own
                        // if/else chain. An id reaching this point has failed every earlier test,
                        // so at most one of these renders.
                        if (brickid == "TriggerPing")
                        {
                            // The target IP is a free-text input prefilled from
                            // TriggerPing.targetIp; this markup does not check its format.
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Ziel-IP-Adresse</label>\r\n                        </div>\r\n                        <div class=\"col-3\">\r\n                            <input type=\"text\" class=\"form-control bg-dark text-white TriggerpingtargetIp w-100\" placeholder=\"IP-Adresse...\"");
                            BeginWriteAttribute("value", " value=\"", 58342, "\"", 58378, 1);
                            WriteAttributeValue("", 58350, script.TriggerPing.targetIp, 58350, 28, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-6\"></div>\r\n");
                        }
                        else if (brickid == "SendAnnouncement")
                        {
                            // The IP address and UDP port are prefilled from SendAnnouncement. The
                            // port's min and max only limit the browser input.
                            WriteLiteral("                        <div class=\"col-6 text-end\">\r\n                            <label>Sende Announcement an IP-Adresse</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start\">\r\n                            <input type=\"text\" class=\"form-control bg-dark text-white SendAnnouncementip w-100\" placeholder=\"IP-Adresse...\"");
                            BeginWriteAttribute("value", " value=\"", 58954, "\"", 58996, 1);
                            WriteAttributeValue("", 58962, script.SendAnnouncement.ipAddress, 58962, 34, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-3\"></div>\r\n                        <div class=\"col-6 text-end mt-2\">\r\n                            <label>UDP-Port</label>\r\n                        </div>\r\n                        <div class=\"col-5 text-start mt-2\">\r\n                            <input type=\"number\" min=\"1024\" max=\"65535\" class=\"form-control bg-dark text-white SendAnnouncementudp w-auto\"");
                            BeginWriteAttribute("value", " value=\"", 59428, "\"", 59468, 1);
                            WriteAttributeValue("", 59436, script.SendAnnouncement.udpPort, 59436, 32, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                        </div>\r\n                        <div class=\"col-1\"></div>\r\n");
                        }
                        else if (brickid == "SetUserAndPassword")
                        {
                            // The user and password-type selects are marked from the stored
                            // strings, and unknown values fall back to the first option.
                            WriteLiteral("                        <div class=\"col-2 text-end\">\r\n                            <label>Benutzer (nur CHRY)</label>\r\n                        </div>\r\n                        <div class=\"col-4\">\r\n                            <select class=\"form-select bg-dark text-light shadow w-75 ktuser\">\r\n                                ");
                            WriteLiteral("<option value=\"tms\" ");
                            Write(script.SetUserAndPassword.user == "tms" ? "selected" : "");
                            WriteLiteral(">tms</option>\r\n                                ");
                            WriteLiteral("<option value=\"admin\" ");
                            Write(script.SetUserAndPassword.user == "admin" ? "selected" : "");
                            WriteLiteral(">admin</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-2 text-end\">\r\n                            <label>Altes Passwort (optional)</label>\r\n                        </div>\r\n                        <div class=\"col-3 text-start\">\r\n                            <div class=\"input-group\">\r\n                                <input type=\"password\" class=\"form-control bg-dark text-white oldPassword\"");
                            // The stored old password is written HTML-encoded into the value
                            // attribute, so the field starts filled in. type=password masks it,
                            // and the eye button toggles that.
                            BeginWriteAttribute("value", " value=\"", 60671, "\"", 60717, 1);
                            WriteAttributeValue("", 60679, script.SetUserAndPassword.oldPassword, 60679, 38, false);
                            EndWriteAttribute();
                            // Each password field has a button holding two icons: the eye is
                            // visible and the slashed eye is hidden by an inline style. The
                            // showPassword handler swaps the two icons as it switches the input
                            // type.
                            WriteLiteral("/>\r\n                                <div class=\"input-group-append\">\r\n                                    <button class=\"btn btn-secondary showPassword\">\r\n                                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-eye\" viewBox=\"0 0 16 16\">\r\n                                            <path d=\"M16 8s-3-5.5-8-5.5S0 8 0 8s3 5.5 8 5.5S16 8 16 8M1.173 8a13 13 0 0 1 1.66-2.043C4.12 4.668 5.88 3.5 8 3.5s3.879 1.168 5.168 2.457A13 13 0 0 1 14.828 8q-.086.13-.195.288c-.335.48-.83 1.12-1.465 1.755C11.879 11.332 10.119 12.5 8 12.5s-3.879-1.168-5.168-2.457A13 13 0 0 1 1.172 8z\" />\r\n                                            <path d=\"M8 5.5a2.5 2.5 0 1 0 0 5 2.5 2.5 0 0 0 0-5M4.5 8a3.5 3.5 0 1 1 7 0 3.5 3.5 0 0 1-7 0\" />\r\n                                        </svg>\r\n                                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-eye-slash\" viewBox=\"0 0 16 16\" style=\"displ");
                            WriteLiteral("ay:none;\">\r\n                                            <path d=\"M13.359 11.238C15.06 9.72 16 8 16 8s-3-5.5-8-5.5a7 7 0 0 0-2.79.588l.77.771A6 6 0 0 1 8 3.5c2.12 0 3.879 1.168 5.168 2.457A13 13 0 0 1 14.828 8q-.086.13-.195.288c-.335.48-.83 1.12-1.465 1.755q-.247.248-.517.486z\" />\r\n                                            <path d=\"M11.297 9.176a3.5 3.5 0 0 0-4.474-4.474l.823.823a2.5 2.5 0 0 1 2.829 2.829zm-2.943 1.299.822.822a3.5 3.5 0 0 1-4.474-4.474l.823.823a2.5 2.5 0 0 0 2.829 2.829\" />\r\n                                            <path d=\"M3.35 5.47q-.27.24-.518.487A13 13 0 0 0 1.172 8l.195.288c.335.48.83 1.12 1.465 1.755C4.121 11.332 5.881 12.5 8 12.5c.716 0 1.39-.133 2.02-.36l.77.772A7 7 0 0 1 8 13.5C3 13.5 0 8 0 8s.939-1.721 2.641-3.238l.708.709zm10.296 8.884-12-12 .708-.708 12 12z\" />\r\n                                        </svg>\r\n                                    </button>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n              ");
                            WriteLiteral("          <div class=\"col-1\"></div>\r\n                        <div class=\"col-2 mt-2 text-end\">\r\n                            <label>Passworttyp</label>\r\n                        </div>\r\n                        <div class=\"col-4 mt-2\">\r\n                            <select class=\"form-select bg-dark text-light shadow w-75 passwordType\">\r\n                                ");
                            // The option values contain a space, and the comparison is against the
                            // full value string, space included.
                            WriteLiteral("<option value=\"Remote Management\" ");
                            Write(script.SetUserAndPassword.passwordType == "Remote Management" ? "selected" : "");
                            WriteLiteral(">Remote Management</option>\r\n                                ");
                            WriteLiteral("<option value=\"SICCT Admin\" ");
                            Write(script.SetUserAndPassword.passwordType == "SICCT Admin" ? "selected" : "");
                            WriteLiteral(">SICCT Admin</option>\r\n                            </select>\r\n                        </div>\r\n                        <div class=\"col-2 mt-2 text-end\">\r\n                            <label>Neues Passwort</label>\r\n                        </div>\r\n                        <div class=\"col-3 mt-2 text-start\">\r\n                            <div class=\"input-group\">\r\n                                <input type=\"password\" class=\"form-control bg-dark text-white newPassword\"");
                            // The new password is prefilled the same way as the old one and gets
                            // the same toggle button markup.
                            BeginWriteAttribute("value", " value=\"", 63869, "\"", 63915, 1);
                            WriteAttributeValue("", 63877, script.SetUserAndPassword.newPassword, 63877, 38, false);
                            EndWriteAttribute();
                            WriteLiteral(" />\r\n                                <div class=\"input-group-append\">\r\n                                    <button class=\"btn btn-secondary showPassword\">\r\n                                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-eye\" viewBox=\"0 0 16 16\">\r\n                                            <path d=\"M16 8s-3-5.5-8-5.5S0 8 0 8s3 5.5 8 5.5S16 8 16 8M1.173 8a13 13 0 0 1 1.66-2.043C4.12 4.668 5.88 3.5 8 3.5s3.879 1.168 5.168 2.457A13 13 0 0 1 14.828 8q-.086.13-.195.288c-.335.48-.83 1.12-1.465 1.755C11.879 11.332 10.119 12.5 8 12.5s-3.879-1.168-5.168-2.457A13 13 0 0 1 1.172 8z\" />\r\n                                            <path d=\"M8 5.5a2.5 2.5 0 1 0 0 5 2.5 2.5 0 0 0 0-5M4.5 8a3.5 3.5 0 1 1 7 0 3.5 3.5 0 0 1-7 0\" />\r\n                                        </svg>\r\n                                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-eye-slash\" viewBox=\"0 0 16 16\" style=\"disp");
                            WriteLiteral("lay:none;\">\r\n                                            <path d=\"M13.359 11.238C15.06 9.72 16 8 16 8s-3-5.5-8-5.5a7 7 0 0 0-2.79.588l.77.771A6 6 0 0 1 8 3.5c2.12 0 3.879 1.168 5.168 2.457A13 13 0 0 1 14.828 8q-.086.13-.195.288c-.335.48-.83 1.12-1.465 1.755q-.247.248-.517.486z\" />\r\n                                            <path d=\"M11.297 9.176a3.5 3.5 0 0 0-4.474-4.474l.823.823a2.5 2.5 0 0 1 2.829 2.829zm-2.943 1.299.822.822a3.5 3.5 0 0 1-4.474-4.474l.823.823a2.5 2.5 0 0 0 2.829 2.829\" />\r\n                                            <path d=\"M3.35 5.47q-.27.24-.518.487A13 13 0 0 0 1.172 8l.195.288c.335.48.83 1.12 1.465 1.755C4.121 11.332 5.881 12.5 8 12.5c.716 0 1.39-.133 2.02-.36l.77.772A7 7 0 0 1 8 13.5C3 13.5 0 8 0 8s.939-1.721 2.641-3.238l.708.709zm10.296 8.884-12-12 .708-.708 12 12z\" />\r\n                                        </svg>\r\n                                    </button>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n             ");
                            WriteLiteral("           <div class=\"col-1\">\r\n                        </div>\r\n");
                        }

                        // The Wireguard sections are further independent ifs. ?? false turns a
                        // null flag into an unchecked switch, so the checked attribute is left
                        // out.
                        if (brickid == "GetWireguardInformation")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end\">\r\n                            <label>Wireguard Konfiguration abfragen</label>\r\n                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input GetWireguardInformation\"");
                            BeginWriteAttribute("checked", " checked=\"", 66504, "\"", 66555, 1);
                            WriteAttributeValue("", 66514, script.GetWireguardInformation ?? false, 66514, 41, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2\"></div>\r\n");
                        }
                        if (brickid == "SwitchWireguard")
                        {
                            WriteLiteral("                        <div class=\"col-3 text-end switchWireguardLabel\">\r\n");
                            // The label reflects SwitchWireguard, with null treated as off.
                            if (script.SwitchWireguard ?? false)
                            {
                                WriteLiteral("                                <label>Wireguard einschalten</label>\r\n");
                            }
                            else
                            {
                                WriteLiteral("                                <label>Wireguard ausschalten</label>\r\n");
                            }
                            WriteLiteral("                        </div>\r\n                        <div class=\"col-9\">\r\n                            <div class=\"form-switch\">\r\n                                <input type=\"checkbox\" class=\"form-check-input SwitchWireguard\"");
                            BeginWriteAttribute("checked", " checked=\"", 67446, "\"", 67489, 1);
                            WriteAttributeValue("", 67456, script.SwitchWireguard ?? false, 67456, 33, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"col-2\"></div>\r\n");
                            // The delegated change handler rewrites the label when the switch
                            // changes. Every Wireguard card on the page shares the same label
                            // class, so they all update together.
                            WriteLiteral("                        <script>\r\n                            $(document).on('change', '.SwitchWireguard', function() {\r\n                                if ($(this).is(':checked')) {\r\n                                    $('.switchWireguardLabel').html('<label>Wireguard einschalten</label>');\r\n                                }\r\n                                else {\r\n                                    $('.switchWireguardLabel').html('<label>Wireguard ausschalten</label>');\r\n                                }\r\n                            })\r\n                        </script>\r\n");
                        }

                        // After each card closes, this shared script block is written again, once
                        // per rendered brick. Each copy redefines the functions and repeats the
                        // immediate calls, so fillZusatzInfo posts once per card. The .off().on
                        // pattern on the click and change handlers removes handlers bound by
                        // earlier copies, which leaves one handler per element.
                        WriteLiteral("                </div>\r\n            </div>\r\n            <script>\r\n                function fillZusatzInfo() {\r\n                    $.ajax({\r\n                        type: 'POST',\r\n                        url: '");
                        // The POST has an empty body, and only the fields array of the response is
                        // used.
                        Write(Url.Action("GetZusatzInfoFields", "Konfiguration"));
                        // Each field name becomes both the value and the text of an option inside
                        // one optgroup, and the result replaces the contents of every extra-info
                        // select on the page. The ShowBricks modal is shown in the success
                        // callback, so it opens only after a successful response, whether or not
                        // fields were returned.
                        WriteLiteral("',\r\n                        data: { },\r\n                        success: function (data) {\r\n                            if (data.fields != null) {\r\n                                var i;\r\n                                var options = '<optgroup label = \"Zusatzinformation\">';\r\n                                for (i = 0; i < data.fields.length; i++) {\r\n                                    options += '<option value=\"' + data.fields[i] + '\">' + data.fields[i] + '</option>';\r\n                                }\r\n                                $('.zusatzInfo').html(options);\r\n                            }\r\n                            $('#ShowBricks').modal('show');\r\n                        }\r\n                    });\r\n                }\r\n\r\n                fillZusatzInfo();\r\n\r\n                function setOriginalSwitch() {\r\n                    $('.idleOriginal').each(function() {\r\n                        var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                        var idle = inp.val();\r\n        ");
                        // setOriginalSwitch checks each idleOriginal box whose card text equals
                        // .ORIGINAL., hides that card's pattern controls and disables its text
                        // input. Otherwise it enables the checkbox and shows the patterns. Each
                        // copy of this block runs it on the cards that exist at that moment.
                        WriteLiteral("                if (idle == '.ORIGINAL.') {\r\n                            $(this).prop(\"checked\", true);\r\n                            $(this).closest('#idleWrapper').find('.pattern').hide();\r\n                            inp.prop('disabled', true);\r\n                        }\r\n                        else {\r\n                            $(this).prop('disabled', false);\r\n                            $(this).closest('#idleWrapper').find('.pattern').show();\r\n                            inp.prop('enabled', true);\r\n                        }\r\n                    })\r\n                }\r\n\r\n                setOriginalSwitch();\r\n\r\n                $('.showPassword').off().on('click', function () {\r\n                    var input = $(this).closest('.input-group').find('input');\r\n                    var iconeye = $(this).closest('.input-group').find('.bi-eye');\r\n                    var iconeyeslash = $(this).closest('.input-group').find('.bi-eye-slash');\r\n                    if (input.get(0).type == 'password') {\r\n              ");
                        // The showPassword handler works within one input group: it flips that
                        // input between password and text and swaps which eye icon is visible.
                        // Each pattern button inserts its token only if the token is not already
                        // in the text. With page text selected, the first occurrence of that
                        // string in the input is replaced; with no selection, the token is
                        // appended after a space. For example, Praxis with no selection becomes
                        // Praxis .NAME.
                        WriteLiteral("          input.get(0).type = 'text';\r\n                        iconeye.hide();\r\n                        iconeyeslash.show();\r\n                    }\r\n                    else {\r\n                        input.get(0).type = 'password';\r\n                        iconeye.show();\r\n                        iconeyeslash.hide();\r\n                    }\r\n                })\r\n\r\n                $('.idleDeviceName').off().on('click', function () {\r\n                    var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                    var sel = window.getSelection().toString();\r\n                    var idle = inp.val();\r\n                    if (idle.indexOf('.NAME.') == -1) {\r\n                        if (sel.length > 0) {\r\n                            idle = idle.replace(sel, '.NAME.')\r\n                        }\r\n                        else {\r\n                            if (idle.length > 0) idle += ' ';\r\n                            idle += '.NAME.';\r\n                        }\r\n                        inp.val(id");
                        // The serial-number button follows the same rule with .SN.; indexOf finds
                        // any existing occurrence, and an existing one blocks another insertion.
                        // Text set through val() is not cut to maxlength 32, because that limit
                        // applies only to typing. Triggering input lets listeners on the text
                        // field see the change.
                        WriteLiteral("le);\r\n                        inp.trigger('input');\r\n                    }\r\n                });\r\n\r\n                $('.idleDeviceSerial').off().on('click', function () {\r\n                    var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                    var sel = window.getSelection().toString();\r\n                    var idle = inp.val();\r\n                    if (idle.indexOf('.SN.') == -1) {\r\n                        if (sel.length > 0) {\r\n                            idle = idle.replace(sel, '.SN.')\r\n                        }\r\n                        else {\r\n                            if (idle.length > 0) idle += ' ';\r\n                            idle += '.SN.';\r\n                        }\r\n                        inp.val(idle);\r\n                        inp.trigger('input');\r\n                    }\r\n                });\r\n\r\n                $('.idleIpAdress').off().on('click', function () {\r\n                    var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                    va");
                        // The IP button inserts .IP. and the MAC button inserts .MAC., under the
                        // same replace-or-append rule as the other pattern buttons.
                        WriteLiteral("r sel = window.getSelection().toString();\r\n                    var idle = inp.val();\r\n                    if (idle.indexOf('.IP.') == -1) {\r\n                        if (sel.length > 0) {\r\n                            idle = idle.replace(sel, '.IP.')\r\n                        }\r\n                        else {\r\n                            if (idle.length > 0) idle += ' ';\r\n                            idle += '.IP.';\r\n                        }\r\n                        inp.val(idle);\r\n                        inp.trigger('input');\r\n                    }\r\n                });\r\n\r\n                $('.idleMacAdress').off().on('click', function () {\r\n                    var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                    var sel = window.getSelection().toString();\r\n                    var idle = inp.val();\r\n                    if (idle.indexOf('.MAC.') == -1) {\r\n                        if (sel.length > 0) {\r\n                            idle = idle.replace(sel, '.MAC.')\r\n                      ");
                        // The extra-info select inserts the chosen field name wrapped in dots by
                        // the same replace-or-append rule, but without checking whether that token
                        // is already present. Choosing Keine clears the whole text instead.
                        WriteLiteral("  }\r\n                        else {\r\n                            if (idle.length > 0) idle += ' ';\r\n                            idle += '.MAC.';\r\n                        }\r\n                        inp.val(idle);\r\n                        inp.trigger('input');\r\n                    }\r\n                });\r\n\r\n                $('.zusatzInfo').off().on('change', function () {\r\n                    var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                    var sel = window.getSelection().toString();\r\n                    var idle = inp.val();\r\n                    if ($(this).val() != 'Keine') {\r\n                        if (sel.length > 0) {\r\n                            idle = idle.replace(sel, '.' + $(this).val() + '.')\r\n                        }\r\n                        else {\r\n                            if (idle.length > 0) idle += ' ';\r\n                            idle += '.' + $(this).val() + '.';\r\n                        }\r\n                        inp.val(idle);\r\n                        inp");
                        // When checked, the idleOriginal handler sets the text to .ORIGINAL.,
                        // disables the input and hides the patterns. When unchecked, it clears the
                        // text, enables the input again and shows the patterns. Both paths trigger
                        // input so that listeners see the new value.
                        WriteLiteral(".trigger('input');\r\n                    }\r\n                    else {\r\n                        inp.val('');\r\n                    }\r\n                });\r\n\r\n                $('.idleOriginal').off().on('click', function () {\r\n                    var inp = $(this).closest('#idleWrapper').find('.idleText');\r\n                    if ($(this).is(':checked')) {\r\n                        var idle = '.ORIGINAL.';\r\n                        inp.val(idle);\r\n                        inp.prop('disabled', true);\r\n                        $(this).closest('#idleWrapper').find('.pattern').hide();\r\n                        inp.trigger('input');\r\n                   }\r\n                   else {\r\n                        $(this).closest('#idleWrapper').find('.pattern').show();\r\n                        inp.val('');\r\n                        inp.prop('disabled', false);\r\n                        inp.trigger('input');\r\n                   }\r\n                });\r\n            </script>\r\n");
                    }
                }
                catch
                {
                }
            }

            // All output has already been written synchronously, so an already-completed task is
            // returned.
            return Task.CompletedTask;
        }
    }
}
#pragma warning restore 1591
