/*
 * Adds weather and conditions columns to two existing tables, and removes them again on rollback.
 * Up gives RoundsInfo nine columns: temperatures, humidity, a weather text, an end time and wind
 * statistics. It gives Competitions five columns: temperatures, humidity, weather and snow
 * conditions. Down drops the same fourteen columns, so running Up then Down leaves both tables
 * with their earlier column sets. Existing rows get no new data except the defaults written into
 * the two non-null columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelreLin.App.Migrations
{
    public partial class WeatherInfo : Migration
    {
        /// <summary>
        /// Every column added here is nullable except WindCount and WindSum, so existing rows need
        /// no values for the rest and read back as null.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Decimal properties are given the TEXT column type, as are the DateTime and string
            // columns; only WindCount uses INTEGER.
            migrationBuilder.AddColumn<decimal>(
                name: "AirTemp",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "EndTime",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "Humidity",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "SnowTemp",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Weather",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            // Non-nullable, so existing rows need a default: each current round gets WindCount 0.
            migrationBuilder.AddColumn<int>(
                name: "WindCount",
                table: "RoundsInfo",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<decimal>(
                name: "WindMax",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "WindMin",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: true);

            // Also non-nullable with default 0m, so an existing round starts with WindSum 0 and
            // WindCount 0, while WindMin and WindMax stay null.
            migrationBuilder.AddColumn<decimal>(
                name: "WindSum",
                table: "RoundsInfo",
                type: "TEXT",
                nullable: false,
                defaultValue: 0m);

            // Competitions gets the same temperature, humidity and weather fields as RoundsInfo,
            // without the wind or end-time columns but with SnowConditions.
            migrationBuilder.AddColumn<decimal>(
                name: "AirTemp",
                table: "Competitions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "Humidity",
                table: "Competitions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SnowConditions",
                table: "Competitions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "SnowTemp",
                table: "Competitions",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Weather",
                table: "Competitions",
                type: "TEXT",
                nullable: true);
        }

        /// <summary>
        /// Drops each column that Up added; any values stored in them are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AirTemp",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "EndTime",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "Humidity",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "SnowTemp",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "Weather",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "WindCount",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "WindMax",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "WindMin",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "WindSum",
                table: "RoundsInfo");

            migrationBuilder.DropColumn(
                name: "AirTemp",
                table: "Competitions");

            migrationBuilder.DropColumn(
                name: "Humidity",
                table: "Competitions");

            migrationBuilder.DropColumn(
                name: "SnowConditions",
                table: "Competitions");

            migrationBuilder.DropColumn(
                name: "SnowTemp",
                table: "Competitions");

            migrationBuilder.DropColumn(
                name: "Weather",
                table: "Competitions");
        }
    }
}
