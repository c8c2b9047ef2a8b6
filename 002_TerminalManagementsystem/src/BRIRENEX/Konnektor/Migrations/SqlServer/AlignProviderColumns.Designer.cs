#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    [DbContext(typeof(SqlServerTMSContext))]
    [Migration("20261016082338_AlignProviderColumns")]
    partial class AlignProviderColumns
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("TMS.Konnektor.Models.KarteVerwaltet", b =>
                {
                    b.Property<int>("KarteGesammeltId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KarteGesammeltId"));
                    b.Property<string>("ATRVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("COSVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("CardHolderName").HasColumnType("nvarchar(max)");
                    b.Property<string>("CardPTPersVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("CardType").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("CertificateExpirationDate").HasColumnType("datetime2");
                    b.Property<string>("DataStructureVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("GDOVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("ICCSN").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("KVNR").HasColumnType("nvarchar(max)");
                    b.Property<string>("KartenPin").HasColumnType("nvarchar(max)");
                    b.Property<string>("KeyInfoVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("LoggingVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("ObjectSystemVersion").HasColumnType("nvarchar(max)");
                    b.HasKey("KarteGesammeltId");
                    b.ToTable("KarteVerwaltet");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
                    b.Property<int>("KonnektorId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorId"));
                    b.Property<string>("Benutzer").HasColumnType("nvarchar(max)");
                    b.Property<string>("Beschreibung").HasColumnType("nvarchar(max)");
                    b.Property<string>("Bezeichnung").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("ClientAutMandatory").HasColumnType("bit");
                    b.Property<string>("ClientAutModus").HasColumnType("nvarchar(max)");
                    b.Property<string>("HttpSDS").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("IPAddress").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("KonnektorCert").HasColumnType("nvarchar(max)");
                    b.Property<string>("Konnektorname").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("LANStatus").HasColumnType("bit");
                    b.Property<DateTime>("LANTimestamp").HasColumnType("datetime2");
                    b.Property<string>("Passwort").HasColumnType("nvarchar(max)");
                    b.Property<bool>("SISStatus").HasColumnType("bit");
                    b.Property<DateTime>("SISTimestamp").HasColumnType("datetime2");
                    b.Property<bool>("TIStatus").HasColumnType("bit");
                    b.Property<DateTime>("TITimestamp").HasColumnType("datetime2");
                    b.Property<bool>("TLSMandatory").HasColumnType("bit");
                    b.Property<int?>("WireguardConfigurationId").HasColumnType("int");
                    b.HasKey("KonnektorId");
                    b.HasIndex("WireguardConfigurationId");
                    b.ToTable("Konnektor");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorAdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"));
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<string>("content").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("subject").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("ZusatzinfoId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorAdditionalInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorBetriebsstatus", b =>
                {
                    b.Property<int>("KonnektorBetriebsstatusId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorBetriebsstatusId"));
                    b.Property<string>("Beschreibung").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ErrorCondition").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ErrorType").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<string>("Severity").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("ValidFrom").HasColumnType("datetime2");
                    b.HasKey("KonnektorBetriebsstatusId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorBetriebsstatus");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorClientConnection", b =>
                {
                    b.Property<int>("KonnektorClientConnectionId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorClientConnectionId"));
                    b.Property<string>("ClientCert").HasColumnType("nvarchar(max)");
                    b.Property<string>("ClientPasswort").HasColumnType("nvarchar(max)");
                    b.Property<string>("ClientSystemId").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ClientUser").HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.HasKey("KonnektorClientConnectionId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorClientConnection");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKarte", b =>
                {
                    b.Property<int>("KonnektorKarteId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKarteId"));
                    b.Property<string>("ATRVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("COSVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("CardHandle").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("CardHolderName").HasColumnType("nvarchar(max)");
                    b.Property<string>("CardPTPersVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("CardType").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("CertificateExpirationDate").HasColumnType("datetime2");
                    b.Property<string>("CtId").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("DataStructureVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("GDOVersion").HasColumnType("nvarchar(max)");
                    b.Property<DateTime?>("GetCardTimeStamp").HasColumnType("datetime2");
                    b.Property<DateTime>("GetPin2StatusTimestamp")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2")
                        .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));
                    b.Property<DateTime>("GetPinStatusTimestamp").HasColumnType("datetime2");
                    b.Property<string>("ICCSN").HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("InsertTime").HasColumnType("datetime2");
                    b.Property<string>("KVNR").HasColumnType("nvarchar(max)");
                    b.Property<string>("KeyInfoVersion").HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorKontextId").HasColumnType("int");
                    b.Property<string>("LoggingVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("ObjectSystemVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("Pin2Status").HasColumnType("nvarchar(max)");
                    b.Property<string>("PinStatus").HasColumnType("nvarchar(max)");
                    b.Property<string>("SlotId").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorKarteId");
                    b.HasIndex("KonnektorKontextId");
                    b.ToTable("KonnektorKarte");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminal", b =>
                {
                    b.Property<int>("KonnektorKartenterminalId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalId"));
                    b.Property<string>("CardTerminalName").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("Connected").HasColumnType("bit");
                    b.Property<string>("CtId").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("GetTerminalTimeStamp").HasColumnType("datetime2");
                    b.Property<string>("IPAddress").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("IS_PHYSICAL").HasColumnType("bit");
                    b.Property<int>("KonnektorKontextId").HasColumnType("int");
                    b.Property<string>("MACAddress").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Slots").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorKartenterminalId");
                    b.HasIndex("KonnektorKontextId");
                    b.ToTable("KonnektorKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKartenterminalProduktInfo", b =>
                {
                    b.Property<int>("KonnektorKartenterminalProduktInfoId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKartenterminalProduktInfoId"));
                    b.Property<DateTime>("InformationDate").HasColumnType("datetime2");
                    b.Property<int>("KonnektorKartenterminalId").HasColumnType("int");
                    b.Property<string>("ProductCode").HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductName").HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductType").HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductTypeVersion").HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductVendorID").HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductVendorName").HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductVersion").HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorKartenterminalProduktInfoId");
                    b.HasIndex("KonnektorKartenterminalId");
                    b.ToTable("KonnektorKartenterminalProduktInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorKontext", b =>
                {
                    b.Property<int>("KonnektorKontextId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorKontextId"));
                    b.Property<string>("ClientSystemId").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ClientSystemInternalId").HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<string>("MandantId").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("MandantInternalId").HasColumnType("nvarchar(max)");
                    b.Property<string>("WorkplaceId").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("WorkplaceInternalId").HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorKontextId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorKontext");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorProduktInfo", b =>
                {
                    b.Property<int>("KonnektorProduktInfoId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorProduktInfoId"));
                    b.Property<DateTime>("InformationDate").HasColumnType("datetime2");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<string>("ProductCode").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductName").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductType").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductTypeVersion").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductVendorID").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductVendorName").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("ProductVersion").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorProduktInfoId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorProduktInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceInfo", b =>
                {
                    b.Property<int>("KonnektorServiceInfoId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorServiceInfoId"));
                    b.Property<string>("Abstract").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<string>("ServiceName").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorServiceInfoId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorServiceInfo");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorServiceVersion", b =>
                {
                    b.Property<int>("KonnektorServiceVersionId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorServiceVersionId"));
                    b.Property<string>("Abstract").HasColumnType("nvarchar(max)");
                    b.Property<string>("Endpoint").HasColumnType("nvarchar(max)");
                    b.Property<string>("EndpointTLS").HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorServiceInfoId").HasColumnType("int");
                    b.Property<string>("TargetNamespace").HasColumnType("nvarchar(max)");
                    b.Property<string>("Version").HasColumnType("nvarchar(max)");
                    b.Property<string>("WSDL").HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorServiceVersionId");
                    b.HasIndex("KonnektorServiceInfoId");
                    b.ToTable("KonnektorServiceVersion");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.KonnektorWorkplace", b =>
                {
                    b.Property<int>("KonnektorWorkplaceId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorWorkplaceId"));
                    b.Property<int>("KonnektorKartenterminalId").HasColumnType("int");
                    b.Property<string>("WorkplaceId").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorWorkplaceId");
                    b.HasIndex("KonnektorKartenterminalId");
                    b.ToTable("KonnektorWorkplace");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireGuardKartenterminal", b =>
                {
                    b.Property<int>("WireGuardKartenterminalId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireGuardKartenterminalId"));
                    b.Property<string>("Name").IsRequired().HasMaxLength(200).HasColumnType("nvarchar(200)");
                    b.Property<string>("RawConfigContent").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("Taken").ValueGeneratedOnAdd().HasColumnType("bit").HasDefaultValue(false);
                    b.Property<int>("WireguardConfigurationId").HasColumnType("int");
                    b.HasKey("WireGuardKartenterminalId");
                    b.HasIndex("WireguardConfigurationId");
                    b.ToTable("WireGuardKartenterminal");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.WireguardConfiguration", b =>
                {
                    b.Property<int>("WireguardConfigurationId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("WireguardConfigurationId"));
                    b.Property<DateTime?>("ActivStatusSince").HasColumnType("datetime2");
                    b.Property<bool>("Active").ValueGeneratedOnAdd().HasColumnType("bit").HasDefaultValue(false);
                    b.Property<DateTime?>("CreationTime").HasColumnType("datetime2");
                    b.Property<string>("Name").IsRequired().HasMaxLength(200).HasColumnType("nvarchar(200)");
                    b.Property<string>("RawConfigContent").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Target").HasMaxLength(50).HasColumnType("nvarchar(50)");
                    b.HasKey("WireguardConfigurationId");
                    b.ToTable("WireguardConfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.AdditionalInfo", b =>
                {
                    b.Property<int>("ZusatzinfoId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ZusatzinfoId"));
                    b.Property<int>("KartenterminalId").HasColumnType("int");
                    b.Property<string>("content").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("subject").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("ZusatzinfoId");
                    b.HasIndex("KartenterminalId");
                    b.ToTable("AdditionalInfo");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzer", b =>
                {
                    b.Property<int>("BenutzerId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BenutzerId"));
                    b.Property<bool>("Aktiv").HasColumnType("bit");
                    b.Property<bool>("Benachrichtigung").HasColumnType("bit");
                    b.Property<string>("Benutzername").IsRequired().HasMaxLength(32).HasColumnType("nvarchar(32)");
                    b.Property<string>("EMail").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("FirstLogin").HasColumnType("bit");
                    b.Property<DateTime>("Gueltigkeit").HasColumnType("datetime2");
                    b.Property<string>("HashPw").IsRequired().HasMaxLength(64).HasColumnType("nvarchar(64)");
                    b.Property<int>("MandantId").HasColumnType("int");
                    b.Property<int>("RolleId").HasColumnType("int");
                    b.Property<string>("Salt").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("SecondFA").HasColumnType("bit");
                    b.Property<string>("Token").HasColumnType("nvarchar(max)");
                    b.Property<bool>("Totp").ValueGeneratedOnAdd().HasColumnType("bit").HasDefaultValue(false);
                    b.HasKey("BenutzerId");
                    b.HasIndex("MandantId");
                    b.HasIndex("RolleId");
                    b.ToTable("Benutzer");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Benutzerhistorie", b =>
                {
                    b.Property<int>("BenutzerhistorieId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BenutzerhistorieId"));
                    b.Property<string>("Aktion").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("BenutzerId").HasColumnType("int");
                    b.Property<DateTime>("DatumZeit").HasColumnType("datetime2");
                    b.Property<string>("Fehler").HasColumnType("nvarchar(max)");
                    b.HasKey("BenutzerhistorieId");
                    b.HasIndex("BenutzerId");
                    b.ToTable("Benutzerhistorie");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Berechtigung", b =>
                {
                    b.Property<int>("BerechtigungId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BerechtigungId"));
                    b.Property<string>("Funktion").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Funktionsname").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("BerechtigungId");
                    b.ToTable("Berechtigung");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Boarding", b =>
                {
                    b.Property<int>("BoardingId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingId"));
                    b.Property<string>("ActiveInterface").HasColumnType("nvarchar(max)");
                    b.Property<bool>("AlreadyImported").HasColumnType("bit");
                    b.Property<string>("Benutzer").HasColumnType("nvarchar(max)");
                    b.Property<bool>("BoardedByUdp").HasColumnType("bit");
                    b.Property<DateTime>("FirstConnected").HasColumnType("datetime2");
                    b.Property<DateTime>("FirstNotConnected").HasColumnType("datetime2");
                    b.Property<DateTime>("FirstNotOnline").HasColumnType("datetime2");
                    b.Property<DateTime>("FirstOnline").HasColumnType("datetime2");
                    b.Property<string>("Hersteller").HasColumnType("nvarchar(max)");
                    b.Property<string>("IpAdresse").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Konnektor").HasColumnType("nvarchar(max)");
                    b.Property<string>("MacAdresse").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("NetworkMacAdresse").HasColumnType("nvarchar(max)");
                    b.Property<string>("Passwort").HasColumnType("nvarchar(max)");
                    b.Property<string>("SICCTName").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("SerialNumber").HasColumnType("nvarchar(max)");
                    b.Property<int>("SubnetId").HasColumnType("int");
                    b.Property<string>("Version").HasColumnType("nvarchar(max)");
                    b.Property<int?>("WireguardKartenterminalId").HasColumnType("int");
                    b.Property<bool>("licensed").HasColumnType("bit");
                    b.HasKey("BoardingId");
                    b.HasIndex("SubnetId");
                    b.HasIndex("WireguardKartenterminalId");
                    b.ToTable("Boarding");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.BoardingStatistik", b =>
                {
                    b.Property<int>("BoardingStatistikId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("BoardingStatistikId"));
                    b.Property<int>("AnzKtsGef").HasColumnType("int");
                    b.Property<int>("AnzKtsGel").HasColumnType("int");
                    b.Property<int>("AnzKtsNGef").HasColumnType("int");
                    b.Property<int>("AnzKtsNeu").HasColumnType("int");
                    b.Property<int>("AnzNetzAdressen").HasColumnType("int");
                    b.Property<int>("AnzPings").HasColumnType("int");
                    b.Property<int>("AnzUdps").HasColumnType("int");
                    b.Property<int>("BoardingDurationInMs").HasColumnType("int");
                    b.Property<DateTime>("BoardingTimestamp").HasColumnType("datetime2");
                    b.Property<int>("SubnetId").HasColumnType("int");
                    b.HasKey("BoardingStatistikId");
                    b.HasIndex("SubnetId");
                    b.ToTable("BoardingStatistik");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.DashboardOrder", b =>
                {
                    b.Property<int>("DashboardOrderId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("DashboardOrderId"));
                    b.Property<string>("Benutzer").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Order").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("DashboardOrderId");
                    b.ToTable("DashboardOrder");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignis", b =>
                {
                    b.Property<int>("EreignisId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisId"));
                    b.Property<string>("Beschreibung").HasColumnType("nvarchar(max)");
                    b.Property<string>("Ereignisname").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Typ").HasColumnType("nvarchar(max)");
                    b.HasKey("EreignisId");
                    b.ToTable("Ereignis");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisaktion", b =>
                {
                    b.Property<int>("EreignisaktionId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisaktionId"));
                    b.Property<string>("Aktionsname").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("Aktiv").HasColumnType("bit");
                    b.Property<string>("DaysOfWeek").HasColumnType("nvarchar(max)");
                    b.Property<string>("Emails").HasColumnType("nvarchar(max)");
                    b.Property<int>("EreignisId").HasColumnType("int");
                    b.Property<int>("ExecutionPeriodInMin").HasColumnType("int");
                    b.Property<bool?>("ForceExecution").HasColumnType("bit");
                    b.Property<int>("GruppeId").HasColumnType("int");
                    b.Property<bool>("InExecution").HasColumnType("bit");
                    b.Property<DateTime?>("LastExecution").HasColumnType("datetime2");
                    b.Property<int?>("LastExecutionDuration").HasColumnType("int");
                    b.Property<DateTime?>("LastExecutionErrorTime").HasColumnType("datetime2");
                    b.Property<DateTime?>("LastWarning").HasColumnType("datetime2");
                    b.Property<int>("MandantId").HasColumnType("int");
                    b.Property<DateTime>("NextExecution").HasColumnType("datetime2");
                    b.Property<DateTime?>("NextWarning").HasColumnType("datetime2");
                    b.Property<string>("Parameterwert").HasColumnType("nvarchar(max)");
                    b.Property<int>("WarningPeriodInMin").HasColumnType("int");
                    b.Property<TimeSpan>("WindowOfDayEnd").HasColumnType("time");
                    b.Property<TimeSpan>("WindowOfDayStart").HasColumnType("time");
                    b.HasKey("EreignisaktionId");
                    b.HasIndex("EreignisId");
                    b.HasIndex("GruppeId");
                    b.HasIndex("MandantId");
                    b.ToTable("Ereignisaktion");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisgesamtbericht", b =>
                {
                    b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));
                    b.Property<int>("AnzahlAktionen").HasColumnType("int");
                    b.Property<int>("AnzahlAktionenNOK").HasColumnType("int");
                    b.Property<int>("EreignisaktionRefId").HasColumnType("int");
                    b.Property<DateTime>("ZeitBis").HasColumnType("datetime2");
                    b.Property<DateTime>("ZeitVon").HasColumnType("datetime2");
                    b.HasKey("Id");
                    b.HasIndex("EreignisaktionRefId");
                    b.ToTable("Ereignisgesamtbericht");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignishistorie", b =>
                {
                    b.Property<int>("EreignishistorieId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignishistorieId"));
                    b.Property<int>("EreignisaktionId").HasColumnType("int");
                    b.Property<string>("EreignisergebnisInJson").HasColumnType("nvarchar(max)");
                    b.Property<string>("Fehlerstatus").HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("Timestamp").HasColumnType("datetime2");
                    b.HasKey("EreignishistorieId");
                    b.HasIndex("EreignisaktionId");
                    b.ToTable("Ereignishistorie");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Ereignisparameter", b =>
                {
                    b.Property<int>("EreignisparameterId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("EreignisparameterId"));
                    b.Property<string>("Beschreibung").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("EreignisId").HasColumnType("int");
                    b.Property<string>("KurzeBeschreibung").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Parameterdefault").HasColumnType("nvarchar(max)");
                    b.Property<string>("Parametername").HasColumnType("nvarchar(max)");
                    b.Property<string>("Parametertyp").HasColumnType("nvarchar(max)");
                    b.HasKey("EreignisparameterId");
                    b.HasIndex("EreignisId");
                    b.ToTable("Ereignisparameter");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Gruppe", b =>
                {
                    b.Property<int>("GruppeId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("GruppeId"));
                    b.Property<string>("Beschreibung").HasColumnType("nvarchar(max)");
                    b.Property<string>("Gruppenname").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Gruppentyp").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("GruppeId");
                    b.ToTable("Gruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminal", b =>
                {
                    b.Property<int>("KartenterminalId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KartenterminalId"));
                    b.Property<string>("ActiveInterface").HasColumnType("nvarchar(max)");
                    b.Property<string>("Benutzer").HasColumnType("nvarchar(max)");
                    b.Property<int>("BoardingId").HasColumnType("int");
                    b.Property<int>("Erreichbar").HasColumnType("int");
                    b.Property<DateTime>("ErreichbarkeitStartzeit").HasColumnType("datetime2");
                    b.Property<string>("Hersteller").HasColumnType("nvarchar(max)");
                    b.Property<string>("IpAdresse").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("MacAdresse").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("MandantId").HasColumnType("int");
                    b.Property<int>("NichtErreichbar").HasColumnType("int");
                    b.Property<string>("Passwort").HasColumnType("nvarchar(max)");
                    b.Property<string>("SICCTName").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("SerialNumber").HasColumnType("nvarchar(max)");
                    b.Property<string>("SmcbPin").HasColumnType("nvarchar(max)");
                    b.Property<string>("Version").HasColumnType("nvarchar(max)");
                    b.HasKey("KartenterminalId");
                    b.HasIndex("MandantId");
                    b.ToTable("Kartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalGruppe", b =>
                {
                    b.Property<int>("KartenterminalGruppeId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KartenterminalGruppeId"));
                    b.Property<int>("GruppeId").HasColumnType("int");
                    b.Property<int>("KartenterminalId").HasColumnType("int");
                    b.HasKey("KartenterminalGruppeId");
                    b.HasIndex("KartenterminalId");
                    b.HasIndex("GruppeId", "KartenterminalId").IsUnique();
                    b.ToTable("KartenterminalGruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KartenterminalMark", b =>
                {
                    b.Property<int>("CardterminalMarkId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("CardterminalMarkId"));
                    b.Property<string>("Benutzer").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("KartenterminalId").HasColumnType("int");
                    b.Property<string>("MarkName").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("CardterminalMarkId");
                    b.HasIndex("KartenterminalId");
                    b.ToTable("KartenterminalMark");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Kartenterminalhistorie", b =>
                {
                    b.Property<int>("KThistorieId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KThistorieId"));
                    b.Property<string>("Aktion").HasColumnType("nvarchar(max)");
                    b.Property<string>("Benutzer").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("DatumZeit").HasColumnType("datetime2");
                    b.Property<int>("KartenterminalId").HasColumnType("int");
                    b.HasKey("KThistorieId");
                    b.HasIndex("KartenterminalId");
                    b.ToTable("Kartenterminalhistorie");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Konfiguration", b =>
                {
                    b.Property<int>("KonfigurationId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationId"));
                    b.Property<string>("Benutzer").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int?>("GruppeId").HasColumnType("int");
                    b.Property<bool>("InExecution").HasColumnType("bit");
                    b.Property<DateTime?>("LastExecution").HasColumnType("datetime2");
                    b.Property<DateTime?>("NextExecution").HasColumnType("datetime2");
                    b.Property<string>("ScriptRequest").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Scriptname").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonfigurationId");
                    b.HasIndex("GruppeId");
                    b.ToTable("Konfiguration");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonfigurationReport", b =>
                {
                    b.Property<int>("KonfigurationReportId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonfigurationReportId"));
                    b.Property<DateTime>("EndExecution").HasColumnType("datetime2");
                    b.Property<int>("KartenterminalId").HasColumnType("int");
                    b.Property<int>("KonfigurationId").HasColumnType("int");
                    b.Property<string>("ScriptResponse").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("StartExecution").HasColumnType("datetime2");
                    b.HasKey("KonfigurationReportId");
                    b.HasIndex("KartenterminalId");
                    b.HasIndex("KonfigurationId");
                    b.ToTable("KonfigurationReport");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorGruppe", b =>
                {
                    b.Property<int>("KonnektorGruppeId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorGruppeId"));
                    b.Property<int>("GruppeId").HasColumnType("int");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.HasKey("KonnektorGruppeId");
                    b.HasIndex("KonnektorId");
                    b.HasIndex("GruppeId", "KonnektorId").IsUnique();
                    b.ToTable("KonnektorGruppe");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.KonnektorMark", b =>
                {
                    b.Property<int>("KonnektorMarkId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("KonnektorMarkId"));
                    b.Property<string>("Benutzer").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<string>("MarkName").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("KonnektorMarkId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("KonnektorMark");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Mandant", b =>
                {
                    b.Property<int>("MandantId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MandantId"));
                    b.Property<string>("Kontakt").HasColumnType("nvarchar(max)");
                    b.Property<string>("Kundenname").HasColumnType("nvarchar(max)");
                    b.Property<string>("Mandantenname").IsRequired().HasMaxLength(32).HasColumnType("nvarchar(32)");
                    b.Property<int>("ParentMandantId").HasColumnType("int");
                    b.HasKey("MandantId");
                    b.ToTable("Mandant");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.PageColumnVisibility", b =>
                {
                    b.Property<int>("PageColumnOrderId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("PageColumnOrderId"));
                    b.Property<string>("Benutzer").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("SeitenName").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<bool>("Sichtbar").HasColumnType("bit");
                    b.Property<string>("Spaltenbezeichnung").IsRequired().HasColumnType("nvarchar(max)");
                    b.HasKey("PageColumnOrderId");
                    b.ToTable("PageColumnVisibility");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Parameter", b =>
                {
                    b.Property<int>("ParameterId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ParameterId"));
                    b.Property<string>("ParameterDefault").HasColumnType("nvarchar(max)");
                    b.Property<string>("Parameterbeschreibung").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Parametername").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<string>("Parameterwert").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int?>("ParentParameterId").HasColumnType("int");
                    b.HasKey("ParameterId");
                    b.ToTable("Parameter");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminal", b =>
                {
                    b.Property<int>("ProxyKartenterminalId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ProxyKartenterminalId"));
                    b.Property<int>("BoardingId").HasColumnType("int");
                    b.Property<int>("KonnektorId").HasColumnType("int");
                    b.Property<bool>("activated").HasColumnType("bit");
                    b.Property<bool>("connected").HasColumnType("bit");
                    b.Property<string>("tcpIp").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("tcpPort").HasColumnType("int");
                    b.Property<string>("udpIp").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("udpPort").HasColumnType("int");
                    b.HasKey("ProxyKartenterminalId");
                    b.HasIndex("BoardingId");
                    b.HasIndex("KonnektorId");
                    b.ToTable("ProxyKartenterminal");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.ProxyKartenterminalLog", b =>
                {
                    b.Property<int>("ProxyKartenterminalLogId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("ProxyKartenterminalLogId"));
                    b.Property<string>("Log").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("ProxyKartenterminalId").HasColumnType("int");
                    b.Property<string>("Severity").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<DateTime>("Timestamp").HasColumnType("datetime2");
                    b.HasKey("ProxyKartenterminalLogId");
                    b.HasIndex("ProxyKartenterminalId");
                    b.HasIndex("Timestamp");
                    b.HasIndex("ProxyKartenterminalId", "Timestamp").IsDescending(false, true);
                    b.ToTable("ProxyKartenterminalLog");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Rolle", b =>
                {
                    b.Property<int>("RolleId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RolleId"));
                    b.Property<string>("Rollenname").IsRequired().HasMaxLength(64).HasColumnType("nvarchar(64)");
                    b.HasKey("RolleId");
                    b.ToTable("Rolle");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.RollenBerechtigung", b =>
                {
                    b.Property<int>("RollenBerechtigungId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RollenBerechtigungId"));
                    b.Property<int>("BerechtigungId").HasColumnType("int");
                    b.Property<int>("RolleId").HasColumnType("int");
                    b.HasKey("RollenBerechtigungId");
                    b.HasIndex("BerechtigungId");
                    b.HasIndex("RolleId");
                    b.ToTable("RollenBerechtigung");
                });

            modelBuilder.Entity("TerminalManagementsystem.Models.Subnet", b =>
                {
                    b.Property<int>("SubnetId").ValueGeneratedOnAdd().HasColumnType("int");
                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("SubnetId"));
                    b.Property<bool>("Active").ValueGeneratedOnAdd().HasColumnType("bit").HasDefaultValue(true);
                    b.Property<string>("CIDR").IsRequired().HasColumnType("nvarchar(max)");
                    b.Property<int>("MandantId").HasColumnType("int");
                    b.Property<string>("OwnIpAddress").HasColumnType("nvarchar(max)");
                    b.Property<string>("StandardAdminPin").HasColumnType("nvarchar(max)");
                    b.HasKey("SubnetId");
                    b.HasIndex("MandantId");
                    b.ToTable("Subnet");
                });

            modelBuilder.Entity("TMS.Konnektor.Models.Konnektor", b =>
                {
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
        }
    }
}
