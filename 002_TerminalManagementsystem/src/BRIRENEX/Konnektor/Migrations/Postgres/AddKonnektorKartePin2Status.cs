/*
 * Adds two columns to the KonnektorKarte table in PostgreSQL and removes them again on rollback.
 * Up adds a non-nullable timestamp with a fixed default and a nullable text column, and Down drops
 * both.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.Postgres
{
    /// <inheritdoc />
    public partial class AddKonnektorKartePin2Status : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so the 1970-01-01 default gives every existing row a value
            // when the column is added.
            migrationBuilder.AddColumn<DateTime>(
                name: "GetPin2StatusTimestamp",
                table: "KonnektorKarte",
                type: "timestamp without time zone",
                nullable: false,
                defaultValue: new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Nullable, so existing rows simply get null.
            migrationBuilder.AddColumn<string>(
                name: "Pin2Status",
                table: "KonnektorKarte",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any values stored in this column since Up ran.
            migrationBuilder.DropColumn(
                name: "GetPin2StatusTimestamp",
                table: "KonnektorKarte");

            migrationBuilder.DropColumn(
                name: "Pin2Status",
                table: "KonnektorKarte");
        }
    }
}
