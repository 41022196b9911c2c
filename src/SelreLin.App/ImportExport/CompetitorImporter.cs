using CsvHelper;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Lib;
using SelreLin.Localization;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ImportExport;

/// <summary>
/// Takes a list of <see cref="IntermediateCompetitor"/> and adds them into the database, linking them to <see cref="Competitor"/>
/// </summary>
public class CompetitorImporter : ICsvImporter
{
    private EntityLayer _entityLayer;
    private Competition _competition;
    private bool _keepExistingCompetitors;
    private ConflictsResolver _conflictsResolver;

    public CompetitorImporter(EntityLayer entityLayer, Competition competition, bool keepExistingCompetitors, ConflictsResolver conflictsResolver)
    {
        _entityLayer = entityLayer;
        _competition = competition;
        _keepExistingCompetitors = keepExistingCompetitors;
        _conflictsResolver = conflictsResolver;
    }

    public void Import(CsvReader reader)
    {
        reader.Context.RegisterClassMap<IntermediateCompetitorMap>();
        // Rows with neither a first nor a last name are dropped. The array is built before any
        // competitor is removed, so the reader is read exactly once.
        var records = reader.GetRecords<IntermediateCompetitor>().Where(x => !string.IsNullOrWhiteSpace(x.Firstname) || !string.IsNullOrWhiteSpace(x.Lastname)).ToArray();

        // Removal commits in its own AutoContext, separate from the additions that follow.
        using (new AutoContext(_entityLayer))
        {
            // When existing competitors are not kept, every competitor of this competition is
            // removed before any row is added.
            if (!_keepExistingCompetitors)
                _entityLayer.RemoveCompetitors(_competition.Competitors.ToArray());
        }

        using (new AutoContext(_entityLayer))
        {
            foreach (var record in records)
            {
                // Names are trimmed before the lookup, so surrounding spaces in the file do not
                // create a second DataCompetitor.
                record.Firstname = record.Firstname.Trim();
                record.Lastname = record.Lastname.Trim();
                DataCompetitor dataCompetitor = _entityLayer.FindOrAddDataCompetitor(record.Firstname, record.Lastname, record.FISCode);
                ConflictsResolver.ConflictGroup<DataCompetitor> cag0 = _conflictsResolver.Add(dataCompetitor, dataCompetitor.Fullname);

                cag0.AutoResolve(R.DataCompetitorFisCode.Get(), () => dataCompetitor.FISCode, record.FISCode);
                cag0.AutoResolve(R.DataCompetitorFirstname.Get(), () => dataCompetitor.Firstname, record.Firstname);
                cag0.AutoResolve(R.DataCompetitorLastname.Get(), () => dataCompetitor.Lastname, record.Lastname);
                cag0.AutoResolve(R.DataCompetitorBirthdate.Get(), () => dataCompetitor.Birthdate, record.Birthdate, x => x?.ToShortDateString());
                cag0.AutoResolve(R.DataCompetitorClub.Get(), () => dataCompetitor.Club, record.Club);
                cag0.AutoResolve(R.DataCompetitorDistrict.Get(), () => dataCompetitor.District, record.District);
                cag0.AutoResolve(R.DataCompetitorTeam.Get(), () => dataCompetitor.Team, record.Team);
                cag0.AutoResolve(R.DataCompetitorNation.Get(), () => dataCompetitor.Nation, record.Nation);
                cag0.AutoResolve(R.DataCompetitorGender.Get(), () => dataCompetitor.Gender, record.Gender, x => x == Gender.None, x => x.GetDescription());

                Hill hill = _entityLayer.FindOrAddHill(record.Hill);
                Class cls = _entityLayer.FindOrAddClass(_competition, record.Class, hill, null, null);

                // OrderBy on a bool puts false first. So a competitor already in this class wins,
                // and one without a class is only the fallback.
                Competitor? competitor = _competition.Competitors.OrderBy(x => x.Class == null).FirstOrDefault(x => x.DataCompetitor == dataCompetitor && (x.Class == cls || x.Class == null));

                if (competitor == null)
                {
                    competitor = new Competitor(_competition, dataCompetitor, record.Combined, null, null, cls);
                    _entityLayer.AddCompetitor(competitor);
                }

                ConflictsResolver.ConflictGroup<Competitor> cag1 = _conflictsResolver.Add(competitor, dataCompetitor.Fullname);
                // The bib is reconciled only without teams and only when it parses as an integer.
                // Otherwise the existing bib is left untouched.
                if (!_competition.EnableTeams && int.TryParse(record.Bib, out int bib))
                    cag1.AutoResolve(R.CompetitorBib.Get(), () => competitor.Bib, bib, null, true);
                cag1.AutoResolve(R.CompetitorClass.Get(), () => competitor.Class, cls, x => x?.DisplayName, true);

                // Combined is reconciled only when the header has an "NC" column. A file without
                // that column does not overwrite existing values.
                if (reader.HeaderRecord?.Contains("NC") ?? false)
                {
                    cag1.AutoResolve(R.CompetitorCombined.Get(), () => competitor.Combined, record.Combined, null, true);
                }
            }

            // Runs once, after every row has registered its conflicts.
            _conflictsResolver.Resolve();
        }
    }
}
