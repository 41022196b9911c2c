using SelreLin.App.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelreLin.App.Migrations
{
    [DbContext(typeof(KModels))]
    [Migration("20220529155143_Initial")]
    public partial class Initial : Migration
    {
    }
}
