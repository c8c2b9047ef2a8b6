/*
 * A TMSContext subtype whose own typed options let it be configured and registered separately.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

public class PostgresTMSContext : TMSContext
{
    public PostgresTMSContext(DbContextOptions<PostgresTMSContext> options) : base(options)
    {
    }
}
