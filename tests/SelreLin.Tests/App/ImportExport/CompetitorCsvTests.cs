/*
 * Checks that an athlete's NC flag makes it through a competitor CSV export and an import into the
 * same competition. The import updates the existing competitor instead of adding one.
 */
using SelreLin.App.ImportExport;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class CompetitorCsvTests
{
	[Fact]
	public void Competitors_NcFlag_SurvivesExportAndImportIntoTheExistingEntry()
	{
		using var f = new CompetitionFixture(CompetitionType.Combined);
		using var files = new Files();
		var anna = f.AddAthlete("Anna", 1, combined: true);

		var path = files.Export(new CompetitorExporter(f.Competition));
		// The flag is cleared after the export, so only the imported file can set it again; Single
		// proves no duplicate was added.
		anna.Combined = false;
		files.Import(new CompetitorImporter(f.Layer, f.Competition, true, Files.Resolver()), path);

		Assert.True(Assert.Single(f.Competition.Competitors).Combined);
	}
}
