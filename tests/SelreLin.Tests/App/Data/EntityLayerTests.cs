/*
 * Checks that EntityLayer creates a fresh SQLite file, fully migrated, in a temporary directory.
 * It also checks that a competition with its hill, class, competitors, round and jumps is read
 * back by a new layer, and that removing the competition deletes its dependent rows but keeps the
 * hill. Each using block opens its own layer, so later blocks see only what was saved, not objects
 * still tracked by an earlier context.
 */
using Microsoft.EntityFrameworkCore;
using SelreLin.App.Business;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.Tests.App.Data;

[Collection("KModels database")]
public class EntityLayerTests : IDisposable
{
    /// <summary>
    /// A temporary directory for each test instance; Dispose deletes it with everything in it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("kjump-").FullName;

    public EntityLayerTests()
    {
        // The trailing separator lets the connection string's |DataDirectory| token resolve to a
        // file inside the temp directory.
        AppDomain.CurrentDomain.SetData("DataDirectory", _dir + Path.DirectorySeparatorChar);
        // Pooling is off so no pooled connection keeps the file open when Dispose deletes the
        // directory.
        KModels.DefaultConnectionString = "Pooling=False;Data Source=|DataDirectory|K-Jump.sqlite";
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void NewDatabaseKeepsACompetitionWithItsRelationsUntilItIsDeleted()
    {
        int competitionId;
        int[] ids;
        using (var layer = new EntityLayer(false))
        {
            // Opening the layer is enough to create the file and apply every migration.
            Assert.True(File.Exists(Path.Combine(_dir, "K-Jump.sqlite")));
            Assert.Empty(layer.Context.Database.GetPendingMigrations());

            var hill = layer.AddHill(new Hill("Granåsen", 124, 1.8m, 140));
            var competition = layer.AddCompetition(new Competition("Cup", CompetitionType.Individual, CombinedFormat.Individual));
            var cls = layer.AddClass(new Class(competition, hill, null, null, "Men"));
            var anna = layer.AddCompetitor(new Competitor(competition, layer.AddDataCompetitor(new DataCompetitor("Anna", "Berg", 1)), false, cls: cls, bib: 1));
            layer.AddCompetitor(new Competitor(competition, layer.AddDataCompetitor(new DataCompetitor("Bo", "Lund", 2)), false, cls: cls, bib: 2));
            layer.AddRound(new Round(competition, "1"));
            // Set to 126.7 here but read back as 126.5 below: distances are kept in half-metre
            // steps.
            anna.Jumps.Single().Distance = 126.7m;
            layer.SaveChanges();

            competitionId = competition.Id;
            ids = [hill.Id, competition.Id, cls.Id, anna.Id, .. competition.Competitors.SelectMany(x => x.Jumps).Select(x => x.Id)]; // the jumps came last
        }

        using (var layer = new EntityLayer(false))
        {
            var competition = layer.Competitions.Single(x => x.Id == competitionId);
            var cls = competition.Classes.Single();
            Assert.Equal("Granåsen", cls.Hill.Name);
            // Adding a class on a hill also gives the competition a HillsInfo entry for that same
            // hill.
            Assert.Same(cls.Hill, competition.HillsInfo.Single().Hill);
            Assert.Equal(["Berg", "Lund"], competition.Competitors.OrderBy(x => x.Bib).Select(x => x.DataCompetitor.Lastname));
            var annasJump = competition.Competitors.Single(x => x.Bib == 1).Jumps.Single();
            Assert.Equal(126.5m, annasJump.Distance);
            Assert.Same(competition.Rounds.Single(), annasJump.Round);

            // GetMaxId is the largest id of any saved entity, here a jump's id.
            Assert.Equal(ids.Max(), layer.Context.GetMaxId());
            Assert.True(new MissingBib().Id > layer.Context.GetMaxId());

            // Deleting the competition removes its classes, competitors and jumps; the third layer
            // shows the hill stays.
            layer.RemoveCompetitions(competition);
        }

        using (var layer = new EntityLayer(false))
        {
            Assert.Empty(layer.Competitions);
            Assert.Empty(layer.Context.Classes);
            Assert.Empty(layer.Context.Competitors);
            Assert.Empty(layer.Context.Jumps);
            Assert.Single(layer.Hills);
        }
    }
}
