/*
 * Adds three nullable decimal columns to the Classes table when the migration is applied, and
 * drops the same three when it is rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelreLin.App.Migrations
{
    /// <inheritdoc />
    public partial class CourseInformation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is declared TEXT, so the decimal value is kept as text; nullable lets
            // rows already in Classes stay valid without a value.
            migrationBuilder.AddColumn<decimal>(
                name: "CombinedHeightDiff",
                table: "Classes",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "CombinedMaximumClimb",
                table: "Classes",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "CombinedTotalClimb",
                table: "Classes",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops all three columns, so any values stored in them are lost.
            migrationBuilder.DropColumn(
                name: "CombinedHeightDiff",
                table: "Classes");

            migrationBuilder.DropColumn(
                name: "CombinedMaximumClimb",
                table: "Classes");

            migrationBuilder.DropColumn(
                name: "CombinedTotalClimb",
                table: "Classes");
        }
    }
}
