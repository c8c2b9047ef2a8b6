/*
 * Schema migration that links WireGuard data to existing Konnektor and Boarding rows. Up adds
 * nullable integer link columns to both tables and creates the WireguardConfiguration table, then
 * the WireGuardKartenterminal table that depends on it. It indexes the link columns and adds the
 * foreign keys last, because each key needs its principal table to exist. Down reverses this:
 * foreign keys first so the new tables can be dropped, then the indexes, then the columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddWireguard : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Konnektor rows stay valid without a configuration; the column
            // is tied to WireguardConfiguration by a foreign key added near the end of Up.
            migrationBuilder.AddColumn<int>(
                name: "WireguardConfigurationId",
                table: "Konnektor",
                type: "int",
                nullable: true);

            // Also nullable, so a Boarding row need not reference a WireGuardKartenterminal entry.
            migrationBuilder.AddColumn<int>(
                name: "WireguardKartenterminalId",
                table: "Boarding",
                type: "int",
                nullable: true);

            // Identity "1, 1" means the first inserted row gets key 1 and the next gets 2. Active
            // defaults to false, so rows inserted without it start inactive. This table is created
            // before WireGuardKartenterminal because that table's foreign key points here.
            migrationBuilder.CreateTable(
                name: "WireguardConfiguration",
                columns: table => new
                {
                    WireguardConfigurationId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    RawConfigContent = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Target = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Active = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    ActivStatusSince = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreationTime = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WireguardConfiguration", x => x.WireguardConfigurationId);
                });

            // Unlike the optional link on Konnektor, WireguardConfigurationId is required here, so
            // each entry belongs to exactly one configuration. Taken defaults to false.
            migrationBuilder.CreateTable(
                name: "WireGuardKartenterminal",
                columns: table => new
                {
                    WireGuardKartenterminalId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    Taken = table.Column<bool>(type: "bit", nullable: false, defaultValue: false),
                    WireguardConfigurationId = table.Column<int>(type: "int", nullable: false),
                    RawConfigContent = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WireGuardKartenterminal", x => x.WireGuardKartenterminalId);
                    // Cascade: deleting a WireguardConfiguration row also deletes every
                    // WireGuardKartenterminal row that references it.
                    table.ForeignKey(
                        name: "FK_WireGuardKartenterminal_WireguardConfiguration_WireguardConfigurationId",
                        column: x => x.WireguardConfigurationId,
                        principalTable: "WireguardConfiguration",
                        principalColumn: "WireguardConfigurationId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes on the foreign key columns speed up joins and the key checks made when a
            // referenced row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Konnektor_WireguardConfigurationId",
                table: "Konnektor",
                column: "WireguardConfigurationId");

            migrationBuilder.CreateIndex(
                name: "IX_Boarding_WireguardKartenterminalId",
                table: "Boarding",
                column: "WireguardKartenterminalId");

            migrationBuilder.CreateIndex(
                name: "IX_WireGuardKartenterminal_WireguardConfigurationId",
                table: "WireGuardKartenterminal",
                column: "WireguardConfigurationId");

            // No onDelete is given, so the library default NoAction applies: deleting a
            // WireGuardKartenterminal row that a Boarding row still references fails rather than
            // clearing the link.
            migrationBuilder.AddForeignKey(
                name: "FK_Boarding_WireGuardKartenterminal_WireguardKartenterminalId",
                table: "Boarding",
                column: "WireguardKartenterminalId",
                principalTable: "WireGuardKartenterminal",
                principalColumn: "WireGuardKartenterminalId");

            migrationBuilder.AddForeignKey(
                name: "FK_Konnektor_WireguardConfiguration_WireguardConfigurationId",
                table: "Konnektor",
                column: "WireguardConfigurationId",
                principalTable: "WireguardConfiguration",
                principalColumn: "WireguardConfigurationId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are removed first, because SQL Server refuses to drop a table that
            // another table's foreign key still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Boarding_WireGuardKartenterminal_WireguardKartenterminalId",
                table: "Boarding");

            migrationBuilder.DropForeignKey(
                name: "FK_Konnektor_WireguardConfiguration_WireguardConfigurationId",
                table: "Konnektor");

            // Dropped before WireguardConfiguration because its cascade key references that table;
            // its own index is dropped along with the table.
            migrationBuilder.DropTable(
                name: "WireGuardKartenterminal");

            migrationBuilder.DropTable(
                name: "WireguardConfiguration");

            // Indexes must go before their columns, because SQL Server will not drop a column that
            // an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_Konnektor_WireguardConfigurationId",
                table: "Konnektor");

            migrationBuilder.DropIndex(
                name: "IX_Boarding_WireguardKartenterminalId",
                table: "Boarding");

            migrationBuilder.DropColumn(
                name: "WireguardConfigurationId",
                table: "Konnektor");

            migrationBuilder.DropColumn(
                name: "WireguardKartenterminalId",
                table: "Boarding");
        }
    }
}
