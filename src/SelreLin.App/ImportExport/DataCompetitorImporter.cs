/*
 * Reads data competitors from CSV and merges them into the entity layer inside one AutoContext.
 * Each record's names are trimmed, then a data competitor is found or added by first name, last
 * name and FIS code. Every field is then passed to that competitor's conflict group with a
 * localized label, the current value getter and the imported value. Conflicts are resolved once,
 * after all records are read.
 */
using CsvHelper;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.Types;
using SelreLin.Lib;
using SelreLin.Localization;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ImportExport;

public class DataCompetitorImporter : ICsvImporter
{
	private EntityLayer entityLayer;
	private bool bodyMeasurements;
	private ConflictsResolver conflictsResolver;

	public DataCompetitorImporter(EntityLayer entityLayer, bool bodyMeasurements, ConflictsResolver conflictsResolver)
	{
		this.entityLayer = entityLayer;
		this.bodyMeasurements = bodyMeasurements;
		this.conflictsResolver = conflictsResolver;
	}

	public void Import(CsvReader reader)
	{
		using (new AutoContext(entityLayer, true))
		{
			foreach (var record in IntermediateDataCompetitor.Import(reader))
			{
				// Trimming comes before the lookup so the search and any stored name use the same
				// trimmed text.
				record.Firstname = record.Firstname.Trim();
				record.Lastname = record.Lastname.Trim();

				var comp = Helpers.FindOrAddDataCompetitor(entityLayer, record.Firstname, record.Lastname, record.FISCode, null);
				// One conflict group per imported record, labelled with the competitor's full
				// name.
				var group = conflictsResolver.Add(comp, comp.Fullname);

				group.AutoResolve(R.FisCode.Get(), () => comp.FISCode, record.FISCode);
				group.AutoResolve(R.FirstName.Get(), () => comp.Firstname, record.Firstname);
				group.AutoResolve(R.LastName.Get(), () => comp.Lastname, record.Lastname);
				// The formatter turns the nullable date into short-date text for display.
				group.AutoResolve(R.DateOfBirth.Get(), () => comp.Birthdate, record.Birthdate, x => x?.ToShortDateString());
				group.AutoResolve(R.Club.Get(), () => comp.Club, record.Club);
				group.AutoResolve(R.District.Get(), () => comp.District, record.District);
				group.AutoResolve(R.Team.Get(), () => comp.Team, record.Team);
				group.AutoResolve(R.Nation.Get(), () => comp.Nation, record.Nation);
				group.AutoResolve(R.TagNumber.Get(), () => comp.CombinedTag, record.CombinedTag);
				group.AutoResolve(R.Seed.Get(), () => comp.Seed, record.Seed);
				// Gender gets an extra predicate that tests for the enum's default value, and its
				// description is used as display text.
				group.AutoResolve(R.Gender.Get(), () => comp.Gender, record.Gender, x => x == default, x => x.GetDescription());

				// Measurement fields enter the conflict group only when the importer was built
				// with bodyMeasurements true.
				if (bodyMeasurements)
				{
					group.AutoResolve(R.Height.Get(), () => comp.MeasHeight, record.MeasHeight);
					group.AutoResolve(R.Crotch.Get(), () => comp.MeasCrotch, record.MeasCrotch);
					group.AutoResolve(R.Arm.Get(), () => comp.MeasArm, record.MeasArm);
					group.AutoResolve(R.Neck.Get(), () => comp.MeasNeck, record.MeasNeck);
					group.AutoResolve(R.Foot.Get(), () => comp.MeasFoot, record.MeasFoot);
					group.AutoResolve(R.Skis.Get(), () => comp.MeasSkis, record.MeasSkis);
					group.AutoResolve(R.Date.Get(), () => comp.MeasTime, record.MeasTime, x => x?.ToShortDateString());
					group.AutoResolve(R.Comment.Get(), () => comp.MeasComment, record.MeasComment);
					group.AutoResolve(R.MeasuredBy.Get(), () => comp.MeasuredBy, record.MeasuredBy);
				}
			}

			// Called once inside the AutoContext, after every record has added its group.
			conflictsResolver.Resolve();
		}
	}
}
