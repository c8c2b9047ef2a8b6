using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class Baseline : Migration
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    b.Property<int>("KarteGesammeltId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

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

                    b.HasKey("KonnektorId");

                    b.ToTable("Konnektor");
                });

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

                    b.Property<DateTime?>("GetCardTimeStamp")
                        .HasColumnType("timestamp without time zone");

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

                    b.Property<string>("PinStatus")
                        .HasColumnType("text");

                    b.Property<string>("SlotId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKarteId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKarte");
                });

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

                    b.Property<string>("Slots")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("KonnektorKartenterminalId");

                    b.HasIndex("KonnektorKontextId");

                    b.ToTable("KonnektorKartenterminal");
                });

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

                    b.HasKey("BenutzerId");

                    b.HasIndex("MandantId");

                    b.HasIndex("RolleId");

                    b.ToTable("Benutzer");
                });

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
                });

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

                    b.Property<bool>("licensed")
                        .HasColumnType("boolean");

                    b.HasKey("BoardingId");

                    b.HasIndex("SubnetId");

                    b.ToTable("Boarding");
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

                    b.HasIndex("KartenterminalId");

                    b.HasIndex("GruppeId", "KartenterminalId")
                        .IsUnique();

                    b.ToTable("KartenterminalGruppe");
                });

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
                });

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

                    b.HasKey("RollenBerechtigungId");

                    b.HasIndex("BerechtigungId");

                    b.HasIndex("RolleId");

                    b.ToTable("RollenBerechtigung");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("SubnetId"));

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
