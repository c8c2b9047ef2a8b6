/*
 * Renders a log-viewer page for a sequence of Logging records: a filter form with dropdowns,
 * hidden paging and sort fields and an optional export button, followed by a table of the records
 * and the client script that drives quick search, sorting, copying and the pinned header.
 * ExecuteAsync writes markup and values in document order, but the form's body is passed as a
 * delegate to the tag-helper scope and only runs when the form tag helper's content is produced.
 * Sort state round-trips through the server: ViewBag values are echoed into hidden inputs and
 * header classes, the header click script rewrites those inputs and resubmits the form, and the
 * next response echoes them again. The ViewBag members read here are Count, Loglevel, Type, Log,
 * pageSize, pNumber, sortedColumn, sortedSequence and Message.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    /// <summary>
    /// Razor uses this identifier to match the class to the view path when the Logging Index view
    /// is requested.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Logging/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Logging_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<IEnumerable<BRIRENEX.Konnektor.Models.Logging>>
    {
        /// <summary>
        /// Holds the context of the tag-helper element being built. Begin replaces it with the
        /// inner element's context and End restores the outer one, so its value depends on nesting
        /// depth.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and wired to StartTagHelperWritingScope and
        /// EndTagHelperWritingScope. A tag helper's body therefore writes into a buffer that
        /// becomes its child content instead of going straight to the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Each field receives a new instance from CreateTagHelper each time its element is
        /// rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormActionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormActionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Markup is written in order. The async lambdas handed to Begin are not run at that point;
        /// they run when SetOutputContentAsync asks for the element's child content, which happens
        /// after RunAsync.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Stores the page title in ViewData under the key Title, where other views rendering
            // this request can read it.
            ViewData["Title"] = "Fehler-Logs";
            WriteLiteral("\r\n<div class=\"menu w-100\">\r\n    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ac4bda1771d916b8d3e447112bfdb5f9955b4202e8d3592a2298f21decce7b655584", async() => {
                WriteLiteral("\r\n        <div class=\"row align-items-end\">\r\n            <div class=\"col-6\">\r\n                <h1 class=\"titel\">\r\n                    <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1em\" height=\"1em\" fill=\"currentColor\" class=\"bi bi-file-text\" viewBox=\"0 0 16 16\">\r\n                        <path d=\"M5 4a.5.5 0 0 0 0 1h6a.5.5 0 0 0 0-1zm-.5 2.5A.5.5 0 0 1 5 6h6a.5.5 0 0 1 0 1H5a.5.5 0 0 1-.5-.5M5 8a.5.5 0 0 0 0 1h6a.5.5 0 0 0 0-1zm0 2a.5.5 0 0 0 0 1h3a.5.5 0 0 0 0-1z\" />\r\n                        <path d=\"M2 2a2 2 0 0 1 2-2h8a2 2 0 0 1 2 2v12a2 2 0 0 1-2 2H4a2 2 0 0 1-2-2zm10-1H4a1 1 0 0 0-1 1v12a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1\" />\r\n                    </svg>\r\n                    Systemlog [");
                // Shows the rows on this page against the total from ViewBag.Count. For example,
                // 50 rendered records out of 1200 give "[50/1200]".
                Write(Model.Count());
                WriteLiteral("/");
                Write(ViewBag.Count);
                WriteLiteral("]\r\n                </h1>\r\n            </div>\r\n            <div class=\"col-6 align-self-start\">\r\n                <div class=\"pin pin-fixed float-end\" title=\"Header fixieren oder lösen beim Scrollen\"><i class=\"fa fa-link\"></i></div>\r\n            </div>\r\n            <div class=\"col-2\">\r\n                <input type=\"text\" id=\"Filter\" name=\"Filter\" class=\"form-control shadow\" placeholder=\"Schnellsuche\" />\r\n            </div>\r\n            <div class=\"col-2\">\r\n                <label>Loglevel</label>\r\n                ");
                // ViewBag.Loglevel is dynamic, so the overload is chosen at runtime and the value
                // must be a list of select items. The option label adds a first option with an
                // empty value, so choosing it submits an empty Loglevel. The onchange handler
                // submits the enclosing form immediately.
                Write(Html.DropDownList("Loglevel", ViewBag.Loglevel, "Alle Fehler",
                    new { @class = "form-control shadow", onchange = "this.form.submit()" }));
                WriteLiteral("\r\n            </div>\r\n            <div class=\"col-3\">\r\n                <label>Typ</label>\r\n                ");
                // Same pattern as the Loglevel list: the "Alle" label yields an empty-value first
                // option for Type.
                Write(Html.DropDownList("Type", ViewBag.Type, "Alle",
                    new { @class = "form-control shadow", onchange = "this.form.submit()" }));
                WriteLiteral("\r\n            </div>\r\n            <div class=\"col-3\">\r\n                <label>Logdatei</label>\r\n                ");
                // A null option label adds no empty option, so whenever ViewBag.Log has items, one
                // log file is always submitted.
                Write(Html.DropDownList("Log", ViewBag.Log, null,
                    new { @class = "form-control shadow", onchange = "this.form.submit()" }));
                WriteLiteral("\r\n            </div>\r\n            <div class=\"col-2\">\r\n                <input type=\"button\" class=\"btn btn-sm btn-outline-dark w-100 shadow\" onclick=\"location.reload()\" value=\"Log neu laden\" />\r\n");
                // The export button is rendered only when the current page has at least one
                // record.
                if (Model.Count() > 0)
                {
                    WriteLiteral("                    ");
                    // The button's body delegate writes only the icon and label. Its attributes
                    // and formaction come from the tag helper set up below.
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("button", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ac4bda1771d916b8d3e447112bfdb5f9955b4202e8d3592a2298f21decce7b659409", async() => {
                        WriteLiteral("\r\n                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-filetype-txt\" viewBox=\"0 0 16 16\">\r\n                            <path fill-rule=\"evenodd\" d=\"M14 4.5V14a2 2 0 0 1-2 2h-2v-1h2a1 1 0 0 0 1-1V4.5h-2A1.5 1.5 0 0 1 9.5 3V1H4a1 1 0 0 0-1 1v9H2V2a2 2 0 0 1 2-2h5.5L14 4.5ZM1.928 15.849v-3.337h1.136v-.662H0v.662h1.134v3.337h.794Zm4.689-3.999h-.894L4.9 13.289h-.035l-.832-1.439h-.932l1.228 1.983-1.24 2.016h.862l.853-1.415h.035l.85 1.415h.907l-1.253-1.992 1.274-2.007Zm1.93.662v3.337h-.794v-3.337H6.619v-.662h3.064v.662H8.546Z\" />\r\n                        </svg>\r\n                        Log exportieren\r\n                    ");
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_TagHelpers_FormActionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormActionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormActionTagHelper);
                    __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
                    // With asp-action set to ExportLog, the FormActionTagHelper emits a formaction
                    // URL for that action. The submit button then posts the same form, including
                    // the current filter and hidden fields, to the export action.
                    __Microsoft_AspNetCore_Mvc_TagHelpers_FormActionTagHelper.Action = (string)__tagHelperAttribute_1.Value;
                    __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
                    __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                    // If no tag helper has supplied content, this runs the body delegate to fill
                    // the output.
                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                    {
                        await __tagHelperExecutionContext.SetOutputContentAsync();
                    }
                    Write(__tagHelperExecutionContext.Output);
                    // Restores the form's context. Without it, the Write at the end of the form
                    // block would emit the button's output a second time instead of the form's.
                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                    WriteLiteral("\r\n");
                }

                WriteLiteral(@"            </div>
        </div>
        <div class=""col-1""></div>
        <input type=""hidden"" id=""pageSize"" name=""pageSize""");
                // Echoes the page size into a hidden field so that the next submit keeps it. When
                // the single value is null, the whole value attribute is left out rather than
                // written empty.
                BeginWriteAttribute("value"
                            , " value=\""
                            , 3227
                            , "\""
                            , 3252
                            , 1
                );
                WriteAttributeValue("", 3235, ViewBag.pageSize, 3235, 17, false);
                EndWriteAttribute();
                WriteLiteral(@" />
        <input type=""hidden"" id=""pageNumber"" name=""pageNumber""");
                BeginWriteAttribute("value"
                            , " value=\""
                            , 3320
                            , "\""
                            , 3344
                            , 1
                );
                // The pNumber ViewBag entry feeds the field named pageNumber.
                WriteAttributeValue("", 3328, ViewBag.pNumber, 3328, 16, false);
                EndWriteAttribute();
                WriteLiteral(@" />
        <input type=""hidden"" id=""sortedColumn"" name=""sortedColumn""");
                // sortedColumn and sortedSequence are overwritten by the header click script just
                // before it submits the form. They are also sent unchanged when a dropdown or the
                // export button submits.
                BeginWriteAttribute("value"
                            , " value=\""
                            , 3416
                            , "\""
                            , 3445
                            , 1
                );
                WriteAttributeValue("", 3424, ViewBag.sortedColumn, 3424, 21, false);
                EndWriteAttribute();
                WriteLiteral(@" />
        <input type=""hidden"" id=""sortedSequence"" name=""sortedSequence""");
                BeginWriteAttribute("value"
                            , " value=\""
                            , 3521
                            , "\""
                            , 3552
                            , 1
                );
                WriteAttributeValue("", 3529, ViewBag.sortedSequence, 3529, 23, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    ");
            }
            );
            // The class attribute "form" added below is the selector the sort script uses in
            // $('.form').submit(), so changing it breaks header sorting.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            // Writes any pending end-of-form content that other helpers queued in the form context
            // before the closing tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // The form's body delegate, including the nested button scope, runs inside RunAsync or
            // SetOutputContentAsync below.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
            // Html.Raw writes the message without encoding, so any markup it contains is rendered
            // as HTML inside the alert.
            if (@ViewBag.Message != null)
            {
                WriteLiteral("        <div class=\"alert alert-success d-flex alert-dismissible fade show mt-2\" role=\"alert\">\r\n            <svg class=\"bi flex-shrink-0 me-2\" width=\"24\" height=\"24\" role=\"img\" aria-label=\"Success:\"><use xlink:href=\"#check-circle-fill\" /></svg>\r\n            ");
                Write(Html.Raw(ViewBag.Message));
                WriteLiteral("\r\n            <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button>\r\n        </div>\r\n");
            }

            WriteLiteral(@"    <hr />
</div>
<table class=""table table-bordered w-100"">
    <thead class=""table-header table-sticky-header align-middle"">
        <tr>
            <th");
            // Every sortable header gets ViewBag.sortedSequence as an extra class, not only the
            // sorted one. The click script relies on this: each header already carries sorted-asc
            // or sorted-desc, and toggling flips it. A null sequence is simply omitted from the
            // class list.
            BeginWriteAttribute("class", " class=\"", 4188, "\"", 4251, 4);
            WriteAttributeValue("", 4196, "sortcol", 4196, 7, true);
            WriteAttributeValue(" ", 4203, "nothideable", 4204, 12, true);
            WriteAttributeValue(" ", 4215, "text-nowrap", 4216, 12, true);
            WriteAttributeValue(" ", 4227, ViewBag.sortedSequence, 4228, 23, false);

            EndWriteAttribute();
            WriteLiteral(" data-col=\"LfdNr\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.LfdNr));
            WriteLiteral("\r\n");
            // Only the column named by sortedColumn shows an arrow: character 9660 when the
            // sequence is exactly "sorted-desc", and character 9650 for any other value, including
            // null. The click script strips these same two code points from every header's text.
            if (@ViewBag.sortedColumn == "LfdNr")
            {
                if (@ViewBag.sortedSequence == "sorted-desc")
                {
                    WriteLiteral("                        <span>&#9660;</span>\r\n");
                }
                else
                {
                    WriteLiteral("                        <span>&#9650;</span>\r\n");
                }
            }
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 4735, "\"", 4810, 5);
            WriteAttributeValue("", 4743, "sortcol", 4743, 7, true);
            WriteAttributeValue(" ", 4750, "text-center", 4751, 12, true);
            WriteAttributeValue(" ", 4762, "nothideable", 4763, 12, true);
            WriteAttributeValue(" ", 4774, "text-nowrap", 4775, 12, true);
            WriteAttributeValue(" ", 4786, ViewBag.sortedSequence, 4787, 23, false);

            EndWriteAttribute();
            WriteLiteral(" data-col=\"Timestamp\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Timestamp));
            WriteLiteral("\r\n");
            if (@ViewBag.sortedColumn == "Timestamp")
            {
                if (@ViewBag.sortedSequence == "sorted-desc")
                {
                    WriteLiteral("                        <span>&#9660;</span>\r\n");
                }
                else
                {
                    WriteLiteral("                        <span>&#9650;</span>\r\n");
                }
            }
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 5306, "\"", 5381, 5);
            WriteAttributeValue("", 5314, "sortcol", 5314, 7, true);
            WriteAttributeValue(" ", 5321, "text-center", 5322, 12, true);
            WriteAttributeValue(" ", 5333, "nothideable", 5334, 12, true);
            WriteAttributeValue(" ", 5345, "text-nowrap", 5346, 12, true);
            WriteAttributeValue(" ", 5357, ViewBag.sortedSequence, 5358, 23, false);

            EndWriteAttribute();
            WriteLiteral(" data-col=\"Loglevel\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Loglevel));
            WriteLiteral("\r\n");
            if (@ViewBag.sortedColumn == "Loglevel")
            {
                if (@ViewBag.sortedSequence == "sorted-desc")
                {
                    WriteLiteral("                        <span>&#9660;</span>\r\n");
                }
                else
                {
                    WriteLiteral("                        <span>&#9650;</span>\r\n");
                }
            }
            WriteLiteral("            </th>\r\n            <th");
            BeginWriteAttribute("class", " class=\"", 5874, "\"", 5949, 5);
            WriteAttributeValue("", 5882, "sortcol", 5882, 7, true);
            WriteAttributeValue(" ", 5889, "text-center", 5890, 12, true);
            WriteAttributeValue(" ", 5901, "nothideable", 5902, 12, true);
            WriteAttributeValue(" ", 5913, "text-nowrap", 5914, 12, true);
            WriteAttributeValue(" ", 5925, ViewBag.sortedSequence, 5926, 23, false);

            EndWriteAttribute();
            WriteLiteral(" data-col=\"Type\">\r\n                ");
            Write(Html.DisplayNameFor(model => model.Type));
            WriteLiteral("\r\n");
            if (@ViewBag.sortedColumn == "Type")
            {
                if (@ViewBag.sortedSequence == "sorted-desc")
                {
                    WriteLiteral("                        <span>&#9660;</span>\r\n");
                }
                else
                {
                    WriteLiteral("                        <span>&#9650;</span>\r\n");
                }
            }
            // Message has no sortcol class or data-col, so clicking it does not sort. The empty
            // trailing cell keeps the header aligned with the copy-button column in each row.
            WriteLiteral("            </th>\r\n            <th>\r\n                ");
            Write(Html.DisplayNameFor(model => model.Message));
            WriteLiteral(@"
            </th>
            <td></td>
        </tr>
    </thead>
    <tbody class=""markable"">
");
            // Each row emits its cells in the same order as the headers, plus a final cell whose
            // copy button is excluded from the quick search.
            foreach (var log in Model)
            {
                WriteLiteral(@"            <tr>
                <td>
                    ");
                // DisplayFor encodes each value, so the quick search sees entities such as &amp;
                // in the cell HTML.
                Write(Html.DisplayFor(modelItem => log.LfdNr));
                WriteLiteral(@"
                </td>
                <td class=""text-nowrap text-center"">
                    ");
                // The timestamp text comes from DisplayFor, so its format follows the display
                // metadata and culture, not a fixed pattern in this view.
                Write(Html.DisplayFor(modelItem => log.Timestamp));
                WriteLiteral("\r\n                </td>\r\n                <td class=\"text-center\">\r\n                    ");
                Write(Html.DisplayFor(modelItem => log.Loglevel));
                WriteLiteral("\r\n                </td>\r\n                <td class=\"text-center\">\r\n                    ");
                Write(Html.DisplayFor(modelItem => log.Type));
                WriteLiteral("\r\n                </td>\r\n                <td>\r\n                    ");
                Write(Html.DisplayFor(modelItem => log.Message));
                WriteLiteral(@"
                </td>
                <td class=""text-center"">
                    <button class=""btn ms-1 copy"" data-log=""");
                // Write HTML-encodes the message, so quotes in it cannot end the data-log
                // attribute early. jQuery's data('log') later returns the decoded text for the
                // clipboard.
                Write(log.Message);
                WriteLiteral(@""" title=""Nachricht kopieren"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.0em"" height=""1.0em"" fill=""currentColor"" class=""bi bi-copy"" viewBox=""0 0 16 16"">
                            <path fill-rule=""evenodd"" d=""M4 2a2 2 0 0 1 2-2h8a2 2 0 0 1 2 2v8a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2zm2-1a1 1 0 0 0-1 1v8a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1zM2 5a1 1 0 0 0-1 1v8a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1v-1h1v1a2 2 0 0 1-2 2H2a2 2 0 0 1-2-2V6a2 2 0 0 1 2-2h1v1z"" />
                        </svg>
                    </button>
                </td>
            </tr>
");
            }

            // Quick search upper-cases the input and turns line breaks into spaces. In each row it
            // tests the innerHTML of every cell except the copy cell, bolds the cells that match
            // and hides rows with no match. With an empty filter, indexOf returns 0 for every
            // cell, so all rows are shown and no cell is bold. Pressing Enter in the box is
            // cancelled so it cannot submit the form. For sorting, the other headers lose both
            // classes and the clicked one toggles: a header holding sorted-desc becomes
            // sorted-asc, and one holding neither gains both and counts as ascending. The pin mode
            // shifts the menu with both scroll offsets and places the sticky header below the
            // menu's height, or only horizontally with the header at top 0.
            WriteLiteral(@"    </tbody>
</table>

<script>
    // ======Toggle between fixed and not fixed header==================
    //In Case of container-fluid
    $(document).ready(function() {
        function initFixedMenu() {
            if (getFixedMenuStatus() == 'true') {
                $('.menu').css('transform', 'translate(' + $(window).scrollLeft() + 'px, ' + $(window).scrollTop() + 'px)');
                $('.table-header').css('top', $('.menu').height() + 'px');
            } else {
                $('.menu').css('transform', 'translateX(' + $(window).scrollLeft() + 'px)');
                $('.table-header').css('top', '0px');
            }
        }

        initFixedMenu();

        $('.alert .btn-close').on('click', function() {
            setTimeout(function() {
                initFixedMenu();
            }, 500);
        })

        //Festes Menu
        $(window).scroll(function() {
            if (getFixedMenuStatus() == 'true') {
                $('.menu').css('transform', 'translate(' + $(this).scrollLeft() + 'px, ' + $(this).scrollTop() + 'px)');
            }
            else {
                $('.menu').css('transform', 'translateX(' + $(this).scrollLeft() + 'px)');
            }
        });

        $('.pin').click(function() {
            if (getFixedMenuStatus() == 'true') {
                setFixedMenuStatus('false');
                $('.menu').css('transform', 'translateX(' + $(window).scrollLeft() + 'px)');
                $('.table-header').css('top', '0px');
            } else {
                setFixedMenuStatus('true');
                $('.menu').css('transform', 'translate(' + $(window).scrollLeft() + 'px, ' + $(window).scrollTop() + 'px)');
                $('.table-header').css('top', $('.menu').height() + 'px');
            }
        });
    })
    // =================================================================

    //Schnellsuche
    $('#Filter').on('keydown', function (e) {
        if (event.key === 'Enter') {
          event.preventDefault(); // Verhindert das Standardverhalten (z. B. Formular-Submit)
        }
    });
    
    $('#Filter').on('input', function (e) {
        // Declare variables
        var filter = $(this).val().toUpperCase();
        filter = filter.replace(/[\r\n]+/g, "" "");
        var tb = $('tbody').find('tr');
        var c = 0;
        // Loop through all table rows, and hide those who don't match the search query
        $.each(tb, function() {
            var tbi = $(this);
            var td = tbi.find('td').not(':has(.copy)');
            $.each(td, function() {
                var tdi = $(this);
                if (tdi.html().toUpperCase().indexOf(filter) > -1) {
                    found = true;
                    if (filter.length > 0) {
                        tdi.addClass('fw-bold');
                    }
                    else {
                        tdi.removeClass('fw-bold');
                    }
                }
                else {
                    tdi.removeClass('fw-bold');
                }
            });
            if (found) {
                tbi.show();
                found = false;
                c += tbi.length;
            } else {
                tbi.hide();
            }
        });
    });

    //Tabelle kann durch Click auf den Header sortiert werden
    function getDate(datestr) {
        var date = '';
        var dateno;
        datestr = datestr.trim();

        if (datestr.length > 8) {
            if (datestr.substring(2, 3) == '.' && datestr.substring(5, 6) == '.') {
                var dd = datestr.substring(0, 2);
                var mm = datestr.substring(3, 5);
                date = mm + '/' + dd + '/' + datestr.substring(6);
                dateno = Date.parse(date).toString();
                if (!isNaN(dateno)) return dateno;
            }
        }

        return datestr;
    }

    $('.sortcol').not('.hide').click(function() {
        // Remove the sort classes for all the column, but not the first
        $('.sortcol').not($(this)).removeClass(""sorted-asc sorted-desc"");

        $('.sortcol').each(function() {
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

    $('table tbody tr .copy').on('click', function() {
        var txt = $(this).data('log');
        $('table tbody tr .copy').each(function() {
            if ($(this).hasClass('text-secondary')) $(this).removeClass('text-secondary');
        })
        $(this).addClass('text-secondary');
        navigator.clipboard.writeText(txt);
    })
</script>
");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected properties are set by the view activator before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public BRIRENEX.Konnektor.Branding.OemLogoStyle LogoStyle { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public BRIRENEX.Konnektor.Branding.RequestBranding Branding { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to the enumerable model, so DisplayNameFor(model =&gt; model.LfdNr) resolves the
        /// display name from the element type's metadata even when the list is empty.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<IEnumerable<BRIRENEX.Konnektor.Models.Logging>> Html { get; private set; }
        /// <summary>
        /// One runner per page instance executes the tag helpers of each element in turn.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", new global::Microsoft.AspNetCore.Html.HtmlString("submit"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The ExportLog value is also copied into the FormActionTagHelper's Action property, and
        /// it is this property that drives the generated formaction.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-action", "ExportLog", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("btn btn-sm btn-outline-dark w-100 shadow mt-2"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Marks the rendered form with class "form", the selector the header click script submits.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("form"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
