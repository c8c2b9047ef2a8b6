/*
 * Adds backup support to the PostgreSQL schema purely as data: four permission rows for the Backup
 * area, two Parameter rows (the backup settings JSON and the minimum restorable version), and four
 * links that grant those permissions to role -1. Up inserts the permissions before the role links
 * that reference them. Down deletes the links before the permissions, so no RollenBerechtigung row
 * ever points at a missing Berechtigung row. No table, column or index is created or dropped here.
 * BuildTargetModel records the full entity model, with every table, key, index, relationship and
 * seed row, as it stands once this migration is applied.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <summary>
    /// Binds the migration to PostgresTMSContext, so the EF Core tools and Database.Migrate pick it
    /// up only when migrating that context. The identifier string in the Migration attribute is
    /// what EF Core writes to its migrations history table once Up has run. Migrations are applied
    /// in the sort order of these identifiers.
    /// </summary>
    [DbContext(typeof(PostgresTMSContext))]
    [Migration("20261027131743_AddBackupSeedData")]
    public class AddBackupSeedData : Migration
    {
        /// <summary>
        /// Adds the backup rows. Order matters: RollenBerechtigung has a foreign key on
        /// BerechtigungId, so the four permissions must exist before the links are inserted. The
        /// Parameter rows reference nothing and could sit anywhere in this sequence. Every row
        /// gives an explicit negative key, which the identity-by-default key columns accept. If any
        /// of these keys is already taken, the insert fails with a primary key violation. EF Core
        /// runs a migration's commands in a transaction by default, so such a failure also undoes
        /// the inserts that came before it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Four permissions in the area Backup, one for each action (Read, Create, Change,
            // Delete), with keys -1 to -4. Each row's values follow the columns array: key, then
            // Funktion (the action), then Funktionsname (the area). For example, row -3 becomes
            // BerechtigungId -3 with Funktion Change. The rows are listed from -4 up to -1, while
            // the model seed below lists them from -1 down to -4; the order of the rows has no
            // effect on the result.
            migrationBuilder.InsertData(
                table: "Berechtigung",
                columns: new[] { "BerechtigungId", "Funktion", "Funktionsname" },
                values: new object[,]
                {
                    { -4, "Delete", "Backup" },
                    { -3, "Change", "Backup" },
                    { -2, "Create", "Backup" },
                    { -1, "Read", "Backup" }
                });

            // Two top-level settings, with ParentParameterId null. Row -2, BackupMinimumVersion,
            // holds 3.2.6 as both its value and its default; according to its own description
            // text, backups from versions older than that may no longer be restored and are
            // refused. Row -1, BackupSettings, holds a JSON object whose keys the description
            // names as Active, IntervalInHours, Keep and Tables. Its value and default are the
            // same string, so resetting the row to its default changes nothing until someone edits
            // the value.
            migrationBuilder.InsertData(
                table: "Parameter",
                columns: new[] { "ParameterId", "ParameterDefault", "Parameterbeschreibung", "Parametername", "Parameterwert", "ParentParameterId" },
                values: new object[,]
                {
                    { -2, "3.2.6", "Älteste TMS-Version, deren Backups noch eingespielt werden dürfen. Backups aus älteren Versionen werden abgelehnt.", "BackupMinimumVersion", "3.2.6", null },
                    { -1, "{\"Active\":false,\"IntervalInHours\":24,\"Keep\":10,\"Tables\":[\"Konnektor\",\"KonnektorKontext\",\"KonnektorClientConnection\",\"KonnektorProduktInfo\",\"KonnektorServiceInfo\",\"KonnektorServiceVersion\",\"KonnektorBetriebsstatus\",\"KonnektorAdditionalInfo\",\"KonnektorMark\",\"KonnektorKarte\",\"KonnektorKartenterminal\",\"KonnektorKartenterminalProduktInfo\",\"KonnektorWorkplace\",\"KonnektorGruppe\",\"KarteVerwaltet\",\"Boarding\",\"Subnet\",\"Kartenterminal\",\"KartenterminalMark\",\"AdditionalInfo\",\"KartenterminalGruppe\",\"Konfiguration\",\"Ereignis\",\"Ereignisaktion\",\"Ereignisparameter\",\"WireguardConfiguration\",\"WireGuardKartenterminal\",\"ProxyKartenterminal\",\"Parameter\",\"Gruppe\",\"Mandant\",\"Benutzer\",\"DashboardOrder\",\"PageColumnVisibility\",\"Rolle\",\"RollenBerechtigung\",\"Berechtigung\"]}", "Einstellungen des zyklischen Backups als JSON-Objekt (Active, IntervalInHours, Keep, Tables). Wird über die Backup-Einstellungen gepflegt.", "BackupSettings", "{\"Active\":false,\"IntervalInHours\":24,\"Keep\":10,\"Tables\":[\"Konnektor\",\"KonnektorKontext\",\"KonnektorClientConnection\",\"KonnektorProduktInfo\",\"KonnektorServiceInfo\",\"KonnektorServiceVersion\",\"KonnektorBetriebsstatus\",\"KonnektorAdditionalInfo\",\"KonnektorMark\",\"KonnektorKarte\",\"KonnektorKartenterminal\",\"KonnektorKartenterminalProduktInfo\",\"KonnektorWorkplace\",\"KonnektorGruppe\",\"KarteVerwaltet\",\"Boarding\",\"Subnet\",\"Kartenterminal\",\"KartenterminalMark\",\"AdditionalInfo\",\"KartenterminalGruppe\",\"Konfiguration\",\"Ereignis\",\"Ereignisaktion\",\"Ereignisparameter\",\"WireguardConfiguration\",\"WireGuardKartenterminal\",\"ProxyKartenterminal\",\"Parameter\",\"Gruppe\",\"Mandant\",\"Benutzer\",\"DashboardOrder\",\"PageColumnVisibility\",\"Rolle\",\"RollenBerechtigung\",\"Berechtigung\"]}", null }
                });

            // Grants the four backup permissions to role -1, which the model seeds as
            // Administrator. Each link key equals the permission key it points at: link -1 to
            // permission -1, and so on through -4 to -4. This is the same pairing that all the
            // seeded links below use, so a link's key alone tells which permission it grants. Role
            // -1 must already exist in Rolle, or these inserts violate the RolleId foreign key.
            migrationBuilder.InsertData(
                table: "RollenBerechtigung",
                columns: new[] { "RollenBerechtigungId", "BerechtigungId", "RolleId" },
                values: new object[,]
                {
                    { -4, -4, -1 },
                    { -3, -3, -1 },
                    { -2, -2, -1 },
                    { -1, -1, -1 }
                });
        }

        /// <summary>
        /// Reverses Up by primary key. The Parameter rows go first because nothing references them.
        /// The four role links go next, and only then the four permissions, so the BerechtigungId
        /// foreign key never points at a removed row. Each DeleteData removes the one row whose key
        /// column equals the given value, without looking at other columns. Any edits made to these
        /// rows since Up, such as a changed BackupSettings JSON, are lost along with them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Deletes BackupMinimumVersion by ParameterId -2 alone; the row is removed whatever
            // its Parameterwert has become.
            migrationBuilder.DeleteData(
                table: "Parameter",
                keyColumn: "ParameterId",
                keyValue: -2);

            // Deletes BackupSettings, ParameterId -1, including whatever JSON it holds at this
            // point.
            migrationBuilder.DeleteData(
                table: "Parameter",
                keyColumn: "ParameterId",
                keyValue: -1);

            // Role links are removed before the permissions they reference; link -4 is the one
            // granting Delete on Backup to role -1.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -4);

            // Link -3 grants Change on Backup.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -3);

            // Link -2 grants Create on Backup.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -2);

            // Link -1 grants Read on Backup; after this, role -1 holds none of the four backup
            // permissions.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -1);

            // With the four seeded links gone, the permission rows can go. The model configures
            // RollenBerechtigung.BerechtigungId with cascade delete, so links that other roles
            // hold to these permissions are removed along with them. Key -4 is Delete on Backup.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -4);

            // Key -3 is Change on Backup.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -3);

            // Key -2 is Create on Backup.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -2);

            // Key -1 is Read on Backup; after this delete, no Backup permission remains in the
            // table.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -1);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Model-wide annotations. The first records the EF Core version the model was built
            // with. The second records PostgreSQL's 63-character identifier limit; EF Core
            // shortens any key, index or constraint name it derives that would be longer, so the
            // names it forms fit that limit.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Makes identity the key strategy for the whole model: each integer key marked
            // ValueGeneratedOnAdd becomes a GENERATED BY DEFAULT AS IDENTITY column. Unlike
            // GENERATED ALWAYS, BY DEFAULT lets an INSERT supply its own key, and that is how seed
            // rows with keys like -1 and -130 get in. The backing sequence starts at 1, so
            // generated keys stay positive and do not collide with the negative seed keys.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Card records with no foreign key and no index besides the primary key; no
            // relationship in this model points at them, so rows are only added or removed
            // directly.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    // The key column is named KarteGesammeltId rather than after the table;
                    // queries and raw SQL have to use that name.
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    // Repeats the identity setting on this one property; the same call follows
                    // every key below and gives the same result as the model-wide default.
                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KarteGesammeltId"));

                    // The version columns here and below are nullable text, so a card record can
                    // be stored before any of these values are known.
                    b.Property<string>("ATRVersion")
                        .HasColumnType("text");

                    b.Property<string>("COSVersion")
                        .HasColumnType("text");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("text");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("text");

                    // CardType and ICCSN are the only NOT NULL text columns in this table; every
                    // other string may be null.
                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("text");

                    // A non-nullable DateTime maps to a NOT NULL column with no database default,
                    // so every insert must supply it. Timestamp without time zone stores no
                    // offset, so the value is stored and read back as written, with no conversion.
                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("text");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("text");

                    // ICCSN is required here but nullable in KonnektorKarte further down, so a
                    // card can appear there without one.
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

                    b.ToTable("KarteVerwaltet", (string)null);
                });

            // Central connector table. Several connector-side tables reference it by KonnektorId
            // with cascade delete, and it optionally references one WireguardConfiguration.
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

                    // Bezeichnung, HttpSDS, IPAddress and Konnektorname are NOT NULL; the other
                    // strings, including Benutzer, Passwort and KonnektorCert, may be null.
                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("text");

                    // Boolean flags map to NOT NULL boolean columns without a database default, so
                    // inserts must always supply them.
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

                    // Each of the three flags (LAN, SIS and TI) has a matching timestamp column.
                    // All six columns are NOT NULL and have no default.
                    b.Property<bool>("LANStatus")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LANTimestamp")
                        .HasColumnType("timestamp without time zone");

                    // Passwort is ordinary nullable text; the schema applies no length limit or
                    // format check to it.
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

                    // A nullable foreign key, so a connector may have no WireGuard configuration;
                    // the relationship itself is declared in the second half of this method.
                    b.Property<int?>("WireguardConfigurationId")
                        .HasColumnType("integer");

                    b.HasKey("KonnektorId");

                    // EF Core indexes each foreign key column by convention; this index serves
                    // joins from Konnektor to WireguardConfiguration and the checks made when a
                    // configuration is deleted.
                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("Konnektor", (string)null);
                });

            // Free-form subject and content pairs for each connector. The lower-case property
            // names become the column names exactly as written, because EF Core quotes identifiers
            // for PostgreSQL.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ZusatzinfoId"));

                    // A non-nullable KonnektorId ties each row to exactly one connector; deleting
                    // that connector deletes the row through the cascade declared below.
                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("text");

                    // The key name ZusatzinfoId is also used by AdditionalInfo further down; the
                    // two tables share the column name but not the values.
                    b.HasKey("ZusatzinfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo", (string)null);
                });

            // Operating status entries for each connector. All four text columns and ValidFrom are
            // NOT NULL, so every stored entry is complete.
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

                    // ValidFrom is the only time column here; it is required and has no default.
                    b.Property<DateTime>("ValidFrom")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("KonnektorBetriebsstatusId");

                    // Indexes the foreign key, which serves both the cascade from Konnektor and
                    // lookups of a connector's status entries.
                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorBetriebsstatus", (string)null);
                });

            // Client connection data for each connector. Only ClientSystemId is required; the
            // certificate, user and password columns may be null.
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

                    b.ToTable("KonnektorClientConnection", (string)null);
                });

            // Cards hang under a KonnektorKontext rather than directly under a Konnektor, so they
            // reach a connector only through their context row. Deleting the connector removes its
            // contexts, and each context delete removes that context's cards.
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

                    // CardHandle, CardType, CtId and SlotId are the required strings here; the
                    // version columns, ICCSN, KVNR and the PIN status columns may all be null.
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

                    // GetCardTimeStamp is nullable, unlike the other timestamps in this table, so
                    // a card row can exist before this time is known.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("timestamp without time zone");

                    // The column default is the Unix epoch at midnight. An INSERT that leaves out
                    // this column therefore stores the epoch rather than failing the NOT NULL
                    // rule. GetPinStatusTimestamp, two properties down, has no default and must be
                    // supplied.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp without time zone")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    b.Property<DateTime>("GetPinStatusTimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("ICCSN")
                        .HasColumnType("text");

                    // InsertTime has no database default; it is NOT NULL, so the inserting code
                    // must set it.
                    b.Property<DateTime>("InsertTime")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("KVNR")
                        .HasColumnType("text");

                    b.Property<string>("KeyInfoVersion")
                        .HasColumnType("text");

                    // A required link to the context; combined with the cascade declared below,
                    // deleting a context deletes its cards.
                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("integer");

                    b.Property<string>("LoggingVersion")
                        .HasColumnType("text");

                    b.Property<string>("ObjectSystemVersion")
                        .HasColumnType("text");

                    // Pin2Status and PinStatus are nullable text, so the schema accepts any status
                    // wording or none.
                    b.Property<string>("Pin2Status")
                        .HasColumnType("text");

                    b.Property<string>("PinStatus")
                        .HasColumnType("text");

                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKarteId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte", (string)null);
                });

            // Card terminals as reported within a connector context, attached to KonnektorKontext
            // like the cards. This is a different table from Kartenterminal further down, and no
            // foreign key links the two.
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

                    // The upper-case name IS_PHYSICAL becomes the column name exactly as written
                    // and needs quoting in hand-written SQL.
                    b.Property<bool>("IS_PHYSICAL")
                        .HasColumnType("boolean");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("integer");

                    b.Property<string>("MACAddress")
                        .IsRequired()
                        .HasColumnType("text");

                    // Slots is a required text column, not a child table; whatever slot data is
                    // stored lives in that single string.
                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKartenterminalId");

                    // Indexed for the cascade from KonnektorKontext and for listing a context's
                    // terminals.
                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal", (string)null);
                });

            // Product details for each connector-reported terminal. Every text column is nullable
            // here, while the KonnektorProduktInfo table for connectors requires all seven.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"));

                    // InformationDate is the only required column besides the keys.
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

                    b.ToTable("KonnektorKartenterminalProduktInfo", (string)null);
                });

            // A context combines MandantId, ClientSystemId and WorkplaceId, each a required
            // string, and each with an optional InternalId companion. MandantId here is text, not
            // the integer key of the Mandant table, and no foreign key ties the two.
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

                    // The owning connector; cards and connector-side terminals are removed through
                    // this link when the connector goes.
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

                    // The index on KonnektorId is not unique, and no index covers the three ID
                    // strings, so one connector may hold identical contexts twice.
                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorKontext", (string)null);
                });

            // Connector product details. Every text column is NOT NULL, so an insert that lacks
            // any of the seven product strings fails.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    b.Property<int>("KonnektorProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorProduktInfoId"));

                    // InformationDate has no default, so each insert must supply it as well.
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

                    // Indexed for the cascade from Konnektor; nothing makes the row unique per
                    // connector, so a connector may have several product info rows.
                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorProduktInfo", (string)null);
                });

            // Services per connector, with Abstract and ServiceName required. Versions in
            // KonnektorServiceVersion reference this table, so deleting a connector removes its
            // services and then, through a second cascade, their versions.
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

                    b.ToTable("KonnektorServiceInfo", (string)null);
                });

            // Service versions with every text column nullable, including the endpoints and WSDL,
            // so a version can be recorded with partial data.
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

                    // The required parent service, indexed below for the cascade and for listing a
                    // service's versions.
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

                    b.ToTable("KonnektorServiceVersion", (string)null);
                });

            // Workplace IDs assigned to a connector-reported card terminal, one row per workplace.
            // The schema does not make the pair of terminal and workplace unique.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.Property<int>("KonnektorWorkplaceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonnektorWorkplaceId"));

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("integer");

                    // WorkplaceId is required text, matching the required WorkplaceId string in
                    // KonnektorKontext, but no foreign key connects them.
                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorWorkplaceId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorWorkplace", (string)null);
                });

            // Per-terminal WireGuard configurations under a required WireguardConfiguration.
            // Boarding rows can point at one of them through an optional key.
            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    b.Property<int>("WireGuardKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("WireGuardKartenterminalId"));

                    // Limited to 200 characters as character varying(200); PostgreSQL rejects a
                    // 201-character name with a length error rather than cutting it.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("text");

                    // The database default is false, so an INSERT that omits Taken creates the row
                    // with Taken false.
                    b.Property<bool>("Taken")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    // Required parent configuration; with the cascade declared below, deleting the
                    // configuration deletes these rows too.
                    b.Property<int>("WireguardConfigurationId")
                        .HasColumnType("integer");

                    b.HasKey("WireGuardKartenterminalId");

                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("WireGuardKartenterminal", (string)null);
                });

            // WireGuard configurations with no foreign keys of their own. Konnektor references
            // them optionally, and WireGuardKartenterminal references them as a required parent.
            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("WireguardConfigurationId"));

                    // ActivStatusSince keeps that spelling as its column name; like CreationTime,
                    // it is nullable.
                    b.Property<DateTime?>("ActivStatusSince")
                        .HasColumnType("timestamp without time zone");

                    // The database default is false, so a row inserted without Active starts
                    // inactive.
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

                    // Subnet and Target are each limited to 50 characters and may be null; a
                    // longer value is rejected by the database.
                    b.Property<string>("Subnet")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Target")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("WireguardConfigurationId");

                    b.ToTable("WireguardConfiguration", (string)null);
                });

            // Same shape as KonnektorAdditionalInfo, but attached to Kartenterminal instead of
            // Konnektor, with cascade delete from the terminal.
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

                    b.ToTable("AdditionalInfo", (string)null);
                });

            // User accounts. Each account belongs to one Mandant and one Rolle, both required and
            // both with cascade delete. Removing a tenant or a role therefore removes its users,
            // and through the cascade on Benutzerhistorie, their history as well.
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

                    // Limited to 32 characters, so a 33-character user name is rejected by the
                    // database. No unique index covers the name, so uniqueness is not enforced by
                    // the schema.
                    b.Property<string>("Benutzername")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.Property<string>("EMail")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("FirstLogin")
                        .HasColumnType("boolean");

                    // Gueltigkeit is a required timestamp without a database default.
                    b.Property<DateTime>("Gueltigkeit")
                        .HasColumnType("timestamp without time zone");

                    // HashPw is capped at 64 characters and required, as is Salt, which is
                    // unbounded text; the schema does not check the content of either.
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

                    // Token is nullable, so accounts can exist without one.
                    b.Property<string>("Token")
                        .HasColumnType("text");

                    // The database default is false, so a user inserted without Totp has it
                    // switched off.
                    b.Property<bool>("Totp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.HasKey("BenutzerId");

                    // Both foreign keys are indexed; these indexes serve the cascades from Mandant
                    // and Rolle and the lookups of users by tenant or role.
                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer", (string)null);

                    // Seed account with key -1. It is linked to Mandant -1 and Rolle -1, both
                    // seeded further down, so its two foreign keys are satisfied once those seed
                    // rows exist. It is active, FirstLogin, SecondFA and Totp are all false, and
                    // Gueltigkeit lies far in the future. HashPw and Salt are stored exactly as
                    // given here, and this migration does not change them.
                    b.HasData(
                        new
                        {
                            BenutzerId = -1,
                            Aktiv = true,
                            Benachrichtigung = false,
                            Benutzername = "Admin",
                            EMail = "tms@musterfirma.example",
                            FirstLogin = false,
                            Gueltigkeit = new DateTime(2099, 12, 31, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            HashPw = "<ADMIN_PASSWORD_HASH>",
                            MandantId = -1,
                            RolleId = -1,
                            Salt = "<ADMIN_PASSWORD_SALT>",
                            SecondFA = false,
                            Totp = false
                        });
                });

            // Action log for each user, with a required Aktion text and an optional Fehler text;
            // the rows are deleted together with their user.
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

                    // DatumZeit is required and has no default, so the logging code must supply
                    // the time.
                    b.Property<DateTime>("DatumZeit")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Fehler")
                        .HasColumnType("text");

                    b.HasKey("BenutzerhistorieId");

                    b.HasIndex("BenutzerId");

                    b.ToTable("Benutzerhistorie", (string)null);
                });

            // A permission is a pair of an area (Funktionsname) and an action (Funktion). No
            // unique index covers the pair, so the schema alone does not prevent a duplicate
            // permission.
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

                    b.ToTable("Berechtigung", (string)null);

                    // Seed permissions with negative keys in two ranges: -1 to -4 for Backup, and
                    // -101 to -130 for nine further areas, leaving -5 to -100 unused. Not every
                    // area has all four actions: API has only Read, Administration has Read and
                    // Change, and Karten has Read, Change and Delete. For example, key -110 is
                    // Delete on Karten. Up inserts only -1 to -4; the other thirty rows are part
                    // of this model and are not touched here.
                    b.HasData(
                        new
                        {
                            BerechtigungId = -1,
                            Funktion = "Read",
                            Funktionsname = "Backup"
                        },
                        new
                        {
                            BerechtigungId = -2,
                            Funktion = "Create",
                            Funktionsname = "Backup"
                        },
                        new
                        {
                            BerechtigungId = -3,
                            Funktion = "Change",
                            Funktionsname = "Backup"
                        },
                        new
                        {
                            BerechtigungId = -4,
                            Funktion = "Delete",
                            Funktionsname = "Backup"
                        },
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

            // Boarding rows belong to a required Subnet with cascade delete and optionally point
            // at one WireGuardKartenterminal. ProxyKartenterminal rows in turn depend on them.
            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.Property<int>("BoardingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("BoardingId"));

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("text");

                    // AlreadyImported and BoardedByUdp are required flags with no default.
                    b.Property<bool>("AlreadyImported")
                        .HasColumnType("boolean");

                    b.Property<string>("Benutzer")
                        .HasColumnType("text");

                    b.Property<bool>("BoardedByUdp")
                        .HasColumnType("boolean");

                    // The four First* timestamps are all NOT NULL without a default, so every
                    // insert must set all four, even for states that have not happened yet.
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

                    // IpAdresse, MacAdresse and SICCTName are the required strings; nothing in the
                    // schema makes any of them unique.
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

                    // Passwort is nullable text with no length limit, the same as on Konnektor and
                    // Kartenterminal.
                    b.Property<string>("Passwort")
                        .HasColumnType("text");

                    b.Property<string>("SICCTName")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("SerialNumber")
                        .HasColumnType("text");

                    // The required subnet link. With the cascade declared below, deleting a subnet
                    // deletes its boarding rows, then their proxies and the proxies' logs.
                    b.Property<int>("SubnetId")
                        .HasColumnType("integer");

                    b.Property<string>("Version")
                        .HasColumnType("text");

                    // This key is spelled WireguardKartenterminalId, while the navigation is
                    // spelled WireGuardKartenterminal. The relationship below names the key
                    // explicitly, so the difference in case causes no second key column.
                    b.Property<int?>("WireguardKartenterminalId")
                        .HasColumnType("integer");

                    // The lower-case licensed becomes the column name exactly as written.
                    b.Property<bool>("licensed")
                        .HasColumnType("boolean");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.HasIndex("WireguardKartenterminalId");

                    b.ToTable("Boarding", (string)null);
                });

            // Counters for one boarding run in a subnet, all NOT NULL integers, plus the run's
            // timestamp. BoardingDurationInMs is a 32-bit integer, so it holds at most
            // 2,147,483,647 ms, about 24.8 days.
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

                    // Indexed for the cascade from Subnet; statistics rows are deleted along with
                    // their subnet.
                    b.HasIndex("SubnetId");

                    b.ToTable("BoardingStatistik", (string)null);
                });

            // Dashboard layout for each user, stored as text and keyed by a user name string
            // rather than a foreign key to Benutzer. Renaming or deleting a user leaves these rows
            // unchanged.
            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("DashboardOrderId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    // Order is an SQL keyword. EF Core quotes column names in the SQL it issues,
                    // so the name works there, but hand-written SQL must quote it too.
                    b.Property<string>("Order")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("DashboardOrderId");

                    b.ToTable("DashboardOrder", (string)null);
                });

            // Events, with a required Ereignisname and optional Beschreibung and Typ.
            // Ereignisaktion and Ereignisparameter rows depend on an event and are removed with
            // it.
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

                    b.ToTable("Ereignis", (string)null);
                });

            // An action for an event, scoped to a Gruppe and a Mandant. All three required foreign
            // keys cascade, so deleting any of the three parents removes the action, and with it
            // its history and summary rows.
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

                    // DaysOfWeek and Emails are free text; the schema places no format on either.
                    b.Property<string>("DaysOfWeek")
                        .HasColumnType("text");

                    b.Property<string>("Emails")
                        .HasColumnType("text");

                    b.Property<int>("EreignisId")
                        .HasColumnType("integer");

                    // ExecutionPeriodInMin and WarningPeriodInMin are plain NOT NULL integers; the
                    // database accepts zero or negative values.
                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("integer");

                    // ForceExecution is a nullable boolean, so the column has three states: true,
                    // false and null.
                    b.Property<bool?>("ForceExecution")
                        .HasColumnType("boolean");

                    b.Property<int>("GruppeId")
                        .HasColumnType("integer");

                    // InExecution is a required flag with no default, so each insert must state
                    // it.
                    b.Property<bool>("InExecution")
                        .HasColumnType("boolean");

                    // The Last* columns are nullable, so an action that has never run can have
                    // them all null.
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

                    // NextExecution is required, while NextWarning may be null.
                    b.Property<DateTime>("NextExecution")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime?>("NextWarning")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("Parameterwert")
                        .HasColumnType("text");

                    b.Property<int>("WarningPeriodInMin")
                        .HasColumnType("integer");

                    // TimeSpan maps to PostgreSQL interval. The schema does not require
                    // WindowOfDayStart to be earlier than WindowOfDayEnd.
                    b.Property<TimeSpan>("WindowOfDayEnd")
                        .HasColumnType("interval");

                    b.Property<TimeSpan>("WindowOfDayStart")
                        .HasColumnType("interval");

                    b.HasKey("EreignisaktionId");

                    b.HasIndex("EreignisId");

                    b.HasIndex("GruppeId");

                    b.HasIndex("MandantId");

                    b.ToTable("Ereignisaktion", (string)null);
                });

            // Summary rows for an event action, with a key simply named Id. The foreign key is
            // named EreignisaktionRefId, so the relationship below names it explicitly.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    // AnzahlAktionen and AnzahlAktionenNOK are required counts, with no check that
                    // the second stays within the first.
                    b.Property<int>("AnzahlAktionen")
                        .HasColumnType("integer");

                    b.Property<int>("AnzahlAktionenNOK")
                        .HasColumnType("integer");

                    b.Property<int>("EreignisaktionRefId")
                        .HasColumnType("integer");

                    // ZeitVon and ZeitBis are both required, and nothing in the schema orders
                    // them.
                    b.Property<DateTime>("ZeitBis")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("ZeitVon")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("Id");

                    b.HasIndex("EreignisaktionRefId");

                    b.ToTable("Ereignisgesamtbericht", (string)null);
                });

            // History entries for each event action, deleted together with the action.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("EreignishistorieId"));

                    b.Property<int>("EreignisaktionId")
                        .HasColumnType("integer");

                    // EreignisergebnisInJson is plain text, so PostgreSQL does not check that it
                    // holds valid JSON.
                    b.Property<string>("EreignisergebnisInJson")
                        .HasColumnType("text");

                    b.Property<string>("Fehlerstatus")
                        .HasColumnType("text");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("EreignishistorieId");

                    b.HasIndex("EreignisaktionId");

                    b.ToTable("Ereignishistorie", (string)null);
                });

            // Parameter definitions for each event, with required description texts and optional
            // name, type and default.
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

                    // Parameterdefault, Parametername and Parametertyp may all be null, so a
                    // definition may lack a name.
                    b.Property<string>("Parameterdefault")
                        .HasColumnType("text");

                    b.Property<string>("Parametername")
                        .HasColumnType("text");

                    b.Property<string>("Parametertyp")
                        .HasColumnType("text");

                    b.HasKey("EreignisparameterId");

                    b.HasIndex("EreignisId");

                    b.ToTable("Ereignisparameter", (string)null);
                });

            // Groups with a required name and a required type text. KartenterminalGruppe,
            // KonnektorGruppe and Ereignisaktion reference a group with cascade delete, and
            // Konfiguration references one optionally.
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

                    b.ToTable("Gruppe", (string)null);
                });

            // Card terminals owned by a Mandant, with cascade delete. Marks, history, additional
            // info, group links and configuration reports depend on a terminal and are removed
            // with it.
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

                    // BoardingId here is a plain integer column: this model gives it no
                    // relationship and no index, so the database does not check it against
                    // Boarding.
                    b.Property<int>("BoardingId")
                        .HasColumnType("integer");

                    // Erreichbar and NichtErreichbar are required integers, and
                    // ErreichbarkeitStartzeit is a required timestamp; none of them has a default.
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

                    // SmcbPin is nullable text with no length limit.
                    b.Property<string>("SmcbPin")
                        .HasColumnType("text");

                    b.Property<string>("Version")
                        .HasColumnType("text");

                    b.HasKey("KartenterminalId");

                    b.HasIndex("MandantId");

                    b.ToTable("Kartenterminal", (string)null);
                });

            // A link table between groups and card terminals.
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

                    // EF Core indexes foreign keys by convention, but the composite index below
                    // already starts with GruppeId. Only KartenterminalId therefore gets its own
                    // index, for lookups by terminal alone.
                    b.HasIndex("KartenterminalId");

                    // A unique index on the pair, so a terminal can be in a group only once. For
                    // example, inserting GruppeId 5 with KartenterminalId 7 a second time fails
                    // with a unique violation.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe", (string)null);
                });

            // Named marks that a user sets on a terminal. The key is named CardterminalMarkId, and
            // the user is stored as a name string, not as a foreign key.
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

                    b.ToTable("KartenterminalMark", (string)null);
                });

            // Action history for each terminal, with key KThistorieId and a required Benutzer
            // string; it is deleted together with its terminal.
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

                    b.ToTable("Kartenterminalhistorie", (string)null);
                });

            // Stored script requests with an optional target group, a required script name and
            // request text, and nullable Last and Next execution times.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KonfigurationId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    // GruppeId is nullable, so a configuration may target no group. Its
                    // relationship declares no delete behaviour, so it is not a cascade.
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

                    b.ToTable("Konfiguration", (string)null);
                });

            // The outcome of one configuration on one terminal, with required start and end times
            // and a required response text. Two cascades reach it, one from the terminal and one
            // from the configuration.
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

                    b.ToTable("KonfigurationReport", (string)null);
                });

            // A link table between groups and connectors, built the same way as
            // KartenterminalGruppe.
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

                    // Unique on the pair, so a connector can belong to a group only once; because
                    // this index starts with GruppeId, only KonnektorId gets a separate index.
                    b.HasIndex("GruppeId", "KonnektorId")
                        .IsUnique();

                    b.ToTable("KonnektorGruppe", (string)null);
                });

            // Named marks that a user sets on a connector, deleted together with the connector.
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

                    b.ToTable("KonnektorMark", (string)null);
                });

            // Tenants. ParentMandantId is a required plain integer without a foreign key or index,
            // so the database does not check the value it refers to.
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

                    // Limited to 32 characters; a longer tenant name is rejected by the database.
                    b.Property<string>("Mandantenname")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.Property<int>("ParentMandantId")
                        .HasColumnType("integer");

                    b.HasKey("MandantId");

                    b.ToTable("Mandant", (string)null);

                    // Seed tenant -1, which the seeded admin user references. Its ParentMandantId
                    // is 0, which matches no seeded MandantId.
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

            // Column visibility for each user and page. The key is named PageColumnOrderId, and
            // the user is stored as a name string rather than a foreign key.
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

                    b.ToTable("PageColumnVisibility", (string)null);
                });

            // Named settings rows. Parametername has no unique index, so the schema does not stop
            // two rows with the same name.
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

                    // Parameterwert is required, while ParameterDefault may be null.
                    b.Property<string>("Parameterwert")
                        .IsRequired()
                        .HasColumnType("text");

                    // A nullable parent reference without a foreign key or index; the two backup
                    // rows leave it null.
                    b.Property<int?>("ParentParameterId")
                        .HasColumnType("integer");

                    b.HasKey("ParameterId");

                    b.ToTable("Parameter", (string)null);

                    // The same two backup rows that Up inserts. The BackupSettings JSON starts
                    // with Active false, IntervalInHours 24 and Keep 10. Its Tables array names 37
                    // of the 44 tables in this model. The seven left out are Benutzerhistorie,
                    // BoardingStatistik, Ereignisgesamtbericht, Ereignishistorie,
                    // Kartenterminalhistorie, KonfigurationReport and ProxyKartenterminalLog. For
                    // example, a backup that follows this default list contains Kartenterminal but
                    // not Kartenterminalhistorie.
                    b.HasData(
                        new
                        {
                            ParameterId = -1,
                            ParameterDefault = "{\"Active\":false,\"IntervalInHours\":24,\"Keep\":10,\"Tables\":[\"Konnektor\",\"KonnektorKontext\",\"KonnektorClientConnection\",\"KonnektorProduktInfo\",\"KonnektorServiceInfo\",\"KonnektorServiceVersion\",\"KonnektorBetriebsstatus\",\"KonnektorAdditionalInfo\",\"KonnektorMark\",\"KonnektorKarte\",\"KonnektorKartenterminal\",\"KonnektorKartenterminalProduktInfo\",\"KonnektorWorkplace\",\"KonnektorGruppe\",\"KarteVerwaltet\",\"Boarding\",\"Subnet\",\"Kartenterminal\",\"KartenterminalMark\",\"AdditionalInfo\",\"KartenterminalGruppe\",\"Konfiguration\",\"Ereignis\",\"Ereignisaktion\",\"Ereignisparameter\",\"WireguardConfiguration\",\"WireGuardKartenterminal\",\"ProxyKartenterminal\",\"Parameter\",\"Gruppe\",\"Mandant\",\"Benutzer\",\"DashboardOrder\",\"PageColumnVisibility\",\"Rolle\",\"RollenBerechtigung\",\"Berechtigung\"]}",
                            Parameterbeschreibung = "Einstellungen des zyklischen Backups als JSON-Objekt (Active, IntervalInHours, Keep, Tables). Wird über die Backup-Einstellungen gepflegt.",
                            Parametername = "BackupSettings",
                            Parameterwert = "{\"Active\":false,\"IntervalInHours\":24,\"Keep\":10,\"Tables\":[\"Konnektor\",\"KonnektorKontext\",\"KonnektorClientConnection\",\"KonnektorProduktInfo\",\"KonnektorServiceInfo\",\"KonnektorServiceVersion\",\"KonnektorBetriebsstatus\",\"KonnektorAdditionalInfo\",\"KonnektorMark\",\"KonnektorKarte\",\"KonnektorKartenterminal\",\"KonnektorKartenterminalProduktInfo\",\"KonnektorWorkplace\",\"KonnektorGruppe\",\"KarteVerwaltet\",\"Boarding\",\"Subnet\",\"Kartenterminal\",\"KartenterminalMark\",\"AdditionalInfo\",\"KartenterminalGruppe\",\"Konfiguration\",\"Ereignis\",\"Ereignisaktion\",\"Ereignisparameter\",\"WireguardConfiguration\",\"WireGuardKartenterminal\",\"ProxyKartenterminal\",\"Parameter\",\"Gruppe\",\"Mandant\",\"Benutzer\",\"DashboardOrder\",\"PageColumnVisibility\",\"Rolle\",\"RollenBerechtigung\",\"Berechtigung\"]}"
                        },
                        new
                        {
                            ParameterId = -2,
                            ParameterDefault = "3.2.6",
                            Parameterbeschreibung = "Älteste TMS-Version, deren Backups noch eingespielt werden dürfen. Backups aus älteren Versionen werden abgelehnt.",
                            Parametername = "BackupMinimumVersion",
                            Parameterwert = "3.2.6"
                        });
                });

            // Proxy entries that tie a Boarding row to a Konnektor, each with a required TCP and
            // UDP address and port; both foreign keys cascade.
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

                    // tcpPort and udpPort are 32-bit integers, so the schema does not restrict
                    // them to the 0 to 65535 port range.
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

                    b.ToTable("ProxyKartenterminal", (string)null);
                });

            // Log lines for each proxy, with a required text, severity and timestamp, deleted
            // together with their proxy.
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

                    // A standalone index on Timestamp serves queries by time across all proxies.
                    b.HasIndex("Timestamp");

                    // A composite index with ProxyKartenterminalId ascending and Timestamp
                    // descending, so one proxy's entries can be read newest first straight from
                    // the index.
                    b.HasIndex("ProxyKartenterminalId", "Timestamp")
                        .IsDescending(false, true);

                    b.ToTable("ProxyKartenterminalLog", (string)null);
                });

            // Roles with a required name of at most 64 characters and no unique index on it.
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

                    b.ToTable("Rolle", (string)null);

                    // Four seed roles with keys -1 to -4. Only -1, Administrator, receives seeded
                    // permissions, and the seeded admin user holds that role.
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

            // A link table between roles and permissions. It has separate indexes on both keys,
            // but nothing makes the pair unique, so the same grant can be stored twice.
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

                    b.ToTable("RollenBerechtigung", (string)null);

                    // Thirty-four seed links, all for role -1, with each link key equal to its
                    // permission key: -1 to -4 and -101 to -130. Roles -2 to -4 get no seeded
                    // links. Deleting role -1 would cascade to all thirty-four links and to the
                    // seeded admin user.
                    b.HasData(
                        new
                        {
                            RollenBerechtigungId = -1,
                            BerechtigungId = -1,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -2,
                            BerechtigungId = -2,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -3,
                            BerechtigungId = -3,
                            RolleId = -1
                        },
                        new
                        {
                            RollenBerechtigungId = -4,
                            BerechtigungId = -4,
                            RolleId = -1
                        },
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

            // Subnets owned by a Mandant with cascade delete. Boarding and BoardingStatistik rows
            // depend on a subnet.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("SubnetId"));

                    // The database default is true, so an INSERT that omits Active creates an
                    // active subnet.
                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    // CIDR is required but stored as text, not as PostgreSQL's cidr type, so the
                    // database does not check its format.
                    b.Property<string>("CIDR")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("MandantId")
                        .HasColumnType("integer");

                    b.Property<string>("OwnIpAddress")
                        .HasColumnType("text");

                    // StandardAdminPin is nullable text with no length limit.
                    b.Property<string>("StandardAdminPin")
                        .HasColumnType("text");

                    b.HasKey("SubnetId");

                    b.HasIndex("MandantId");

                    b.ToTable("Subnet", (string)null);
                });

            // The second pass over the entities declares only relationships; every foreign key
            // property it names was declared in the first pass above.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    // An optional relationship with no OnDelete given, so EF Core uses
                    // ClientSetNull. The database constraint takes no action on delete, and only
                    // connectors loaded into the context get their key set to null.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId");

                    // WithMany() without an argument means WireguardConfiguration has no
                    // collection back to its connectors; only this side has a navigation.
                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    // Required and cascading, so deleting a connector deletes its additional info
                    // rows.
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
                    // Deleting a connector deletes its client connection rows.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    // Cards cascade from their context. Tracing the path: deleting a Konnektor
                    // deletes its KonnektorKontext rows, and each of those deletes the
                    // KonnektorKarte rows under it.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    // Connector-reported terminals cascade from their context as well. Deleting
                    // one of these terminals in turn removes its product info and workplace rows
                    // through the two relationships below.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    // Product info goes with its connector-reported terminal.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    // A connector delete reaches cards, terminals, product info and workplaces
                    // through this single link.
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
                    // Deleting a connector deletes its services; the next relationship then
                    // removes each service's versions.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    // The second step of the cascade from Konnektor, through KonnektorServiceInfo,
                    // to its versions.
                    b.HasOne("TMS.Konnektor.Models.KonnektorServiceInfo", "KonnektorServiceInfo")
                        .WithMany()
                        .HasForeignKey("KonnektorServiceInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorServiceInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    // Workplace assignments go with their connector-reported terminal.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    // Required and cascading, unlike the optional link from Konnektor. Deleting a
                    // configuration removes its per-terminal WireGuard rows, while connectors that
                    // point at it only lose the reference.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    // Additional info goes with its card terminal.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    // Two required cascades into Benutzer. Deleting Mandant -1 or Rolle -1 each
                    // removes the seeded admin user along with that user's history rows.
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
                    // History rows go with their user.
                    b.HasOne("TerminalManagementsystem.Models.Benutzer", "Benutzer")
                        .WithMany()
                        .HasForeignKey("BenutzerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Benutzer");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    // Required and cascading: deleting a subnet deletes its boarding rows, then
                    // their proxies, and then the proxies' logs.
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional, with no OnDelete given, so ClientSetNull applies. Deleting a
                    // WireGuardKartenterminal that a Boarding row still references is refused by
                    // the database unless that reference has already been cleared.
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
                    // Three required cascades into Ereignisaktion: removing its event, group or
                    // tenant removes the action.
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

            // Keyed on EreignisaktionRefId, so summary rows go with their action.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionRefId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    // History rows go with their action.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    // Parameter definitions go with their event.
                    b.HasOne("TerminalManagementsystem.Models.Ereignis", "Ereignis")
                        .WithMany()
                        .HasForeignKey("EreignisId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignis");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    // Deleting a tenant deletes its card terminals, and those deletes continue to
                    // the terminals' marks, history, additional info, group links and
                    // configuration reports.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    // Deleting either a group or a terminal removes the link row between them.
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
                    // Optional, with no OnDelete given, so ClientSetNull applies. A group that a
                    // configuration still references cannot be deleted in the database until that
                    // GruppeId is cleared.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    // Two cascade paths reach KonfigurationReport: one from Kartenterminal, and
                    // one from Konfiguration. PostgreSQL allows such multiple paths, so a report
                    // goes when either parent is deleted.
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
                    // Deleting either a group or a connector removes the link row between them.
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
                    // Marks go with their connector.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    // Both parents cascade: deleting either the Boarding row or the Konnektor
                    // removes the proxy entry, along with its log lines.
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
                    // Log lines go with their proxy.
                    b.HasOne("TerminalManagementsystem.Models.ProxyKartenterminal", "ProxyKartenterminal")
                        .WithMany()
                        .HasForeignKey("ProxyKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProxyKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    // Deleting a permission or a role removes the link rows. This is what lets
                    // Down delete the backup permissions even if other roles were granted them
                    // after Up.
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
                    // Tracing a tenant delete through this model: Mandant removes Subnet,
                    // Kartenterminal, Benutzer and Ereignisaktion rows. Subnet then removes
                    // Boarding and BoardingStatistik, Boarding removes ProxyKartenterminal, and
                    // that removes ProxyKartenterminalLog.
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
