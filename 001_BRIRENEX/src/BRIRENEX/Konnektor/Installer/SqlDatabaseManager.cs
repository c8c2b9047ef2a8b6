using Microsoft.Data.SqlClient;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace BRIRENEX.Konnektor.Installer;

/// <summary>
/// Provides functionality to manage SQL Server databases and user logins.
/// Uses Integrated Security (Windows Authentication) for server-level operations.
/// </summary>
public class SqlDatabaseManager
{
    private readonly string _serverName;
    private readonly string? _adminUser;
    private readonly string? _adminPassword;
    /// <summary>
    /// May be null, and every log call is null-conditional.
    /// </summary>
    private readonly TLog? _log;

    /// <summary>
    /// Initializes a new instance of <see cref="SqlDatabaseManager"/>.
    /// If <paramref name="adminUser"/> is null/empty, Integrated Security (Windows Authentication) is used.
    /// </summary>
    public SqlDatabaseManager(TLog log, string serverName, string? adminUser = null, string? adminPassword = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(serverName);
        _log = log;
        _serverName = serverName;
        _adminUser = adminUser;
        _adminPassword = adminPassword;
    }

    /// <summary>
    /// Sets the SQL Server Authentication Mode (LoginMode) to Mixed Mode
    /// (SQL Server and Windows Authentication).
    /// </summary>
    /// <param name="restartLocalServiceIfChanged">
    /// If true and the change was applied, restarts the local MSSQLSERVER service.
    /// A restart is required for the authentication-mode change to take effect.
    /// </param>
    /// <returns>True if the mode was changed and a service restart is still pending; otherwise false.</returns>
    public bool EnsureMixedModeAuthentication(bool restartLocalServiceIfChanged = true)
    {
        // Needs rights to run xp_instance_regwrite. Returns true only when the mode was changed
        // and the restart was skipped.
        using (var connection = new SqlConnection(BuildAdminConnectionString("master")))
        {
            connection.Open();

            if (IsMixedModeEnabled(connection))
            {
                _log?.Log("Authentifizierungsmodus steht bereits auf 'SQL Server- und Windows-Authentifizierung'.");
                return false;
            }

            // xp_instance_regwrite maps this path into the instance's own registry key, so the
            // same path serves named instances.
            ExecuteNonQuery(connection, @"EXEC master.dbo.xp_instance_regwrite
    N'HKEY_LOCAL_MACHINE',
    N'Software\Microsoft\MSSQLServer\MSSQLServer',
    N'LoginMode',
    REG_DWORD,
    2;");
            _log?.Log("Authentifizierungsmodus auf 'SQL Server- und Windows-Authentifizierung' (LoginMode = 2) gesetzt.");
        }

        // The restart goes through the local service controller, so it only reaches an instance on
        // this machine.
        if (restartLocalServiceIfChanged)
        {
            var serviceName = ResolveSqlServiceName(_serverName);
            RestartWindowsService(serviceName);
            // Pooled connections still point at sessions ended by the restart and would fail on
            // first use.
            SqlConnection.ClearAllPools();
            _log?.Log($"SQL-Server-Dienst '{serviceName}' wurde neu gestartet.");
            return false;
        }
        else
        {
            _log?.Log("Hinweis: Ein Neustart des SQL-Server-Dienstes ist erforderlich, damit die Änderung aktiv wird.");
        }

        return true;
    }

    /// <summary>
    /// Ensures that the given database exists and that a SQL login with the given name exists
    /// and owns (db_owner) that database.
    /// </summary>
    /// <param name="dbName">Name of the database to create/ensure.</param>
    /// <param name="sqlUserName">Name of the SQL login (and database user) to create/ensure.</param>
    /// <param name="sqlPassword">Password assigned to the SQL login on creation (or updated if it already exists).</param>
    /// <returns>A connection string that uses SQL Authentication for the new user against the new database.</returns>
    public string CreateDatabaseAndUser(string dbName, string sqlUserName, string sqlPassword)
    {
        // Names are validated before any SQL is built, because they are spliced into statements
        // rather than passed as parameters.
        ValidateIdentifier(dbName, nameof(dbName));
        ValidateIdentifier(sqlUserName, nameof(sqlUserName));
        ArgumentException.ThrowIfNullOrEmpty(sqlPassword);

        var db = EscapeBracketIdentifier(dbName);
        var user = EscapeBracketIdentifier(sqlUserName);
        // Only the password goes into a string literal, e.g. a'b is written as 'a''b'.
        var pwd = EscapeSqlLiteral(sqlPassword);

        // 1) Create login and database in master (requires sysadmin or dbcreator/securityadmin server roles).
        using (var masterConnection = new SqlConnection(BuildAdminConnectionString("master")))
        {
            masterConnection.Open();
            // Database and login are made in master first, because step 2 connects to the database
            // and maps this login.
            if (!DatabaseExists(masterConnection, dbName))
            {
                ExecuteNonQuery(masterConnection, $"CREATE DATABASE [{db}];");
                _log?.Log($"Datenbank '{dbName}' wurde neu erstellt.");
            }
            else
            {
                _log?.Log($"Datenbank '{dbName}' existiert bereits.");
            }

            if (!LoginExists(masterConnection, sqlUserName))
            {
                // CHECK_POLICY OFF keeps Windows password rules from rejecting the password. SQL
                // Server requires CHECK_EXPIRATION OFF whenever CHECK_POLICY is OFF.
                ExecuteNonQuery(masterConnection,
                    $"CREATE LOGIN [{user}] WITH PASSWORD = '{pwd}', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF;");
                _log?.Log($"SQL-Login '{sqlUserName}' wurde neu erstellt (Passwortrichtlinie deaktiviert).");
            }
            else
            {
                // An existing login gets the given password, so the returned connection string
                // works for it too.
                ExecuteNonQuery(masterConnection,
                    $"ALTER LOGIN [{user}] WITH PASSWORD = '{pwd}', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF;");
                _log?.Log($"Passwort für SQL-Login '{sqlUserName}' wurde aktualisiert (Passwortrichtlinie deaktiviert).");
            }
        }

        // 2) Inside the database, map the login to a user and grant access/ownership.
        using (var dbConnection = new SqlConnection(BuildAdminConnectionString(dbName)))
        {
            // CREATE USER and ALTER ROLE act on the current database, hence this second
            // connection.
            dbConnection.Open();

            // Only the user name is checked, not which login it is mapped to.
            if (!DatabaseUserExists(dbConnection, sqlUserName))
            {
                ExecuteNonQuery(dbConnection, $"CREATE USER [{user}] FOR LOGIN [{user}];");
                _log?.Log($"Datenbankbenutzer '{sqlUserName}' in '{dbName}' wurde neu erstellt.");
            }
            else
            {
                _log?.Log($"Datenbankbenutzer '{sqlUserName}' in '{dbName}' existiert bereits.");
            }

            if (!IsUserInRole(dbConnection, sqlUserName, "db_owner"))
            {
                ExecuteNonQuery(dbConnection, $"ALTER ROLE db_owner ADD MEMBER [{user}];");
                _log?.Log($"Benutzer '{sqlUserName}' wurde der Rolle 'db_owner' in '{dbName}' hinzugefügt.");
            }
            else
            {
                _log?.Log($"Benutzer '{sqlUserName}' besitzt bereits die Rolle 'db_owner' in '{dbName}'.");
            }
        }

        // This uses SQL authentication for the new login, whatever the admin connection used.
        return BuildUserConnectionString(dbName, sqlUserName, sqlPassword);
    }

    /// <summary>Drops the login from the server and the database entirely (if they exist).</summary>
    public void DeleteDatabaseAndUser(string dbName, string sqlUserName)
    {
        ValidateIdentifier(dbName, nameof(dbName));
        ValidateIdentifier(sqlUserName, nameof(sqlUserName));

        var db = EscapeBracketIdentifier(dbName);
        var user = EscapeBracketIdentifier(sqlUserName);
        // Clear pooled handles/TDS-Sessions to the (possibly deleted) DB before DROP.
        SqlConnection.ClearAllPools();
        // Connecting to master keeps this session out of the database being dropped.
        using (var masterConnection = new SqlConnection(BuildAdminConnectionString("master")))
        {
            masterConnection.Open();

            if (DatabaseExists(masterConnection, dbName))
            {
                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other sessions.
                // Without it, DROP DATABASE fails while the database is in use.
                var dropDb = $@"
ALTER DATABASE [{db}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
DROP DATABASE [{db}];";
                ExecuteNonQuery(masterConnection, dropDb);
                _log?.Log($"Datenbank '{dbName}' wurde gelöscht.");
            }
            else
            {
                _log?.Log($"Datenbank '{dbName}' war nicht vorhanden (übersprungen).");
            }

            // The database is dropped first, so its user for this login goes with it instead of
            // being left orphaned.
            if (LoginExists(masterConnection, sqlUserName))
            {
                ExecuteNonQuery(masterConnection, $"DROP LOGIN [{user}];");
                _log?.Log($"SQL-Login '{sqlUserName}' wurde gelöscht.");
            }
            else
            {
                _log?.Log($"SQL-Login '{sqlUserName}' war nicht vorhanden (übersprungen).");
            }
        }
    }

    // --- Helpers ---

    private static bool IsMixedModeEnabled(SqlConnection connection)
    {
        // SERVERPROPERTY('IsIntegratedSecurityOnly') = 1 -> Windows Authentication only (Single Mode).
        // = 0 -> Mixed Mode (SQL Server and Windows Authentication).
        using (var cmd = new SqlCommand("SELECT CAST(SERVERPROPERTY('IsIntegratedSecurityOnly') AS int);", connection))
        {
            // A null or non-int result counts as not mixed, so the registry write runs.
            var result = cmd.ExecuteScalar();
            return result is int mode && mode == 0;
        }
    }

    /// <summary>
    /// The Windows service name hosting an instance differs: the default instance uses
    /// "MSSQLSERVER", named instances use "MSSQL$&lt;InstanceName&gt;".
    /// </summary>
    private static string ResolveSqlServiceName(string serverName)
    {
        // Example: "SRV\SQLEXPRESS" gives "MSSQL$SQLEXPRESS". "SRV", "SRV\" and "SRV\MSSQLSERVER"
        // all give "MSSQLSERVER".
        var backslashIndex = serverName.IndexOf('\\');
        if (backslashIndex >= 0 && backslashIndex < serverName.Length - 1)
        {
            var instanceName = serverName[(backslashIndex + 1)..].Trim();
            return string.Equals(instanceName, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                ? "MSSQLSERVER"
                : $"MSSQL${instanceName}";
        }

        return "MSSQLSERVER";
    }

    /// <summary>
    /// Each wait allows 30 seconds and throws System.ServiceProcess.TimeoutException when exceeded.
    /// Stop() also stops dependent services, but only this one is started again.
    /// </summary>
    private static void RestartWindowsService(string serviceName)
    {
        using var controller = new ServiceController(serviceName);
        var timeout = TimeSpan.FromSeconds(30);

        if (controller.Status != ServiceControllerStatus.Stopped &&
            controller.Status != ServiceControllerStatus.StopPending)
        {
            controller.Stop();
            controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
        }

        controller.Start();
        controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
    }

    private static bool DatabaseExists(SqlConnection connection, string dbName)
    {
        using var cmd = new SqlCommand("SELECT 1 FROM sys.databases WHERE name = @name", connection);
        cmd.Parameters.AddWithValue("@name", dbName);
        // ExecuteScalar returns null when no row matches, which reads as not existing. The lookups
        // below follow the same rule.
        return cmd.ExecuteScalar() != null;
    }

    private static bool LoginExists(SqlConnection connection, string loginName)
    {
        using var cmd = new SqlCommand("SELECT 1 FROM sys.server_principals WHERE name = @name", connection);
        cmd.Parameters.AddWithValue("@name", loginName);
        return cmd.ExecuteScalar() != null;
    }

    private static bool DatabaseUserExists(SqlConnection connection, string userName)
    {
        using var cmd = new SqlCommand("SELECT 1 FROM sys.database_principals WHERE name = @name", connection);
        cmd.Parameters.AddWithValue("@name", userName);
        return cmd.ExecuteScalar() != null;
    }

    private static bool IsUserInRole(SqlConnection connection, string userName, string roleName)
    {
        const string sql = @"SELECT 1
FROM sys.database_role_members rm
JOIN sys.database_principals r ON rm.role_principal_id = r.principal_id
JOIN sys.database_principals u ON rm.member_principal_id = u.principal_id
WHERE r.name = @roleName AND u.name = @userName";
        using var cmd = new SqlCommand(sql, connection);
        cmd.Parameters.AddWithValue("@roleName", roleName);
        cmd.Parameters.AddWithValue("@userName", userName);
        return cmd.ExecuteScalar() != null;
    }

    /// <summary>
    /// Runs raw SQL, so callers must pass only validated and escaped names.
    /// </summary>
    private static void ExecuteNonQuery(SqlConnection connection, string sql)
    {
        using var cmd = new SqlCommand(sql, connection);
        cmd.ExecuteNonQuery();
    }

    // --- Connection string builders ---

    private string BuildAdminConnectionString(string databaseName)
    {
        // With TrustServerCertificate the connection is encrypted without validating the
        // certificate chain, so self-signed server certificates connect.
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = _serverName,
            InitialCatalog = databaseName,
            Encrypt = true,
            TrustServerCertificate = true
        };

        // A null, empty or whitespace user selects Windows authentication, and the password is
        // then ignored.
        if (string.IsNullOrWhiteSpace(_adminUser))
        {
            builder.IntegratedSecurity = true; // Windows Authentication (login as current Windows user)
        }
        else
        {
            builder.UserID = _adminUser;
            builder.Password = _adminPassword ?? string.Empty;
        }

        return builder.ConnectionString;
    }

    private string BuildUserConnectionString(string dbName, string sqlUserName, string sqlPassword)
    {
        var builder = new SqlConnectionStringBuilder
        {
            InitialCatalog = dbName,
            UserID = sqlUserName,
            Password = sqlPassword,
            Encrypt = true,
            TrustServerCertificate = true
        };

        // Build the string manually so passwords with special characters (";", quotes, etc.)
        // are properly quoted/escaped rather than rejected by the builder.
        var dbPart = "Database=" + EscapeConnectionStringValue(dbName);
        // Each value is escaped on its own, e.g. password a;b becomes Password="a;b".
        var userPart = "User Id=" + EscapeConnectionStringValue(sqlUserName);
        var pwdPart = "Password=" + EscapeConnectionStringValue(sqlPassword);
        var serverPart = "Server=" + EscapeConnectionStringValue(_serverName);
        return $"{serverPart};{dbPart};{userPart};{pwdPart};Encrypt={builder.Encrypt};TrustServerCertificate={builder.TrustServerCertificate};";
    }

    /// <summary>
    /// Quotes values containing ';', a quote or outer whitespace, and doubles inner double quotes:
    /// p"w;d becomes "p""w;d". An empty value stays empty and unquoted.
    /// </summary>
    private static string EscapeConnectionStringValue(string value)
    {
        if (value.Contains(';') || value.Contains('\'') || value.Contains('"') || value != value.Trim())
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
        return value;
    }

    // --- Validation / escaping helpers ---

    private static readonly Regex IdentifierRegex = new(@"^[a-zA-Z0-9_.-]+$", RegexOptions.Compiled);

    /// <summary>
    /// Null, blank, or any character other than letters, digits, '_', '.' and '-' throws
    /// ArgumentException.
    /// </summary>
    private static void ValidateIdentifier(string value, string paramName)
    {
        if (string.IsNullOrWhiteSpace(value) || !IdentifierRegex.IsMatch(value))
        {
            throw new ArgumentException(
                $"Ungültiger SQL-Bezeichner '{value}'. Erlaubt sind nur Buchstaben, Ziffern, '_' und '-'.",
                paramName);
        }
    }

    /// <summary>Escapes closing brackets for use inside a [bracketed] identifier.</summary>
    private static string EscapeBracketIdentifier(string identifier) => identifier.Replace("]", "]]");

    /// <summary>Escapes single quotes for use inside a SQL string literal.</summary>
    private static string EscapeSqlLiteral(string value) => value.Replace("'", "''");
}
