/*
 * Builds a PDF event report from an EreignisBericht with MigraDoc and returns the rendered file as
 * a byte array. GenerateReport is the only public entry point. It creates a fresh Document in the
 * shared _document field, registers the styles, and fills a first section with the title, the
 * event details, a table of contents and separator lines. It then adds one new section per
 * sub-report, showing card-terminal, Konnektor or card data, and finally attaches the same footer
 * to every section before rendering. The private helpers all write into sections of that one
 * document, so _document must be set before any of them run.
 */
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using TerminalManagementsystem.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDoc.Rendering;
using Microsoft.AspNetCore.Hosting;
using TerminalManagementsystem.Data;
 
namespace BRIRENEX.Konnektor.Data
{
    /// <summary>
    /// Holds per-report state in _document, so two reports generated at the same time on one
    /// instance would write into the same document.
    /// </summary>
    public class PdfEreignisbericht
    {
         /// <summary>
         /// Null until GenerateReport assigns a new Document. DefineStyles, AddEventActions and
         /// AddFooter dereference it, so they must only run after that assignment.
         /// </summary>
         private Document? _document;

        /// <summary>
        /// Injected host environment. It is read only in AddFooter, where it is passed to the
        /// branding lookup that supplies the footer logo path.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        /// <summary>
        /// Konstruktor mit Dependency Injection
        /// </summary>
        /// <param name="env">WebHost Environment Objekt</param>
        public PdfEreignisbericht(IWebHostEnvironment env)
        {
            // Stores the environment for later use. No document exists until GenerateReport is
            // called.
            _env = env;
        }
        /// <summary>
        /// Registers every named style the other methods pass by name ("Heading1" to "Heading4",
        /// "HeadingEreignisaktion", "TableHeader"). It must run once on a new document before
        /// paragraphs reference these names. Each style derives from "Normal", so the font settings
        /// on "Normal" carry over unless a style overrides them.
        /// </summary>
        private void DefineStyles()
        {
            Style style = _document.Styles["Normal"];
            style.Font.Name = "Manrope";
            style.Font.Size = 6;
            // Normal is bold, so every derived style and every unstyled paragraph starts bold.
            // AddTableRow and the styles below switch bold off explicitly where plain text is
            // wanted.
            style.Font.Bold = true;

            // Heading1 is used only for the report title in GenerateReport. It keeps bold and
            // raises the size from 6 to 12.
            style = _document.Styles.AddStyle("Heading1", "Normal");
            style.Font.Size = 12;
            style.Font.Bold = true;
            style.ParagraphFormat.Alignment = ParagraphAlignment.Left;

            style = _document.Styles.AddStyle("Heading2", "Normal");
            style.Font.Size = 10;
            style.Font.Bold = false;
            style.ParagraphFormat.SpaceBefore = "0.125cm"; /* = 3.54 points */

            // Used for the heading at the top of each event-action section that AddEventActions
            // creates. AddEventActions also reads this style's font size back to size the coloured
            // status text.
            Style hearder_unt = _document.Styles.AddStyle("HeadingEreignisaktion", "Normal");
            hearder_unt.Font.Size = 8;
            hearder_unt.Font.Bold = false;
            hearder_unt.ParagraphFormat.SpaceBefore = "0.125cm"; /* = 3.54 points */

            Style hearder_unt_u = _document.Styles.AddStyle("Heading3", "Normal");
            hearder_unt_u.Font.Size = 8;
            hearder_unt_u.Font.Bold = false;
            hearder_unt_u.ParagraphFormat.SpaceBefore = "0.0625cm"; /* = 1.771 points */
            hearder_unt_u.ParagraphFormat.SpaceAfter = "0.125cm"; /* = 3.54 points */

            Style h5 = _document.Styles.AddStyle("Heading4", "Normal");
            h5.Font.Size = 8;
            h5.Font.Bold = false;
            h5.ParagraphFormat.SpaceAfter = "0.125cm"; /* = 3.54 points */

            // TableHeader Style
            Style tableHeaderStyle = _document.Styles.AddStyle("TableHeader", "Normal");
            // Bold 8pt, centred, with a little space above, for table header text.
            tableHeaderStyle.Font.Bold = true;
            tableHeaderStyle.Font.Size = 8;
            tableHeaderStyle.ParagraphFormat.Alignment = ParagraphAlignment.Center;
            tableHeaderStyle.ParagraphFormat.SpaceBefore = "0.2cm"; // Wenig Abstand oben
        }

        /// <summary>
        /// Writes the "Ereignis" block of the first page: a heading, a separator, then a borderless
        /// two-column key/value table. Values come from the model plus the current time. Every row
        /// goes through AddTableRow, so any null or empty value silently drops its row instead of
        /// showing an empty cell.
        /// </summary>
        private void AddEventDetails(Section section, EreignisBericht model)      
        {
            section.AddParagraph("Ereignis", "Heading2");

            AddThinLine(section);

            Paragraph paragraph = section.AddParagraph();

            // Tabelle hinzufügen
            Table table = section.AddTable();
            // Width 0 hides the grid, so the table reads as aligned label/value pairs. 5 cm plus
            // 10 cm gives 15 cm of content width.
            table.Borders.Width = 0; // Rahmenbreite auf 0 setzen für unsichtbare Ränder

            // Columns definieren
            table.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
            table.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

            // Row order here is the order the rows appear in the PDF.
            AddTableRow(table, "Aktionsname", model.Aktionsname);
            AddTableRow(table, "Ereignisname", model.Ereignis.Ereignisname);

            // The parameter row appears only when both name and value are present. The name itself
            // becomes the label of the row.
            if (model.Parametername != null && model.Parameterwert != null)
            {
                // Boolean-like values are translated case-insensitively. For example "TRUE"
                // becomes "Aktiv", "false" becomes "Inaktiv", and anything else such as "42" is
                // shown unchanged.
                string displayValue = model.Parameterwert?.ToLower() == "true" ? "Aktiv" :
                                            model.Parameterwert?.ToLower() == "false" ? "Inaktiv" :
                                            model.Parameterwert;
                AddTableRow(table, model.Parametername, displayValue);
            }

            AddTableRow(table, "Beschreibung", model.Ereignis.Beschreibung);
            AddTableRow(table, "Benutzer", model.Benutzer);
            AddTableRow(table, "Mandant", model.Mandant);
            AddTableRow(table, "Gruppenname", model.Gruppenname);
            // Uses the server's local clock at generation time, so this row records when the PDF
            // was built rather than anything from the event data.
            AddTableRow(table, "Bericht erstellt am", DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
            // The queried time window is printed to the minute. Seconds in ZeitVon and ZeitBis are
            // not shown.
            AddTableRow(table, "Ereignisse Zeit von", model.ZeitVon.ToString("dd.MM.yyyy HH:mm"));
            AddTableRow(table, "Zeit bis", model.ZeitBis.ToString("dd.MM.yyyy HH:mm"));
        }

        /// <summary>
        /// Draws a horizontal separator as a one-row, one-column table whose only visible border is
        /// the bottom edge. The row's height sets the gap above the line. It is called between the
        /// main blocks, after each event heading, and after every card, Konnektor or terminal
        /// block.
        /// </summary>
        private void AddThinLine(Section section)
        {
            Table table2 = section.AddTable();
            table2.Borders.Width = 0; // Rahmenbreite auf 0 setzen für unsichtbare Ränder
            table2.AddColumn(Unit.FromCentimeter(12)); // Breite der ersten Spalte (Keys)
            Row horizontalLine = table2.AddRow();
            // Casting a double to Unit yields points, so this is a 0.25 pt light pink rule.
            horizontalLine.Borders.Bottom.Width = (Unit)0.25; // horizontale Linie
            horizontalLine.Borders.Bottom.Color = Colors.LightPink; // horizontale Linie
            horizontalLine.Borders.Top.Width = 0;
            horizontalLine.Borders.Left.Width = 0;
            horizontalLine.Borders.Right.Width = 0;
            // The 4 pt row height sets the space above the line.
            horizontalLine.Height = (Unit)MigraDoc.DocumentObjectModel.Unit.FromPoint(4);
        }

        /// <summary>
        /// Renders one block per entry in CardEventResult. Each block has a heading with the card's
        /// ICCSN, a key/value table holding only the fields that are set, an optional pin-status
        /// sub-table, and a separator. The labels come from AttributeGetter.DisplayName on the
        /// model property, so renaming a property or its display attribute changes the printed
        /// label.
        /// </summary>
        private void KartenEvents(Section section, JSONEventResult jsonResult)
        {
            // Counter used only for the separator check at the end of the loop. It starts at 1.
            int cardIndex = 1;
            // AddEventActions calls this only when CardEventResult is non-null and non-empty.
            foreach (var JSONResultCard in jsonResult.CardEventResult)
            {
                // The ICCSN is embedded in quotes in the heading even if it is null or empty, in
                // which case the quotes stay empty.
                section.AddParagraph("Daten für Karte \"" + JSONResultCard.ICCSN + "\"", "Heading3");

                // Tabelle für CardInformation hinzufügen
                Table cardTable = section.AddTable();
                cardTable.Borders.Width = 0; // Rahmenbreite auf 0 setzen für unsichtbare Ränder
                cardTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                cardTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                // String fields are filtered with IsNullOrEmpty, nullable dates with HasValue, and
                // Konnektorbezeichnung and CardTerminal only with a null check. AddTableRow still
                // drops an empty string, so the outcome matches.
                if (!string.IsNullOrEmpty(JSONResultCard.CardType))
                {
                    // The null-forgiving operator only silences the compiler. Whatever DisplayName
                    // returns is passed on as the label.
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.CardType))!, JSONResultCard.CardType);
                }
                if (!string.IsNullOrEmpty(JSONResultCard.CardHolderName))
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.CardHolderName))!, JSONResultCard.CardHolderName);
                }
                if (JSONResultCard.Ablaufdatum.HasValue)
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.Ablaufdatum))!, JSONResultCard.Ablaufdatum.Value.ToString("dd.MM.yyyy"));
                }
                // An empty Konnektorbezeichnung gets past this null check but is then discarded by
                // AddTableRow.
                if (JSONResultCard.Konnektorbezeichnung != null)
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.Konnektorbezeichnung))!, JSONResultCard.Konnektorbezeichnung);
                }

                if (JSONResultCard.CardTerminal != null)
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.CardTerminal))!, JSONResultCard.CardTerminal);
                }
                if (JSONResultCard.InsertTime.HasValue)
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.InsertTime))!, JSONResultCard.InsertTime.Value.ToString("dd.MM.yyyy HH:mm:ss"));
                }
                if (!string.IsNullOrEmpty(JSONResultCard.Hint))
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.Hint))!, JSONResultCard.Hint);
                }
                if (!string.IsNullOrEmpty(JSONResultCard.Exception))
                {
                    AddTableRow(cardTable, AttributeGetter.DisplayName<JSONCard>(nameof(JSONCard.Exception))!, JSONResultCard.Exception);
                }

                // The pin-status table starts with an empty paragraph as spacing and a Heading4
                // caption. It uses the same 5 cm / 10 cm borderless layout as the card table
                // above.
                if(JSONResultCard.PinStatusItem != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Pinstatus-Information", "Heading4");
                    // Tabelle für PinStatusItem hinzufügen
                    Table pinStatusTable = section.AddTable();
                    pinStatusTable.Borders.Width = 0; // Rahmenbreite auf 0 setzen für unsichtbare Ränder
                    pinStatusTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    pinStatusTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    JSONPinStatusItem pinStatus = JSONResultCard.PinStatusItem;
                    if (!string.IsNullOrEmpty(pinStatus.Konnektor))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.Konnektor))!, pinStatus.Konnektor);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.Kartenterminal))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.Kartenterminal))!, pinStatus.Kartenterminal);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.CardHandle))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.CardHandle))!, pinStatus.CardHandle);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.CtId))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.CtId))!, pinStatus.CtId);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.MandantId))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.MandantId))!, pinStatus.MandantId);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.WorkPlaceId))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.WorkPlaceId))!, pinStatus.WorkPlaceId);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.Slot))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.Slot))!, pinStatus.Slot);
                    }
                    if (!string.IsNullOrEmpty(pinStatus.PinStatus))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.PinStatus))!, pinStatus.PinStatus);
                    }
                    // A timestamp still at DateTime.MinValue is treated as missing. Any other
                    // value is printed with seconds.
                    if (pinStatus.GetPinStatusTimestamp != default(DateTime))
                    {
                        AddTableRow(pinStatusTable, AttributeGetter.DisplayName<JSONPinStatusItem>(nameof(JSONPinStatusItem.GetPinStatusTimestamp))!, pinStatus.GetPinStatusTimestamp.ToString("dd.MM.yyyy HH:mm:ss"));
                    }
                }

                // cardIndex runs from 1 to Count inside the loop, so this comparison holds on
                // every pass and a separator follows each card, the last one included.
                if (cardIndex <= jsonResult.CardEventResult.Count)
                {
                    AddThinLine(section);
                }

                cardIndex++;
            }
        }


        /// <summary>
        /// Renders one block per entry in KonnektorEventResult: a heading, a base key/value table,
        /// an optional connection-status table, and an optional context-comparison part with nested
        /// grid tables. It ends with a separator. AddEventActions calls it only when EventResult is
        /// empty or null and KonnektorEventResult has entries.
        /// </summary>
        private void KonnektorEvents(Section section, JSONEventResult jsonResult)
        {

            int konnektorIndex = 1;

            // JSONResult.Konnektor in eine Zeile schreiben
            foreach (var JSONResultKonnektor in jsonResult.KonnektorEventResult)
            {
                // The heading names the Konnektor by its Bezeichnung when one is set. Otherwise it
                // falls back to the plain "Daten".
                if (!string.IsNullOrEmpty(JSONResultKonnektor.KonnektorBezeichnung))
                {
                    section.AddParagraph("Daten für Konnektor \"" + JSONResultKonnektor.KonnektorBezeichnung + "\"", "Heading3");
                }
                else
                {
                    section.AddParagraph("Daten", "Heading3");
                }

                // Tabelle für Konnektor-Informationen hinzufügen
                Table konnektorTable = section.AddTable();
                konnektorTable.Borders.Width = 0; // Unsichtbare Ränder
                konnektorTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                konnektorTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                // Konnektor-Informationen hinzufügen
                if (!string.IsNullOrEmpty(JSONResultKonnektor.KonnektorBezeichnung))
                    AddTableRow(konnektorTable, AttributeGetter.DisplayName<JSONKonnektor>(nameof(JSONKonnektor.KonnektorBezeichnung))!, JSONResultKonnektor.KonnektorBezeichnung);
                // Each Konnektor field becomes a row only when it is non-empty.
                if (!string.IsNullOrEmpty(JSONResultKonnektor.KonnektorName))
                    AddTableRow(konnektorTable, AttributeGetter.DisplayName<JSONKonnektor>(nameof(JSONKonnektor.KonnektorName))!, JSONResultKonnektor.KonnektorName);
                if (!string.IsNullOrEmpty(JSONResultKonnektor.IPAddress))
                    AddTableRow(konnektorTable, AttributeGetter.DisplayName<JSONKonnektor>(nameof(JSONKonnektor.IPAddress))!, JSONResultKonnektor.IPAddress);
                if (!string.IsNullOrEmpty(JSONResultKonnektor.KonnektorBeschreibung))
		            AddTableRow(konnektorTable, AttributeGetter.DisplayName<JSONKonnektor>(nameof(JSONKonnektor.KonnektorBeschreibung))!, JSONResultKonnektor.KonnektorBeschreibung);
                if (!string.IsNullOrEmpty(JSONResultKonnektor.Hint))
                    AddTableRow(konnektorTable, AttributeGetter.DisplayName<JSONKonnektor>(nameof(JSONKonnektor.Hint))!, JSONResultKonnektor.Hint);
                if (!string.IsNullOrEmpty(JSONResultKonnektor.Exception))
                    AddTableRow(konnektorTable, AttributeGetter.DisplayName<JSONKonnektor>(nameof(JSONKonnektor.Exception))!, JSONResultKonnektor.Exception);


                // Verbindungsstatus
                if (JSONResultKonnektor.Verbindungsstatus != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Verbindungsstatus", "Heading4");
                    // Tabelle für Verbindungsstatus hinzufügen
                    Table verbindungsstatusTable = section.AddTable();
                    verbindungsstatusTable.Borders.Width = 0; // Unsichtbare Ränder
                    verbindungsstatusTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    verbindungsstatusTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // For LAN, TI and SIS the same pattern repeats: a nullable bool becomes
                    // "Online" or "Offline" (which AddTableRow colours green or red), availability
                    // is printed as "<value> %", and the timestamp is printed with seconds. Fields
                    // that are null are skipped. Here a missing display name becomes an empty
                    // label rather than null.
                    if (JSONResultKonnektor.Verbindungsstatus.LANStatus != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.LANStatus)) ?? "", JSONResultKonnektor.Verbindungsstatus.LANStatus.Value ? "Online" : "Offline");
                    }

                    // For example an availability of 99.5 is printed as "99.5 %" or "99,5 %",
                    // depending on the current culture's number formatting.
                    if (JSONResultKonnektor.Verbindungsstatus.LANStatusAvailability != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.LANStatusAvailability)) ?? "", $"{JSONResultKonnektor.Verbindungsstatus.LANStatusAvailability.Value} %");
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.LANTimestamp != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.LANTimestamp)) ?? "", JSONResultKonnektor.Verbindungsstatus.LANTimestamp.Value.ToString("dd.MM.yyyy HH:mm:ss"));
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.TIStatus != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.TIStatus)) ?? "", JSONResultKonnektor.Verbindungsstatus.TIStatus.Value ? "Online" : "Offline");
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.TIStatusAvailability != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.TIStatusAvailability)) ?? "", $"{JSONResultKonnektor.Verbindungsstatus.TIStatusAvailability.Value} %");
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.TITimestamp != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.TITimestamp)) ?? "", JSONResultKonnektor.Verbindungsstatus.TITimestamp.Value.ToString("dd.MM.yyyy HH:mm:ss"));
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.SISStatus != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.SISStatus)) ?? "", JSONResultKonnektor.Verbindungsstatus.SISStatus.Value ? "Online" : "Offline");
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.SISStatusAvailability != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.SISStatusAvailability)) ?? "", $"{JSONResultKonnektor.Verbindungsstatus.SISStatusAvailability.Value} %");
                    }

                    if (JSONResultKonnektor.Verbindungsstatus.SISTimestamp != null)
                    {
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONKonnektorConnectionStatus>(nameof(JSONKonnektorConnectionStatus.SISTimestamp)) ?? "", JSONResultKonnektor.Verbindungsstatus.SISTimestamp.Value.ToString("dd.MM.yyyy HH:mm:ss"));
                    }
                }

                // Kontexte
                if (JSONResultKonnektor.Kontexte != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Kontextabgleich", "Heading4");
                    // Tabelle für Konnektorkontexte hinzufügen
                    Table kontextTable = section.AddTable();
                    kontextTable.Borders.Width = 0; // Unsichtbare Ränder
                    kontextTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    kontextTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // Both context counts are printed as plain integers. A count of 0 still shows,
                    // because "0" is not an empty string.
                    if (JSONResultKonnektor.Kontexte.ContextsOnKonnektor != null)
                    {
                        AddTableRow(kontextTable, AttributeGetter.DisplayName<JSONKonnektorContextInfos>(nameof(JSONKonnektorContextInfos.ContextsOnKonnektor))!, JSONResultKonnektor.Kontexte.ContextsOnKonnektor.Value.ToString());
                    }

                    if (JSONResultKonnektor.Kontexte.ContextsInTMS != null)
                    {
                        AddTableRow(kontextTable, AttributeGetter.DisplayName<JSONKonnektorContextInfos>(nameof(JSONKonnektorContextInfos.ContextsInTMS))!, JSONResultKonnektor.Kontexte.ContextsInTMS.Value.ToString());
                    }

                    // NewContexts hinzufügen (Neue Kontexte)
                    if (JSONResultKonnektor.Kontexte.NewContexts != null && JSONResultKonnektor.Kontexte.NewContexts.Count > 0)
                    {
                        // Sub-tables appear only for non-empty lists. The caption text comes from
                        // Report.GetNeueKontexteLabel, which receives the whole Kontexte object.
                        AddKontextTable(section, Report.GetNeueKontexteLabel(JSONResultKonnektor.Kontexte), JSONResultKonnektor.Kontexte.NewContexts);
                    }

                    // ContextsOnlyInTMS hinzufügen (im TMS gelöschte Kontexte)
                    if (JSONResultKonnektor.Kontexte.ContextsOnlyInTMS != null && JSONResultKonnektor.Kontexte.ContextsOnlyInTMS.Count > 0)
                    {
                        // Contexts that exist only in the TMS get their own grid. The caption
                        // comes from Report.GetGeloeschteKontexteLabel.
                        AddKontextTable(section, Report.GetGeloeschteKontexteLabel(JSONResultKonnektor.Kontexte), JSONResultKonnektor.Kontexte.ContextsOnlyInTMS);
                    }
                }

                // As in KartenEvents, the index never exceeds the count inside the loop, so every
                // Konnektor block, the last included, ends with a separator.
                if (konnektorIndex <= jsonResult.KonnektorEventResult.Count)
                {
                    AddThinLine(section);
                }

                konnektorIndex++;
            }
        }

        /// <summary>
        /// Draws a captioned three-column grid (Mandant, client system, workplace) for a list of
        /// Konnektor contexts. The caller passes a list that is already known to be non-empty.
        /// Unlike the key/value tables, this one has visible 0.25 pt light gray borders, and it
        /// writes rows directly without going through AddTableRow, so empty values still produce
        /// rows.
        /// </summary>
        private void AddKontextTable(Section section, string titel, List<JSONKonnektorContext> kontexte)
        {
            section.AddParagraph();
            section.AddParagraph(titel + ":", "Heading4");
            
            // Tabelle für Kontextdaten erstellen
            Table table = section.AddTable();
            // Three 5 cm columns give 15 cm, the same total width as the two-column tables.
            table.Borders.Width = Unit.FromPoint(0.25);
            table.Borders.Color = Colors.LightGray;
            table.AddColumn(Unit.FromCentimeter(5));
            table.AddColumn(Unit.FromCentimeter(5));
            table.AddColumn(Unit.FromCentimeter(5));

            // Kopfzeile der Tabelle hinzufügen
            Row headerRow = table.AddRow();
            headerRow.Shading.Color = Colors.LightGray; // Farbe der Kopfzeile
            headerRow.Height = Unit.FromCentimeter(0.4); // Höhe der Kopfzeile

            // Header labels come from the display attributes on JSONKonnektorContext and are
            // bolded per paragraph, with a gray shaded background.
            headerRow.Cells[0].AddParagraph(AttributeGetter.DisplayName<JSONKonnektorContext>(nameof(JSONKonnektorContext.MandantId))).Format.Font.Bold = true;
            headerRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;

            headerRow.Cells[1].AddParagraph(AttributeGetter.DisplayName<JSONKonnektorContext>(nameof(JSONKonnektorContext.ClientSystemId))).Format.Font.Bold = true;
            headerRow.Cells[1].VerticalAlignment = VerticalAlignment.Center;

            headerRow.Cells[2].AddParagraph(AttributeGetter.DisplayName<JSONKonnektorContext>(nameof(JSONKonnektorContext.WorkplaceId))).Format.Font.Bold = true;
            headerRow.Cells[2].VerticalAlignment = VerticalAlignment.Center;

            // Kontexte
            foreach (var kontext in kontexte.OrderBy(k => k.MandantId).ThenBy(k => k.ClientSystemId).ThenBy(k => k.WorkplaceId))
            {
                // Rows are emitted sorted by MandantId, then ClientSystemId, then WorkplaceId,
                // using default string ordering. The sort happens in a new sequence, so the
                // caller's list keeps its order. Null values sort first and are printed as empty
                // cells.
                Row kontextRow = table.AddRow();
                kontextRow.Cells[0].AddParagraph(kontext.MandantId ?? "");
                kontextRow.Cells[1].AddParagraph(kontext.ClientSystemId ?? "");
                kontextRow.Cells[2].AddParagraph(kontext.WorkplaceId ?? "");
            }
        }


        /// <summary>
        /// Renders one block per card-terminal result in EventResult. Each block has a heading, a
        /// base key/value table, and then a series of optional sub-blocks (script results, status,
        /// settings, MAC addresses, credentials, gSMC-KT, network, firmware, remote PIN,
        /// announcement, history, pairing keys, slot and connection data), each shown only when its
        /// object is non-null. AddEventActions prefers this method whenever EventResult has
        /// entries.
        /// </summary>
        private void KartenterminalEvents(Section section, JSONEventResult jsonResult)
        {

            // Only used for the separator check after each terminal.
            int eventResultIndex = 1;

            // For each terminal the sub-blocks are written in the fixed order below, so reordering
            // these if-blocks reorders the PDF.
            foreach (var JSONResultCT in jsonResult.EventResult)
            {
                // heading 
                string? actionName = jsonResult.Event.Actionname;

                // Only null triggers the fallback heading. An empty name yields a heading with
                // empty quotes.
                if (JSONResultCT.CardTerminalName != null)
                {
                    section.AddParagraph("Daten für KT \"" + JSONResultCT.CardTerminalName + "\"", "Heading3");
                }
                else
                {
                    section.AddParagraph("Daten", "Heading3");
                }
                
                // Tabelle für Daten hinzufügen
                Table ctTable = section.AddTable();
                ctTable.Borders.Width = 0; // Rahmenbreite auf 0 setzen für unsichtbare Ränder

                // Columns definieren
                ctTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                ctTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                // The base table shows name, IP, MAC, hint and exception, each only when
                // non-empty.
                if (!string.IsNullOrEmpty(JSONResultCT.CardTerminalName))
                    AddTableRow(ctTable, AttributeGetter.DisplayName<JSONCardTerminal>(nameof(JSONCardTerminal.CardTerminalName)) ?? "", JSONResultCT.CardTerminalName);

                if (!string.IsNullOrEmpty(JSONResultCT.IPAddress))
                    AddTableRow(ctTable, AttributeGetter.DisplayName<JSONCardTerminal>(nameof(JSONCardTerminal.IPAddress)) ?? "", JSONResultCT.IPAddress);

                if (!string.IsNullOrEmpty(JSONResultCT.MACAddress))
                    AddTableRow(ctTable, AttributeGetter.DisplayName<JSONCardTerminal>(nameof(JSONCardTerminal.MACAddress)) ?? "", JSONResultCT.MACAddress);

                if (!string.IsNullOrEmpty(JSONResultCT.Hint))
                    AddTableRow(ctTable, AttributeGetter.DisplayName<JSONCardTerminal>(nameof(JSONCardTerminal.Hint)) ?? "", JSONResultCT.Hint);

                if (!string.IsNullOrEmpty(JSONResultCT.Exception))
                    AddTableRow(ctTable, AttributeGetter.DisplayName<JSONCardTerminal>(nameof(JSONCardTerminal.Exception)) ?? "", JSONResultCT.Exception);

                // Skript-Ergebnisse
                if (JSONResultCT.ConfigScriptResults != null && JSONResultCT.ConfigScriptResults.Count > 0)
                {
                    section.AddParagraph();
                    section.AddParagraph("Skript-Ergebnisse", "Heading4");

                    // currentBrickName and brickTable carry state across the loop iterations. A
                    // new titled table starts only when BrickName differs from the previous
                    // item's, so grouping works on consecutive runs. For example the sequence A,
                    // A, B, A produces three tables: A, B and A again.
                    string? currentBrickName = null;
                    Table? brickTable = null;

                    foreach (var cardTerminalConfigurationItem in JSONResultCT.ConfigScriptResults)
                    {
                        // A null BrickName becomes "". currentBrickName starts as null, so the
                        // first item always opens a table and brickTable is set before the first
                        // AddRow.
                        var brickName = cardTerminalConfigurationItem.BrickName ?? "";

                        // Wenn der Brickname neu ist → neuer Titel + Tabelle
                        if (brickName != currentBrickName)
                        {
                            // A run with an empty BrickName still gets its own bordered table,
                            // just without a bold title line.
                            if (!string.IsNullOrEmpty(brickName))
                            {
                                var titleParagraph = section.AddParagraph(brickName);
                                titleParagraph.Format.Font.Bold = true;
                                titleParagraph.Format.Font.Size = 9;
                                titleParagraph.Format.SpaceBefore = Unit.FromCentimeter(0.2);
                                titleParagraph.Format.SpaceAfter = Unit.FromCentimeter(0.1);
                            }

                            // Neue Tabelle mit Rand + Trennung
                            brickTable = section.AddTable();
                            // Bordered grid with 1 pt cell padding, and a shaded
                            // "Eigenschaft"/"Wert" header repeated for every brick group.
                            brickTable.Borders.Width = Unit.FromPoint(0.25);
                            brickTable.Borders.Color = Colors.LightGray;
                            brickTable.TopPadding = Unit.FromPoint(1);      
                            brickTable.BottomPadding = Unit.FromPoint(1);
                            brickTable.AddColumn(Unit.FromCentimeter(5));   // Field
                            brickTable.AddColumn(Unit.FromCentimeter(10));  // Value

                            // Kopfzeile
                            Row headerRow = brickTable.AddRow();
                            headerRow.Shading.Color = Colors.LightGray; // Farbe der Kopfzeile
                            headerRow.Height = Unit.FromCentimeter(0.4); // Höhe der Kopfzeile
                            headerRow.Cells[0].AddParagraph("Eigenschaft").Format.Font.Bold = true;
                            headerRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                            headerRow.Cells[1].AddParagraph("Wert").Format.Font.Bold = true;
                            headerRow.Cells[1].VerticalAlignment = VerticalAlignment.Center;

                            // Remembering the name here groups the following items with the same
                            // name into this table.
                            currentBrickName = brickName;
                        }

                        // Zeile in aktuelle Tabelle
                        var row = brickTable.AddRow();
                        // Rows are written directly rather than through AddTableRow, so items with
                        // an empty Field or Value still appear, and no Ja/Nein colouring is
                        // applied.
                        row.TopPadding = Unit.FromPoint(1);      
                        row.BottomPadding = Unit.FromPoint(1);

                        // Space before and after is zeroed to keep the rows compact inside the 1
                        // pt padding.
                        var propParagraph = row.Cells[0].AddParagraph(cardTerminalConfigurationItem.Field ?? "");
                        var valueParagraph = row.Cells[1].AddParagraph(cardTerminalConfigurationItem.Value ?? "");

                        // Entferne zusätzliche Abstände zwischen den Zeilen
                        propParagraph.Format.SpaceBefore = 0;
                        propParagraph.Format.SpaceAfter = 0;
                        valueParagraph.Format.SpaceBefore = 0;
                        valueParagraph.Format.SpaceAfter = 0;
                        

                        // A failed script item is highlighted with a bold field name and a red
                        // value.
                        if (cardTerminalConfigurationItem.IsError)
                        {
                            propParagraph.Format.Font.Bold = true;
                            valueParagraph.Format.Font.Color = Colors.Red;
                        }
                    }
                }

                // Verbindungsstatus
                if (JSONResultCT.Verbindungsstatus != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Verbindungsstatus", "Heading4");
                    // Tabelle für Verbindungsstatus hinzufügen
                    Table verbindungsstatusTable = section.AddTable();
                    verbindungsstatusTable.Borders.Width = 0; // Unsichtbare Ränder
                    verbindungsstatusTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    verbindungsstatusTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // The connection row is always written, since Connected is a plain bool.
                    // "Verbunden" or "Nicht Verbunden" is then coloured green or red by
                    // AddTableRow.
                    AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONCardTerminalConnectionStatus>(nameof(JSONCardTerminalConnectionStatus.Connected)) ?? "", JSONResultCT.Verbindungsstatus.Connected ? "Verbunden" : "Nicht Verbunden");

                    // Availability is optional and is printed with a percent sign when present.
                    if (JSONResultCT.Verbindungsstatus.availability != null){
                        AddTableRow(verbindungsstatusTable, AttributeGetter.DisplayName<JSONCardTerminalConnectionStatus>(nameof(JSONCardTerminalConnectionStatus.availability)) ?? "", $"{JSONResultCT.Verbindungsstatus.availability.Value} %");
                    }
                }

                // Einstellungen
                if (JSONResultCT.Einstellungen != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Einstellungen", "Heading4");
                    // Tabelle für Einstellungen hinzufügen
                    Table einstellungenTable = section.AddTable();
                    einstellungenTable.Borders.Width = 0; // Unsichtbare Ränder
                    einstellungenTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    einstellungenTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // Each administration setting is added only when non-empty.
                    if (!string.IsNullOrEmpty(JSONResultCT.Einstellungen.deviceName))
                    {
                        AddTableRow(einstellungenTable, AttributeGetter.DisplayName<JSONCardTerminalAdministrationParameter>(nameof(JSONCardTerminalAdministrationParameter.deviceName)) ?? "", JSONResultCT.Einstellungen.deviceName);
                    }

                    if (!string.IsNullOrEmpty(JSONResultCT.Einstellungen.environment))
                    {
                        AddTableRow(einstellungenTable, AttributeGetter.DisplayName<JSONCardTerminalAdministrationParameter>(nameof(JSONCardTerminalAdministrationParameter.environment)) ?? "", JSONResultCT.Einstellungen.environment);
                    }

                    if (!string.IsNullOrEmpty(JSONResultCT.Einstellungen.idleScreenMessage))
                    {
                        AddTableRow(einstellungenTable, AttributeGetter.DisplayName<JSONCardTerminalAdministrationParameter>(nameof(JSONCardTerminalAdministrationParameter.idleScreenMessage)) ?? "", JSONResultCT.Einstellungen.idleScreenMessage);
                    }
                }
                
                // MacAddresses
                if (JSONResultCT.MacAddresses != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("MAC-Adressen", "Heading4");
                    // Tabelle für MAC-Adressen hinzufügen
                    Table macTable = section.AddTable();
                    macTable.Borders.Width = 0; // Unsichtbare Ränder
                    macTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    macTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    if (!string.IsNullOrEmpty(JSONResultCT.MacAddresses.ethernetMacAddress))
                    {
                        AddTableRow(macTable, AttributeGetter.DisplayName<JSONCardTerminalMacAddresses>(nameof(JSONCardTerminalMacAddresses.ethernetMacAddress)) ?? "", JSONResultCT.MacAddresses.ethernetMacAddress);
                    }

                    if (!string.IsNullOrEmpty(JSONResultCT.MacAddresses.usbMacAddress))
                    {
                        AddTableRow(macTable, AttributeGetter.DisplayName<JSONCardTerminalMacAddresses>(nameof(JSONCardTerminalMacAddresses.usbMacAddress)) ?? "", JSONResultCT.MacAddresses.usbMacAddress);
                    }

                    if (!string.IsNullOrEmpty(JSONResultCT.MacAddresses.usbHostMacAddress))
                    {
                        AddTableRow(macTable, AttributeGetter.DisplayName<JSONCardTerminalMacAddresses>(nameof(JSONCardTerminalMacAddresses.usbHostMacAddress)) ?? "", JSONResultCT.MacAddresses.usbHostMacAddress);
                    }
                }

                // Credentials
                if (JSONResultCT.Credentials != null)
                {
                    // Only the user name is printed from the credentials object.
                    section.AddParagraph();
                    section.AddParagraph("Credentials", "Heading4");
                    // Tabelle für Credentials hinzufügen
                    Table credentialsTable = section.AddTable();
                    credentialsTable.Borders.Width = 0; // Unsichtbare Ränder
                    credentialsTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    credentialsTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // Nutzer hinzufügen, Passwort nicht anzeigen
                    AddTableRow(credentialsTable, AttributeGetter.DisplayName<JSONCardTerminalCredentialParameter>(nameof(JSONCardTerminalCredentialParameter.Benutzer)) ?? "", JSONResultCT.Credentials.Benutzer);
                }

                //gSMCKT
                if (JSONResultCT.gSMCKT != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("gSMC-KT", "Heading4");
                    // Tabelle für gSMCKT hinzufügen
                    Table gSMCKTTable = section.AddTable();
                    gSMCKTTable.Borders.Width = 0; // Unsichtbare Ränder
                    gSMCKTTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    gSMCKTTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // gSMCKT-Informationen hinzufügen
                    AddTableRow(gSMCKTTable, AttributeGetter.DisplayName<JSONgSMCKTParameter>(nameof(JSONgSMCKTParameter.smcktSerialNumber)) ?? "", JSONResultCT.gSMCKT.smcktSerialNumber);
                    // The four gSMC-KT fields are passed without their own checks. AddTableRow
                    // drops any that are null or empty, while the expiration date always prints,
                    // as dd.MM.yyyy.
                    AddTableRow(gSMCKTTable, AttributeGetter.DisplayName<JSONgSMCKTParameter>(nameof(JSONgSMCKTParameter.smcktProductTypeVersion)) ?? "", JSONResultCT.gSMCKT.smcktProductTypeVersion);
                    AddTableRow(gSMCKTTable, AttributeGetter.DisplayName<JSONgSMCKTParameter>(nameof(JSONgSMCKTParameter.smcktPersonalization)) ?? "", JSONResultCT.gSMCKT.smcktPersonalization);
                    AddTableRow(gSMCKTTable, AttributeGetter.DisplayName<JSONgSMCKTParameter>(nameof(JSONgSMCKTParameter.smcktExpirationDate))??"", JSONResultCT.gSMCKT.smcktExpirationDate.ToString("dd.MM.yyyy"));
                }

                // Netzwerk
                if (JSONResultCT.Netzwerk != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Netzwerk", "Heading4");
                    // Tabelle für Netzwerkinformationen hinzufügen
                    Table netzwerkTable = section.AddTable();
                    netzwerkTable.Borders.Width = 0; // Unsichtbare Ränder
                    netzwerkTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    netzwerkTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // Netzwerkinformationen hinzufügen
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.activeInterface)), JSONResultCT.Netzwerk.activeInterface);
                    // useDhcp becomes "Ja" or "Nein", which AddTableRow colours green or red. The
                    // string fields rely on AddTableRow to drop empty values.
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.useDhcp)), JSONResultCT.Netzwerk.useDhcp ? "Ja" : "Nein");
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.ipAddress)), JSONResultCT.Netzwerk.ipAddress);
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.ipNetmask)), JSONResultCT.Netzwerk.ipNetmask);
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.dns1)), JSONResultCT.Netzwerk.dns1);
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.dns2)), JSONResultCT.Netzwerk.dns2);
                    AddTableRow(netzwerkTable, AttributeGetter.DisplayName<JSONCardTerminalNetworkParameter>(nameof(JSONCardTerminalNetworkParameter.gateway)), JSONResultCT.Netzwerk.gateway);
                }

                // Firmware
                if (JSONResultCT.Firmware != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Firmware", "Heading4");
                    // Tabelle für Firmware hinzufügen
                    Table firmwareTable = section.AddTable();
                    firmwareTable.Borders.Width = 0; // Unsichtbare Ränder
                    firmwareTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    firmwareTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // Firmwareinformationen hinzufügen
                    AddTableRow(firmwareTable, AttributeGetter.DisplayName<JSONCardTerminalFirmwareParameter>(nameof(JSONCardTerminalFirmwareParameter.productType)), JSONResultCT.Firmware.productType);
                    // Firmware rows likewise rely on AddTableRow's empty-value filter.
                    AddTableRow(firmwareTable, AttributeGetter.DisplayName<JSONCardTerminalFirmwareParameter>(nameof(JSONCardTerminalFirmwareParameter.productTypeVersion)), JSONResultCT.Firmware.productTypeVersion);
                    AddTableRow(firmwareTable, AttributeGetter.DisplayName<JSONCardTerminalFirmwareParameter>(nameof(JSONCardTerminalFirmwareParameter.fwVersion)), JSONResultCT.Firmware.fwVersion);
                    AddTableRow(firmwareTable, AttributeGetter.DisplayName<JSONCardTerminalFirmwareParameter>(nameof(JSONCardTerminalFirmwareParameter.bootloaderVersion)), JSONResultCT.Firmware.bootloaderVersion);
                }

                // Remote-PIN
                if (JSONResultCT.RemotePin != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Remote-PIN", "Heading4");
                    // Tabelle für Remote-PIN hinzufügen
                    Table remotePINTable = section.AddTable();
                    remotePINTable.Borders.Width = 0; // Unsichtbare Ränder
                    remotePINTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    remotePINTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // RemotePIN-Informationen hinzufügen
                    if (!string.IsNullOrEmpty(JSONResultCT.RemotePin.remotePin1))
                    {
                        // Each of the four remote-PIN entries is printed only when non-empty.
                        AddTableRow(remotePINTable, AttributeGetter.DisplayName<JSONCardTerminalRemotePIN>(nameof(JSONCardTerminalRemotePIN.remotePin1)), JSONResultCT.RemotePin.remotePin1);
                    }
                    if (!string.IsNullOrEmpty(JSONResultCT.RemotePin.remotePin2))
                    {
                        AddTableRow(remotePINTable, AttributeGetter.DisplayName<JSONCardTerminalRemotePIN>(nameof(JSONCardTerminalRemotePIN.remotePin2)), JSONResultCT.RemotePin.remotePin2);
                    }
                    if (!string.IsNullOrEmpty(JSONResultCT.RemotePin.remotePin3))
                    {
                        AddTableRow(remotePINTable, AttributeGetter.DisplayName<JSONCardTerminalRemotePIN>(nameof(JSONCardTerminalRemotePIN.remotePin3)), JSONResultCT.RemotePin.remotePin3);
                    }
                    if (!string.IsNullOrEmpty(JSONResultCT.RemotePin.remotePin4))
                    {
                        AddTableRow(remotePINTable, AttributeGetter.DisplayName<JSONCardTerminalRemotePIN>(nameof(JSONCardTerminalRemotePIN.remotePin4)), JSONResultCT.RemotePin.remotePin4);
                    }
                }

                // Announcement
                if (JSONResultCT.Announcement != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Service Announcement", "Heading4");
                    // Tabelle für Service Announcement hinzufügen
                    Table announcementTable = section.AddTable();
                    announcementTable.Borders.Width = 0; // Unsichtbare Ränder
                    announcementTable.AddColumn(Unit.FromCentimeter(5)); // Breite der ersten Spalte (Keys)
                    announcementTable.AddColumn(Unit.FromCentimeter(10)); // Breite der zweiten Spalte (Values)

                    // Service Announcement Informationen hinzufügen
                    AddTableRow(announcementTable, AttributeGetter.DisplayName<JSONCardTerminalAnnouncementParameter>(nameof(JSONCardTerminalAnnouncementParameter.serviceAnnouncementActive)), JSONResultCT.Announcement.serviceAnnouncementActive ? "Ja" : "Nein");
                    // The interval and the unicast flag are written with ToString(), so they
                    // always produce a row. The active flag is shown as a coloured Ja/Nein.
                    AddTableRow(announcementTable, AttributeGetter.DisplayName<JSONCardTerminalAnnouncementParameter>(nameof(JSONCardTerminalAnnouncementParameter.serviceAnnouncementIntervall)), JSONResultCT.Announcement.serviceAnnouncementIntervall.ToString());
                    AddTableRow(announcementTable, AttributeGetter.DisplayName<JSONCardTerminalAnnouncementParameter>(nameof(JSONCardTerminalAnnouncementParameter.serviceAnnouncementUnicast)), JSONResultCT.Announcement.serviceAnnouncementUnicast.ToString());
                    AddTableRow(announcementTable, AttributeGetter.DisplayName<JSONCardTerminalAnnouncementParameter>(nameof(JSONCardTerminalAnnouncementParameter.serviceAnnouncementIpAddress)), JSONResultCT.Announcement.serviceAnnouncementIpAddress);
                }

                // Kartenterminalhistorie
                if (JSONResultCT.Kartenterminalhistorie != null)
                {
                    // A non-null but empty history prints a "Keine Kartenterminal-Historie
                    // gefunden." line instead of a table. A null history prints nothing at all.
                    if (JSONResultCT.Kartenterminalhistorie.Count > 0)
                    {
                        section.AddParagraph();
                        section.AddParagraph("Kartenterminal-Historie", "Heading4");

                        // Erstelle die Tabelle
                        Table ktHistoryTable = section.AddTable();
                        // No borders and no horizontal cell padding. The 4 cm + 4 cm + 8 cm
                        // columns give 16 cm, slightly wider than the 15 cm key/value tables.
                        ktHistoryTable.Borders.Width = 0;
                        ktHistoryTable.LeftPadding = Unit.FromCentimeter(0);
                        ktHistoryTable.RightPadding = Unit.FromCentimeter(0);

                        // Spalten definieren
                        ktHistoryTable.AddColumn(Unit.FromCentimeter(4)); // Datum/Zeit
                        ktHistoryTable.AddColumn(Unit.FromCentimeter(4)); // Benutzer
                        ktHistoryTable.AddColumn(Unit.FromCentimeter(8)); // Aktion

                        // Kopfzeile hinzufügen
                        Row headerRow = ktHistoryTable.AddRow();
                        headerRow.Shading.Color = Colors.LightGray; // Farbe der Kopfzeile
                        headerRow.Height = Unit.FromCentimeter(0.4); // Höhe der Kopfzeile
                        headerRow.Cells[0].AddParagraph(AttributeGetter.DisplayName<JSONCardTerminalHistory>(nameof(JSONCardTerminalHistory.DatumZeit))).Format.Font.Bold = true;
                        headerRow.Cells[0].Format.Alignment = ParagraphAlignment.Center; // Header-Cell zentriert
                        headerRow.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                        headerRow.Cells[0].Borders.Bottom.Width = 0;

                        headerRow.Cells[1].AddParagraph(AttributeGetter.DisplayName<JSONCardTerminalHistory>(nameof(JSONCardTerminalHistory.Benutzer))).Format.Font.Bold = true;
                        headerRow.Cells[1].Format.Alignment = ParagraphAlignment.Center; // Header-Cell zentriert
                        headerRow.Cells[1].VerticalAlignment = VerticalAlignment.Center;
                        headerRow.Cells[1].Borders.Bottom.Width = 0;

                        headerRow.Cells[2].AddParagraph(AttributeGetter.DisplayName<JSONCardTerminalHistory>(nameof(JSONCardTerminalHistory.Aktion))).Format.Font.Bold = true;
                        headerRow.Cells[2].Format.Alignment = ParagraphAlignment.Center; // Header-Cell zentriert
                        headerRow.Cells[2].VerticalAlignment = VerticalAlignment.Center;
                        headerRow.Cells[2].Borders.Bottom.Width = 0;

                        // Datenzeilen hinzufügen
                        foreach (var historyEntry in JSONResultCT.Kartenterminalhistorie!)
                        {
                            // Each history entry becomes a row with the timestamp to the minute,
                            // the user centred, and the action left-aligned, plus 0.2 cm vertical
                            // padding.
                            Row dataRow = ktHistoryTable.AddRow();

                            dataRow.Cells[0].AddParagraph(historyEntry.DatumZeit.ToString("dd.MM.yyyy HH:mm"));
                            dataRow.Cells[0].Format.Alignment = ParagraphAlignment.Center; // Datum zentriert

                            dataRow.Cells[1].AddParagraph(historyEntry.Benutzer);
                            dataRow.Cells[1].Format.Alignment = ParagraphAlignment.Center; // Benutzer zentriert

                            dataRow.Cells[2].AddParagraph(historyEntry.Aktion);
                            dataRow.Cells[2].Format.Alignment = ParagraphAlignment.Left; // Aktion linksbündig

                            // Padding is set after the cells are filled. It applies to the whole
                            // row either way.
                            dataRow.TopPadding = Unit.FromCentimeter(0.2); // Abstand oben
                            dataRow.BottomPadding = Unit.FromCentimeter(0.2); // Abstand unten
                        }
                    }
                    else
                    {
                        // Kein Eintrag gefunden
                        section.AddParagraph("Keine Kartenterminal-Historie gefunden.", "Heading4");
                    }
                }

                // Pairing-Information (optional)
                if (JSONResultCT.PairingInfo != null)
                {
                    // Pairing data is printed as indented paragraphs, not a table: a line per
                    // block, a "Key <id>:" line per public key, then the key itself split into
                    // grouped lines by FormatKeyForPDF.
                    section.AddParagraph();
                    section.AddParagraph("Pairing-Informationen", "Heading4");

                    // PairingBlocks and each block's publicKeys are iterated without null checks,
                    // so both must be non-null whenever PairingInfo is set.
                    foreach (var block in JSONResultCT.PairingInfo.PairingBlocks)
                    {
                        var blockParagraph = section.AddParagraph($"Pairing Block {block.id}:");
                        blockParagraph.Format.SpaceAfter = Unit.FromCentimeter(0.2);
                        blockParagraph.Format.LeftIndent = Unit.FromCentimeter(0.25);  
                        
                        foreach (var key in block.publicKeys)
                        {
                            var keyParagraph = section.AddParagraph($"Key {key.id}:");
                            keyParagraph.Format.Font.Size = 8;
                            keyParagraph.Format.SpaceBefore = Unit.FromCentimeter(0.1);
                            keyParagraph.Format.SpaceAfter = Unit.FromCentimeter(0.1);
                            keyParagraph.Format.LeftIndent = Unit.FromCentimeter(0.5);
                            
                            // With groups of 16 characters and four groups per line, each printed
                            // line holds up to 64 key characters.
                            var formattedKeys = FormatKeyForPDF(key.key, 16);
                            foreach (var groupedKey in formattedKeys)
                            {
                                var keyGroupParagraph = section.AddParagraph(groupedKey);
                                keyGroupParagraph.Format.Font.Size = 8;
                                keyGroupParagraph.Format.LeftIndent = Unit.FromCentimeter(0.5);
                                keyGroupParagraph.Format.SpaceAfter = Unit.FromCentimeter(0.1);
                            }
                        }
                    }
                }

                // 2. Einstellungen
                if (JSONResultCT.Einstellungen != null)
                {
                    // When Einstellungen is set, this second settings table is also written. It
                    // passes every value straight to AddTableRow, which drops the empty ones.
                    section.AddParagraph();
                    section.AddParagraph("Einstellungen", "Heading4");
                    Table einstellungenTable = section.AddTable();
                    einstellungenTable.Borders.Width = 0;
                    einstellungenTable.AddColumn(Unit.FromCentimeter(5)); 
                    einstellungenTable.AddColumn(Unit.FromCentimeter(10));

                    // No ?? fallback is used here, so the label is whatever DisplayName returns.
                    AddTableRow(einstellungenTable, AttributeGetter.DisplayName<JSONCardTerminalAdministrationParameter>(nameof(JSONCardTerminalAdministrationParameter.deviceName)), JSONResultCT.Einstellungen.deviceName);
                    AddTableRow(einstellungenTable, AttributeGetter.DisplayName<JSONCardTerminalAdministrationParameter>(nameof(JSONCardTerminalAdministrationParameter.environment)), JSONResultCT.Einstellungen.environment);
                    AddTableRow(einstellungenTable, AttributeGetter.DisplayName<JSONCardTerminalAdministrationParameter>(nameof(JSONCardTerminalAdministrationParameter.idleScreenMessage)), JSONResultCT.Einstellungen.idleScreenMessage);
                }

                // 3. MacAddresses
                if (JSONResultCT.MacAddresses != null)
                {
                    // A second MAC-address table follows when MacAddresses is set. Empty addresses
                    // are dropped by AddTableRow instead of by explicit checks.
                    section.AddParagraph();
                    section.AddParagraph("MAC-Adressen", "Heading4");
                    Table macTable = section.AddTable();
                    macTable.Borders.Width = 0;
                    macTable.AddColumn(Unit.FromCentimeter(5)); 
                    macTable.AddColumn(Unit.FromCentimeter(10));

                    AddTableRow(macTable, AttributeGetter.DisplayName<JSONCardTerminalMacAddresses>(nameof(JSONCardTerminalMacAddresses.ethernetMacAddress)), JSONResultCT.MacAddresses.ethernetMacAddress);
                    AddTableRow(macTable, AttributeGetter.DisplayName<JSONCardTerminalMacAddresses>(nameof(JSONCardTerminalMacAddresses.usbMacAddress)), JSONResultCT.MacAddresses.usbMacAddress);
                    AddTableRow(macTable, AttributeGetter.DisplayName<JSONCardTerminalMacAddresses>(nameof(JSONCardTerminalMacAddresses.usbHostMacAddress)), JSONResultCT.MacAddresses.usbHostMacAddress);
                }

                // 6. KonnektorConnectivityStatus
                if (JSONResultCT.KonnektorConnectivityStatus != null)
                {
                    // Shows the terminal's view of its Konnektor connection, with optional status
                    // text, Konnektor IP and timestamp.
                    section.AddParagraph();
                    section.AddParagraph("Konnektorverbindungsstatus", "Heading4");
                    Table connectivityTable = section.AddTable();
                    connectivityTable.Borders.Width = 0;
                    connectivityTable.AddColumn(Unit.FromCentimeter(5)); 
                    connectivityTable.AddColumn(Unit.FromCentimeter(10));

                    // Verbunden is dereferenced with .Value, so it must hold a value whenever
                    // KonnektorConnectivityStatus is present. A null there throws
                    // InvalidOperationException.
                    AddTableRow(connectivityTable, AttributeGetter.DisplayName<JSONCardTerminalKonnectorConnectivityStatus>(nameof(JSONCardTerminalKonnectorConnectivityStatus.Verbunden)), JSONResultCT.KonnektorConnectivityStatus.Verbunden!.Value ? "Verbunden" : "Nicht Verbunden");
                    // Each optional connectivity field is checked separately, so only the
                    // Verbunden row is guaranteed.
                    if (JSONResultCT.KonnektorConnectivityStatus.Verbindungsstatus != null)
                    {
                        AddTableRow(connectivityTable, AttributeGetter.DisplayName<JSONCardTerminalKonnectorConnectivityStatus>(nameof(JSONCardTerminalKonnectorConnectivityStatus.Verbindungsstatus)), JSONResultCT.KonnektorConnectivityStatus.Verbindungsstatus);
                    }
                    if (!string.IsNullOrEmpty(JSONResultCT.KonnektorConnectivityStatus.KonnektorIp))
                    {
                        AddTableRow(connectivityTable, AttributeGetter.DisplayName<JSONCardTerminalKonnectorConnectivityStatus>(nameof(JSONCardTerminalKonnectorConnectivityStatus.KonnektorIp)), JSONResultCT.KonnektorConnectivityStatus.KonnektorIp);
                    }
                    if (JSONResultCT.KonnektorConnectivityStatus.Zeitpunkt != null)
                    {
                        AddTableRow(connectivityTable, AttributeGetter.DisplayName<JSONCardTerminalKonnectorConnectivityStatus>(nameof(JSONCardTerminalKonnectorConnectivityStatus.Zeitpunkt)), JSONResultCT.KonnektorConnectivityStatus.Zeitpunkt.Value.ToString("dd.MM.yyyy HH:mm"));
                    }
                }

                // 7. SMCBs
                if (JSONResultCT.SMCBs != null)
                {
                    // All SMC-B entries share one table, written as four consecutive rows per card
                    // with no divider between cards.
                    section.AddParagraph();
                    section.AddParagraph("SMC-Bs", "Heading4");
                    Table smcbTable = section.AddTable();
                    smcbTable.Borders.Width = 0;
                    smcbTable.AddColumn(Unit.FromCentimeter(5)); 
                    smcbTable.AddColumn(Unit.FromCentimeter(10));

                    // Serial number and PIN status can be dropped by AddTableRow when empty. The
                    // attempt count and slot number are converted with ToString() and always
                    // print.
                    foreach (var smcb in JSONResultCT.SMCBs)
                    {
                        // The four rows for each card are written in this order.
                        AddTableRow(smcbTable, AttributeGetter.DisplayName<JSONSMCBParameter>(nameof(JSONSMCBParameter.smcbSerialNumber))!, smcb.smcbSerialNumber);
                        AddTableRow(smcbTable, AttributeGetter.DisplayName<JSONSMCBParameter>(nameof(JSONSMCBParameter.pinStatus))!, smcb.pinStatus);
                        AddTableRow(smcbTable, AttributeGetter.DisplayName<JSONSMCBParameter>(nameof(JSONSMCBParameter.remainingAttempts))!, smcb.remainingAttempts.ToString());
                        AddTableRow(smcbTable, AttributeGetter.DisplayName<JSONSMCBParameter>(nameof(JSONSMCBParameter.slotNr))!, smcb.slotNr.ToString());
                    }
                }

                // 8. SlotInfos
                if (JSONResultCT.SlotInfos != null)
                {
                    section.AddParagraph();
                    section.AddParagraph("Slot-Informationen", "Heading4");
                    Table slotInfoTable = section.AddTable();
                    slotInfoTable.Borders.Width = 0;
                    slotInfoTable.AddColumn(Unit.FromCentimeter(5)); 
                    slotInfoTable.AddColumn(Unit.FromCentimeter(10));

                    // Hier fügen wir alle Felder von SlotInfos hinzu
                    AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.RemotePinEnabled))!, JSONResultCT.SlotInfos.RemotePinEnabled.GetValueOrDefault() ? "Ja" : "Nein");
                    // The RemotePinEnabled row is written just above this check, and
                    // GetValueOrDefault makes a missing value print "Nein". Each of the four slots
                    // then contributes plug cycles and card status only when those are non-null.
                    if (JSONResultCT.SlotInfos.card_slot1_plugCycles != null)
                    {
                        // The HasValue test repeats the null check above, so the null branch of
                        // this expression is never taken.
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot1_plugCycles))!, JSONResultCT.SlotInfos.card_slot1_plugCycles.HasValue ? JSONResultCT.SlotInfos.card_slot1_plugCycles.GetValueOrDefault().ToString() : null);
                    }
                    if (JSONResultCT.SlotInfos.card_slot1_cardStatus != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot1_cardStatus))!, JSONResultCT.SlotInfos.card_slot1_cardStatus);
                    }
                    if (JSONResultCT.SlotInfos.card_slot2_plugCycles != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot2_plugCycles))!, JSONResultCT.SlotInfos.card_slot2_plugCycles.HasValue ? JSONResultCT.SlotInfos.card_slot2_plugCycles.GetValueOrDefault().ToString() : null);
                    }
                    if (JSONResultCT.SlotInfos.card_slot2_cardStatus != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot2_cardStatus))!, JSONResultCT.SlotInfos.card_slot2_cardStatus);
                    }
                    if (JSONResultCT.SlotInfos.card_slot3_plugCycles != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot3_plugCycles))!, JSONResultCT.SlotInfos.card_slot3_plugCycles.HasValue ? JSONResultCT.SlotInfos.card_slot3_plugCycles.GetValueOrDefault().ToString() : null);
                    }
                    if (JSONResultCT.SlotInfos.card_slot3_cardStatus != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot3_cardStatus))!, JSONResultCT.SlotInfos.card_slot3_cardStatus);
                    }
                    if (JSONResultCT.SlotInfos.card_slot4_plugCycles != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot4_plugCycles))!, JSONResultCT.SlotInfos.card_slot4_plugCycles.HasValue ? JSONResultCT.SlotInfos.card_slot4_plugCycles.GetValueOrDefault().ToString() : null);
                    }
                    if (JSONResultCT.SlotInfos.card_slot4_cardStatus != null)
                    {
                        AddTableRow(slotInfoTable, AttributeGetter.DisplayName<JSONCardTerminalSlotInfos>(nameof(JSONCardTerminalSlotInfos.card_slot4_cardStatus))!, JSONResultCT.SlotInfos.card_slot4_cardStatus);
                    }
                }

                // 9. ConnectionBreaks
                if (JSONResultCT.ConnectionBreaks != null)
                {
                    // All four counters use GetValueOrDefault, so a missing counter prints as "0"
                    // rather than dropping the row.
                    var cb = JSONResultCT.ConnectionBreaks;
                    section.AddParagraph();
                    section.AddParagraph("Verbindungsabbrüche", "Heading4");
                    Table connBreakTable = section.AddTable();
                    connBreakTable.Borders.Width = 0;
                    connBreakTable.AddColumn(Unit.FromCentimeter(5)); 
                    connBreakTable.AddColumn(Unit.FromCentimeter(10));

                    // nameof(cb.ConnectorSinceRestart) yields only the member name, which is the
                    // same string as nameof on the type member, so the DisplayName lookup works.
                    AddTableRow(connBreakTable, AttributeGetter.DisplayName<JSONCardTerminalConnectionBreaks>(nameof(cb.ConnectorSinceRestart))!, cb.ConnectorSinceRestart.GetValueOrDefault().ToString());
                    AddTableRow(connBreakTable, AttributeGetter.DisplayName<JSONCardTerminalConnectionBreaks>(nameof(cb.ConnectorTotal))!, cb.ConnectorTotal.GetValueOrDefault().ToString());
                    AddTableRow(connBreakTable, AttributeGetter.DisplayName<JSONCardTerminalConnectionBreaks>(nameof(cb.DeviceSinceRestart))!, cb.DeviceSinceRestart.GetValueOrDefault().ToString());
                    AddTableRow(connBreakTable, AttributeGetter.DisplayName<JSONCardTerminalConnectionBreaks>(nameof(cb.DeviceTotal))!, cb.DeviceTotal.GetValueOrDefault().ToString());
                }

                // 10. CardTerminalKonnektorConnectionStatus
                if (JSONResultCT.CardTerminalKonnektorConnectionStatus != null)
                {
                    // Uses the same "Konnektorverbindungsstatus" caption as the connectivity block
                    // above, so a terminal that has both objects shows two tables with that
                    // heading.
                    section.AddParagraph();
                    section.AddParagraph("Konnektorverbindungsstatus", "Heading4");
                    Table ctkConnectionTable = section.AddTable();
                    ctkConnectionTable.Borders.Width = 0;
                    ctkConnectionTable.AddColumn(Unit.FromCentimeter(5)); 
                    ctkConnectionTable.AddColumn(Unit.FromCentimeter(10));

                    // The bool and timestamp rows always print. The Konnektorbezeichnung row is
                    // dropped when empty.
                    AddTableRow(ctkConnectionTable, AttributeGetter.DisplayName<JSONCardTerminalKonnektorConnectionStatus>(nameof(JSONCardTerminalKonnektorConnectionStatus.Konnektorbezeichnung))!, JSONResultCT.CardTerminalKonnektorConnectionStatus.Konnektorbezeichnung);
                    AddTableRow(ctkConnectionTable, AttributeGetter.DisplayName<JSONCardTerminalKonnektorConnectionStatus>(nameof(JSONCardTerminalKonnektorConnectionStatus.KonnektorConnected))!, JSONResultCT.CardTerminalKonnektorConnectionStatus.KonnektorConnected ? "Verbunden" : "Nicht Verbunden");
                    AddTableRow(ctkConnectionTable, AttributeGetter.DisplayName<JSONCardTerminalKonnektorConnectionStatus>(nameof(JSONCardTerminalKonnektorConnectionStatus.GetTerminalTimeStamp))!, JSONResultCT.CardTerminalKonnektorConnectionStatus.GetTerminalTimeStamp.ToString("dd.MM.yyyy HH:mm"));
                }

                // 11. PutInInfos
                if (JSONResultCT.PutInInfos != null)
                {
                    // For the eGK, HBA and SMC-B slots, the plug-cycle count and time value are
                    // passed as null when missing, and AddTableRow skips those rows.
                    section.AddParagraph();
                    section.AddParagraph("Steckzyklen", "Heading4");
                    Table putInInfos = section.AddTable();
                    putInInfos.Borders.Width = 0;
                    putInInfos.AddColumn(Unit.FromCentimeter(5)); 
                    putInInfos.AddColumn(Unit.FromCentimeter(10));

                    // Each count is converted to text only when it has a value.
                    AddTableRow(putInInfos, AttributeGetter.DisplayName<JSONCardTerminalPutInInfos>(nameof(JSONCardTerminalPutInInfos.egkpluginCycles))!, JSONResultCT.PutInInfos.egkpluginCycles.HasValue ? JSONResultCT.PutInInfos.egkpluginCycles.GetValueOrDefault().ToString() : null);
                    // The time value is formatted as a date and time to the minute.
                    AddTableRow(putInInfos, AttributeGetter.DisplayName<JSONCardTerminalPutInInfos>(nameof(JSONCardTerminalPutInInfos.egkTimeSpan))!, JSONResultCT.PutInInfos.egkTimeSpan != null ? JSONResultCT.PutInInfos.egkTimeSpan.GetValueOrDefault().ToString("dd.MM.yyyy HH:mm") : null);
                    AddTableRow(putInInfos, AttributeGetter.DisplayName<JSONCardTerminalPutInInfos>(nameof(JSONCardTerminalPutInInfos.hbapluginCycles))!, JSONResultCT.PutInInfos.hbapluginCycles.HasValue ? JSONResultCT.PutInInfos.hbapluginCycles.GetValueOrDefault().ToString() : null);
                    AddTableRow(putInInfos, AttributeGetter.DisplayName<JSONCardTerminalPutInInfos>(nameof(JSONCardTerminalPutInInfos.hbaTimeSpan))!, JSONResultCT.PutInInfos.hbaTimeSpan != null ? JSONResultCT.PutInInfos.hbaTimeSpan.GetValueOrDefault().ToString("dd.MM.yyyy HH:mm") : null);
                    AddTableRow(putInInfos, AttributeGetter.DisplayName<JSONCardTerminalPutInInfos>(nameof(JSONCardTerminalPutInInfos.smcbpluginCycles))!, JSONResultCT.PutInInfos.smcbpluginCycles.HasValue ? JSONResultCT.PutInInfos.smcbpluginCycles.GetValueOrDefault().ToString() : null);
                    AddTableRow(putInInfos, AttributeGetter.DisplayName<JSONCardTerminalPutInInfos>(nameof(JSONCardTerminalPutInInfos.smcbTimeSpan))!, JSONResultCT.PutInInfos.smcbTimeSpan != null ? JSONResultCT.PutInInfos.smcbTimeSpan.GetValueOrDefault().ToString("dd.MM.yyyy HH:mm") : null);
                }

                // Always true inside the loop, so a separator follows every terminal block.
                if (eventResultIndex <= jsonResult.EventResult.Count)
                {
                    AddThinLine(section);
                }

                // Advances the counter for the next terminal.
                eventResultIndex++;
            }
        }

        /// <summary>
        /// Turns the few HTML tags that can appear in values into plain text before they go into a
        /// paragraph. "&lt;br&gt;" is removed entirely, "&lt;/br&gt;" becomes a line break, and
        /// "&lt;b&gt;"/"&lt;/b&gt;" are stripped. For example "A&lt;br&gt;B&lt;/br&gt;C" becomes
        /// "AB" and "C" on separate lines. Other tags pass through unchanged.
        /// </summary>
        private string ProcessStringForPDF(string input)
        {
            // Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(input))
                return input;

            // Entferne <br> und </br>
            input = input.Replace("<br>", "").Replace("</br>", "\n");

            // Entferne fette Formatierungen <b></b>,
            input = input.Replace("<b>", "").Replace("</b>", "");

            // Returns the cleaned text.
            return input;
        }

        /// <summary>
        /// Shared row writer for the two-column key/value tables. It skips null or empty values,
        /// cleans the value with ProcessStringForPDF, writes the key in the first cell and the
        /// value in the second, and then styles the value by its content. The callers depend on the
        /// skip to hide unset fields without checking them first.
        /// </summary>
        private void AddTableRow(Table table, string key, string value)
        {
            // This early return is why many callers pass possibly-null fields with no checks of
            // their own.
            if (string.IsNullOrEmpty(value))
                return; // Einträge mit leeren Werten ignorieren

            // Cleaning happens before the colour checks below, so a value like "<b>Ja</b>" is
            // compared as "Ja".
            value = ProcessStringForPDF(value);

            // Column 0 always holds the bolded key.
            Row row = table.AddRow();
            row.Cells[0].Format.Font.Bold = true;
            row.Cells[0].Format.Font.Bold = true;
            // The key is written as given, without cleaning.
            row.Cells[0].AddParagraph(key);

            // The value paragraph is kept so its colour and weight can be set below.
            var paragraph = row.Cells[1].AddParagraph(value);

            // Anpassung, wenn im Key "Fehler" enthalten ist
            if (key == "Fehler")
            {
                // A row labelled exactly "Fehler" is made red and bold. The value checks below
                // still run afterwards, so a Fehler value such as "Timeout" falls into the final
                // else and ends up red but not bold.
                paragraph.Format.Font.Color = Colors.Red;
                paragraph.Format.Font.Bold = true;
            }

            // Anpassung text color, wenn "Ja" => green; "Nein" => Red
            if (value.Equals("Ja", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("Verbunden", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("Online", StringComparison.OrdinalIgnoreCase))
            {
                // Positive status words ("Ja", "Verbunden", "Online", in any case) are shown bold
                // in dark green. The comparison is on the whole value, so "Online seit" is not
                // matched.
                paragraph.Format.Font.Color = Colors.DarkGreen;
                paragraph.Format.Font.Bold = true;
            }
            else if (value.Equals("Nein", StringComparison.OrdinalIgnoreCase) ||
                     value.Equals("Nicht Verbunden", StringComparison.OrdinalIgnoreCase) ||
                     value.Equals("Offline", StringComparison.OrdinalIgnoreCase))
            {
                // Negative status words ("Nein", "Nicht Verbunden", "Offline") are shown bold in
                // red.
                paragraph.Format.Font.Color = Colors.Red;
                paragraph.Format.Font.Bold = true;
            }
            else
            {
                // Any other value is set to non-bold, overriding the bold inherited from Normal.
                paragraph.Format.Font.Bold = false;
            }
        }

        // Format for keys (group by groupSize and four groups per line)
        private static IEnumerable<string> FormatKeyForPDF(string key, int groupSize)
        {
            // Entferne vorhandene Doppelpunkte
            var cleanedKey = key.Replace(":", "");

            // Teile den Schlüssel in groupSize-Blöcke auf
            var groupedKey = Enumerable.Range(0, (int)Math.Ceiling((double)cleanedKey.Length / groupSize))
                .Select(i => cleanedKey.Substring(i * groupSize, Math.Min(groupSize, cleanedKey.Length - i * groupSize)))
                .ToList();

            // Füge Blöcke hinzu und trenne sie nach vier Gruppen
            for (int i = 0; i < groupedKey.Count; i += 4)
            {
                // Splits the colon-free key into chunks of groupSize characters, with a shorter
                // last chunk, and yields one string per four chunks joined by spaces. For example
                // 70 characters with groupSize 16 gives ceil(70/16) = 5 chunks (16, 16, 16, 16,
                // 6), so the first line holds four chunks and the second holds the 6-character
                // rest. The key must not be null, because Replace is called on it.
                yield return string.Join(" ", groupedKey.Skip(i).Take(4));
            }
        }

        /// <summary>
        /// Adds one section per sub-report. Each starts with a bookmarked heading that shows the
        /// event time and a coloured status, followed by a separator and the detailed result
        /// blocks. The bookmark name must match the one GenerateTableOfContents links to, because
        /// both are built from the event timestamp in the same format.
        /// </summary>
        private void AddEventActions(Section section, EreignisBericht jsonResultList)
        {
            // The counter is initialised here.
            int eventAktionen = 0;
            foreach (var item in jsonResultList.Berichte)
            {
                // Each sub-report's parsed JSON result drives its section.
                var jsonResult = item.JsonResult;
                // timestamp
                string timeStampBookmark = jsonResult.Event.EventTimeStamp.ToString("yyyyMMddHHmmss");

                // Start a new page for "Ereignisaktion"
                Section newSection = _document.AddSection();
                // The bookmark goes on the heading paragraph, so a table-of-contents link lands at
                // the top of the section. Two events with the same timestamp down to the second
                // produce identical bookmark names.
                var paragraph = newSection.AddParagraph();
                // The bookmark name is the event time formatted as yyyyMMddHHmmss.
                paragraph.AddBookmark(timeStampBookmark, true);

                // ueberschrift
                paragraph.Style = "HeadingEreignisaktion";
                // The heading is written in two runs, so the status text can get its own colour.
                paragraph.AddFormattedText($"Ereignisaktion am {jsonResult.Event.EventTimeStamp:dd.MM.yyyy HH:mm}, Status=");

                // The status is printed in quotes after "Status=".
                var statusStyle = paragraph.AddFormattedText($"\"{jsonResult.Event.Status}\"");
                // Only the exact, case-sensitive value "OK" is shown in dark olive green. Every
                // other status, including "ok" or null, is shown in red.
                statusStyle.Color = jsonResult.Event.Status == "OK" ? Colors.DarkOliveGreen : Colors.Red;
                // The status run's font size is copied from the heading style, so the two runs
                // match.
                statusStyle.Font.Size = _document.Styles["HeadingEreignisaktion"].Font.Size;


                // thin line
                AddThinLine(newSection);

                // Terminal results take priority. Konnektor results are rendered only when there
                // are no terminal results.
                if(jsonResult.EventResult != null && jsonResult.EventResult.Count > 0)
                {
                    KartenterminalEvents(newSection, jsonResult);
                }
                else if(jsonResult.KonnektorEventResult != null && jsonResult.KonnektorEventResult.Count > 0)
                {
                    KonnektorEvents(newSection, jsonResult);
                }

                // Card results are checked on their own and may appear after either of the blocks
                // above.
                if(jsonResult.CardEventResult != null && jsonResult.CardEventResult.Count > 0)
                {
                    KartenEvents(newSection, jsonResult);
                }
            }

        }

        /// <summary>
        /// Builds the clickable table of contents: one row per sub-report, whose text links to the
        /// bookmark that AddEventActions places on that event's heading.
        /// </summary>
        private void GenerateTableOfContents(Section section, List<EreignisUnterbericht> berichte)
        {
            section.AddParagraph();
            section.AddParagraph("Inhaltsangabe", "Heading4");

            Table tocTable = section.AddTable();
            tocTable.Borders.Width = 0;

            // Zwei Spaltendefinitionen: eine nimmt die Ereignisaktion, die andere die Seitenzahl 
            tocTable.AddColumn(Unit.FromCentimeter(10)); // Spalte 1: Ereignisaktion
            // The second 2 cm column is intended for the page, but the loop below leaves it empty.
            tocTable.AddColumn(Unit.FromCentimeter(2));   // Spalte 2: Seite

            // Rows follow the order of the Berichte list, the same order in which AddEventActions
            // creates the sections.
            foreach (var item in berichte) {
                var jsonResult = item.JsonResult;
                // This must produce the same string as the bookmark in AddEventActions, or the
                // link has no target.
                string timeStamp = jsonResult.Event.EventTimeStamp.ToString("yyyyMMddHHmmss");
                // Formatierter Text der Ereignisaktion
                var formattedEventText = $"Ereignisaktion am {jsonResult.Event.EventTimeStamp:dd.MM.yyyy HH:mm}, Status={jsonResult.Event.Status}";

                // Erstelle eine neue Zeile pro Eintrag
                var row = tocTable.AddRow();

                // Hyperlink für den Text mit kleinem Abstand zwischen den Zeilen
                var paragraph = row.Cells[0].AddParagraph();
                // The 2.5 pt after each entry keeps consecutive links from touching.
                paragraph.Format.SpaceAfter = "2.5pt"; // Fügt einen kleinen Abstand nach jeder Inhaltszeile hinzu

                // A local hyperlink jumps within the PDF to the named bookmark.
                var hyperlink = paragraph.AddHyperlink(timeStamp, HyperlinkType.Local);
                hyperlink.AddFormattedText(formattedEventText); // Fügt den Text der Ereignisaktion hinzu
                hyperlink.Font.Color = Colors.Blue;
                hyperlink.Font.Underline = Underline.Single;
                // The tag is stored on the hyperlink object together with its formatting.
                hyperlink.Tag = "Klicken Sie, um zur entsprechenden Ereignisaktion zu springen.";

                // Text in der ersten Spalte linksbündig
                row.Cells[0].Format.Alignment = ParagraphAlignment.Left;

                // Zweite Spalte bleibt leer
                row.Cells[1].AddParagraph("");
            }
    
        }
        // Methode zum Generieren des Berichts
        public byte[] GenerateReport(EreignisBericht model)
        {
            // A new Document per call, so repeated calls on the same instance do not carry content
            // or styles over from an earlier report.
            _document = new Document();
            // Styles must exist before any paragraph names them below.
            DefineStyles();

            // The first section holds everything up to the table of contents. Each event action
            // then gets its own section.
            var section = _document.AddSection();

            // Titel
            var title = section.AddParagraph(model.Titel, "Heading1");
            // A separator under the title.
            AddThinLine(section);

            // The event summary table comes next.
            AddEventDetails(section, model);

            AddThinLine(section);

            // The contents list comes after the summary. Its links point to bookmarks that are
            // created only later by AddEventActions.
            GenerateTableOfContents(section, model.Berichte);

            AddThinLine(section);

            // The section argument is not written to here. AddEventActions appends new sections to
            // _document instead.
            AddEventActions(section, model);

            // The footer is added last because AddFooter walks the sections that exist at that
            // point. A section added after this call would have no footer.
            AddFooter(model.Titel);


            // The renderer lays out the finished document object model into a PDF.
            var renderer = new PdfDocumentRenderer(true)
            {
                Document = _document
            };
            // Layout happens here, after all content and footers are in place.
            renderer.RenderDocument();

            // The PDF is written to memory and returned as bytes, so nothing is written to disk.
            using var stream = new MemoryStream();
            // The stream is saved without being closed by Save, so ToArray can still read it.
            renderer.PdfDocument.Save(stream, false);
            // The returned bytes hold the complete PDF.
            return stream.ToArray();
        }

        #region Private
        /// <summary>
        /// Footer-Zeile für den Ereignisbericht erstellen
        /// </summary>
        /// <param name="reportTitle"></param>
        private void AddFooter(string reportTitle)
        {
            // Every section gets the same footer, because MigraDoc keeps headers and footers per
            // section. Sections created later are not covered.
            foreach (DocumentObject item in _document!.Sections!)
            {
                // The items of the sections collection are typed as DocumentObject and are cast
                // back to Section here.
                var section = (Section)item;

                // A 1 cm bottom margin with the footer 0.25 cm from the page edge keeps the footer
                // inside the margin area.
                section.PageSetup.BottomMargin = Unit.FromCentimeter(1);
                section.PageSetup.FooterDistance = Unit.FromCentimeter(0.25);

                // Only the primary footer is filled.
                var footer = section.Footers.Primary;

                // Tabelle im Footer erstellen
                var footerTable = footer.AddTable();
                // Five columns (6 + 4 + 5 + 2 + 1 = 18 cm). The third and fifth columns stay empty
                // and serve as spacing.
                footerTable.Borders.Width = 0;
                footerTable.AddColumn(Unit.FromCentimeter(6)); // Reportname
                footerTable.AddColumn(Unit.FromCentimeter(4)); // Seitenanzahl
                footerTable.AddColumn(Unit.FromCentimeter(5));
                footerTable.AddColumn(Unit.FromCentimeter(2)); // Logo
                footerTable.AddColumn(Unit.FromCentimeter(1));

                // Neue Zeile für die graue Linie
                var dotLineRow = footerTable.AddRow();
                // The first footer row is a single merged cell across the whole table, used only
                // to draw a gray rule above the footer text.
                var dotLineCell = dotLineRow.Cells[0];
                // MergeRight = 4 joins cell 0 with the four cells to its right, covering all five
                // columns.
                dotLineCell.MergeRight = 4;
                dotLineCell.Borders.Bottom.Width = (Unit)0.5;
                dotLineCell.Borders.Bottom.Color = Colors.Gray; // Graue Linie
                dotLineCell.Format.Alignment = ParagraphAlignment.Center;

                // Footer-Zeile erstellen
                var footerRow = footerTable.AddRow();

                // Spalte 1: Reportname
                var reportNameParagraph = footerRow.Cells[0].AddParagraph(reportTitle);
                // The report title is written left-aligned in 6 pt in the first column.
                reportNameParagraph.Format.Alignment = ParagraphAlignment.Left;
                reportNameParagraph.Format.Font.Size = 6;

                // Spalte 2: Seitenanzahl
                var pageNumberParagraph = footerRow.Cells[1].AddParagraph();
                // "Seite X von Y" is built from page fields that the renderer fills in per page.
                pageNumberParagraph.AddText("Seite ");
                // Current page number.
                pageNumberParagraph.AddPageField();
                pageNumberParagraph.AddText(" von ");
                // Total page count, resolved when the document is rendered.
                pageNumberParagraph.AddNumPagesField();
                pageNumberParagraph.Format.Alignment = ParagraphAlignment.Center;
                pageNumberParagraph.Format.Font.Size = 6;
                footerRow.Cells[1].VerticalAlignment = MigraDoc.DocumentObjectModel.Tables.VerticalAlignment.Center;

                // Logo in der Footer-Zeile einfügen
                string oemLogoPath =
                    Branding.OemEnvironment.Branding(_env)
                    .PrintLogoPath;
                // The logo path comes from the branding configuration for the current host
                // environment. If the file is missing, the logo is skipped instead of failing the
                // render.
                if (File.Exists(oemLogoPath))
                {
                    // The logo goes in the 2 cm fourth column.
                    var logoImage = footerRow.Cells[3].AddImage(oemLogoPath);
                    logoImage.LockAspectRatio = true;
                    // The width is fixed at 2.5 cm and the height follows from the locked aspect
                    // ratio.
                    logoImage.Width = Unit.FromCentimeter(2.5); // Breite des Logos
                }
            }
        }
        #endregion Private
    }
}
