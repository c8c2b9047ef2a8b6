/*
 * Renders the card-terminal history page as HTML: a filter form posted back to the server, a table
 * with one row per entry in the model, and an inline script. ExecuteAsync writes the markup top to
 * bottom. The form body is a delegate that the form tag helpers run. Values the server puts in
 * ViewBag (filter, from/to, page size, page number, sort column and direction) go into inputs,
 * mostly hidden, so every submit sends them back. The script keeps the hidden from/to fields in
 * step with the date and time pickers, checks the range, turns header clicks into sort fields,
 * exports the rows as CSV, and reloads the page on a timer while live mode is on, keeping that
 * checkbox state in sessionStorage across reloads.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using TerminalManagementsystem;
    using TerminalManagementsystem.Models;
    using BRIRENEX.Konnektor.Branding;

    /// <summary>
    /// Links this class to its view path, so the Razor runtime can find the page by that
    /// identifier.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Kartenterminalhistorie/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Kartenterminalhistorie_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<IEnumerable<TerminalManagementsystem.Models.Kartenterminalhistorie>>
    {
        /// <summary>
        /// Holds the element whose tag helpers are running at the moment. Begin sets it and End
        /// restores it, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = default!;
        /// <summary>
        /// Buffer the tag helper machinery uses when it renders attribute values to strings.
        /// Nothing in the shown body reads it directly.
        /// </summary>
        private string __tagHelperStringValueBuffer = default!;
        /// <summary>
        /// Backing field for the lazily built scope manager. It stays null until a tag helper
        /// element is first rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null!;
        /// <summary>
        /// Creates the scope manager on first use. Its constructor needs StartTagHelperWritingScope
        /// and EndTagHelperWritingScope from the page, so it is built on demand rather than in a
        /// field initializer.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Only the first access builds the manager. Later accesses reuse it, so the
                // nesting stack that Begin and End maintain persists for the whole render.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Instance for the form element. It is created fresh with CreateTagHelper on each render,
        /// after the form body delegate has been registered.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Runs alongside the form tag helper so that content registered to render at the end of
        /// the form is written before the closing tag.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        /// <summary>
        /// Static class="form" attribute. The sort-click script finds the form through this class
        /// with $('.form').submit(), so changing the class breaks sorting.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("form"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// method="post" is both an HTML attribute and the form tag helper's Method property. The
        /// filter, paging and sorting values therefore arrive in the POST body, not the query
        /// string.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("method", "post", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The id that checkAndSubmitForm uses to find the form and submit it after the date range
        /// passes its check.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("historyFilterForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in document order: title and menu, then the form through its tag
        /// helpers, then the table header and rows, then the script. Every Write call HTML-encodes
        /// its value, and that includes the ViewBag values placed inside the script's string
        /// literals.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Sets the page title in ViewData, where a layout can pick it up. It must be set
            // before the layout renders.
            ViewData["Title"] = "Kartenterminal-Historie";
            WriteLiteral("\r\n<div class=\"menu\">\r\n    ");
            // Opens the tag helper scope for the form. The async lambda is the form's body and
            // does not run here; it runs when the tag helpers ask for content. End later pops this
            // scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f9a09179e1f69447afd8b8fcd994f66a642f9e487c263dcca2550d96be30ba305196", async() => {
                WriteLiteral("\r\n        <div class=\"row align-items-end\">\r\n            <div class=\"col-8\">\r\n                <h1>\r\n                    <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1em\" height=\"1em\" fill=\"currentColor\" class=\"bi bi-journals\" viewBox=\"0 0 16 16\">\r\n                        <path d=\"M5 0h8a2 2 0 0 1 2 2v10a2 2 0 0 1-2 2 2 2 0 0 1-2 2H3a2 2 0 0 1-2-2h1a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1V4a1 1 0 0 0-1-1H3a1 1 0 0 0-1 1H1a2 2 0 0 1 2-2h8a2 2 0 0 1 2 2v9a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1H5a1 1 0 0 0-1 1H3a2 2 0 0 1 2-2\" />\r\n                        <path d=\"M1 6v-.5a.5.5 0 0 1 1 0V6h.5a.5.5 0 0 1 0 1h-2a.5.5 0 0 1 0-1zm0 3v-.5a.5.5 0 0 1 1 0V9h.5a.5.5 0 0 1 0 1h-2a.5.5 0 0 1 0-1zm0 2.5v.5H.5a.5.5 0 0 0 0 1h2a.5.5 0 0 0 0-1H2v-.5a.5.5 0 0 0-1 0\" />\r\n                    </svg>\r\n                    <span class=\"titel\">Kartenterminal-Historie [");
                // Shows the rows on this page next to ViewBag.Count. For example, "[25/340]" means
                // 25 rows are shown out of 340 reported by the server.
                Write(Model.Count());
                WriteLiteral("/");
                Write(ViewBag.Count);
                WriteLiteral("]</span>\r\n                </h1>\r\n            </div>\r\n            <div class=\"col-4 align-self-start\">\r\n                <div class=\"pin pin-fixed float-end\" title=\"Header fixieren oder lösen beim Scrollen\"><i class=\"fa fa-link\"></i></div>\r\n            </div>\r\n            <div class=\"col-2\">\r\n                <label>\r\n                    Auswahlspeicher\r\n                </label>\r\n                ");
                // Dropdown named Markstore, filled from ViewBag.MarkList, with "Alle" as the empty
                // option. Changing the selection submits the form right away.
                Write(Html.DropDownList("Markstore", ViewBag.MarkList, "Alle", new { @class = "form-select shadow", onchange = "this.form.submit();" }));
                // The free-text filter submits the form when its value changes, meaning on blur or
                // Enter after an edit, not on every keystroke.
                WriteLiteral("\r\n                <label class=\"mt-2\">Filter</label>\r\n                <input type=\"text\" onchange=\"this.form.submit()\" id=\"filter\" name=\"filter\" class=\"form-control shadow\"");
                // Starts the value attribute of the filter input. The numbers are the prefix and
                // suffix positions and the count of value parts (one) that the attribute writer
                // uses.
                BeginWriteAttribute("value", " value=\"", 1782, "\"", 1805, 1);
#nullable restore
#line (55,140)-(55,157) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Writes ViewBag.Filter as the input value, HTML-encoded because the literal flag is false. The
// last search text survives the POST round trip this way.
WriteAttributeValue("", 1790, ViewBag.Filter, 1790, 15, false);

#line default
#line hidden
#nullable disable
                // Closes the value attribute. Every BeginWriteAttribute must be matched by an
                // EndWriteAttribute before more literal markup is written.
                EndWriteAttribute();
                // The live-mode switch only stores its checked state in sessionStorage through
                // resetDateTimeInputs. The timer in the script reloads the page while the box
                // stays checked. The dateWarning span is empty until checkAndSubmitForm finds from
                // later than to.
                WriteLiteral(" placeholder=\"Filter?\" />\r\n            </div>\r\n\r\n            <div class=\"col-2\">\r\n                <div class=\"row align-items-center\">\r\n                    <div class=\"form-switch ms-2\">\r\n                        <input class=\"form-check-input shadow\" type=\"checkbox\" id=\"liveModusCheckbox\" name=\"liveModus\" onchange=\"resetDateTimeInputs()\" />\r\n                        <label for=\"liveModusCheckbox\">Live-Modus</label>\r\n                    </div>\r\n                </div>\r\n                <span id=\"dateWarning\" style=\"display: inline-block; color: var(--colorRed50);\"></span>\r\n                <input type=\"hidden\" id=\"von\" name=\"von\"");
                // Hidden field that actually carries the from value in the POST. The visible date
                // and time pickers have no name, so only this field is sent.
                BeginWriteAttribute("value", " value=\"", 2438, "\"", 2458, 1);
#nullable restore
#line (63,38)-(63,58) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Fills the hidden from field with ViewBag.Von when the page is rendered. The script then
// overwrites it with updateHiddenFields once DOMContentLoaded fires.
WriteAttributeValue("", 2446, ViewBag.Von, 2446, 12, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Blurring any from picker first rebuilds the hidden fields and then calls
                // uncheckliveModus, which turns live mode off and tries to submit. Editing a date
                // therefore ends live mode.
                WriteLiteral(" />\r\n\r\n                <div class=\"row align-items-end\">\r\n                    <div class=\"col-6\">\r\n                        <label for=\"vonDate\" class=\"form-label\">Datum von</label>\r\n                        <input type=\"date\" id=\"vonDate\" class=\"form-control form-control shadow\" onblur=\"updateHiddenFields(); uncheckliveModus()\" />\r\n                    </div>\r\n                    <div class=\"col-6\">\r\n                        <label for=\"vonTime\" class=\"form-label\">Zeit von</label>\r\n                        <input type=\"time\" id=\"vonTime\" class=\"form-control form-control shadow\" onblur=\"updateHiddenFields(); uncheckliveModus()\" />\r\n                    </div>\r\n                </div>\r\n            </div>\r\n\r\n            <div class=\"col-2\">\r\n                <input type=\"hidden\" id=\"bis\" name=\"bis\"");
                // Hidden field that carries the to value, in the same way as the from field.
                BeginWriteAttribute("value", " value=\"", 3257, "\"", 3277, 1);
#nullable restore
#line (82,37)-(82,57) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Fills the hidden to field with ViewBag.Bis when the page is rendered. The same DOMContentLoaded
// handler recomputes it from the pickers.
WriteAttributeValue("", 3265, ViewBag.Bis, 3265, 12, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // The to pickers use the same blur chain as the from pickers: sync the hidden
                // fields, leave live mode, check the range and submit.
                WriteLiteral(" />\r\n\r\n                <div class=\"row align-items-end\">\r\n                    <div class=\"col-6\">\r\n                        <label for=\"bisDate\" class=\"form-label\">Datum bis</label>\r\n                        <input type=\"date\" id=\"bisDate\" class=\"form-control form-control shadow\" onblur=\"updateHiddenFields(); uncheckliveModus()\" />\r\n                    </div>\r\n                    <div class=\"col-6\">\r\n                        <label for=\"bisTime\" class=\"form-label\">Zeit bis</label>\r\n                        <input type=\"time\" id=\"bisTime\" class=\"form-control form-control shadow\" onblur=\"updateHiddenFields(); uncheckliveModus()\" />\r\n                    </div>\r\n                </div>\r\n            </div>\r\n         \r\n            <div class=\"col-2\">\r\n                <label for=\"Benutzer\">Benutzer</label>\r\n                ");
                // Casts ViewData["Benutzer"] to SelectList for the user dropdown. A value of any
                // other type throws InvalidCastException while the page renders. "Alle" is the
                // empty option, and a change submits the form.
                Write(Html.DropDownList("Benutzer", (SelectList)ViewData["Benutzer"], "Alle", new { @class = "form-select shadow", id = "Benutzer", onchange = "this.form.submit();" }));
                // The export button is type="button", so clicking it runs exportTableToCSV without
                // submitting the form.
                WriteLiteral("\r\n            </div>\r\n            <div class=\"col-2\">\r\n            </div>\r\n            <div class=\"col-2 align-self-end\">\r\n                <button type=\"button\" class=\"Export w-100 btn btn-sm btn-outline-dark shadow\" onclick=\"exportTableToCSV()\">\r\n                    <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.1em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-filetype-csv\" viewBox=\"0 0 16 16\">\r\n                        <path fill-rule=\"evenodd\" d=\"M14 4.5V14a2 2 0 0 1-2 2h-1v-1h1a1 1 0 0 0 1-1V4.5h-2A1.5 1.5 0 0 1 9.5 3V1H4a1 1 0 0 0-1 1v9H2V2a2 2 0 0 1 2-2h5.5L14 4.5ZM3.517 14.841a1.13 1.13 0 0 0 .401.823c.13.108.289.192.478.252.19.061.411.091.665.091.338 0 .624-.053.859-.158.236-.105.416-.252.539-.44.125-.189.187-.408.187-.656 0-.224-.045-.41-.134-.56a1.001 1.001 0 0 0-.375-.357 2.027 2.027 0 0 0-.566-.21l-.621-.144a.97.97 0 0 1-.404-.176.37.37 0 0 1-.144-.299c0-.156.062-.284.185-.384.125-.101.296-.152.512-.152.143 0 .266.023.37.068a.624.624 0 0 1 .246.181.56.56 0 0 1 .12.258h.75a1.092 1.092 0 0 0-.2");
                WriteLiteral("-.566 1.21 1.21 0 0 0-.5-.41 1.813 1.813 0 0 0-.78-.152c-.293 0-.551.05-.776.15-.225.099-.4.24-.527.421-.127.182-.19.395-.19.639 0 .201.04.376.122.524.082.149.2.27.352.367.152.095.332.167.539.213l.618.144c.207.049.361.113.463.193a.387.387 0 0 1 .152.326.505.505 0 0 1-.085.29.559.559 0 0 1-.255.193c-.111.047-.249.07-.413.07-.117 0-.223-.013-.32-.04a.838.838 0 0 1-.248-.115.578.578 0 0 1-.255-.384h-.765ZM.806 13.693c0-.248.034-.46.102-.633a.868.868 0 0 1 .302-.399.814.814 0 0 1 .475-.137c.15 0 .283.032.398.097a.7.7 0 0 1 .272.26.85.85 0 0 1 .12.381h.765v-.072a1.33 1.33 0 0 0-.466-.964 1.441 1.441 0 0 0-.489-.272 1.838 1.838 0 0 0-.606-.097c-.356 0-.66.074-.911.223-.25.148-.44.359-.572.632-.13.274-.196.6-.196.979v.498c0 .379.064.704.193.976.131.271.322.48.572.626.25.145.554.217.914.217.293 0 .554-.055.785-.164.23-.11.414-.26.55-.454a1.27 1.27 0 0 0 .226-.674v-.076h-.764a.799.799 0 0 1-.118.363.7.7 0 0 1-.272.25.874.874 0 0 1-.401.087.845.845 0 0 1-.478-.132.833.833 0 0 1-.299-.392 1.699 1.699 0 0 1-.102-.627v-.4");
                // The hidden inputs that follow carry paging and sorting state, so a submit
                // started by any filter keeps the current page size, page and sort.
                WriteLiteral("95Zm8.239 2.238h-.953l-1.338-3.999h.917l.896 3.138h.038l.888-3.138h.879l-1.327 4Z\" />\r\n                    </svg>\r\n                    Liste exportieren\r\n                </button>\r\n            </div>\r\n           \r\n        </div>\r\n        <hr />\r\n        <input type=\"hidden\" id=\"pageSize\" name=\"pageSize\"");
                BeginWriteAttribute("value", " value=\"", 6615, "\"", 6640, 1);
#nullable restore
#line (115,182)-(115,200) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Page size from ViewBag.pageSize, sent back unchanged unless other code edits it.
WriteAttributeValue("", 6623, ViewBag.pageSize, 6623, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\r\n        <input type=\"hidden\" id=\"pageNumber\" name=\"pageNumber\"");
                BeginWriteAttribute("value", " value=\"", 6708, "\"", 6732, 1);
#nullable restore
#line (116,194)-(116,214) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Current page number from ViewBag.pNumber, posted back under the name pageNumber.
WriteAttributeValue("", 6716, ViewBag.pNumber, 6716, 16, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\r\n        <input type=\"hidden\" id=\"sortedColumn\" name=\"sortedColumn\"");
                BeginWriteAttribute("value", " value=\"", 6804, "\"", 6833, 1);
#nullable restore
#line (117,200)-(117,223) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Sort column from ViewBag.sortedColumn. A header click replaces it with that header's data-col
// value.
WriteAttributeValue("", 6812, ViewBag.sortedColumn, 6812, 21, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\r\n        <input type=\"hidden\" id=\"sortedSequence\" name=\"sortedSequence\"");
                BeginWriteAttribute("value", " value=\"", 6909, "\"", 6940, 1);
#nullable restore
#line (118,205)-(118,230) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
// Sort direction, either "sorted-asc" or "sorted-desc". The header-click handler sets it to match
// the class it toggled onto the header.
WriteAttributeValue("", 6917, ViewBag.sortedSequence, 6917, 23, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Ends the form body delegate. Everything after this point runs when the form tag
                // helper is executed below.
                WriteLiteral(" />\r\n    ");
            }
            );
            // Creating and adding both tag helpers has to happen before RunAsync, because the
            // runner processes only the helpers registered in the current execution context.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // class="form" is added as a plain HTML attribute and passed to the output unchanged.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Sets the form tag helper's Method from the static attribute. It is also recorded as
            // a tag helper attribute so it still appears in the output.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper.Method = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // The id is also a plain HTML attribute. The script needs it to find the form.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // Runs the form tag helpers, which can change the output element and its attributes.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no tag helper has replaced the content, the body delegate runs here to supply
            // the form's inner HTML.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, with its tag, attributes and body, to the page
            // output.
            Write(__tagHelperExecutionContext.Output);
            // Pops the form scope and restores the outer execution context. Without this call the
            // Begin and End pairs would stop matching.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The menu div closes after the form. The table header has a sticky class, and the
            // script sets its top offset to the menu height while the menu is pinned.
            WriteLiteral("\r\n</div>\r\n<table class=\"table table-bordered text-center\">\r\n    <thead class=\"table-header table-sticky-header align-middle\">\r\n        <tr>\r\n            <th");
            // Header class made of "sortcol" plus the current ViewBag.sortedSequence. Every
            // sortable header gets the same direction class, not just the sorted one.
            BeginWriteAttribute("class", " class=\"", 7113, "\"", 7152, 2);
            WriteAttributeValue("", 7121, "sortcol", 7121, 7, true);
#nullable restore
#line (124,38)-(124,116) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
WriteAttributeValue(" ", 7128, ViewBag.sortedSequence, 7129, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // data-col gives the column key that the click handler copies into the hidden
            // sortedColumn field. It has to match the key the server sorts by.
            WriteLiteral(" data-col=\"SICCTName\">\r\n                ");
            // Writes the model property's display name as the header text, so the label follows
            // the model's metadata.
            Write(Html.DisplayNameFor(model => model.Kartenterminal.SICCTName));
            WriteLiteral("\r\n");
#nullable restore
#line (126,18)-(126,74) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                 // Only the column named in ViewBag.sortedColumn shows an arrow. The comparison on
                 // ViewBag is dynamic and uses the exact string, so case must match data-col.
                 if (ViewBag.sortedColumn == "SICCTName")
                {
                    // A descending sort shows a down triangle. Any other direction value,
                    // including an empty one, shows an up triangle.
                    if (ViewBag.sortedSequence == "sorted-desc")
                    {

#line default
#line hidden
#nullable disable
            // Down triangle (character code 9660). The click handler strips this same code point
            // from the header text.
            WriteLiteral("                        <span>&#9660;</span>\r\n");
#nullable restore
#line (130,25)-(130,82) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            // Up triangle (character code 9650). It is also stripped by code point on click.
            WriteLiteral("                        <span>&#9650;</span>\r\n");
#nullable restore
#line (134,25)-(134,34) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            // The IpAdresse, MacAdresse, DatumZeit and Benutzer headers repeat the same pattern: a
            // sortcol class with the direction, a data-col key, the display name, and an arrow
            // only when that column is the sorted one.
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 7663, "\"", 7702, 2);
            WriteAttributeValue("", 7671, "sortcol", 7671, 7, true);
#nullable restore
#line (136,38)-(136,112) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
WriteAttributeValue(" ", 7678, ViewBag.sortedSequence, 7679, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-col=\"IpAdresse\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Kartenterminal.IpAdresse));
            WriteLiteral("\r\n");
#nullable restore
#line (138,18)-(138,72) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                 if (ViewBag.sortedColumn == "IpAdresse")
                {
                    if (ViewBag.sortedSequence == "sorted-desc")
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9660;</span>\r\n");
#nullable restore
#line (142,25)-(142,82) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9650;</span>\r\n");
#nullable restore
#line (146,25)-(146,34) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 8213, "\"", 8252, 2);
            WriteAttributeValue("", 8221, "sortcol", 8221, 7, true);
#nullable restore
#line (148,38)-(148,117) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
WriteAttributeValue(" ", 8228, ViewBag.sortedSequence, 8229, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-col=\"MacAdresse\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Kartenterminal.MacAdresse));
            WriteLiteral("\r\n");
#nullable restore
#line (150,18)-(150,74) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                 if (ViewBag.sortedColumn == "MacAdresse")
                {
                    if (ViewBag.sortedSequence == "sorted-desc")
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9660;</span>\r\n");
#nullable restore
#line (154,25)-(154,82) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9650;</span>\r\n");
#nullable restore
#line (158,25)-(158,34) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 8766, "\"", 8805, 2);
            WriteAttributeValue("", 8774, "sortcol", 8774, 7, true);
#nullable restore
#line (160,38)-(160,114) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
WriteAttributeValue(" ", 8781, ViewBag.sortedSequence, 8782, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-col=\"DatumZeit\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.DatumZeit));
            WriteLiteral("\r\n");
#nullable restore
#line (162,18)-(162,72) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                 if (ViewBag.sortedColumn == "DatumZeit")
                {
                    if (ViewBag.sortedSequence == "sorted-desc")
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9660;</span>\r\n");
#nullable restore
#line (166,25)-(166,82) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9650;</span>\r\n");
#nullable restore
#line (170,25)-(170,33) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 9301, "\"", 9340, 2);
            WriteAttributeValue("", 9309, "sortcol", 9309, 7, true);
#nullable restore
#line (172,38)-(172,113) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
WriteAttributeValue(" ", 9316, ViewBag.sortedSequence, 9317, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-col=\"Benutzer\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Benutzer));
            WriteLiteral("\r\n");
#nullable restore
#line (174,18)-(174,75) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                 if (ViewBag.sortedColumn == "Benutzer")
                {
                    if (ViewBag.sortedSequence == "sorted-desc")
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9660;</span>\r\n");
#nullable restore
#line (178,25)-(178,82) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                    else
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <span>&#9650;</span>\r\n");
#nullable restore
#line (182,25)-(182,34) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            // The Aktion header has no sortcol class, so the click handler ignores it and it
            // cannot be sorted.
            WriteLiteral("            </th>\r\n            <th class=\"text-start\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Aktion));
            // The tbody class "markable" is also the selector that the CSV export uses to collect
            // data rows.
            WriteLiteral("\r\n            </th>\r\n        </tr>\r\n    </thead>\r\n    <tbody class=\"markable\">\r\n");
#nullable restore
#line (190,13)-(196,18) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
         // One row per model entry. An empty model leaves the body empty, and the export then
         // writes only the header line.
         foreach (var item in Model)
        {

#line default
#line hidden
#nullable disable
            // Each cell is written with DisplayFor, so the model's display templates and formats
            // decide the text that the CSV export later reads through innerText.
            WriteLiteral("            <tr>\r\n                <td class=\"sicctName\">\r\n                    ");
            // Reads the terminal's fields through item.Kartenterminal. A null terminal on an entry
            // makes DisplayFor render these three cells empty instead of throwing.
            Write(Html.DisplayFor(modelItem => item.Kartenterminal.SICCTName));
            WriteLiteral("\r\n                </td>\r\n                <td>\r\n                    ");
            Write(Html.DisplayFor(modelItem => item.Kartenterminal.IpAdresse));
            WriteLiteral("\r\n                </td>\r\n                <td class=\"mandant\">\r\n                    ");
            Write(Html.DisplayFor(modelItem => item.Kartenterminal.MacAdresse));
            WriteLiteral("\r\n                </td>\r\n                <td>\r\n                    ");
            // The date/time cell is formatted by DisplayFor, so the CSV holds the displayed text,
            // not a raw value.
            Write(Html.DisplayFor(modelItem => item.DatumZeit));
            WriteLiteral("\r\n                </td>\r\n                <td>\r\n                    ");
            Write(Html.DisplayFor(modelItem => item.Benutzer));
            WriteLiteral("\r\n                </td>\r\n                <td class=\"text-start\">\r\n                    ");
            Write(Html.DisplayFor(modelItem => item.Aktion));
            WriteLiteral("\r\n                </td>\r\n            </tr>\r\n");
#nullable restore
#line (217,21)-(217,28) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
            // The pin state comes from getFixedMenuStatus as the string 'true' or 'false'. When
            // the menu is pinned it is translated by both scroll offsets and the sticky header is
            // moved down by the menu height. When it is not pinned, the menu follows only
            // horizontal scroll and the header sticks at 0.
            WriteLiteral("    </tbody>\r\n</table>\r\n\r\n<script>\r\n    // ======Toggle between fixed and not fixed header==================\r\n    //In Case of container-fluid\r\n    $(document).ready(function () {\r\n        function initFixedMenu() {\r\n            if (getFixedMenuStatus() == 'true') {\r\n                $('.menu').css('transform', 'translate(' + $(window).scrollLeft() + 'px, ' + $(window).scrollTop() + 'px)');\r\n                $('.table-header').css('top', $('.menu').height() + 'px');\r\n            } else {\r\n                $('.menu').css('transform', 'translateX(' + $(window).scrollLeft() + 'px)');\r\n                $('.table-header').css('top', '0px');\r\n            }\r\n        }\r\n\r\n        initFixedMenu();\r\n\r\n        //Festes Menu\r\n        $(window).scroll(function () {\r\n            if (getFixedMenuStatus() == 'true') {\r\n                $('.menu').css('transform', 'translate(' + $(this).scrollLeft() + 'px, ' + $(this).scrollTop() + 'px)');\r\n            }\r\n            else {\r\n                $('.menu').css('transform', 'translateX(");
            // The export quotes every cell and doubles inner quotes. A header reading Say "hi"
            // becomes "Say ""hi""". Fields are joined with semicolons.
            WriteLiteral("' + $(this).scrollLeft() + 'px)');\r\n            }\r\n        });\r\n\r\n        $('.pin').click(function () {\r\n            if (getFixedMenuStatus() == 'true') {\r\n                setFixedMenuStatus('false');\r\n                $('.menu').css('transform', 'translateX(' + $(window).scrollLeft() + 'px)');\r\n                $('.table-header').css('top', '0px');\r\n            } else {\r\n                setFixedMenuStatus('true');\r\n                $('.menu').css('transform', 'translate(' + $(window).scrollLeft() + 'px, ' + $(window).scrollTop() + 'px)');\r\n                $('.table-header').css('top', $('.menu').height() + 'px');\r\n            }\r\n        });\r\n    })\r\n    // =================================================================\r\n    function exportTableToCSV() {\r\n        var headers = document.querySelectorAll('.table-header th');\r\n        if (headers.length === 0) {\r\n            alert('Keine Kopfzeilen zum Exportieren vorhanden.');\r\n            return;\r\n        }\r\n\r\n        var csv = [];\r\n        var headerRow = Arra");
            // The filename time keeps the first four digits of the time string, so 14:05:33
            // becomes 1405. The UTF-8 byte order mark goes in front of the text so that
            // spreadsheet programs read umlauts correctly.
            WriteLiteral("y.from(headers).map(header => `\"${header.innerText.trim().replace(/\"/g, '\"\"')}\"`);\r\n        csv.push(headerRow.join(';'));\r\n\r\n        var rows = document.querySelectorAll('.markable tr');\r\n        Array.from(rows).forEach(row => {\r\n            var cols = row.querySelectorAll('td, th');\r\n            var rowCsv = Array.from(cols).map(col => `\"${col.innerText.trim().replace(/\"/g, '\"\"')}\"`);\r\n            csv.push(rowCsv.join(';'));\r\n        });\r\n\r\n        var now = new Date();\r\n        var fileNameDate = now.toISOString().split('T')[0];\r\n        var fileNameTime = now.toTimeString().split(' ')[0].replace(/:/g, '').substring(0, 4);\r\n        var csvString = csv.join('\\r\\n');\r\n        var downloadLink = document.createElement('a');\r\n        var bom = '\\uFEFF';\r\n        var encodedUri = 'data:text/csv;charset=utf-8,' + encodeURIComponent(bom + csvString);\r\n        downloadLink.href = encodedUri;\r\n\r\n        downloadLink.download = `KartenterminalhistorieLog-${fileNameDate}-${fileNameTime}.csv`;\r\n\r\n        document.body.appendC");
            // The temporary link is added to the body, clicked and removed again so that the data
            // URI download starts.
            WriteLiteral("hild(downloadLink);\r\n        downloadLink.click();\r\n        document.body.removeChild(downloadLink);\r\n    }\r\n\r\n    var timer = null;\r\n    var interval = ");
#nullable restore
#line (315,19)-(315,34) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
              // ViewBag.RefreshInSec is written unchanged as the delay passed to setInterval.
              // setInterval reads that number as milliseconds.
              Write(ViewBag.RefreshInSec);

#line default
#line hidden
#nullable disable
            // StartTimer returns early if a timer exists, so it never starts two intervals. Each
            // tick reloads only while live mode is checked. The second DOMContentLoaded handler
            // restores the checkbox from sessionStorage, and the sort handler flips the clicked
            // header between asc and desc. Take an example: the server sorted by DatumZeit asc, so
            // every header has sorted-asc, and a click on Benutzer toggles it to desc. The handler
            // then copies the state into the hidden fields and posts the form. splitDateTime
            // subtracts the timezone offset before toISOString. In UTC+1 the offset is -60, so one
            // hour is added and the date part matches the local calendar date.
            WriteLiteral(@";

    function StartTimer() {

        if (timer !== null) return;
        timer = setInterval(function () {
            var checkbox = document.getElementById('liveModusCheckbox');
            if (checkbox.checked) {
                resetDateTimeInputs();
                location.reload();
            }
        }, interval);
    };

    function StopTimer() {
        clearInterval(timer);
        timer = null;
    };

    StartTimer();

    document.addEventListener('DOMContentLoaded', function () {
        var checkbox = document.getElementById('liveModusCheckbox');
        var checkedState = sessionStorage.getItem('liveModusChecked');

        if ((checkedState === 'true' && !checkbox.checked) || (checkedState === 'false' && checkbox.checked)) {
            checkbox.checked = checkedState === 'true';
        }

    });

    $('.sortcol').not('.hide').click(function () {
        // Remove the sort classes for all the column, but not the first
        $('.sortcol').not($(this)).removeClass(""sorted-asc sorted-desc"");

        $('.sortcol').each(function () {
            var text = $(this).text()
            $(this).text(text.replace(String.fromCharCode(9660), '').replace(String.fromCharCode(9650), ''))
        });

        // Set or change the sort direction
        $(this).toggleClass(""sorted-asc sorted-desc"");
        if ($(this).hasClass(""sorted-asc"")) {
            $('#sortedSequence').val('sorted-asc')
        }
        else {
            $('#sortedSequence').val('sorted-desc')
        }
        $('#sortedColumn').val($(this).data('col'));

        //Sort the table using the current sorting order
        $('.form').submit();
    });

    // =================================================================
    function splitDateTime(dateTimeStr) {
        if (!dateTimeStr) return { date: '', time: '' };
        var dt = new Date(dateTimeStr);
        return {
            date: new Date(dt.getTime() - dt.getTimezoneOffset() * 60000).toISOString().split('T')[0], 
            time: dt.toTimeString().split(' ')[0].slice(0, 5) 
        };
    }

    document.addEventListener('DOMContentLoaded', function () {
        var von = '");
#nullable restore
#line (402,19)-(402,29) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
              // Writes ViewBag.von, HTML-encoded, into a script string. An empty value makes
              // splitDateTime return empty date and time, so the pickers stay blank.
              Write(ViewBag.von);

#line default
#line hidden
#nullable disable
            WriteLiteral("\';\r\n        var bis = \'");
#nullable restore
#line (403,20)-(403,29) 1 "E:\Startrek\Auflisten\TMS\Views\Kartenterminalhistorie\Index.cshtml"
              // The to value is written the same way. Its split fills bisDate and bisTime before
              // the hidden fields are rebuilt.
              Write(ViewBag.bis);

#line default
#line hidden
#nullable disable
            // updateHiddenFields sets a hidden field only when both date and time exist. For
            // example, 2024-05-01 and 14:05 become 2024-05-01T14:05, while a time with no date
            // gives ''. checkAndSubmitForm syncs the fields first and then reads them, so the
            // check sees the current picker values.
            WriteLiteral(@"';

        var vonSplit = splitDateTime(von);
        var bisSplit = splitDateTime(bis);

        document.getElementById('vonDate').value = vonSplit.date;
        document.getElementById('vonTime').value = vonSplit.time;
        document.getElementById('bisDate').value = bisSplit.date;
        document.getElementById('bisTime').value = bisSplit.time;

        updateHiddenFields();
    });

    function updateHiddenFields() {
        var vonDate = document.getElementById('vonDate').value;
        var vonTime = document.getElementById('vonTime').value;
        var bisDate = document.getElementById('bisDate').value;
        var bisTime = document.getElementById('bisTime').value;

        document.getElementById('von').value = vonDate && vonTime ? `${vonDate}T${vonTime}` : '';
        document.getElementById('bis').value = bisDate && bisTime ? `${bisDate}T${bisTime}` : '';
    }

    function checkAndSubmitForm() {
        updateHiddenFields();

        var vonValue = document.getEleme");
            // When both ends are set and from is after to, the script shows the warning and
            // returns without submitting. If either end is empty, the comparison is skipped and
            // the form is posted.
            WriteLiteral(@"ntById('von').value;
        var bisValue = document.getElementById('bis').value;
        var warningText = document.getElementById('dateWarning');

        if (warningText) {
            warningText.style.display = 'none';
            warningText.textContent = '';
        }

        if (vonValue && bisValue) {
            var vonDate = new Date(vonValue);
            var bisDate = new Date(bisValue);
            if (vonDate > bisDate) {
                if (warningText) {
                    warningText.style.display = 'block';
                    warningText.textContent = ""'Von' darf nicht nach 'Bis' sein."";
                }
                return;
            }
        }
        document.getElementById('historyFilterForm').submit();
    }

    function uncheckliveModus() {
        var checkbox = document.getElementById('liveModusCheckbox');
        checkbox.checked = false;
        sessionStorage.setItem('liveModusChecked', 'false');
        checkAndSubmitForm();
    }

    fu");
            // resetDateTimeInputs saves the checkbox state as the string 'true' or 'false', and
            // the restore handler reads back that same string. The change listeners keep the
            // hidden fields in step even before a picker loses focus.
            WriteLiteral(@"nction resetDateTimeInputs() {
        var checkbox = document.getElementById('liveModusCheckbox');
        sessionStorage.setItem('liveModusChecked', checkbox.checked.toString());
    }

    document.getElementById('vonDate').addEventListener('change', updateHiddenFields);
    document.getElementById('vonTime').addEventListener('change', updateHiddenFields);
    document.getElementById('bisDate').addEventListener('change', updateHiddenFields);
    document.getElementById('bisTime').addEventListener('change', updateHiddenFields);


</script>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The properties marked RazorInject are set by the page activator after construction and
        /// before ExecuteAsync runs. Until then their default! values are null.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::BRIRENEX.Konnektor.Branding.OemLogoStyle LogoStyle { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::BRIRENEX.Konnektor.Branding.RequestBranding Branding { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html is the typed helper that ExecuteAsync uses for the dropdowns, DisplayNameFor and
        /// DisplayFor. It is typed to the same model sequence as the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<IEnumerable<TerminalManagementsystem.Models.Kartenterminalhistorie>> Html { get; private set; } = default!;
        /// <summary>
        /// Created with the page and used by every RunAsync call. It processes the tag helpers
        /// registered in the current execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
