/*
 * Adds the rows behind a backup feature to a SQL Server database and removes them again on
 * rollback, as one Entity Framework Core migration for SqlServerTMSContext. Up inserts four Backup
 * permissions, two backup parameters and four links that grant those permissions to role -1, in an
 * order where every referenced row already exists. Down deletes the same ten rows by key, removing
 * link rows before the permissions they point to. BuildTargetModel describes the complete model
 * after Up: 44 entity types with their columns, keys, indexes, seed rows and foreign keys, all
 * properties first and all relationships in a second pass. The seed rows in that model must match
 * what Up writes, key for key, for the model to describe the database.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <summary>
    /// Ties the migration to SqlServerTMSContext, so the migrations tooling applies it only to that
    /// context's database. The id in the Migration attribute places it among the context's other
    /// migrations and is the value written to the migrations history table once Up succeeds; a
    /// rollback selects Down by that same id.
    /// </summary>
    [DbContext(typeof(SqlServerTMSContext))]
    [Migration("20261027131751_AddBackupSeedData")]
    public class AddBackupSeedData : Migration
    {
        /// <summary>
        /// Runs the three inserts in a fixed order: Berechtigung first, then Parameter, then
        /// RollenBerechtigung. The order matters because each link row carries a BerechtigungId
        /// foreign key that must point at a row inserted above. Its RolleId of -1 is not inserted
        /// by Up, so role -1 must already be present in Rolle, or the last insert fails on the
        /// foreign key. A failing insert stops the migration, and its id is then not recorded. One
        /// example is a duplicate key because one of these ids already exists.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The four Backup permissions take explicit negative keys, -4 to -1, one per Funktion
            // value: Read, Create, Change and Delete. The key column is an identity column
            // counting up from 1 in the target model, so the SQL Server migrations generator
            // switches IDENTITY_INSERT on around these explicit keys. A negative key never
            // collides with a database-assigned id. Because these values lie below the current
            // identity value, they also leave the identity counter where it was.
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

            // Writes two parameters, with keys -2 and -1. BackupMinimumVersion has the same
            // version string as both value and default, and BackupSettings has the same JSON text
            // as both. The JSON switches the cyclic backup off (Active false), sets
            // IntervalInHours to 24 and Keep to 10, and lists 37 table names under Tables.
            // Measured against the 44 tables of the target model, it leaves out Benutzerhistorie,
            // BoardingStatistik, Ereignisgesamtbericht, Ereignishistorie, Kartenterminalhistorie,
            // KonfigurationReport and ProxyKartenterminalLog. ParentParameterId stays null for
            // both rows.
            migrationBuilder.InsertData(
                table: "Parameter",
                columns: new[] { "ParameterId", "ParameterDefault", "Parameterbeschreibung", "Parametername", "Parameterwert", "ParentParameterId" },
                values: new object[,]
                {
                    { -2, "3.2.6", "Älteste TMS-Version, deren Backups noch eingespielt werden dürfen. Backups aus älteren Versionen werden abgelehnt.", "BackupMinimumVersion", "3.2.6", null },
                    { -1, "{\"Active\":false,\"IntervalInHours\":24,\"Keep\":10,\"Tables\":[\"Konnektor\",\"KonnektorKontext\",\"KonnektorClientConnection\",\"KonnektorProduktInfo\",\"KonnektorServiceInfo\",\"KonnektorServiceVersion\",\"KonnektorBetriebsstatus\",\"KonnektorAdditionalInfo\",\"KonnektorMark\",\"KonnektorKarte\",\"KonnektorKartenterminal\",\"KonnektorKartenterminalProduktInfo\",\"KonnektorWorkplace\",\"KonnektorGruppe\",\"KarteVerwaltet\",\"Boarding\",\"Subnet\",\"Kartenterminal\",\"KartenterminalMark\",\"AdditionalInfo\",\"KartenterminalGruppe\",\"Konfiguration\",\"Ereignis\",\"Ereignisaktion\",\"Ereignisparameter\",\"WireguardConfiguration\",\"WireGuardKartenterminal\",\"ProxyKartenterminal\",\"Parameter\",\"Gruppe\",\"Mandant\",\"Benutzer\",\"DashboardOrder\",\"PageColumnVisibility\",\"Rolle\",\"RollenBerechtigung\",\"Berechtigung\"]}", "Einstellungen des zyklischen Backups als JSON-Objekt (Active, IntervalInHours, Keep, Tables). Wird über die Backup-Einstellungen gepflegt.", "BackupSettings", "{\"Active\":false,\"IntervalInHours\":24,\"Keep\":10,\"Tables\":[\"Konnektor\",\"KonnektorKontext\",\"KonnektorClientConnection\",\"KonnektorProduktInfo\",\"KonnektorServiceInfo\",\"KonnektorServiceVersion\",\"KonnektorBetriebsstatus\",\"KonnektorAdditionalInfo\",\"KonnektorMark\",\"KonnektorKarte\",\"KonnektorKartenterminal\",\"KonnektorKartenterminalProduktInfo\",\"KonnektorWorkplace\",\"KonnektorGruppe\",\"KarteVerwaltet\",\"Boarding\",\"Subnet\",\"Kartenterminal\",\"KartenterminalMark\",\"AdditionalInfo\",\"KartenterminalGruppe\",\"Konfiguration\",\"Ereignis\",\"Ereignisaktion\",\"Ereignisparameter\",\"WireguardConfiguration\",\"WireGuardKartenterminal\",\"ProxyKartenterminal\",\"Parameter\",\"Gruppe\",\"Mandant\",\"Benutzer\",\"DashboardOrder\",\"PageColumnVisibility\",\"Rolle\",\"RollenBerechtigung\",\"Berechtigung\"]}", null }
                });

            // Each link row grants one of the four new permissions to role -1.
            // RollenBerechtigungId and BerechtigungId carry the same number, so the row with key
            // -3 grants permission -3, the Change right for Backup. These rows have to come after
            // the Berechtigung insert, because both foreign keys are required and the database
            // checks them at insert time.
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
        /// Undoes Up by deleting the same ten rows one key at a time; each DeleteData becomes a
        /// DELETE filtered on the key column. The two parameters go first, since nothing in the
        /// model references Parameter. The link rows follow, and the Berechtigung rows come last,
        /// so no permission is removed while a seeded link still points at it. Other grants of
        /// these permissions are not listed here, but the cascade configured on RollenBerechtigung
        /// removes them when the permission rows are deleted.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the BackupMinimumVersion row. The key -2 must match the value Up used,
            // because only the key selects the row and a different key would delete nothing.
            migrationBuilder.DeleteData(
                table: "Parameter",
                keyColumn: "ParameterId",
                keyValue: -2);

            // Removes the BackupSettings row, including any value saved into Parameterwert after
            // Up ran, because the delete filters on ParameterId alone.
            migrationBuilder.DeleteData(
                table: "Parameter",
                keyColumn: "ParameterId",
                keyValue: -1);

            // Link rows are removed from -4 up to -1, the reverse of the order Up lists them in.
            // Each key equals the permission it grants, so this first delete ends the grant of
            // permission -4 to role -1.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -4);

            // Ends the grant of permission -3, the Change right for Backup, before that permission
            // row itself is deleted further down.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -3);

            // Ends the grant of permission -2, the Create right for Backup, to role -1.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -2);

            // Ends the grant of permission -1, the Read right for Backup. After this step, no link
            // row written by Up remains.
            migrationBuilder.DeleteData(
                table: "RollenBerechtigung",
                keyColumn: "RollenBerechtigungId",
                keyValue: -1);

            // With the seeded link rows gone, the four Backup permissions can be deleted without
            // the cascade having to remove those rows. Key -4 is the Delete right.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -4);

            // Deletes permission -3, the Change right for Backup.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -3);

            // Deletes permission -2, the Create right for Backup.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -2);

            // Deletes permission -1, the Read right for Backup, which was the first row Up listed
            // in ascending key order.
            migrationBuilder.DeleteData(
                table: "Berechtigung",
                keyColumn: "BerechtigungId",
                keyValue: -1);
        }

        /// <summary>
        /// Describes the full model the database is in after Up. Entity Framework Core uses it as
        /// this migration's target model, for example to supply column types and identity settings
        /// when it turns the InsertData and DeleteData calls into SQL. The body first declares
        /// every entity's properties, keys, indexes, table names and seed rows. A second pass over
        /// the same entity names then adds every relationship, which can refer to any entity
        /// because all of them exist by then. Entities are named by full type-name strings, not by
        /// CLR types.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes identity columns the model's default key strategy, with seed 1 and increment
            // 1. Every integer key declared below is therefore filled in by SQL Server on insert,
            // unless a row is written with an explicit key, as the seed rows are.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

            // KarteVerwaltet stands alone: no relationship in the second pass points to or from
            // it, and its only index is the primary key. Most of its card columns are optional
            // nvarchar(max) strings. Among the strings only CardType and ICCSN are NOT NULL, and
            // CertificateExpirationDate is a non-null datetime2.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    // Every key in this model follows the same pattern: an int column marked
                    // ValueGeneratedOnAdd. EF Core leaves the column out of the INSERT while the
                    // CLR value is 0 and reads the number SQL Server assigns back into the entity.
                    // For example, three inserts into a new table receive 1, 2 and 3.
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // Seed 1 and increment 1 repeat the model-wide setting for this single column.
                    // The same call follows each key declaration below with the same values.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KarteGesammeltId"), 1L, 1);

                    b.Property<string>("ATRVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("COSVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired maps to a NOT NULL column. An empty string still passes; only a
                    // null CardType is refused by the column.
                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // datetime2 covers the full .NET DateTime range, so an unset value,
                    // DateTime.MinValue, is stored as it is. In the older datetime type that value
                    // would fail. As a result, a non-null date column never shows whether the
                    // value was ever set.
                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("nvarchar(max)");

                    // ICCSN is NOT NULL in this table but nullable in KonnektorKarte. A value
                    // taken over from there can therefore be missing, and this table would then
                    // refuse it.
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

                    // The identity column is also the primary key, which SQL Server backs with a
                    // clustered index by default.
                    b.HasKey("KarteGesammeltId");

                    // The null schema argument leaves the table in the connection's default
                    // schema. The table name equals the entity's short type name.
                    b.ToTable("KarteVerwaltet", (string)null);
                });

            // Konnektor is the root of the TMS.Konnektor tables. Nine tables reference it with a
            // required, cascading key: KonnektorKontext, KonnektorAdditionalInfo,
            // KonnektorBetriebsstatus, KonnektorClientConnection, KonnektorProduktInfo,
            // KonnektorServiceInfo, KonnektorGruppe, KonnektorMark and ProxyKartenterminal.
            // Deleting one Konnektor removes their rows with it. Bezeichnung, HttpSDS, IPAddress
            // and Konnektorname are NOT NULL, and the only outgoing reference is the optional
            // WireguardConfigurationId.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.Property<int>("KonnektorId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorId"), 1L, 1);

                    b.Property<string>("Benutzer")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Beschreibung")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Plain bool properties become bit NOT NULL columns, so a row always holds
                    // true or false. No database default is set for them, so a new row gets
                    // whatever the entity holds, which is false unless set.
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

                    // LAN, SIS and TI each have a bit status paired with a non-null datetime2
                    // timestamp. The schema does not tie a status to its timestamp, so code that
                    // changes one of a pair has to keep the other in step itself.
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

                    // int? makes the column nullable, and the relationship pass turns it into an
                    // optional reference: a Konnektor can exist without a WireGuard configuration.
                    b.Property<int?>("WireguardConfigurationId")
                        .HasColumnType("int");

                    b.HasKey("KonnektorId");

                    // A non-unique index on the foreign key. Several Konnektor rows may point at
                    // the same WireguardConfiguration, and lookups by configuration need no table
                    // scan.
                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("Konnektor", (string)null);
                });

            // Stores free subject and content pairs attached to one Konnektor. Both strings are
            // NOT NULL, and their lower-case property names become the column names unchanged.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"), 1L, 1);

                    // KonnektorId is a required int foreign key with no default. A row saved
                    // without setting it sends 0, which the identity never assigns to any
                    // Konnektor, so the foreign key check rejects the insert.
                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("ZusatzinfoId");

                    // The index on KonnektorId serves the foreign key. Finding all info rows of
                    // one Konnektor, and the cascade delete that performs the same search, both
                    // avoid a full scan.
                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo", (string)null);
                });

            // Records operating-state entries of a Konnektor. Beschreibung, ErrorCondition,
            // ErrorType and Severity are all NOT NULL strings and ValidFrom is a non-null
            // datetime2, so each entry must be complete when saved.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    b.Property<int>("KonnektorBetriebsstatusId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorBetriebsstatusId"), 1L, 1);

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

            // Holds client connection data per Konnektor. ClientSystemId is required, while
            // ClientCert, ClientPasswort and ClientUser may be null, so a row can hold nothing but
            // a client system id.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    b.Property<int>("KonnektorClientConnectionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorClientConnectionId"), 1L, 1);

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

            // Holds cards that hang off a KonnektorKontext rather than a Konnektor, so their
            // cascade path runs Konnektor, then KonnektorKontext, then KonnektorKarte. CardHandle,
            // CardType, CtId and SlotId are NOT NULL. CtId and SlotId are plain strings with no
            // relationship to KonnektorKartenterminal, so the database does not check that the
            // named terminal or slot exists.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    b.Property<int>("KonnektorKarteId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKarteId"), 1L, 1);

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

                    // GetCardTimeStamp is the only nullable timestamp in this entity, so it alone
                    // can hold null. The other timestamps always hold a value, DateTime.MinValue
                    // when unset.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("datetime2");

                    // A database default backs this column, and ValueGeneratedOnAdd lets EF Core
                    // leave the column out of the INSERT while the property still holds the CLR
                    // default. A new entity that never sets it therefore gets the database's fixed
                    // default timestamp, not DateTime.MinValue. Any other value is written as
                    // given.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    // GetPinStatusTimestamp has no database default, so an unset value is written
                    // as DateTime.MinValue. The two PIN timestamps therefore start from different
                    // values on a new row.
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

                    // The required foreign key to KonnektorKontext, indexed further down for
                    // lookups and the cascade.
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

            // Holds card terminals seen through a KonnektorKontext, which cascade from it like
            // KonnektorKarte. CardTerminalName, CtId, IPAddress, MACAddress and Slots are NOT NULL
            // strings. Slots is a single string column, so any per-slot structure lives inside
            // that text. KonnektorKartenterminalProduktInfo and KonnektorWorkplace hang below this
            // entity and are removed with it.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    b.Property<int>("KonnektorKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalId"), 1L, 1);

                    b.Property<string>("CardTerminalName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Connected and, further down, IS_PHYSICAL are non-null bits without a
                    // database default. They are false unless the entity sets them.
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

                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal", (string)null);
                });

            // Holds product data of one KonnektorKartenterminal. All seven product strings are
            // nullable here, unlike the same names in KonnektorProduktInfo, where each one is NOT
            // NULL. Partial product data can therefore be stored for a terminal but not for a
            // Konnektor.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"), 1L, 1);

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

            // Stores a client system, Mandant and workplace triple under one Konnektor.
            // ClientSystemId, MandantId and WorkplaceId are required strings, and each has an
            // optional InternalId companion. MandantId here is nvarchar(max) text with no
            // relationship to the int key of the Mandant table, so the database does not check it.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    b.Property<int>("KonnektorKontextId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKontextId"), 1L, 1);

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

            // Holds product data of one Konnektor, with all seven product strings NOT NULL.
            // InformationDate is a non-null datetime2, so an unset date is stored as
            // DateTime.MinValue rather than being refused.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    b.Property<int>("KonnektorProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorProduktInfoId"), 1L, 1);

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

            // Lists services offered by a Konnektor: one row per ServiceName, each with a required
            // Abstract. KonnektorServiceVersion rows hang below it, giving a three-level cascade:
            // Konnektor, KonnektorServiceInfo, KonnektorServiceVersion.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    b.Property<int>("KonnektorServiceInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorServiceInfoId"), 1L, 1);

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

            // Holds one version of a service: Abstract, Endpoint, EndpointTLS, TargetNamespace,
            // Version and WSDL, all nullable nvarchar(max). A version row can therefore be stored
            // with only its foreign key set, and no column caps the length of a value.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    b.Property<int>("KonnektorServiceVersionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorServiceVersionId"), 1L, 1);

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

            // Maps a WorkplaceId string to one KonnektorKartenterminal. The id is required but not
            // unique, so the same workplace may appear under several terminals, or more than once
            // under the same terminal.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.Property<int>("KonnektorWorkplaceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorWorkplaceId"), 1L, 1);

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("int");

                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorWorkplaceId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorWorkplace", (string)null);
                });

            // Holds a WireGuard entry that belongs to one WireguardConfiguration through a
            // required, cascading key. Name is limited to 200 characters, RawConfigContent is
            // unlimited text, and Taken is a flag with a database default. Boarding can point at
            // one of these rows through its optional WireguardKartenterminalId.
            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    b.Property<int>("WireGuardKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireGuardKartenterminalId"), 1L, 1);

                    // HasMaxLength(200) and nvarchar(200) agree. A longer name is refused by SQL
                    // Server with a truncation error instead of being cut.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Taken defaults to false in the database, and false is also the CLR default.
                    // The stored value for a new row is therefore the same whether EF Core writes
                    // the column or leaves it out; only true is sent explicitly.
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

            // Holds the WireGuard configuration that Konnektor references optionally and
            // WireGuardKartenterminal requires. Deleting one removes its WireGuardKartenterminal
            // rows by cascade. It does not cascade to Konnektor, whose reference has no delete
            // behavior configured. It has no foreign keys of its own.
            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireguardConfigurationId"), 1L, 1);

                    // ActivStatusSince and CreationTime are nullable datetime2 columns, so they
                    // can be null until code sets them. ActivStatusSince keeps its spelling as the
                    // column name.
                    b.Property<DateTime?>("ActivStatusSince")
                        .HasColumnType("datetime2");

                    // Active has a false database default and the same ValueGeneratedOnAdd
                    // handling as Taken, so a new configuration starts inactive unless the entity
                    // sets true.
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

                    // Subnet and Target are nullable but capped at 50 characters each, and SQL
                    // Server refuses a longer value when saving.
                    b.Property<string>("Subnet")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Target")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("WireguardConfigurationId");

                    b.ToTable("WireguardConfiguration", (string)null);
                });

            // Mirrors KonnektorAdditionalInfo for card terminals: the same ZusatzinfoId key name
            // and lower-case subject and content, but with a required KartenterminalId foreign
            // key. The two tables keep separate identity counters, so the same ZusatzinfoId number
            // can occur in both for unrelated rows.
            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"), 1L, 1);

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

            // Holds user accounts, each tied to one Mandant and one Rolle through required,
            // cascading keys. Deleting a Mandant or a Rolle therefore deletes its users and,
            // through Benutzerhistorie's cascade, their history. Login data sits in HashPw and
            // Salt, both NOT NULL, and the flags Aktiv, FirstLogin, SecondFA and Totp are non-null
            // bits.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    b.Property<int>("BenutzerId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BenutzerId"), 1L, 1);

                    b.Property<bool>("Aktiv")
                        .HasColumnType("bit");

                    b.Property<bool>("Benachrichtigung")
                        .HasColumnType("bit");

                    // Benutzername is limited to 32 characters. No unique index covers it, so the
                    // database does not enforce unique user names.
                    b.Property<string>("Benutzername")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.Property<string>("EMail")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("FirstLogin")
                        .HasColumnType("bit");

                    // Gueltigkeit is a non-null datetime2, so every account carries a validity
                    // timestamp; the seeded account uses a fixed one.
                    b.Property<DateTime>("Gueltigkeit")
                        .HasColumnType("datetime2");

                    // HashPw is capped at 64 characters, and any stored hash encoding has to fit
                    // that limit. Salt has no such cap.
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

                    // Totp has a false database default, handled like the other defaulted bits:
                    // only true is written explicitly, so a new user starts with false unless it
                    // is set.
                    b.Property<bool>("Totp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.HasKey("BenutzerId");

                    // Separate non-unique indexes on MandantId and RolleId back the two foreign
                    // keys and the cascades that search them.
                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer", (string)null);

                    // Seeds one account with key -1, belonging to Mandant -1 and Rolle -1, which
                    // are both also seeded in this model. Up leaves this row untouched.
                    // FirstLogin, SecondFA and Totp are all false for it.
                    b.HasData(
                        new
                        {
                            BenutzerId = -1,
                            Aktiv = true,
                            Benachrichtigung = false,
                            Benutzername = "Admin",
                            EMail = "tms@muster.example",
                            FirstLogin = false,
                            Gueltigkeit = new DateTime(2099, 12, 31, 0, 0, 0, 0, DateTimeKind.Unspecified),
                            HashPw = "1AX7hY/KlmEZpFm6GOxwmPPzbyHJ4TrdqjF8Ko8r3No=",
                            MandantId = -1,
                            RolleId = -1,
                            Salt = "uiNQ4rWxIX3e84wJP8iRdv2azir89ycKCsOs9GP958o=",
                            SecondFA = false,
                            Totp = false
                        });
                });

            // Logs actions per user: Aktion is required, Fehler is optional and DatumZeit is
            // non-null. The required BenutzerId cascades, so history rows disappear together with
            // their user.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzerhistorie", b =>
                {
                    b.Property<int>("BenutzerhistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BenutzerhistorieId"), 1L, 1);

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

            // A permission is a pair of Funktion, the kind of access, and Funktionsname, the area
            // it applies to. Both are required nvarchar(max). No unique index covers the pair, so
            // the database itself would accept the same pair twice.
            modelBuilder.Entity("TerminalManagementsystem.Models.Berechtigung", b =>
                {
                    b.Property<int>("BerechtigungId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BerechtigungId"), 1L, 1);

                    b.Property<string>("Funktion")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Funktionsname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("BerechtigungId");

                    b.ToTable("Berechtigung", (string)null);

                    // Seeds 34 permissions in two key ranges. Keys -1 to -4 are the Backup rights
                    // that Up inserts. Keys -101 to -130 cover API (Read only), Administration
                    // (Read, Change) and Karten (Read, Change, Delete). They also cover
                    // Konnektoren, Kartenterminals, Boarding, Konfiguration, Monitoring and
                    // Verbindung, each with Read, Create, Change and Delete. That makes 1 + 2 + 3
                    // + 6 × 4 = 30 rows below -100, plus the 4 Backup rows.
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

            // Holds terminals found while scanning a Subnet. SubnetId is a required, cascading
            // key, and WireguardKartenterminalId is an optional one without a configured delete
            // behavior. IpAdresse, MacAdresse and SICCTName are NOT NULL. The four First
            // timestamps are non-null datetime2, so each holds DateTime.MinValue until code sets
            // it. ProxyKartenterminal rows depend on a Boarding row and are removed with it.
            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.Property<int>("BoardingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingId"), 1L, 1);

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("nvarchar(max)");

                    // AlreadyImported, BoardedByUdp and licensed are non-null bits with no
                    // database default. licensed keeps its lower-case spelling as the column name.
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

                    // This nullable column is the one the relationship pass names explicitly as
                    // the foreign key to WireGuardKartenterminal, and it is indexed further down.
                    b.Property<int?>("WireguardKartenterminalId")
                        .HasColumnType("int");

                    b.Property<bool>("licensed")
                        .HasColumnType("bit");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.HasIndex("WireguardKartenterminalId");

                    b.ToTable("Boarding", (string)null);
                });

            // Holds counters from one scan run over a Subnet: all non-null int columns plus
            // BoardingTimestamp. BoardingDurationInMs is an int, so a duration above 2,147,483,647
            // ms (about 24.8 days) cannot be stored. The rows cascade from their Subnet.
            modelBuilder.Entity("TerminalManagementsystem.Models.BoardingStatistik", b =>
                {
                    b.Property<int>("BoardingStatistikId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingStatistikId"), 1L, 1);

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

            // Stores a per-user dashboard layout. Benutzer holds the user as a string, not as a
            // foreign key to Benutzer, so the database neither checks it against accounts nor
            // removes these rows when a user is deleted. Order is a single required string.
            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("DashboardOrderId"), 1L, 1);

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Order")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("DashboardOrderId");

                    b.ToTable("DashboardOrder", (string)null);
                });

            // Defines an event type with a required Ereignisname and optional Beschreibung and
            // Typ. Ereignisaktion and Ereignisparameter reference it with cascading keys. Deleting
            // an Ereignis therefore also removes its actions, their history and reports, and its
            // parameters.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignis", b =>
                {
                    b.Property<int>("EreignisId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisId"), 1L, 1);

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

            // Holds a scheduled action for an Ereignis, bound to one Gruppe and one Mandant; all
            // three keys are required and cascade. Scheduling lives in the non-null NextExecution
            // and the nullable LastExecution, LastExecutionErrorTime, LastWarning and NextWarning.
            // ExecutionPeriodInMin and WarningPeriodInMin are non-null ints, and InExecution is a
            // non-null bit.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
                    b.Property<int>("EreignisaktionId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisaktionId"), 1L, 1);

                    b.Property<string>("Aktionsname")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("Aktiv")
                        .HasColumnType("bit");

                    // DaysOfWeek and Emails are free nvarchar(max) strings. Any list format inside
                    // them is defined only by the code that reads and writes them, not by the
                    // schema.
                    b.Property<string>("DaysOfWeek")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Emails")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("EreignisId")
                        .HasColumnType("int");

                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("int");

                    // ForceExecution is bool?, stored as a nullable bit, so a reader has to handle
                    // null as a third state besides false and true.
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

                    // WindowOfDayStart and WindowOfDayEnd are TimeSpan values stored in SQL time
                    // columns, which hold only a time of day from 00:00 up to just under 24:00. A
                    // negative TimeSpan, or one of 24 hours or more, cannot be saved.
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

            // Holds aggregated counts for one Ereignisaktion over the period from ZeitVon to
            // ZeitBis. Its key is named Id and its foreign key EreignisaktionRefId. AnzahlAktionen
            // and AnzahlAktionenNOK are non-null ints, and the schema does not require the second
            // to stay at or below the first.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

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

            // Records the result of an Ereignisaktion: Timestamp is non-null, Fehlerstatus is
            // optional, and EreignisergebnisInJson holds the result as JSON text. The database
            // stores that column as plain nvarchar(max) and does not check that it is valid JSON.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignishistorieId"), 1L, 1);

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

            // Describes a parameter that an Ereignis accepts. Beschreibung and KurzeBeschreibung
            // are required, while Parametername, Parametertyp and Parameterdefault are nullable
            // strings.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    b.Property<int>("EreignisparameterId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisparameterId"), 1L, 1);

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

            // Defines a named group with a required Gruppentyp string. Four tables reference it:
            // KartenterminalGruppe, KonnektorGruppe and Ereignisaktion with required, cascading
            // keys, and Konfiguration with an optional key that does not cascade.
            modelBuilder.Entity("TerminalManagementsystem.Models.Gruppe", b =>
                {
                    b.Property<int>("GruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("GruppeId"), 1L, 1);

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

            // Holds a managed card terminal that belongs to one Mandant through a required,
            // cascading key. BoardingId is a plain int column here, with no relationship and no
            // index in this model. The database therefore neither checks it against Boarding nor
            // removes terminals when a Boarding row goes. IpAdresse, MacAdresse and SICCTName are
            // required, and Erreichbar and NichtErreichbar are non-null ints, with
            // ErreichbarkeitStartzeit beside them.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    b.Property<int>("KartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KartenterminalId"), 1L, 1);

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

            // Join table between Gruppe and Kartenterminal. Both keys are required and cascade, so
            // a membership row disappears when either side is deleted.
            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    b.Property<int>("KartenterminalGruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KartenterminalGruppeId"), 1L, 1);

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    b.Property<int>("KartenterminalId")
                        .HasColumnType("int");

                    b.HasKey("KartenterminalGruppeId");

                    // A separate index on KartenterminalId is needed because the composite index
                    // below starts with GruppeId. That index serves lookups by group but not by
                    // terminal alone, and for the same reason GruppeId needs no index of its own.
                    b.HasIndex("KartenterminalId");

                    // The unique composite index lets a terminal join a group at most once. With a
                    // row for GruppeId 5 and KartenterminalId 7 in place, a second insert of the
                    // pair 5 and 7 fails with a duplicate-key error, while 5 and 8, or 6 and 7,
                    // are accepted.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe", (string)null);
                });

            // Holds a named mark set on a card terminal. Benutzer is a required string, not a
            // foreign key, while KartenterminalId is a required, cascading foreign key. The key
            // keeps the name CardterminalMarkId as it stands.
            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalMark", b =>
                {
                    b.Property<int>("CardterminalMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("CardterminalMarkId"), 1L, 1);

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

            // Holds history entries for a card terminal, deleted with it by cascade. Benutzer is
            // required text, Aktion is optional and DatumZeit is non-null. The key is named
            // KThistorieId.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    b.Property<int>("KThistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KThistorieId"), 1L, 1);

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

            // Describes a script job: Scriptname and ScriptRequest are required, alongside
            // InExecution and the nullable LastExecution and NextExecution. GruppeId is optional
            // and does not cascade. A Gruppe that Konfiguration rows still point at cannot be
            // deleted in the database, unless EF Core has those rows loaded and clears their keys
            // first.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationId"), 1L, 1);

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

            // Holds the outcome of running one Konfiguration on one Kartenterminal. StartExecution
            // and EndExecution are non-null, and ScriptResponse is required text. Both foreign
            // keys are required and cascade, so a report goes away with either its terminal or its
            // configuration.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    b.Property<int>("KonfigurationReportId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationReportId"), 1L, 1);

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

            // Join table between Gruppe and Konnektor, built like KartenterminalGruppe. A unique
            // index on the pair GruppeId and KonnektorId keeps each Konnektor in a group only
            // once. The extra index on KonnektorId serves lookups and cascades from the Konnektor
            // side.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorGruppe", b =>
                {
                    b.Property<int>("KonnektorGruppeId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorGruppeId"), 1L, 1);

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

            // Holds named marks on a Konnektor. Benutzer and MarkName are required strings, and
            // the cascading KonnektorId removes the marks with their Konnektor.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorMark", b =>
                {
                    b.Property<int>("KonnektorMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorMarkId"), 1L, 1);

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

            // Holds a tenant record; Mandantenname is required and limited to 32 characters.
            // ParentMandantId is a non-null int with no relationship in this model, so the
            // database does not check it against existing Mandant rows. Kartenterminal, Subnet,
            // Benutzer and Ereignisaktion reference Mandant with cascading keys. Deleting one
            // Mandant therefore removes all four kinds of rows and everything that cascades from
            // them.
            modelBuilder.Entity("TerminalManagementsystem.Models.Mandant", b =>
                {
                    b.Property<int>("MandantId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MandantId"), 1L, 1);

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

                    // Seeds tenant -1, the one the seeded user refers to. Its ParentMandantId is
                    // 0, a value no identity-assigned Mandant key takes, since those keys count up
                    // from 1.
                    b.HasData(
                        new
                        {
                            MandantId = -1,
                            Kontakt = "info@muster.example",
                            Kundenname = "Muster",
                            Mandantenname = "Muster",
                            ParentMandantId = 0
                        });
                });

            // Stores column visibility per user and page. Benutzer, SeitenName and
            // Spaltenbezeichnung are required strings, and Sichtbar is a non-null bit. No unique
            // index spans user, page and column, so the database accepts several rows for the same
            // combination. The key keeps the name PageColumnOrderId as it stands.
            modelBuilder.Entity("TerminalManagementsystem.Models.PageColumnVisibility", b =>
                {
                    b.Property<int>("PageColumnOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("PageColumnOrderId"), 1L, 1);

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

            // Holds named settings stored as text. Parametername, Parameterwert and
            // Parameterbeschreibung are required, ParameterDefault is optional, and
            // ParentParameterId is a nullable int with no configured relationship. Parametername
            // has no unique index, so the database does not prevent a second row with the same
            // name.
            modelBuilder.Entity("TerminalManagementsystem.Models.Parameter", b =>
                {
                    b.Property<int>("ParameterId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ParameterId"), 1L, 1);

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

                    // Seeds the two parameters: -1 BackupSettings and -2 BackupMinimumVersion, the
                    // same rows Up inserts. ParentParameterId is omitted, which leaves it null
                    // just as Up writes it. Every field must equal the value in Up for this model
                    // to describe the database.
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

            // Links one Boarding entry to one Konnektor with TCP and UDP endpoints. tcpIp and
            // udpIp are required strings. tcpPort and udpPort are plain int columns, so the schema
            // accepts numbers outside the 0 to 65535 port range. Both foreign keys are required
            // and cascade, and the rows in ProxyKartenterminalLog cascade from this table in turn.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    b.Property<int>("ProxyKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ProxyKartenterminalId"), 1L, 1);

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

            // Holds log lines of a ProxyKartenterminal. Each has required Severity and Log text
            // and a non-null Timestamp.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminalLog", b =>
                {
                    b.Property<int>("ProxyKartenterminalLogId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ProxyKartenterminalLogId"), 1L, 1);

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

                    // Three indexes cover this table: one on the foreign key, one on Timestamp
                    // alone for searches across all proxies, and the composite one below.
                    b.HasIndex("ProxyKartenterminalId");

                    b.HasIndex("Timestamp");

                    // IsDescending(false, true) keeps ProxyKartenterminalId ascending and
                    // Timestamp descending, so within one proxy the newest entries come first in
                    // the index. Reading the latest 50 entries of proxy 3, for example, becomes a
                    // range seek on proxy 3 that stops after 50 rows.
                    b.HasIndex("ProxyKartenterminalId", "Timestamp")
                        .IsDescending(false, true);

                    b.ToTable("ProxyKartenterminalLog", (string)null);
                });

            // Defines roles, each with a required name of at most 64 characters. Benutzer and
            // RollenBerechtigung reference roles with cascading keys.
            modelBuilder.Entity("TerminalManagementsystem.Models.Rolle", b =>
                {
                    b.Property<int>("RolleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RolleId"), 1L, 1);

                    b.Property<string>("Rollenname")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    b.HasKey("RolleId");

                    b.ToTable("Rolle", (string)null);

                    // Seeds four roles, -1 to -4. The seeded user and every seeded
                    // RollenBerechtigung row use role -1, named Administrator. Roles -2 to -4
                    // start with no seeded permissions.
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

            // Join table that grants a Berechtigung to a Rolle. Both keys are required and
            // cascade, and each has its own non-unique index. Unlike KartenterminalGruppe, no
            // unique index covers the pair, so the database does not stop the same grant from
            // being stored twice.
            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    b.Property<int>("RollenBerechtigungId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RollenBerechtigungId"), 1L, 1);

                    b.Property<int>("BerechtigungId")
                        .HasColumnType("int");

                    b.Property<int>("RolleId")
                        .HasColumnType("int");

                    b.HasKey("RollenBerechtigungId");

                    b.HasIndex("BerechtigungId");

                    b.HasIndex("RolleId");

                    b.ToTable("RollenBerechtigung", (string)null);

                    // Seeds 34 grants, one for each seeded permission, all to role -1. Each
                    // RollenBerechtigungId equals its BerechtigungId, so the grant of permission
                    // -115 (Read on Boarding) has key -115. Only -1 to -4 are written by Up.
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

            // Holds a network range of a Mandant, given by a required CIDR string, with optional
            // OwnIpAddress and StandardAdminPin. MandantId is required and cascades, and Boarding
            // and BoardingStatistik cascade from Subnet in turn.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SubnetId"), 1L, 1);

                    // Active has a database default of true and is marked ValueGeneratedOnAdd. EF
                    // Core therefore leaves the column out of the INSERT while the property holds
                    // the CLR default, false. A new subnet with Active at false, whether left
                    // unset or set on purpose, is stored as true. Storing false through this
                    // property takes an update after the insert.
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

            // From here on, each entity is opened a second time to add its foreign keys. Every
            // relationship is HasOne with WithMany and no navigation back on the principal, so
            // only the dependent side holds the link. This Konnektor reference is optional and has
            // no OnDelete, so EF Core's default for optional relationships applies. The database
            // does not cascade, and a WireguardConfiguration still referenced by a Konnektor
            // cannot be deleted until that key is cleared.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId");

                    // Navigation marks the reference named in HasOne as this relationship's
                    // navigation property. Each relationship below ends with the same call for
                    // each of its navigations.
                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    // Required and cascading: the foreign key column is NOT NULL, and the database
                    // deletes a Konnektor's info rows together with the Konnektor.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    // The same required cascade from Konnektor, so a Konnektor's operating-status
                    // entries are removed along with it.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    // Client connections also cascade from their Konnektor, so the credentials
                    // stored in these rows are deleted along with it.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    // Cards depend on a KonnektorKontext, not directly on Konnektor. The cascade
                    // runs in two steps: deleting a Konnektor removes its Kontext rows, and those
                    // take their cards with them.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    // Terminals also depend on a KonnektorKontext, and
                    // KonnektorKartenterminalProduktInfo and KonnektorWorkplace form the deepest
                    // level below them. For example, deleting a Konnektor with 2 Kontext rows,
                    // each holding 3 terminals with one ProduktInfo and one Workplace row apiece,
                    // removes 2 + 6 + 6 + 6 = 20 dependent rows, plus any cards.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    // Product info rows cascade from their KonnektorKartenterminal, so they go
                    // whenever the terminal or anything above it is deleted.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    // KonnektorKontext is the hinge of the Konnektor tree: its required, cascading
                    // key to Konnektor carries every KonnektorKarte and KonnektorKartenterminal
                    // deletion beneath it.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    // Product data cascades from its Konnektor with a required key, so every row
                    // must name an existing Konnektor.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    // Service info rows cascade from their Konnektor and pass the deletion on to
                    // KonnektorServiceVersion.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    // Service versions cascade from their service info, which in turn cascades
                    // from Konnektor.
                    b.HasOne("TMS.Konnektor.Models.KonnektorServiceInfo", "KonnektorServiceInfo")
                        .WithMany()
                        .HasForeignKey("KonnektorServiceInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorServiceInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    // Workplace rows cascade from their KonnektorKartenterminal, at the bottom of
                    // the Konnektor, KonnektorKontext, terminal chain.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    // Required and cascading, unlike Konnektor's optional reference to the same
                    // WireguardConfiguration: deleting a configuration removes its
                    // WireGuardKartenterminal rows. A Konnektor still pointing at the
                    // configuration blocks that delete. So does a Boarding row still pointing at
                    // one of the terminal rows.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    // Terminal info rows cascade from their Kartenterminal, which itself cascades
                    // from Mandant.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    // Benutzer has two required, cascading parents, so deleting either the Mandant
                    // or the Rolle of a user deletes the user. For the seed data, deleting role -1
                    // would take the seeded account -1 and all 34 seeded grants with it.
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
                    // History rows cascade from their user, so they survive only as long as the
                    // account does.
                    b.HasOne("TerminalManagementsystem.Models.Benutzer", "Benutzer")
                        .WithMany()
                        .HasForeignKey("BenutzerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Benutzer");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    // Boarding rows cascade from their Subnet, which in turn cascades from
                    // Mandant. A Mandant delete therefore reaches Boarding, and from there
                    // ProxyKartenterminal and its log rows.
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional and without OnDelete: the nullable WireguardKartenterminalId may
                    // stay null, and the database cannot remove a referenced
                    // WireGuardKartenterminal while a Boarding row points at it.
                    b.HasOne("TMS.Konnektor.Models.WireGuardKartenterminal", "WireGuardKartenterminal")
                        .WithMany()
                        .HasForeignKey("WireguardKartenterminalId");

                    b.Navigation("Subnet");

                    b.Navigation("WireGuardKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.BoardingStatistik", b =>
                {
                    // Statistics rows cascade from their Subnet, just like the Boarding rows of
                    // the same scan.
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subnet");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
                    // Ereignisaktion has three required, cascading parents: Ereignis, Gruppe and
                    // Mandant. Removing any one of them removes the action together with its
                    // Ereignishistorie and Ereignisgesamtbericht rows.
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
                    // Report rows cascade from their Ereignisaktion through the
                    // EreignisaktionRefId column.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionRefId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    // History rows cascade from their Ereignisaktion, so each execution record
                    // disappears with its action.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    // Parameter descriptions cascade from their Ereignis with a required key.
                    b.HasOne("TerminalManagementsystem.Models.Ereignis", "Ereignis")
                        .WithMany()
                        .HasForeignKey("EreignisId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignis");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    // Kartenterminal is tied to a Mandant with a required cascade, and five tables
                    // cascade from it: AdditionalInfo, KartenterminalGruppe, KartenterminalMark,
                    // Kartenterminalhistorie and KonfigurationReport.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    // Membership rows have two cascading parents, so a group delete and a terminal
                    // delete each clear the memberships they take part in.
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
                    // Optional and without OnDelete, like the other nullable foreign keys in this
                    // model. A Konfiguration may have no Gruppe, and the Gruppe it names cannot be
                    // deleted in the database while the reference remains.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    // Reports have two required, cascading parents: the terminal a script ran on
                    // and the configuration that ran.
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
                    // KonnektorGruppe has two cascading parents: a Gruppe from the
                    // TerminalManagementsystem tables and a Konnektor from the TMS.Konnektor
                    // tables.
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
                    // Marks cascade from their Konnektor with a required key.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Konnektor");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    // ProxyKartenterminal has two cascading parents from different trees: a
                    // Boarding, reached from Mandant through Subnet, and a Konnektor. Deleting
                    // either removes the proxy and, through the next relationship, its log rows.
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
                    // Log rows cascade from their proxy with a required key, so no log line
                    // outlives its ProxyKartenterminal.
                    b.HasOne("TerminalManagementsystem.Models.ProxyKartenterminal", "ProxyKartenterminal")
                        .WithMany()
                        .HasForeignKey("ProxyKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProxyKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    // Grants cascade from both sides, so removing a permission or a role removes
                    // its grant rows. Down deletes the four Backup grants itself before their
                    // permissions, so the cascade only comes into play for other grants of those
                    // permissions.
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
                    // Subnet's required cascade from Mandant is the top of the chain Mandant,
                    // Subnet, Boarding, ProxyKartenterminal, ProxyKartenterminalLog. A single
                    // Mandant delete can therefore reach five tables along this path alone.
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
