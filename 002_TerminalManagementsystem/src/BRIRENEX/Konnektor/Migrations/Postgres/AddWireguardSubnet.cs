/*
 * Adds a nullable Subnet column of up to 50 characters to the WireguardConfiguration table, and
 * Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class AddWireguardSubnet : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column can be added to existing rows without a default; they get
            // null.
            migrationBuilder.AddColumn<string>(
                name: "Subnet",
                table: "WireguardConfiguration",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any subnet values stored since Up ran are lost here.
            migrationBuilder.DropColumn(
                name: "Subnet",
                table: "WireguardConfiguration");
        }
    }
}
