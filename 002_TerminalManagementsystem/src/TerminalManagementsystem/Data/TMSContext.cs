/*
 * Entity Framework Core context that exposes each table as a DbSet, adds column defaults, lengths
 * and indexes, and seeds parameters and the rights model: permissions from two sources, four
 * roles, one tenant and one administrator account, with every seeded permission granted to the
 * administrator role. OnModelCreating runs the base configuration, seeds parameters and the
 * BackupRechteSeed permissions, then calls SeedRights before applying column settings. All seed
 * keys are negative, and the admin account takes its role and tenant ids from the two constants,
 * so those constants and the seeded role and tenant rows must agree.
 */
using System.Linq.Expressions;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Models;
using Microsoft.EntityFrameworkCore;

namespace TerminalManagementsystem.Data
{
    public class TMSContext : DbContext
    {
        /// <summary>
        /// Each tuple becomes one Berechtigung row and one RollenBerechtigung row with the same
        /// key, e.g. (-105, Konnektoren, Create) gives permission -105 and grant -105 linking role
        /// -1 to it. A new entry needs an unused negative id that also does not occur in
        /// BackupRechteSeed.Berechtigungen, because seed rows of one entity with equal keys make
        /// model building fail; changing an entry changes the seed data the next migration writes.
        /// </summary>
        private static readonly (int BerechtigungId, string Funktionsname, string Funktion)[] Permissions =
        {
            (-101, "API", "Read"),
            (-102, "Administration", "Read"),
            (-103, "Administration", "Change"),
            (-104, "Konnektoren", "Read"),
            (-105, "Konnektoren", "Create"),
            (-106, "Konnektoren", "Change"),
            (-107, "Konnektoren", "Delete"),
            (-108, "Karten", "Read"),
            (-109, "Karten", "Change"),
            (-110, "Karten", "Delete"),
            (-111, "Kartenterminals", "Read"),
            (-112, "Kartenterminals", "Create"),
            (-113, "Kartenterminals", "Change"),
            (-114, "Kartenterminals", "Delete"),
            (-115, "Boarding", "Read"),
            (-116, "Boarding", "Create"),
            (-117, "Boarding", "Change"),
            (-118, "Boarding", "Delete"),
            (-119, "Konfiguration", "Read"),
            (-120, "Konfiguration", "Create"),
            (-121, "Konfiguration", "Change"),
            (-122, "Konfiguration", "Delete"),
            (-123, "Monitoring", "Read"),
            (-124, "Monitoring", "Create"),
            (-125, "Monitoring", "Change"),
            (-126, "Monitoring", "Delete"),
            (-127, "Verbindung", "Read"),
            (-128, "Verbindung", "Create"),
            (-129, "Verbindung", "Change"),
            (-130, "Verbindung", "Delete")
        };

        /// <summary>
        /// Must match the RolleId of the seeded Administrator role; every seeded grant and the
        /// seeded admin account refer to it.
        /// </summary>
        private const int AdministratorRoleId = -1;
        /// <summary>
        /// Must match the seeded tenant's MandantId, which the admin account uses as its tenant.
        /// </summary>
        private const int DefaultMandantId = -1;

        /// <summary>
        /// Constructor for dependency injection, where provider and connection arrive through the
        /// typed options.
        /// </summary>
        public TMSContext(DbContextOptions<TMSContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Lets a derived context pass its own options type through to DbContext.
        /// </summary>
        protected TMSContext(DbContextOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// EF Core assigns these sets when the context is created; the null! initializers only
        /// silence nullable warnings.
        /// </summary>
        public DbSet<BRIRENEX.Konnektor.Models.Konnektor> Konnektor { get; set; } = null!;
        public DbSet<KonnektorMark> KonnektorMark { get; set; } = null!;
        public DbSet<KonnektorBetriebsstatus> KonnektorBetriebsstatus { get; set; } = null!;
        public DbSet<KonnektorKontext> KonnektorKontext { get; set; } = null!;
        public DbSet<KonnektorClientConnection> KonnektorClientConnection { get; set; } = null!;
        public DbSet<KonnektorProduktInfo> KonnektorProduktInfo { get; set; } = null!;
        public DbSet<KonnektorServiceInfo> KonnektorServiceInfo { get; set; } = null!;
        public DbSet<KonnektorServiceVersion> KonnektorServiceVersion { get; set; } = null!;
        public DbSet<KonnektorKartenterminal> KonnektorKartenterminal { get; set; } = null!;
        public DbSet<KonnektorKartenterminalProduktInfo> KonnektorKartenterminalProduktInfo { get; set; } = null!;
        public DbSet<KonnektorWorkplace> KonnektorWorkplace { get; set; } = null!;
        public DbSet<KonnektorKarte> KonnektorKarte { get; set; } = null!;
        public DbSet<KonnektorAdditionalInfo> KonnektorAdditionalInfo { get; set; } = null!;

        public DbSet<KarteVerwaltet> KarteVerwaltet { get; set; } = null!;

        public DbSet<Subnet> Subnet { get; set; } = null!;
        public DbSet<Boarding> Boarding { get; set; } = null!;
        public DbSet<BoardingStatistik> BoardingStatistik { get; set; } = null!;
        public DbSet<Kartenterminal> Kartenterminal { get; set; } = null!;
        public DbSet<Benutzer> Benutzer { get; set; } = null!;
        public DbSet<Benutzerhistorie> Benutzerhistorie { get; set; } = null!;
        public DbSet<Rolle> Rolle { get; set; } = null!;
        public DbSet<RollenBerechtigung> RollenBerechtigung { get; set; } = null!;
        public DbSet<Berechtigung> Berechtigung { get; set; } = null!;
        public DbSet<Mandant> Mandant { get; set; } = null!;
        public DbSet<Parameter> Parameter { get; set; } = null!;
        public DbSet<PageColumnVisibility> PageColumnVisibility { get; set; } = null!;
        public DbSet<Ereignishistorie> Ereignishistorie { get; set; } = null!;
        public DbSet<AdditionalInfo> AdditionalInfo { get; set; } = null!;
        public DbSet<KartenterminalMark> KartenterminalMark { get; set; } = null!;
        public DbSet<Konfiguration> Konfiguration { get; set; } = null!;
        public DbSet<KartenterminalGruppe> KartenterminalGruppe { get; set; } = null!;
        public DbSet<KonfigurationReport> KonfigurationReport { get; set; } = null!;
        public DbSet<Kartenterminalhistorie> Kartenterminalhistorie { get; set; } = null!;
        public DbSet<Ereignis> Ereignis { get; set; } = null!;
        public DbSet<Ereignisaktion> Ereignisaktion { get; set; } = null!;
        public DbSet<Ereignisparameter> Ereignisparameter { get; set; } = null!;
        public DbSet<Ereignisgesamtbericht> Ereignisgesamtbericht { get; set; } = null!;
        public DbSet<Gruppe> Gruppe { get; set; } = null!;
        public DbSet<DashboardOrder> DashboardOrder { get; set; } = null!;

        public DbSet<KonnektorGruppe> KonnektorGruppe { get; set; } = null!;

        public DbSet<WireGuardKartenterminal> WireGuardKartenterminal { get; set; } = null!;

        public DbSet<WireguardConfiguration> WireguardConfiguration { get; set; } = null!;

        public DbSet<ProxyKartenterminal> ProxyKartenterminal { get; set; } = null!;
        public DbSet<ProxyKartenterminalLog> ProxyKartenterminalLog { get; set; } = null!;

        /// <summary>
        /// The migrations build the schema of the model snapshot, whose column nullabilities and
        /// seed rows differ from this model; EF 9 would otherwise refuse to migrate.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Only this warning is ignored; the provider and connection are not set here and must
            // come from the options given to a constructor.
            optionsBuilder.ConfigureWarnings(w => w.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.RelationalEventId.PendingModelChangesWarning));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Bereitstellen der Seeding-Daten für die Tabelle Parameter
            modelBuilder.Entity<Parameter>()
                .HasData(BackupParameters.Seed, BackupParameters.MinimumVersionSeed);

            // Bereitstellen der Seeding-Daten für die Tabelle Berechtigung
            modelBuilder.Entity<Berechtigung>()
                .HasData(BackupRechteSeed.Berechtigungen);

            // Bereitstellen der Seeding-Daten für die Tabelle RollenBerechtigung
            modelBuilder.Entity<RollenBerechtigung>()
                .HasData(BackupRechteSeed.Berechtigungen
                .Select(berechtigung => new RollenBerechtigung()
                {
                    RollenBerechtigungId = berechtigung.BerechtigungId,
                    RolleId = AdministratorRoleId, //Administrator - Der erste User hat alle Rechte
                    BerechtigungId = berechtigung.BerechtigungId
                }));

            // Adds more rows to Berechtigung and RollenBerechtigung; HasData calls on one entity
            // accumulate rather than replace, so the keys from both sources share one key space.
            SeedRights(modelBuilder);

            // Sicherstellen, dass der Wert für `Totp` in der Benutzer-Tabelle standardmäßig auf `false` gesetzt wird
            modelBuilder.Entity<Benutzer>()
                .Property(benutzer => benutzer.Totp)
                .HasDefaultValue(false);

            // Sicherstellen, dass der Wert für den neu hinzugefügten Active-Wert in der Subnet-Tabelle immer true bei neuen/vorhandenen Datensätzen ist und false wenn entfernt
            modelBuilder.Entity<Subnet>()
                .Property(subnet => subnet.Active)
                .HasDefaultValue(true);

            // A database default applies only when EF leaves the column out of the insert, which
            // it does while the property still holds its CLR default; such rows get the timestamp
            // configured here with unspecified kind.
            modelBuilder.Entity<KonnektorKarte>()
                .Property(karte => karte.GetPin2StatusTimestamp)
                .HasDefaultValue(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified));

            // These lengths become column sizes in the migrations, so longer Name or Target values
            // cannot be stored and raising a limit needs a new migration.
            modelBuilder.Entity<WireGuardKartenterminal>(entity =>
            {
                entity.Property(kartenterminal => kartenterminal.Name)
                    .HasMaxLength(200);
            });

            modelBuilder.Entity<WireguardConfiguration>(entity =>
            {
                entity.Property(configuration => configuration.Name)
                    .HasMaxLength(200);

                entity.Property(configuration => configuration.Target)
                    .HasMaxLength(50);
            });


            // The single-column indexes serve filtering by terminal or by time; the composite
            // index orders one terminal's entries with the newest timestamp first, which suits
            // reading a terminal's most recent log lines.
            modelBuilder.Entity<ProxyKartenterminalLog>(entity =>
            {
                entity.HasIndex(log => log.ProxyKartenterminalId);
                entity.HasIndex(log => log.Timestamp);
                // The flags follow the column order: terminal id ascending, timestamp descending.
                entity.HasIndex(log => new { log.ProxyKartenterminalId, log.Timestamp })
                    .IsDescending(false, true);
            });
        }

        /// <summary>
        /// Seeds the fixed roles, the Permissions table with its administrator grants, the default
        /// tenant and the initial administrator account; the account's foreign keys rely on role -1
        /// and tenant -1 created here.
        /// </summary>
        private static void SeedRights(ModelBuilder modelBuilder)
        {
            // Bereitstellen der Seeding-Daten für die Tabelle Rolle
            modelBuilder.Entity<Rolle>()
                .HasData(
                    new Rolle() { RolleId = -1, Rollenname = "Administrator" },
                    new Rolle() { RolleId = -2, Rollenname = "Benutzer" },
                    new Rolle() { RolleId = -3, Rollenname = "Mandant" },
                    new Rolle() { RolleId = -4, Rollenname = "Controller" }
                );

            modelBuilder.Entity<Berechtigung>()
                .HasData(Permissions.Select(permission => new Berechtigung
                {
                    BerechtigungId = permission.BerechtigungId,
                    Funktionsname = permission.Funktionsname,
                    Funktion = permission.Funktion
                }));

            // Reusing the permission id as grant key gives one grant per permission; this works
            // only while permission ids stay unique.
            modelBuilder.Entity<RollenBerechtigung>()
                .HasData(Permissions.Select(permission => new RollenBerechtigung
                {
                    RollenBerechtigungId = permission.BerechtigungId,
                    RolleId = AdministratorRoleId,
                    BerechtigungId = permission.BerechtigungId
                }));

            // ParentMandantId 0 is stored as a plain value; no tenant seeded here has id 0.
            modelBuilder.Entity<Mandant>()
                .HasData(
                    new Mandant
                    {
                        MandantId = -1,
                        Mandantenname = "Beispielfirma",
                        ParentMandantId = 0,
                        Kundenname = "Beispielfirma",
                        Kontakt = "info@beispielfirma.example"
                    }
                );

            // Seeded as active, without second factor or notifications, flagged for first login
            // and with no token.
            modelBuilder.Entity<Benutzer>()
                .HasData(
                    new Benutzer
                    {
                        BenutzerId = -1,
                        Benutzername = "Admin",
                        RolleId = AdministratorRoleId,
                        MandantId = DefaultMandantId,
                       
                        EMail = "tms@beispielfirma.example",
                        HashPw = "<PASSWORD_HASH_PLACEHOLDER>",
                        Salt = "<PASSWORD_SALT_PLACEHOLDER>",
                        
                        Aktiv = true,
                        SecondFA = false,
                        Benachrichtigung = false,
                        FirstLogin = true,

                        Gueltigkeit = new DateTime(2099, 12, 31),
                        Token = null
                    }
);
        }
    }
}
