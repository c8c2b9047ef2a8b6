/*
 * Records, for EF Core migrations against SQL Server, the full shape of the SqlServerTMSContext
 * model: 44 tables with their columns, keys, indexes, seeded rows and foreign keys. BuildModel
 * first sets model-wide annotations and identity generation, then declares each entity's columns,
 * key, indexes and table name, and only after every entity is declared does a second pass of
 * Entity calls add the relationships, so each referenced type is fully described when its foreign
 * key is attached. The seeded rows for roles, permissions, the Mandant row, the Admin user and two
 * parameters use negative keys and point at one another, so those seed blocks must change
 * together. EF Core compares the next model against this one when a migration is added, so an edit
 * here changes what the next migration emits.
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
    [DbContext(typeof(SqlServerTMSContext))]
    partial class SqlServerTMSContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// EF Core calls this to rebuild the snapshot model. It builds it through string entity
        /// names and typed property calls, with no dependency on the model classes' own
        /// configuration, so it describes the schema the database has once every migration so far
        /// has run. Any change to a column type, nullability, length, default, index or seed row
        /// here is read as already applied, so the next migration will not produce it.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // ProductVersion records which EF Core release wrote the snapshot. MaxIdentifierLength
            // 128 matches SQL Server's identifier limit: EF shortens generated names for keys,
            // foreign keys and indexes that would exceed 128 characters, so a very long table plus
            // column combination gets a truncated, suffixed constraint name.
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes SQL Server IDENTITY the default strategy for integer keys that are generated
            // on add, with the standard seed 1 and increment 1. Generated keys therefore start at
            // 1 and rise, which is why the negative keys used by every HasData block below can
            // never meet a key the database hands out later.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Stands alone: no foreign key points into this table and it points at none, so no
            // cascade ever removes its rows and deleting a Konnektor or card leaves it untouched.
            // Besides the key there is no index or unique constraint, so the database accepts two
            // rows with the same ICCSN; only CardType and ICCSN must be non-null.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    // For an int key marked ValueGeneratedOnAdd, EF treats 0 as "not set": it
                    // leaves the column out of the INSERT and reads the IDENTITY value back into
                    // the entity. If a new entity carries a non-zero key instead, EF sends it and
                    // SQL Server rejects the insert unless IDENTITY_INSERT is switched on for that
                    // table.
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // Repeats the identity setting for this one column so the snapshot stays
                    // complete even if the model-wide default were changed; every key below
                    // carries the same pair of calls.
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KarteGesammeltId"));

                    // A string without IsRequired maps to a nullable nvarchar(max) column. Such
                    // columns have no length limit but SQL Server cannot use them as index key
                    // columns, so adding HasIndex on any of these would first need a HasMaxLength.
                    b.Property<string>("ATRVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("COSVersion")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardHolderName")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("CardPTPersVersion")
                        .HasColumnType("nvarchar(max)");

                    // IsRequired makes the column NOT NULL. EF does not check this before sending,
                    // so saving a null CardType fails inside SaveChanges with a DbUpdateException
                    // wrapping the SQL Server error, and the whole batch of that call is rolled
                    // back.
                    b.Property<string>("CardType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // A non-nullable DateTime maps to NOT NULL datetime2. An entity saved without
                    // setting it stores DateTime.MinValue, which datetime2 can hold while the
                    // older datetime type cannot, so unset dates go through silently instead of
                    // failing.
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

                    // The key alone defines row identity; none of the descriptive columns,
                    // including ICCSN and KVNR, is constrained, so duplicate cards are possible at
                    // the database level.
                    b.HasKey("KarteGesammeltId");

                    // The (string)null cast selects the ToTable overload that takes a schema and
                    // passes none, so the table lands in the connection's default schema; every
                    // ToTable call in this snapshot does the same.
                    b.ToTable("KarteVerwaltet", (string)null);
                });

            // The main principal of the Konnektor side of the model. Nine tables hold a required,
            // cascading foreign key to it: KonnektorAdditionalInfo, KonnektorBetriebsstatus,
            // KonnektorClientConnection, KonnektorKontext, KonnektorProduktInfo,
            // KonnektorServiceInfo, KonnektorGruppe, KonnektorMark and ProxyKartenterminal, so
            // deleting one row here removes its rows in all of them and, through KonnektorKontext,
            // KonnektorServiceInfo and ProxyKartenterminal, further rows below those.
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

                    // Bezeichnung, HttpSDS, IPAddress and Konnektorname are the only required
                    // strings on this table; Benutzer, Passwort, KonnektorCert and the other text
                    // columns may be null.
                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // bool maps to a NOT NULL bit, so each flag always has a stored true or false;
                    // a new entity that never sets it is saved with false.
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

                    // The three status flags each come with a non-nullable timestamp column, so a
                    // row inserted before any status is known still stores a value in
                    // LANTimestamp, SISTimestamp and TITimestamp, namely DateTime.MinValue when
                    // the entity left them unset.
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

                    // int? makes this column nullable and the relationship configured at the end
                    // of BuildModel optional, so a Konnektor can exist without a
                    // WireguardConfiguration.
                    b.Property<int?>("WireguardConfigurationId")
                        .HasColumnType("int");

                    b.HasKey("KonnektorId");

                    // EF adds an index on each foreign key column by convention and the snapshot
                    // lists it explicitly; removing this line without changing the model would
                    // make the next migration drop and recreate the index.
                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("Konnektor", (string)null);
                });

            // Holds free subject and content pairs per Konnektor. Both text columns are required,
            // and the lower-case property names become lower-case column names exactly as written,
            // which matters for any raw SQL.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"));

                    // A plain int, not int?, so the column is NOT NULL and every row must
                    // reference an existing Konnektor; the relationship pass below makes it
                    // cascade, so these rows vanish with their Konnektor.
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

            // Every descriptive column here, Beschreibung, ErrorCondition, ErrorType and Severity,
            // is required, and ValidFrom is a non-nullable datetime2, so a status row cannot be
            // stored partially filled.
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

            // Of the four connection values only ClientSystemId is required; ClientUser,
            // ClientPasswort and ClientCert may all be null, so a row can describe a connection
            // with no credentials at all.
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

            // Hangs under KonnektorKontext rather than directly under Konnektor, so it is removed
            // by a two-step cascade: deleting a Konnektor removes its KonnektorKontext rows, and
            // each of those removes its KonnektorKarte rows. It repeats many columns of
            // KarteVerwaltet, but no foreign key links the two tables, and here ICCSN is nullable
            // while there it is required.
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

                    // CardHandle, CardType, CtId and SlotId are the required strings of a card
                    // row; CtId and SlotId are text, not integers, and no index covers them, so a
                    // lookup by terminal or slot scans the table.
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

                    // The only nullable timestamp on this entity, so it can distinguish "never
                    // read" (NULL) from a real time; the other DateTime columns store
                    // DateTime.MinValue when unset.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("datetime2");

                    // A column default plus ValueGeneratedOnAdd means EF omits the value on INSERT
                    // whenever the property still holds DateTime's CLR default. Leaving it unset,
                    // or setting it explicitly to DateTime.MinValue, both store the fixed default
                    // from the next line, while any other value is sent as given. Rows that
                    // existed when such a NOT NULL column is added also receive that default.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    // No default is configured here, unlike the PIN2 timestamp above, so an unset
                    // value is written as DateTime.MinValue rather than the fixed column default.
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

                    // Required foreign key to KonnektorKontext; the relationship pass below gives
                    // it cascade delete.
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

                    // Required like CtId above; together with CardHandle these are the non-null
                    // identifiers a card row must carry.
                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKarteId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte", (string)null);
                });

            // A card terminal as seen through a KonnektorKontext, deleted by cascade with that
            // Kontext and itself the parent of KonnektorKartenterminalProduktInfo and
            // KonnektorWorkplace, which cascade from it in turn. It has no link to the
            // Kartenterminal table of the other namespace; the IS_PHYSICAL property keeps its name
            // as the column name.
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

                    // Slots is one required text column, so all slot data for a terminal lives in
                    // a single string; nothing in the schema checks its contents.
                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal", (string)null);
                });

            // Product data for a KonnektorKartenterminal. Every product text column here is
            // nullable, whereas the matching columns of KonnektorProduktInfo are all required, so
            // code copying between the two must handle nulls in one direction.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"));

                    // Non-nullable, so every product row carries an information time even when all
                    // product strings are null.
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

            // The link table between a Konnektor and the cards and terminals read through it: it
            // cascades from Konnektor and both KonnektorKarte and KonnektorKartenterminal cascade
            // from it. MandantId here is a required nvarchar column, not a foreign key, and has no
            // relation to the int MandantId of the Mandant table.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    b.Property<int>("KonnektorKontextId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKontextId"));

                    b.Property<string>("ClientSystemId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Each required identifier, ClientSystemId, MandantId and WorkplaceId, has a
                    // nullable internal counterpart, so a Kontext can be stored before those
                    // internal values are known.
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

            // Unlike the terminal product table, all seven product strings here are required, so
            // inserting a row with any of them null fails at SaveChanges.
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

            // Middle level of a two-step cascade: deleting a Konnektor removes its
            // KonnektorServiceInfo rows, and each of those removes its KonnektorServiceVersion
            // rows. Abstract and ServiceName are required.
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

            // All text columns are nullable, including Endpoint, EndpointTLS and WSDL; only the
            // foreign key to KonnektorServiceInfo is mandatory, so a version row can exist with no
            // endpoint at all.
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

            // Ties workplace identifiers to a KonnektorKartenterminal and cascades with it.
            // WorkplaceId is a required string with no unique index, so the database accepts the
            // same WorkplaceId twice under one terminal.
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

            // A per-terminal configuration row owned by a WireguardConfiguration through a
            // required, cascading key, and optionally referenced by Boarding. Taken is a NOT NULL
            // bit that defaults to false when unset.
            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    b.Property<int>("WireGuardKartenterminalId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireGuardKartenterminalId"));

                    // HasMaxLength(200) and nvarchar(200) must stay in step. EF does not check
                    // length before sending, so a 201-character Name reaches SQL Server and fails
                    // there with a truncation error inside SaveChanges.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<bool>("Taken")
                        .HasColumnType("bit");

                    // Required, non-nullable owner key; unlike Konnektor's optional reference to
                    // the same table, this one cascades, so deleting a configuration removes its
                    // WireGuardKartenterminal rows.
                    b.Property<int>("WireguardConfigurationId")
                        .HasColumnType("int");

                    b.HasKey("WireGuardKartenterminalId");

                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("WireGuardKartenterminal", (string)null);
                });

            // Principal of two relationships that behave differently on delete:
            // WireGuardKartenterminal rows cascade, while Konnektor rows hold an optional key with
            // no ON DELETE action. A delete here, or one cascading into a WireGuardKartenterminal
            // that a Boarding row still references, fails at the database unless EF has already
            // set those references to null on tracked entities.
            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireguardConfigurationId"));

                    // ActivStatusSince and CreationTime are nullable, while Active is a NOT NULL
                    // bit, so a row can be active with no recorded activation time.
                    b.Property<DateTime?>("ActivStatusSince")
                        .HasColumnType("datetime2");

                    b.Property<bool>("Active")
                        .HasColumnType("bit");

                    b.Property<DateTime?>("CreationTime")
                        .HasColumnType("datetime2");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("RawConfigContent")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Subnet and Target are optional and capped at 50 characters each; as with
                    // Name, longer values fail at SQL Server, not in EF.
                    b.Property<string>("Subnet")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Target")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("WireguardConfigurationId");

                    b.ToTable("WireguardConfiguration", (string)null);
                });

            // Same shape as KonnektorAdditionalInfo, including the key name ZusatzinfoId, but a
            // separate table whose foreign key points at Kartenterminal; the two tables each have
            // their own IDENTITY sequence, so equal ZusatzinfoId values in both refer to unrelated
            // rows.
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

            // Each user belongs to one Mandant and one Rolle through required, cascading keys, so
            // deleting a Rolle or a Mandant deletes every user holding it, and with them their
            // Benutzerhistorie rows. Deleting Rolle -1 or Mandant -1 would thus also remove the
            // seeded Admin user.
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

                    // Limited to 32 characters and required, but with no unique index, so the
                    // database itself accepts two users with the same Benutzername.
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

                    // HashPw is capped at 64 characters and required, while Salt is a required
                    // nvarchar(max); any stored hash encoding must fit the 64-character limit or
                    // the insert fails with a truncation error.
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

                    // Token is nullable and has no index, so a lookup by token scans the table.
                    b.Property<string>("Token")
                        .HasColumnType("nvarchar(max)");

                    // The default equals bool's CLR default, so EF leaves Totp out of the INSERT
                    // whenever it is false and the database fills in false; only true is ever
                    // sent. Either way the stored result matches the entity's value.
                    b.Property<bool>("Totp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(false);

                    b.HasKey("BenutzerId");

                    // One index per foreign key, MandantId and RolleId, created by convention so
                    // lookups of users by Mandant or Rolle and the cascades from those tables can
                    // seek instead of scan.
                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer", (string)null);

                    // Seeds the Admin user with key -1. Migrations insert seed rows with
                    // IDENTITY_INSERT on, so the negative key is stored as given. MandantId -1 and
                    // RolleId -1 point at the rows seeded for Mandant and Rolle, and EF orders
                    // seed inserts so those exist first. Changing a value here makes the next
                    // migration emit an UpdateData for this row, overwriting whatever that column
                    // holds in the database at that time; changing the key instead deletes and
                    // reinserts the row.
                    b.HasData(
                        new
                        {
                            BenutzerId = -1,
                            Aktiv = true,
                            Benachrichtigung = false,
                            Benutzername = "Admin",
                            EMail = "tms@vendor.example",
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

            // A log of user actions, deleted by cascade with its Benutzer, which in turn cascades
            // from Mandant and Rolle. Aktion is required and Fehler is nullable, so a history row
            // can record an action with no error text.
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

            // A flat list of Funktion and Funktionsname pairs with no foreign keys of its own;
            // only RollenBerechtigung points at it, with cascade delete, so removing a permission
            // row also removes every role assignment of it. No unique index covers the pair.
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

                    // Seeds 34 permissions: four Backup rows at -1 to -4, then -101 to -130 for
                    // API, Administration, Konnektoren, Karten, Kartenterminals, Boarding,
                    // Konfiguration, Monitoring and Verbindung. The keys are not contiguous, as
                    // nothing sits between -4 and -101, and not every area has all four Funktion
                    // values: API has only Read, Administration only Read and Change, Karten no
                    // Create.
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

            // A discovered terminal before it becomes a Kartenterminal. It belongs to a Subnet
            // through a required, cascading key, may point at a WireGuardKartenterminal through an
            // optional key with no ON DELETE action, and is itself the parent of
            // ProxyKartenterminal rows, which cascade from it. Kartenterminal.BoardingId is a
            // plain int with no relationship, so nothing in the schema ties a Kartenterminal to
            // its Boarding row.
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

                    // Four NOT NULL connection and online timestamps; a Boarding that has never
                    // reached a state still stores DateTime.MinValue for it rather than NULL.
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

                    // IpAdresse, MacAdresse and SICCTName are the only required strings. Konnektor
                    // here is a nullable text column, not a foreign key to the Konnektor table, so
                    // renaming or deleting a Konnektor does not touch it.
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

                    // Nullable, so a Boarding row needs no WireGuardKartenterminal; the property
                    // is spelled WireguardKartenterminalId while the navigation uses
                    // WireGuardKartenterminal, and the relationship pass names the key explicitly
                    // so the two spellings stay matched.
                    b.Property<int?>("WireguardKartenterminalId")
                        .HasColumnType("int");

                    // licensed keeps its lower-case name as the column name and, like the other
                    // bit flags, is stored as false when never set.
                    b.Property<bool>("licensed")
                        .HasColumnType("bit");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.HasIndex("WireguardKartenterminalId");

                    b.ToTable("Boarding", (string)null);
                });

            // Per-run counters for a Subnet, all NOT NULL ints, deleted by cascade with the
            // Subnet. BoardingDurationInMs is an int, so the longest storable duration is
            // 2,147,483,647 ms, about 24.8 days; a larger value overflows before it reaches the
            // column.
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

            // Benutzer is a required text column, not a foreign key to Benutzer, and has no index,
            // so reading a user's order scans the table and deleting a user leaves the row in
            // place. Order is a reserved word in SQL; EF always brackets identifiers on SQL
            // Server, but raw SQL against this table must write [Order].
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

            // Principal of Ereignisaktion and Ereignisparameter, both of which cascade from it, so
            // deleting an Ereignis removes its parameters, its actions and, through each action,
            // the action's history and summary rows. Only Ereignisname is required.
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

            // Has three required, cascading parents, Ereignis, Gruppe and Mandant, so deleting any
            // one of them removes the action along with its Ereignishistorie and
            // Ereignisgesamtbericht rows.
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

                    // ExecutionPeriodInMin and WarningPeriodInMin are NOT NULL ints stored as
                    // given; the schema does not forbid 0 or negative values.
                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("int");

                    // bool? maps to a nullable bit, so ForceExecution has three stored states:
                    // NULL, false and true.
                    b.Property<bool?>("ForceExecution")
                        .HasColumnType("bit");

                    b.Property<int>("GruppeId")
                        .HasColumnType("int");

                    b.Property<bool>("InExecution")
                        .HasColumnType("bit");

                    // The last-run values and both warning times are nullable to allow "never
                    // happened", whereas NextExecution is NOT NULL and stores DateTime.MinValue
                    // when unset.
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

                    // TimeSpan maps to SQL Server time, which holds 00:00:00 through
                    // 23:59:59.9999999. A TimeSpan of 24 hours or a negative one cannot be stored
                    // and the write fails, so both window bounds must stay within one day.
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

            // Summary rows per Ereignisaktion with a key simply named Id. The foreign key column
            // is EreignisaktionRefId, which does not follow the "NavigationName + Id" convention,
            // so the relationship pass names it explicitly; renaming either side means updating
            // that HasForeignKey call.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    // AnzahlAktionen and AnzahlAktionenNOK are independent NOT NULL ints; nothing
                    // in the schema keeps the second at or below the first.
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

            // Result history of an Ereignisaktion, deleted with it. EreignisergebnisInJson and
            // Fehlerstatus are nullable nvarchar(max), so an entry may carry neither a result nor
            // an error.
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

            // Parameter descriptions for an Ereignis, cascading with it. Beschreibung and
            // KurzeBeschreibung are required; Parametername, Parametertyp and Parameterdefault may
            // be null.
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

            // Principal of four relationships: KartenterminalGruppe, KonnektorGruppe and
            // Ereignisaktion cascade from it, while Konfiguration holds an optional key with no ON
            // DELETE action. Deleting a Gruppe still referenced by a Konfiguration fails at the
            // database unless EF has already cleared that key on a tracked Konfiguration.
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

            // Belongs to a Mandant through a required, cascading key and is parent of five
            // cascading tables: AdditionalInfo, KartenterminalGruppe, KartenterminalMark,
            // Kartenterminalhistorie and KonfigurationReport. Deleting one terminal removes its
            // rows in all of them.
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

                    // A plain NOT NULL int with no relationship in this model, so the database
                    // neither checks that the Boarding row exists nor reacts when that Boarding
                    // row is deleted.
                    b.Property<int>("BoardingId")
                        .HasColumnType("int");

                    // Erreichbar and NichtErreichbar are ints, not bit flags, and
                    // ErreichbarkeitStartzeit is a non-nullable datetime2.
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

                    // SmcbPin and Passwort are nullable text columns; a terminal row can be stored
                    // without either.
                    b.Property<string>("SmcbPin")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Version")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("KartenterminalId");

                    b.HasIndex("MandantId");

                    b.ToTable("Kartenterminal", (string)null);
                });

            // Join table between Gruppe and Kartenterminal with its own IDENTITY key; both foreign
            // keys are required and cascade, so a membership row disappears when either its group
            // or its terminal is deleted.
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

                    // Needed next to the composite index because that one starts with GruppeId; a
                    // lookup of a terminal's groups by KartenterminalId alone, and the cascade
                    // from Kartenterminal, can seek only through this index.
                    b.HasIndex("KartenterminalId");

                    // Unique on the pair, so a terminal can join a given group once: inserting
                    // (GruppeId 3, KartenterminalId 9) a second time fails with a unique-key
                    // violation. Because it leads with GruppeId, EF needs no separate index for
                    // that foreign key.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe", (string)null);
                });

            // A named mark per terminal and user, cascading with the Kartenterminal. The key is
            // called CardterminalMarkId; Benutzer is a required string, not a foreign key, and no
            // unique index stops the same mark being stored twice.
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

            // Action log per Kartenterminal with the key KThistorieId, cascading with its
            // terminal. Benutzer is required text while Aktion may be null.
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

            // A script job optionally scoped to a Gruppe through a nullable key, and parent of
            // KonfigurationReport rows, which cascade from it. Scriptname, ScriptRequest and
            // Benutzer are required; LastExecution and NextExecution may be null, and InExecution
            // is a NOT NULL bit.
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

            // One report per script run on one terminal, with two required, cascading parents:
            // deleting either the Konfiguration or the Kartenterminal removes the report.
            // StartExecution and EndExecution are NOT NULL, so both must be set even for a run
            // that has not finished.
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

            // Join table between Gruppe and Konnektor, built like KartenterminalGruppe: own
            // IDENTITY key, two required cascading keys, and a unique (GruppeId, KonnektorId)
            // index so a Konnektor joins a given group once.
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

                    // The unique pair index also serves lookups by GruppeId; the separate
                    // KonnektorId index above covers lookups and cascades from the Konnektor side.
                    b.HasIndex("GruppeId", "KonnektorId")
                        .IsUnique();

                    b.ToTable("KonnektorGruppe", (string)null);
                });

            // A named mark per Konnektor and user, cascading with the Konnektor; like
            // KartenterminalMark it has no unique index over Benutzer and MarkName.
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

            // Principal of Benutzer, Kartenterminal, Ereignisaktion and Subnet, all through
            // required, cascading keys. Mandantenname is required and capped at 32 characters.
            // ParentMandantId is a NOT NULL int with no relationship, so the database does not
            // check that the parent exists.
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

                    // Seeds the single Mandant row with key -1, the row the seeded Admin user
                    // points at. ParentMandantId 0 matches no seeded key; because no foreign key
                    // covers that column, the insert is accepted.
                    b.HasData(
                        new
                        {
                            MandantId = -1,
                            Kontakt = "info@vendor.example",
                            Kundenname = "Vendor",
                            Mandantenname = "Vendor",
                            ParentMandantId = 0
                        });
                });

            // Per-user column visibility per page, keyed by PageColumnOrderId. Benutzer,
            // SeitenName and Spaltenbezeichnung are required text without an index or unique
            // constraint, so the same page and column can be stored more than once for a user.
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

            // Named settings rows. ParentParameterId is a nullable int with no relationship, so it
            // is not checked against existing keys; Parametername has no unique index, so code
            // that looks a parameter up by name receives whichever rows carry that name.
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

                    // Seeds two parameters. BackupSettings holds a JSON object with Active false,
                    // IntervalInHours 24, Keep 10 and a Tables list, with identical default and
                    // current value. The list names 37 of the 44 tables mapped here;
                    // Benutzerhistorie, BoardingStatistik, Ereignisgesamtbericht,
                    // Ereignishistorie, Kartenterminalhistorie, KonfigurationReport and
                    // ProxyKartenterminalLog are absent, and adding a table to the model does not
                    // extend it. Editing this JSON makes the next migration overwrite the stored
                    // Parameterwert.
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

            // A proxy entry linking a Boarding to a Konnektor, with both keys required and
            // cascading, so it is deleted along either chain: Mandant, Subnet, Boarding, or
            // directly from the Konnektor. ProxyKartenterminalLog rows cascade from it in turn.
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

                    // tcpIp and udpIp are required text; tcpPort and udpPort are plain NOT NULL
                    // ints, so the schema does not restrict them to the 0 to 65535 port range.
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

            // Log lines per ProxyKartenterminal, cascading with it. Log, Severity and Timestamp
            // are all NOT NULL.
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

                    // Convention index for the foreign key, used by the cascade from
                    // ProxyKartenterminal and by lookups that only filter on the terminal.
                    b.HasIndex("ProxyKartenterminalId");

                    // Lets queries that filter or sort on Timestamp alone, across all terminals,
                    // use an index seek instead of a full scan.
                    b.HasIndex("Timestamp");

                    // Ascending terminal key, descending Timestamp: for WHERE
                    // ProxyKartenterminalId = 5 ORDER BY Timestamp DESC the newest entries of
                    // terminal 5 come first in index order, so SQL Server needs no extra sort.
                    b.HasIndex("ProxyKartenterminalId", "Timestamp")
                        .IsDescending(false, true);

                    b.ToTable("ProxyKartenterminalLog", (string)null);
                });

            // Role names are required and capped at 64 characters. Benutzer and RollenBerechtigung
            // both cascade from this table, so deleting a role removes its users and its
            // permission links.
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

                    // Seeds four roles with keys -1 to -4. Only Administrator (-1) receives
                    // permission links in the RollenBerechtigung seed; the other three start
                    // without any.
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

            // Join table between Rolle and Berechtigung with its own IDENTITY key. Unlike the two
            // group join tables it has no unique index over the pair, so the same permission can
            // be linked to a role twice; each side has its own convention index.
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

                    // Seeds 34 links, one for each seeded Berechtigung, all to RolleId -1, giving
                    // Administrator every seeded permission. Each row reuses the permission's key
                    // as its own, e.g. RollenBerechtigungId -117 links BerechtigungId -117 to role
                    // -1, so adding a seeded permission needs a matching link here for the
                    // Administrator to get it.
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

            // Belongs to a Mandant through a required, cascading key and is parent of Boarding and
            // BoardingStatistik, which cascade from it. CIDR is required text, and the schema does
            // not check its format.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SubnetId"));

                    // Database default true combined with ValueGeneratedOnAdd: EF omits the value
                    // whenever it equals bool's CLR default. So an entity inserted with Active set
                    // to false is not sent as false; the column default applies and the row is
                    // stored with Active true, while true is sent and stored as true. Later
                    // updates write false normally.
                    b.Property<bool>("Active")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bit")
                        .HasDefaultValue(true);

                    b.Property<string>("CIDR")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("MandantId")
                        .HasColumnType("int");

                    // OwnIpAddress and StandardAdminPin are nullable, so a Subnet can be stored
                    // with only its CIDR, its Mandant and the Active flag.
                    b.Property<string>("OwnIpAddress")
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("StandardAdminPin")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("SubnetId");

                    b.HasIndex("MandantId");

                    b.ToTable("Subnet", (string)null);
                });

            // The relationship pass starts here and reopens entities already declared above. This
            // optional link has no OnDelete, which gives EF's default for optional relationships:
            // EF sets the key to null on tracked Konnektor rows, while the database constraint
            // takes no action, so deleting a configuration still referenced by an untracked
            // Konnektor fails.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId");

                    // Navigation records that the dependent type has a property named
                    // WireguardConfiguration for this relationship; WithMany() without an argument
                    // means the principal has no collection pointing back.
                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    // The pattern used by most blocks below: a required foreign key, matching the
                    // non-nullable int column, with ON DELETE CASCADE in the database, so SQL
                    // Server removes these rows itself even when EF has not loaded them.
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

            // Second step of the Kontext chain. Example: deleting a Konnektor with two
            // KonnektorKontext rows, each holding three KonnektorKarte rows, deletes 1 + 2 + 6 = 9
            // rows in these three tables, plus its other cascading children.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    b.HasOne("TMS.Konnektor.Models.KonnektorKontext", "KonnektorKontext")
                        .WithMany()
                        .HasForeignKey("KonnektorKontextId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKontext");
                });

            // Cascades terminals from their Kontext; KonnektorKartenterminalProduktInfo and
            // KonnektorWorkplace then cascade from each terminal, so one Konnektor delete can
            // reach four levels down.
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

            // Links the Kontext chain to its root; removing this cascade would make a Konnektor
            // with any Kontext rows undeletable until those rows are removed first.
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

            // Second step of the service chain: a Konnektor delete removes its
            // KonnektorServiceInfo rows, and each of those removes its KonnektorServiceVersion
            // rows.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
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

            // The only cascading relationship out of WireguardConfiguration; Konnektor's link to
            // the same table, above, has no ON DELETE action, so the two dependents behave
            // differently when a configuration is deleted.
            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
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

            // Two cascading parents: deleting a Mandant or a Rolle deletes its users, and each
            // user's Benutzerhistorie rows go with them.
            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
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

            // Subnet cascades to Boarding, but the WireGuardKartenterminal link is optional with
            // no ON DELETE action; a cascade that reaches a WireGuardKartenterminal still
            // referenced by a Boarding row fails in the database unless EF has already nulled that
            // key on a tracked Boarding.
            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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

            // Three cascading parents on one table. SQL Server rejects a migration that gives a
            // table two cascade paths from the same source table, e.g. a cascading key from Gruppe
            // to Mandant would reach Ereignisaktion both directly and through Gruppe and fail; any
            // new cascading key needs this check.
            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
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

            // The key column is named explicitly because EreignisaktionRefId does not match the
            // name EF would infer from the Ereignisaktion navigation.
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

            // Kartenterminal cascades from Mandant, so a Mandant delete reaches every terminal
            // and, through it, its AdditionalInfo, group links, marks, history and configuration
            // reports.
            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

            // Both sides of this join table cascade; with the unique pair index the membership row
            // disappears as soon as either its Gruppe or its Kartenterminal is deleted.
            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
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

            // Optional link with no OnDelete, so EF's null-setting default applies: deleting a
            // Gruppe clears GruppeId only on Konfiguration rows EF is tracking, and the database
            // refuses the delete while an untracked Konfiguration still points at it.
            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            // Two cascading parents; the Kartenterminal side is reached from Mandant and the
            // Konfiguration side has no cascade from above, so the table still has a single
            // cascade path from any one source.
            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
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

            // Two cascading parents from separate roots: the Boarding side descends from Mandant
            // through Subnet, while Konnektor has no cascade into it, so a ProxyKartenterminal is
            // deleted along either path.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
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

            // Completes the proxy chain: deleting a ProxyKartenterminal, directly or by cascade
            // from its Boarding or Konnektor, removes all its log rows in the same statement.
            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminalLog", b =>
                {
                    b.HasOne("TerminalManagementsystem.Models.ProxyKartenterminal", "ProxyKartenterminal")
                        .WithMany()
                        .HasForeignKey("ProxyKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProxyKartenterminal");
                });

            // Both sides cascade, so deleting a Berechtigung removes its role links and deleting a
            // Rolle removes its links as well as, through the Benutzer relationship, its users.
            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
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

            // Final cascade from Mandant. A Mandant delete removes its Benutzer with their
            // history, its Kartenterminal rows with their five child tables, its Ereignisaktion
            // rows with their history and summaries, and its Subnet rows with BoardingStatistik,
            // Boarding, ProxyKartenterminal and ProxyKartenterminalLog; deleting Mandant -1 also
            // removes the seeded Admin user.
            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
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
