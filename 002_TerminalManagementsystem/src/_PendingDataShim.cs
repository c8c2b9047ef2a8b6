// Temporary: stands for the data-layer pieces (Baseline.Up, SeedIdentityReconciler, backup enums) until they land; deleted then.
namespace TerminalManagementsystem.Data { public enum BackupRun { Disabled, Due, NotDue } public enum BackupVersionVerdict { Ok, TooOld, Unknown } }
namespace BRIRENEX.Konnektor.Migrations.Postgres { public partial class Baseline { protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder m) {} } }
namespace BRIRENEX.Konnektor.Migrations.SqlServer { public partial class Baseline { protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder m) {} } }
namespace TerminalManagementsystem.Data { public class SeedIdentityReconciler { public SeedIdentityReconciler(TMSContext c, bool s){} public Task ReconcileAsync(List<Microsoft.EntityFrameworkCore.Migrations.Operations.InsertDataOperation> o) => Task.CompletedTask; } }
