using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    [DbContext(typeof(PostgresTMSContext))]
    [Migration("20261016082151_AddProxyKartenterminal")]
    partial class AddProxyKartenterminal
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // EF compares against this model when the next migration is added, so it must match
            // what Up creates; any difference would be added or dropped by that next migration.
            // The value 63 is PostgreSQL's limit on identifier length, and longer constraint or
            // index names are cut and marked with "~".
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // This sets identity-by-default as the key strategy for the whole model. PostgreSQL
            // fills keys from a sequence but still accepts an explicit value. Such an insert does
            // not advance the sequence, so a later generated key can collide with it.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Entities are named by string rather than by CLR type, so this model stays valid even
            // if the classes change. KarteVerwaltet has no relationship and is never removed by a
            // cascade.
            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    // This repeats the model-wide identity strategy for this key. Every entity
                    // below does the same for its own key.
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

                    // This is a non-nullable DateTime with no default, so EF always writes the
                    // property value. An unset value lands as 0001-01-01 00:00:00.
                    b.Property<DateTime>("CertificateExpirationDate")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("DataStructureVersion")
                        .HasColumnType("text");

                    b.Property<string>("GDOVersion")
                        .HasColumnType("text");

                    // ICCSN and CardType are the only required text columns here; inserting a null
                    // in either fails with a not-null violation.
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

                    // Passing (string)null gives no schema, so the table is created in whichever
                    // schema the connection's search path selects.
                    b.ToTable("KarteVerwaltet", (string)null);
                });

            // Deleting a Konnektor removes its additional info, status entries, client
            // connections, contexts with their cards and terminals, product and service info,
            // group links, marks, and proxy terminals with their logs.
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

                    b.Property<bool>("LANStatus")
                        .HasColumnType("boolean");

                    // The LAN, SIS and TI timestamps store no offset. Writers must use one clock,
                    // or comparisons between rows will be off by the zone difference.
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

                    // This is nullable, so a Konnektor can exist without a WireGuard
                    // configuration.
                    b.Property<int?>("WireguardConfigurationId")
                        .HasColumnType("integer");

                    b.HasKey("KonnektorId");

                    // PostgreSQL creates no index for referencing columns, so EF adds one per
                    // foreign key. That keeps joins and cascade checks from scanning whole tables.
                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("Konnektor", (string)null);
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("ZusatzinfoId"));

                    b.Property<int>("KonnektorId")
                        .HasColumnType("integer");

                    // Both content and subject are required. An empty string is accepted, but null
                    // is not.
                    b.Property<string>("content")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("subject")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("ZusatzinfoId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorAdditionalInfo", (string)null);
                });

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

                    // ValidFrom is required and carries no time zone, so ordering status rows by
                    // it only works if all writers use the same clock.
                    b.Property<DateTime>("ValidFrom")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("KonnektorBetriebsstatusId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("KonnektorBetriebsstatus", (string)null);
                });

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

                    // Unlike the other timestamps here this one is nullable, so a missing value is
                    // stored as null rather than as a placeholder date.
                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("timestamp without time zone");

                    // The database default writes 1970-01-01 00:00:00 when an insert omits this
                    // column. With ValueGeneratedOnAdd, EF omits it whenever the property still
                    // holds default(DateTime), so new rows read back 1970-01-01 rather than
                    // 0001-01-01.
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("timestamp without time zone")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

                    // This column has no default, unlike the Pin2 timestamp above. An unset value
                    // here is written as 0001-01-01 00:00:00.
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

                    b.ToTable("KonnektorKarte", (string)null);
                });

            // This entity hangs off KonnektorKontext. No key links it to Kartenterminal or
            // ProxyKartenterminal.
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

                    b.Property<bool>("IS_PHYSICAL")
                        .HasColumnType("boolean");

                    b.Property<int>("KonnektorKontextId")
                        .HasColumnType("integer");

                    b.Property<string>("MACAddress")
                        .IsRequired()
                        .HasColumnType("text");

                    // Slots is a single required text column, so all slots are held in one string.
                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal", (string)null);
                });

            // Every product field is nullable here, unlike KonnektorProduktInfo below, where each
            // one is required.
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

                    b.ToTable("KonnektorKartenterminalProduktInfo", (string)null);
                });

            // MandantId, ClientSystemId and WorkplaceId here are text and carry no foreign key. In
            // particular, MandantId does not refer to the integer key of the Mandant table.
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

                    b.ToTable("KonnektorKontext", (string)null);
                });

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

                    // All product fields are required, so an insert missing any of them fails.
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

                    b.ToTable("KonnektorProduktInfo", (string)null);
                });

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

                    b.ToTable("KonnektorServiceVersion", (string)null);
                });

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

                    b.ToTable("KonnektorWorkplace", (string)null);
                });

            // The Name limit is enforced by the column type. PostgreSQL rejects a longer value on
            // insert instead of cutting it, unless the excess is only spaces.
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

                    // Because false is also the CLR default, EF omits the column when Taken is
                    // false, and the database then writes the same false.
                    b.Property<bool>("Taken")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<int>("WireguardConfigurationId")
                        .HasColumnType("integer");

                    b.HasKey("WireGuardKartenterminalId");

                    b.HasIndex("WireguardConfigurationId");

                    b.ToTable("WireGuardKartenterminal", (string)null);
                });

            // Konnektor references this configuration optionally, while WireGuardKartenterminal
            // references it as required with a cascade.
            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("WireguardConfigurationId"));

                    b.Property<DateTime?>("ActivStatusSince")
                        .HasColumnType("timestamp without time zone");

                    // The default false matches the CLR default, so an insert writes false whether
                    // or not the property is set.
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

                    // Target is nullable and holds at most 50 characters; a longer value is
                    // rejected.
                    b.Property<string>("Target")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("WireguardConfigurationId");

                    b.ToTable("WireguardConfiguration", (string)null);
                });

            // This mirrors KonnektorAdditionalInfo column for column but belongs to
            // Kartenterminal; the two tables share no rows.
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

                    // At most 32 characters are allowed. A 33-character name fails the insert
                    // rather than being shortened.
                    b.Property<string>("Benutzername")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    b.Property<string>("EMail")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<bool>("FirstLogin")
                        .HasColumnType("boolean");

                    // Gueltigkeit is required. If it is left unset in code, it is stored as
                    // 0001-01-01 00:00:00.
                    b.Property<DateTime>("Gueltigkeit")
                        .HasColumnType("timestamp without time zone");

                    // At most 64 characters fit. For example, a 32-byte value written as hex is
                    // exactly 64 characters, while any longer text is rejected.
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

                    b.HasKey("BenutzerId");

                    // No unique index covers Benutzername, so the database does not stop two rows
                    // from having the same name.
                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer", (string)null);
                });

            // History rows cascade from Benutzer, so deleting a user, or its role or Mandant, also
            // deletes its history.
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

                    b.ToTable("Benutzerhistorie", (string)null);
                });

            // This is a standalone table. Only RollenBerechtigung points at it, and those rows
            // cascade away with it.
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
                });

            // Boarding requires a Subnet and may have a WireGuard terminal. ProxyKartenterminal
            // rows point here and go with it.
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

                    // The four First* timestamps are all required. A state never reached still
                    // needs a value, and an unset one is stored as 0001-01-01.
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

                    // IpAdresse, MacAdresse and SICCTName are the only required text columns; the
                    // rest may be null.
                    b.Property<string>("IpAdresse")
                        .IsRequired()
                        .HasColumnType("text");

                    // This is free text, not a foreign key. The proxy table links a Konnektor by
                    // its integer key instead, so the two can disagree.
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

                    // This is nullable, so a Boarding need not have a WireGuard terminal.
                    b.Property<int?>("WireguardKartenterminalId")
                        .HasColumnType("integer");

                    b.Property<bool>("licensed")
                        .HasColumnType("boolean");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.HasIndex("WireguardKartenterminalId");

                    b.ToTable("Boarding", (string)null);
                });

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

                    // This holds milliseconds in a 32-bit integer. Its maximum of 2,147,483,647 ms
                    // is about 24.8 days, and a longer duration does not fit.
                    b.Property<int>("BoardingDurationInMs")
                        .HasColumnType("integer");

                    b.Property<DateTime>("BoardingTimestamp")
                        .HasColumnType("timestamp without time zone");

                    b.Property<int>("SubnetId")
                        .HasColumnType("integer");

                    b.HasKey("BoardingStatistikId");

                    b.HasIndex("SubnetId");

                    b.ToTable("BoardingStatistik", (string)null);
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("DashboardOrderId"));

                    // Benutzer here is text, not a key to the Benutzer table. Renaming or deleting
                    // a user leaves these rows unchanged.
                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Order")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("DashboardOrderId");

                    b.ToTable("DashboardOrder", (string)null);
                });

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

                    // This is a period in minutes; for example, 1440 means once a day. No check
                    // stops zero or negative values.
                    b.Property<int>("ExecutionPeriodInMin")
                        .HasColumnType("integer");

                    // This nullable boolean stores three distinct states: null, false and true.
                    b.Property<bool?>("ForceExecution")
                        .HasColumnType("boolean");

                    b.Property<int>("GruppeId")
                        .HasColumnType("integer");

                    b.Property<bool>("InExecution")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastExecution")
                        .HasColumnType("timestamp without time zone");

                    // This is nullable, so an action that has never run can store null instead of
                    // a duration.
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

                    // TimeSpan maps to interval. For example, a window from 08:00 to 17:30 is
                    // stored as '08:00:00' and '17:30:00', but no check keeps the values under 24
                    // hours or Start before End.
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

                    // No constraint requires ZeitVon to come before ZeitBis.
                    b.Property<DateTime>("ZeitBis")
                        .HasColumnType("timestamp without time zone");

                    b.Property<DateTime>("ZeitVon")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("Id");

                    b.HasIndex("EreignisaktionRefId");

                    b.ToTable("Ereignisgesamtbericht", (string)null);
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("EreignishistorieId"));

                    b.Property<int>("EreignisaktionId")
                        .HasColumnType("integer");

                    // This is stored as text, not jsonb, so PostgreSQL keeps it verbatim and does
                    // not validate it as JSON.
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

                    b.ToTable("Ereignisparameter", (string)null);
                });

            // Event actions cascade from Gruppe, but configurations do not.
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

                    // No relationship is configured for BoardingId. The database does not check it
                    // against Boarding, and deleting a Boarding leaves the number in place.
                    b.Property<int>("BoardingId")
                        .HasColumnType("integer");

                    // Erreichbar and NichtErreichbar are integers, not booleans.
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

                    b.ToTable("Kartenterminal", (string)null);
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

                    // This index is needed because the unique index below leads with GruppeId.
                    b.HasIndex("KartenterminalId");

                    // A terminal can appear at most once per group, and a duplicate pair fails
                    // with a unique violation. The index leads with GruppeId, which is why
                    // KartenterminalId gets its own index above.
                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe", (string)null);
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalMark", b =>
                {
                    b.Property<int>("CardterminalMarkId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("CardterminalMarkId"));

                    // Benutzer is free text, so marks survive the deletion of the user they name.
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

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    b.Property<int>("KThistorieId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("KThistorieId"));

                    b.Property<string>("Aktion")
                        .HasColumnType("text");

                    // Benutzer is required free text with no key to the Benutzer table.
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

            // GruppeId is optional, so a configuration can exist without a group.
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

                    // Both ScriptRequest and Scriptname are required.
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

                    // ScriptResponse is required, so a report row can only be written once a
                    // response exists.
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

                    // A Konnektor can appear at most once per group. KonnektorId has a separate
                    // index because this one leads with GruppeId.
                    b.HasIndex("GruppeId", "KonnektorId")
                        .IsUnique();

                    b.ToTable("KonnektorGruppe", (string)null);
                });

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

            // Deleting a Mandant cascades widely. It removes its users with their history, event
            // actions with their reports and history, card terminals with their info, group links,
            // marks, history and configuration reports, and subnets with their statistics,
            // boardings, proxies and proxy logs.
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

                    // At most 32 characters are allowed; a longer name fails the insert.
                    b.Property<string>("Mandantenname")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)");

                    // This is a plain integer, not a foreign key. The database does not check that
                    // the parent exists, and because the column cannot be null, a top-level
                    // Mandant still stores some number here.
                    b.Property<int>("ParentMandantId")
                        .HasColumnType("integer");

                    b.HasKey("MandantId");

                    b.ToTable("Mandant", (string)null);
                });

            // Although the key is named PageColumnOrderId, no index makes the combination of user,
            // page and column unique.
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

                    // This is a nullable integer with no foreign key. The database does not check
                    // that the referenced parameter exists, and deleting a parent leaves the value
                    // behind.
                    b.Property<int?>("ParentParameterId")
                        .HasColumnType("integer");

                    b.HasKey("ParameterId");

                    b.ToTable("Parameter", (string)null);
                });

            // These columns must match the ProxyKartenterminal table created in Up.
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

                    // These are booleans with no database default, so an insert outside EF must
                    // supply both.
                    b.Property<bool>("activated")
                        .HasColumnType("boolean");

                    b.Property<bool>("connected")
                        .HasColumnType("boolean");

                    // The addresses are nullable while the ports are not, so a row can hold a port
                    // without an address.
                    b.Property<string>("tcpIp")
                        .HasColumnType("text");

                    // The ports are plain integers with no range check, so values outside 0–65535,
                    // including negatives, are stored as given.
                    b.Property<int>("tcpPort")
                        .HasColumnType("integer");

                    b.Property<string>("udpIp")
                        .HasColumnType("text");

                    b.Property<int>("udpPort")
                        .HasColumnType("integer");

                    b.HasKey("ProxyKartenterminalId");

                    b.HasIndex("BoardingId");

                    b.HasIndex("KonnektorId");

                    b.ToTable("ProxyKartenterminal", (string)null);
                });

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

                    // Severity is free text with no check constraint, so any string is accepted.
                    b.Property<string>("Severity")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("Timestamp")
                        .HasColumnType("timestamp without time zone");

                    b.HasKey("ProxyKartenterminalLogId");

                    b.HasIndex("ProxyKartenterminalId");

                    b.HasIndex("Timestamp");

                    // The flags false and true make Timestamp descending within each proxy id,
                    // matching the descending array in Up.
                    b.HasIndex("ProxyKartenterminalId", "Timestamp")
                        .IsDescending(false, true);

                    b.ToTable("ProxyKartenterminalLog", (string)null);
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Rolle", b =>
                {
                    b.Property<int>("RolleId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("RolleId"));

                    // At most 64 characters are allowed; a longer name is rejected.
                    b.Property<string>("Rollenname")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.HasKey("RolleId");

                    b.ToTable("Rolle", (string)null);
                });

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

                    // No unique index covers RolleId and BerechtigungId together, so the database
                    // accepts the same pairing more than once.
                    b.HasKey("RollenBerechtigungId");

                    b.HasIndex("BerechtigungId");

                    b.HasIndex("RolleId");

                    b.ToTable("RollenBerechtigung", (string)null);
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("SubnetId"));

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

                    // Subnet cascades from Mandant, and Boarding and BoardingStatistik cascade
                    // from Subnet.
                    b.HasIndex("MandantId");

                    b.ToTable("Subnet", (string)null);
                });

            // From here on, each block adds the foreign keys of an entity defined above.
            // WithMany() without an argument means the principal has no collection navigation, so
            // children are found by querying the dependent table.
            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    // The relation is optional and names no delete behavior, so EF's default for
                    // optional relations applies. Tracked Konnektor rows get their key set to
                    // null, but the database does not cascade, and it rejects the delete while
                    // untracked rows still reference the configuration.
                    b.HasOne("TMS.Konnektor.Models.WireguardConfiguration", "WireguardConfiguration")
                        .WithMany()
                        .HasForeignKey("WireguardConfigurationId");

                    b.Navigation("WireguardConfiguration");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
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

            // Cards hang off KonnektorKontext rather than Konnektor directly. Deleting a Konnektor
            // reaches them through its contexts.
            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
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
                    // This is a two-level cascade: Konnektor to context, context to terminal,
                    // terminal to product info.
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
                    // Service versions cascade from service info, which in turn cascades from
                    // Konnektor.
                    b.HasOne("TMS.Konnektor.Models.KonnektorServiceInfo", "KonnektorServiceInfo")
                        .WithMany()
                        .HasForeignKey("KonnektorServiceInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorServiceInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    // Workplace rows go with their KonnektorKartenterminal, and so also with its
                    // context and Konnektor.
                    b.HasOne("TMS.Konnektor.Models.KonnektorKartenterminal", "KonnektorKartenterminal")
                        .WithMany()
                        .HasForeignKey("KonnektorKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    // Deleting a WireguardConfiguration cascades to its WireGuard terminals.
                    // Boarding points at those terminals without a cascade, though, so the delete
                    // fails while any Boarding still references one of them, unless EF has that
                    // Boarding loaded and clears its key.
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
                    // Benutzer cascades from both Mandant and Rolle. Deleting a role deletes every
                    // user holding it, and with them their Benutzerhistorie rows.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Rolle is required, so a user cannot be saved without a valid role key.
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
                    // Boarding requires a Subnet. Deleting a subnet removes its boardings, then
                    // their proxies, then those proxies' logs.
                    b.HasOne("TerminalManagementsystem.Models.Subnet", "Subnet")
                        .WithMany()
                        .HasForeignKey("SubnetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This relation is optional and does not cascade. Deleting a WireGuard
                    // terminal nulls the key only on Boarding rows EF is tracking; otherwise the
                    // database rejects the delete.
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
                    // An event action has three required parents, and deleting an Ereignis, a
                    // Gruppe or a Mandant each removes the action together with its reports and
                    // history.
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
                    // The key column is named EreignisaktionRefId, so the relationship has to name
                    // it; the naming convention alone would not find it.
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
                    // Card terminals go with their Mandant, and with them every AdditionalInfo,
                    // group link, mark, history row and configuration report.
                    b.HasOne("TerminalManagementsystem.Models.Mandant", "Mandant")
                        .WithMany()
                        .HasForeignKey("MandantId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Mandant");
                });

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

            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    // Konfiguration's link to Gruppe is optional and has no cascade. A Gruppe with
                    // configurations still pointing at it can only be removed after those keys are
                    // cleared.
                    b.HasOne("TerminalManagementsystem.Models.Gruppe", "Gruppe")
                        .WithMany()
                        .HasForeignKey("GruppeId");

                    b.Navigation("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    // A report has two required parents. Deleting either the card terminal or the
                    // Konfiguration removes it.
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
                    // ProxyKartenterminal cascades from both Boarding and Konnektor. PostgreSQL
                    // allows the two paths, and whichever parent goes first removes the proxy and
                    // its logs.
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
                    // Log rows exist only while their proxy exists; deleting the proxy deletes
                    // them.
                    b.HasOne("TerminalManagementsystem.Models.ProxyKartenterminal", "ProxyKartenterminal")
                        .WithMany()
                        .HasForeignKey("ProxyKartenterminalId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProxyKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    // Deleting a Berechtigung or a Rolle removes the pairings that use it.
                    // Deleting a Rolle also removes the users holding it.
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
                    // Subnet requires a Mandant, and this link is where the Mandant cascade
                    // reaches boardings and proxies.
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
