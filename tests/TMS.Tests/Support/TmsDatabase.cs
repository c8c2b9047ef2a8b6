using Microsoft.EntityFrameworkCore;
using Npgsql;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TMS.Tests.Support;

/// <summary>
/// A fresh PostgreSQL database of its own, migrated and booted by the program's own
/// DatabaseMigrator and Bootup, dropped again at the end.
/// Server: TMS_TEST_DB_SERVER (default: the role tms/tms of scripts/postgres.sh on 127.0.0.1).
/// </summary>
public sealed class TmsDatabase : IAsyncDisposable
{
    static TmsDatabase() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

    private static string Server => Environment.GetEnvironmentVariable("TMS_TEST_DB_SERVER")
        ?? "Host=127.0.0.1;Port=5432;Username=tms;Password=tms";

    public string Name { get; } = "tms_test_" + Guid.NewGuid().ToString("N")[..12];
    public string ConnectionString => $"{Server};Database={Name};Pooling=false";

    public static async Task<TmsDatabase> CreateAsync(bool migrate = true)
    {
        var db = new TmsDatabase();
        if (migrate)
        {
            await using var context = db.NewContext();
            await new DatabaseMigrator(context, true).MigrateAsync();
            await new Bootup(context).Exec();
        }
        return db;
    }

    public PostgresTMSContext NewContext()
    {
        var options = new DbContextOptionsBuilder<PostgresTMSContext>()
            .UseNpgsql(ConnectionString, o => o.SetPostgresVersion(13, 0)).Options;
        return new PostgresTMSContext(options);
    }

    /// <summary>Gives a user a known password, active and past its first login.</summary>
    public async Task SetPasswordAsync(string benutzername, string password)
    {
        await using var context = NewContext();
        var benutzer = await context.Benutzer.SingleAsync(b => b.Benutzername == benutzername);
        benutzer.Salt = Password.getRandomSalt(32);
        benutzer.HashPw = Password.getDerivedPassword(password, benutzer.Salt, iterations: 1000);
        benutzer.Aktiv = true;
        benutzer.FirstLogin = false;
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Grants the Administrator role every right of the given function names again, as a test's
    /// own data behind the licence check that removed them at login.
    /// </summary>
    public async Task GrantAsync(params string[] funktionsnamen)
    {
        await using var context = NewContext();
        var rolle = await context.Rolle.SingleAsync(r => r.Rollenname == "Administrator");
        var rechte = await context.Berechtigung.Where(b => funktionsnamen.Contains(b.Funktionsname)).ToListAsync();
        foreach (var recht in rechte)
        {
            if (!await context.RollenBerechtigung.AnyAsync(r => r.RolleId == rolle.RolleId && r.BerechtigungId == recht.BerechtigungId))
            {
                context.RollenBerechtigung.Add(new RollenBerechtigung { RolleId = rolle.RolleId, BerechtigungId = recht.BerechtigungId });
            }
        }
        await context.SaveChangesAsync();
    }

    public async ValueTask DisposeAsync()
    {
        NpgsqlConnection.ClearAllPools();
        await using var connection = new NpgsqlConnection($"{Server};Database=postgres");
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)", connection);
        // An autovacuum worker on the database can't be ended by this role; it is gone shortly after.
        for (var versuch = 1; ; versuch++)
        {
            try
            {
                await command.ExecuteNonQueryAsync();
                return;
            }
            catch (PostgresException) when (versuch < 10)
            {
                await Task.Delay(1000);
            }
        }
    }
}
