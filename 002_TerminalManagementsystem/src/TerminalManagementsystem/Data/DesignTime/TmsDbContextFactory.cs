/*
 * Lets the EF Core design-time tools create the Postgres and SQL Server contexts for migrations
 * without starting the application. Each factory builds provider options from a connection string
 * and passes them to the context constructor; the args handed in by the tooling are not read.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace TerminalManagementsystem.Data.DesignTime
{
    /// <summary>
    /// Bereitstellung eines DbContexts zur Design-Zeit (EF-Tooling, Migrations, Compile-Sicherheit).
    /// Wird fuer Postgres-Migrationen von <see cref="PostgresTMSContext"/> verwendet.
    /// </summary>
    public class PostgresTMSContextFactory : IDesignTimeDbContextFactory<PostgresTMSContext>
    {
        public PostgresTMSContext CreateDbContext(string[] args)
        {
            // Turns on Npgsql's legacy timestamp handling for the whole process; it comes first
            // because Npgsql reads such switches on first use, so setting it after the context
            // exists may have no effect.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            // Both factories read the same variable, so when it is set it must hold a connection
            // string for the provider whose migrations are being run; otherwise the local default
            // is used.
            var connectionString = Environment.GetEnvironmentVariable("TMS_DB_CONNECTION")
                ?? "Host=localhost;Port=5432;Database=TMS.Konnektor;Username=TMS.Konnektor;Password=<password>;";

            var optionsBuilder = new DbContextOptionsBuilder<PostgresTMSContext>();
            optionsBuilder.UseNpgsql(connectionString, o =>
            {
                // Fixes the server version that generated SQL targets, so the tooling does not
                // have to connect to find it out.
                o.SetPostgresVersion(new Version(13, 0));
                o.MigrationsHistoryTable("__EFMigrationsHistory");
            });

            return new PostgresTMSContext(optionsBuilder.Options);
        }
    }

    /// <summary>
    /// Bereitstellung eines DbContexts zur Design-Zeit (EF-Tooling, Migrations, Compile-Sicherheit).
    /// Wird fuer SQL Server Migrationen verwendet.
    /// </summary>
    public class SqlServerTMSContextFactory : IDesignTimeDbContextFactory<SqlServerTMSContext>
    {
        public SqlServerTMSContext CreateDbContext(string[] args)
        {
            var connectionString = Environment.GetEnvironmentVariable("TMS_DB_CONNECTION")
                ?? "Server=(localdb)\\MSSQLLocalDB;Database=TMS.Konnektor;TrustServerCertificate=true;";

            var optionsBuilder = new DbContextOptionsBuilder<SqlServerTMSContext>();
            optionsBuilder.UseSqlServer(connectionString, o =>
            {
                o.MigrationsHistoryTable("__EFMigrationsHistory");
            });

            return new SqlServerTMSContext(optionsBuilder.Options);
        }
    }
}
