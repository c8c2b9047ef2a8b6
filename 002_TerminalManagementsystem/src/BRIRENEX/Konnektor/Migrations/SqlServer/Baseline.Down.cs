/*
 * Reverts the baseline SQL Server schema by dropping forty tables, each with one
 * MigrationBuilder.DropTable operation, in a fixed order. EF Core runs Down when the database is
 * moved back to before this migration, so every row in these tables is lost. Nothing is recreated
 * or copied here.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class Baseline : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped in list order. SQL Server refuses to drop a table that a foreign
            // key in another remaining table still references, so a referencing table must appear
            // above the table it points at.
            migrationBuilder.DropTable(
                name: "AdditionalInfo");

            migrationBuilder.DropTable(
                name: "Benutzerhistorie");

            migrationBuilder.DropTable(
                name: "Boarding");

            migrationBuilder.DropTable(
                name: "BoardingStatistik");

            migrationBuilder.DropTable(
                name: "DashboardOrder");

            migrationBuilder.DropTable(
                name: "Ereignisgesamtbericht");

            migrationBuilder.DropTable(
                name: "Ereignishistorie");

            migrationBuilder.DropTable(
                name: "Ereignisparameter");

            migrationBuilder.DropTable(
                name: "KartenterminalGruppe");

            migrationBuilder.DropTable(
                name: "Kartenterminalhistorie");

            migrationBuilder.DropTable(
                name: "KartenterminalMark");

            migrationBuilder.DropTable(
                name: "KarteVerwaltet");

            migrationBuilder.DropTable(
                name: "KonfigurationReport");

            migrationBuilder.DropTable(
                name: "KonnektorAdditionalInfo");

            migrationBuilder.DropTable(
                name: "KonnektorBetriebsstatus");

            migrationBuilder.DropTable(
                name: "KonnektorClientConnection");

            migrationBuilder.DropTable(
                name: "KonnektorGruppe");

            migrationBuilder.DropTable(
                name: "KonnektorKarte");

            migrationBuilder.DropTable(
                name: "KonnektorKartenterminalProduktInfo");

            migrationBuilder.DropTable(
                name: "KonnektorMark");

            migrationBuilder.DropTable(
                name: "KonnektorProduktInfo");

            migrationBuilder.DropTable(
                name: "KonnektorServiceVersion");

            migrationBuilder.DropTable(
                name: "KonnektorWorkplace");

            migrationBuilder.DropTable(
                name: "PageColumnVisibility");

            migrationBuilder.DropTable(
                name: "Parameter");

            migrationBuilder.DropTable(
                name: "RollenBerechtigung");

            // Benutzer and the tables after it are dropped only once all the earlier tables are
            // gone. Moving one of them above a table that still references it would make its
            // DropTable fail and stop the rollback. A drop for a new table that references one of
            // these belongs above this point.
            migrationBuilder.DropTable(
                name: "Benutzer");

            migrationBuilder.DropTable(
                name: "Subnet");

            migrationBuilder.DropTable(
                name: "Ereignisaktion");

            migrationBuilder.DropTable(
                name: "Kartenterminal");

            migrationBuilder.DropTable(
                name: "Konfiguration");

            migrationBuilder.DropTable(
                name: "KonnektorServiceInfo");

            migrationBuilder.DropTable(
                name: "KonnektorKartenterminal");

            migrationBuilder.DropTable(
                name: "Berechtigung");

            migrationBuilder.DropTable(
                name: "Rolle");

            migrationBuilder.DropTable(
                name: "Ereignis");

            migrationBuilder.DropTable(
                name: "Mandant");

            migrationBuilder.DropTable(
                name: "Gruppe");

            migrationBuilder.DropTable(
                name: "KonnektorKontext");

            // Konnektor is dropped last. Any table added later that references it must be dropped
            // before this line.
            migrationBuilder.DropTable(
                name: "Konnektor");
        }
    }
}
