/*
 * Adds SQL Server indexes on the foreign-key columns of many tables by running one raw T-SQL batch
 * from Up. The partial class beside it records, in BuildTargetModel, the EF Core target model with
 * the same HasIndex declarations and cascade relationships. Each index name follows the
 * IX_<Table>_<Columns> pattern that EF Core gives those HasIndex entries, so the database names
 * line up with the model. Because every CREATE is guarded by an existence check, the batch can be
 * applied to databases that already hold some of these indexes. Down is empty, so reverting this
 * migration leaves all created indexes in place.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor;
#nullable disable

namespace BRIRENEX.Konnektor.Migrations.SqlServer;

public partial class AddForeignKeyIndexes : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Each guard looks up sys.indexes by index name together with the object_id of the [dbo]
        // table, so an index of the same name on another table does not count. An index on the
        // same column under a different name does not stop creation either. The two composite
        // Gruppe indexes sit in BEGIN/END because T-SQL's IF covers only one statement. Before
        // they are built, the table is grouped by the column pair: if rows 3/7 and 3/7 both exist,
        // COUNT(*) is 2, which is greater than 1, so a plain index is created instead of the
        // unique one the target model declares. Otherwise the unique index is created, and from
        // then on any new duplicate pair is rejected.
        migrationBuilder.Sql(@"
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_AdditionalInfo_KartenterminalId' AND object_id = OBJECT_ID('[dbo].[AdditionalInfo]'))
    CREATE INDEX [IX_AdditionalInfo_KartenterminalId] ON [dbo].[AdditionalInfo] ([KartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Benutzer_MandantId' AND object_id = OBJECT_ID('[dbo].[Benutzer]'))
    CREATE INDEX [IX_Benutzer_MandantId] ON [dbo].[Benutzer] ([MandantId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Benutzer_RolleId' AND object_id = OBJECT_ID('[dbo].[Benutzer]'))
    CREATE INDEX [IX_Benutzer_RolleId] ON [dbo].[Benutzer] ([RolleId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Benutzerhistorie_BenutzerId' AND object_id = OBJECT_ID('[dbo].[Benutzerhistorie]'))
    CREATE INDEX [IX_Benutzerhistorie_BenutzerId] ON [dbo].[Benutzerhistorie] ([BenutzerId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Boarding_SubnetId' AND object_id = OBJECT_ID('[dbo].[Boarding]'))
    CREATE INDEX [IX_Boarding_SubnetId] ON [dbo].[Boarding] ([SubnetId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_BoardingStatistik_SubnetId' AND object_id = OBJECT_ID('[dbo].[BoardingStatistik]'))
    CREATE INDEX [IX_BoardingStatistik_SubnetId] ON [dbo].[BoardingStatistik] ([SubnetId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Ereignisaktion_EreignisId' AND object_id = OBJECT_ID('[dbo].[Ereignisaktion]'))
    CREATE INDEX [IX_Ereignisaktion_EreignisId] ON [dbo].[Ereignisaktion] ([EreignisId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Ereignisaktion_GruppeId' AND object_id = OBJECT_ID('[dbo].[Ereignisaktion]'))
    CREATE INDEX [IX_Ereignisaktion_GruppeId] ON [dbo].[Ereignisaktion] ([GruppeId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Ereignisaktion_MandantId' AND object_id = OBJECT_ID('[dbo].[Ereignisaktion]'))
    CREATE INDEX [IX_Ereignisaktion_MandantId] ON [dbo].[Ereignisaktion] ([MandantId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Ereignisgesamtbericht_EreignisaktionRefId' AND object_id = OBJECT_ID('[dbo].[Ereignisgesamtbericht]'))
    CREATE INDEX [IX_Ereignisgesamtbericht_EreignisaktionRefId] ON [dbo].[Ereignisgesamtbericht] ([EreignisaktionRefId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Ereignishistorie_EreignisaktionId' AND object_id = OBJECT_ID('[dbo].[Ereignishistorie]'))
    CREATE INDEX [IX_Ereignishistorie_EreignisaktionId] ON [dbo].[Ereignishistorie] ([EreignisaktionId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Ereignisparameter_EreignisId' AND object_id = OBJECT_ID('[dbo].[Ereignisparameter]'))
    CREATE INDEX [IX_Ereignisparameter_EreignisId] ON [dbo].[Ereignisparameter] ([EreignisId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Kartenterminal_MandantId' AND object_id = OBJECT_ID('[dbo].[Kartenterminal]'))
    CREATE INDEX [IX_Kartenterminal_MandantId] ON [dbo].[Kartenterminal] ([MandantId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KartenterminalGruppe_GruppeId_KartenterminalId' AND object_id = OBJECT_ID('[dbo].[KartenterminalGruppe]'))
BEGIN
    IF EXISTS (SELECT 1 FROM [dbo].[KartenterminalGruppe] GROUP BY [GruppeId], [KartenterminalId] HAVING COUNT(*) > 1)
        CREATE INDEX [IX_KartenterminalGruppe_GruppeId_KartenterminalId] ON [dbo].[KartenterminalGruppe] ([GruppeId], [KartenterminalId]);
    ELSE
        CREATE UNIQUE INDEX [IX_KartenterminalGruppe_GruppeId_KartenterminalId] ON [dbo].[KartenterminalGruppe] ([GruppeId], [KartenterminalId]);
END;
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KartenterminalGruppe_KartenterminalId' AND object_id = OBJECT_ID('[dbo].[KartenterminalGruppe]'))
    CREATE INDEX [IX_KartenterminalGruppe_KartenterminalId] ON [dbo].[KartenterminalGruppe] ([KartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Kartenterminalhistorie_KartenterminalId' AND object_id = OBJECT_ID('[dbo].[Kartenterminalhistorie]'))
    CREATE INDEX [IX_Kartenterminalhistorie_KartenterminalId] ON [dbo].[Kartenterminalhistorie] ([KartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KartenterminalMark_KartenterminalId' AND object_id = OBJECT_ID('[dbo].[KartenterminalMark]'))
    CREATE INDEX [IX_KartenterminalMark_KartenterminalId] ON [dbo].[KartenterminalMark] ([KartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Konfiguration_GruppeId' AND object_id = OBJECT_ID('[dbo].[Konfiguration]'))
    CREATE INDEX [IX_Konfiguration_GruppeId] ON [dbo].[Konfiguration] ([GruppeId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonfigurationReport_KartenterminalId' AND object_id = OBJECT_ID('[dbo].[KonfigurationReport]'))
    CREATE INDEX [IX_KonfigurationReport_KartenterminalId] ON [dbo].[KonfigurationReport] ([KartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonfigurationReport_KonfigurationId' AND object_id = OBJECT_ID('[dbo].[KonfigurationReport]'))
    CREATE INDEX [IX_KonfigurationReport_KonfigurationId] ON [dbo].[KonfigurationReport] ([KonfigurationId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorAdditionalInfo_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorAdditionalInfo]'))
    CREATE INDEX [IX_KonnektorAdditionalInfo_KonnektorId] ON [dbo].[KonnektorAdditionalInfo] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorBetriebsstatus_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorBetriebsstatus]'))
    CREATE INDEX [IX_KonnektorBetriebsstatus_KonnektorId] ON [dbo].[KonnektorBetriebsstatus] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorClientConnection_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorClientConnection]'))
    CREATE INDEX [IX_KonnektorClientConnection_KonnektorId] ON [dbo].[KonnektorClientConnection] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorGruppe_GruppeId_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorGruppe]'))
BEGIN
    IF EXISTS (SELECT 1 FROM [dbo].[KonnektorGruppe] GROUP BY [GruppeId], [KonnektorId] HAVING COUNT(*) > 1)
        CREATE INDEX [IX_KonnektorGruppe_GruppeId_KonnektorId] ON [dbo].[KonnektorGruppe] ([GruppeId], [KonnektorId]);
    ELSE
        CREATE UNIQUE INDEX [IX_KonnektorGruppe_GruppeId_KonnektorId] ON [dbo].[KonnektorGruppe] ([GruppeId], [KonnektorId]);
END;
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorGruppe_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorGruppe]'))
    CREATE INDEX [IX_KonnektorGruppe_KonnektorId] ON [dbo].[KonnektorGruppe] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorKarte_KonnektorKontextId' AND object_id = OBJECT_ID('[dbo].[KonnektorKarte]'))
    CREATE INDEX [IX_KonnektorKarte_KonnektorKontextId] ON [dbo].[KonnektorKarte] ([KonnektorKontextId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorKartenterminal_KonnektorKontextId' AND object_id = OBJECT_ID('[dbo].[KonnektorKartenterminal]'))
    CREATE INDEX [IX_KonnektorKartenterminal_KonnektorKontextId] ON [dbo].[KonnektorKartenterminal] ([KonnektorKontextId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorKartenterminalProduktInfo_KonnektorKartenterminalId' AND object_id = OBJECT_ID('[dbo].[KonnektorKartenterminalProduktInfo]'))
    CREATE INDEX [IX_KonnektorKartenterminalProduktInfo_KonnektorKartenterminalId] ON [dbo].[KonnektorKartenterminalProduktInfo] ([KonnektorKartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorKontext_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorKontext]'))
    CREATE INDEX [IX_KonnektorKontext_KonnektorId] ON [dbo].[KonnektorKontext] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorMark_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorMark]'))
    CREATE INDEX [IX_KonnektorMark_KonnektorId] ON [dbo].[KonnektorMark] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorProduktInfo_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorProduktInfo]'))
    CREATE INDEX [IX_KonnektorProduktInfo_KonnektorId] ON [dbo].[KonnektorProduktInfo] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorServiceInfo_KonnektorId' AND object_id = OBJECT_ID('[dbo].[KonnektorServiceInfo]'))
    CREATE INDEX [IX_KonnektorServiceInfo_KonnektorId] ON [dbo].[KonnektorServiceInfo] ([KonnektorId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorServiceVersion_KonnektorServiceInfoId' AND object_id = OBJECT_ID('[dbo].[KonnektorServiceVersion]'))
    CREATE INDEX [IX_KonnektorServiceVersion_KonnektorServiceInfoId] ON [dbo].[KonnektorServiceVersion] ([KonnektorServiceInfoId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_KonnektorWorkplace_KonnektorKartenterminalId' AND object_id = OBJECT_ID('[dbo].[KonnektorWorkplace]'))
    CREATE INDEX [IX_KonnektorWorkplace_KonnektorKartenterminalId] ON [dbo].[KonnektorWorkplace] ([KonnektorKartenterminalId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_RollenBerechtigung_BerechtigungId' AND object_id = OBJECT_ID('[dbo].[RollenBerechtigung]'))
    CREATE INDEX [IX_RollenBerechtigung_BerechtigungId] ON [dbo].[RollenBerechtigung] ([BerechtigungId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_RollenBerechtigung_RolleId' AND object_id = OBJECT_ID('[dbo].[RollenBerechtigung]'))
    CREATE INDEX [IX_RollenBerechtigung_RolleId] ON [dbo].[RollenBerechtigung] ([RolleId]);
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Subnet_MandantId' AND object_id = OBJECT_ID('[dbo].[Subnet]'))
    CREATE INDEX [IX_Subnet_MandantId] ON [dbo].[Subnet] ([MandantId]);
");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
