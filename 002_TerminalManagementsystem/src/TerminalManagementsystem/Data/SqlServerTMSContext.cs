/*
 * A TMSContext subclass that passes its SqlServer-typed options to the base.
 */
using Microsoft.EntityFrameworkCore;

namespace TerminalManagementsystem.Data;

public class SqlServerTMSContext : TMSContext
{
    public SqlServerTMSContext(DbContextOptions<SqlServerTMSContext> options) : base(options)
    {
    }
}
