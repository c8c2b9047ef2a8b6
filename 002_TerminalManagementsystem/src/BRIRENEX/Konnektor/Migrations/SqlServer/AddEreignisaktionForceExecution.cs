/*
 * Adds a nullable bit column ForceExecution to the Ereignisaktion table on SQL Server, and removes
 * it again when the migration is reverted. EF Core runs Up when the database is migrated forward
 * past this migration and Down when it is rolled back below it, keeping track of the migration id
 * in its history table. BuildTargetModel describes the whole entity model as it stands once Up has
 * run: every table, column type, nullability, key, index and foreign key of the SQL Server
 * context. It declares each entity first with its columns, key and indexes, then opens the
 * entities again by name to attach their relationships. Only Up and Down issue SQL, so editing the
 * model description alone changes no table.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerTMSContext))]
    [Migration("20261016082302_AddEreignisaktionForceExecution")]
    public class AddEreignisaktionForceExecution : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is added as a nullable bit with no default, so SQL Server can add it to a
            // filled Ereignisaktion table without rewriting existing rows; each of them reads NULL
            // until something writes to it. The target model below maps it as bool?, so NULL,
            // false and true stay three distinct stored states rather than NULL turning into
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "ForceExecution",
                table: "Ereignisaktion",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up by dropping ForceExecution together with every value stored in it. Running
            // Up again afterwards recreates the column with NULL in each row, so migrating forward
            // cannot restore earlier values. Table and column name must match those used in Up
            // exactly, or the drop fails.
            migrationBuilder.DropColumn(
                name: "ForceExecution",
                table: "Ereignisaktion");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Both annotations describe the model, not the data. ProductVersion records the EF
            // Core release the model was built with. MaxIdentifierLength 128 is SQL Server's limit
            // on identifier length, and EF Core applies it whenever it has to shorten names it
            // derives for keys, indexes and foreign keys.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes IDENTITY the model-wide value strategy for integer keys; each entity below
            // also marks its own key column with UseIdentityColumn, and the two settings agree.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Entities are named by their full CLR type names as strings, so this method builds
            // the model without referring to the model classes themselves. KarteVerwaltet's key
            // column is KarteGesammeltId, which does not follow the entity's name, and the entity
            // has no foreign keys or indexes besides its key.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    // ValueGeneratedOnAdd together with the identity setting below means SQL
                    // Server assigns the key on insert and EF Core reads it back after
                    // SaveChanges. A new entity whose key is still 0 gets the next identity value;
                    // inserting an explicit nonzero key fails unless IDENTITY_INSERT is on for the
                    // table.
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // Without arguments UseIdentityColumn keeps SQL Server's default seed and
                    // increment of 1, so the first row gets 1, the next 2, and so on. Values used
                    // up by failed or rolled-back inserts are not handed out again, so gaps in the
                    // key sequence are normal.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KarteGesammeltId"));

                    // Each string column in this model that has no explicit length maps to
                    // nvarchar(max). Without IsRequired it is nullable, so a null string property
                    // is stored as NULL rather than rejected.
                    b.Property<string>("ATRVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("COSVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired makes the column NOT NULL. CardType and ICCSN are the only
                    // required text columns of KarteVerwaltet, so saving a row with either left
                    // null fails at the database with a constraint error, while every other text
                    // column here accepts NULL.
                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // A non-nullable DateTime maps to a NOT NULL datetime2 column, so each row
                    // stores a value. datetime2 covers the full DateTime range from year 1, so
                    // even DateTime.MinValue, which an unset property holds, is stored without
                    // error.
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

                    // HasKey creates the primary key constraint on the identity column; SQL Server
                    // makes it the clustered index unless told otherwise, so rows are physically
                    // ordered by KarteGesammeltId.
                    b.HasKey("KarteGesammeltId");

                    // ToTable with a null schema keeps the table in the connection's default
                    // schema. Here and in every entity below, the table name equals the entity's
                    // short type name.
                    b.ToTable("KarteVerwaltet", (string)null);
                });

            // Konnektor is referenced directly by KonnektorAdditionalInfo,
            // KonnektorBetriebsstatus, KonnektorClientConnection, KonnektorKontext,
            // KonnektorProduktInfo and KonnektorServiceInfo. KonnektorGruppe and KonnektorMark
            // from the other namespace also point to it. Each of those relationships cascades, as
            // configured further down.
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

                    // Bezeichnung, HttpSDS, IPAddress and Konnektorname are the required text
                    // columns of Konnektor. IPAddress is plain nvarchar(max), so the database
                    // stores any text there and does not check the address format.
                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Bit columns mapped from non-nullable bool are NOT NULL; a row inserted
                    // without setting them stores false.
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

                    // LAN, SIS and TI each have a NOT NULL bit and a NOT NULL datetime2 timestamp
                    // in the same row. The database keeps the two independent, so a flag change
                    // does not update the timestamp unless the code writes both.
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

                    b.HasKey("KonnektorId");

                    b.ToTable("Konnektor", (string)null);
                });

            // KonnektorAdditionalInfo reuses the column names ZusatzinfoId, content and subject
            // that AdditionalInfo also has. It is a separate table, and its rows belong to a
            // Konnektor instead of a Kartenterminal.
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

                    // Index on the foreign key column used by the relationship configured below.
                    // SQL Server does not index foreign keys by itself, so without this index a
                    // lookup of one Konnektor's rows, or the cascade delete from Konnektor, would
                    // have to scan the table.
                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo", (string)null);
                });

            // Every text column of KonnektorBetriebsstatus is required: Beschreibung,
            // ErrorCondition, ErrorType and Severity must all be non-null on save. ValidFrom is a
            // NOT NULL datetime2, and KonnektorId links the row to its Konnektor.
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

            // Rows of KonnektorClientConnection belong to a Konnektor. Only ClientSystemId is
            // required; the certificate, user and password columns accept NULL.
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

            // KonnektorKarte has no KonnektorId of its own. It reaches its Konnektor only through
            // KonnektorKontextId, so card rows belong to a KonnektorKontext row and are deleted
            // with it. Many of its columns match KarteVerwaltet, and it adds terminal and slot
            // ids, a handle, PIN status columns and several timestamps.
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

                    // GetCardTimeStamp is the only nullable timestamp of this entity; the other
                    // DateTime columns here are NOT NULL and always hold a value.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("datetime2");

                    // GetPin2StatusTimestamp has a database default. Because of
                    // ValueGeneratedOnAdd, EF Core leaves the column out of an INSERT while the
                    // property still holds default(DateTime), and SQL Server then stores the fixed
                    // default shown. Any other value is sent and stored unchanged.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValue(new DateTime(1900, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    b.Property<DateTime>("GetPinStatusTimestamp")
                        .HasColumnType("datetime2");

                    // ICCSN is optional here, while KarteVerwaltet declares a column of the same
                    // name as required, so a KonnektorKarte row with a null ICCSN cannot be copied
                    // into KarteVerwaltet unchanged.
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

                    // Pin2Status and PinStatus are free-text columns, each with its own NOT NULL
                    // timestamp column above.
                    b.Property<string>("Pin2Status")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("PinStatus")
                        .HasColumnType("nvarchar(max)");

                    // SlotId, CtId, CardHandle and CardType are the required text columns of
                    // KonnektorKarte; saving with any of them null fails.
                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKarteId");

                    // Indexes the foreign key to KonnektorKontext, which the cascade delete from
                    // KonnektorKontext uses to find the card rows to remove.
                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte", (string)null);
                });

            // KonnektorKartenterminal also belongs to KonnektorKontext. CardTerminalName, CtId,
            // IPAddress, MACAddress and Slots are required. It is the principal of
            // KonnektorKartenterminalProduktInfo and KonnektorWorkplace.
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

                    // The column name IS_PHYSICAL is used exactly as written; the database matches
                    // it by that name.
                    b.Property<bool>("IS_PHYSICAL")
                        .HasColumnType("bit");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("int");

                    b.Property<string>("MACAddress")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Slots is a single nvarchar(max) string per terminal, so any per-slot
                    // structure exists only inside that text and the database cannot query or
                    // constrain it.
                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal", (string)null);
                });

            // KonnektorKartenterminalProduktInfo has the same product columns as
            // KonnektorProduktInfo. Here every product string accepts NULL, while in
            // KonnektorProduktInfo each of them is required. Only InformationDate and the foreign
            // key are NOT NULL.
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

            // KonnektorKontext rows belong to a Konnektor and carry the required strings
            // ClientSystemId, MandantId and WorkplaceId; the matching *InternalId columns are
            // optional. KonnektorKarte and KonnektorKartenterminal both depend on this table.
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

                    // This MandantId is nvarchar(max) text and not the int key of the Mandant
                    // table; no relationship to Mandant is configured for it, so the database
                    // checks no reference here.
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

            // In KonnektorProduktInfo every product string is NOT NULL, so a product record
            // missing any field, for example a null ProductVendorName, fails on save.
            // InformationDate is NOT NULL as well.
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

            // KonnektorServiceInfo rows belong to a Konnektor and are themselves the principal of
            // KonnektorServiceVersion. This forms a two-level chain Konnektor,
            // KonnektorServiceInfo, KonnektorServiceVersion that the cascade rules below delete
            // from the top down.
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

            // Every text column of KonnektorServiceVersion is optional; only its key and the
            // KonnektorServiceInfoId foreign key are NOT NULL.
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

            // KonnektorWorkplace rows belong to a KonnektorKartenterminal and store a required
            // WorkplaceId string.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.Property<int>("KonnektorWorkplaceId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorWorkplaceId"));

                    b.Property<int>("KonnektorKartenterminalId")
                        .HasColumnType("int");

                    // WorkplaceId is plain text and not a foreign key. Nothing makes it unique per
                    // terminal, so a repeated value for the same terminal is stored as a second
                    // row.
                    b.Property<string>("WorkplaceId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorWorkplaceId");

                    b.HasIndex("KonnektorKartenterminalId");

                    b.ToTable("KonnektorWorkplace", (string)null);
                });

            // AdditionalInfo rows belong to a Kartenterminal. Its content and subject are
            // required, and KartenterminalId is indexed for the cascade from Kartenterminal.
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

            // Benutzer rows belong to one Mandant and one Rolle. Benutzername, EMail, HashPw and
            // Salt are required strings, the four bool columns are NOT NULL bits, and Gueltigkeit
            // is a NOT NULL datetime2.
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

                    // HasMaxLength(32) and nvarchar(32) agree, so the column itself enforces the
                    // limit. An insert or update with a 33-character Benutzername fails with a
                    // truncation error instead of being shortened.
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

                    // HashPw is limited to 64 characters, so whatever the application writes there
                    // must fit in 64; Salt beside it has no length limit.
                    b.Property<string>("HashPw")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("nvarchar(64)");

                    // MandantId and RolleId are the int foreign keys of Benutzer. Each gets its
                    // own index below and a required, cascading relationship in the second part of
                    // this method.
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

                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer", (string)null);
                });

            // Each Benutzerhistorie row belongs to one Benutzer. Aktion is required, Fehler is
            // optional, and DatumZeit is NOT NULL.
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

            // Berechtigung has no foreign keys of its own; RollenBerechtigung is its only
            // dependent in this model, and roles reach it through that table.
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
                });

            // Boarding rows belong to a Subnet through SubnetId. IpAdresse, MacAdresse and
            // SICCTName are required; the remaining text columns are optional.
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

                    // The four First* timestamps are NOT NULL, so a row always stores a value in
                    // each of them, for instance in FirstOnline, even when no such event has been
                    // recorded.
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

                    // Konnektor here is a plain text column, not a foreign key to the Konnektor
                    // table, so the database does not check its value against that table.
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

                    // SubnetId is the only foreign key of Boarding and is indexed below for the
                    // cascade from Subnet.
                    b.Property<int>("SubnetId")
                        .HasColumnType("int");

                    b.Property<string>("Version")
                        .HasColumnType("nvarchar(max)");

                    // The lower-case column name licensed is used exactly as written.
                    b.Property<bool>("licensed")
                        .HasColumnType("bit");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.ToTable("Boarding", (string)null);
                });

            // BoardingStatistik rows belong to a Subnet and hold int counters, a duration and a
            // NOT NULL timestamp.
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

                    // BoardingDurationInMs is a 32-bit int, so the longest duration it can hold is
                    // 2,147,483,647 ms, about 596.5 hours or 24.8 days. Converting a longer
                    // duration to int in code overflows before it reaches the column.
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

            // DashboardOrder has no foreign keys. Benutzer is a required text column, not a
            // reference to the Benutzer table, so rows stay even when no such user exists.
            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("DashboardOrderId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Order is a reserved word in SQL; the SQL Server provider puts identifiers in
                    // square brackets, so the column name works as is in the SQL that EF Core
                    // builds.
                    b.Property<string>("Order")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("DashboardOrderId");

                    b.ToTable("DashboardOrder", (string)null);
                });

            // Ereignis is the principal of Ereignisaktion and Ereignisparameter, and only
            // Ereignisname is required. Deleting an Ereignis cascades to both of those tables.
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

            // Ereignisaktion holds the schedule and state of one action. It depends on Ereignis,
            // Gruppe and Mandant, and is the principal of Ereignisgesamtbericht and
            // Ereignishistorie.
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

                    // DaysOfWeek is free text, so the database accepts any content and cannot
                    // check day values.
                    b.Property<string>("DaysOfWeek")
                        .HasColumnType("nvarchar(max)");

                    // Emails is one nvarchar(max) string per action, so several addresses share a
                    // single text value.
                    b.Property<string>("Emails")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("EreignisId")
                        .HasColumnType("int");

                    // ExecutionPeriodInMin and WarningPeriodInMin are NOT NULL ints, so each
                    // action always stores both periods, 0 included.
                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("int");

                    // Matches the column added in Up: nullable bit mapped to bool?, with no
                    // default, so rows that existed before Up read as null.
                    b.Property<bool?>("ForceExecution")
                        .HasColumnType("bit");

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    // InExecution is a NOT NULL bit; the database neither resets it nor ties it to
                    // the execution timestamps.
                    b.Property<bool>("InExecution")
                        .HasColumnType("bit");

                    // The Last* timestamps and LastExecutionDuration are nullable, so an action
                    // that has never run can store NULL in them.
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

                    // NextExecution is NOT NULL, unlike the nullable LastExecution above, so every
                    // action row must hold a next execution time when it is saved.
                    b.Property<DateTime>("NextExecution")
                        .HasColumnType("datetime2");

                    b.Property<DateTime?>("NextWarning")
                        .HasColumnType("datetime2");

                    b.Property<string>("Parameterwert")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("WarningPeriodInMin")
                        .HasColumnType("int");

                    // TimeSpan maps to SQL Server time, which holds only values from 00:00:00 up
                    // to just below 24:00:00. A negative TimeSpan or one of 24 hours or more, for
                    // example TimeSpan.FromHours(25), cannot be stored in WindowOfDayEnd or
                    // WindowOfDayStart.
                    b.Property<TimeSpan>("WindowOfDayEnd")
                        .HasColumnType("time");

                    b.Property<TimeSpan>("WindowOfDayStart")
                        .HasColumnType("time");

                    b.HasKey("EreignisaktionId");

                    // One index per foreign key, EreignisId, GruppeId and MandantId, so each
                    // cascade delete and each lookup by one parent can find the action rows
                    // without a table scan.
                    b.HasIndex("EreignisId");

                    b.HasIndex("GruppeId");

                    b.HasIndex("MandantId");

                    b.ToTable("Ereignisaktion", (string)null);
                });

            // Ereignisgesamtbericht uses the plain key name Id. Its foreign key to Ereignisaktion
            // is named EreignisaktionRefId, not EreignisaktionId.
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

                    // EreignisaktionRefId only becomes a foreign key through the HasOne
                    // configuration further down; the property alone would be an ordinary int
                    // column.
                    b.Property<int>("EreignisaktionRefId")
                        .HasColumnType("int");

                    // ZeitBis and ZeitVon are both NOT NULL. No check constraint orders them, so
                    // the database accepts a ZeitVon later than ZeitBis.
                    b.Property<DateTime>("ZeitBis")
                        .HasColumnType("datetime2");

                    b.Property<DateTime>("ZeitVon")
                        .HasColumnType("datetime2");

                    b.HasKey("Id");

                    b.HasIndex("EreignisaktionRefId");

                    b.ToTable("Ereignisgesamtbericht", (string)null);
                });

            // Each Ereignishistorie row belongs to one Ereignisaktion and records a NOT NULL
            // Timestamp with an optional error status and result text.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignishistorieId"));

                    b.Property<int>("EreignisaktionId")
                        .HasColumnType("int");

                    // EreignisergebnisInJson is ordinary nvarchar(max), so SQL Server stores the
                    // text without checking that it is valid JSON.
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

            // Ereignisparameter rows belong to an Ereignis. Beschreibung and KurzeBeschreibung are
            // required, while name, type and default are optional text.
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

            // Gruppe has no foreign keys. Ereignisaktion, KartenterminalGruppe and KonnektorGruppe
            // depend on it with cascading deletes, and Konfiguration depends on it optionally.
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

            // Kartenterminal rows belong to a Mandant through MandantId. IpAdresse, MacAdresse and
            // SICCTName are required text.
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

                    // BoardingId is a plain NOT NULL int. No relationship to Boarding is
                    // configured, so the database does not check it against the Boarding table,
                    // and deleting a Boarding row leaves the terminal unchanged.
                    b.Property<int>("BoardingId")
                        .HasColumnType("int");

                    // Erreichbar and NichtErreichbar are NOT NULL int counters beside the NOT NULL
                    // ErreichbarkeitStartzeit; the database does not tie their values to each
                    // other.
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

            // KartenterminalGruppe is the link table between Gruppe and Kartenterminal; each row
            // pairs one group with one terminal.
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

                    // A separate index on KartenterminalId is needed because the composite index
                    // below leads with GruppeId, so it serves lookups by group but not lookups or
                    // cascades by terminal alone.
                    b.HasIndex("KartenterminalId");

                    // The unique composite index allows a terminal to join a given group only
                    // once. Inserting a second row with the same GruppeId and KartenterminalId
                    // fails with a unique-key violation. It also serves as the index for the
                    // GruppeId foreign key.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe", (string)null);
                });

            // KartenterminalMark's key column is CardterminalMarkId. Benutzer and MarkName are
            // required text, and the row belongs to a Kartenterminal.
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

            // Kartenterminalhistorie's key column is KThistorieId. Each row belongs to a
            // Kartenterminal, Benutzer is required and Aktion is optional.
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

            // Konfiguration may belong to a Gruppe; Benutzer, ScriptRequest and Scriptname are
            // required text.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationId"));

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // GruppeId is int?, so a Konfiguration may exist without any Gruppe; its
                    // relationship is configured below without IsRequired.
                    b.Property<int?>("GruppeId")
                        .HasColumnType("int");

                    b.Property<bool>("InExecution")
                        .HasColumnType("bit");

                    b.Property<DateTime?>("LastExecution")
                        .HasColumnType("datetime2");

                    // Unlike Ereignisaktion, NextExecution here is nullable, so a Konfiguration
                    // can be stored without a scheduled time.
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

            // KonfigurationReport rows reference both a Kartenterminal and a Konfiguration, each
            // through its own indexed foreign key. They store NOT NULL start and end times and a
            // required ScriptResponse.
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

            // KonnektorGruppe links Gruppe from this namespace to Konnektor from
            // TMS.Konnektor.Models, so one relationship crosses the two model groups.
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

                    // Same pattern as KartenterminalGruppe: the unique pair index blocks a second
                    // membership of one Konnektor in the same Gruppe, and KonnektorId needs its
                    // own index because the pair index leads with GruppeId.
                    b.HasIndex("GruppeId", "KonnektorId")
                        .IsUnique();

                    b.ToTable("KonnektorGruppe", (string)null);
                });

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

            // Mandant is the principal of Benutzer, Ereignisaktion, Kartenterminal and Subnet, all
            // with cascading deletes. Mandantenname is required and limited to 32 characters by
            // the column type.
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

                    // ParentMandantId is a plain NOT NULL int. No relationship is configured for
                    // it, so the database does not check that the referenced Mandant exists, and
                    // deleting a parent leaves this value unchanged.
                    b.Property<int>("ParentMandantId")
                        .HasColumnType("int");

                    b.HasKey("MandantId");

                    b.ToTable("Mandant", (string)null);
                });

            // PageColumnVisibility's key column is PageColumnOrderId. No unique index covers
            // Benutzer, SeitenName and Spaltenbezeichnung together, so the same combination can be
            // stored more than once.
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

            // Parameter has no foreign keys. ParameterDefault is optional, while
            // Parameterbeschreibung, Parametername and Parameterwert are required.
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

                    // ParentParameterId is a nullable plain int with no relationship configured,
                    // so the database neither checks it nor clears it when the parent row is
                    // deleted.
                    b.Property<int?>("ParentParameterId")
                        .HasColumnType("int");

                    b.HasKey("ParameterId");

                    b.ToTable("Parameter", (string)null);
                });

            // Rolle has a single required Rollenname of at most 64 characters; Benutzer and
            // RollenBerechtigung depend on it with cascading deletes.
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
                });

            // RollenBerechtigung links Rolle and Berechtigung. Unlike KartenterminalGruppe it has
            // no unique pair index, so the same role and permission pair can be stored twice.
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
                });

            // Subnet rows belong to a Mandant; CIDR is required text, and the database does not
            // check its format. Boarding and BoardingStatistik depend on Subnet.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SubnetId"));

                    // Active has a database default of true. Because false is the CLR default for
                    // bool and no other sentinel is configured, EF Core leaves Active out of an
                    // INSERT whenever the property is false, and SQL Server then stores true; a
                    // true value is stored as true.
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

            // From here on, each entity is opened again by the same name only to add its foreign
            // keys; Entity with an existing name configures that same entity. WithMany() without
            // an argument means the principal has no collection navigation, so the relationship is
            // reachable only from the dependent side.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.Konnektor", "Konnektor")
                        .WithMany()
                        .HasForeignKey("KonnektorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Navigation marks Konnektor as the reference property of the relationship
                    // above. IsRequired there keeps KonnektorId NOT NULL, so a
                    // KonnektorAdditionalInfo row cannot exist without its Konnektor.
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
                    // Cascade from KonnektorKontext: deleting a context row also deletes every
                    // KonnektorKarte that points to it.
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
                    // This cascade starts a chain. Deleting a Konnektor deletes its
                    // KonnektorKontext rows, which delete their KonnektorKarte and
                    // KonnektorKartenterminal rows, which in turn delete
                    // KonnektorKartenterminalProduktInfo and KonnektorWorkplace rows.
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
                    // Second step of the service chain: deleting a KonnektorServiceInfo deletes
                    // its KonnektorServiceVersion rows, so deleting a Konnektor removes both
                    // levels.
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
                    // Deleting a Kartenterminal cascades to its AdditionalInfo rows, just as
                    // Konnektor does for KonnektorAdditionalInfo.
                    b.HasOne("TerminalManagementsystem.Models.Kartenterminal", "Kartenterminal")
                        .WithMany()
                        .HasForeignKey("KartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    // Benutzer has two required cascading parents. Deleting a Mandant or a Rolle
                    // deletes every Benutzer pointing to it, and through the next entity also
                    // those users' Benutzerhistorie rows.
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
                    // Deleting a Subnet deletes its Boarding rows; the next entity does the same
                    // for BoardingStatistik.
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
                    // Ereignisaktion has three required cascading parents. Deleting an Ereignis, a
                    // Gruppe or a Mandant deletes each action pointing to it, and with them the
                    // actions' Ereignisgesamtbericht and Ereignishistorie rows configured below.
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
                    // The foreign key is the differently named EreignisaktionRefId; the
                    // relationship still cascades, so a report row disappears with its action.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionRefId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    // Deleting an Ereignisaktion deletes its Ereignishistorie rows; the history of
                    // an action does not outlive the action.
                    b.HasOne("TerminalManagementsystem.Models.Ereignisaktion", "Ereignisaktion")
                        .WithMany()
                        .HasForeignKey("EreignisaktionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    // Ereignisparameter rows are deleted together with their Ereignis.
                    b.HasOne("TerminalManagementsystem.Models.Ereignis", "Ereignis")
                        .WithMany()
                        .HasForeignKey("EreignisId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Ereignis");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    // Deleting a Mandant deletes its Kartenterminal rows, which in turn delete
                    // their AdditionalInfo, KartenterminalGruppe, KartenterminalMark,
                    // Kartenterminalhistorie and KonfigurationReport rows.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    // Both sides of the link table cascade, so deleting either a Gruppe or a
                    // Kartenterminal removes only the membership rows and leaves the other side in
                    // place.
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
                    // The only relationship without OnDelete and IsRequired. For an optional
                    // relationship EF Core then uses ClientSetNull: the database key has no delete
                    // action, EF sets GruppeId to null only for Konfiguration rows it is tracking,
                    // and deleting a Gruppe that untracked Konfiguration rows still reference
                    // fails with a foreign key error.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    // KonfigurationReport cascades from both parents, so a report row is deleted
                    // when either its Kartenterminal or its Konfiguration is deleted.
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

                    // The second parent comes from TMS.Konnektor.Models, so deleting a Konnektor
                    // also deletes its group memberships here.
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
                    // Deleting a Berechtigung or a Rolle deletes the matching RollenBerechtigung
                    // rows.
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
                    // Deleting a Mandant deletes its Subnet rows, and through the Subnet cascades
                    // above also their Boarding and BoardingStatistik rows.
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
