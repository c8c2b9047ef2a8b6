/*
 * Seeds the access-control baseline of the application into PostgreSQL and records the complete
 * entity model that results. When this migration is applied, EF Core calls Up, which inserts
 * thirty permission rows, one tenant, four roles, one user tied to that tenant and the first role,
 * and thirty links that grant every seeded permission to that role. On rollback EF Core calls
 * Down, which deletes the same sixty-six rows by key, removing children before their parents.
 * BuildTargetModel describes the model as it stands after this migration, and EF reads that state,
 * for example to find the column types of the inserted values.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <inheritdoc />
    [DbContext(typeof(PostgresTMSContext))]
    [Migration("20261027131709_SeedRights")]
    public class SeedRights : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Permissions go in first because the RollenBerechtigung rows inserted further down
            // reference them by BerechtigungId. The ids are explicit and negative. GENERATED BY
            // DEFAULT identity columns accept explicit values, and negative ids stay out of the
            // range the identity sequence hands out from 1 upward, so later rows cannot collide
            // with the seed. Each area gets up to four actions. Karten has no Create,
            // Administration has only Read and Change, and API has only Read. That gives 1 + 2 + 4
            // + 3 + 5 × 4 = 30 rows, numbered -101 to -130. The descending listing has no effect
            // on the result.
            migrationBuilder.InsertData(
                table: "Berechtigung",
                columns: new[] { "BerechtigungId", "Funktion", "Funktionsname" },
                values: new object[,]
                {
                    { -130, "Delete", "Verbindung" },
                    { -129, "Change", "Verbindung" },
                    { -128, "Create", "Verbindung" },
                    { -127, "Read", "Verbindung" },
                    { -126, "Delete", "Monitoring" },
                    { -125, "Change", "Monitoring" },
                    { -124, "Create", "Monitoring" },
                    { -123, "Read", "Monitoring" },
                    { -122, "Delete", "Konfiguration" },
                    { -121, "Change", "Konfiguration" },
                    { -120, "Create", "Konfiguration" },
                    { -119, "Read", "Konfiguration" },
                    { -118, "Delete", "Boarding" },
                    { -117, "Change", "Boarding" },
                    { -116, "Create", "Boarding" },
                    { -115, "Read", "Boarding" },
                    { -114, "Delete", "Kartenterminals" },
                    { -113, "Change", "Kartenterminals" },
                    { -112, "Create", "Kartenterminals" },
                    { -111, "Read", "Kartenterminals" },
                    { -110, "Delete", "Karten" },
                    { -109, "Change", "Karten" },
                    { -108, "Read", "Karten" },
                    { -107, "Delete", "Konnektoren" },
                    { -106, "Change", "Konnektoren" },
                    { -105, "Create", "Konnektoren" },
                    { -104, "Read", "Konnektoren" },
                    { -103, "Change", "Administration" },
                    { -102, "Read", "Administration" },
                    { -101, "Read", "API" }
                });

            // The tenant must exist before the user inserted below, whose MandantId -1 points at
            // it through a required foreign key. ParentMandantId is a plain integer with no
            // relationship configured in the model, so 0 is stored as is and does not have to name
            // an existing Mandant row. This single-row overload of InsertData takes a
            // one-dimensional array whose values match the columns array by position.
            migrationBuilder.InsertData(
                table: "Mandant",
                columns: new[] { "MandantId", "Kontakt", "Kundenname", "Mandantenname", "ParentMandantId" },
                values: new object[] { -1, "info@musterfirma.example", "Musterfirma", "Musterfirma", 0 });

            // All four roles are created, but only role -1 receives permissions further down.
            // Roles -2, -3 and -4 start without any RollenBerechtigung rows and so grant nothing
            // until links are added for them. Roles are inserted before the user and the link
            // table because both reference RolleId. The model caps Rollenname at 64 characters,
            // and every seeded name fits.
            migrationBuilder.InsertData(
                table: "Rolle",
                columns: new[] { "RolleId", "Rollenname" },
                values: new object[,]
                {
                    { -4, "Controller" },
                    { -3, "Mandant" },
                    { -2, "Benutzer" },
                    { -1, "Administrator" }
                });

            // This insert runs only after Mandant -1 and Rolle -1 exist, because MandantId and
            // RolleId are required foreign keys that PostgreSQL checks when the row is inserted.
            // Totp is absent from the column list, so the column default of false defined in the
            // model applies. Token is written explicitly as null. HashPw and Salt are stored
            // exactly as given. Gueltigkeit uses DateTimeKind.Unspecified, which matches the
            // timestamp without time zone column type.
            migrationBuilder.InsertData(
                table: "Benutzer",
                columns: new[] { "BenutzerId", "Aktiv", "Benachrichtigung", "Benutzername", "EMail", "FirstLogin", "Gueltigkeit", "HashPw", "MandantId", "RolleId", "Salt", "SecondFA", "Token" },
                values: new object[] { -1, true, false, "Admin", "tms@musterfirma.example", true, new DateTime(2099, 12, 31, 0, 0, 0, 0, DateTimeKind.Unspecified), "1AX7hY/KlmEZpFm6GOxwmPPzbyHJ4TrdqjF8Ko8r3No=", -1, -1, "uiNQ4rWxIX3e84wJP8iRdv2azir89ycKCsOs9GP958o=", false, null });

            // This insert runs last in Up because every row needs both its Berechtigung and its
            // Rolle to exist already. The key of each link equals the permission it grants, and
            // every row uses RolleId -1, so that role ends up holding all 30 permissions. Example:
            // the row { -105, -105, -1 } links permission -105, Create on Konnektoren, to role -1,
            // so reading RollenBerechtigungId -105 tells you directly which permission it carries.
            // A link for another role needs a key outside -101 to -130, because this pairing
            // already uses that whole range.
            migrationBuilder.InsertData(
                table: "RollenBerechtigung",
                columns: new[] { "RollenBerechtigungId", "BerechtigungId", "RolleId" },
                values: new object[,]
                {
                    { -130, -130, -1 },
                    { -129, -129, -1 },
                    { -128, -128, -1 },
                    { -127, -127, -1 },
                    { -126, -126, -1 },
                    { -125, -125, -1 },
                    { -124, -124, -1 },
                    { -123, -123, -1 },
                    { -122, -122, -1 },
                    { -121, -121, -1 },
                    { -120, -120, -1 },
                    { -119, -119, -1 },
                    { -118, -118, -1 },
                    { -117, -117, -1 },
                    { -116, -116, -1 },
                    { -115, -115, -1 },
                    { -114, -114, -1 },
                    { -113, -113, -1 },
                    { -112, -112, -1 },
                    { -111, -111, -1 },
                    { -110, -110, -1 },
                    { -109, -109, -1 },
                    { -108, -108, -1 },
                    { -107, -107, -1 },
                    { -106, -106, -1 },
                    { -105, -105, -1 },
                    { -104, -104, -1 },
                    { -103, -103, -1 },
                    { -102, -102, -1 },
                    { -101, -101, -1 }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback removes the user first because it references Mandant -1 and Rolle -1, and
            // those two are deleted at the very end of Down. Deleting children before their
            // parents keeps each statement valid no matter which delete rule the foreign key
            // carries in the database.
            migrationBuilder.DeleteData(
                table: "Benutzer",
                keyColumn: "BenutzerId",
                keyValue: -1);

            // Roles -4, -3 and -2 can be removed early because no seeded user or
            // RollenBerechtigung row references them. If rows created after seeding were linked to
            // them, the model's cascade rules on Benutzer.RolleId and RollenBerechtigung.RolleId
            // delete those rows together with the role.
            migrationBuilder.DeleteData(
                table: "Rolle",
                keyColumn: "RolleId",
                keyValue: -4);

            migrationBuilder.DeleteData(
                table: "Rolle",
                keyColumn: "RolleId",
                keyValue: -3);

            migrationBuilder.DeleteData(
                table: "Rolle",
                keyColumn: "RolleId",
                keyValue: -2);

            // The thirty link rows are removed before any Berechtigung and before Rolle -1,
            // because each link references one of each. Their ids mirror their permission ids, so
            // this block and the Berechtigung block below walk the same sequence from -130 to
            // -101. The order inside the block does not matter, since no link row depends on
            // another.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -130);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -129);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -128);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -127);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -126);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -125);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -124);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -123);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -122);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -121);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -120);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -119);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -118);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -117);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -116);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -115);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -114);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -113);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -112);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -111);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -110);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -109);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -108);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -107);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -106);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -105);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -104);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -103);

            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -102);

            // After this last link row is gone, no seeded RollenBerechtigung row points at any
            // seeded permission. That lets the Berechtigung deletes below run without meeting a
            // referencing row from the seed.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -101);

            // Permissions are deleted only now that their seeded links are gone. Any links added
            // to these permissions after seeding are removed with them, through the cascade the
            // model configures from RollenBerechtigung to Berechtigung.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -130);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -129);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -128);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -127);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -126);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -125);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -124);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -123);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -122);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -121);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -120);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -119);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -118);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -117);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -116);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -115);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -114);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -113);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -112);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -111);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -110);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -109);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -108);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -107);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -106);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -105);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -104);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -103);

            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -102);

            // This is the last seeded permission. From here on only the tenant and the
            // administrator role remain, and both already lost their seeded dependants, the user
            // and the link rows, earlier in Down.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -101);

            // The tenant is removed after its seeded user. The model configures cascades from
            // Benutzer, Kartenterminal, Subnet and Ereignisaktion to Mandant, so any such rows
            // created under tenant -1 after seeding are deleted along with it. Those deletes
            // continue down their own cascades, for example from Subnet to Boarding to
            // ProxyKartenterminal to ProxyKartenterminalLog.
            migrationBuilder.DeleteData(
                table: "Mandant",
                keyColumn: "MandantId",
                keyValue: -1);

            // Role -1 is deleted last because both the user and all thirty link rows referenced
            // it. By this point those rows are already gone, so the delete removes only the role
            // row. The exception is any users or links assigned to this role after seeding, which
            // the configured cascades remove as well.
            migrationBuilder.DeleteData(
                table: "Rolle",
                keyColumn: "RolleId",
                keyValue: -1);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // ProductVersion records which EF Core tooling produced the model and has no effect on
            // the schema. The identifier length of 63 is the PostgreSQL limit. EF uses it to
            // shorten generated names for keys, indexes and constraints so they stay within what
            // the server accepts.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // This sets identity by default as the key strategy for the whole model. Unlike ALWAYS
            // identity, BY DEFAULT accepts explicit values on insert, which is what lets the seed
            // rows carry fixed negative ids.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Entities are first declared with their columns, keys and indexes, and a second pass
            // further down adds their relationships. KarteVerwaltet appears in neither
            // relationship pass, so its rows stand alone. Only CardType and ICCSN are NOT NULL;
            // every other string column of this entity accepts null.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    // ValueGeneratedOnAdd tells EF that the database fills this key on insert when
                    // the entity still holds the CLR default 0. EF then reads the generated value
                    // back into the entity. The identity call on the next statement chooses how
                    // PostgreSQL generates the value.
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    // This repeats the identity-by-default strategy on the key column itself. The
                    // same pair of calls appears for the key of each entity below.
                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KarteGesammeltId"));

                    b.Property<string>("ATRVersion")
                        .HasColumnType("text");

                    b.Property<string>("COSVersion")
                        .HasColumnType("text");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("text");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("text");

                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("text");

                    // A non-nullable DateTime maps to a NOT NULL column with no default, so an
                    // entity saved without setting it stores DateTime.MinValue rather than null.
                    // The column keeps no offset, so writers and readers must agree on which time
                    // zone the value refers to.
                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("text");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("text");

                    b.Property<string>("ICCSN")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("KVNR")
                        .HasColumnType("text");

                    b.Property<string>("KartenPin")
                        .HasColumnType("text");

                    b.Property<string>("KeyInfoVersion")
                        .HasColumnType("text");

                    b.Property<string>("LoggingVersion")
                        .HasColumnType("text");

                    b.Property<string>("ObjectSystemVersion")
                        .HasColumnType("text");

                    b.HasKey("KarteGesammeltId");

                    b.ToTable("KarteVerwaltet");
                });

            // Konnektor is the root of the connector tables. Nine entities hold required foreign
            // keys to it with cascade delete: KonnektorAdditionalInfo, KonnektorBetriebsstatus,
            // KonnektorClientConnection, KonnektorKontext, KonnektorProduktInfo,
            // KonnektorServiceInfo, KonnektorGruppe, KonnektorMark and ProxyKartenterminal.
            // Deleting one connector therefore removes all of those rows. Through
            // KonnektorKontext, it also removes the matching KonnektorKarte and
            // KonnektorKartenterminal rows.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.Property<int>("KonnektorId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorId"));

                    b.Property<string>("Benutzer")
                        .HasColumnType("text");

                    b.Property<string>("Beschreibung")
                        .HasColumnType("text");

                    // Bezeichnung, HttpSDS, IPAddress and Konnektorname are the only NOT NULL
                    // strings of a connector. An insert that leaves any of them null is rejected
                    // by the database, not silently stored.
                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("ClientAutMandatory")
                        .HasColumnType("boolean");

                    b.Property<string>("ClientAutModus")
                        .HasColumnType("text");

                    b.Property<string>("HttpSDS")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("IPAddress")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("KonnektorCert")
                        .HasColumnType("text");

                    b.Property<string>("Konnektorname")
                        .IsRequired()
                        .HasColumnType("text");

                    // LANStatus, SISStatus and TIStatus each pair with a non-null timestamp
                    // column. None of them has a column default, so a new row stores false and
                    // DateTime.MinValue unless the code sets them.
                    b.Property<bool>("LANStatus")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LANTimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Passwort")
                        .HasColumnType("text");

                    b.Property<bool>("SISStatus")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("SISTimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<bool>("TIStatus")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("TITimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<bool>("TLSMandatory")
                        .HasColumnType("boolean");

                    // This foreign key is nullable, so a connector may exist without a WireGuard
                    // configuration. The relationship declared later carries no cascade, so
                    // deleting a configuration does not delete connectors.
                    b.Property<int?>("WireguardConfigurationId")
                        .HasColumnType("integer");

                    b.HasKey("KonnektorId");

                    // EF creates an index like this for each foreign key column. It keeps lookups
                    // of dependants, and the checks run when a parent row is deleted, from
                    // scanning the whole table.
                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("Konnektor");
                });

            // The properties content and subject are lower case in the model, and EF quotes
            // identifiers for PostgreSQL. That makes these column names case-sensitive, so raw SQL
            // must quote them in exactly this lower-case spelling. Both columns are NOT NULL.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ZusatzinfoId"));

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("ZusatzinfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo");
                });

            // Every descriptive column of a status entry is NOT NULL, so saving one requires
            // Beschreibung, ErrorCondition, ErrorType and Severity to be set. ValidFrom is the
            // only time value and is also required. The index on KonnektorId supports reading the
            // status rows of one connector and the cascade from Konnektor.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    b.Property<int>("KonnektorBetriebsstatusId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorBetriebsstatusId"));

                    b.Property<string>("Beschreibung")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ErrorCondition")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ErrorType")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("Severity")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("ValidFrom")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("KonnektorBetriebsstatusId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorBetriebsstatus");
                });

            // Only ClientSystemId is required here; the certificate, user and password columns may
            // each be null. Every row belongs to exactly one connector and is removed with it
            // through the cascade configured further down.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    b.Property<int>("KonnektorClientConnectionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorClientConnectionId"));

                    b.Property<string>("ClientCert")
                        .HasColumnType("text");

                    b.Property<string>("ClientPasswort")
                        .HasColumnType("text");

                    b.Property<string>("ClientSystemId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ClientUser")
                        .HasColumnType("text");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.HasKey("KonnektorClientConnectionId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorClientConnection");
                });

            // KonnektorKarte hangs off KonnektorKontext rather than off Konnektor directly, so a
            // card row is reached from a connector through its context. CardHandle, CardType, CtId
            // and SlotId are required. Unlike in KarteVerwaltet, ICCSN may be null here.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    b.Property<int>("KonnektorKarteId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorKarteId"));

                    b.Property<string>("ATRVersion")
                        .HasColumnType("text");

                    b.Property<string>("COSVersion")
                        .HasColumnType("text");

                    b.Property<string>("CardHandle")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("text");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("text");

                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("CtId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("text");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("text");

                    // GetCardTimeStamp is the only nullable timestamp of this entity, so it is the
                    // only one that can be left as null. GetPinStatusTimestamp and InsertTime are
                    // NOT NULL and have no default.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("timestamp without time zone");

                    // This property has a column default and is marked ValueGeneratedOnAdd. When a
                    // new KonnektorKarte is saved with it still at the DateTime default, EF leaves
                    // it out of the INSERT, and the column default is stored and read back
                    // instead. Any other value the code sets is written as given.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp without time zone")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    b.Property<DateTime>("GetPinStatusTimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("ICCSN")
                        .HasColumnType("text");

                    b.Property<DateTime>("InsertTime")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("KVNR")
                        .HasColumnType("text");

                    b.Property<string>("KeyInfoVersion")
                        .HasColumnType("text");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("integer");

                    b.Property<string>("LoggingVersion")
                        .HasColumnType("text");

                    b.Property<string>("ObjectSystemVersion")
                        .HasColumnType("text");

                    b.Property<string>("Pin2Status")
                        .HasColumnType("text");

                    b.Property<string>("PinStatus")
                        .HasColumnType("text");

                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKarteId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte");
                });

            // A terminal row as seen by one connector context, with all descriptive strings
            // required. Its index on KonnektorKontextId serves the cascade from KonnektorKontext.
            // Slots is a single required text column, so whatever structure the slots have must
            // fit into that one string.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    b.Property<int>("KonnektorKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorKartenterminalId"));

                    b.Property<string>("CardTerminalName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("Connected")
                        .HasColumnType("boolean");

                    b.Property<string>("CtId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("GetTerminalTimeStamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("IPAddress")
                        .IsRequired()
                        .HasColumnType("text");

                    // The upper-case name with an underscore is used verbatim as the column name.
                    // Because identifiers are quoted, queries must spell it exactly this way.
                    b.Property<bool>("IS_PHYSICAL")
                        .HasColumnType("boolean");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("integer");

                    b.Property<string>("MACAddress")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal");
                });

            // Unlike KonnektorProduktInfo below, every product field here is nullable, so a
            // terminal's product information can be stored partially. Each row is removed with its
            // KonnektorKartenterminal through the cascade configured later.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"));

                    b.Property<DateTime>("InformationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("integer");

                    b.Property<string>("ProductCode")
                        .HasColumnType("text");

                    b.Property<string>("ProductName")
                        .HasColumnType("text");

                    b.Property<string>("ProductType")
                        .HasColumnType("text");

                    b.Property<string>("ProductTypeVersion")
                        .HasColumnType("text");

                    b.Property<string>("ProductVendorID")
                        .HasColumnType("text");

                    b.Property<string>("ProductVendorName")
                        .HasColumnType("text");

                    b.Property<string>("ProductVersion")
                        .HasColumnType("text");

                    b.HasKey("KonnektorKartenterminalProduktInfoId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorKartenterminalProduktInfo");
                });

            // A KonnektorKontext ties a connector to a client system id, a workplace id and a
            // tenant id, and those three are required. Its MandantId is text, and no relationship
            // is configured for it, so the database never checks it against the integer key of the
            // Mandant table; the two share only a name. The three InternalId columns are optional.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    b.Property<int>("KonnektorKontextId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorKontextId"));

                    b.Property<string>("ClientSystemId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ClientSystemInternalId")
                        .HasColumnType("text");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("MandantId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("MandantInternalId")
                        .HasColumnType("text");

                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("WorkplaceInternalId")
                        .HasColumnType("text");

                    b.HasKey("KonnektorKontextId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorKontext");
                });

            // Every product column here is NOT NULL, so a connector's product info can only be
            // saved complete. Compare the all-optional columns of
            // KonnektorKartenterminalProduktInfo above.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    b.Property<int>("KonnektorProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorProduktInfoId"));

                    b.Property<DateTime>("InformationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("ProductCode")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ProductName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ProductType")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ProductTypeVersion")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ProductVendorID")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ProductVendorName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ProductVersion")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorProduktInfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorProduktInfo");
                });

            // Service entries form a two-level tree under a connector. KonnektorServiceInfo
            // references Konnektor, and KonnektorServiceVersion references KonnektorServiceInfo,
            // both with cascade delete. Example: deleting connector 5 deletes its service infos,
            // and each of those deletes its own versions.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    b.Property<int>("KonnektorServiceInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorServiceInfoId"));

                    b.Property<string>("Abstract")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("ServiceName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorServiceInfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorServiceInfo");
                });

            // All version details are nullable. The only constraint enforced is the required link
            // to the owning KonnektorServiceInfo row.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    b.Property<int>("KonnektorServiceVersionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorServiceVersionId"));

                    b.Property<string>("Abstract")
                        .HasColumnType("text");

                    b.Property<string>("Endpoint")
                        .HasColumnType("text");

                    b.Property<string>("EndpointTLS")
                        .HasColumnType("text");

                    b.Property<int>("KonnektorServiceInfoId")
                        .HasColumnType("integer");

                    b.Property<string>("TargetNamespace")
                        .HasColumnType("text");

                    b.Property<string>("Version")
                        .HasColumnType("text");

                    b.Property<string>("WSDL")
                        .HasColumnType("text");

                    b.HasKey("KonnektorServiceVersionId");

                    b.HasIndex("KonnektorServiceInfoId");

                    b.ToTable("KonnektorServiceVersion");
                });

            // Each row names one WorkplaceId for one KonnektorKartenterminal. No unique index
            // covers the pair, so the database accepts the same workplace stored twice for one
            // terminal.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.Property<int>("KonnektorWorkplaceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorWorkplaceId"));

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("integer");

                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorWorkplaceId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorWorkplace");
                });

            // These rows belong to one WireguardConfiguration through a required, cascading key,
            // and Boarding rows may point at them through an optional one. Name is capped at 200
            // characters, and PostgreSQL rejects an insert with a longer name.
            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    b.Property<int>("WireGuardKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("WireGuardKartenterminalId"));

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("text");

                    // Taken defaults to false in the database. False is also the CLR default of
                    // bool, so EF cannot tell an explicit false from an unset value. Either way
                    // the stored result is false.
                    b.Property<bool>("Taken")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<int>("WireguardConfigurationId")
                        .HasColumnType("integer");

                    b.HasKey("WireGuardKartenterminalId");

                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("WireGuardKartenterminal");
                });

            // ActivStatusSince and CreationTime are nullable, so rows created without them keep
            // null rather than a fallback time. Subnet and Target are capped at 50 characters and
            // Name at 200, and longer values fail on insert.
            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("WireguardConfigurationId"));

                    b.Property<DateTime?>("ActivStatusSince")
                        .HasColumnType("timestamp without time zone");

                    // Active behaves like Taken above. Its default equals the CLR default false,
                    // so leaving it unset and setting it to false store the same value.
                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<DateTime?>("CreationTime")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Subnet")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Target")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("WireguardConfigurationId");

                    b.ToTable("WireguardConfiguration");
                });

            // AdditionalInfo uses the same key name, ZusatzinfoId, as KonnektorAdditionalInfo, but
            // it lives in its own table with its own identity sequence. It belongs to a
            // Kartenterminal instead of a connector, and the two tables share column names only,
            // not rows.
            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ZusatzinfoId"));

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("integer");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("ZusatzinfoId");

                    b.HasIndex("KartenterminalId");

                    b.ToTable("AdditionalInfo");
                });

            // The user entity; Up also inserts its seeded row. Benutzername is capped at 32
            // characters and HashPw at 64, and values longer than that make the insert fail. EMail
            // and Salt are required text without a length limit.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    b.Property<int>("BenutzerId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("BenutzerId"));

                    b.Property<bool>("Aktiv")
                        .HasColumnType("boolean");

                    b.Property<bool>("Benachrichtigung")
                        .HasColumnType("boolean");

                    b.Property<string>("Benutzername")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.Property<string>("EMail")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("FirstLogin")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("Gueltigkeit")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("HashPw")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<int>("MandantId")
                        .HasColumnType("integer");

                    b.Property<int>("RolleId")
                        .HasColumnType("integer");

                    b.Property<string>("Salt")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("SecondFA")
                        .HasColumnType("boolean");

                    b.Property<string>("Token")
                        .HasColumnType("text");

                    // Totp has a database default of false. That is why the Benutzer insert in Up
                    // can leave the column out, while the HasData block below still lists Totp as
                    // false, so the model describes the stored row in full.
                    b.Property<bool>("Totp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.HasKey("BenutzerId");

                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer");

                    // HasData records in the target model the same row that Up inserts, value for
                    // value. Token is left out and so counts as null, matching the explicit null
                    // in Up. Totp is listed here, whereas Up relies on the column default for it.
                    b.HasData(
                        new
                        {
                            BenutzerId = -1,
                            Aktiv = true,
                            Benachrichtigung = false,
                            Benutzername = "Admin",
                            EMail = "tms@musterfirma.example",
                            FirstLogin = true,
                            Gueltigkeit = new DateTime(2099, 12, 31, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            HashPw = "1AX7hY/KlmEZpFm6GOxwmPPzbyHJ4TrdqjF8Ko8r3No=",
                            MandantId = -1,
                            RolleId = -1,
                            Salt = "uiNQ4rWxIX3e84wJP8iRdv2azir89ycKCsOs9GP958o=",
                            SecondFA = false,
                            Totp = false
                        });
                });

            // History rows reference a user through a required, cascading key, so deleting a user
            // deletes its history. Fehler is the only optional column, and Aktion and DatumZeit
            // must always be set.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzerhistorie", b =>
                {
                    b.Property<int>("BenutzerhistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("BenutzerhistorieId"));

                    b.Property<string>("Aktion")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("BenutzerId")
                        .HasColumnType("integer");

                    b.Property<DateTime>("DatumZeit")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Fehler")
                        .HasColumnType("text");

                    b.HasKey("BenutzerhistorieId");

                    b.HasIndex("BenutzerId");

                    b.ToTable("Benutzerhistorie");
                });

            // A permission is the pair of an action in Funktion and an area in Funktionsname, and
            // both are required. Nothing in the schema restricts their values or makes a pair
            // unique, so the set of valid pairs is whatever rows are present, such as the thirty
            // seeded here.
            modelBuilder.Entity("TerminalManagementsystem.Models.Berechtigung", b =>
                {
                    b.Property<int>("BerechtigungId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("BerechtigungId"));

                    b.Property<string>("Funktion")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Funktionsname")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("BerechtigungId");

                    b.ToTable("Berechtigung");

                    // These are the same thirty permissions as in Up, listed from -101 down to
                    // -130. The order inside HasData has no effect; only the key and values of
                    // each entry matter.
                    b.HasData(
                        new
                        {
                            BerechtigungId = -101,
                            Funktion = "Read",
                            Funktionsname = "API"
                        },
                        new
                        {
                            BerechtigungId = -102,
                            Funktion = "Read",
                            Funktionsname = "Administration"
                        },
                        new
                        {
                            BerechtigungId = -103,
                            Funktion = "Change",
                            Funktionsname = "Administration"
                        },
                        new
                        {
                            BerechtigungId = -104,
                            Funktion = "Read",
                            Funktionsname = "Konnektoren"
                        },
                        new
                        {
                            BerechtigungId = -105,
                            Funktion = "Create",
                            Funktionsname = "Konnektoren"
                        },
                        new
                        {
                            BerechtigungId = -106,
                            Funktion = "Change",
                            Funktionsname = "Konnektoren"
                        },
                        new
                        {
                            BerechtigungId = -107,
                            Funktion = "Delete",
                            Funktionsname = "Konnektoren"
                        },
                        new
                        {
                            BerechtigungId = -108,
                            Funktion = "Read",
                            Funktionsname = "Karten"
                        },
                        new
                        {
                            BerechtigungId = -109,
                            Funktion = "Change",
                            Funktionsname = "Karten"
                        },
                        new
                        {
                            BerechtigungId = -110,
                            Funktion = "Delete",
                            Funktionsname = "Karten"
                        },
                        new
                        {
                            BerechtigungId = -111,
                            Funktion = "Read",
                            Funktionsname = "Kartenterminals"
                        },
                        new
                        {
                            BerechtigungId = -112,
                            Funktion = "Create",
                            Funktionsname = "Kartenterminals"
                        },
                        new
                        {
                            BerechtigungId = -113,
                            Funktion = "Change",
                            Funktionsname = "Kartenterminals"
                        },
                        new
                        {
                            BerechtigungId = -114,
                            Funktion = "Delete",
                            Funktionsname = "Kartenterminals"
                        },
                        new
                        {
                            BerechtigungId = -115,
                            Funktion = "Read",
                            Funktionsname = "Boarding"
                        },
                        new
                        {
                            BerechtigungId = -116,
                            Funktion = "Create",
                            Funktionsname = "Boarding"
                        },
                        new
                        {
                            BerechtigungId = -117,
                            Funktion = "Change",
                            Funktionsname = "Boarding"
                        },
                        new
                        {
                            BerechtigungId = -118,
                            Funktion = "Delete",
                            Funktionsname = "Boarding"
                        },
                        new
                        {
                            BerechtigungId = -119,
                            Funktion = "Read",
                            Funktionsname = "Konfiguration"
                        },
                        new
                        {
                            BerechtigungId = -120,
                            Funktion = "Create",
                            Funktionsname = "Konfiguration"
                        },
                        new
                        {
                            BerechtigungId = -121,
                            Funktion = "Change",
                            Funktionsname = "Konfiguration"
                        },
                        new
                        {
                            BerechtigungId = -122,
                            Funktion = "Delete",
                            Funktionsname = "Konfiguration"
                        },
                        new
                        {
                            BerechtigungId = -123,
                            Funktion = "Read",
                            Funktionsname = "Monitoring"
                        },
                        new
                        {
                            BerechtigungId = -124,
                            Funktion = "Create",
                            Funktionsname = "Monitoring"
                        },
                        new
                        {
                            BerechtigungId = -125,
                            Funktion = "Change",
                            Funktionsname = "Monitoring"
                        },
                        new
                        {
                            BerechtigungId = -126,
                            Funktion = "Delete",
                            Funktionsname = "Monitoring"
                        },
                        new
                        {
                            BerechtigungId = -127,
                            Funktion = "Read",
                            Funktionsname = "Verbindung"
                        },
                        new
                        {
                            BerechtigungId = -128,
                            Funktion = "Create",
                            Funktionsname = "Verbindung"
                        },
                        new
                        {
                            BerechtigungId = -129,
                            Funktion = "Change",
                            Funktionsname = "Verbindung"
                        },
                        new
                        {
                            BerechtigungId = -130,
                            Funktion = "Delete",
                            Funktionsname = "Verbindung"
                        });
                });

            // A Boarding row belongs to one Subnet through a required, cascading key. It may also
            // point at a WireGuardKartenterminal through an optional one. IpAdresse, MacAdresse
            // and SICCTName are the required strings. The four First timestamps are NOT NULL, so
            // every row holds a concrete value for each, with no null available.
            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.Property<int>("BoardingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("BoardingId"));

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("text");

                    b.Property<bool>("AlreadyImported")
                        .HasColumnType("boolean");

                    b.Property<string>("Benutzer")
                        .HasColumnType("text");

                    b.Property<bool>("BoardedByUdp")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("FirstConnected")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("FirstNotConnected")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("FirstNotOnline")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("FirstOnline")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Hersteller")
                        .HasColumnType("text");

                    b.Property<string>("IpAdresse")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Konnektor")
                        .HasColumnType("text");

                    b.Property<string>("MacAdresse")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("NetworkMacAdresse")
                        .HasColumnType("text");

                    b.Property<string>("Passwort")
                        .HasColumnType("text");

                    b.Property<string>("SICCTName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("text");

                    b.Property<int>("SubnetId")
                        .HasColumnType("integer");

                    b.Property<string>("Version")
                        .HasColumnType("text");

                    // The property is spelled WireguardKartenterminalId, while the navigation and
                    // target entity use WireGuardKartenterminal. The relationship below binds them
                    // explicitly through HasForeignKey, so renaming either side means updating
                    // that call as well.
                    b.Property<int?>("WireguardKartenterminalId")
                        .HasColumnType("integer");

                    b.Property<bool>("licensed")
                        .HasColumnType("boolean");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.HasIndex("WireguardKartenterminalId");

                    b.ToTable("Boarding");
                });

            // Statistics rows per subnet, with every counter a non-null integer; deleting the
            // subnet deletes them. If BoardingDurationInMs holds milliseconds, the int column caps
            // it at 2,147,483,647, which is about 24.8 days.
            modelBuilder.Entity("TerminalManagementsystem.Models.BoardingStatistik", b =>
                {
                    b.Property<int>("BoardingStatistikId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("BoardingStatistikId"));

                    b.Property<int>("AnzKtsGef")
                        .HasColumnType("integer");

                    b.Property<int>("AnzKtsGel")
                        .HasColumnType("integer");

                    b.Property<int>("AnzKtsNGef")
                        .HasColumnType("integer");

                    b.Property<int>("AnzKtsNeu")
                        .HasColumnType("integer");

                    b.Property<int>("AnzNetzAdressen")
                        .HasColumnType("integer");

                    b.Property<int>("AnzPings")
                        .HasColumnType("integer");

                    b.Property<int>("AnzUdps")
                        .HasColumnType("integer");

                    b.Property<int>("BoardingDurationInMs")
                        .HasColumnType("integer");

                    b.Property<DateTime>("BoardingTimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("SubnetId")
                        .HasColumnType("integer");

                    b.HasKey("BoardingStatistikId");

                    b.HasIndex("SubnetId");

                    b.ToTable("BoardingStatistik");
                });

            // Benutzer here is a text column, not a foreign key to the Benutzer table. It is
            // neither checked against existing users nor removed when a user is deleted. Several
            // other entities, such as PageColumnVisibility, KartenterminalMark, KonnektorMark and
            // Konfiguration, hold the same kind of text Benutzer column.
            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("DashboardOrderId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Order")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("DashboardOrderId");

                    b.ToTable("DashboardOrder");
                });

            // Ereignis is referenced by Ereignisaktion and Ereignisparameter, both with cascade
            // delete. Removing an Ereignis therefore removes its parameters and its actions, and
            // through the actions also their Ereignishistorie and Ereignisgesamtbericht rows.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignis", b =>
                {
                    b.Property<int>("EreignisId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("EreignisId"));

                    b.Property<string>("Beschreibung")
                        .HasColumnType("text");

                    b.Property<string>("Ereignisname")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Typ")
                        .HasColumnType("text");

                    b.HasKey("EreignisId");

                    b.ToTable("Ereignis");
                });

            // An action has three required parents, Ereignis, Gruppe and Mandant, each with
            // cascade delete, so deleting any one of them removes the action. NextExecution is NOT
            // NULL, while LastExecution, LastWarning, NextWarning, LastExecutionErrorTime and
            // LastExecutionDuration are nullable. ForceExecution is a nullable bool, so it can
            // hold true, false or null.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
                    b.Property<int>("EreignisaktionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("EreignisaktionId"));

                    b.Property<string>("Aktionsname")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("Aktiv")
                        .HasColumnType("boolean");

                    b.Property<string>("DaysOfWeek")
                        .HasColumnType("text");

                    b.Property<string>("Emails")
                        .HasColumnType("text");

                    b.Property<int>("EreignisId")
                        .HasColumnType("integer");

                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("integer");

                    b.Property<bool?>("ForceExecution")
                        .HasColumnType("boolean");

                    b.Property<int>("GruppeId")
                        .HasColumnType("integer");

                    b.Property<bool>("InExecution")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastExecution")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int?>("LastExecutionDuration")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("LastExecutionErrorTime")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime?>("LastWarning")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("MandantId")
                        .HasColumnType("integer");

                    b.Property<DateTime>("NextExecution")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime?>("NextWarning")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Parameterwert")
                        .HasColumnType("text");

                    b.Property<int>("WarningPeriodInMin")
                        .HasColumnType("integer");

                    // TimeSpan maps to the PostgreSQL interval type. WindowOfDayStart and
                    // WindowOfDayEnd are both required, but the schema does not compare them. A
                    // window such as 22:00 to 06:00 is stored as given, and its meaning is up to
                    // the code that reads it.
                    b.Property<TimeSpan>("WindowOfDayEnd")
                        .HasColumnType("interval");

                    b.Property<TimeSpan>("WindowOfDayStart")
                        .HasColumnType("interval");

                    b.HasKey("EreignisaktionId");

                    b.HasIndex("EreignisId");

                    b.HasIndex("GruppeId");

                    b.HasIndex("MandantId");

                    b.ToTable("Ereignisaktion");
                });

            // The key is simply Id, and the foreign key column is EreignisaktionRefId rather than
            // a name built from the navigation. The relationship below names that column
            // explicitly. ZeitVon, ZeitBis and both counters are required.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("AnzahlAktionen")
                        .HasColumnType("integer");

                    b.Property<int>("AnzahlAktionenNOK")
                        .HasColumnType("integer");

                    b.Property<int>("EreignisaktionRefId")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ZeitBis")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("ZeitVon")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("Id");

                    b.HasIndex("EreignisaktionRefId");

                    b.ToTable("Ereignisgesamtbericht");
                });

            // Each history row belongs to one Ereignisaktion and carries a required Timestamp.
            // EreignisergebnisInJson and Fehlerstatus are optional text. The row is deleted
            // together with its action.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("EreignishistorieId"));

                    b.Property<int>("EreignisaktionId")
                        .HasColumnType("integer");

                    b.Property<string>("EreignisergebnisInJson")
                        .HasColumnType("text");

                    b.Property<string>("Fehlerstatus")
                        .HasColumnType("text");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("EreignishistorieId");

                    b.HasIndex("EreignisaktionId");

                    b.ToTable("Ereignishistorie");
                });

            // Beschreibung and KurzeBeschreibung are required, while Parametername, Parametertyp
            // and Parameterdefault may be null. All three are strings, so any conversion of the
            // default according to the type happens in the code that reads them.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    b.Property<int>("EreignisparameterId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("EreignisparameterId"));

                    b.Property<string>("Beschreibung")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("EreignisId")
                        .HasColumnType("integer");

                    b.Property<string>("KurzeBeschreibung")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Parameterdefault")
                        .HasColumnType("text");

                    b.Property<string>("Parametername")
                        .HasColumnType("text");

                    b.Property<string>("Parametertyp")
                        .HasColumnType("text");

                    b.HasKey("EreignisparameterId");

                    b.HasIndex("EreignisId");

                    b.ToTable("Ereignisparameter");
                });

            // Gruppe is referenced by KartenterminalGruppe, KonnektorGruppe, Ereignisaktion and
            // Konfiguration. Deleting a group cascades to the first three. Konfiguration holds
            // only an optional reference with no cascade, so its rows are not deleted with the
            // group.
            modelBuilder.Entity("TerminalManagementsystem.Models.Gruppe", b =>
                {
                    b.Property<int>("GruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("GruppeId"));

                    b.Property<string>("Beschreibung")
                        .HasColumnType("text");

                    b.Property<string>("Gruppenname")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Gruppentyp")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("GruppeId");

                    b.ToTable("Gruppe");
                });

            // Kartenterminal belongs to a Mandant through a required, cascading key. BoardingId is
            // a plain integer with no relationship configured, so the database does not check it
            // against Boarding rows, and deleting a Boarding leaves it unchanged. Erreichbar and
            // NichtErreichbar are integer columns, not booleans.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    b.Property<int>("KartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KartenterminalId"));

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("text");

                    b.Property<string>("Benutzer")
                        .HasColumnType("text");

                    b.Property<int>("BoardingId")
                        .HasColumnType("integer");

                    b.Property<int>("Erreichbar")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ErreichbarkeitStartzeit")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Hersteller")
                        .HasColumnType("text");

                    b.Property<string>("IpAdresse")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("MacAdresse")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("MandantId")
                        .HasColumnType("integer");

                    b.Property<int>("NichtErreichbar")
                        .HasColumnType("integer");

                    b.Property<string>("Passwort")
                        .HasColumnType("text");

                    b.Property<string>("SICCTName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("text");

                    b.Property<string>("SmcbPin")
                        .HasColumnType("text");

                    b.Property<string>("Version")
                        .HasColumnType("text");

                    b.HasKey("KartenterminalId");

                    b.HasIndex("MandantId");

                    b.ToTable("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    b.Property<int>("KartenterminalGruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KartenterminalGruppeId"));

                    b.Property<int>("GruppeId")
                        .HasColumnType("integer");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("integer");

                    b.HasKey("KartenterminalGruppeId");

                    // EF adds this single-column index because the unique index below starts with
                    // GruppeId, so it cannot serve lookups by KartenterminalId alone. GruppeId
                    // needs no separate index because it leads the composite one.
                    b.HasIndex("KartenterminalId");

                    // The index is unique over the pair, so a terminal can belong to a given group
                    // at most once. Example: with a row for GruppeId 3 and KartenterminalId 7
                    // present, a second insert of (3, 7) fails, while (3, 8) and (4, 7) are
                    // accepted.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe");
                });

            // The key is CardterminalMarkId, which is also the column name. No unique index covers
            // Benutzer, KartenterminalId and MarkName, so identical marks can be stored more than
            // once. They are deleted with their terminal.
            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalMark", b =>
                {
                    b.Property<int>("CardterminalMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("CardterminalMarkId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("integer");

                    b.Property<string>("MarkName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("CardterminalMarkId");

                    b.HasIndex("KartenterminalId");

                    b.ToTable("KartenterminalMark");
                });

            // Each terminal history row belongs to one Kartenterminal and is deleted with it.
            // Aktion may be null, while Benutzer and DatumZeit are required.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    b.Property<int>("KThistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KThistorieId"));

                    b.Property<string>("Aktion")
                        .HasColumnType("text");

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("DatumZeit")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("integer");

                    b.HasKey("KThistorieId");

                    b.HasIndex("KartenterminalId");

                    b.ToTable("Kartenterminalhistorie");
                });

            // GruppeId is nullable and its relationship has no cascade, so a configuration may
            // exist without a group and outlives a deleted group. InExecution is a required bool,
            // while LastExecution and NextExecution may be null. ScriptRequest and Scriptname must
            // be set.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonfigurationId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int?>("GruppeId")
                        .HasColumnType("integer");

                    b.Property<bool>("InExecution")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastExecution")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime?>("NextExecution")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("ScriptRequest")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Scriptname")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonfigurationId");

                    b.HasIndex("GruppeId");

                    b.ToTable("Konfiguration");
                });

            // Each report references both a Konfiguration and a Kartenterminal, each with cascade
            // delete, so deleting either parent removes the report. StartExecution, EndExecution
            // and ScriptResponse are all required.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    b.Property<int>("KonfigurationReportId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonfigurationReportId"));

                    b.Property<DateTime>("EndExecution")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("integer");

                    b.Property<int>("KonfigurationId")
                        .HasColumnType("integer");

                    b.Property<string>("ScriptResponse")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("StartExecution")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("KonfigurationReportId");

                    b.HasIndex("KartenterminalId");

                    b.HasIndex("KonfigurationId");

                    b.ToTable("KonfigurationReport");
                });

            // This has the same shape as KartenterminalGruppe. The unique index over GruppeId and
            // KonnektorId allows a connector in a given group once, and the separate KonnektorId
            // index covers lookups that the composite index cannot serve.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorGruppe", b =>
                {
                    b.Property<int>("KonnektorGruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorGruppeId"));

                    b.Property<int>("GruppeId")
                        .HasColumnType("integer");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.HasKey("KonnektorGruppeId");

                    b.HasIndex("KonnektorId");

                    b.HasIndex("GruppeId", "KonnektorId")
                        .IsUnique();

                    b.ToTable("KonnektorGruppe");
                });

            // Marks per connector, with the user name stored as text. Each mark is deleted
            // together with its connector through the cascade declared below.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorMark", b =>
                {
                    b.Property<int>("KonnektorMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorMarkId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("MarkName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorMarkId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorMark");
                });

            // Mandantenname is capped at 32 characters, and Kontakt and Kundenname are optional.
            // ParentMandantId has neither an index nor a relationship, so any lookup of a parent
            // through it has no index behind it and no foreign key check.
            modelBuilder.Entity("TerminalManagementsystem.Models.Mandant", b =>
                {
                    b.Property<int>("MandantId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("MandantId"));

                    b.Property<string>("Kontakt")
                        .HasColumnType("text");

                    b.Property<string>("Kundenname")
                        .HasColumnType("text");

                    b.Property<string>("Mandantenname")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.Property<int>("ParentMandantId")
                        .HasColumnType("integer");

                    b.HasKey("MandantId");

                    b.ToTable("Mandant");

                    // This mirrors, field for field, the tenant row that Up inserts.
                    b.HasData(
                        new
                        {
                            MandantId = -1,
                            Kontakt = "info@musterfirma.example",
                            Kundenname = "Musterfirma",
                            Mandantenname = "Musterfirma",
                            ParentMandantId = 0
                        });
                });

            // The key is named PageColumnOrderId, and that name is also the table column. Each row
            // combines a user name as text, a page name and a column label with a visibility flag.
            // No unique index prevents several rows for the same user, page and column.
            modelBuilder.Entity("TerminalManagementsystem.Models.PageColumnVisibility", b =>
                {
                    b.Property<int>("PageColumnOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("PageColumnOrderId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("SeitenName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("Sichtbar")
                        .HasColumnType("boolean");

                    b.Property<string>("Spaltenbezeichnung")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("PageColumnOrderId");

                    b.ToTable("PageColumnVisibility");
                });

            // ParentParameterId is a nullable integer with no relationship or index configured, so
            // a parent chain built on it is not checked by the database. A value naming a deleted
            // ParameterId stays as it is. Parameterwert is required, while ParameterDefault is
            // not.
            modelBuilder.Entity("TerminalManagementsystem.Models.Parameter", b =>
                {
                    b.Property<int>("ParameterId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ParameterId"));

                    b.Property<string>("ParameterDefault")
                        .HasColumnType("text");

                    b.Property<string>("Parameterbeschreibung")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Parametername")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Parameterwert")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int?>("ParentParameterId")
                        .HasColumnType("integer");

                    b.HasKey("ParameterId");

                    b.ToTable("Parameter");
                });

            // A proxy entry belongs to both a Boarding and a Konnektor, each through a required,
            // cascading key. Deleting either parent removes the entry and, in turn, its log rows.
            // Ports are plain integers; the schema does not restrict them to the range 0 to 65535.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    b.Property<int>("ProxyKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ProxyKartenterminalId"));

                    b.Property<int>("BoardingId")
                        .HasColumnType("integer");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<bool>("activated")
                        .HasColumnType("boolean");

                    b.Property<bool>("connected")
                        .HasColumnType("boolean");

                    b.Property<string>("tcpIp")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("tcpPort")
                        .HasColumnType("integer");

                    b.Property<string>("udpIp")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("udpPort")
                        .HasColumnType("integer");

                    b.HasKey("ProxyKartenterminalId");

                    b.HasIndex("BoardingId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("ProxyKartenterminal");
                });

            // These are log rows per proxy entry, each with a required Log, Severity and
            // Timestamp. Three indexes exist: one on ProxyKartenterminalId for the foreign key,
            // one on Timestamp alone, and the composite index below.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminalLog", b =>
                {
                    b.Property<int>("ProxyKartenterminalLogId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ProxyKartenterminalLogId"));

                    b.Property<string>("Log")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("ProxyKartenterminalId")
                        .HasColumnType("integer");

                    b.Property<string>("Severity")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("ProxyKartenterminalLogId");

                    b.HasIndex("ProxyKartenterminalId");

                    b.HasIndex("Timestamp");

                    // The first column is ascending and Timestamp is descending, which matches a
                    // query that filters one proxy and reads its newest rows first. Example: for
                    // ProxyKartenterminalId 12 the index already lists that proxy's rows from
                    // latest to oldest. An ORDER BY Timestamp DESC with a LIMIT can then stop
                    // after the first entries.
                    b.HasIndex("ProxyKartenterminalId", "Timestamp")
                        .IsDescending(false, true);

                    b.ToTable("ProxyKartenterminalLog");
                });

            // Rollenname is capped at 64 characters. The seeded ids -1 to -4 are exactly the roles
            // Up inserts and Down removes.
            modelBuilder.Entity("TerminalManagementsystem.Models.Rolle", b =>
                {
                    b.Property<int>("RolleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("RolleId"));

                    b.Property<string>("Rollenname")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.HasKey("RolleId");

                    b.ToTable("Rolle");

                    // This block lists the roles in a different order from Up. The order has no
                    // effect; only each key and its name matter.
                    b.HasData(
                        new
                        {
                            RolleId = -1,
                            Rollenname = "Administrator"
                        },
                        new
                        {
                            RolleId = -2,
                            Rollenname = "Benutzer"
                        },
                        new
                        {
                            RolleId = -3,
                            Rollenname = "Mandant"
                        },
                        new
                        {
                            RolleId = -4,
                            Rollenname = "Controller"
                        });
                });

            // Only single-column indexes exist on BerechtigungId and RolleId. The database
            // therefore accepts two links that pair the same role with the same permission.
            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    b.Property<int>("RollenBerechtigungId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("RollenBerechtigungId"));

                    b.Property<int>("BerechtigungId")
                        .HasColumnType("integer");

                    b.Property<int>("RolleId")
                        .HasColumnType("integer");

                    b.HasKey("RollenBerechtigungId");

                    b.HasIndex("BerechtigungId");

                    b.HasIndex("RolleId");

                    b.ToTable("RollenBerechtigung");

                    // These are the thirty links Up inserts. Each RollenBerechtigungId equals its
                    // BerechtigungId, and every link grants to role -1.
                    b.HasData(
                        new
                        {
                            RollenBerechtigungId = -101,
                            BerechtigungId = -101,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -102,
                            BerechtigungId = -102,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -103,
                            BerechtigungId = -103,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -104,
                            BerechtigungId = -104,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -105,
                            BerechtigungId = -105,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -106,
                            BerechtigungId = -106,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -107,
                            BerechtigungId = -107,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -108,
                            BerechtigungId = -108,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -109,
                            BerechtigungId = -109,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -110,
                            BerechtigungId = -110,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -111,
                            BerechtigungId = -111,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -112,
                            BerechtigungId = -112,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -113,
                            BerechtigungId = -113,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -114,
                            BerechtigungId = -114,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -115,
                            BerechtigungId = -115,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -116,
                            BerechtigungId = -116,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -117,
                            BerechtigungId = -117,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -118,
                            BerechtigungId = -118,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -119,
                            BerechtigungId = -119,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -120,
                            BerechtigungId = -120,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -121,
                            BerechtigungId = -121,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -122,
                            BerechtigungId = -122,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -123,
                            BerechtigungId = -123,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -124,
                            BerechtigungId = -124,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -125,
                            BerechtigungId = -125,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -126,
                            BerechtigungId = -126,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -127,
                            BerechtigungId = -127,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -128,
                            BerechtigungId = -128,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -129,
                            BerechtigungId = -129,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -130,
                            BerechtigungId = -130,
                            RolleId = -1
                        });
                });

            // A subnet belongs to a Mandant with cascade delete and is the parent of Boarding and
            // BoardingStatistik rows, which also cascade. CIDR is the only required string;
            // OwnIpAddress and StandardAdminPin may be null.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("SubnetId"));

                    // The database default here is true, while the CLR default of bool is false.
                    // EF leaves a property out of the INSERT when it holds the CLR default. As a
                    // result, a new Subnet created with Active set to false is written as true by
                    // the column default.
                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<string>("CIDR")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("MandantId")
                        .HasColumnType("integer");

                    b.Property<string>("OwnIpAddress")
                        .HasColumnType("text");

                    b.Property<string>("StandardAdminPin")
                        .HasColumnType("text");

                    b.HasKey("SubnetId");

                    b.HasIndex("MandantId");

                    b.ToTable("Subnet");
                });

            // This second pass adds relationships to the entities declared above. Each
            // HasOne(...).WithMany() without an argument gives only the dependant a reference
            // navigation and gives the principal no collection navigation.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    // There is no OnDelete and no IsRequired here. The key is the nullable
                    // WireguardConfigurationId, so deleting a configuration does not cascade to
                    // connectors.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId");

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    // The relationship is required and cascades. A KonnektorAdditionalInfo row
                    // cannot be saved without an existing connector, and the database deletes it
                    // when that connector is deleted.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    // Cards depend on a connector context, not on the connector directly. Example:
                    // deleting Konnektor 4 cascades to its KonnektorKontext rows. Each of those
                    // cascades to its KonnektorKarte and KonnektorKartenterminal rows, which in
                    // turn take their KonnektorWorkplace and KonnektorKartenterminalProduktInfo
                    // rows with them.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    // Versions depend on their service info, which depends on the connector. Both
                    // cascade, so the tree under a connector is cleared in a single delete.
                    b.HasOne("TMS.Konnektor.Models.KonnektorServiceInfo", "KonnektorServiceInfo")
                        .WithMany()
                        .HasForeignKey("KonnektorServiceInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorServiceInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    // Deleting a WireguardConfiguration removes its WireGuardKartenterminal rows
                    // through this cascade. Boarding rows reference those through an optional key
                    // with no cascade, so a Boarding that points at one is not deleted along with
                    // it.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    // A user needs both a tenant and a role. Both relationships cascade, so
                    // deleting the user's Mandant or Rolle deletes the user, and through the
                    // Benutzerhistorie relationship also that user's history rows.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TerminalManagementsystem.Models.Rolle", "Rolle")
                        .WithMany()
                        .HasForeignKey("RolleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");

                    b.Navigation("Rolle");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzerhistorie", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Benutzer", "Benutzer")
                        .WithMany()
                        .HasForeignKey("BenutzerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Benutzer");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This relationship matches the nullable WireguardKartenterminalId property
                    // and has no delete rule, so it stays optional. The Subnet link above is
                    // required and cascades.
                    b.HasOne("TMS.Konnektor.Models.WireGuardKartenterminal", "WireGuardKartenterminal")
                        .WithMany()
                        .HasForeignKey("WireguardKartenterminalId");

                    b.Navigation("Subnet");

                    b.Navigation("WireGuardKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.BoardingStatistik", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subnet");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
                    // Three independent cascade paths lead into an action: from Ereignis, from
                    // Gruppe and from Mandant. Any one of them is enough to remove it, and with it
                    // its Ereignishistorie and Ereignisgesamtbericht rows.
                    b.HasOne("TerminalManagementsystem.Models.Ereignis", "Ereignis")
                        .WithMany()
                        .HasForeignKey("EreignisId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignis");

                    b.Navigation("Gruppe");

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    // The foreign key column is EreignisaktionRefId rather than EreignisaktionId.
                    // It still targets the Ereignisaktion key and cascades like the other children
                    // of an action.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionRefId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Ereignis", "Ereignis")
                        .WithMany()
                        .HasForeignKey("EreignisId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignis");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    // Terminals cascade from their tenant. Through this link, deleting a Mandant
                    // also removes the terminals' additional info, marks, history, group
                    // memberships and configuration reports.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    // Both parents cascade, so a membership row disappears when either its group
                    // or its terminal is deleted. Together with the unique index declared above,
                    // each pair appears at most once.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Gruppe");

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalMark", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    // This relationship is optional and has no delete rule, matching the nullable
                    // GruppeId. A configuration can exist without a group.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    // Reports depend on two parents, and whichever one is deleted first takes the
                    // report with it.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TerminalManagementsystem.Models.Konfiguration", "Konfiguration")
                        .WithMany()
                        .HasForeignKey("KonfigurationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");

                    b.Navigation("Konfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorGruppe", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Gruppe");

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorMark", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    // A proxy entry depends on a Boarding and on a Konnektor, and deleting either
                    // one removes it together with its log rows.
                    b.HasOne("TerminalManagementsystem.Models.Boarding", "Boarding")
                        .WithMany()
                        .HasForeignKey("BoardingId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Boarding");

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminalLog", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.ProxyKartenterminal", "ProxyKartenterminal")
                        .WithMany()
                        .HasForeignKey("ProxyKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProxyKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    // Deleting a permission or a role removes its links. This relationship is why
                    // Down deletes the link rows first, so the later Berechtigung and Rolle
                    // deletes meet no seeded dependants.
                    b.HasOne("TerminalManagementsystem.Models.Berechtigung", "Berechtigung")
                        .WithMany()
                        .HasForeignKey("BerechtigungId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("TerminalManagementsystem.Models.Rolle", "Rolle")
                        .WithMany()
                        .HasForeignKey("RolleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Berechtigung");

                    b.Navigation("Rolle");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    // This closes the chain Mandant, Subnet, Boarding, ProxyKartenterminal,
                    // ProxyKartenterminalLog, in which every step is a required, cascading key.
                    // Example: deleting Mandant 2 deletes its subnets, their Boarding and
                    // BoardingStatistik rows, the proxy entries of those boardings and all of
                    // their log lines.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });
#pragma warning restore 612, 618
        }
    }
}
