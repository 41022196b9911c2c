/*
 * Upgrades an existing database through a context built from the connection string, listing the
 * tables the inherited upgrade logic works on. ApplyMigrations first adds columns that later
 * statements read, then drops columns that are no longer used. Last, it runs raw SQLite statements
 * that fold boolean flag columns into integer status and gender columns.
 */
using SelreLin.Core.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace SelreLin.App.Data;

/// <summary>
/// Provides functionality for upgrading the KJ database by applying necessary migrations and ensuring that the database
/// schema is up to date.
/// </summary>
public class UpgradeHelper : UpgradeHelperBase
{
    /// <inheritdoc/>
    protected override DbContext GetContext(string connectionString) => new KModels(connectionString);
    /// <inheritdoc/>
    protected override string[] GetTables() =>
    [
    "DataCompetitors",
    "Hills",
    "Competitions",
    "MissingBibs",
    "HillsInfo",
    "RoundsInfo",
    "TeamClasses",
    "MasterClasses",
    "Classes",
    "ClassRoundsInfo",
    "JumpingTeams",
    "Competitors",
    "Rounds",
    "LapsInfo",
    "Laps",
    ];
    /// <inheritdoc/>
    protected override void ApplyMigrations()
    {
        #region ColumnsAdd
        // Creating the EcAdvice, EcOk, EcWarning and NPS columns with default 0 lets the UPDATE
        // statements below that test them find the columns even on databases that never had them,
        // where they read as false.
        TryCreateColumn("Rounds", "EcAdvice", "0");
        TryCreateColumn("Rounds", "EcOk", "0");
        TryCreateColumn("Rounds", "EcWarning", "0");
        TryCreateColumn("Rounds", "NPS", "0");
        TryCreateColumn("Rounds", "IgnoreGatePoints", "0");
        // Unlike the other added columns, CombinedTrial defaults to 1, so existing rows get 1.
        TryCreateColumn("RoundsInfo", "CombinedTrial", "1");
        TryCreateColumn("ClassRoundsInfo", "EnableWind", "0");
        TryCreateColumn("JumpingTeams", "Unofficial", "0");
        #endregion
        #region ColumnsDrop
        TryDropColumn("Rounds", "Qualified");
        TryDropColumn("JumpingTeams", "Mixed");
        TryDropColumn("JumpingTeams", "Women");
        TryDropColumn("Competitions", "CombinedStartTime");
        TryDropColumn("Competitions", "CombinedStartTimeMen");
        TryDropColumn("Competitions", "CombinedStartTimeWomen");
        // Order is an SQL keyword, so the column name is passed in quotes.
        TryDropColumn("Laps", "\"Order\"");
        #endregion
        // Each block adds the new column, copies the old flags into it, and only then drops the
        // old columns; dropping first would lose the flag data. Later Rounds updates overwrite
        // earlier ones, so a row with both DNS and NPS set ends with Status 7. Gender maps Female
        // 0 to 1 and Female 1 to 2.
        List<string> queries =
        [
            "DELETE FROM RoundsInfo WHERE CompetitionId IS NULL",
            "ALTER TABLE DataCompetitors ADD COLUMN Gender INTEGER DEFAULT 0 NOT NULL",
            "UPDATE DataCompetitors SET Gender=Female+1",
            "ALTER TABLE DataCompetitors DROP COLUMN Female",

            "ALTER TABLE Competitors ADD COLUMN CombinedStatus INTEGER DEFAULT 0 NOT NULL",
            "UPDATE Competitors SET CombinedStatus=1 WHERE CombinedDNS",
            "UPDATE Competitors SET CombinedStatus=2 WHERE CombinedDNF",
            "UPDATE Competitors SET CombinedStatus=3 WHERE CombinedDSQ",
            "ALTER TABLE Competitors DROP COLUMN CombinedDNS",
            "ALTER TABLE Competitors DROP COLUMN CombinedDNF",
            "ALTER TABLE Competitors DROP COLUMN CombinedDSQ",

            "ALTER TABLE Rounds ADD COLUMN Status INTEGER DEFAULT 0 NOT NULL",
            "UPDATE Rounds SET Status=1 WHERE DNS",
            "UPDATE Rounds SET Status=2 WHERE DNF",
            "UPDATE Rounds SET Status=3 WHERE DSQ",
            "UPDATE Rounds SET Status=4 WHERE EcAdvice",
            "UPDATE Rounds SET Status=5 WHERE EcOK",
            "UPDATE Rounds SET Status=6 WHERE EcWarning",
            "UPDATE Rounds SET Status=7 WHERE NPS",
            "ALTER TABLE Rounds DROP COLUMN DNS",
            "ALTER TABLE Rounds DROP COLUMN DNF",
            "ALTER TABLE Rounds DROP COLUMN DSQ",
            "ALTER TABLE Rounds DROP COLUMN EcAdvice",
            "ALTER TABLE Rounds DROP COLUMN EcOk",
            "ALTER TABLE Rounds DROP COLUMN EcWarning",
            "ALTER TABLE Rounds DROP COLUMN NPS",
        ];
        SqliteExec([.. queries]);
    }
}
