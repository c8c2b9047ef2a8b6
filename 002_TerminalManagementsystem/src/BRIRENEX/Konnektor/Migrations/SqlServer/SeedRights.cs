/*
 * Seeds the access-control baseline of the SQL Server database and records the entity model that
 * results. Up inserts thirty permission rows, one tenant, four roles, one user tied to that tenant
 * and to role -1, and thirty link rows that grant every seeded permission to role -1. The inserts
 * run in an order where each referenced row exists before the row that points at it. Down deletes
 * the same rows by key, removing referencing rows before the rows they reference. BuildTargetModel
 * rebuilds the whole model as it stands afterwards, declaring the same seed values through
 * HasData.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable IDE0300 // Simplify collection initialization

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <summary>
    /// DbContext binds this migration to the SQL Server context type, so it is listed and applied
    /// only for that context's migration set. EF applies migrations in the order of their Migration
    /// id strings and writes this id to the migrations history table once Up has run. Renaming the
    /// id makes an already migrated database treat this migration as pending.
    /// </summary>
    [DbContext(typeof(SqlServerTMSContext))]
    [Migration("20261027131717_SeedRights")]
    /// <inheritdoc />
    public class SeedRights : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Inserts the thirty permission rows; each inner row of the two-dimensional array
            // follows the column list: key, action, area. Keys run from -130 to -101 without gaps.
            // Every area gets Read, Create, Change and Delete except Karten (no Create),
            // Administration (Read and Change) and API (Read only): 7 areas of 4 minus 1 for
            // Karten is 27, plus 2 plus 1 gives 30. The key column is an identity column, so EF's
            // SQL Server generator switches IDENTITY_INSERT on around this statement to let the
            // explicit keys through.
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

            // Inserts the single tenant with key -1, which the seeded user references through
            // MandantId, so this row has to exist before the user insert. ParentMandantId 0 is a
            // plain int with no relationship in the model, so it does not have to match any tenant
            // row. Mandantenname must fit the 32-character limit the model sets for that column.
            migrationBuilder.InsertData(
                table: "Mandant",
                columns: new[] { "MandantId", "Kontakt", "Kundenname", "Mandantenname", "ParentMandantId" },
                values: new object[] { -1, "info@musterfirma.example", "Musterfirma", "Musterfirma", 0 });

            // Inserts roles -4 to -1. In this migration only role -1 receives permission links and
            // the seeded user. Roles -2, -3 and -4 get no RollenBerechtigung rows here, so a user
            // placed in one of them holds no seeded permission until links are added for that
            // role. Rollenname is limited to 64 characters.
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

            // Inserts user -1, which points at tenant -1 and role -1 and must therefore run after
            // both of those inserts, or the foreign keys reject it. FirstLogin starts true and the
            // validity date lies far ahead. Totp is not in the column list, so the row takes that
            // column's database default false, which matches the Totp = false declared in HasData.
            // Token is inserted as null, which the nullable column accepts. HashPw has to fit 64
            // characters, and Salt is required.
            migrationBuilder.InsertData(
                table: "Benutzer",
                columns: new[] { "BenutzerId", "Aktiv", "Benachrichtigung", "Benutzername", "EMail", "FirstLogin", "Gueltigkeit", "HashPw", "MandantId", "RolleId", "Salt", "SecondFA", "Token" },
                values: new object[] { -1, true, false, "Admin", "tms@musterfirma.example", true, new DateTime(2099, 12, 31, 0, 0, 0, 0, DateTimeKind.Unspecified), "<ADMIN_PASSWORD_HASH>", -1, -1, "<ADMIN_PASSWORD_SALT>", false, null });

            // Grants each seeded permission to role -1 and reuses the permission's key as the
            // link's key. For example, link -117 joins permission -117 to role -1. This insert
            // runs last because every link needs both its Berechtigung row and its Rolle row to be
            // present. A new link for another role needs a key outside -130 to -101, since the
            // seed already uses those.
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
            // Deletes the user first because it references tenant -1 and role -1, and both of
            // those are removed at the very end. Each DeleteData step matches a single row by key,
            // so user rows added later by the application are not touched.
            migrationBuilder.DeleteData(
                table: "Benutzer",
                keyColumn: "BenutzerId",
                keyValue: -1);

            // Roles -4, -3 and -2 can be deleted early because no row inserted by Up references
            // them. Role -1 stays until the permission links that point at it are gone.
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

            // Removes the thirty permission links one key at a time, from -130 up to -101. These
            // deletes must come before the permissions and role -1 that the links reference. Link
            // rows that carry other keys stay in place.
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

            // Link -101 is the last of the seeded links; after this step, no seeded
            // RollenBerechtigung row references a seeded permission or role -1.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -101);

            // With every seeded link gone, the thirty permission rows can be deleted. Their order
            // among themselves does not matter, because no permission references another.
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

            // Permission -101 closes the sequence; after this step the Berechtigung table holds
            // none of the rows that Up inserted.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -101);

            // The tenant is deleted only after the user that referenced it has been removed.
            migrationBuilder.DeleteData(
                table: "Mandant",
                keyColumn: "MandantId",
                keyValue: -1);

            // Role -1 goes last, after the user and all thirty links that pointed at it have been
            // deleted.
            migrationBuilder.DeleteData(
                table: "Rolle",
                keyColumn: "RolleId",
                keyValue: -1);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Sets the model-wide annotations: the EF version that produced this model and SQL
            // Server's 128-character limit on identifier names. EF shortens generated names for
            // keys, indexes and constraints that would exceed that limit.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes SQL Server IDENTITY the default value-generation strategy for integer keys
            // that generate values on add. With the default seed and increment, generated keys
            // start at 1 and grow by 1. The seeded rows use negative keys, so they cannot collide
            // with keys that the database generates later.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // A standalone table with no relationships in this model. CardType and ICCSN are
            // required, and the other text columns are optional nvarchar(max).
            // CertificateExpirationDate is a non-nullable DateTime, so every row stores some date,
            // DateTime.MinValue if none was set, which datetime2 can hold.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // Marks this int key explicitly as an IDENTITY column. Inserts leave the key
                    // out, and EF reads the generated value back into the entity after saving.
                    // Every entity in this model configures its key the same way.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KarteGesammeltId"));

                    b.Property<string>("ATRVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("COSVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired produces a NOT NULL column. Saving a row whose CardType is null
                    // fails in the database, not just in validation.
                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ICCSN")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("KVNR")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("KartenPin")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("KeyInfoVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("LoggingVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ObjectSystemVersion")
                        .HasColumnType("nvarchar(max)");

                    // The key property named here must match the identity property configured
                    // above. Otherwise EF would build a model whose key has no generated value.
                    b.HasKey("KarteGesammeltId");

                    // The (string)null argument selects the ToTable overload that takes a schema
                    // and leaves that schema unset, so the table is created in the database's
                    // default schema. Every entity in this model uses the same form.
                    b.ToTable("KarteVerwaltet", (string)null);
                });

            // The connector table. LANStatus, SISStatus and TIStatus are bit flags, each paired
            // with a non-nullable datetime2 timestamp, so every row holds a value for all six
            // columns. Bezeichnung, HttpSDS, IPAddress and Konnektorname are required. The only
            // outgoing reference is the optional WireguardConfigurationId, whose relationship is
            // configured in the second half of this method.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.Property<int>("KonnektorId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorId"));

                    b.Property<string>("Benutzer")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Beschreibung")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("ClientAutMandatory")
                        .HasColumnType("bit");

                    b.Property<string>("ClientAutModus")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("HttpSDS")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("IPAddress")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("KonnektorCert")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Konnektorname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("LANStatus")
                        .HasColumnType("bit");

                    b.Property<DateTime>("LANTimestamp")
                        .HasColumnType("datetime2");

                    b.Property<string>("Passwort")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("SISStatus")
                        .HasColumnType("bit");

                    b.Property<DateTime>("SISTimestamp")
                        .HasColumnType("datetime2");

                    b.Property<bool>("TIStatus")
                        .HasColumnType("bit");

                    b.Property<DateTime>("TITimestamp")
                        .HasColumnType("datetime2");

                    b.Property<bool>("TLSMandatory")
                        .HasColumnType("bit");

                    // A nullable int, so a connector can exist without a WireGuard configuration.
                    // The index below serves joins and lookups on this column.
                    b.Property<int?>("WireguardConfigurationId")
                        .HasColumnType("int");

                    b.HasKey("KonnektorId");

                    // EF creates an index on every foreign key column by convention, which is why
                    // each dependent table in this model carries an index on the column it uses to
                    // reference another table.
                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("Konnektor", (string)null);
                });

            // Rows with a required subject and a required content string, attached to one
            // connector through KonnektorId. The cascade rule defined further down deletes them
            // together with their connector.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"));

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("ZusatzinfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo", (string)null);
                });

            // Status rows for a connector: four required strings plus a ValidFrom timestamp.
            // KonnektorId is indexed, and its cascade rule means that deleting a connector deletes
            // all of its status rows.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    b.Property<int>("KonnektorBetriebsstatusId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorBetriebsstatusId"));

                    b.Property<string>("Beschreibung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ErrorCondition")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ErrorType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("Severity")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("ValidFrom")
                        .HasColumnType("datetime2");

                    b.HasKey("KonnektorBetriebsstatusId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorBetriebsstatus", (string)null);
                });

            // Client connection rows for a connector. ClientSystemId is the only required text;
            // the certificate, user and password columns are optional. Rows cascade with their
            // connector.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    b.Property<int>("KonnektorClientConnectionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorClientConnectionId"));

                    b.Property<string>("ClientCert")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ClientPasswort")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ClientSystemId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ClientUser")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.HasKey("KonnektorClientConnectionId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorClientConnection", (string)null);
                });

            // Card rows hang off a KonnektorKontext, not directly off a connector. Deleting a
            // connector removes its contexts, and through their cascade rule it also removes these
            // card rows. CardHandle, CardType, CtId and SlotId are required, while ICCSN is
            // optional here even though KarteVerwaltet requires it.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    b.Property<int>("KonnektorKarteId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKarteId"));

                    b.Property<string>("ATRVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("COSVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHandle")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("CtId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("nvarchar(max)");

                    // GetCardTimeStamp is the only nullable timestamp in this table, so a row can
                    // leave it empty instead of storing a sentinel date.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("datetime2");

                    // EF leaves a property with a database default out of the INSERT when its
                    // value equals the CLR default, and then reads back what the database stored.
                    // A card saved without setting this property therefore gets the default date
                    // configured here, not DateTime.MinValue.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    // This timestamp has no database default, so a row saved without setting it
                    // stores DateTime.MinValue, which datetime2 accepts.
                    b.Property<DateTime>("GetPinStatusTimestamp")
                        .HasColumnType("datetime2");

                    b.Property<string>("ICCSN")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("InsertTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("KVNR")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("KeyInfoVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("int");

                    b.Property<string>("LoggingVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ObjectSystemVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Pin2Status")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PinStatus")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKarteId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte", (string)null);
                });

            // Terminal rows also belong to a KonnektorKontext and cascade with it. Product info
            // and workplace rows cascade in turn from these terminals, which gives the chain
            // connector, context, terminal, then product info or workplace.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    b.Property<int>("KonnektorKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalId"));

                    b.Property<string>("CardTerminalName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("Connected")
                        .HasColumnType("bit");

                    b.Property<string>("CtId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("GetTerminalTimeStamp")
                        .HasColumnType("datetime2");

                    b.Property<string>("IPAddress")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("IS_PHYSICAL")
                        .HasColumnType("bit");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("int");

                    b.Property<string>("MACAddress")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Slots, like IPAddress and MACAddress, is a required string column with no
                    // length limit and no format rule enforced by the model.
                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal", (string)null);
                });

            // Every descriptive column of the terminal product info is optional. The connector's
            // own product info table, configured below, marks the same columns as required.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"));

                    b.Property<DateTime>("InformationDate")
                        .HasColumnType("datetime2");

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("int");

                    b.Property<string>("ProductCode")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductType")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductTypeVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductVendorID")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductVendorName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductVersion")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKartenterminalProduktInfoId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorKartenterminalProduktInfo", (string)null);
                });

            // Each context belongs to one connector and is the parent of card and terminal rows.
            // MandantId here is a required string column and has no relationship to the int keys
            // of the Mandant table, because this model configures none.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    b.Property<int>("KonnektorKontextId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKontextId"));

                    b.Property<string>("ClientSystemId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ClientSystemInternalId")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("MandantId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("MandantInternalId")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("WorkplaceInternalId")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKontextId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorKontext", (string)null);
                });

            // Product info for a connector. All seven product columns are required, and
            // InformationDate is non-nullable. Rows cascade with their connector.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    b.Property<int>("KonnektorProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorProduktInfoId"));

                    b.Property<DateTime>("InformationDate")
                        .HasColumnType("datetime2");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("ProductCode")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductTypeVersion")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductVendorID")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductVendorName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ProductVersion")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorProduktInfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorProduktInfo", (string)null);
                });

            // Service entries for a connector. Each can own many KonnektorServiceVersion rows, so
            // deleting a connector cascades through its service info down to the versions.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    b.Property<int>("KonnektorServiceInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorServiceInfoId"));

                    b.Property<string>("Abstract")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("ServiceName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorServiceInfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorServiceInfo", (string)null);
                });

            // Version rows of a service entry. Every text column, endpoints and WSDL included, is
            // optional. The only required value is the KonnektorServiceInfoId reference.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    b.Property<int>("KonnektorServiceVersionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorServiceVersionId"));

                    b.Property<string>("Abstract")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Endpoint")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("EndpointTLS")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorServiceInfoId")
                        .HasColumnType("int");

                    b.Property<string>("TargetNamespace")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Version")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("WSDL")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorServiceVersionId");

                    b.HasIndex("KonnektorServiceInfoId");

                    b.ToTable("KonnektorServiceVersion", (string)null);
                });

            // Pairs a required WorkplaceId string with one KonnektorKartenterminal. No unique
            // index exists, so the same WorkplaceId can be stored more than once for a terminal.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.Property<int>("KonnektorWorkplaceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorWorkplaceId"));

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("int");

                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorWorkplaceId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorWorkplace", (string)null);
                });

            // Name is capped at 200 characters, and RawConfigContent is required. The required
            // WireguardConfigurationId ties each row to a configuration and cascades when that
            // configuration is deleted.
            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    b.Property<int>("WireGuardKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireGuardKartenterminalId"));

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // The database default is false. Because false is also bool's CLR default, EF
                    // omits the column on insert whenever it is false, and the stored result is
                    // false either way.
                    b.Property<bool>("Taken")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.Property<int>("WireguardConfigurationId")
                        .HasColumnType("int");

                    b.HasKey("WireGuardKartenterminalId");

                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("WireGuardKartenterminal", (string)null);
                });

            // Parent of connectors, through an optional link, and of WireGuard terminal rows,
            // through a required link. Name is capped at 200 characters, Subnet and Target at 50.
            // CreationTime and ActivStatusSince are nullable, and Active defaults to false in the
            // database.
            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireguardConfigurationId"));

                    b.Property<DateTime?>("ActivStatusSince")
                        .HasColumnType("datetime2");

                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.Property<DateTime?>("CreationTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // HasMaxLength(50) and the nvarchar(50) column type have to agree. A value
                    // longer than 50 characters is rejected by SQL Server on insert or update.
                    b.Property<string>("Subnet")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Target")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("WireguardConfigurationId");

                    b.ToTable("WireguardConfiguration", (string)null);
                });

            // Same shape as the connector-level additional info, with subject and content
            // required. Rows attach to a Kartenterminal, live in their own table and cascade with
            // their terminal.
            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"));

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("int");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("ZusatzinfoId");

                    b.HasIndex("KartenterminalId");

                    b.ToTable("AdditionalInfo", (string)null);
                });

            // User table. Benutzername is capped at 32 characters and HashPw at 64, and EMail and
            // Salt are required. MandantId and RolleId are required references, each with its own
            // index. A username of 33 characters fails on insert.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    b.Property<int>("BenutzerId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BenutzerId"));

                    b.Property<bool>("Aktiv")
                        .HasColumnType("bit");

                    b.Property<bool>("Benachrichtigung")
                        .HasColumnType("bit");

                    b.Property<string>("Benutzername")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.Property<string>("EMail")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("FirstLogin")
                        .HasColumnType("bit");

                    // Gueltigkeit is non-nullable datetime2, so every user carries a validity
                    // date. The seeded user's date lies far in the future.
                    b.Property<DateTime>("Gueltigkeit")
                        .HasColumnType("datetime2");

                    b.Property<string>("HashPw")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.Property<int>("MandantId")
                        .HasColumnType("int");

                    b.Property<int>("RolleId")
                        .HasColumnType("int");

                    b.Property<string>("Salt")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("SecondFA")
                        .HasColumnType("bit");

                    b.Property<string>("Token")
                        .HasColumnType("nvarchar(max)");

                    // Database default false. As with other bool defaults of false, EF leaves the
                    // column out of the INSERT when the value is false, so the stored value is
                    // false whether or not the property was set.
                    b.Property<bool>("Totp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.HasKey("BenutzerId");

                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer", (string)null);

                    // The seed user as the model declares it. Anonymous objects set properties by
                    // name, so the seed does not depend on the entity class's constructors. These
                    // values match what Up inserts. A later change to this seed in the model
                    // becomes an UpdateData step in the next generated migration.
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
                            HashPw = "<ADMIN_PASSWORD_HASH>",
                            MandantId = -1,
                            RolleId = -1,
                            Salt = "<ADMIN_PASSWORD_SALT>",
                            SecondFA = false,
                            Totp = false
                        });
                });

            // History entries per user. Aktion is required and Fehler is optional. The cascade
            // rule deletes a user's entries together with the user.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzerhistorie", b =>
                {
                    b.Property<int>("BenutzerhistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BenutzerhistorieId"));

                    b.Property<string>("Aktion")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("BenutzerId")
                        .HasColumnType("int");

                    b.Property<DateTime>("DatumZeit")
                        .HasColumnType("datetime2");

                    b.Property<string>("Fehler")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("BenutzerhistorieId");

                    b.HasIndex("BenutzerId");

                    b.ToTable("Benutzerhistorie", (string)null);
                });

            // A permission is a pair of required strings: an action and an area name. The model
            // has no unique index over the pair, so only the seed itself keeps each combination
            // single.
            modelBuilder.Entity("TerminalManagementsystem.Models.Berechtigung", b =>
                {
                    b.Property<int>("BerechtigungId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BerechtigungId"));

                    b.Property<string>("Funktion")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Funktionsname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("BerechtigungId");

                    b.ToTable("Berechtigung", (string)null);

                    // Declares the same thirty rows as Up, listed here by ascending key magnitude.
                    // Order does not matter for seed data; only the mapping from key to values
                    // does.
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

            // Each boarding row belongs to a required Subnet and can point at a WireGuard terminal
            // through a nullable id. IpAdresse, MacAdresse and SICCTName are required. The four
            // First timestamps are non-nullable, so each holds DateTime.MinValue when unset.
            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.Property<int>("BoardingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingId"));

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("AlreadyImported")
                        .HasColumnType("bit");

                    b.Property<string>("Benutzer")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("BoardedByUdp")
                        .HasColumnType("bit");

                    b.Property<DateTime>("FirstConnected")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("FirstNotConnected")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("FirstNotOnline")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("FirstOnline")
                        .HasColumnType("datetime2");

                    b.Property<string>("Hersteller")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("IpAdresse")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Konnektor")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("MacAdresse")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("NetworkMacAdresse")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Passwort")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SICCTName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("SubnetId")
                        .HasColumnType("int");

                    b.Property<string>("Version")
                        .HasColumnType("nvarchar(max)");

                    // The property is spelled WireguardKartenterminalId, while the navigation and
                    // target type use WireGuard. The relationship below names this property
                    // explicitly, so the casing difference does not break the mapping.
                    b.Property<int?>("WireguardKartenterminalId")
                        .HasColumnType("int");

                    b.Property<bool>("licensed")
                        .HasColumnType("bit");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.HasIndex("WireguardKartenterminalId");

                    b.ToTable("Boarding", (string)null);
                });

            // Boarding statistics for a subnet, kept as int counters plus a timestamp.
            // BoardingDurationInMs is an int, so it can hold up to 2,147,483,647 milliseconds,
            // about 24.8 days.
            modelBuilder.Entity("TerminalManagementsystem.Models.BoardingStatistik", b =>
                {
                    b.Property<int>("BoardingStatistikId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingStatistikId"));

                    b.Property<int>("AnzKtsGef")
                        .HasColumnType("int");

                    b.Property<int>("AnzKtsGel")
                        .HasColumnType("int");

                    b.Property<int>("AnzKtsNGef")
                        .HasColumnType("int");

                    b.Property<int>("AnzKtsNeu")
                        .HasColumnType("int");

                    b.Property<int>("AnzNetzAdressen")
                        .HasColumnType("int");

                    b.Property<int>("AnzPings")
                        .HasColumnType("int");

                    b.Property<int>("AnzUdps")
                        .HasColumnType("int");

                    b.Property<int>("BoardingDurationInMs")
                        .HasColumnType("int");

                    b.Property<DateTime>("BoardingTimestamp")
                        .HasColumnType("datetime2");

                    b.Property<int>("SubnetId")
                        .HasColumnType("int");

                    b.HasKey("BoardingStatistikId");

                    b.HasIndex("SubnetId");

                    b.ToTable("BoardingStatistik", (string)null);
                });

            // Rows with a required Benutzer string and a required Order string. Benutzer is plain
            // text, not a foreign key, so deleting a user leaves these rows in place. Order is a
            // reserved word in SQL, and EF quotes the column name in the SQL it generates.
            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("DashboardOrderId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Order")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("DashboardOrderId");

                    b.ToTable("DashboardOrder", (string)null);
                });

            // Event definitions with a required name. Type and description are optional.
            // Ereignisaktion and Ereignisparameter rows reference these and cascade with them.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignis", b =>
                {
                    b.Property<int>("EreignisId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisId"));

                    b.Property<string>("Beschreibung")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Ereignisname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Typ")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("EreignisId");

                    b.ToTable("Ereignis", (string)null);
                });

            // Action rows with required, cascading references to Ereignis, Gruppe and Mandant.
            // Deleting any one of those deletes the action and, through further cascades, its
            // history and report rows. NextExecution is non-nullable, while the other execution
            // timestamps are nullable.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
                    b.Property<int>("EreignisaktionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisaktionId"));

                    b.Property<string>("Aktionsname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("Aktiv")
                        .HasColumnType("bit");

                    b.Property<string>("DaysOfWeek")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Emails")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("EreignisId")
                        .HasColumnType("int");

                    // Periods are stored as whole minutes in int columns. For example, 1440 stands
                    // for one day and 60 for one hour.
                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("int");

                    // A nullable bit, so it has three states: null, false and true. Code that
                    // reads it has to handle null separately from false.
                    b.Property<bool?>("ForceExecution")
                        .HasColumnType("bit");

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    b.Property<bool>("InExecution")
                        .HasColumnType("bit");

                    b.Property<DateTime?>("LastExecution")
                        .HasColumnType("datetime2");

                    b.Property<int?>("LastExecutionDuration")
                        .HasColumnType("int");

                    b.Property<DateTime?>("LastExecutionErrorTime")
                        .HasColumnType("datetime2");

                    b.Property<DateTime?>("LastWarning")
                        .HasColumnType("datetime2");

                    b.Property<int>("MandantId")
                        .HasColumnType("int");

                    b.Property<DateTime>("NextExecution")
                        .HasColumnType("datetime2");

                    b.Property<DateTime?>("NextWarning")
                        .HasColumnType("datetime2");

                    b.Property<string>("Parameterwert")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("WarningPeriodInMin")
                        .HasColumnType("int");

                    // A TimeSpan stored in a SQL time column, which only holds values from 00:00
                    // up to just under 24:00. A TimeSpan of one day or more cannot be written to
                    // it.
                    b.Property<TimeSpan>("WindowOfDayEnd")
                        .HasColumnType("time");

                    b.Property<TimeSpan>("WindowOfDayStart")
                        .HasColumnType("time");

                    b.HasKey("EreignisaktionId");

                    b.HasIndex("EreignisId");

                    b.HasIndex("GruppeId");

                    b.HasIndex("MandantId");

                    b.ToTable("Ereignisaktion", (string)null);
                });

            // Its foreign key property is EreignisaktionRefId, which does not match the name EF's
            // convention would pick, so the relationship further down names it explicitly. The key
            // is the plain Id.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int>("AnzahlAktionen")
                        .HasColumnType("int");

                    b.Property<int>("AnzahlAktionenNOK")
                        .HasColumnType("int");

                    b.Property<int>("EreignisaktionRefId")
                        .HasColumnType("int");

                    b.Property<DateTime>("ZeitBis")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("ZeitVon")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EreignisaktionRefId");

                    b.ToTable("Ereignisgesamtbericht", (string)null);
                });

            // History rows of an action, with an optional JSON text column, an optional error
            // status and a non-nullable timestamp. They cascade with their Ereignisaktion.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignishistorieId"));

                    b.Property<int>("EreignisaktionId")
                        .HasColumnType("int");

                    b.Property<string>("EreignisergebnisInJson")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Fehlerstatus")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("datetime2");

                    b.HasKey("EreignishistorieId");

                    b.HasIndex("EreignisaktionId");

                    b.ToTable("Ereignishistorie", (string)null);
                });

            // Parameter definitions of an event. Beschreibung and KurzeBeschreibung are required,
            // while name, type and default are optional. Rows cascade with their Ereignis.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    b.Property<int>("EreignisparameterId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisparameterId"));

                    b.Property<string>("Beschreibung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("EreignisId")
                        .HasColumnType("int");

                    b.Property<string>("KurzeBeschreibung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Parameterdefault")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Parametername")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Parametertyp")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("EreignisparameterId");

                    b.HasIndex("EreignisId");

                    b.ToTable("Ereignisparameter", (string)null);
                });

            // Groups are referenced by Ereignisaktion, KartenterminalGruppe, KonnektorGruppe and
            // Konfiguration. Only Konfiguration's reference is optional; the other three cascade
            // when a group is deleted.
            modelBuilder.Entity("TerminalManagementsystem.Models.Gruppe", b =>
                {
                    b.Property<int>("GruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("GruppeId"));

                    b.Property<string>("Beschreibung")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Gruppenname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Gruppentyp")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("GruppeId");

                    b.ToTable("Gruppe", (string)null);
                });

            // Terminal rows belong to a required Mandant. BoardingId here is a plain int with no
            // relationship configured, unlike ProxyKartenterminal's BoardingId, which is a
            // cascading foreign key.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    b.Property<int>("KartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KartenterminalId"));

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Benutzer")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("BoardingId")
                        .HasColumnType("int");

                    b.Property<int>("Erreichbar")
                        .HasColumnType("int");

                    b.Property<DateTime>("ErreichbarkeitStartzeit")
                        .HasColumnType("datetime2");

                    b.Property<string>("Hersteller")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("IpAdresse")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("MacAdresse")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("MandantId")
                        .HasColumnType("int");

                    b.Property<int>("NichtErreichbar")
                        .HasColumnType("int");

                    b.Property<string>("Passwort")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SICCTName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SmcbPin")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Version")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KartenterminalId");

                    b.HasIndex("MandantId");

                    b.ToTable("Kartenterminal", (string)null);
                });

            // Join rows between groups and card terminals. Both references are required and
            // cascading, so deleting either side removes its join rows.
            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    b.Property<int>("KartenterminalGruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KartenterminalGruppeId"));

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("int");

                    b.HasKey("KartenterminalGruppeId");

                    b.HasIndex("KartenterminalId");

                    // The unique index over GruppeId and KartenterminalId stops the same terminal
                    // from being added to one group twice. Its leading column is GruppeId, so the
                    // separate KartenterminalId index above serves lookups by terminal alone.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe", (string)null);
                });

            // Marks set on a terminal, with required user and mark name strings. The key is named
            // CardterminalMarkId, which the HasKey call below has to match.
            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalMark", b =>
                {
                    b.Property<int>("CardterminalMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("CardterminalMarkId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("int");

                    b.Property<string>("MarkName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("CardterminalMarkId");

                    b.HasIndex("KartenterminalId");

                    b.ToTable("KartenterminalMark", (string)null);
                });

            // History entries per terminal. Benutzer is a required string and Aktion an optional
            // one. Rows cascade with their Kartenterminal.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    b.Property<int>("KThistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KThistorieId"));

                    b.Property<string>("Aktion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("DatumZeit")
                        .HasColumnType("datetime2");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("int");

                    b.HasKey("KThistorieId");

                    b.HasIndex("KartenterminalId");

                    b.ToTable("Kartenterminalhistorie", (string)null);
                });

            // Configuration rows with a nullable GruppeId, so a configuration can exist without a
            // group. Scriptname and ScriptRequest are required, and both execution timestamps are
            // nullable.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("GruppeId")
                        .HasColumnType("int");

                    b.Property<bool>("InExecution")
                        .HasColumnType("bit");

                    b.Property<DateTime?>("LastExecution")
                        .HasColumnType("datetime2");

                    b.Property<DateTime?>("NextExecution")
                        .HasColumnType("datetime2");

                    b.Property<string>("ScriptRequest")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Scriptname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonfigurationId");

                    b.HasIndex("GruppeId");

                    b.ToTable("Konfiguration", (string)null);
                });

            // Report rows tied to both a terminal and a configuration. Both references are
            // required and cascading, so deleting either parent removes the report.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    b.Property<int>("KonfigurationReportId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationReportId"));

                    b.Property<DateTime>("EndExecution")
                        .HasColumnType("datetime2");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("int");

                    b.Property<int>("KonfigurationId")
                        .HasColumnType("int");

                    b.Property<string>("ScriptResponse")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("StartExecution")
                        .HasColumnType("datetime2");

                    b.HasKey("KonfigurationReportId");

                    b.HasIndex("KartenterminalId");

                    b.HasIndex("KonfigurationId");

                    b.ToTable("KonfigurationReport", (string)null);
                });

            // Join rows between groups and connectors. As with card terminals, a unique index over
            // GruppeId and KonnektorId blocks duplicate memberships, and a separate KonnektorId
            // index serves lookups by connector.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorGruppe", b =>
                {
                    b.Property<int>("KonnektorGruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorGruppeId"));

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.HasKey("KonnektorGruppeId");

                    b.HasIndex("KonnektorId");

                    b.HasIndex("GruppeId", "KonnektorId")
                        .IsUnique();

                    b.ToTable("KonnektorGruppe", (string)null);
                });

            // Marks set on a connector, shaped like the terminal marks. Rows cascade with their
            // connector.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorMark", b =>
                {
                    b.Property<int>("KonnektorMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorMarkId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("MarkName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorMarkId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorMark", (string)null);
                });

            // Tenant table. It holds no outgoing relationships. ParentMandantId is a non-nullable
            // int without a foreign key, so its value is never checked against existing tenants.
            modelBuilder.Entity("TerminalManagementsystem.Models.Mandant", b =>
                {
                    b.Property<int>("MandantId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MandantId"));

                    b.Property<string>("Kontakt")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Kundenname")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Mandantenname")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.Property<int>("ParentMandantId")
                        .HasColumnType("int");

                    b.HasKey("MandantId");

                    b.ToTable("Mandant", (string)null);

                    // The seed tenant, identical to the row inserted in Up. A ParentMandantId of 0
                    // is accepted because no constraint checks it.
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

            // Per-user column visibility by page name. Benutzer is plain text, not a reference to
            // the user table, and the key property is named PageColumnOrderId.
            modelBuilder.Entity("TerminalManagementsystem.Models.PageColumnVisibility", b =>
                {
                    b.Property<int>("PageColumnOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("PageColumnOrderId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SeitenName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("Sichtbar")
                        .HasColumnType("bit");

                    b.Property<string>("Spaltenbezeichnung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("PageColumnOrderId");

                    b.ToTable("PageColumnVisibility", (string)null);
                });

            // Parameter rows with a required name, value and description. ParentParameterId is a
            // nullable int with no relationship configured, so nothing enforces that it points at
            // an existing parameter.
            modelBuilder.Entity("TerminalManagementsystem.Models.Parameter", b =>
                {
                    b.Property<int>("ParameterId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ParameterId"));

                    b.Property<string>("ParameterDefault")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Parameterbeschreibung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Parametername")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Parameterwert")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("ParentParameterId")
                        .HasColumnType("int");

                    b.HasKey("ParameterId");

                    b.ToTable("Parameter", (string)null);
                });

            // Proxy rows tied to a required Boarding and a required Konnektor, both cascading. The
            // TCP and UDP endpoints are each stored as a required address string and an int port.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    b.Property<int>("ProxyKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ProxyKartenterminalId"));

                    b.Property<int>("BoardingId")
                        .HasColumnType("int");

                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<bool>("activated")
                        .HasColumnType("bit");

                    b.Property<bool>("connected")
                        .HasColumnType("bit");

                    b.Property<string>("tcpIp")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("tcpPort")
                        .HasColumnType("int");

                    b.Property<string>("udpIp")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("udpPort")
                        .HasColumnType("int");

                    b.HasKey("ProxyKartenterminalId");

                    b.HasIndex("BoardingId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("ProxyKartenterminal", (string)null);
                });

            // Log rows per proxy, with required Log and Severity strings and a non-nullable
            // Timestamp. The Timestamp index serves queries across all proxies.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminalLog", b =>
                {
                    b.Property<int>("ProxyKartenterminalLogId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ProxyKartenterminalLogId"));

                    b.Property<string>("Log")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("ProxyKartenterminalId")
                        .HasColumnType("int");

                    b.Property<string>("Severity")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("datetime2");

                    b.HasKey("ProxyKartenterminalLogId");

                    b.HasIndex("ProxyKartenterminalId");

                    b.HasIndex("Timestamp");

                    // A composite index on ProxyKartenterminalId ascending and Timestamp
                    // descending. It lets a query for one proxy's newest entries read them in
                    // index order without a sort.
                    b.HasIndex("ProxyKartenterminalId", "Timestamp")
                        .IsDescending(false, true);

                    b.ToTable("ProxyKartenterminalLog", (string)null);
                });

            // Role table. Rollenname is required and capped at 64 characters. Users and permission
            // links reference roles, and both cascade when a role is deleted.
            modelBuilder.Entity("TerminalManagementsystem.Models.Rolle", b =>
                {
                    b.Property<int>("RolleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RolleId"));

                    b.Property<string>("Rollenname")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.HasKey("RolleId");

                    b.ToTable("Rolle", (string)null);

                    // The four seed roles, identical to the Up insert. Only role -1 receives links
                    // in this seed.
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

            // Join rows between roles and permissions, each side required and indexed on its own.
            // No unique index covers the pair.
            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    b.Property<int>("RollenBerechtigungId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RollenBerechtigungId"));

                    b.Property<int>("BerechtigungId")
                        .HasColumnType("int");

                    b.Property<int>("RolleId")
                        .HasColumnType("int");

                    b.HasKey("RollenBerechtigungId");

                    b.HasIndex("BerechtigungId");

                    b.HasIndex("RolleId");

                    b.ToTable("RollenBerechtigung", (string)null);

                    // Thirty seed links, all pointing at role -1, each reusing its permission's
                    // key as its own key, as in Up.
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

            // Subnets belong to a required Mandant. CIDR is required, and OwnIpAddress and
            // StandardAdminPin are optional strings.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SubnetId"));

                    // Database default true. EF leaves a bool column with a database default out
                    // of the INSERT when the value is false, bool's CLR default. A subnet created
                    // with Active false is therefore stored as true, and it only becomes false
                    // through a later update.
                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(true);

                    b.Property<string>("CIDR")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("MandantId")
                        .HasColumnType("int");

                    b.Property<string>("OwnIpAddress")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("StandardAdminPin")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("SubnetId");

                    b.HasIndex("MandantId");

                    b.ToTable("Subnet", (string)null);
                });

            // This second pass over the entity types adds relationships only, now that every
            // entity they reference by name has been declared above.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    // An optional relationship without OnDelete uses EF's default ClientSetNull.
                    // The database foreign key takes no action on delete, and EF nulls
                    // WireguardConfigurationId only on connectors it is tracking. Deleting a
                    // configuration that an untracked connector row still references fails with a
                    // foreign key error.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId");

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    // WithMany() without an argument means the connector has no collection
                    // navigation back to these rows; only the dependent side can navigate. Cascade
                    // means deleting a connector deletes its additional info rows in the database.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    // Cascade rule: deleting a connector also deletes its status rows.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    // Cascade rule: deleting a connector also deletes its client connection rows.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    // Cards cascade from their context, not from the connector. For example, a
                    // connector with 2 contexts holding 3 cards each loses 1 + 2 + 6 rows across
                    // the three tables when it is deleted, plus any terminal rows under those
                    // contexts.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    // Terminals cascade from their context, and their product info and workplace
                    // rows cascade in turn from them.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    // Product info rows are deleted together with their KonnektorKartenterminal.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    // This is the link that carries a connector's deletion into the contexts and
                    // onward into cards and terminals.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    // Connector product info rows are deleted together with their connector.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    // Deleting a connector removes its service info, and the next relationship
                    // carries that deletion on to each service's versions.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    // Versions cascade from their service info, which completes the chain
                    // connector, service info, version.
                    b.HasOne("TMS.Konnektor.Models.KonnektorServiceInfo", "KonnektorServiceInfo")
                        .WithMany()
                        .HasForeignKey("KonnektorServiceInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorServiceInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    // Workplace rows are removed together with their terminal, and so also when
                    // the terminal's context or connector is deleted.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    // This link is required and cascading, unlike the optional link from
                    // connectors. Deleting a configuration deletes its WireGuard terminal rows but
                    // does not delete connectors.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    // Additional info rows are deleted with their Kartenterminal.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    // Both user references cascade. Deleting tenant -1 or role -1 in the database
                    // would also delete the seeded user, so Down deletes the user explicitly
                    // before either of them.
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
                    // User history rows cascade with the user they belong to.
                    b.HasOne("TerminalManagementsystem.Models.Benutzer", "Benutzer")
                        .WithMany()
                        .HasForeignKey("BenutzerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Benutzer");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    // Boarding rows cascade from their subnet. The full chain is Mandant, Subnet,
                    // Boarding, ProxyKartenterminal, ProxyKartenterminalLog, so deleting a tenant
                    // reaches the proxy logs of its subnets.
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // An optional link with the default ClientSetNull behaviour. The database does
                    // not null the column when the WireGuard terminal is deleted; only tracked
                    // boarding entities are updated by EF.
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
                    // Three required cascades meet on each action: its event, its group and its
                    // tenant. Deleting any of the three deletes the action.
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
                    // The foreign key property is named explicitly because EreignisaktionRefId
                    // does not follow the naming convention EF would otherwise use.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionRefId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    // History rows cascade with their action.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    // Parameters cascade with their event.
                    b.HasOne("TerminalManagementsystem.Models.Ereignis", "Ereignis")
                        .WithMany()
                        .HasForeignKey("EreignisId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignis");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    // Card terminals cascade from their tenant, and with them their group
                    // memberships, marks, history, additional info and configuration reports.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    // Both sides of the group membership are required and cascade, so a membership
                    // row disappears when either its group or its terminal is deleted.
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
                    // Marks cascade with their terminal.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    // Terminal history rows cascade with their terminal.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    // An optional group link with the default ClientSetNull behaviour. Deleting a
                    // group does not delete configurations, and the database itself does not clear
                    // this column.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    // A report depends on two parents at once and is deleted when either its
                    // terminal or its configuration is deleted.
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
                    // Connector group memberships cascade from both the group and the connector.
                    // The connector type here comes from the connector models namespace, so
                    // deleting a connector reaches these rows as well.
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
                    // Connector marks cascade with their connector.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    // A proxy row needs both a boarding row and a connector and is deleted when
                    // either of them is removed.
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
                    // Proxy logs cascade with their proxy row, so deleting a boarding row or a
                    // connector also removes the logs of its proxies.
                    b.HasOne("TerminalManagementsystem.Models.ProxyKartenterminal", "ProxyKartenterminal")
                        .WithMany()
                        .HasForeignKey("ProxyKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProxyKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    // Links cascade from both the permission and the role. Deleting permission
                    // -110, for example, deletes link -110 as well.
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
                    // Subnets cascade from their tenant. This is the top of the chain that carries
                    // a tenant's deletion down through boarding rows, statistics, proxies and
                    // proxy logs.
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
