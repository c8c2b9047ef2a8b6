/*
 * Gives the Baseline migration, which its attributes tie to the Postgres context, an empty public
 * constructor.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    [DbContext(typeof(PostgresTMSContext))]
    [Migration("20261016082107_Baseline")]
    public partial class Baseline : Migration
    {
        /// <summary>
        /// Takes no arguments, so Entity Framework Core can create the migration itself when
        /// migrations are applied.
        /// </summary>
        public Baseline()
        {
        }
    }
}
