#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class Baseline : Migration
    {
    }
}
