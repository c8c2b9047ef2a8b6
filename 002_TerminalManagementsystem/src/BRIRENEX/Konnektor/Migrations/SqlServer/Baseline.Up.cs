/*
 * Creates the whole SQL Server schema in one pass, one migrationBuilder call per table or index,
 * run in the order written. Tables with no foreign keys come first. Each dependent table follows
 * only after every table it points to, so each ForeignKey names a principal table that already
 * exists; moving a CreateTable above its principal makes the migration fail. Every table gets an
 * int identity primary key with seed 1 and increment 1, and nearly every relationship deletes
 * child rows by cascade, so one delete can clear long chains of rows. The indexes on foreign key
 * columns are added last, once every table exists.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TerminalManagementsystem.Data;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerTMSContext))]
    [Migration("20261016082235_Baseline")]
    public partial class Baseline : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stand-alone table with no foreign keys; RollenBerechtigung later points at
            // BerechtigungId, so this table has to exist before that one. Identity values freed by
            // deleted rows are not handed out again, so keys can have gaps.
            migrationBuilder.CreateTable(
                name: "Berechtigung",
                columns: table => new
                {
                    BerechtigungId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Funktion = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Funktionsname = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // The constraint name PK_Berechtigung is the name later schema changes must
                    // use to drop or alter this key. Both text columns are NOT NULL, so an insert
                    // without Funktion or Funktionsname is rejected.
                    table.PrimaryKey("PK_Berechtigung", x => x.BerechtigungId);
                });

            // Benutzer here is a plain string column, not a link to the Benutzer table, so the
            // database never checks the name and deleting a Benutzer row leaves these rows in
            // place. The column named Order matches the T-SQL keyword ORDER; EF Core brackets
            // identifiers, but handwritten SQL must write [Order].
            migrationBuilder.CreateTable(
                name: "DashboardOrder",
                columns: table => new
                {
                    DashboardOrderId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Order = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardOrder", x => x.DashboardOrderId);
                });

            // Principal for both Ereignisparameter and Ereignisaktion, which both cascade from it.
            // Deleting one Ereignis row therefore removes its parameters, its actions and, through
            // the actions, their Ereignisgesamtbericht and Ereignishistorie rows. Beschreibung and
            // Typ may be NULL; Ereignisname may not.
            migrationBuilder.CreateTable(
                name: "Ereignis",
                columns: table => new
                {
                    EreignisId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Beschreibung = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Ereignisname = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Typ = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ereignis", x => x.EreignisId);
                });

            // Referenced by Konfiguration, KonnektorGruppe, Ereignisaktion and
            // KartenterminalGruppe. All of these cascade on delete except Konfiguration, whose key
            // uses NoAction, so a Gruppe that any Konfiguration row still points to cannot be
            // deleted until that row's GruppeId is cleared or changed.
            migrationBuilder.CreateTable(
                name: "Gruppe",
                columns: table => new
                {
                    GruppeId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Beschreibung = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Gruppenname = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Gruppentyp = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Gruppe", x => x.GruppeId);
                });

            // Stand-alone table with no foreign keys. Its key column is KarteGesammeltId, not a
            // name built from the table, and any SQL addressing the key must use that name. ICCSN
            // and CardType are required, every version column is optional, and
            // CertificateExpirationDate is a NOT NULL datetime2 with no default, so each insert
            // has to supply a date.
            migrationBuilder.CreateTable(
                name: "KarteVerwaltet",
                columns: table => new
                {
                    KarteGesammeltId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ATRVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    COSVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardHolderName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardPTPersVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CertificateExpirationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DataStructureVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GDOVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ICCSN = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    KVNR = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    KartenPin = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    KeyInfoVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LoggingVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ObjectSystemVersion = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KarteVerwaltet", x => x.KarteGesammeltId);
                });

            // Root of the largest cascade tree. KonnektorAdditionalInfo, KonnektorBetriebsstatus,
            // KonnektorClientConnection, KonnektorGruppe, KonnektorKontext, KonnektorMark,
            // KonnektorProduktInfo and KonnektorServiceInfo all cascade from it, and
            // KonnektorKontext and KonnektorServiceInfo have cascading children of their own. The
            // bit columns LANStatus, SISStatus, TIStatus, TLSMandatory and ClientAutMandatory and
            // the three NOT NULL timestamps beside the status bits have no defaults, so every
            // insert must set them.
            migrationBuilder.CreateTable(
                name: "Konnektor",
                columns: table => new
                {
                    KonnektorId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Beschreibung = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Bezeichnung = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ClientAutMandatory = table.Column<bool>(type: "bit", nullable: false),
                    ClientAutModus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HttpSDS = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IPAddress = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    KonnektorCert = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Konnektorname = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LANStatus = table.Column<bool>(type: "bit", nullable: false),
                    LANTimestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Passwort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SISStatus = table.Column<bool>(type: "bit", nullable: false),
                    SISTimestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TIStatus = table.Column<bool>(type: "bit", nullable: false),
                    TITimestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TLSMandatory = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Konnektor", x => x.KonnektorId);
                });

            // Mandantenname is nvarchar(32): a value of 33 or more characters is rejected with a
            // truncation error rather than stored shortened. ParentMandantId is a required int
            // with no foreign key, so the database neither checks that it names an existing
            // Mandant nor cascades anything through it.
            migrationBuilder.CreateTable(
                name: "Mandant",
                columns: table => new
                {
                    MandantId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Kontakt = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Kundenname = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Mandantenname = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    ParentMandantId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Mandant is the principal for Ereignisaktion, Kartenterminal, Subnet and
                    // Benutzer, all with cascade delete. Removing one Mandant therefore also
                    // removes those rows and, in turn, their own cascading children such as
                    // Boarding, Benutzerhistorie, Kartenterminalhistorie and KonfigurationReport.
                    table.PrimaryKey("PK_Mandant", x => x.MandantId);
                });

            // Rows are identified in practice by the strings Benutzer, SeitenName and
            // Spaltenbezeichnung, but no constraint or index makes that triple unique, so the same
            // user, page and column can be stored twice. The key column is named PageColumnOrderId
            // although the table is PageColumnVisibility.
            migrationBuilder.CreateTable(
                name: "PageColumnVisibility",
                columns: table => new
                {
                    PageColumnOrderId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SeitenName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Sichtbar = table.Column<bool>(type: "bit", nullable: false),
                    Spaltenbezeichnung = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PageColumnVisibility", x => x.PageColumnOrderId);
                });

            // ParentParameterId is a nullable int with no foreign key, so NULL and any integer are
            // accepted and the database does not tie the value to an existing ParameterId.
            // Parameterwert is required, while ParameterDefault may be NULL.
            migrationBuilder.CreateTable(
                name: "Parameter",
                columns: table => new
                {
                    ParameterId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ParameterDefault = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Parameterbeschreibung = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Parametername = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Parameterwert = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ParentParameterId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Parameter", x => x.ParameterId);
                });

            // Rollenname is limited to 64 characters, and longer values are rejected on write.
            // Benutzer and RollenBerechtigung both cascade from Rolle, so deleting a role deletes
            // every user who holds it, those users' Benutzerhistorie rows, and the role's
            // permission links.
            migrationBuilder.CreateTable(
                name: "Rolle",
                columns: table => new
                {
                    RolleId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Rollenname = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Rolle", x => x.RolleId);
                });

            // First table with a foreign key. It is placed after Ereignis because the constraint
            // below needs that table to exist when this CREATE TABLE runs.
            migrationBuilder.CreateTable(
                name: "Ereignisparameter",
                columns: table => new
                {
                    EreignisparameterId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EreignisId = table.Column<int>(type: "int", nullable: false),
                    Beschreibung = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    KurzeBeschreibung = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Parameterdefault = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Parametername = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Parametertyp = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ereignisparameter", x => x.EreignisparameterId);
                    // Deleting an Ereignis deletes all of its Ereignisparameter rows in the same
                    // statement. EreignisId is NOT NULL, so every parameter row must name an
                    // existing Ereignis at insert time.
                    table.ForeignKey(
                        name: "FK_Ereignisparameter_Ereignis_EreignisId",
                        column: x => x.EreignisId,
                        principalTable: "Ereignis",
                        principalColumn: "EreignisId",
                        onDelete: ReferentialAction.Cascade);
                });

            // GruppeId is nullable, so a Konfiguration can exist with no group; the foreign key is
            // checked only when the value is not NULL. InExecution is a required bit with no
            // default, while LastExecution and NextExecution may both be NULL.
            migrationBuilder.CreateTable(
                name: "Konfiguration",
                columns: table => new
                {
                    KonfigurationId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    GruppeId = table.Column<int>(type: "int", nullable: true),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InExecution = table.Column<bool>(type: "bit", nullable: false),
                    LastExecution = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NextExecution = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ScriptRequest = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Scriptname = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Konfiguration", x => x.KonfigurationId);
                    // No onDelete is passed, so the EF Core default NoAction applies: SQL Server
                    // refuses to delete a Gruppe that any Konfiguration still references. This is
                    // the only relationship in Up that does not cascade.
                    table.ForeignKey(
                        name: "FK_Konfiguration_Gruppe_GruppeId",
                        column: x => x.GruppeId,
                        principalTable: "Gruppe",
                        principalColumn: "GruppeId");
                });

            // Stores subject and content text pairs for one Konnektor. The key is named
            // ZusatzinfoId, the same name AdditionalInfo uses for Kartenterminal; the two tables
            // share the column name but not the numbers, since each has its own identity counter
            // starting at 1.
            migrationBuilder.CreateTable(
                name: "KonnektorAdditionalInfo",
                columns: table => new
                {
                    ZusatzinfoId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    subject = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorAdditionalInfo", x => x.ZusatzinfoId);
                    // KonnektorId is NOT NULL and cascades, so a row cannot be inserted without an
                    // existing Konnektor and disappears when that Konnektor is deleted.
                    table.ForeignKey(
                        name: "FK_KonnektorAdditionalInfo_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // All text columns and ValidFrom are required. Nothing limits the table to one row per
            // KonnektorId; many rows per Konnektor are allowed, and the only index on the table is
            // the non-unique one on KonnektorId created near the end of Up.
            migrationBuilder.CreateTable(
                name: "KonnektorBetriebsstatus",
                columns: table => new
                {
                    KonnektorBetriebsstatusId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    Beschreibung = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ErrorCondition = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ErrorType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Severity = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ValidFrom = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorBetriebsstatus", x => x.KonnektorBetriebsstatusId);
                    table.ForeignKey(
                        name: "FK_KonnektorBetriebsstatus_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // ClientSystemId is required, while the certificate, user and password columns are
            // optional. ClientSystemId is not unique per Konnektor, so the same client system can
            // appear more than once for one Konnektor.
            migrationBuilder.CreateTable(
                name: "KonnektorClientConnection",
                columns: table => new
                {
                    KonnektorClientConnectionId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    ClientCert = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClientPasswort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClientSystemId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ClientUser = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorClientConnection", x => x.KonnektorClientConnectionId);
                    table.ForeignKey(
                        name: "FK_KonnektorClientConnection_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Link table for the many-to-many relation between Konnektor and Gruppe. It has its
            // own identity key rather than a composite key, and the pair is kept unique only by
            // IX_KonnektorGruppe_GruppeId_KonnektorId, which is created near the end of Up.
            migrationBuilder.CreateTable(
                name: "KonnektorGruppe",
                columns: table => new
                {
                    KonnektorGruppeId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    GruppeId = table.Column<int>(type: "int", nullable: false),
                    KonnektorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorGruppe", x => x.KonnektorGruppeId);
                    // Both sides cascade, so a link row goes away when either its Gruppe or its
                    // Konnektor is deleted. The two cascade routes start from different tables,
                    // which SQL Server accepts. SQL Server refuses to create a constraint that
                    // would give this table a second cascading path from the same starting table.
                    table.ForeignKey(
                        name: "FK_KonnektorGruppe_Gruppe_GruppeId",
                        column: x => x.GruppeId,
                        principalTable: "Gruppe",
                        principalColumn: "GruppeId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_KonnektorGruppe_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // MandantId, ClientSystemId and WorkplaceId here are required strings, not int keys.
            // This MandantId has no foreign key to the int Mandant.MandantId, so deleting a
            // Mandant never touches these rows. Each InternalId column is optional.
            migrationBuilder.CreateTable(
                name: "KonnektorKontext",
                columns: table => new
                {
                    KonnektorKontextId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    ClientSystemId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ClientSystemInternalId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MandantId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MandantInternalId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WorkplaceId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    WorkplaceInternalId = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorKontext", x => x.KonnektorKontextId);
                    // KonnektorKontext is a child of Konnektor and the parent of KonnektorKarte
                    // and KonnektorKartenterminal, so it must be created between them. For
                    // example, deleting Konnektor 5 deletes its KonnektorKontext rows. That
                    // deletes their KonnektorKarte and KonnektorKartenterminal rows, which in turn
                    // deletes the KonnektorKartenterminalProduktInfo and KonnektorWorkplace rows
                    // under those terminals.
                    table.ForeignKey(
                        name: "FK_KonnektorKontext_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Benutzer is a free string and MarkName is required. No uniqueness covers Konnektor,
            // user and name, so the same user can mark the same Konnektor with the same name
            // twice.
            migrationBuilder.CreateTable(
                name: "KonnektorMark",
                columns: table => new
                {
                    KonnektorMarkId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MarkName = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorMark", x => x.KonnektorMarkId);
                    table.ForeignKey(
                        name: "FK_KonnektorMark_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Every product column here is required, whereas the same-named columns in
            // KonnektorKartenterminalProduktInfo are all nullable. Any write to this table must
            // supply every product value, or SQL Server rejects the row.
            migrationBuilder.CreateTable(
                name: "KonnektorProduktInfo",
                columns: table => new
                {
                    KonnektorProduktInfoId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    InformationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ProductCode = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ProductName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ProductType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ProductTypeVersion = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ProductVendorID = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ProductVendorName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ProductVersion = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorProduktInfo", x => x.KonnektorProduktInfoId);
                    table.ForeignKey(
                        name: "FK_KonnektorProduktInfo_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Parent of KonnektorServiceVersion and child of Konnektor, so it sits between them in
            // the creation order. Abstract and ServiceName are required here, while every text
            // column of KonnektorServiceVersion is optional.
            migrationBuilder.CreateTable(
                name: "KonnektorServiceInfo",
                columns: table => new
                {
                    KonnektorServiceInfoId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    Abstract = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ServiceName = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorServiceInfo", x => x.KonnektorServiceInfoId);
                    table.ForeignKey(
                        name: "FK_KonnektorServiceInfo_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Needs Ereignis, Gruppe and Mandant, so it comes after all three. NextExecution is
            // required, while LastExecution, LastExecutionErrorTime, LastWarning, NextWarning and
            // LastExecutionDuration may be NULL. WindowOfDayStart and WindowOfDayEnd map TimeSpan
            // to SQL Server time, which holds values only from 00:00:00 up to just under 24 hours,
            // so a negative TimeSpan or one of a day or more cannot be stored.
            migrationBuilder.CreateTable(
                name: "Ereignisaktion",
                columns: table => new
                {
                    EreignisaktionId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EreignisId = table.Column<int>(type: "int", nullable: false),
                    GruppeId = table.Column<int>(type: "int", nullable: false),
                    MandantId = table.Column<int>(type: "int", nullable: false),
                    Aktionsname = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Aktiv = table.Column<bool>(type: "bit", nullable: false),
                    DaysOfWeek = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Emails = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExecutionPeriodInMin = table.Column<int>(type: "int", nullable: false),
                    InExecution = table.Column<bool>(type: "bit", nullable: false),
                    LastExecution = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastExecutionDuration = table.Column<int>(type: "int", nullable: true),
                    LastExecutionErrorTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastWarning = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NextExecution = table.Column<DateTime>(type: "datetime2", nullable: false),
                    NextWarning = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Parameterwert = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WarningPeriodInMin = table.Column<int>(type: "int", nullable: false),
                    WindowOfDayEnd = table.Column<TimeSpan>(type: "time", nullable: false),
                    WindowOfDayStart = table.Column<TimeSpan>(type: "time", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ereignisaktion", x => x.EreignisaktionId);
                    // Three cascading foreign keys from three different principal tables, which
                    // SQL Server accepts because no two of them start from the same table.
                    // Deleting the Ereignis, the Gruppe or the Mandant of an action removes the
                    // action and, through it, its Ereignisgesamtbericht and Ereignishistorie rows.
                    table.ForeignKey(
                        name: "FK_Ereignisaktion_Ereignis_EreignisId",
                        column: x => x.EreignisId,
                        principalTable: "Ereignis",
                        principalColumn: "EreignisId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Ereignisaktion_Gruppe_GruppeId",
                        column: x => x.GruppeId,
                        principalTable: "Gruppe",
                        principalColumn: "GruppeId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Ereignisaktion_Mandant_MandantId",
                        column: x => x.MandantId,
                        principalTable: "Mandant",
                        principalColumn: "MandantId",
                        onDelete: ReferentialAction.Cascade);
                });

            // BoardingId is a required int with no foreign key to Boarding. The database does not
            // check it against Boarding.BoardingId, and deleting a Boarding row leaves terminals
            // in place. Erreichbar and NichtErreichbar are required ints, ErreichbarkeitStartzeit
            // is a required datetime2, and IpAdresse, MacAdresse and SICCTName are required
            // strings, none of them with defaults.
            migrationBuilder.CreateTable(
                name: "Kartenterminal",
                columns: table => new
                {
                    KartenterminalId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MandantId = table.Column<int>(type: "int", nullable: false),
                    ActiveInterface = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BoardingId = table.Column<int>(type: "int", nullable: false),
                    Erreichbar = table.Column<int>(type: "int", nullable: false),
                    ErreichbarkeitStartzeit = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Hersteller = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IpAdresse = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MacAdresse = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    NichtErreichbar = table.Column<int>(type: "int", nullable: false),
                    Passwort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SICCTName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SmcbPin = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Kartenterminal", x => x.KartenterminalId);
                    // Kartenterminal is the parent of AdditionalInfo, KartenterminalGruppe,
                    // Kartenterminalhistorie, KartenterminalMark and KonfigurationReport, all
                    // cascading. Deleting a terminal, or its Mandant, therefore also removes its
                    // history, marks, group links, extra info and reports.
                    table.ForeignKey(
                        name: "FK_Kartenterminal_Mandant_MandantId",
                        column: x => x.MandantId,
                        principalTable: "Mandant",
                        principalColumn: "MandantId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Parent of Boarding and BoardingStatistik and child of Mandant. CIDR is a required
            // nvarchar(max) with no format check in the database, so any text is accepted.
            migrationBuilder.CreateTable(
                name: "Subnet",
                columns: table => new
                {
                    SubnetId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MandantId = table.Column<int>(type: "int", nullable: false),
                    CIDR = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    OwnIpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StandardAdminPin = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Subnet", x => x.SubnetId);
                    table.ForeignKey(
                        name: "FK_Subnet_Mandant_MandantId",
                        column: x => x.MandantId,
                        principalTable: "Mandant",
                        principalColumn: "MandantId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Needs both Mandant and Rolle, so it comes after both. Benutzername is capped at 32
            // characters and HashPw at 64, and writes exceeding either fail with a truncation
            // error. Gueltigkeit and the bits Aktiv, Benachrichtigung, FirstLogin and SecondFA
            // have no defaults. Benutzername has no unique index, so the database does not stop
            // two users from sharing a name.
            migrationBuilder.CreateTable(
                name: "Benutzer",
                columns: table => new
                {
                    BenutzerId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MandantId = table.Column<int>(type: "int", nullable: false),
                    RolleId = table.Column<int>(type: "int", nullable: false),
                    Aktiv = table.Column<bool>(type: "bit", nullable: false),
                    Benachrichtigung = table.Column<bool>(type: "bit", nullable: false),
                    Benutzername = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    EMail = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    FirstLogin = table.Column<bool>(type: "bit", nullable: false),
                    Gueltigkeit = table.Column<DateTime>(type: "datetime2", nullable: false),
                    HashPw = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    Salt = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SecondFA = table.Column<bool>(type: "bit", nullable: false),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Benutzer", x => x.BenutzerId);
                    // Two cascading keys: deleting the user's Mandant or the user's Rolle deletes
                    // the user, and through Benutzerhistorie's own cascade, the user's history
                    // rows as well.
                    table.ForeignKey(
                        name: "FK_Benutzer_Mandant_MandantId",
                        column: x => x.MandantId,
                        principalTable: "Mandant",
                        principalColumn: "MandantId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Benutzer_Rolle_RolleId",
                        column: x => x.RolleId,
                        principalTable: "Rolle",
                        principalColumn: "RolleId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Link table between Rolle and Berechtigung with its own identity key. Unlike
            // KonnektorGruppe and KartenterminalGruppe, no unique index covers the pair, so the
            // same role and permission combination can be inserted more than once.
            migrationBuilder.CreateTable(
                name: "RollenBerechtigung",
                columns: table => new
                {
                    RollenBerechtigungId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    BerechtigungId = table.Column<int>(type: "int", nullable: false),
                    RolleId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RollenBerechtigung", x => x.RollenBerechtigungId);
                    // Both sides cascade: removing a Berechtigung or a Rolle removes every link
                    // row that names it.
                    table.ForeignKey(
                        name: "FK_RollenBerechtigung_Berechtigung_BerechtigungId",
                        column: x => x.BerechtigungId,
                        principalTable: "Berechtigung",
                        principalColumn: "BerechtigungId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_RollenBerechtigung_Rolle_RolleId",
                        column: x => x.RolleId,
                        principalTable: "Rolle",
                        principalColumn: "RolleId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after KonnektorKontext because its only foreign key points there, not to
            // Konnektor; a card row reaches its Konnektor only through KonnektorKontextId.
            // CardHandle, CardType, CtId and SlotId are required. ICCSN is optional here, though
            // it is required in KarteVerwaltet. CertificateExpirationDate, GetPinStatusTimestamp
            // and InsertTime are required datetime2 values, while GetCardTimeStamp may be NULL.
            migrationBuilder.CreateTable(
                name: "KonnektorKarte",
                columns: table => new
                {
                    KonnektorKarteId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorKontextId = table.Column<int>(type: "int", nullable: false),
                    ATRVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    COSVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardHandle = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CardHolderName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardPTPersVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CertificateExpirationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CtId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DataStructureVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GDOVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GetCardTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: true),
                    GetPinStatusTimestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ICCSN = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InsertTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    KVNR = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    KeyInfoVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LoggingVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ObjectSystemVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PinStatus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SlotId = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorKarte", x => x.KonnektorKarteId);
                    table.ForeignKey(
                        name: "FK_KonnektorKarte_KonnektorKontext_KonnektorKontextId",
                        column: x => x.KonnektorKontextId,
                        principalTable: "KonnektorKontext",
                        principalColumn: "KonnektorKontextId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Also a child of KonnektorKontext, and itself the parent of
            // KonnektorKartenterminalProduktInfo and KonnektorWorkplace, so it must be created
            // before both. Slots is a single required nvarchar(max) value. Connected, IS_PHYSICAL
            // and GetTerminalTimeStamp are NOT NULL with no defaults.
            migrationBuilder.CreateTable(
                name: "KonnektorKartenterminal",
                columns: table => new
                {
                    KonnektorKartenterminalId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorKontextId = table.Column<int>(type: "int", nullable: false),
                    CardTerminalName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Connected = table.Column<bool>(type: "bit", nullable: false),
                    CtId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    GetTerminalTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IPAddress = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IS_PHYSICAL = table.Column<bool>(type: "bit", nullable: false),
                    MACAddress = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Slots = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorKartenterminal", x => x.KonnektorKartenterminalId);
                    table.ForeignKey(
                        name: "FK_KonnektorKartenterminal_KonnektorKontext_KonnektorKontextId",
                        column: x => x.KonnektorKontextId,
                        principalTable: "KonnektorKontext",
                        principalColumn: "KonnektorKontextId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Every descriptive column, including Endpoint, EndpointTLS and WSDL, is nullable, so
            // a row may carry nothing but its parent key.
            migrationBuilder.CreateTable(
                name: "KonnektorServiceVersion",
                columns: table => new
                {
                    KonnektorServiceVersionId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorServiceInfoId = table.Column<int>(type: "int", nullable: false),
                    Abstract = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Endpoint = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EndpointTLS = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TargetNamespace = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WSDL = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorServiceVersion", x => x.KonnektorServiceVersionId);
                    // Reaches Konnektor through KonnektorServiceInfo: deleting a Konnektor deletes
                    // its service infos, and their cascade then deletes these version rows.
                    table.ForeignKey(
                        name: "FK_KonnektorServiceVersion_KonnektorServiceInfo_KonnektorServiceInfoId",
                        column: x => x.KonnektorServiceInfoId,
                        principalTable: "KonnektorServiceInfo",
                        principalColumn: "KonnektorServiceInfoId",
                        onDelete: ReferentialAction.Cascade);
                });

            // The key is simply Id, and the foreign key column is EreignisaktionRefId rather than
            // EreignisaktionId; the constraint below maps it to Ereignisaktion.EreignisaktionId.
            // AnzahlAktionen, AnzahlAktionenNOK, ZeitVon and ZeitBis are all required. No check
            // constraint ensures that ZeitVon precedes ZeitBis or that AnzahlAktionenNOK stays
            // within AnzahlAktionen.
            migrationBuilder.CreateTable(
                name: "Ereignisgesamtbericht",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EreignisaktionRefId = table.Column<int>(type: "int", nullable: false),
                    AnzahlAktionen = table.Column<int>(type: "int", nullable: false),
                    AnzahlAktionenNOK = table.Column<int>(type: "int", nullable: false),
                    ZeitBis = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ZeitVon = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ereignisgesamtbericht", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Ereignisgesamtbericht_Ereignisaktion_EreignisaktionRefId",
                        column: x => x.EreignisaktionRefId,
                        principalTable: "Ereignisaktion",
                        principalColumn: "EreignisaktionId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row belongs to one Ereignisaktion. EreignisergebnisInJson is an optional
            // nvarchar(max) that the database does not validate as JSON, Fehlerstatus may be NULL,
            // and Timestamp is a required datetime2.
            migrationBuilder.CreateTable(
                name: "Ereignishistorie",
                columns: table => new
                {
                    EreignishistorieId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    EreignisaktionId = table.Column<int>(type: "int", nullable: false),
                    EreignisergebnisInJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Fehlerstatus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ereignishistorie", x => x.EreignishistorieId);
                    table.ForeignKey(
                        name: "FK_Ereignishistorie_Ereignisaktion_EreignisaktionId",
                        column: x => x.EreignisaktionId,
                        principalTable: "Ereignisaktion",
                        principalColumn: "EreignisaktionId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same column names as KonnektorAdditionalInfo (ZusatzinfoId, content, subject) but
            // tied to Kartenterminal and with its own identity sequence. The lowercase column
            // names are created exactly as written.
            migrationBuilder.CreateTable(
                name: "AdditionalInfo",
                columns: table => new
                {
                    ZusatzinfoId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KartenterminalId = table.Column<int>(type: "int", nullable: false),
                    content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    subject = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdditionalInfo", x => x.ZusatzinfoId);
                    table.ForeignKey(
                        name: "FK_AdditionalInfo_Kartenterminal_KartenterminalId",
                        column: x => x.KartenterminalId,
                        principalTable: "Kartenterminal",
                        principalColumn: "KartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Link between Kartenterminal and Gruppe. The unique index
            // IX_KartenterminalGruppe_GruppeId_KartenterminalId, added later, rejects a second row
            // for the same pair; for example, a second insert of GruppeId 3 with KartenterminalId
            // 7 fails.
            migrationBuilder.CreateTable(
                name: "KartenterminalGruppe",
                columns: table => new
                {
                    KartenterminalGruppeId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    GruppeId = table.Column<int>(type: "int", nullable: false),
                    KartenterminalId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KartenterminalGruppe", x => x.KartenterminalGruppeId);
                    // Both sides cascade. One route starts at Gruppe and the other at Mandant via
                    // Kartenterminal, two different roots, so SQL Server accepts both constraints.
                    table.ForeignKey(
                        name: "FK_KartenterminalGruppe_Gruppe_GruppeId",
                        column: x => x.GruppeId,
                        principalTable: "Gruppe",
                        principalColumn: "GruppeId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_KartenterminalGruppe_Kartenterminal_KartenterminalId",
                        column: x => x.KartenterminalId,
                        principalTable: "Kartenterminal",
                        principalColumn: "KartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // The key is named KThistorieId. Benutzer is a required string, not a key to the
            // Benutzer table, so history rows stay when that user is deleted and keep the name as
            // written. DatumZeit is required, while Aktion may be NULL.
            migrationBuilder.CreateTable(
                name: "Kartenterminalhistorie",
                columns: table => new
                {
                    KThistorieId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KartenterminalId = table.Column<int>(type: "int", nullable: false),
                    Aktion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DatumZeit = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Kartenterminalhistorie", x => x.KThistorieId);
                    table.ForeignKey(
                        name: "FK_Kartenterminalhistorie_Kartenterminal_KartenterminalId",
                        column: x => x.KartenterminalId,
                        principalTable: "Kartenterminal",
                        principalColumn: "KartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // The key is named CardterminalMarkId. Otherwise it has the same shape as
            // KonnektorMark: a string Benutzer, a required MarkName and no uniqueness on terminal,
            // user and name.
            migrationBuilder.CreateTable(
                name: "KartenterminalMark",
                columns: table => new
                {
                    CardterminalMarkId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KartenterminalId = table.Column<int>(type: "int", nullable: false),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    MarkName = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KartenterminalMark", x => x.CardterminalMarkId);
                    table.ForeignKey(
                        name: "FK_KartenterminalMark_Kartenterminal_KartenterminalId",
                        column: x => x.KartenterminalId,
                        principalTable: "Kartenterminal",
                        principalColumn: "KartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Needs both Kartenterminal and Konfiguration, so it comes after both. StartExecution,
            // EndExecution and ScriptResponse are required, and no check ensures that EndExecution
            // is not earlier than StartExecution.
            migrationBuilder.CreateTable(
                name: "KonfigurationReport",
                columns: table => new
                {
                    KonfigurationReportId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KartenterminalId = table.Column<int>(type: "int", nullable: false),
                    KonfigurationId = table.Column<int>(type: "int", nullable: false),
                    EndExecution = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ScriptResponse = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    StartExecution = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonfigurationReport", x => x.KonfigurationReportId);
                    // Both keys cascade, so a report goes away with either its terminal or its
                    // Konfiguration. Since Konfiguration uses NoAction toward Gruppe, deleting a
                    // Gruppe never reaches these rows through Konfiguration; the delete is refused
                    // first if any Konfiguration still references that Gruppe.
                    table.ForeignKey(
                        name: "FK_KonfigurationReport_Kartenterminal_KartenterminalId",
                        column: x => x.KartenterminalId,
                        principalTable: "Kartenterminal",
                        principalColumn: "KartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_KonfigurationReport_Konfiguration_KonfigurationId",
                        column: x => x.KonfigurationId,
                        principalTable: "Konfiguration",
                        principalColumn: "KonfigurationId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Child of Subnet, created after it. The column Konnektor here is a nullable string,
            // not a foreign key to the Konnektor table. The four First datetime2 columns and the
            // bits AlreadyImported, BoardedByUdp and licensed are required with no defaults.
            migrationBuilder.CreateTable(
                name: "Boarding",
                columns: table => new
                {
                    BoardingId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SubnetId = table.Column<int>(type: "int", nullable: false),
                    ActiveInterface = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AlreadyImported = table.Column<bool>(type: "bit", nullable: false),
                    Benutzer = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BoardedByUdp = table.Column<bool>(type: "bit", nullable: false),
                    FirstConnected = table.Column<DateTime>(type: "datetime2", nullable: false),
                    FirstNotConnected = table.Column<DateTime>(type: "datetime2", nullable: false),
                    FirstNotOnline = table.Column<DateTime>(type: "datetime2", nullable: false),
                    FirstOnline = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Hersteller = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IpAdresse = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Konnektor = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MacAdresse = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    NetworkMacAdresse = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Passwort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SICCTName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    licensed = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Boarding", x => x.BoardingId);
                    // Deleting a Subnet deletes its Boarding rows. Since Subnet cascades from
                    // Mandant, deleting a Mandant reaches Boarding in two steps, from Mandant to
                    // Subnet to Boarding.
                    table.ForeignKey(
                        name: "FK_Boarding_Subnet_SubnetId",
                        column: x => x.SubnetId,
                        principalTable: "Subnet",
                        principalColumn: "SubnetId",
                        onDelete: ReferentialAction.Cascade);
                });

            // All figures are required ints. An int tops out at 2,147,483,647, so
            // BoardingDurationInMs holds at most about 24.8 days of milliseconds (2,147,483,647 /
            // 86,400,000), and larger values fail to write.
            migrationBuilder.CreateTable(
                name: "BoardingStatistik",
                columns: table => new
                {
                    BoardingStatistikId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SubnetId = table.Column<int>(type: "int", nullable: false),
                    AnzKtsGef = table.Column<int>(type: "int", nullable: false),
                    AnzKtsGel = table.Column<int>(type: "int", nullable: false),
                    AnzKtsNGef = table.Column<int>(type: "int", nullable: false),
                    AnzKtsNeu = table.Column<int>(type: "int", nullable: false),
                    AnzNetzAdressen = table.Column<int>(type: "int", nullable: false),
                    AnzPings = table.Column<int>(type: "int", nullable: false),
                    AnzUdps = table.Column<int>(type: "int", nullable: false),
                    BoardingDurationInMs = table.Column<int>(type: "int", nullable: false),
                    BoardingTimestamp = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BoardingStatistik", x => x.BoardingStatistikId);
                    table.ForeignKey(
                        name: "FK_BoardingStatistik_Subnet_SubnetId",
                        column: x => x.SubnetId,
                        principalTable: "Subnet",
                        principalColumn: "SubnetId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after Benutzer, which itself comes late because it needs Mandant and Rolle.
            // Aktion and DatumZeit are required, while Fehler is optional.
            migrationBuilder.CreateTable(
                name: "Benutzerhistorie",
                columns: table => new
                {
                    BenutzerhistorieId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    BenutzerId = table.Column<int>(type: "int", nullable: false),
                    Aktion = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DatumZeit = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Fehler = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Benutzerhistorie", x => x.BenutzerhistorieId);
                    // A user's history is deleted with the user. That also happens when the user's
                    // Mandant or Rolle is deleted, since both cascade into Benutzer.
                    table.ForeignKey(
                        name: "FK_Benutzerhistorie_Benutzer_BenutzerId",
                        column: x => x.BenutzerId,
                        principalTable: "Benutzer",
                        principalColumn: "BenutzerId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Third level below Konnektor, after KonnektorKontext and KonnektorKartenterminal, so
            // it can be created only at this point. Only InformationDate and the parent key are
            // required; every product text column accepts NULL.
            migrationBuilder.CreateTable(
                name: "KonnektorKartenterminalProduktInfo",
                columns: table => new
                {
                    KonnektorKartenterminalProduktInfoId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorKartenterminalId = table.Column<int>(type: "int", nullable: false),
                    InformationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ProductCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductTypeVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductVendorID = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductVendorName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductVersion = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorKartenterminalProduktInfo", x => x.KonnektorKartenterminalProduktInfoId);
                    table.ForeignKey(
                        name: "FK_KonnektorKartenterminalProduktInfo_KonnektorKartenterminal_KonnektorKartenterminalId",
                        column: x => x.KonnektorKartenterminalId,
                        principalTable: "KonnektorKartenterminal",
                        principalColumn: "KonnektorKartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds WorkplaceId strings per KonnektorKartenterminal. Nothing makes the pair
            // unique, so one terminal can list the same WorkplaceId twice.
            migrationBuilder.CreateTable(
                name: "KonnektorWorkplace",
                columns: table => new
                {
                    KonnektorWorkplaceId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    KonnektorKartenterminalId = table.Column<int>(type: "int", nullable: false),
                    WorkplaceId = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KonnektorWorkplace", x => x.KonnektorWorkplaceId);
                    table.ForeignKey(
                        name: "FK_KonnektorWorkplace_KonnektorKartenterminal_KonnektorKartenterminalId",
                        column: x => x.KonnektorKartenterminalId,
                        principalTable: "KonnektorKartenterminal",
                        principalColumn: "KonnektorKartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // From here on Up only adds indexes, which is possible now that every table exists.
            // Each non-unique index covers one foreign key column, so SQL Server can find child
            // rows by parent key during a join or cascade delete without scanning the whole child
            // table. SQL Server does not create such indexes for foreign keys by itself.
            migrationBuilder.CreateIndex(
                name: "IX_AdditionalInfo_KartenterminalId",
                table: "AdditionalInfo",
                column: "KartenterminalId");

            migrationBuilder.CreateIndex(
                name: "IX_Benutzer_MandantId",
                table: "Benutzer",
                column: "MandantId");

            // Benutzer gets a separate index for each of its two foreign keys, so deletes
            // cascading from either Mandant or Rolle can seek the affected users.
            migrationBuilder.CreateIndex(
                name: "IX_Benutzer_RolleId",
                table: "Benutzer",
                column: "RolleId");

            migrationBuilder.CreateIndex(
                name: "IX_Benutzerhistorie_BenutzerId",
                table: "Benutzerhistorie",
                column: "BenutzerId");

            // Boarding and BoardingStatistik are each indexed on SubnetId, the column the Subnet
            // cascade has to search when a Subnet or its Mandant is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Boarding_SubnetId",
                table: "Boarding",
                column: "SubnetId");

            migrationBuilder.CreateIndex(
                name: "IX_BoardingStatistik_SubnetId",
                table: "BoardingStatistik",
                column: "SubnetId");

            // Ereignisaktion gets one index per foreign key, three in all, so lookups and cascades
            // from Ereignis, Gruppe or Mandant each have an index to use.
            migrationBuilder.CreateIndex(
                name: "IX_Ereignisaktion_EreignisId",
                table: "Ereignisaktion",
                column: "EreignisId");

            migrationBuilder.CreateIndex(
                name: "IX_Ereignisaktion_GruppeId",
                table: "Ereignisaktion",
                column: "GruppeId");

            migrationBuilder.CreateIndex(
                name: "IX_Ereignisaktion_MandantId",
                table: "Ereignisaktion",
                column: "MandantId");

            // Indexes the column EreignisaktionRefId; the index name follows that column's name,
            // not the principal key's name.
            migrationBuilder.CreateIndex(
                name: "IX_Ereignisgesamtbericht_EreignisaktionRefId",
                table: "Ereignisgesamtbericht",
                column: "EreignisaktionRefId");

            migrationBuilder.CreateIndex(
                name: "IX_Ereignishistorie_EreignisaktionId",
                table: "Ereignishistorie",
                column: "EreignisaktionId");

            migrationBuilder.CreateIndex(
                name: "IX_Ereignisparameter_EreignisId",
                table: "Ereignisparameter",
                column: "EreignisId");

            // Kartenterminal's only foreign key column is indexed here; the cascade from Mandant
            // to its terminals and on to their five child tables starts from this lookup.
            migrationBuilder.CreateIndex(
                name: "IX_Kartenterminal_MandantId",
                table: "Kartenterminal",
                column: "MandantId");

            // Unique composite index on (GruppeId, KartenterminalId), so a second link row for the
            // same group and terminal fails with a duplicate key error. With GruppeId as its
            // leading column it also serves searches and cascades by GruppeId, and no separate
            // single-column GruppeId index is created for this table.
            migrationBuilder.CreateIndex(
                name: "IX_KartenterminalGruppe_GruppeId_KartenterminalId",
                table: "KartenterminalGruppe",
                columns: new[] { "GruppeId", "KartenterminalId" },
                unique: true);

            // KartenterminalId is the second column of the composite index, so searches by
            // KartenterminalId alone cannot seek on that index; this single-column index covers
            // them.
            migrationBuilder.CreateIndex(
                name: "IX_KartenterminalGruppe_KartenterminalId",
                table: "KartenterminalGruppe",
                column: "KartenterminalId");

            migrationBuilder.CreateIndex(
                name: "IX_Kartenterminalhistorie_KartenterminalId",
                table: "Kartenterminalhistorie",
                column: "KartenterminalId");

            migrationBuilder.CreateIndex(
                name: "IX_KartenterminalMark_KartenterminalId",
                table: "KartenterminalMark",
                column: "KartenterminalId");

            // Index on the nullable GruppeId; rows holding NULL are stored in it like any other
            // value. Because the key to Gruppe is NoAction, SQL Server uses this index to find
            // referencing rows before it allows a Gruppe delete.
            migrationBuilder.CreateIndex(
                name: "IX_Konfiguration_GruppeId",
                table: "Konfiguration",
                column: "GruppeId");

            migrationBuilder.CreateIndex(
                name: "IX_KonfigurationReport_KartenterminalId",
                table: "KonfigurationReport",
                column: "KartenterminalId");

            // KonfigurationReport is indexed on both foreign keys, matching its two cascade
            // sources, Kartenterminal and Konfiguration.
            migrationBuilder.CreateIndex(
                name: "IX_KonfigurationReport_KonfigurationId",
                table: "KonfigurationReport",
                column: "KonfigurationId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorAdditionalInfo_KonnektorId",
                table: "KonnektorAdditionalInfo",
                column: "KonnektorId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorBetriebsstatus_KonnektorId",
                table: "KonnektorBetriebsstatus",
                column: "KonnektorId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorClientConnection_KonnektorId",
                table: "KonnektorClientConnection",
                column: "KonnektorId");

            // Unique composite index on (GruppeId, KonnektorId), with the same effect as the
            // KartenterminalGruppe one: a duplicate group and Konnektor pair is rejected, and
            // searches by GruppeId can seek on it.
            migrationBuilder.CreateIndex(
                name: "IX_KonnektorGruppe_GruppeId_KonnektorId",
                table: "KonnektorGruppe",
                columns: new[] { "GruppeId", "KonnektorId" },
                unique: true);

            // As with KartenterminalGruppe, the second column of the composite key gets its own
            // index, so searches and cascades by KonnektorId alone have one to use.
            migrationBuilder.CreateIndex(
                name: "IX_KonnektorGruppe_KonnektorId",
                table: "KonnektorGruppe",
                column: "KonnektorId");

            // Together with IX_KonnektorKontext_KonnektorId and
            // IX_KonnektorKartenterminal_KonnektorKontextId, this lets a cascade from Konnektor
            // find each level's rows by key.
            migrationBuilder.CreateIndex(
                name: "IX_KonnektorKarte_KonnektorKontextId",
                table: "KonnektorKarte",
                column: "KonnektorKontextId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorKartenterminal_KonnektorKontextId",
                table: "KonnektorKartenterminal",
                column: "KonnektorKontextId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorKartenterminalProduktInfo_KonnektorKartenterminalId",
                table: "KonnektorKartenterminalProduktInfo",
                column: "KonnektorKartenterminalId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorKontext_KonnektorId",
                table: "KonnektorKontext",
                column: "KonnektorId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorMark_KonnektorId",
                table: "KonnektorMark",
                column: "KonnektorId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorProduktInfo_KonnektorId",
                table: "KonnektorProduktInfo",
                column: "KonnektorId");

            migrationBuilder.CreateIndex(
                name: "IX_KonnektorServiceInfo_KonnektorId",
                table: "KonnektorServiceInfo",
                column: "KonnektorId");

            // Indexes the column that the cascade from KonnektorServiceInfo searches, which is the
            // second step when a Konnektor's services are deleted.
            migrationBuilder.CreateIndex(
                name: "IX_KonnektorServiceVersion_KonnektorServiceInfoId",
                table: "KonnektorServiceVersion",
                column: "KonnektorServiceInfoId");

            // KonnektorWorkplace rows are found by their terminal through this index; WorkplaceId
            // itself is not indexed.
            migrationBuilder.CreateIndex(
                name: "IX_KonnektorWorkplace_KonnektorKartenterminalId",
                table: "KonnektorWorkplace",
                column: "KonnektorKartenterminalId");

            // RollenBerechtigung gets one index per side and no unique pair index, unlike the two
            // Gruppe link tables above.
            migrationBuilder.CreateIndex(
                name: "IX_RollenBerechtigung_BerechtigungId",
                table: "RollenBerechtigung",
                column: "BerechtigungId");

            migrationBuilder.CreateIndex(
                name: "IX_RollenBerechtigung_RolleId",
                table: "RollenBerechtigung",
                column: "RolleId");

            // Last step: the Subnet index on MandantId, used by cascades from Mandant. No string
            // column is indexed anywhere in Up, and most string columns are nvarchar(max), which
            // SQL Server cannot use as an index key column; indexing one later would first need a
            // bounded length.
            migrationBuilder.CreateIndex(
                name: "IX_Subnet_MandantId",
                table: "Subnet",
                column: "MandantId");
        }
    }
}
