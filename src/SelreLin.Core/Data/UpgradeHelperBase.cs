/*
 * Converts a SQL Server Compact database into a SQLite database owned by an Entity Framework
 * context, using two command-line tools run in a fresh temporary directory. Upgrade runs fixed
 * steps: export the CE data as SQLite-dialect scripts, load them into a scratch SQLite file, let
 * derived classes reshape it, build the final schema with the context's migrations, then copy the
 * scratch rows across as INSERT statements. The path fields are set at the start of Upgrade, and
 * every tool call depends on them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelreLin.Lib.Extensions;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace SelreLin.Core.Data
{
    public abstract class UpgradeHelperBase
    {
        private const string ExportSqlCePath = @"ExportSqlCe40.exe";
        private const string SqlitePath = @"sqlite3.exe";

        private string _ceDbPath = "";
        private string _workdir = "";
        private string _sqliteDb = "";
        private string _contextDb = "";

        public string Upgrade(string ceDbPath)
        {
            _ceDbPath = ceDbPath;
            // A random name per call keeps repeated upgrades from sharing files; the directory is
            // left in place because the returned database lives in it.
            _workdir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            _sqliteDb = Path.Join(_workdir, "tmp.sqlite");
            _contextDb = Path.Join(_workdir, "db.sqlite");
            Directory.CreateDirectory(_workdir);

            ExportCeToSql();

            ImportSqlToSqlite();

            ApplyMigrations();

            // Foreign key enforcement is off so that copied rows can be inserted in any table
            // order.
            using var context = GetContext($"Pooling=false;Foreign Keys=False;Data Source={_contextDb}");
            context.Database.Migrate();
            context.Database.BeginTransaction();
            ImportContextData(context);
            context.Database.CommitTransaction();

            return _contextDb;
        }

        protected abstract DbContext GetContext(string connectionString);

        protected abstract IEnumerable<string> GetTables();

        protected virtual void ApplyMigrations()
        { }

        private void ExportCeToSql()
        {
            var exportsql = Process.Start(new ProcessStartInfo()
            {
                UseShellExecute = false,
                FileName = ExportSqlCePath,
                RedirectStandardOutput = true,
                WorkingDirectory = _workdir,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                ArgumentList = { "Data Source=" + _ceDbPath, "db.sql", "sqlite", "exclude:__MigrationHistory" }
            })!;
            // Stdout is drained before WaitForExit so a full pipe cannot stall the child; a
            // nonzero exit code aborts the upgrade after the output is logged.
            var output = exportsql.StandardOutput.ReadToEnd();
            exportsql.WaitForExit();
            Log.Information("Sql export: {Output}", output);
            if (exportsql.ExitCode != 0)
                throw new Exception("Export process failed");
        }

        private void ImportSqlToSqlite()
        {
            // The export may leave more than one db*.sql script, and sorting by name fixes the
            // order in which sqlite3 reads them into the scratch file.
            var sqlFiles = Directory.GetFiles(_workdir, "db*.sql");
            if (sqlFiles.Length == 0)
                throw new Exception("No sql files found");
            Array.Sort(sqlFiles);

            var cmd = sqlFiles.Select(x => ".read " + Path.GetFileName(x));
            SqliteExec(cmd.ToArray());
        }

        private void ImportContextData(DbContext context)
        {
            var availableTables = ListSqliteTables();
            // With headers on, insert mode writes each row as INSERT INTO table(columns)
            // VALUES(...), so columns match by name; tables missing from the scratch file are
            // skipped, and the inserts follow GetTables order.
            var cmd = new List<string>() { ".headers on", ".output all.sql" };
            foreach(var t in GetTables())
            {
                if(availableTables.Contains(t))
                {
                    cmd.Add(".mode insert " + t);
                    cmd.Add("SELECT * FROM " + QuoteIdentifier(t));
                }
            }
            SqliteExec(cmd.ToArray());
            var sql = File.ReadAllText(Path.Join(_workdir, "all.sql"));
            context.Database.ExecuteSqlRaw(sql);
        }

        private string[] ListSqliteTables()
        {
            SqliteExec(".output tables.txt", ".tables");
            var tablesStr = File.ReadAllText(Path.Join(_workdir, "tables.txt"));
            // .tables prints names in space-padded columns, so splitting on whitespace and
            // dropping empty pieces turns "A   B\nC" into A, B, C.
            return tablesStr.Split().Where(x => x != "").ToArray();
        }

        /// <summary>
        /// Failures are ignored, such as when the column already exists. defaultValue goes in
        /// unquoted, so it must be a SQL literal: ("T", "C") issues ALTER TABLE "T" ADD COLUMN "C"
        /// INTEGER DEFAULT 0 NOT NULL.
        /// </summary>
        protected void TryCreateColumn(string table, string column, string defaultValue = "0")
        {
            SqliteExec(true, $"ALTER TABLE {QuoteIdentifier(table)} ADD COLUMN {QuoteIdentifier(column)} INTEGER DEFAULT {defaultValue} NOT NULL");
        }

        protected void TryDropColumn(string table, string column)
        {
            SqliteExec(true, "ALTER TABLE " + QuoteIdentifier(table) + " DROP COLUMN " + QuoteIdentifier(column));
        }

        private static string QuoteIdentifier(string name)
        {
            // Doubles inner quotes inside the wrapping quotes, so a"b becomes "a""b"; null yields
            // an empty quoted name.
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        protected void SqliteExec(params string[] cmd)
        {
            SqliteExec(false, cmd);
        }

        private void SqliteExec(bool allowFailure, params string[] cmd)
        {
            var sqlite = new ProcessStartInfo()
            {
                UseShellExecute = false,
                FileName = SqlitePath,
                RedirectStandardError = true,
                WorkingDirectory = _workdir,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                ArgumentList = { _sqliteDb }
            };
            // Each command is its own argument after the scratch database path; sqlite3 runs them
            // in order in one session, so an earlier .output applies to later queries.
            sqlite.ArgumentList.AddRange(cmd);

            var sqliteProc = Process.Start(sqlite)!;
            // Stderr is read to the end before waiting so the pipe cannot fill, and on failure its
            // text becomes the exception message.
            var output = sqliteProc.StandardError.ReadToEnd();
            sqliteProc.WaitForExit();

            if (!allowFailure && sqliteProc.ExitCode != 0)
                throw new Exception(output);
        }
    }
}
