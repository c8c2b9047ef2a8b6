/*
 * Renders the information page: a title, up to two contact blocks, release data and three license
 * flags. Every value comes from ViewData, which must hold exactly the types this code casts to:
 * lists of string dictionaries for contacts, a string dictionary for each contact form, and lists
 * of string key-value pairs for service times. The first block shows contacts, a form link and
 * service times. The second block, read from the Custom keys, appears only when at least one
 * custom contact has a name. Line breaks between entries depend on whether neighbouring contacts
 * have names, and index counters track this.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor;

#nullable restore
#line 1 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 2 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 3 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"
using BRIRENEX.Konnektor.Data;

#line default
#line hidden
#nullable disable

#nullable restore
#line 4 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 5 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 6 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 7 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 8 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 9 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 10 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 11 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable

#nullable restore
#line 12 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable

#nullable restore
#line 13 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"
using BRIRENEX.Konnektor.Branding;

#line default
#line hidden
#nullable disable

#nullable restore
#line 14 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\_ViewImports.cshtml"
using BRIRENEX.Konnektor.Services;

#line default
#line hidden
#nullable disable

    // The identifier is the view path under which the framework finds this page. The dynamic model
    // means nothing is typed, so every value is read from ViewData.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Home/Information.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Home_Information : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #line hidden
        /// <summary>
        /// These RazorInject properties are set by the framework before ExecuteAsync runs. Of them,
        /// only Html is used in this page, to emit icon markup without encoding.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::BRIRENEX.Konnektor.Branding.OemLogoStyle LogoStyle { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::BRIRENEX.Konnektor.Branding.RequestBranding Branding { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }

        #line default
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page strictly top to bottom. WriteLiteral emits fixed markup as is, while
        /// every Write call HTML-encodes its value, so names, phone numbers and service times
        /// appear as text and not as markup.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
  
    // Set first because the heading below reads the title back from ViewData.
    ViewData["Title"] = "Information";

#line default
#line hidden
#nullable disable

            // Opening heading: an inline icon followed by the title text.
            WriteLiteral("\r\n<h1>\r\n    <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1em\" height=\"1em\" fill=\"currentColor\" class=\"bi bi-info-lg\" viewBox=\"0 0 16 16\">\r\n        <path d=\"m9.708 6.075-3.024.379-.108.502.595.108c.387.093.464.232.38.619l-.975 4.577c-.255 1.183.14 1.74 1.067 1.74.72 0 1.554-.332 1.933-.789l.116-.549c-.263.232-.65.325-.905.325-.363 0-.494-.255-.402-.704zm.091-2.755a1.32 1.32 0 1 1-2.64 0 1.32 1.32 0 0 1 2.64 0\" />\r\n    </svg>\r\n    ");
#nullable restore
#line 8 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
Write(ViewData["Title"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</h1>\r\n<hr />\r\n<h5>Kontaktieren Sie bei Anregungen und Fragen:</h5>\r\n");
#nullable restore
#line 11 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
 // A missing ViewData key yields null, which skips the whole first block. The cast below is a
 // direct cast, so any other type throws. Every dictionary must hold the keys Name and Rufnummer,
 // or the indexer throws.
 if (ViewData["CherryKontaktpersonen"] != null)
{
    // A 1-based counter, so nextIndex < Count is true for every contact except the last; it drives
    // the spacing decision at the end of each iteration.
    var nextIndex = 1;
    List<Dictionary<string, string>> cherryKontakte = (List<Dictionary<string, string>>)ViewData["CherryKontaktpersonen"];

    // Computed once up front. It later gates the service times, which appear only when at least
    // one contact in this list has a name.
    bool anyNameFilled = cherryKontakte.Any(cerryKontakt => !string.IsNullOrEmpty(cerryKontakt["Name"]));

    foreach (var cerryKontakt in cherryKontakte)
    {
        // Captured before any output, so the spacing test at the end of the iteration uses the
        // same answer as the heading test.
        bool name_empty = string.IsNullOrEmpty(cerryKontakt["Name"]);
        if (!string.IsNullOrEmpty(cerryKontakt["Name"]))
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <h6>");
#nullable restore
#line 23 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
           Write(cerryKontakt["Name"]);

#line default
#line hidden
#nullable disable

            WriteLiteral("</h6>\r\n");
#nullable restore
#line 24 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
        }

        // This form lookup sits inside the contact loop. When Bezeichnung and Link are both set,
        // the form link is therefore written once for every contact, named or not. The dictionary
        // must contain both keys, because a missing key throws rather than skipping.
        if (ViewData["CherryKontaktformular"] != null)
        {
            var cherryKontaktformular = (Dictionary<string, string>)ViewData["CherryKontaktformular"];
            // Link becomes the href and Bezeichnung the visible link text; both must be non-empty.
            if (cherryKontaktformular != null && !string.IsNullOrEmpty(cherryKontaktformular["Bezeichnung"]) && !string.IsNullOrEmpty(cherryKontaktformular["Link"]))
            {
                // Wenn beide valide sind

#line default
#line hidden
#nullable disable

            WriteLiteral("                <a>&#128231;</a>\r\n                <a");
            BeginWriteAttribute("href", " href=\"", 1503, "\"", 1534, 1);
#nullable restore
#line 32 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
// The final false marks the value as non-literal, so it is HTML-encoded before it lands in href.
WriteAttributeValue("", 1510, cherryKontaktformular["Link"], 1510, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 32 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                                                    Write(cherryKontaktformular["Bezeichnung"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n                <br />\r\n");
#nullable restore
#line 33 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
            }
        }
        // The phone line does not depend on the name: a contact with only a Rufnummer still gets
        // its number, without a heading.
        if (!string.IsNullOrEmpty(cerryKontakt["Rufnummer"]))
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <a>&#128241; ");
#nullable restore
#line 36 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
              Write(cerryKontakt["Rufnummer"]);

#line default
#line hidden
#nullable disable

            WriteLiteral("</a>\r\n            <br />\r\n");
#nullable restore
#line 38 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
        }
        // Spacing rule: a named contact that is not the last gets two breaks; every other contact
        // gets one. Example with names A and B: A has nextIndex 1 < 2 and a name, so it gets two
        // breaks. B has nextIndex 2, which is not below 2, so it gets one. An unnamed contact
        // always gets one.
        if (nextIndex < cherryKontakte.Count && !name_empty)
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <br />\r\n            <br />\r\n");
#nullable restore
#line 41 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <br />\r\n");
#nullable restore
#line 43 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
        }

        // Advanced after the spacing test, so the test uses the position of the current contact.
        nextIndex++;
    }
    // Service times depend on anyNameFilled, so a list of only unnamed contacts hides them even
    // when times exist. The cast requires a list of string key-value pairs.
    if (anyNameFilled && ViewData["CherryErreichbarkeit"] != null)
    {
        var cherryErreichbarkeiten = (List<KeyValuePair<string, string>>)ViewData["CherryErreichbarkeit"];
        if (cherryErreichbarkeiten != null && cherryErreichbarkeiten.Count > 0)
        {
            // The heading appears when any Value is non-empty. Entries with an empty Value are
            // still printed below as "Key: ".
            bool anyErreichbarkeitNameFilled = cherryErreichbarkeiten.Any(entry => !string.IsNullOrEmpty(entry.Value));

            if (anyErreichbarkeitNameFilled)
            {

#line default
#line hidden
#nullable disable

                WriteLiteral("                <a>Unsere Service Zeiten:</a>\r\n");
#nullable restore
#line 57 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                // nextIndex is reused as an entry counter and reset to 1. Only the first entry
                // therefore gets an extra leading break, which separates the times from their
                // heading.
                nextIndex = 1;
                foreach (var entry in cherryErreichbarkeiten)
                {
                    if (nextIndex == 1)
                    {

#line default
#line hidden
#nullable disable

                WriteLiteral("                        <br />\r\n                        <a>");
#nullable restore
#line 60 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                      Write(entry.Key);

#line default
#line hidden
#nullable disable

                WriteLiteral(": ");
#nullable restore
#line 60 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                                  Write(entry.Value);

#line default
#line hidden
#nullable disable

                WriteLiteral("</a>\r\n                        <br />\r\n");
#nullable restore
#line 62 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable

                WriteLiteral("                        <a>");
#nullable restore
#line 64 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                      Write(entry.Key);

#line default
#line hidden
#nullable disable

                WriteLiteral(": ");
#nullable restore
#line 64 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                                  Write(entry.Value);

#line default
#line hidden
#nullable disable

                WriteLiteral("</a>\r\n                        <br />\r\n");
#nullable restore
#line 66 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    }
                    nextIndex++;
                }
            }
        }

    }
}

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n");
#nullable restore
#line 73 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
 // Second block, read from the Custom keys. It uses the same null-then-cast pattern as above, and
 // each contact dictionary must hold Name, Email and Rufnummer.
 if (ViewData["CustomKontaktpersonen"] != null)
{
    var customKontakte = (List<Dictionary<string, string>>)ViewData["CustomKontaktpersonen"];

    // An empty list renders nothing from this block, not even the heading.
    if (customKontakte != null && customKontakte.Count > 0)
    {
        // The heading and everything after it, including the custom service times and form, render
        // only when at least one custom contact has a name.
        bool anyCustomKontaktpersonFilled = customKontakte.Any(customKontakt => !string.IsNullOrEmpty(customKontakt["Name"]));
        if (anyCustomKontaktpersonFilled)
        {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <br />\r\n            <br />\r\n            <h5>Weitere Ansprechpartner:</h5>\r\n");
#nullable restore
#line 84 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
            // 1-based like nextIndex, so customKontakte[nextIndexCK] is the contact after the
            // current one.
            var nextIndexCK = 1;



            foreach (var kontakt in customKontakte)
            {
                // Despite its name, name_empty is true when the Name is filled. The email and
                // phone lines are written only inside this branch, so an unnamed custom contact
                // produces no details at all.
                var name_empty = !string.IsNullOrEmpty(kontakt["Name"]);
                if (name_empty)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <h6>");
#nullable restore
#line 92 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                   Write(kontakt["Name"]);

#line default
#line hidden
#nullable disable

            WriteLiteral("</h6>\r\n");
#nullable restore
#line 93 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    if (!string.IsNullOrEmpty(kontakt["Email"]))
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <a>&#128231; ");
#nullable restore
#line 95 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                      Write(kontakt["Email"]);

#line default
#line hidden
#nullable disable

            WriteLiteral("</a>\r\n                        <br />\r\n");
#nullable restore
#line 97 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    }
                    if (!string.IsNullOrEmpty(kontakt["Rufnummer"]))
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <a>&#128241; ");
#nullable restore
#line 99 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                      Write(kontakt["Rufnummer"]);

#line default
#line hidden
#nullable disable

            WriteLiteral("</a>\r\n");
#nullable restore
#line 100 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    }
                }
                // Look-ahead: next_is_name is read only when a following contact exists, so the
                // index never passes the end of the list.
                bool next_comes = nextIndexCK < customKontakte.Count;
                var next_is_name=false;
                if (next_comes){ 
                    next_is_name = !string.IsNullOrEmpty(customKontakte[nextIndexCK]["Name"]);
                }

                // Two breaks appear only when the current contact and the next one both have
                // names; otherwise there is one. Example with names A, empty, B: A looks ahead to
                // the empty name, so one break. The empty contact has no name, so one break. B is
                // last, so one break. With names A and B, A gets two.
                if (nextIndexCK < customKontakte.Count & name_empty & next_is_name)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <br />\r\n                    <br />\r\n");
#nullable restore
#line 108 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <br />\r\n");
#nullable restore
#line 110 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                }
                // Advanced last, so during the next iteration it again points one past the current
                // contact.
                nextIndexCK++;
            }

            // Nested inside the named-contacts check, so custom service times never show without
            // at least one named custom contact.
            if (ViewData["CustomErreichbarkeit"] != null)
            {
                var customErreichbarkeiten = (List<KeyValuePair<string, string>>)ViewData["CustomErreichbarkeit"];
                if (customErreichbarkeiten != null && customErreichbarkeiten.Count > 0)
                {
                    // Same gate as in the first block: any non-empty Value shows the
                    // Erreichbarkeit heading and all entries, empty ones included.
                    bool anyCustomErreichbarkeitsNameFilled = customErreichbarkeiten.Any(entry => !string.IsNullOrEmpty(entry.Value));
                    if (anyCustomErreichbarkeitsNameFilled)
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <br />\r\n                        <a>Erreichbarkeit:</a>\r\n");
#nullable restore
#line 122 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        // Reset to 1 and reused, like nextIndex in the first block, so only the
                        // first entry gets the extra leading break.
                        nextIndexCK = 1;
                        foreach (var entry in customErreichbarkeiten)
                        {
                            if (nextIndexCK == 1)
                            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <br />\r\n                                <a>");
#nullable restore
#line 125 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                              Write(entry.Key);

#line default
#line hidden
#nullable disable

            WriteLiteral(": ");
#nullable restore
#line 125 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                                          Write(entry.Value);

#line default
#line hidden
#nullable disable

            WriteLiteral("</a>\r\n                                <br />\r\n");
#nullable restore
#line 127 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                                <a>");
#nullable restore
#line 129 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                              Write(entry.Key);

#line default
#line hidden
#nullable disable

            WriteLiteral(": ");
#nullable restore
#line 129 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                                          Write(entry.Value);

#line default
#line hidden
#nullable disable

            WriteLiteral("</a>\r\n                                <br />\r\n");
#nullable restore
#line 131 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                            }
                            nextIndexCK++;
                        }
                    }
                }
            }

            // Unlike the first block, the custom form is checked once after the loop, not per
            // contact. The dictionary must contain the Bezeichnung, Link and Email keys.
            if (ViewData["CustomKontaktformular"] != null)
            {
                var customKontaktformular = (Dictionary<string, string>)ViewData["CustomKontaktformular"];
                if (customKontaktformular != null)
                {
                    // Bezeichnung becomes a heading and Link the href of a fixed "Zum
                    // Kontaktformular" link; both must be non-empty.
                    if (!string.IsNullOrEmpty(customKontaktformular["Bezeichnung"]) && !string.IsNullOrEmpty(customKontaktformular["Link"]))
                    {
                        // Wenn beide valide sind

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <h6>");
#nullable restore
#line 145 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                       Write(customKontaktformular["Bezeichnung"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h6>\r\n                        <a");
            BeginWriteAttribute("href", " href=\"", 6528, "\"", 6559, 1);
#nullable restore
#line 146 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
WriteAttributeValue("", 6535, customKontaktformular["Link"], 6535, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">Zum Kontaktformular</a>\r\n");
#nullable restore
#line 147 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    }
                    // The email is shown on its own, whether or not the form link was written.
                    if (!string.IsNullOrEmpty(customKontaktformular["Email"]))
                    {

#line default
#line hidden
#nullable disable

            WriteLiteral("                        <a>&#128231; ");
#nullable restore
#line 149 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                      Write(customKontaktformular["Email"]);

#line default
#line hidden
#nullable disable

            WriteLiteral("</a>\r\n");
#nullable restore
#line 150 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                    }
                }
            }
        }
    }
}

#line default
#line hidden
#nullable disable

            // The release section always renders and reads static AppRelease values, not ViewData.
            WriteLiteral("\r\n<hr />\r\n<h5>Release:</h5>\r\n<div class=\"row\">\r\n    <div class=\"col-4\">\r\n        Version: V");
#nullable restore
#line 157 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
            Write(AppRelease.Version);

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n        <br />\r\n        Release: ");
#nullable restore
#line 159 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
            Write(AppRelease.DateForDisplay);

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n        <br />\r\n        <table>\r\n            <tbody>\r\n                <tr>\r\n                    <td class=\"text-start me-3\">\r\n                        Lizenzen:\r\n                    </td>\r\n                    <td class=\"text-start\">\r\n");
#nullable restore
#line 166 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                         // The check icon appears only when the ViewData entry equals "true"; a
                         // missing entry or any other value shows the ban icon. The same pattern
                         // repeats for Monitoringmodul and Konnektormodul.
                         if (ViewData["Basismodule"] == "true")
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
#nullable restore
#line 168 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                           // Html.Raw writes the icon tag unencoded; a plain Write would show the
                           // tag as text.
                           Write(Html.Raw("<i class=\"fa fa-check text-success\"></i>"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 169 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
#nullable restore
#line 171 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                           Write(Html.Raw("<i class=\"fa fa-ban text-danger\"></i>"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 172 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                        Basismodule\r\n                    </td>\r\n                </tr>\r\n                <tr>\r\n                    <td></td>\r\n                    <td class=\"text-start\">\r\n");
#nullable restore
#line 177 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                         if (ViewData["Monitoringmodul"] == "true")
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
#nullable restore
#line 179 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                           Write(Html.Raw("<i class=\"fa fa-check text-success\"></i>"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 180 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
#nullable restore
#line 182 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                           Write(Html.Raw("<i class=\"fa fa-ban text-danger\"></i>"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 183 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        }

#line default
#line hidden
#nullable disable

            WriteLiteral("                        Monitoringmodul\r\n                    </td>\r\n                </tr>\r\n                <tr>\r\n                    <td></td>\r\n                    <td class=\"text-start\">\r\n");
#nullable restore
#line 188 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                         if (ViewData["Konnektormodul"] == "true")
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
#nullable restore
#line 190 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                           Write(Html.Raw("<i class=\"fa fa-check text-success\"></i>"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 191 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        }
                        else
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                ");
#nullable restore
#line 193 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                           Write(Html.Raw("<i class=\"fa fa-ban text-danger\"></i>"));

#line default
#line hidden
#nullable disable
#nullable restore
#line 194 "C:\BRIRENEX_Konnektor_Rallator\BRIRENEX.Konnektor\Views\Home\Information.cshtml"
                        }

#line default
#line hidden
#nullable disable

            // Closes the license table and the release row, ending the page.
            WriteLiteral("                        Konnektormodul\r\n                    </td>\r\n                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n</div>\r\n<hr />\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
