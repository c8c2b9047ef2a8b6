/*
 * Up creates two PostgreSQL tables: ProxyKartenterminal, where each row belongs to one Boarding
 * and one Konnektor and holds TCP and UDP endpoints plus two state flags, and
 * ProxyKartenterminalLog, which holds timestamped severity and text entries for each proxy. Every
 * foreign key cascades, so deleting a Boarding or Konnektor also removes its proxies and, through
 * them, their log entries. Down drops both tables in the reverse order of their dependency.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class AddProxyKartenterminal : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both ports are non-nullable integers, so every row carries a port number, while
            // either IP column may be null.
            migrationBuilder.CreateTable(
                name: "ProxyKartenterminal",
                columns: table => new
                {
                    ProxyKartenterminalId = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    BoardingId = table.Column<int>(type: "integer", nullable: false),
                    KonnektorId = table.Column<int>(type: "integer", nullable: false),
                    tcpIp = table.Column<string>(type: "text", nullable: true),
                    tcpPort = table.Column<int>(type: "integer", nullable: false),
                    udpIp = table.Column<string>(type: "text", nullable: true),
                    udpPort = table.Column<int>(type: "integer", nullable: false),
                    activated = table.Column<bool>(type: "boolean", nullable: false),
                    connected = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // With identity-by-default, PostgreSQL assigns the key on insert unless a
                    // value is supplied explicitly.
                    table.PrimaryKey("PK_ProxyKartenterminal", x => x.ProxyKartenterminalId);
                    // Deleting a Boarding row deletes its proxy rows, and that delete cascades on
                    // into ProxyKartenterminalLog.
                    table.ForeignKey(
                        name: "FK_ProxyKartenterminal_Boarding_BoardingId",
                        column: x => x.BoardingId,
                        principalTable: "Boarding",
                        principalColumn: "BoardingId",
                        onDelete: ReferentialAction.Cascade);
                    // A proxy row can exist only while both its Boarding and its Konnektor exist,
                    // because either delete removes it.
                    table.ForeignKey(
                        name: "FK_ProxyKartenterminal_Konnektor_KonnektorId",
                        column: x => x.KonnektorId,
                        principalTable: "Konnektor",
                        principalColumn: "KonnektorId",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table has to be created after ProxyKartenterminal, because its foreign key
            // references that table.
            migrationBuilder.CreateTable(
                name: "ProxyKartenterminalLog",
                columns: table => new
                {
                    ProxyKartenterminalLogId = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ProxyKartenterminalId = table.Column<int>(type: "integer", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Severity = table.Column<string>(type: "text", nullable: false),
                    Log = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProxyKartenterminalLog", x => x.ProxyKartenterminalLogId);
                    // The constraint name ends in "~" because it is cut to fit PostgreSQL's
                    // 63-character identifier limit, so any later rename or drop must use this
                    // exact truncated name.
                    table.ForeignKey(
                        name: "FK_ProxyKartenterminalLog_ProxyKartenterminal_ProxyKartentermi~",
                        column: x => x.ProxyKartenterminalId,
                        principalTable: "ProxyKartenterminal",
                        principalColumn: "ProxyKartenterminalId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminal_BoardingId",
                table: "ProxyKartenterminal",
                column: "BoardingId");

            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminal_KonnektorId",
                table: "ProxyKartenterminal",
                column: "KonnektorId");

            // Supports joins on the proxy id and the lookups that cascade deletes make on this
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminalLog_ProxyKartenterminalId",
                table: "ProxyKartenterminalLog",
                column: "ProxyKartenterminalId");

            // The ascending-id, descending-time order lets a query read one proxy's newest log
            // entries first without a separate sort.
            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminalLog_ProxyKartenterminalId_Timestamp",
                table: "ProxyKartenterminalLog",
                columns: new[] { "ProxyKartenterminalId", "Timestamp" },
                descending: new[] { false, true });

            // Serves time-range queries over logs of all proxies, which the composite index cannot
            // serve because it leads with the proxy id.
            migrationBuilder.CreateIndex(
                name: "IX_ProxyKartenterminalLog_Timestamp",
                table: "ProxyKartenterminalLog",
                column: "Timestamp");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The log table is dropped first because its foreign key still references
            // ProxyKartenterminal.
            migrationBuilder.DropTable(
                name: "ProxyKartenterminalLog");

            // Dropping this table also removes its two foreign keys to Boarding and Konnektor, and
            // the parent tables stay unchanged.
            migrationBuilder.DropTable(
                name: "ProxyKartenterminal");
        }
    }
}
