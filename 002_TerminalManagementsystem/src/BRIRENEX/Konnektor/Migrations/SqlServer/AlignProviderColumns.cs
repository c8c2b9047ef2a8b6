/*
 * Migration that changes two existing SQL Server columns without touching their data. Up widens
 * ProxyKartenterminalLog.Severity from a 255-character limit to nvarchar(max), and changes the
 * default of KonnektorKarte.GetPin2StatusTimestamp to the value the BuildTargetModel snapshot
 * declares. Down applies the same two changes in reverse, with old and new values swapped, so a
 * rollback restores the previous schema.
 */
#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AlignProviderColumns : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Only the type and length change. The column stays non-nullable, so the values in
            // existing rows are kept.
            migrationBuilder.AlterColumn<string>(
                name: "Severity",
                table: "ProxyKartenterminalLog",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(255)",
                oldMaxLength: 255);

            // The new default applies only to rows inserted later without a value for this column.
            // Timestamps already stored are not rewritten.
            migrationBuilder.AlterColumn<global::System.DateTime>(
                name: "GetPin2StatusTimestamp",
                table: "KonnektorKarte",
                type: "datetime2",
                nullable: false,
                defaultValue: new global::System.DateTime(1970, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                oldClrType: typeof(global::System.DateTime),
                oldType: "datetime2",
                oldNullable: false,
                oldDefaultValue: new global::System.DateTime(1900, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
        }

        /// <inheritdoc />
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Shrinking back to 255 characters can fail if any Severity longer than 255 characters
            // was stored after Up.
            migrationBuilder.AlterColumn<string>(
                name: "Severity",
                table: "ProxyKartenterminalLog",
                type: "nvarchar(255)",
                maxLength: 255,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // Puts back the earlier default by swapping the default values that Up used.
            migrationBuilder.AlterColumn<global::System.DateTime>(
                name: "GetPin2StatusTimestamp",
                table: "KonnektorKarte",
                type: "datetime2",
                nullable: false,
                defaultValue: new global::System.DateTime(1900, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified),
                oldClrType: typeof(global::System.DateTime),
                oldType: "datetime2",
                oldNullable: false,
                oldDefaultValue: new global::System.DateTime(1970, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified));
        }
    }
}
