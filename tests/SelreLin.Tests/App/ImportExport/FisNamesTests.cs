/*
 * Checks that a FIS athletes list sets FIS names on an existing athlete matched by FIS code,
 * without creating athletes for other codes.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class FisNamesTests
{
    [Fact]
    public void FisNamesFromAnAthletesList_SetTheFisNamesOfTheAthleteWithThatCode()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        var halvor = f.Layer.AddDataCompetitor(new DataCompetitor("Halvor", "Granerud", 6001));
        var names = files.Write("names.csv", "Fiscode,Lastname,Firstname,Nationcode,Birthdate,Disciplinecode,Catcode,Racedate\n" +
            "6001,GRANERUD,Halvor Egner,NOR,29.05.1996,LH,WC,10.01.2026\n6002,KOBAYASHI,Ryoyu,JPN,08.11.1996,LH,WC,10.01.2026\n");

        // Code 6001 matches; the file's first name goes to FisFirstname while Firstname stays as
        // it was, and code 6002 creates nobody.
        files.Import(new FisNamesImporter(f.Layer, Files.Resolver()), names);

        Assert.Equal(("Halvor", "Halvor Egner", "GRANERUD", "NOR"), (halvor.Firstname, halvor.FisFirstname, halvor.FisLastname, halvor.Nation));
        Assert.Single(f.Layer.DataCompetitors);
    }
}
