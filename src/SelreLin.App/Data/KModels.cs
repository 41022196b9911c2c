/*
 * Entity Framework Core context over a SQLite file, with lazy-loading proxies and one set per
 * entity type. The constructor resolves the connection string once, replacing the |DataDirectory|
 * placeholder with the app domain's DataDirectory value or, failing that, the application base
 * directory; OnConfiguring then applies it. The model builder only adds backing-field mappings for
 * two navigations, and GetMaxId takes the largest id across all sixteen sets.
 */
using Microsoft.EntityFrameworkCore;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.App.Data;

/// <summary>The K-Jump database (SQLite, lazy-loading proxies); model as in Migrations/KModelsModelSnapshot.</summary>
public class KModels : DbContext
{
    /// <summary>
    /// Pooling=False turns off connection pooling in the SQLite provider.
    /// </summary>
    public static string DefaultConnectionString { get; set; } = "Pooling=False;Data Source=|DataDirectory|K-Jump.sqlite";

    private readonly string _connectionString;

    /// <param name="connectionString">null: <see cref="DefaultConnectionString"/>; |DataDirectory| is the program's data folder.</param>
    public KModels(string connectionString)
    {
        var dataDir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppContext.BaseDirectory;
        // Example: with no DataDirectory set and a base folder of C:\App\, the default becomes
        // Data Source=C:\App\K-Jump.sqlite.
        _connectionString = (connectionString ?? DefaultConnectionString).Replace("|DataDirectory|", dataDir);
    }

    public DbSet<Hill> Hills { get; set; }
    public DbSet<Course> Courses { get; set; }
    public DbSet<DataCompetitor> DataCompetitors { get; set; }
    public DbSet<Competition> Competitions { get; set; }
    public DbSet<HillInfo> HillsInfo { get; set; }
    public DbSet<Class> Classes { get; set; }
    public DbSet<Round> Rounds { get; set; }
    public DbSet<Jump> Jumps { get; set; }
    public DbSet<Lap> Laps { get; set; }
    public DbSet<Competitor> Competitors { get; set; }
    public DbSet<ClassRound> ClassRounds { get; set; }
    public DbSet<TeamClass> TeamClasses { get; set; }
    public DbSet<LapInfo> LapsInfo { get; set; }
    public DbSet<JumpingTeam> JumpingTeams { get; set; }
    public DbSet<MasterClass> MasterClasses { get; set; }
    public DbSet<MissingBib> MissingBibs { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite(_connectionString).UseLazyLoadingProxies();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // lazy loading needs the backing fields; these two are not named by convention
        modelBuilder.Entity<Lap>().Navigation(x => x.Competitor).HasField("_comp");
        modelBuilder.Entity<LapInfo>().Navigation(x => x.Class).HasField("_cls");
    }

    /// <summary>Highest entity id in the database (ids are allocated by the program, see EntityBase).</summary>
    public int GetMaxId() => new[]
    {
        Hills.GetMaxEntityId(), Courses.GetMaxEntityId(), DataCompetitors.GetMaxEntityId(), Competitions.GetMaxEntityId(),
        HillsInfo.GetMaxEntityId(), Classes.GetMaxEntityId(), Rounds.GetMaxEntityId(), Jumps.GetMaxEntityId(),
        Laps.GetMaxEntityId(), Competitors.GetMaxEntityId(), ClassRounds.GetMaxEntityId(), TeamClasses.GetMaxEntityId(),
        LapsInfo.GetMaxEntityId(), JumpingTeams.GetMaxEntityId(), MasterClasses.GetMaxEntityId(), MissingBibs.GetMaxEntityId(),
    }.Max();
}
