/*
 * Adds a required Active flag to the Subnet table of the SQL Server schema and records the whole
 * model the database should match once that column exists. EF Core's migrator runs Up when
 * applying this step and Down when reverting it. Up creates the column with a default of true, so
 * rows already in Subnet come out active. Down removes the column and with it every stored flag.
 * BuildTargetModel rebuilds each table, key, index and foreign key of the context by string entity
 * names, so the description does not depend on the current model classes. Its Subnet block pairs
 * the new column with a matching store default.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerTMSContext))]
    [Migration("20261016082243_AddSubnetActive")]
    public class AddSubnetActive : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so SQL Server needs the default to fill rows that already
            // exist. With defaultValue true, a table holding 40 subnets before the step holds 40
            // rows with Active = 1 afterwards. Without the default the ALTER would fail on a
            // non-empty table. The name, table and type here must stay in step with the Subnet
            // block in BuildTargetModel, or the next scaffolded migration will try to reconcile
            // the difference.
            migrationBuilder.AddColumn<bool>(
                name: "Active",
                table: "Subnet",
                type: "bit",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting drops the column outright, so any subnet set inactive loses that state.
            // Applying Up again brings every row back as active through the default. The name and
            // table must match those used in Up exactly, or the drop targets a column that does
            // not exist.
            migrationBuilder.DropColumn(
                name: "Active",
                table: "Subnet");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // These annotations belong to the recorded model, not to the database.
            // MaxIdentifierLength 128 is the SQL Server limit on names, and EF uses it when it
            // derives or shortens names for keys, indexes and constraints it generates.
            modelBuilder.HasAnnotation("ProductVersion", "9.0.8").HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets the model-wide default for generated integer keys to SQL Server IDENTITY with
            // seed 1 and increment 1. The first inserted row of a table gets 1, the next 2, and so
            // on. Each key below repeats the same seed and step for its own column.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);

            // Entities are named by string, not by CLR type, so this model stays valid even if the
            // class is later renamed or moved. The name must still equal the full type name EF
            // sees in the live model. Otherwise the next diff treats it as one table dropped and
            // another created.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    // ValueGeneratedOnAdd together with the identity call below tells EF not to
                    // send a key value on insert. It reads back the number SQL Server assigns.
                    // Setting this property by hand before an insert would conflict with the
                    // IDENTITY column.
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // Marks this key column as IDENTITY(1,1). Every entity block below repeats
                    // this pattern for its own int key.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KarteGesammeltId"), 1L, 1);

                    // String properties without IsRequired map to nullable nvarchar(max). Version
                    // fields such as this one may be left empty in a row.
                    b.Property<string>("ATRVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("COSVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired makes the column NOT NULL. An insert that leaves CardType null
                    // fails at SaveChanges, either in EF validation or with a database constraint
                    // error.
                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // A non-nullable DateTime maps to a NOT NULL datetime2 column. A row therefore
                    // always carries a value, and an unset property is stored as DateTime.MinValue
                    // rather than NULL.
                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("datetime2");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("nvarchar(max)");

                    // ICCSN is required in this table but optional in the KonnektorKarte table
                    // further down. Code that copies rows between the two tables must supply a
                    // value when it writes here.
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

                    // The primary key is named KarteGesammeltId, not after the table, so queries
                    // and joins must use that column name.
                    b.HasKey("KarteGesammeltId");

                    // Entity and table share one name. Changing the table name here without a
                    // migration would make the model and the database disagree.
                    b.ToTable("KarteVerwaltet");
                });

            // Konnektor is the principal for most TMS.Konnektor tables in this model. Its
            // relationships further down use cascade delete, so removing one Konnektor row also
            // removes its dependent rows in those tables.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.Property<int>("KonnektorId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorId"), 1L, 1);

                    // Benutzer here is a plain optional string column, not a foreign key to the
                    // Benutzer table. The database links nothing through it.
                    b.Property<string>("Benutzer")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Beschreibung")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // bool maps to a NOT NULL bit. When a Konnektor row is inserted without this
                    // flag being set, it is stored as false.
                    b.Property<bool>("ClientAutMandatory")
                        .HasColumnType("bit");

                    b.Property<string>("ClientAutModus")
                        .HasColumnType("nvarchar(max)");

                    // HttpSDS, IPAddress, Konnektorname and Bezeichnung are the four required
                    // strings of a Konnektor. An insert fails if any of them is null.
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

                    // Each status flag (LAN, SIS, TI) has its own non-nullable timestamp column
                    // after it. Both halves of a pair exist on every row, even before any status
                    // has been recorded.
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

                    // Konnektor has no foreign keys of its own. It only appears as the principal
                    // in the relationship section below.
                    b.HasKey("KonnektorId");

                    b.ToTable("Konnektor");
                });

            // Key values come from this table's own identity. ZusatzinfoId numbers here are
            // independent of the same-named key in the AdditionalInfo table further down.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"), 1L, 1);

                    // KonnektorId is the foreign key to Konnektor. It is declared here as a plain
                    // int, and the relationship pass below turns it into a required cascading
                    // link.
                    b.Property<int>("KonnektorId")
                        .HasColumnType("int");

                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("ZusatzinfoId");

                    // EF creates an index for each foreign-key column, so lookups of all rows for
                    // one Konnektor and the cascade delete do not scan the table.
                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo");
                });

            // Each row records one operating-status entry for a Konnektor. All its text columns
            // are required, so a status cannot be saved without description, condition, type and
            // severity.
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

                    // ValidFrom is non-nullable, so each status entry carries a concrete start
                    // time.
                    b.Property<DateTime>("ValidFrom")
                        .HasColumnType("datetime2");

                    b.HasKey("KonnektorBetriebsstatusId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorBetriebsstatus");
                });

            // One row per client-system connection of a Konnektor. Only ClientSystemId is
            // required; certificate, user and password columns may be null.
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

                    b.ToTable("KonnektorClientConnection");
                });

            // Cards belong to a KonnektorKontext, not directly to a Konnektor. Deleting a
            // Konnektor removes its Kontext rows, and through them these card rows.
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

                    // CardHandle, CardType, CtId and SlotId are the four required strings. Every
                    // other card attribute is optional here.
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

                    // GetCardTimeStamp is the only nullable timestamp of this entity, so a card
                    // row can exist without it. GetPinStatusTimestamp and InsertTime always need a
                    // value.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("GetPinStatusTimestamp")
                        .HasColumnType("datetime2");

                    // Unlike KarteVerwaltet above, ICCSN may be NULL here.
                    b.Property<string>("ICCSN")
                        .HasColumnType("nvarchar(max)");

                    b.Property<DateTime>("InsertTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("KVNR")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("KeyInfoVersion")
                        .HasColumnType("nvarchar(max)");

                    // The foreign key targets KonnektorKontext. The index and the required cascade
                    // link are set up further down in this method.
                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("int");

                    b.Property<string>("LoggingVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("ObjectSystemVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PinStatus")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKarteId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte");
                });

            // Terminals are also scoped to a KonnektorKontext, not to the Konnektor directly.
            // Product info and workplaces below depend on this table in turn.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    b.Property<int>("KonnektorKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalId"), 1L, 1);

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

                    // IS_PHYSICAL is a NOT NULL bit, so a terminal row is stored with either 1 or
                    // 0 and never with NULL.
                    b.Property<bool>("IS_PHYSICAL")
                        .HasColumnType("bit");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("int");

                    b.Property<string>("MACAddress")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Slots is a single required string column. Any structure inside it is not
                    // visible to the database.
                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal");
                });

            // Every descriptive column here is optional. KonnektorProduktInfo further down
            // requires the same columns, so the two tables accept different rows.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"), 1L, 1);

                    b.Property<DateTime>("InformationDate")
                        .HasColumnType("datetime2");

                    // KonnektorKartenterminalId links to the terminal, and the cascade below
                    // removes product info when its terminal goes.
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

                    b.ToTable("KonnektorKartenterminalProduktInfo");
                });

            // A Kontext row ties a Konnektor to mandant, client-system and workplace identifiers.
            // The three external identifiers are required and their internal counterparts are
            // optional.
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

                    // The foreign key to Konnektor. It makes Kontext the middle step of the
                    // cascade chain from Konnektor down to cards and terminals.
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

                    b.ToTable("KonnektorKontext");
                });

            // All product columns are required here. Saving a Konnektor product row with any of
            // them null fails.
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

                    b.ToTable("KonnektorProduktInfo");
                });

            // Each service info belongs to one Konnektor and is itself the principal for
            // KonnektorServiceVersion rows.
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

                    b.ToTable("KonnektorServiceInfo");
                });

            // One row per service version. Deleting its service info cascades to these rows.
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

                    b.ToTable("KonnektorServiceVersion");
                });

            // Links a workplace identifier to a KonnektorKartenterminal. WorkplaceId is a required
            // string, not a foreign key.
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

                    b.ToTable("KonnektorWorkplace");
                });

            // The same column layout as KonnektorAdditionalInfo, but tied to Kartenterminal
            // through KartenterminalId, in a separate table.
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

                    b.ToTable("AdditionalInfo");
                });

            // Each Benutzer requires a Mandant and a Rolle, and both links cascade. Deleting
            // either principal deletes the user and, through Benutzerhistorie, its history.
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

                    // HasMaxLength(32) together with nvarchar(32) limits the stored value to 32
                    // characters. A longer name is rejected by SQL Server with a truncation error.
                    b.Property<string>("Benutzername")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("nvarchar(32)");

                    b.Property<string>("EMail")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("FirstLogin")
                        .HasColumnType("bit");

                    b.Property<DateTime>("Gueltigkeit")
                        .HasColumnType("datetime2");

                    // The column holds at most 64 characters. A longer value fails on insert or
                    // update.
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

                    b.HasKey("BenutzerId");

                    // Two separate indexes, one for each foreign key (MandantId, RolleId),
                    // following the one-index-per-foreign-key convention.
                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer");
                });

            // One entry per recorded user action. Fehler may be null and Aktion may not.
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

                    b.ToTable("Benutzerhistorie");
                });

            // Berechtigung has no foreign keys. Roles reach it through the RollenBerechtigung join
            // table.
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

                    b.ToTable("Berechtigung");
                });

            // A Boarding row describes a device found in a Subnet. Deleting the Subnet, or its
            // Mandant, cascades to these rows.
            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.Property<int>("BoardingId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingId"), 1L, 1);

                    b.Property<string>("ActiveInterface")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("AlreadyImported")
                        .HasColumnType("bit");

                    b.Property<string>("Benutzer")
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("BoardedByUdp")
                        .HasColumnType("bit");

                    // The four first-seen and first-lost timestamps are non-nullable, so each row
                    // stores a value in all of them from the first insert.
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

                    // Konnektor here is a free text column, not a foreign key to the Konnektor
                    // table.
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

                    // SubnetId is the required foreign key. The relationship pass below makes it
                    // cascade from Subnet.
                    b.Property<int>("SubnetId")
                        .HasColumnType("int");

                    b.Property<string>("Version")
                        .HasColumnType("nvarchar(max)");

                    // The lower-case property name is used exactly as given for the column name.
                    b.Property<bool>("licensed")
                        .HasColumnType("bit");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.ToTable("Boarding");
                });

            // Counters and duration for one run, tied to a Subnet. All counters are non-nullable
            // ints, so an unset counter is stored as 0.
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

                    b.ToTable("BoardingStatistik");
                });

            // DashboardOrder refers to a user only by the Benutzer string. No foreign key exists,
            // so deleting a Benutzer leaves these rows in place.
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

                    b.ToTable("DashboardOrder");
                });

            // Ereignis is a principal for Ereignisaktion and Ereignisparameter. Both relationships
            // cascade on delete.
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

                    b.ToTable("Ereignis");
                });

            // Each action needs an Ereignis, a Gruppe and a Mandant. Deleting any one of them
            // deletes the action, and through it its history and report rows.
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

                    b.Property<string>("DaysOfWeek")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Emails")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("EreignisId")
                        .HasColumnType("int");

                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("int");

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    b.Property<bool>("InExecution")
                        .HasColumnType("bit");

                    // The nullable run and warning columns can be NULL before the first execution
                    // or warning. NextExecution is not nullable and must hold a value from the
                    // start.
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

                    // TimeSpan maps to SQL Server time, so the window holds a time of day without
                    // a date. A value of 24 hours or more does not fit the time type.
                    b.Property<TimeSpan>("WindowOfDayEnd")
                        .HasColumnType("time");

                    b.Property<TimeSpan>("WindowOfDayStart")
                        .HasColumnType("time");

                    // Three single-column indexes, one for each foreign key.
                    b.HasKey("EreignisaktionId");

                    b.HasIndex("EreignisId");

                    b.HasIndex("GruppeId");

                    b.HasIndex("MandantId");

                    b.ToTable("Ereignisaktion");
                });

            // The key is just Id, and the foreign key EreignisaktionRefId does not follow the
            // type-name-plus-Id pattern. That is why the relationship below names it explicitly.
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

                    // ZeitVon and ZeitBis bound the period a report row covers. Both are required.
                    b.Property<DateTime>("ZeitBis")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("ZeitVon")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EreignisaktionRefId");

                    b.ToTable("Ereignisgesamtbericht");
                });

            // History rows per Ereignisaktion. The result is kept as text in
            // EreignisergebnisInJson, so the database stores it without checking its structure.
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

                    b.ToTable("Ereignishistorie");
                });

            // Parameter definitions per Ereignis. Only the two descriptions are required; name,
            // type and default may be null.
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

                    b.ToTable("Ereignisparameter");
                });

            // Gruppe is a principal for Ereignisaktion, KartenterminalGruppe and KonnektorGruppe
            // (all cascading) and for Konfiguration (optional).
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

                    b.ToTable("Gruppe");
                });

            // Kartenterminal belongs to a Mandant and is the principal for additional info, marks,
            // history, group membership and configuration reports. All of those cascade on its
            // deletion.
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

                    // BoardingId is stored as a required int, but no relationship or index is
                    // declared for it. The database does not check that a matching Boarding row
                    // exists.
                    b.Property<int>("BoardingId")
                        .HasColumnType("int");

                    // Erreichbar and NichtErreichbar are ints, not bits, so they hold numbers
                    // rather than flags.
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

                    // Only MandantId is indexed, since it is this entity's only declared foreign
                    // key.
                    b.HasIndex("MandantId");

                    b.ToTable("Kartenterminal");
                });

            // Join table between Gruppe and Kartenterminal with its own identity key. Each side
            // cascades, so membership rows go when either the group or the terminal goes.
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

                    // The composite index below starts with GruppeId and already covers lookups by
                    // group. Lookups and cascades by KartenterminalId alone need this extra index.
                    b.HasIndex("KartenterminalId");

                    // The unique index allows each group-terminal pair once. Adding terminal 7 to
                    // group 3 a second time fails at SaveChanges with a duplicate-key error.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe");
                });

            // Per-user marks on a terminal. Benutzer is a required string rather than a foreign
            // key; KartenterminalId is the only link.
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

                    b.ToTable("KartenterminalMark");
                });

            // Terminal history. Here Aktion may be null and Benutzer may not, the reverse of
            // Benutzerhistorie.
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

                    b.ToTable("Kartenterminalhistorie");
                });

            // A script job that may target a Gruppe. GruppeId is nullable, so a Konfiguration can
            // exist without any group.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationId"), 1L, 1);

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Nullable foreign key. The relationship below is optional and declares no
                    // cascade, so a job is not deleted along with its group.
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

                    b.ToTable("Konfiguration");
                });

            // One report row per terminal and Konfiguration run. Deleting either the terminal or
            // the configuration deletes the report.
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

                    b.ToTable("KonfigurationReport");
                });

            // Join table between Gruppe and Konnektor, built the same way as KartenterminalGruppe:
            // an identity key, a unique (GruppeId, KonnektorId) pair and an extra index on
            // KonnektorId.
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

                    b.ToTable("KonnektorGruppe");
                });

            // Per-user marks on a Konnektor, tied to it by KonnektorId and removed with it.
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

                    b.ToTable("KonnektorMark");
                });

            // Mandant is at the top of most cascade chains here. Deleting one removes its users,
            // terminals, subnets and event actions, and with those their dependent rows.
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

                    // ParentMandantId is a required int with no relationship declared, so the
                    // database neither links it to another Mandant nor cascades through it.
                    b.Property<int>("ParentMandantId")
                        .HasColumnType("int");

                    b.HasKey("MandantId");

                    b.ToTable("Mandant");
                });

            // Column visibility per user and page, keyed by PageColumnOrderId. The user is
            // referenced only by name.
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

                    b.ToTable("PageColumnVisibility");
                });

            // Parameters form an optional parent chain through ParentParameterId. No foreign key
            // is declared for it, so the reference is not enforced.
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

                    b.ToTable("Parameter");
                });

            // Rollenname is limited to 64 characters.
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

                    b.ToTable("Rolle");
                });

            // Join table between Rolle and Berechtigung. Unlike the group join tables, it has no
            // unique pair index, so the same pair can be stored more than once.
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

                    b.ToTable("RollenBerechtigung");
                });

            // Subnet belongs to a Mandant and is the principal for Boarding and BoardingStatistik.
            // Its new Active column is described here.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SubnetId"), 1L, 1);

                    // Matches the default set in Up. With ValueGeneratedOnAdd and a default of
                    // true on a bool, EF leaves the column out of the INSERT when the property
                    // still holds false, the CLR default. A new subnet created with Active = false
                    // is therefore stored as true. Setting it to false takes a later update.
                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(true);

                    // CIDR is the only required text column of Subnet.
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

                    // The index serves the required, cascading MandantId foreign key declared
                    // below.
                    b.HasIndex("MandantId");

                    b.ToTable("Subnet");
                });

            // This second pass adds relationships to entities already declared above. EF merges
            // calls made under the same entity name into one entity type. Each required link here
            // cascades, so deleting a Konnektor removes its additional info rows.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    // WithMany() without an argument means the principal has no collection
                    // navigation. Only the dependent can walk to its Konnektor.
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Registers the reference navigation named in HasOne, so the dependent's
                    // Konnektor property maps to this relationship.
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
                    // Cards cascade from KonnektorKontext, which in turn cascades from Konnektor.
                    // Removing one Konnektor therefore removes its contexts and their cards in one
                    // delete.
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
                    // This link is the middle of the Konnektor → Kontext → card and terminal
                    // chain.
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
                    // Versions cascade from their service info, which cascades from Konnektor.
                    // That gives a two-step chain from Konnektor down to versions.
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
                    // Two required cascading links from Benutzer, one to Mandant and one to Rolle.
                    // Deleting a role therefore deletes every user holding it.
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
                    // Boarding rows depend on their Subnet. Together with the Subnet-to-Mandant
                    // link at the end, a Mandant delete reaches Boarding through Subnet.
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Subnet");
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
                    // Ereignisaktion has three required cascading parents, so deleting any one of
                    // Ereignis, Gruppe or Mandant removes the action and its report and history
                    // rows.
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
                    // The explicit foreign key name is needed because EreignisaktionRefId does not
                    // follow the naming convention EF would use on its own.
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
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    // The join row is deleted when either its group or its terminal is deleted.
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
                    // No IsRequired and no OnDelete, so the relationship is optional and uses EF's
                    // default delete behavior for optional links instead of a database cascade.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Reports depend on both a terminal and a Konfiguration, and are removed with
                    // either.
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

                    // A TerminalManagementsystem entity points at a TMS.Konnektor entity. Both
                    // sides live in this one model and database.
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

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    // Role permissions are removed when either the permission or the role is
                    // deleted.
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
                    // Subnets cascade from Mandant. With Boarding and BoardingStatistik cascading
                    // from Subnet, deleting one Mandant removes its subnets and all boarding data
                    // under them.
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
