/*
 * Creates the ProxyKartenterminal and ProxyKartenterminalLog tables and their indexes when
 * applied, and drops both tables when rolled back. Each proxy row must point at an existing
 * Boarding row and Konnektor row. Each log row must point at a proxy row. All of these links
 * cascade on delete. Up creates the parent table before the log table, and Down removes them in
 * reverse, because the log table's foreign key needs its target to exist.
 */
#pragma warning disable CS8618, CA1861, IDE1006

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

using TerminalManagementsystem.Data;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    public partial class AddProxyKartenterminal : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The database assigns ProxyKartenterminalId as an identity starting at 1 and stepping
            // by 1. Both IP strings are required, and the two ports are plain ints with no range
            // limit at this level.
            migrationBuilder.CreateTable(
                name: "ProxyKartenterminal",
                columns: table => new
                {
                    ProxyKartenterminalId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    BoardingId = table.Column<int>(type: "int", nullable: false),
                    KonnektorId = table.Column<int>(type: "int", nullable: false),
                    tcpIp = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    tcpPort = table.Column<int>(type: "int", nullable: false),
                    udpIp = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    udpPort = table.Column<int>(type: "int", nullable: false),
                    activated = table.Column<bool>(type: "bit", nullable: false),
                    connected = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProxyKartenterminal", x => x.ProxyKartenterminalId);
                    // With cascade, deleting a Boarding row removes its proxy rows, and the log
                    // table's own cascade then removes their log entries too.
                    table.ForeignKey(
                        name: "FK_ProxyKartenterminal_Boarding_BoardingId",
                        column: x => x.BoardingId,
                        principalTable: "Boarding",
                        principalColumn: "BoardingId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a Konnektor likewise removes every proxy row that references it,
                    // along with those rows' log entries.
                    table.ForeignKey(
                        name: "FK_ProxyKartenterminal_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table must be created after ProxyKartenterminal, since its foreign key
            // references that table. Severity is capped at 255 characters, while Log is unbounded.
            migrationBuilder.CreateTable(
                name: "ProxyKartenterminalLog",
                columns: table => new
                {
                    ProxyKartenterminalLogId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ProxyKartenterminalId = table.Column<int>(type: "int", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Severity = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Log = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProxyKartenterminalLog", x => x.ProxyKartenterminalLogId);
                    table.ForeignKey(
                        name: "FK_ProxyKartenterminalLog_ProxyKartenterminal_ProxyKartenterminalId",
                        column: x => x.ProxyKartenterminalId,
                        principalTable: "ProxyKartenterminal",
                        principalColumn: "ProxyKartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexing the foreign key column speeds up joins to Boarding and the lookups a
            // cascading delete performs.
            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminal_BoardingId",
                table: "ProxyKartenterminal",
                column: "BoardingId");

            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminal_KonnektorId",
                table: "ProxyKartenterminal",
                column: "KonnektorId");

            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminalLog_ProxyKartenterminalId",
                table: "ProxyKartenterminalLog",
                column: "ProxyKartenterminalId");

            // The composite index stores each proxy's entries with the newest Timestamp first. It
            // suits queries such as taking the latest N log lines for one ProxyKartenterminalId.
            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminalLog_ProxyKartenterminalId_Timestamp",
                table: "ProxyKartenterminalLog",
                columns: new[] { "ProxyKartenterminalId", "Timestamp" },
                descending: new[] { false, true });

            // This index covers time-range queries across all proxies, which the composite index
            // cannot serve because its leading column is the proxy id.
            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminalLog_Timestamp",
                table: "ProxyKartenterminalLog",
                column: "Timestamp");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The log table is dropped first, because dropping ProxyKartenterminal while the
            // foreign key still references it would fail. Dropping a table also removes its
            // indexes, so no separate DropIndex calls are needed.
            migrationBuilder.DropTable(
                name: "ProxyKartenterminalLog");

            migrationBuilder.DropTable(
                name: "ProxyKartenterminal");
        }
    }
}
