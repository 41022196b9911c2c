using Microsoft.EntityFrameworkCore.Migrations;

namespace SelreLin.App.Migrations;

public partial class Initial
{
    protected override void Up(MigrationBuilder migrationBuilder) { }
}
