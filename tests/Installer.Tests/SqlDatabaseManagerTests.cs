using BRIRENEX.Konnektor.Installer;
using Xunit;

namespace Installer.Tests;

public class SqlDatabaseManagerTests
{
    [Fact]
    public void CreateDatabaseAndUser_RefusesBadDatabaseNameBeforeConnecting()
    {
        // No SQL Server here: the name rule must refuse the name before any connection is opened.
        var manager = new SqlDatabaseManager(null!, "localhost");

        var ex = Assert.Throws<ArgumentException>(
            () => manager.CreateDatabaseAndUser("Konnektor];DROP DATABASE master;--", "konnektor", "geheim"));

        Assert.Equal("dbName", ex.ParamName);
    }
}
