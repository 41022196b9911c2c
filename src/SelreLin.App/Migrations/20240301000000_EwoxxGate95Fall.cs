/*
 * Moves the database schema one step forward in Up and one step back in Down, both written as an
 * ordered list of MigrationBuilder operations that EF Core runs against SQLite. Up first drops
 * fourteen foreign keys, then changes columns on Competitors, RoundsInfo, Rounds, Hills,
 * DataCompetitors and Competitions, and finally recreates the same fourteen keys under the same
 * names with cascading delete. Down runs the same three phases in reverse: it drops the keys,
 * undoes each column change, and recreates the keys with no delete action. The constraint names
 * are what tie the two methods together, because each method must drop exactly the names the other
 * one created.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SelreLin.App.Data;

#nullable disable

namespace SelreLin.App.Migrations
{
    /// <summary>The step from 20231209171201_LandingTimestampFallback to the model snapshot (missing in 005):
    /// Ewoxx codes, Gate95, Fall, OverrideOrder, integer K-point and hill size, group bibs dropped from Competitors, cascade deletes.</summary>
    [DbContext(typeof(KModels))]
    [Migration("20240301000000_EwoxxGate95Fall")]
    public class EwoxxGate95Fall : Migration
    {
        /// <summary>The target model is the snapshot's (SQLite rebuilds the tables from it).</summary>
        public override IModel TargetModel => new KModelsModelSnapshot().Model;

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A foreign key's delete rule cannot be changed in place, so each key whose rule
            // changes is dropped here and added again at the end of Up; the name given must match
            // the existing constraint exactly.
            migrationBuilder.DropForeignKey(
                name: "FK_Classes_Competitions_CompetitionId",
                table: "Classes");

            migrationBuilder.DropForeignKey(
                name: "FK_ClassRoundsInfo_Classes_ClassId",
                table: "ClassRoundsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_ClassRoundsInfo_RoundsInfo_RoundInfoId",
                table: "ClassRoundsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_Competitors_Competitions_CompetitionId",
                table: "Competitors");

            migrationBuilder.DropForeignKey(
                name: "FK_HillsInfo_Competitions_CompetitionId",
                table: "HillsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_HillsInfo_Hills_HillId",
                table: "HillsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_JumpingTeams_Competitions_CompetitionId",
                table: "JumpingTeams");

            // Laps and Rounds hang off Competitors, so once both keys are recreated with cascade,
            // their rows follow a competitor's deletion.
            migrationBuilder.DropForeignKey(
                name: "FK_Laps_Competitors_CompetitorId",
                table: "Laps");

            migrationBuilder.DropForeignKey(
                name: "FK_LapsInfo_Classes_ClassId",
                table: "LapsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_MasterClasses_Competitions_CompetitionId",
                table: "MasterClasses");

            migrationBuilder.DropForeignKey(
                name: "FK_Rounds_Competitors_CompetitorId",
                table: "Rounds");

            migrationBuilder.DropForeignKey(
                name: "FK_Rounds_RoundsInfo_RoundInfoId",
                table: "Rounds");

            migrationBuilder.DropForeignKey(
                name: "FK_RoundsInfo_Competitions_CompetitionId",
                table: "RoundsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_TeamClasses_Competitions_CompetitionId",
                table: "TeamClasses");

            // Dropping CombinedGroupBib and GroupBib discards their values for every competitor;
            // Down re-adds the columns but cannot bring the values back.
            migrationBuilder.DropColumn(
                name: "CombinedGroupBib",
                table: "Competitors");

            migrationBuilder.DropColumn(
                name: "GroupBib",
                table: "Competitors");

            // Nullable with no default, so every existing round info row gets null here.
            migrationBuilder.AddColumn<string>(
                name: "EwoxxCode",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            // Non-null, so the default is needed to fill existing rows: every round already stored
            // becomes false (0 in the INTEGER column).
            migrationBuilder.AddColumn<bool>(
                name: "Fall",
                table: "Rounds",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing rounds start with null.
            migrationBuilder.AddColumn<int>(
                name: "OverrideOrder",
                table: "Rounds",
                type: "INTEGER",
                nullable: true);

            // Changes K-point from decimal stored as TEXT to int stored as INTEGER and keeps it
            // required, so every hill must still have a value after the rebuild.
            migrationBuilder.AlterColumn<int>(
                name: "KPoint",
                table: "Hills",
                type: "INTEGER",
                nullable: false,
                oldClrType: typeof(decimal),
                oldType: "TEXT");

            // Same type change as KPoint, but hill size stays nullable, so hills without a size
            // keep null.
            migrationBuilder.AlterColumn<int>(
                name: "HillSize",
                table: "Hills",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(decimal),
                oldType: "TEXT",
                oldNullable: true);

            // Nullable, so existing data competitors get null.
            migrationBuilder.AddColumn<string>(
                name: "EwoxxCode",
                table: "DataCompetitors",
                type: "TEXT",
                nullable: true);

            // Existing competitions get null.
            migrationBuilder.AddColumn<string>(
                name: "Code",
                table: "Competitions",
                type: "TEXT",
                nullable: true);

            // Like Fall, a required flag whose default sets it to false for every competition
            // already stored.
            migrationBuilder.AddColumn<bool>(
                name: "UseEwoxx",
                table: "Competitions",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Also required, and defaulted to false for existing competitions.
            migrationBuilder.AddColumn<bool>(
                name: "UseGate95",
                table: "Competitions",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Re-adding with Cascade means a deleted competition takes its dependent rows with it.
            // For example, deleting one competition removes its classes, competitors, hills info,
            // jumping teams, master classes, rounds info and team classes, and from there the keys
            // below carry the delete further down.
            migrationBuilder.AddForeignKey(
                name: "FK_Classes_Competitions_CompetitionId",
                table: "Classes",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // ClassRoundsInfo has a key to Classes and one to RoundsInfo, so deleting either a
            // class or a round info removes the linking rows that point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_ClassRoundsInfo_Classes_ClassId",
                table: "ClassRoundsInfo",
                column: "ClassId",
                principalTable: "Classes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_ClassRoundsInfo_RoundsInfo_RoundInfoId",
                table: "ClassRoundsInfo",
                column: "RoundInfoId",
                principalTable: "RoundsInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Second level of the chain: a competition's competitors are deleted with it, and
            // through the Laps and Rounds keys so are their laps and rounds.
            migrationBuilder.AddForeignKey(
                name: "FK_Competitors_Competitions_CompetitionId",
                table: "Competitors",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_HillsInfo_Competitions_CompetitionId",
                table: "HillsInfo",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // This key points at Hills, not at a competition, so deleting a hill removes every
            // HillsInfo row that uses it, whichever competition that row belongs to.
            migrationBuilder.AddForeignKey(
                name: "FK_HillsInfo_Hills_HillId",
                table: "HillsInfo",
                column: "HillId",
                principalTable: "Hills",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_JumpingTeams_Competitions_CompetitionId",
                table: "JumpingTeams",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_Laps_Competitors_CompetitorId",
                table: "Laps",
                column: "CompetitorId",
                principalTable: "Competitors",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_LapsInfo_Classes_ClassId",
                table: "LapsInfo",
                column: "ClassId",
                principalTable: "Classes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_MasterClasses_Competitions_CompetitionId",
                table: "MasterClasses",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_Rounds_Competitors_CompetitorId",
                table: "Rounds",
                column: "CompetitorId",
                principalTable: "Competitors",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // A round row now has two cascading parents and is deleted when either its competitor
            // or its round info is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Rounds_RoundsInfo_RoundInfoId",
                table: "Rounds",
                column: "RoundInfoId",
                principalTable: "RoundsInfo",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_RoundsInfo_Competitions_CompetitionId",
                table: "RoundsInfo",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_TeamClasses_Competitions_CompetitionId",
                table: "TeamClasses",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down has to drop the cascading keys first so that it can re-add them at the end with
            // the default delete rule.
            migrationBuilder.DropForeignKey(
                name: "FK_Classes_Competitions_CompetitionId",
                table: "Classes");

            migrationBuilder.DropForeignKey(
                name: "FK_ClassRoundsInfo_Classes_ClassId",
                table: "ClassRoundsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_ClassRoundsInfo_RoundsInfo_RoundInfoId",
                table: "ClassRoundsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_Competitors_Competitions_CompetitionId",
                table: "Competitors");

            migrationBuilder.DropForeignKey(
                name: "FK_HillsInfo_Competitions_CompetitionId",
                table: "HillsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_HillsInfo_Hills_HillId",
                table: "HillsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_JumpingTeams_Competitions_CompetitionId",
                table: "JumpingTeams");

            migrationBuilder.DropForeignKey(
                name: "FK_Laps_Competitors_CompetitorId",
                table: "Laps");

            migrationBuilder.DropForeignKey(
                name: "FK_LapsInfo_Classes_ClassId",
                table: "LapsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_MasterClasses_Competitions_CompetitionId",
                table: "MasterClasses");

            migrationBuilder.DropForeignKey(
                name: "FK_Rounds_Competitors_CompetitorId",
                table: "Rounds");

            migrationBuilder.DropForeignKey(
                name: "FK_Rounds_RoundsInfo_RoundInfoId",
                table: "Rounds");

            migrationBuilder.DropForeignKey(
                name: "FK_RoundsInfo_Competitions_CompetitionId",
                table: "RoundsInfo");

            migrationBuilder.DropForeignKey(
                name: "FK_TeamClasses_Competitions_CompetitionId",
                table: "TeamClasses");

            // Removes the columns added in Up; any Ewoxx codes, fall flags, override orders, codes
            // and Use flags stored since then are lost.
            migrationBuilder.DropColumn(
                name: "EwoxxCode",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "Fall",
                table: "Rounds");

            migrationBuilder.DropColumn(
                name: "OverrideOrder",
                table: "Rounds");

            migrationBuilder.DropColumn(
                name: "EwoxxCode",
                table: "DataCompetitors");

            migrationBuilder.DropColumn(
                name: "Code",
                table: "Competitions");

            migrationBuilder.DropColumn(
                name: "UseEwoxx",
                table: "Competitions");

            migrationBuilder.DropColumn(
                name: "UseGate95",
                table: "Competitions");

            // Turns K-point back into decimal stored as TEXT; only the column type is changed
            // back.
            migrationBuilder.AlterColumn<decimal>(
                name: "KPoint",
                table: "Hills",
                type: "TEXT",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "INTEGER");

            migrationBuilder.AlterColumn<decimal>(
                name: "HillSize",
                table: "Hills",
                type: "TEXT",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER",
                oldNullable: true);

            // The group bib columns come back nullable and empty, so every competitor has null in
            // both until they are filled again.
            migrationBuilder.AddColumn<int>(
                name: "CombinedGroupBib",
                table: "Competitors",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "GroupBib",
                table: "Competitors",
                type: "INTEGER",
                nullable: true);

            // No onDelete is given, so the key uses the MigrationBuilder default of NoAction and
            // deleting a parent no longer deletes its dependent rows; the same holds for each key
            // added below.
            migrationBuilder.AddForeignKey(
                name: "FK_Classes_Competitions_CompetitionId",
                table: "Classes",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_ClassRoundsInfo_Classes_ClassId",
                table: "ClassRoundsInfo",
                column: "ClassId",
                principalTable: "Classes",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_ClassRoundsInfo_RoundsInfo_RoundInfoId",
                table: "ClassRoundsInfo",
                column: "RoundInfoId",
                principalTable: "RoundsInfo",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Competitors_Competitions_CompetitionId",
                table: "Competitors",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_HillsInfo_Competitions_CompetitionId",
                table: "HillsInfo",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_HillsInfo_Hills_HillId",
                table: "HillsInfo",
                column: "HillId",
                principalTable: "Hills",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_JumpingTeams_Competitions_CompetitionId",
                table: "JumpingTeams",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Laps_Competitors_CompetitorId",
                table: "Laps",
                column: "CompetitorId",
                principalTable: "Competitors",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_LapsInfo_Classes_ClassId",
                table: "LapsInfo",
                column: "ClassId",
                principalTable: "Classes",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_MasterClasses_Competitions_CompetitionId",
                table: "MasterClasses",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Rounds_Competitors_CompetitorId",
                table: "Rounds",
                column: "CompetitorId",
                principalTable: "Competitors",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Rounds_RoundsInfo_RoundInfoId",
                table: "Rounds",
                column: "RoundInfoId",
                principalTable: "RoundsInfo",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_RoundsInfo_Competitions_CompetitionId",
                table: "RoundsInfo",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_TeamClasses_Competitions_CompetitionId",
                table: "TeamClasses",
                column: "CompetitionId",
                principalTable: "Competitions",
                principalColumn: "Id");
        }
    }
}
