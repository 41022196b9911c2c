/*
 * Schema migration: upgrading drops the CombinedRankingClass text column from Classes and adds a
 * required UseCcClasses flag to Competitions, and downgrading reverses both.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelreLin.App.Migrations {

    /// <inheritdoc />
    public partial class CcClasses : Migration {

        /// <inheritdoc />
        protected override void Up( MigrationBuilder migrationBuilder ) {
            migrationBuilder.DropColumn(
                name: "CombinedRankingClass",
                table: "Classes");

            // The column is non-nullable, so existing competition rows need the default and all
            // start with false.
            migrationBuilder.AddColumn<bool>(
                name: "UseCcClasses",
                table: "Competitions",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down( MigrationBuilder migrationBuilder ) {
            migrationBuilder.DropColumn(
                name: "UseCcClasses",
                table: "Competitions");

            // The column comes back nullable and empty, because values dropped on upgrade are not
            // restored.
            migrationBuilder.AddColumn<string>(
                name: "CombinedRankingClass",
                table: "Classes",
                type: "TEXT",
                nullable: true);
        }
    }
}
