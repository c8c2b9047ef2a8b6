/*
 * Adds WireGuard storage to the schema. Up creates a WireguardConfiguration table and a
 * WireGuardKartenterminal table, where each row of the second belongs to one configuration. It
 * then links existing Konnektor and Boarding rows to these tables through new nullable columns,
 * indexes and foreign keys. Down removes all of this in reverse dependency order. BuildTargetModel
 * in the partial class describes the resulting model, so it must stay consistent with these steps.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class AddWireguard : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Konnektor rows stay valid and receive NULL, meaning no
            // configuration is assigned.
            migrationBuilder.AddColumn<int>(
                name: "WireguardConfigurationId",
                table: "Konnektor",
                type: "integer",
                nullable: true);

            // Nullable for the same reason: existing Boarding rows get NULL and need no WireGuard
            // terminal.
            migrationBuilder.AddColumn<int>(
                name: "WireguardKartenterminalId",
                table: "Boarding",
                type: "integer",
                nullable: true);

            // Created before WireGuardKartenterminal because that table's foreign key points here.
            // Active defaults to false in the database, so inserts that omit it store false.
            migrationBuilder.CreateTable(
                name: "WireguardConfiguration",
                columns: table => new
                {
                    WireguardConfigurationId = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    RawConfigContent = table.Column<string>(type: "text", nullable: false),
                    Target = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Active = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    ActivStatusSince = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CreationTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WireguardConfiguration", x => x.WireguardConfigurationId);
                });

            // Taken defaults to false in the database. WireguardConfigurationId is required, so
            // every row must belong to a configuration.
            migrationBuilder.CreateTable(
                name: "WireGuardKartenterminal",
                columns: table => new
                {
                    WireGuardKartenterminalId = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Taken = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    WireguardConfigurationId = table.Column<int>(type: "integer", nullable: false),
                    RawConfigContent = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WireGuardKartenterminal", x => x.WireGuardKartenterminalId);
                    // The name is cut to fit PostgreSQL's 63-character identifier limit, which
                    // BuildTargetModel records. Cascade means deleting a configuration also
                    // deletes its WireGuardKartenterminal rows.
                    table.ForeignKey(
                        name: "FK_WireGuardKartenterminal_WireguardConfiguration_WireguardCon~",
                        column: x => x.WireguardConfigurationId,
                        principalTable: "WireguardConfiguration",
                        principalColumn: "WireguardConfigurationId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign key column gets its own index so that joins and referential checks on
            // it can use an index.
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

            // This runs only after the column and the principal table both exist. No onDelete is
            // given, so EF uses NoAction. The database therefore rejects deleting a
            // WireGuardKartenterminal row that a Boarding row still references. That includes a
            // cascade coming from its configuration.
            migrationBuilder.AddForeignKey(
                name: "FK_Boarding_WireGuardKartenterminal_WireguardKartenterminalId",
                table: "Boarding",
                column: "WireguardKartenterminalId",
                principalTable: "WireGuardKartenterminal",
                principalColumn: "WireGuardKartenterminalId");

            // Also NoAction. A configuration still assigned to any Konnektor cannot be deleted
            // until that column is cleared.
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
            // Foreign keys go first, because the tables they reference are dropped next and would
            // otherwise still have dependents.
            migrationBuilder.DropForeignKey(
                name: "FK_Boarding_WireGuardKartenterminal_WireguardKartenterminalId",
                table: "Boarding");

            migrationBuilder.DropForeignKey(
                name: "FK_Konnektor_WireguardConfiguration_WireguardConfigurationId",
                table: "Konnektor");

            // The child table is dropped before its parent. Its own index and foreign key are
            // removed with it.
            migrationBuilder.DropTable(
                name: "WireGuardKartenterminal");

            migrationBuilder.DropTable(
                name: "WireguardConfiguration");

            migrationBuilder.DropIndex(
                name: "IX_Konnektor_WireguardConfigurationId",
                table: "Konnektor");

            migrationBuilder.DropIndex(
                name: "IX_Boarding_WireguardKartenterminalId",
                table: "Boarding");

            // Dropping these columns discards every existing Konnektor and Boarding assignment, so
            // a rollback cannot be reversed without data loss.
            migrationBuilder.DropColumn(
                name: "WireguardConfigurationId",
                table: "Konnektor");

            migrationBuilder.DropColumn(
                name: "WireguardKartenterminalId",
                table: "Boarding");
        }
    }
}
