/*
 * An EF Core migration that adds two PIN 2 status columns to the KonnektorKarte table in Up, using
 * SQL Server column types, and drops them again in Down.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddKonnektorKartePin2Status : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows must receive a value; they get
            // 1900-01-01 midnight.
            migrationBuilder.AddColumn<DateTime>(
                name: "GetPin2StatusTimestamp",
                table: "KonnektorKarte",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1900, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Nullable with no default, so rows already in the table start with NULL here.
            migrationBuilder.AddColumn<string>(
                name: "Pin2Status",
                table: "KonnektorKarte",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up by dropping both added columns, which discards any values stored in
            // them.
            migrationBuilder.DropColumn(
                name: "GetPin2StatusTimestamp",
                table: "KonnektorKarte");

            migrationBuilder.DropColumn(
                name: "Pin2Status",
                table: "KonnektorKarte");
        }
    }
}
