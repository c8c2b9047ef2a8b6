#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Infrastructure;
#nullable restore
#line 2 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
using System.Linq;

#line default
#line hidden
#nullable disable
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
using TerminalManagementsystem.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
using System.Text.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
using BRIRENEX.Konnektor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
using BRIRENEX.Konnektor.Branding;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Konfiguration/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Konfiguration_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<KonfigurationView>
    #nullable disable
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
#pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 8 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
  
    ViewData["Title"] = "Skript";


#line default
#line hidden
#nullable disable
            WriteLiteral(@"<style media=""screen"">
    body {
        overflow: hidden;
    }

    #scripts {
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
        flex: 3;
    }

    #standardscript {
        overflow-y: auto;
        overflow-x: hidden;
        height: 100%;
    }

    #standardscript .brick-header {
        padding: 10px;
    }

    #standardscript .brick {
        margin-top: 5px;
        margin-bottom: 5px;
    }

    #myscript {
        overflow-y: auto;
        overflow-x: hidden;
        height: 100%;
    }

    .script-header {
        margin-bottom: 10px;        
    }

    #standardscript .brick-body, #standardscript .brickcompatibility, #standardscript .brickcopy, #standardscript .brickdelete {
        display: none;
    }


    #standardscript .");
            WriteLiteral(@"brick-header {
        text-align: center;
    }

    #placeholder {
        /* border: solid 0.3em ivory;*/
        border: none;
        border-radius: 12px;
        background-color: var(--colorGray50);
        margin: 10px;
        box-shadow: 0 4px 8px 0 rgba(0, 0, 0, 0.2), 0 6px 20px 0 rgba(0, 0, 0, 0.19);
    }

    #standardscript #placeholder {
        margin-top: 5px;
        margin-bottom: 5px;
    }
</style>
<div class=""menu"">
    <div class=""row align-items-end"">
        <div class=""col-9"">
            <h1 class=""titel"">
                <svg xmlns=""http://www.w3.org/2000/svg"" width=""1em"" height=""1em"" fill=""currentColor"" class=""bi bi-bricks"" viewBox=""0 0 16 16"">
                    <path d=""M0 .5A.5.5 0 0 1 .5 0h15a.5.5 0 0 1 .5.5v3a.5.5 0 0 1-.5.5H14v2h1.5a.5.5 0 0 1 .5.5v3a.5.5 0 0 1-.5.5H14v2h1.5a.5.5 0 0 1 .5.5v3a.5.5 0 0 1-.5.5H.5a.5.5 0 0 1-.5-.5v-3a.5.5 0 0 1 .5-.5H2v-2H.5a.5.5 0 0 1-.5-.5v-3A.5.5 0 0 1 .5 6H2V4H.5a.5.5 0 0 1-.5-.5zM3 4v2h4");
            WriteLiteral(@".5V4zm5.5 0v2H13V4zM3 10v2h4.5v-2zm5.5 0v2H13v-2zM1 1v2h3.5V1zm4.5 0v2h5V1zm6 0v2H15V1zM1 7v2h3.5V7zm4.5 0v2h5V7zm6 0v2H15V7zM1 13v2h3.5v-2zm4.5 0v2h5v-2zm6 0v2H15v-2z"" />
                </svg>
                Skript 
            </h1>
        </div>
        <div class=""col-3 align-self-start text-end"">
            <button class=""help btn btn-sm btn-outline-dark shadow mt-2 me-3"" type=""button"" data-bs-toggle=""collapse"" data-bs-target=""#Hilfe"" aria-expanded=""false"" aria-controls=""collapseExample"">
                Hilfe
            </button>
            <div class=""pin pin-fixed float-end"" title=""Header fixieren oder lösen beim Scrollen""><i class=""fa fa-link""></i></div>
        </div>
    </div>
    <hr />
</div>
<div id=""scripts"">
    <div class=""col1"">
        <div class=""script-header"">
            <div class=""row align-items-center"">
                <div class=""col-12 text-center"">
                    <h4 class=""mb-3"">Verfügbare Skript-Bausteine</h4>
                </div>
                <div class=""col-3 text-end"">Kompatibilität: </div>
                <div class=""col-4 text-end"">
                    <div class=""form-switch"">
                        <input type=""checkbox"" class=""form-check-input showCHRY"" checked>
                        <label>CHRY</label>
                    </div>
                </div>
                <div class=""col-4 text-end"">
                    <div class=""form-switch"">
                        <input type=""checkbox"" class=""form-check-input showORGA"" checked>
                        <label>ORGA</label>
                    </div>
                </div>
                <div class=""col-1""></div>
                <div class=""col-3 text-end mt-2"">
                    <label>Schnellfilter:</label>
                </div>
                <div class=""col-8 mt-2"">
                    <input type=""text"" id=""filter"" name=""filter"" class=""form-control shadow""");
            BeginWriteAttribute("value", " value=\"", 4113, "\"", 4121, 0);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Schnellfilter...\" autocomplete=\"off\" />\r\n                </div>\r\n                <div class=\"col-1\"></div>\r\n            </div>\r\n        </div>\r\n        <div id=\"standardscript\">\r\n");
            WriteLiteral("            ");
#nullable restore
#line 117 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
       Write(await Component.InvokeAsync("ShowScript", Model.StandardBricks));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
    </div>
    <div class=""col2"">
        <div class=""script-header"">
            <div class=""row align-items-center"">
                <div class=""col-2 text-start"">
                    <h4 class=""ms-3 mb-3 brick-title"">Mein Skript</h4>
                </div>
                <div class=""col-4"">
                    <button type=""button"" class=""statusButton btn btn-sm btn-outline-dark shadow"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.2em"" height=""1.2em"" fill=""currentColor"" class=""bi bi-arrows-expand"" viewBox=""0 0 16 16"">
                            <path fill-rule=""evenodd"" d=""M1 8a.5.5 0 0 1 .5-.5h13a.5.5 0 0 1 0 1h-13A.5.5 0 0 1 1 8M7.646.146a.5.5 0 0 1 .708 0l2 2a.5.5 0 0 1-.708.708L8.5 1.707V5.5a.5.5 0 0 1-1 0V1.707L6.354 2.854a.5.5 0 1 1-.708-.708zM8 10a.5.5 0 0 1 .5.5v3.793l1.146-1.147a.5.5 0 0 1 .708.708l-2 2a.5.5 0 0 1-.708 0l-2-2a.5.5 0 0 1 .708-.708L7.5 14.293V10.5A.5.5 0 0 1 8 10""");
            WriteLiteral(" />\r\n                        </svg>\r\n                        Status\r\n                    </button>\r\n                    <button type=\"button\" class=\"copyButton btn btn-sm btn-outline-dark shadow ms-2\" title=\"Skript kopieren\">\r\n                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-copy\" viewBox=\"0 0 16 16\">\r\n                            <path fill-rule=\"evenodd\" d=\"M4 2a2 2 0 0 1 2-2h8a2 2 0 0 1 2 2v8a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2zm2-1a1 1 0 0 0-1 1v8a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1V2a1 1 0 0 0-1-1zM2 5a1 1 0 0 0-1 1v8a1 1 0 0 0 1 1h8a1 1 0 0 0 1-1v-1h1v1a2 2 0 0 1-2 2H2a2 2 0 0 1-2-2V6a2 2 0 0 1 2-2h1v1z\" />\r\n                        </svg>\r\n                    </button>\r\n                    <button type=\"button\" class=\"pasteButton btn btn-sm btn-outline-dark shadow\" title=\"Skript einfügen\" style=\"display:none\">\r\n                        <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.4em\" height=\"1.4em\" fill=\"currentColor\" class=\"bi bi-box-arrow-in-down\" viewBox=\"0 0 16 16\">\r\n                     ");
            WriteLiteral(@"       <path fill-rule=""evenodd"" d=""M3.5 6a.5.5 0 0 0-.5.5v8a.5.5 0 0 0 .5.5h9a.5.5 0 0 0 .5-.5v-8a.5.5 0 0 0-.5-.5h-2a.5.5 0 0 1 0-1h2A1.5 1.5 0 0 1 14 6.5v8a1.5 1.5 0 0 1-1.5 1.5h-9A1.5 1.5 0 0 1 2 14.5v-8A1.5 1.5 0 0 1 3.5 5h2a.5.5 0 0 1 0 1z"" />
                            <path fill-rule=""evenodd"" d=""M7.646 11.854a.5.5 0 0 0 .708 0l3-3a.5.5 0 0 0-.708-.708L8.5 10.293V1.5a.5.5 0 0 0-1 0v8.793L5.354 8.146a.5.5 0 1 0-.708.708z"" />
                        </svg>
                    </button>
                    <button type=""button"" class=""resetButton btn btn-sm btn-outline-dark shadow"" title=""Änderung zurücknehmen"" style=""display:none"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.4em"" height=""1.4em"" fill=""currentColor"" class=""bi bi-arrow-return-left"" viewBox=""0 0 16 16"">
                            <path fill-rule=""evenodd"" d=""M14.5 1.5a.5.5 0 0 1 .5.5v4.8a2.5 2.5 0 0 1-2.5 2.5H2.707l3.347 3.346a.5.5 0 0 1-.708.708l-4.2-4.2a.5.5 0 0 1 0-.708l4-4a.5.5 0 1 1 .708.708L2.707 8.3H12");
            WriteLiteral(@".5A1.5 1.5 0 0 0 14 6.8V2a.5.5 0 0 1 .5-.5"" />
                        </svg>
                    </button>
                    <div class=""pin pin-fixed float-end pinhidden""><i class=""fa fa-link""></i></div>
                </div>
                <div class=""col-2"">
");
#nullable restore
#line 148 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                     if (ViewBag.Berechtigung.Contains("Konfiguration.Delete") && Model.Bricks.Count > 0)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                        <button type=""button"" class=""deleteButton btn btn-sm btn-outline-danger w-100 shadow"">
                            <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.2em"" height=""1.2em"" fill=""currentColor"" class=""bi bi-trash3"" viewBox=""0 0 16 16"">
                                <path d=""M6.5 1h3a.5.5 0 0 1 .5.5v1H6v-1a.5.5 0 0 1 .5-.5M11 2.5v-1A1.5 1.5 0 0 0 9.5 0h-3A1.5 1.5 0 0 0 5 1.5v1H1.5a.5.5 0 0 0 0 1h.538l.853 10.66A2 2 0 0 0 4.885 16h6.23a2 2 0 0 0 1.994-1.84l.853-10.66h.538a.5.5 0 0 0 0-1zm1.958 1-.846 10.58a1 1 0 0 1-.997.92h-6.23a1 1 0 0 1-.997-.92L3.042 3.5zm-7.487 1a.5.5 0 0 1 .528.47l.5 8.5a.5.5 0 0 1-.998.06L5 5.03a.5.5 0 0 1 .47-.53Zm5.058 0a.5.5 0 0 1 .47.53l-.5 8.5a.5.5 0 1 1-.998-.06l.5-8.5a.5.5 0 0 1 .528-.47M8 4.5a.5.5 0 0 1 .5.5v8.5a.5.5 0 0 1-1 0V5a.5.5 0 0 1 .5-.5"" />
                            </svg>
                            Löschen
                        </button>
");
#nullable restore
#line 157 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </div>\r\n                <div class=\"col-2\">\r\n");
#nullable restore
#line 160 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                     if (ViewBag.Berechtigung.Contains("Konfiguration.Change"))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <button type=\"button\" class=\"importButton btn btn-sm btn-outline-dark w-100 shadow\">\r\n                            <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-filetype-json\" viewBox=\"0 0 16 16\">\r\n                                <path fill-rule=\"evenodd\" d=\"M14 4.5V11h-1V4.5h-2A1.5 1.5 0 0 1 9.5 3V1H4a1 1 0 0 0-1 1v9H2V2a2 2 0 0 1 2-2h5.5zM4.151 15.29a1.2 1.2 0 0 1-.111-.449h.764a.58.58 0 0 0 .255.384q.105.073.25.114.142.041.319.041.245 0 .413-.07a.56.56 0 0 0 .255-.193.5.5 0 0 0 .084-.29.39.39 0 0 0-.152-.326q-.152-.12-.463-.193l-.618-.143a1.7 1.7 0 0 1-.539-.214 1 1 0 0 1-.352-.367 1.1 1.1 0 0 1-.123-.524q0-.366.19-.639.192-.272.528-.422.337-.15.777-.149.456 0 .779.152.326.153.5.41.18.255.2.566h-.75a.56.56 0 0 0-.12-.258.6.6 0 0 0-.246-.181.9.9 0 0 0-.37-.068q-.324 0-.512.152a.47.47 0 0 0-.185.384q0 .18.144.3a1 1 0 0 0 .404.175l.621.143q.326.075.566.211a1 1 0 0 1 .375.358");
            WriteLiteral(@"q.135.222.135.56 0 .37-.188.656a1.2 1.2 0 0 1-.539.439q-.351.158-.858.158-.381 0-.665-.09a1.4 1.4 0 0 1-.478-.252 1.1 1.1 0 0 1-.29-.375m-3.104-.033a1.3 1.3 0 0 1-.082-.466h.764a.6.6 0 0 0 .074.27.5.5 0 0 0 .454.246q.285 0 .422-.164.137-.165.137-.466v-2.745h.791v2.725q0 .66-.357 1.005-.355.345-.985.345a1.6 1.6 0 0 1-.568-.094 1.15 1.15 0 0 1-.407-.266 1.1 1.1 0 0 1-.243-.39m9.091-1.585v.522q0 .384-.117.641a.86.86 0 0 1-.322.387.9.9 0 0 1-.47.126.9.9 0 0 1-.47-.126.87.87 0 0 1-.32-.387 1.55 1.55 0 0 1-.117-.641v-.522q0-.386.117-.641a.87.87 0 0 1 .32-.387.87.87 0 0 1 .47-.129q.265 0 .47.129a.86.86 0 0 1 .322.387q.117.255.117.641m.803.519v-.513q0-.565-.205-.973a1.46 1.46 0 0 0-.59-.63q-.38-.22-.916-.22-.534 0-.92.22a1.44 1.44 0 0 0-.589.628q-.205.407-.205.975v.513q0 .562.205.973.205.407.589.626.386.217.92.217.536 0 .917-.217.384-.22.589-.626.204-.41.205-.973m1.29-.935v2.675h-.746v-3.999h.662l1.752 2.66h.032v-2.66h.75v4h-.656l-1.761-2.676z"" />
                            </svg>
                            <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.2em"" height=""1");
            WriteLiteral(@".2em"" fill=""currentColor"" class=""bi bi-box-arrow-in-down"" viewBox=""0 0 16 16"">
                                <path fill-rule=""evenodd"" d=""M3.5 6a.5.5 0 0 0-.5.5v8a.5.5 0 0 0 .5.5h9a.5.5 0 0 0 .5-.5v-8a.5.5 0 0 0-.5-.5h-2a.5.5 0 0 1 0-1h2A1.5 1.5 0 0 1 14 6.5v8a1.5 1.5 0 0 1-1.5 1.5h-9A1.5 1.5 0 0 1 2 14.5v-8A1.5 1.5 0 0 1 3.5 5h2a.5.5 0 0 1 0 1z"" />
                                <path fill-rule=""evenodd"" d=""M7.646 11.854a.5.5 0 0 0 .708 0l3-3a.5.5 0 0 0-.708-.708L8.5 10.293V1.5a.5.5 0 0 0-1 0v8.793L5.354 8.146a.5.5 0 1 0-.708.708z"" />
                            </svg>
                            Importieren
                        </button>
");
#nullable restore
#line 170 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                </div>
                <div class=""col-2 text-end"">
                    <button type=""button"" class=""exportButton btn btn-sm btn-outline-dark w-100 shadow"">
                        <svg xmlns=""http://www.w3.org/2000/svg"" width=""1.2em"" height=""1.2em"" fill=""currentColor"" class=""bi bi-filetype-json"" viewBox=""0 0 16 16"">
                            <path fill-rule=""evenodd"" d=""M14 4.5V11h-1V4.5h-2A1.5 1.5 0 0 1 9.5 3V1H4a1 1 0 0 0-1 1v9H2V2a2 2 0 0 1 2-2h5.5zM4.151 15.29a1.2 1.2 0 0 1-.111-.449h.764a.58.58 0 0 0 .255.384q.105.073.25.114.142.041.319.041.245 0 .413-.07a.56.56 0 0 0 .255-.193.5.5 0 0 0 .084-.29.39.39 0 0 0-.152-.326q-.152-.12-.463-.193l-.618-.143a1.7 1.7 0 0 1-.539-.214 1 1 0 0 1-.352-.367 1.1 1.1 0 0 1-.123-.524q0-.366.19-.639.192-.272.528-.422.337-.15.777-.149.456 0 .779.152.326.153.5.41.18.255.2.566h-.75a.56.56 0 0 0-.12-.258.6.6 0 0 0-.246-.181.9.9 0 0 0-.37-.068q-.324 0-.512.152a.47.47 0 0 0-.185.384q0 .18.144.3a1 1 0 0 0 .404.175l.621.143q.326.075.566.211a1 1 0 0 1 .375.358q.1");
            WriteLiteral(@"35.222.135.56 0 .37-.188.656a1.2 1.2 0 0 1-.539.439q-.351.158-.858.158-.381 0-.665-.09a1.4 1.4 0 0 1-.478-.252 1.1 1.1 0 0 1-.29-.375m-3.104-.033a1.3 1.3 0 0 1-.082-.466h.764a.6.6 0 0 0 .074.27.5.5 0 0 0 .454.246q.285 0 .422-.164.137-.165.137-.466v-2.745h.791v2.725q0 .66-.357 1.005-.355.345-.985.345a1.6 1.6 0 0 1-.568-.094 1.15 1.15 0 0 1-.407-.266 1.1 1.1 0 0 1-.243-.39m9.091-1.585v.522q0 .384-.117.641a.86.86 0 0 1-.322.387.9.9 0 0 1-.47.126.9.9 0 0 1-.47-.126.87.87 0 0 1-.32-.387 1.55 1.55 0 0 1-.117-.641v-.522q0-.386.117-.641a.87.87 0 0 1 .32-.387.87.87 0 0 1 .47-.129q.265 0 .47.129a.86.86 0 0 1 .322.387q.117.255.117.641m.803.519v-.513q0-.565-.205-.973a1.46 1.46 0 0 0-.59-.63q-.38-.22-.916-.22-.534 0-.92.22a1.44 1.44 0 0 0-.589.628q-.205.407-.205.975v.513q0 .562.205.973.205.407.589.626.386.217.92.217.536 0 .917-.217.384-.22.589-.626.204-.41.205-.973m1.29-.935v2.675h-.746v-3.999h.662l1.752 2.66h.032v-2.66h.75v4h-.656l-1.761-2.676z"" />
                        </svg>
                        <svg xmlns=""h");
            WriteLiteral(@"ttp://www.w3.org/2000/svg"" width=""1.2em"" height=""1.2em"" fill=""currentColor"" class=""bi bi-box-arrow-down"" viewBox=""0 0 16 16"">
                            <path fill-rule=""evenodd"" d=""M3.5 10a.5.5 0 0 1-.5-.5v-8a.5.5 0 0 1 .5-.5h9a.5.5 0 0 1 .5.5v8a.5.5 0 0 1-.5.5h-2a.5.5 0 0 0 0 1h2A1.5 1.5 0 0 0 14 9.5v-8A1.5 1.5 0 0 0 12.5 0h-9A1.5 1.5 0 0 0 2 1.5v8A1.5 1.5 0 0 0 3.5 11h2a.5.5 0 0 0 0-1z"" />
                            <path fill-rule=""evenodd"" d=""M7.646 15.854a.5.5 0 0 0 .708 0l3-3a.5.5 0 0 0-.708-.708L8.5 14.293V5.5a.5.5 0 0 0-1 0v8.793l-2.146-2.147a.5.5 0 0 0-.708.708z"" />
                        </svg>
                        Exportieren
                    </button>
                </div>
                <div class=""col-2 text-end"">
                    <label>Skriptname:</label>
                </div>
                <div class=""col-3"">
                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "07581077a5aa0e6468319b1fe56439017dd54769ae90995e72c3f94ffe858b7820638", async() => {
                WriteLiteral("\r\n                        <div class=\"input-group\">\r\n");
#nullable restore
#line 207 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                             if (!Model.Bricks.Any())
                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                <input type=\"text\" class=\"form-control shadow\" id=\"Skriptname\" name=\"Skriptname\"");
                BeginWriteAttribute("value", " value=\"", 14949, "\"", 14976, 1);
#nullable restore
#line 209 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 14957, ViewBag.Skriptname, 14957, 19, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\r\n");
#nullable restore
#line 210 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                            }
                            else
                            {
                                if (ViewBag.SkriptKT == true)
                                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                <input type=\"text\" class=\"form-control shadow\" id=\"Skriptname\" name=\"Skriptname\"");
                BeginWriteAttribute("value", " value=\"", 15220, "\"", 15247, 1);
#nullable restore
#line 214 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 15228, ViewBag.Skriptname, 15228, 19, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" />\r\n                                <button class=\"btn btn-outline-danger shadow cancelScriptname\">Verwerfen</button>\r\n");
#nullable restore
#line 216 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 219 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                               Write(Html.DropDownList("Skriptname", ViewBag.Skriptname, null, new { @class = "form-select shadow", onchange = "this.form.submit()" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("                                    <button class=\"btn btn-outline-danger shadow newScriptname\">Neu</button>\r\n");
#nullable restore
#line 221 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                                }
                            }

#line default
#line hidden
#nullable disable
                WriteLiteral("                        </div>\r\n                    ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                </div>\r\n                <div class=\"col-2 text-end\">\r\n                    <label>Kartenterminalgruppe:</label>\r\n                </div>\r\n                <div class=\"col-3\">\r\n                    ");
#nullable restore
#line 236 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
               Write(Html.DropDownList("Gruppenname", ViewBag.Gruppenname, "Keine Gruppe", new { @class = "form-select shadow"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div class=\"col-2\"></div>\r\n");
#nullable restore
#line 239 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                 if (Model.LastExecution.HasValue)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <div class=""col-2 text-end mt-2"">
                        <label>Zeitpunkt letzte Ausführung:</label>
                    </div>
                    <div class=""col-3 mt-2"">
                        <input type=""text"" class=""form-control shadow""");
            BeginWriteAttribute("value", " value=\"", 16552, "\"", 16618, 1);
#nullable restore
#line 244 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 16560, Model.LastExecution.Value.ToString("dd.MM.yyyy HH:mm:ss"), 16560, 58, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" disabled />\r\n                    </div>\r\n");
#nullable restore
#line 246 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"col-5\"></div>\r\n");
#nullable restore
#line 249 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                <div class=""col-2 text-end mt-2"">
                    <label>Zeitpunkt nächste Ausführung:</label>
                </div>
                <div class=""col-3 mt-2"">
                    <div class=""row"">
                        <div class=""col-6"">
                            <input type=""date"" id=""NextExecutionDate"" class=""form-control NextExecution shadow""");
            BeginWriteAttribute("value", "\r\n                                   value=\"", 17165, "\"", 17295, 1);
#nullable restore
#line 255 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 17209, !Model.NextExecution.HasValue ? "" : Model.NextExecution.Value.ToString("yyyy-MM-dd"), 17209, 86, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
                        </div>

                        <div class=""col-6"">
                            <input type=""time"" id=""NextExecutionTime"" class=""form-control NextExecution shadow""");
            BeginWriteAttribute("value", "\r\n                                   value=\"", 17491, "\"", 17616, 1);
#nullable restore
#line 260 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 17535, !Model.NextExecution.HasValue ? "" : Model.NextExecution.Value.ToString("HH:mm"), 17535, 81, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n                        </div>\r\n                    </div>\r\n\r\n                    <input class=\"NextExecution\" type=\"hidden\" id=\"NextExecution\" name=\"NextExecution\"");
            BeginWriteAttribute("value", "\r\n                           value=\"", 17786, "\"", 17917, 1);
#nullable restore
#line 264 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 17822, !Model.NextExecution.HasValue ? "" : Model.NextExecution.Value.ToString("yyyy-MM-ddTHH:mm:ss"), 17822, 95, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n                </div>\r\n                <div class=\"col-2 mt-2\">\r\n");
#nullable restore
#line 267 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                     if (ViewBag.Berechtigung.Contains("Konfiguration.Change"))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <button type=\"button\" class=\"submitButton btn btn-sm btn-outline-danger w-100 shadow\">\r\n                            <svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1.2em\" height=\"1.2em\" fill=\"currentColor\" class=\"bi bi-filetype-exe\" viewBox=\"0 0 16 16\">\r\n                                <path fill-rule=\"evenodd\" d=\"M14 4.5V14a2 2 0 0 1-2 2h-1v-1h1a1 1 0 0 0 1-1V4.5h-2A1.5 1.5 0 0 1 9.5 3V1H4a1 1 0 0 0-1 1v9H2V2a2 2 0 0 1 2-2h5.5zM2.575 15.202H.785v-1.073H2.47v-.606H.785v-1.025h1.79v-.648H0v3.999h2.575zM6.31 11.85h-.893l-.823 1.439h-.036l-.832-1.439h-.931l1.227 1.983-1.239 2.016h.861l.853-1.415h.035l.85 1.415h.908l-1.254-1.992zm1.025 3.352h1.79v.647H6.548V11.85h2.576v.648h-1.79v1.025h1.684v.606H7.334v1.073Z\" />\r\n                            </svg>\r\n                            Übernehmen\r\n                        </button>\r\n");
#nullable restore
#line 276 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                </div>
            </div>
        </div>
        <div id=""myscript"">
");
            WriteLiteral("            ");
#nullable restore
#line 280 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
       Write(await Component.InvokeAsync("ShowScript", Model.Bricks));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        </div>
        <div id=""placeholder"" style=""display:none;""></div>
    </div>
</div>

");
#nullable restore
#line 286 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
 if (ViewBag.Berechtigung.Contains("Konfiguration.Change"))
{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <div class=""modal fade"" id=""submitScript"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""submitScriptLabel"" aria-hidden=""true"">
        <div class=""modal-dialog"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""submitScriptLabel"">""Mein Skript"" übernehmen</h5>
                    <img");
            BeginWriteAttribute("src", " src=\"", 19751, "\"", 19771, 1);
#nullable restore
#line 292 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 19757, Branding.Logo, 19757, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
                </div>
                <div class=""modal-body"">
                </div>
                <div class=""modal-footer"">
                    <button type=""button"" class=""Submit btn btn-outline-danger shadow ms-3"">Übernehmen</button>
                    <button type=""button"" class=""Close btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Abbrechen</button>
                </div>
            </div>
        </div>
    </div>
");
#nullable restore
#line 306 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 308 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
 if (ViewBag.Berechtigung.Contains("Konfiguration.Delete"))
{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <div class=""modal fade"" id=""deleteScript"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""deleteScriptLabel"" aria-hidden=""true"">
        <div class=""modal-dialog"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""deleteScriptLabel"">""Mein Skript"" löschen</h5>
                    <img");
            BeginWriteAttribute("src", " src=\"", 20720, "\"", 20740, 1);
#nullable restore
#line 314 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 20726, Branding.Logo, 20726, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
                </div>
                <div class=""modal-body"">
                </div>
                <div class=""modal-footer"">
                    <button type=""button"" class=""Delete btn btn-outline-danger shadow ms-3"">Löschen</button>
                    <button type=""button"" class=""Close btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Abbrechen</button>
                </div>
            </div>
        </div>
    </div>
");
#nullable restore
#line 328 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<div class=""modal fade"" id=""errorAlert"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""errorAlertLabel"" aria-hidden=""true"">
    <div class=""modal-dialog"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h5 class=""modal-title"" id=""errorAlertLabel""></h5>
                <img");
            BeginWriteAttribute("src", " src=\"", 21571, "\"", 21591, 1);
#nullable restore
#line 337 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 21577, Branding.Logo, 21577, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
            </div>
            <div class=""modal-body"">
            </div>
            <div class=""modal-footer"">
                <button type=""button"" class=""Close btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Schließen</button>
            </div>
        </div>
    </div>
</div>

<div class=""modal fade"" id=""help"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""helpLabel"" aria-hidden=""true"">
    <div class=""modal-dialog modal-lg"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <h5 class=""modal-title"" id=""helpLabel"">Hilfe</h5>
                <img");
            BeginWriteAttribute("src", " src=\"", 22243, "\"", 22263, 1);
#nullable restore
#line 349 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 22249, Branding.Logo, 22249, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
            </div>
            <div class=""modal-body"">
                <ol>
                    <li class=""mb-1"">Um das Skript zu erstellen, klicken Sie zunächst auf die Funktion ""Neu"". Das TMS schlägt einen Skriptnamen vor, den Sie ändern können. Ziehen Sie dann jeweils einen Skript-Baustein aus dem Feld der verfügbaren Skripts von links in das ""Mein Skript""-Feld.</li>
                    <li class=""mb-1"">Im Feld ""Mein Skript"" öffnen sich die Skript-Bausteine, um die Editierfelder zu zeigen. Jeder Baustein kann für sich editiert werden.</li>
                    <li class=""mb-1"">Um die Reihenfolge der auszuführenden Skript-Bausteine zu ändern, ziehen Sie den Baustein innerhalb des Feldes zu einer anderen Position.</li>
                    <li class=""mb-1"">Um ein Skript-Baustein wieder aus dem ""Mein Skript""-Feld zu löschen, klicken Sie auf das Kreuz in der rechten oberen Ecke des Bausteins. Alternativ ziehen Sie diesen zum Feld der verfügbaren Skripts.</li>
                    <li class=""mb-1"">Einige Bausteine können unter ""Mein Skript"" durch Anklicken auf das Kopiersymbol auf der rechten oberen Ecke kopiert werden, um den Baustein noch e");
            WriteLiteral(@"inmal auszuführen. Alternativ klicken Sie auf den zu kpierenden Baustein bei gedrückter ctrl-Taste.</li>
                    <li class=""mb-1"">Bei gleichzeitig gedrückter ctrl- und shift-Taste klicken Sie auf einen Baustein, um das Feld komplet zu leeren.</li>
                    <li class=""mb-1"">Skript-Bausteine mit der Angabe ""CHRY"" können für die Kartenterminaltypen CHERRY ST-1506 und mit der Angabe ""ORGA"" für die Kartenterminaltypen ORGA Neo ausgeführt werden. Manche Bausteine können beide Kartenterminaltypen bedienen.</li>
                    <li class=""mb-1"">Wählen Sie die Kartenterminalgruppe aus, für die das Skript ausgeführt werden soll. Alternativ können Sie die Auswahl auch auf ""Keine Gruppe"" belassen.</li>
                    <li class=""mb-1"">Für die nächste Ausführung geben Sie einen Zeitpunkt an. Wird kein Zeitpunkt angegeben, wird das Skript nicht ausgeführt. Das Skript wird auch nicht ausgeführt, wenn Sie ""Keine Gruppe"" in der Gruppenauswahl gewählt haben.</li>
                    <li>Mit ""Übernehmen"" wird das Skript ohne Prüfung abgespeichert. Ist ein Zeitpunkt für die Ausführung angegeb");
            WriteLiteral(@"en, wird das Skript zu diesem Zeitpunkt ausgeführt.</li>
                </ol>
            </div>
            <div class=""modal-footer"">
                <button type=""button"" class=""Close btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Schließen</button>
            </div>
        </div>
    </div>
</div>

");
#nullable restore
#line 369 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
 if (ViewBag.Berechtigung.Contains("Konfiguration.Change"))
{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <div class=""modal fade"" id=""ImportBricks"" data-bs-backdrop=""static"" data-bs-keyboard=""false"" tabindex=""-1"" role=""dialog"" aria-labelledby=""ImportBricksLabel"" aria-hidden=""true"">
        <div class=""modal-dialog modal-xl modal-dialog-scrollable"">
            <div class=""modal-content"">
                <div class=""modal-header"">
                    <h5 class=""modal-title"" id=""ImportBricksLabel"">Skript importieren</h5>
                    <img");
            BeginWriteAttribute("src", " src=\"", 25401, "\"", 25421, 1);
#nullable restore
#line 375 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
WriteAttributeValue("", 25407, Branding.Logo, 25407, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
                </div>
                <div class=""modal-body"">
                    <div class=""row"">
                        <div class=""col-1""></div>
                        <div class=""col-10"">
                            <label class=""btn btn-outline-secondary w-100 bt-2"">
                                <svg xmlns=""http://www.w3.org/2000/svg"" width=""3em"" height=""3em"" fill=""currentColor"" class=""bi bi-box-arrow-in-down"" viewBox=""0 0 16 16"">
                                    <path fill-rule=""evenodd"" d=""M3.5 6a.5.5 0 0 0-.5.5v8a.5.5 0 0 0 .5.5h9a.5.5 0 0 0 .5-.5v-8a.5.5 0 0 0-.5-.5h-2a.5.5 0 0 1 0-1h2A1.5 1.5 0 0 1 14 6.5v8a1.5 1.5 0 0 1-1.5 1.5h-9A1.5 1.5 0 0 1 2 14.5v-8A1.5 1.5 0 0 1 3.5 5h2a.5.5 0 0 1 0 1z"" />
                                    <path fill-rule=""evenodd"" d=""M7.646 11.854a.5.5 0 0 0 .708 0l3-3a.5.5 0 0 0-.708-.708L8.5 10.293V1.5a.5.5 0 0 0-1 0v8.793L5.354 8.146a.5.5 0 1 0-.708.708z"" />
                                </svg>
                                <span class=""impo");
            WriteLiteral(@"rtFileName"">Json-Datei auswählen durch Anklicken oder Hineinziehen...</span>
                                <Input type=""file"" class=""loadImportFile"" style=""display:none"" />
                            </label>
                        </div>
                        <div class=""col-1""></div>
                    </div>
                </div>
                <div class=""modal-footer"">
                    <button class=""btn btn-outline-danger ImportSubmit shadow"">Skript laden</button>
                    <button type=""button"" class=""Close btn btn-outline-dark shadow ms-3"" data-bs-dismiss=""modal"">Abbrechen</button>
                </div>
            </div>
        </div>
    </div>
");
#nullable restore
#line 393 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

<script>
    // ======Toggle between fixed and not fixed header==================
    //nur bei nicht container-fluid
    $(document).ready(function () {
        function changeStickyHeader() {
            if (getFixedMenuStatus() == 'true') {
                $('.pinhidden').hide();
                $('.menu').slideDown(""slow"");
                setTimeout(function () {
                    setScriptheight();
                }, 1000);
            }
            else {
                $('.menu').slideUp(""slow"");
                setTimeout(function () {
                    setScriptheightWithoutHeader();
                    $('.pinhidden').show();
                }, 1000);
            }
        }

        changeStickyHeader();

        $('.pin').click(function () {
            if (getFixedMenuStatus() == 'true') {
                setFixedMenuStatus('false');
            } else {
                setFixedMenuStatus('true');
            }
            changeStickyHeader();
        });
    })
    // ==============");
            WriteLiteral(@"===================================================

    function setScriptheightWithoutHeader() {
        $('#standardscript').css('height', 'calc(100% - ' + $('.col1 .script-header').height() + 'px - 10px)');
        $('#myscript').css('height', 'calc(100% - ' + $('.col2 .script-header').height() + 'px - 10px)');
    }

    function setScriptheight() {
        $('#standardscript').css('height', 'calc(100% - ' + $('.menu').height() + 'px - ' + $('.col1 .script-header').height() + 'px - 10px)');
        $('#myscript').css('height', 'calc(100% - ' + $('.menu').height() + 'px - ' + $('.col2 .script-header').height() + 'px - 10px)');
    }

    setScriptheight();

    function filter() {
        var showCHRY = $('.showCHRY').is(':checked');
        var showORGA = $('.showORGA').is(':checked');
        var input = $('#filter').val().toLowerCase();
        
        $('#standardscript .brick').each(function () {
            var filterthis = false;
            var thisbrick = $(this);
            thisbrick.hide();
            thisbrick.find('.");
            WriteLiteral(@"brickcompatibility').each(function () {
                if ($(this).html().indexOf('CHRY') > 0) {
                    if (showCHRY) thisbrick.show();
                    filterthis = true;
                }
                if ($(this).html().indexOf('ORGA') > 0) {
                    if (showORGA) thisbrick.show();
                    filterthis = true;
                }
            });

            if (filterthis) {
                var description = thisbrick.find('.brick-header h6').html();
                if (description.toLocaleLowerCase().indexOf(input) < 0) {
                    thisbrick.hide();
                }
            }
        });
    }

    $('.showORGA').on('change', function () {
        var showCHRY = $('.showCHRY').is(':checked');
        var showORGA = $('.showORGA').is(':checked');
        if (showCHRY == false && showORGA == false) {
            $('.showCHRY').prop('checked', true);
        }
        filter();
    })
    
    $('.showCHRY').on('change', function () {
        var showCHRY = $('.showCHRY').is(':checked');
        var showORGA");
            WriteLiteral(@" = $('.showORGA').is(':checked');
        if (showCHRY == false && showORGA == false) {
            $('.showORGA').prop('checked', true);
        }
        filter();
    })

    $('#filter').on('input', function () {
        filter();
    })

    $('.help').on('click', function () {
        $('#help').modal('show');
    })

    function MyScriptChanged(status) {
        if (status) {
            $('.brick-title').html('Mein Skript <div class=""red-dot""></dot>');
            if ($('#myscript .brick').length > 0) {
                $('.copyButton').show();
                $('.exportButton').show();
                $('.submitButton').show();
            }
            else {
                $('.copyButton').hide();
                $('.exportButton').hide();
                $('.submitButton').hide();
        }
            $('.deleteButton').hide();
            $('.resetButton').show();
        }
        else {
            $('.brick-title').html('Mein Skript <div class=""green-dot""></dot>');
            $('.submitButton').hide();
            $('.deleteButton').show();
            $('.resetButton').hide();
        }
    }

    MyScriptChanged('");
#nullable restore
#line 493 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
                Write(ViewBag.SkriptKT == true);

#line default
#line hidden
#nullable disable
            WriteLiteral("\' == \'True\');\r\n    \r\n    function SortBricks() {\r\n        var bricks = $(\'#standardscript .brick\');\r\n\r\n        bricks.sort(function(a, b) {\r\n            // Compare brick description\r\n            if ($(a).find(\'h6\').html().trim().toLowerCase() > $(b).find(\'h6\').html().trim().toLowerCase()) return 1;\r\n            else if ($(a).find(\'h6\').html().trim().toLowerCase() < $(b).find(\'h6\').html().trim().toLowerCase()) return -1;\r\n            return 0; \r\n        });\r\n        $(\'#standardscript\').append(bricks);\r\n    }\r\n    \r\n    var impcontent = $(\'#ImportBricks .modal-body\').html();\r\n\r\n    $(\'.importButton\').on(\'click\', function () {\r\n        $(\'#ImportBricks .modal-dialog\').removeClass(\'modal-lg\');\r\n        $(\'#ImportBricks .modal-body\').html(impcontent);\r\n        if ($(\'#ImportBricks .modal-dialog\').hasClass(\'modal-xl\')) $(\'#ImportBricks .modal-dialog\').removeClass(\'modal-xl\');\r\n        $(\'#ImportBricks .modal-footer .ImportSubmit\').hide();\r\n        $(\'#ImportBricks .modal-footer ");
            WriteLiteral(".Close\').html(\'Abbrechen\');\r\n        \r\n        $(\'#ImportBricks\').modal(\'show\');\r\n    });\r\n\r\n    $(document).on(\'change\', \'.loadImportFile\', function () {\r\n        var fileToUpload = $(this).prop(\'files\');\r\n        $(\'#ImportBricks .modal-body\').html(\'Datei \' + fileToUpload[0].name + \' wird hochgeladen...\');\r\n\r\n        var formData = new FormData();\r\n        formData.append(\"file\", fileToUpload[0]);\r\n\r\n        $.ajax({\r\n            type: \'POST\',\r\n            url: \'");
#nullable restore
#line 508 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("ShowImportedBricks", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: formData,
            processData: false,
            contentType: false,
            cache: false,
            success: function (data) {
                if (data.errormessage != null) {
                    $('#ImportBricks .modal-body').html(data.errormessage);
                    $('#ImportBricks .modal-footer .Close').html('Schließen');
                }
                else if (data != null) {
                    if (!$('#ImportBricks .modal-dialog').hasClass('modal-xl')) $('#ImportBricks .modal-dialog').addClass('modal-xl');
                    $('#ImportBricks .modal-body').html(data);
                    $('#ImportBricks .modal-body .brick').each(function () {
                        $(this).find('.brick-header').attr('draggable', 'false');
                        $(this).find('.brickcopy').hide();
                        $(this).find('.brickdelete').hide();
                        $(this).find('input').css('pointer-events', 'none');
          ");
            WriteLiteral(@"              $(this).find('select').css('pointer-events', 'none');
                        $(this).find('button').css('pointer-events', 'none');
                        $(this).find('label').css('pointer-events', 'none');
                        $(this).find('input').click(false);
                    });
                    $('#ImportBricks .modal-footer .ImportSubmit').show();
                } else {
                    $('#ImportBricks .modal-body').html('Importdaten können nicht übertragen werden!');
                    $('#ImportBricks .modal-footer .Close').html('Schließen');
                }
            }
        });
    });

    $('#ImportBricks .modal-body').on('dragover', function (event) {
        event.stopPropagation();
        event.preventDefault();
    }).on('drop', function (event) {
        event.stopPropagation();
        event.preventDefault();

        var fileToUpload = event.originalEvent.dataTransfer.files;
        $('");
            WriteLiteral("#ImportBricks .modal-body\').html(\'Datei \' + fileToUpload[0].name + \' wird hochgeladen...\');\r\n\r\n        var formData = new FormData();\r\n        formData.append(\"file\", fileToUpload[0]);\r\n\r\n        $.ajax({\r\n            type: \'POST\',\r\n            url: \'");
#nullable restore
#line 555 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("ShowImportedBricks", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: formData,
            processData: false,
            contentType: false,
            cache: false,
            success: function (data) {
                if (data.errormessage != null) {
                    $('#ImportBricks .modal-body').html(data.errormessage);
                    $('#ImportBricks .modal-footer .Close').html('Schließen');
                }
                else if (data != null) {
                    if (!$('#ImportBricks .modal-dialog').hasClass('modal-xl')) $('#ImportBricks .modal-dialog').addClass('modal-xl');
                    $('#ImportBricks .modal-body').html(data);
                    $('#ImportBricks .modal-body .brick').each(function () {
                        $(this).find('.brick-header').attr('draggable', 'false');
                    });
                    $('#ImportBricks .modal-footer .ImportSubmit').show();
                } else {
                    $('#ImportBricks .modal-body').html('Importdaten können ni");
            WriteLiteral(@"cht übertragen werden!');
                    $('#ImportBricks .modal-footer .Close').html('Schließen');
                }
            }
        });
    });

    $('.ImportSubmit').on('click', function () {
        var konfiguration = GetCurrentConfiguration('#ImportBricks .modal-body');

        $('#ImportBricks').modal('hide');
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 598 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("ImportSubmit", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: { Bricks: konfiguration.Bricks },
            success: function (data) {
                if (data.errormessage != null) {
                    $('#errorAlert .modal-title').html('Fehler bei der Übernahme des Skripts');
                    $('#errorAlert .modal-body').html(data.errormessage);
                    $('#errorAlert').modal('show');
                }
                else if (data != null) {
                    //Append all bricks to the other side
                    $('#myscript .brick').each(function () {
                        if ($('#standardscript .brick[brickid=' + $(this).attr('brickid') + ']').length == 0) $('#standardscript').append($(this));
                    });

                    //Schreibe Importdaten to myscript
                    $('#myscript').html(data);

                    //Lösche die überflüssigen Bricks in standardscript
                    $('#standardscript .brick').each(function () {
                        if ($('#myscript .brick[brickid=' + $(this).at");
            WriteLiteral(@"tr('brickid') + ']').length > 0) {
                            $(this).remove();
                        }
                    })

                    MyScriptChanged(true);
                } else {
                    $('#errorAlert .modal-title').html('Fehler bei der Übernahme des Skripts');
                    $('#errorAlert .modal-body').html('Importdaten können nicht übertragen werden!');
                }
            }
        });
    })

    $('.deleteButton').on('click', function () {
        var scriptName = $('#Skriptname').val();

        $('#deleteScript .modal-footer .Delete').show();
        $('#deleteScript .modal-footer .Close').html('Abbrechen');
        $('#deleteScript .modal-body').html('Wollen Sie das aktuell abgespeicherte Skript mit dem Namen <br>""' + $('<div>').text(scriptName).html() + '"" löschen? Beim Löschen gehen ebenfalls die Reports verloren!');
        $('#deleteScript').modal('show');
    })

    $('#deleteScript .Delete').on('click', function () {
        var scriptname = $('#Skriptname').val();
        $.ajax({
  ");
            WriteLiteral("          type: \'POST\',\r\n            url: \'");
#nullable restore
#line 663 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("DeleteMyScript", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: { scriptname: scriptname },
            cache: false,
            success: function (data) {
                if (data.errormessage != null) {
                    $('#deleteScript .modal-body').html(data.errormessage);
                    $('#deleteScript .modal-footer .Delete').hide();
                    $('#deleteScript .modal-footer .Close').html('Schließen');
                }
                else if (data != null) {
                    location.reload();
                }
            }
        });
    })

    $(document).on('click', '.newScriptname', function(event) {
        var currentDate = new Date();
        var day = (""0"" + currentDate.getDate()).slice(-2);
        var month = (""0"" + (currentDate.getMonth() + 1)).slice(-2);
        var year = currentDate.getFullYear();

        var formattedDate = day + '.' + month + '.' + year;
        var sn = 'Skript-' + formattedDate;
        var tsn = sn;
        var i = 1;
        var found = true;
        while");
            WriteLiteral(@" (found && i < 10) {
            sn = tsn + '-' + i++;
            found = false;
            $('#Skriptname').find('option').each(function() {
                if ($(this).html() == sn) found = true;
            })
        }

        var inp = '<input type=""text"" class=""form-control shadow"" value=""' + sn + '"" id=""Skriptname"" name=""Skriptname""/><button class=""btn btn-outline-danger shadow cancelScriptname"">Verwerfen</button>'

        var div = $(this).closest('div');
        div.html(inp);

        if (!event.shiftKey && !event.ctrlKey) {
            $('#myscript .brick').each(function () {
                if ($('#standardscript .brick[brickid=' + $(this).attr('brickid') + ']').length == 0) $('#standardscript').append($(this));
                else $(this).remove();
            });
            SortBricks();
        }
        MyScriptChanged(true);
    })

    $(document).on('click', '.cancelScriptname', function() {
        location.reload();
    })

    function GetCurrentConfigura");
            WriteLiteral(@"tion(sel) {
        var bricks = [];
        $(sel + ' .brick').each(function () {
            var brickid = $(this).attr('brickid');
            var brickContent = {};

            if (brickid == ""DelayInSec"") {
                brickContent = {
                    DelayInSec: parseInt($(this).find('.DelayInSec').val())
                };
            }
            else if (brickid == ""MakeFactoryReset"") {
                brickContent = {
                    MakeFactoryReset: $(this).find('.MakeFactoryReset').is(':checked')
                };
            }
            else if (brickid == ""MakeReboot"") {
                brickContent = {
                    MakeReboot: $(this).find('.MakeReboot').is(':checked')
                };
            }
            else if (brickid == ""GetDeviceInformation"") {
                brickContent = {
                    GetDeviceInformation: $(this).find('.GetDeviceInformation').is(':checked')
                };
            }
            else if (brickid");
            WriteLiteral(@" == ""GetDeviceStatus"") {
                brickContent = {
                    GetDeviceStatus: $(this).find('.GetDeviceStatus').is(':checked')
                };
            }
            else if (brickid == ""SetIdle"") {
                brickContent = {
                    SetIdle: {
                        deviceName: '-',
                        idleScreenMessage: $(this).find('.idleText').val()
                    }
                };
            }
            else if (brickid == ""SetTerminalSignOff"") {
                brickContent = {
                    SetTerminalSignOff: {
                        terminalSignOffTimeout: parseInt($(this).find(' .terminalSignOffTimeout').val())
                    }
                };
            }
            else if (brickid == ""SetKioskMode"") {
                brickContent = {
                    SetKioskMode: {
                        kioskMode: $(this).find(' .kioskMode').is(':checked')
                    }
                };
            }");
            WriteLiteral(@"
            else if (brickid == ""InitiateUpdate"") {
                var url = $(this).find(' .updateUrl').val();
                var updFile = $(this).find(' .updateFileName').html();
                if (updFile.indexOf('...') > 0) updFile = null;
                brickContent = {
                    InitiateUpdate: {
                        updateUrl: url,
                        updateFile: updFile,
                        condition: $(this).find(' .condition').val()
                    }
                };
            }
            else if (brickid == ""GetUpdateStatus"") {
                brickContent = {
                    GetUpdateStatus: $(this).find('.updateStatus').is(':checked')
                };
            }
            else if (brickid == ""GetNtpConfiguration"") {
                brickContent = {
                    GetNtpConfiguration: $(this).find('.GetNtpConfiguration').is(':checked')
                };
            }
            else if (brickid == ""GetCardterminalStatus""");
            WriteLiteral(@") {
                brickContent = {
                    GetCardterminalStatus: $(this).find('.GetCardterminalStatus').is(':checked')
                };
            }
            else if (brickid == ""SetNtpConfiguration"") {
                var ntpactive = 'off';
                if ($(this).find('.ntpActive').is(':checked')) ntpactive = 'on';
                brickContent = {
                    SetNtpConfiguration: {
                        active: ntpactive,
                        serverList: $(this).find('div.ntpServerList').html().trim(),
                        minPollInterval: parseInt($(this).find('.ntpMinPollInterval').val()),
                        maxPollInterval: parseInt($(this).find('.ntpMaxPollInterval').val())
                    }
                };
            }
            else if (brickid == ""SetEnvironment"") {
                brickContent = {
                    SetEnvironment: {
                        environment: $(this).find('.SetEnvironment').val()
               ");
            WriteLiteral(@"     }
                };
            }
            else if (brickid == ""GetSicctEnvironment"") {
                brickContent = {
                    GetSicctEnvironment: {
                        which: parseInt($(this).find('.GetSicctEnvironment').val())
                    }
                }
            }
            else if (brickid == ""GetNetworkConfiguration"") {
                brickContent = {
                    GetNetworkConfiguration: {
                        activeInterface: $(this).find('.getnetworkInterface').val()
                    }
                };
            }
            else if (brickid == ""SetNetworkConfiguration"") {
                brickContent = {
                    SetNetworkConfiguration: {
                        activeInterface: $(this).find('.networkActiveInterface').val(),
                        networkMode: $(this).find('.networkMode').val(),
                        tcpPort: parseInt($(this).find('.tcpPort').val()),
                        udpPort: parseInt($(t");
            WriteLiteral(@"his).find('.udpPort').val())
                    }
                };
            }
            else if (brickid == ""DHCPEnabled"") {
                brickContent = {
                    DHCPEnabled: $(this).find('.networkModeOrga').val() == ""Dhcp""
                };
            }
            else if (brickid == ""SetSoundSettings"") {
                sound_keyClickEnabled = $(this).find('.sound_keyClickEnabled').is(':checked');
                sound_acousticSignalingEnabled = $(this).find('.sound_acousticSignalingEnabled').is(':checked');
                sound_jingleEnabled = $(this).find('.sound_jingleEnabled').is(':checked');
                brickContent = {
                    SetSoundSettings: {
                        sound_keyClickEnabled: sound_keyClickEnabled,
                        sound_acousticSignalingEnabled: sound_acousticSignalingEnabled,
                        sound_jingleEnabled: sound_jingleEnabled,
                        sound_volume: parseInt($(this).find('.sound_volume'");
            WriteLiteral(@").val()),
                        sound_pinNoiseVolume: parseInt($(this).find('.sound_pinNoiseVolume').val()),
                    }
                };
            }
            else if (brickid == ""SetDisplaySettings"") {
                var screentimeoutMin = parseInt($(this).find('.screentimeoutMin').val());
                var screentimeoutSec = parseInt($(this).find('.screentimeoutSec').val());
                var touchSound = 'off';
                if ($(this).find('.touchSound').is(':checked')) touchSound = 'on';
                brickContent = {
                    SetDisplaySettings: {
                        timeout: (screentimeoutMin * 60) + screentimeoutSec,
                        brightness: parseInt($(this).find('.brightness').val()),
                        touchSound: touchSound
                    }
                };
            }
            else if (brickid == ""SetPinEntry"") {
                var mode = ""unscrambled"";
                if ($(this).find('.setPinEntry').is('");
            WriteLiteral(@":checked')) mode = ""scrambled"";
                brickContent = {
                    SetPinEntry: {
                        mode: mode
                    }
                };
            }
            else if (brickid == ""GetPinEntry"") {
                brickContent = {
                    GetPinEntry: $(this).find('.getPinEntry').is(':checked')
                };
            }
            else if (brickid == ""SetRemotePin"") {
                brickContent = {
                    SetRemotePin: {
                        remotepin1: $(this).find('.slot1').val(),
                        remotepin2: $(this).find('.slot2').val(),
                        remotepin3: $(this).find('.slot3').val(),
                        remotepin4: $(this).find('.slot4').val()
                    }
                };
            }
            else if (brickid == ""SetRemoteParameter"") {
                brickContent = {
                    SetRemoteParameter: {
                        remotePin: $(this).find('");
            WriteLiteral(@".rmi_smcb_pinEnabled').is(':checked'),
                        remotePairing: $(this).find('.rmi_pairingEHealthTerminal_enabled').is(':checked')
                    }
                };
            }
            else if (brickid == ""GetPairingInformation"") {
                brickContent = {
                    GetPairingInformation: $(this).find('.GetPairingInformation').is(':checked')
                };
            }
            else if (brickid == ""DeletePairing"") {
                brickContent = {
                    DeletePairing: {
                        blockId: parseInt($(this).find('.blockId').val()),
                    }
                };
            }
            else if (brickid == ""GetServiceAnnouncement"") {
                brickContent = {
                    GetServiceAnnouncement: $(this).find('.GetServiceAnnouncement').is(':checked')
                };
            }
            else if (brickid == ""SetServiceAnnouncement"") {
                var serviceAnnouncementActi");
            WriteLiteral(@"ve = 'off';
                if ($(this).find('.serviceAnnouncementActive').is(':checked')) serviceAnnouncementActive = 'on';
                var serviceAnnouncementUnicast = 'off';
                if ($(this).find('.serviceAnnouncementUnicast').is(':checked')) serviceAnnouncementUnicast = 'on';

                brickContent = {
                    SetServiceAnnouncement: {
                        active: serviceAnnouncementActive,
                        interval: parseInt($(this).find('.serviceAnnouncementInterval').val()),
                        unicast: serviceAnnouncementUnicast,
                        unicastPort: parseInt($(this).find('.serviceAnnouncementUnicastPort').val()),
                        unicastIp: $(this).find('.serviceAnnouncementIpAddress').val()
                    }
                };
            }
            else if (brickid == ""CheckCard"") {
                brickContent = {
                    CheckCard: $(this).find('.CheckCard').is(':checked')
                }");
            WriteLiteral(@";
            }
            else if (brickid == ""GetSMCBCardInfos"") {
                brickContent = {
                    GetSMCBCardInfos: $(this).find('.GetSMCBCardInfos').is(':checked')
                };
            }
            else if (brickid == ""GetPinpadInformation"") {
                brickContent = {
                    GetPinpadInformation: $(this).find('.GetPinpadInformation').is(':checked')
                };
            }
            else if (brickid == ""SetPinpadConfiguration"") {
                var enabled = ""disabled"";
                if ($(this).find('.pinpadEnabled').is(':checked')) enabled = ""enabled"";
                brickContent = {
                    SetPinpadConfiguration: {
                        enabled: enabled,
                        udpPort: parseInt($(this).find('.pinpadUdpPort').val())
                    }
                   
                };
            }
            else if (brickid == ""DeletePinpadPairing"") {
                brickContent = {
 ");
            WriteLiteral(@"                   DeletePinpadPairing: $(this).find('.DeletePinpadPairing').is(':checked')
                };
            }
            else if (brickid == ""GetSelftestStatus"") {
                brickContent = {
                    GetSelftestStatus: {
                        seAppletVersion: $(this).find('.seAppletVersionGet').is(':checked'),
                        seAppletAuthenticate: $(this).find('.seAppletAuthenticateGet').is(':checked'),
                        seAppletSelftest: $(this).find('.seAppletSelftestGet').is(':checked'),
                        seAppletEntropy: $(this).find('.seAppletEntropyGet').is(':checked'),
                        openSsl: $(this).find('.openSslGet').is(':checked'),
                        configStore: $(this).find('.configStoreGet').is(':checked'),
                        rootFs: $(this).find('.rootFsGet').is(':checked'),
                        battery: $(this).find('.batteryGet').is(':checked'),
                        tslPu: $(this).find('.tslPuGet').i");
            WriteLiteral(@"s(':checked'),
                        tslRu: $(this).find('.tslRuGet').is(':checked'),
                        tslTu: $(this).find('.tslTuGet').is(':checked'),
                        tslSicctliteclient: $(this).find('.tslSicctliteclientGet').is(':checked'),
                        slot1: $(this).find('.slot1Get').is(':checked'),
                        slot2: $(this).find('.slot2Get').is(':checked'),
                        slot3: $(this).find('.slot3Get').is(':checked'),
                        slot4: $(this).find('.slot4Get').is(':checked')
                    }
                };
            }
            else if (brickid == ""TriggerSelftest"") {
                brickContent = {
                    TriggerSelftest: {
                        seAppletVersion: $(this).find('.seAppletVersionTrigger').is(':checked'),
                        seAppletAuthenticate: $(this).find('.seAppletAuthenticateTrigger').is(':checked'),
                        seAppletSelftest: $(this).find('.seAppletSelftest");
            WriteLiteral(@"Trigger').is(':checked'),
                        seAppletEntropy: $(this).find('.seAppletEntropyTrigger').is(':checked'),
                        openSsl: $(this).find('.openSslTrigger').is(':checked'),
                        configStore: $(this).find('.configStoreTrigger').is(':checked'),
                        rootFs: $(this).find('.rootFsTrigger').is(':checked'),
                        battery: $(this).find('.batteryTrigger').is(':checked'),
                        tslPu: $(this).find('.tslPuTrigger').is(':checked'),
                        tslRu: $(this).find('.tslRuTrigger').is(':checked'),
                        tslTu: $(this).find('.tslTuTrigger').is(':checked'),
                        tslSicctliteclient: $(this).find('.tslSicctliteclientTrigger').is(':checked'),
                        slot1: $(this).find('.slot1Trigger').is(':checked'),
                        slot2: $(this).find('.slot2Trigger').is(':checked'),
                        slot3: $(this).find('.slot3Trigger').is(':check");
            WriteLiteral(@"ed'),
                        slot4: $(this).find('.slot4Trigger').is(':checked')
                    }
                };
            }
            else if (brickid == ""GetPingStatus"") {
                brickContent = {
                    GetPingStatus: $(this).find('.GetPingStatus').is(':checked')
                };
            }
            else if (brickid == ""TriggerPing"") {
                brickContent = {
                    TriggerPing: {
                        targetIp: $(this).find('.TriggerpingtargetIp').val()
                    }
                };
            }
            else if (brickid == ""SendAnnouncement"") {
                brickContent = {
                    SendAnnouncement: {
                        ipAddress: $(this).find('.SendAnnouncementip').val(),
                        udpPort: parseInt($(this).find('.SendAnnouncementudp').val())
                    }
                };
            }
            else if (brickid == ""SetUserAndPassword"") {
            ");
            WriteLiteral(@"    brickContent = {
                    SetUserAndPassword: {
                        user: $(this).find('.ktuser').val(),
                        passwordType: $(this).find('.passwordType').val(),
                        oldPassword: $(this).find('.oldPassword').val(),
                        newPassword: $(this).find('.newPassword').val(),
                    }
                };
            }
            else if (brickid == ""GetWireguardInformation"") {
                brickContent = {
                    GetWireguardInformation: $(this).find('.GetWireguardInformation').is(':checked')
                };
            }
            else if (brickid == ""SwitchWireguard"") {
                brickContent = {
                    SwitchWireguard: $(this).find('.SwitchWireguard').is(':checked')
                };
            }

            var brick = {
                brickId: brickid,
                brickDescription: $(this).find('h6').text().trim(),
                brickContent: JSON.strin");
            WriteLiteral(@"gify(brickContent)
            }

            bricks.push(brick);
        });
        var nextExecution = $('#NextExecutionDate').val();
        if (nextExecution) {
            nextExecution += 'T' + $('#NextExecutionTime').val();
        }
        var konfiguration = {
            Gruppenname: $('#Gruppenname').val(),
            Scriptname: $('#Skriptname').val(),
            Bricks: bricks,
            NextExecution: nextExecution,
        }
        
        return konfiguration;
    }

    $('.statusButton').on('click', function () {
        var scriptname = $('#Skriptname').val();
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 1167 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("getStatus", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: { scriptname: scriptname },
            success: function (data) {
                if (data.status != null) {
                    $('#errorAlert .modal-title').html('Ausführungsstatus');
                    $('#errorAlert .modal-body').html(data.status);
                    $('#errorAlert').modal('show');
                }
            }
        });
    })

    $(document).on('click', '.resetStatusButton', function () {
        var scriptname = $('#Skriptname').val();
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 1184 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("resetStatus", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: { scriptname: scriptname },
            success: function (data) {
                if (data.status != null) {
                    $('#errorAlert .modal-title').html('Ausführungsstatus');
                    $('#errorAlert .modal-body').html(data.status);
                    $('#errorAlert').modal('show');
                }
            }
        });
    })

    $('.submitButton').on('click', function () {
        var scriptName = $('#Skriptname').val();

        if (scriptName != null && scriptName.length > 0) {
            $('#submitScript .modal-body').html('Wollen Sie das aktuelle Skript mit dem Namen ""' + $('<div>').text(scriptName).html() + '"" übernehmen?');
            $('#submitScript .modal-footer .Submit').show();
            $('#submitScript .modal-footer .Close').html('Abbrechen');
        }
        else {
            $('#submitScript .modal-body').html('Bitte geben Sie einen Skriptnamen ein!');
            $('#submitScript .modal-footer .Submit').hide();
            $('#submitSc");
            WriteLiteral(@"ript .modal-footer .Close').html('Schließen');
        }
        $('#submitScript').modal('show');
    })

    var scriptSubmitted = false;

    $('#submitScript .modal-footer .Submit').on('click', function () {
        var konfiguration = GetCurrentConfiguration('#myscript');
        var alreayWarned = $('#submitScript .modal-body .warning').length > 0;

        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 1215 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("SubmitScript", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: { konfiguration: konfiguration, alreayWarned: alreayWarned },
            success: function (data) {
                if (data.errormessage != null) {
                    $('#submitScript').modal('hide');
                    $('#errorAlert .modal-title').html('Fehler bei der Übernahme des Skripts');
                    $('#errorAlert .modal-body').html(data.errormessage);
                    $('#errorAlert').modal('show');
                } else if (data.warningmessage) {
                    $('#submitScript .modal-body').html(data.warningmessage);
                    $('#submitScript .modal-footer .Submit').hide();
                    $('#submitScript .modal-footer .Close').html('Schließen');
                    MyScriptChanged(false);
                    scriptSubmitted = data.success;
                } else if (data.success) {
                    $('form').submit();
                }
            }
        });
    })

    $('#submitScript').on('hidden.bs.modal', function() {
        if (scriptSubmitted) $('form').submit();
    })

    ");
            WriteLiteral(@"$(document).on('click', '#standardscript .brick', function (event) {
        if (event.shiftKey && event.ctrlKey) {
            $('#standardscript .brick:visible').each(function () {
                $('#myscript').append($(this));
            });
            MyScriptChanged(true);
        }
    })
    
    
    $(document).on('input', '.col2 input, .col2 select', function (event) {
        MyScriptChanged(true);
    })

    $(document).on('click', '#myscript .brick', function (event) {
        if (event.shiftKey) {
            if (event.ctrlKey) {
                $('#myscript .brick').each(function () {
                    if ($('#standardscript .brick[brickid=' + $(this).attr('brickid') + ']').length == 0) $('#standardscript').append($(this));
                    else $(this).remove();
                });
                SortBricks();
                $('.resetButton').show();
            }
        }
        else if (event.ctrlKey) {
            if ($(this).hasClass('clonable')) {
 ");
            WriteLiteral(@"               // Cloning
                var cloneBrick = $(this).clone(true);
                cloneBrick.insertAfter($(this));
                MyScriptChanged(true);
            }
        }
    })

    $(document).on('click', '#myscript .brick .brickcopy', function () {
        var brick = $(this).closest('.brick');
        if (brick.hasClass('clonable')) {
            // Cloning
            var cloneBrick = brick.clone(true);
            cloneBrick.insertAfter(brick);
            MyScriptChanged(true);
        }
    })

    $(document).on('click', '#myscript .brick .brickdelete', function () {
        var brick = $(this).closest('.brick');
        if ($('#standardscript .brick[brickid=""' + brick.attr('brickid') + '""]').length == 0 && $('#myscript .brick[brickid=""' + brick.attr('brickid') + '""]').length == 1)
        {
            $('#standardscript').append(brick);
            SortBricks();
        }
        else {
            brick.remove();
        }
        MyScriptChanged(tr");
            WriteLiteral(@"ue);
    })

    // ======Drag & Drop with vertically scrolling and placeolder==================
    $(document).on('dragstart', '.brick', function (event) {
        $(this).addClass('dragger');
    })

    $(document).on('drag', '.brick', function (event) {
        $(this).hide();
    })

    $(document).on('dragend', '.brick', function (event) {
        $(this).removeClass('dragger');
        $(this).show();
        $('#placeholder').hide();

        MyScriptChanged(true);
        setScriptheight();
    })

    $('#myscript').on('dragover', function (event) {
        event.stopPropagation();
        event.preventDefault();

        if ($('.dragger').length > 0) {
            var brick = null;
            $('#myscript .brick:not(.dragger)').each(function () {
                if (event.clientY + $(document).scrollTop() <= $(this).offset().top + $(this).height() / 2) {
                    brick = $(this);
                    return false;
                }
            })

    ");
            WriteLiteral(@"        $('#placeholder').height(128);
            if (brick != null)
                $('#placeholder').insertBefore(brick);
            else
                $(this).append($('#placeholder'));

            $('#placeholder').show();
        }
    }).on('drop', function (event) {
        event.stopPropagation();
        event.preventDefault();
        
        $('.dragger').insertBefore('#placeholder');
        $('#placeholder').hide();
    });
    
    $('#standardscript').on('dragover', function (event) {
        event.stopPropagation();
        event.preventDefault();

        if ($('.dragger').length > 0) {
            var brickid = $('.dragger').attr('brickid');
            if ($('#myscript .brick[brickid=""' + brickid + '""]').length < 2) {
                var brick = null;
                $('#standardscript .brick:not(.dragger)').each(function () {
                    if (event.clientY + $(document).scrollTop() <= $(this).offset().top + $(this).height() / 2) {
                    ");
            WriteLiteral(@"    brick = $(this);
                        return false;
                    }
                })

                $('#placeholder').height(40);
                if (brick != null)
                    $('#placeholder').insertBefore(brick);
                else
                    $(this).append($('#placeholder'));

                $('#placeholder').show();
            }
        }
    }).on('drop', function (event) {
        event.stopPropagation();
        event.preventDefault();

        var brickid = $('.dragger').attr('brickid');
        if ($('#myscript .brick[brickid=""' + brickid + '""]').length > 1) {
            $('.dragger').remove();
        }
        else {
            $('.dragger').insertBefore('#placeholder');
        }
        $('#placeholder').hide();
        MyScriptChanged(true);
    })

    // ======Exportieren==================
    $('.exportButton').on('click', function () {
        var konfiguration = GetCurrentConfiguration('#myscript');
        var bricks ");
            WriteLiteral("= JSON.stringify(konfiguration.Bricks);\r\n        var scriptname = $(\'#Skriptname\').val();\r\n        window.location.href = \'");
#nullable restore
#line 1377 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
         Write(Url.Action("Export", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"?scriptname=' + encodeURIComponent(scriptname) + '&bricksJson=' + encodeURIComponent(bricks);
    });

    
    function getTwoDigits(digit) {
        var ret = '' + digit;
        if (digit < 10) {
            ret = '0' + digit;
        }
        return ret;
    }

    $('#NextExecutionDate').on('change', function() {
        var dt = $(this).val();
        if (dt) {
            var now = new Date();
            var selected = new Date(dt);
            if (selected < now) {
                $(this).val(now.getFullYear() + '-' + getTwoDigits(now.getMonth() + 1) + '-' + getTwoDigits(now.getDate()));
            }
            $('#NextExecutionTime').val(getTwoDigits(now.getHours()) + ':' + getTwoDigits(now.getMinutes()));
        }
        else {
            $('#NextExecutionTime').val('');
        }
    })
    
    $('#NextExecutionTime').on('change', function() {
        var dt = $('#NextExecutionDate').val();
        var ti = $(this).val()
  ");
            WriteLiteral(@"      if (dt && ti) {
            var now = new Date();
            var selected = new Date(dt + 'T' + ti);
            if (selected < now) {
                $(this).val(getTwoDigits(now.getHours()) + ':' + getTwoDigits(now.getMinutes()));
            }
        }
    })

    //-------------------Copy & Paste Skript Anfang------------------------------
    function setConfigCookie(name, value, expiry) {
        let d = new Date();
        d.setTime(d.getTime() + (expiry * 86400000));
        document.cookie = name + ""="" + value + "";"" + ""expires="" + d.toUTCString() + "";path=/"";
    }

    function getConfigCookie(name) {
        let cookie = document.cookie.match('(^|;) ?' + name + '=([^;]*)(;|$)');
        return cookie ? cookie[2] : null;
    }
    
    var copiedConfiguration = getConfigCookie('TMSConfigurationCopy');
    if (copiedConfiguration != null) $('.pasteButton').show();

    $('.copyButton').on('click', function() {
        var konfiguration = GetCurrentConfiguration('#myscript');
        copiedConfiguration = JSON.stringify(konfiguration.Bricks)
 ");
            WriteLiteral(@"       setConfigCookie('TMSConfigurationCopy', copiedConfiguration, 7);
        $(this).removeClass('btn-outline-dark');
        $(this).addClass('btn-danger');
        setTimeout(
            function()
            {
                $('.copyButton').removeClass('btn-danger');
                $('.copyButton').addClass('btn-outline-dark');
            }, 500);
        $('.pasteButton').show();
    })

    $('.pasteButton').on('click', function() {
        $.ajax({
            type: 'POST',
            url: '");
#nullable restore
#line 1526 "/mnt/Dateien/Projekte/TMS/TMS.Backup/Views/Konfiguration/Index.cshtml"
             Write(Url.Action("GetBricks", "Konfiguration"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"',
            data: { Bricks: copiedConfiguration },
            success: function (data) {
                if (data.errormessage != null) {
                    $('#errorAlert .modal-title').html('Fehler bei der Übernahme des Skripts');
                    $('#errorAlert .modal-body').html(data.errormessage);
                    $('#errorAlert').modal('show');
                }
                else if (data != null) {
                    //Append all bricks to the other side
                    $('#myscript .brick').each(function () {
                        if ($('#standardscript .brick[brickid=' + $(this).attr('brickid') + ']').length == 0) $('#standardscript').append($(this));
                    });

                    //Schreibe Importdaten to myscript
                    $('#myscript').html(data);

                    //Lösche die überflüssigen Bricks in standardscript
                    $('#standardscript .brick').each(function () {
                        if ($('#myscript .brick[");
            WriteLiteral(@"brickid=' + $(this).attr('brickid') + ']').length > 0) {
                            $(this).remove();
                        }
                    })

                    MyScriptChanged(true);
                } else {
                    $('#errorAlert .modal-title').html('Fehler bei der Übernahme des Skripts');
                    $('#errorAlert .modal-body').html('Importdaten können nicht übertragen werden!');
                }
            }
        });
    })

    $('.resetButton').on('click', function() {
        $('form').submit();
    });
    //-------------------Copy & Paste Skript Ende------------------------------

</script>");
        }
        #pragma warning restore 1998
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<KonfigurationView> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
