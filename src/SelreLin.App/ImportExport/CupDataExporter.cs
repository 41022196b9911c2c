/*
 * Writes cup results for the competition in ComputeContext: competitors are filtered to those
 * whose chosen class has a real cup group, each becomes one IntermediateCupData row, and the rows
 * are passed to IntermediateCupData.Export. Each row holds the competitor's personal data, the
 * class cup group, points looked up from a rank, and status flags taken from GetFlags. The
 * constructor flags pick the class source, the rank kind and the points table. Rows are sorted by
 * group, then by descending points.
 */
using CsvHelper;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.TypeConverters;
using SelreLin.Core.ImportExport.Types;
using SelreLin.Lib.Extensions;
using System.Collections.Generic;
using System.Linq;
using EfClass = SelreLin.App.Data.Entities.Class;
using EfCompetitor = SelreLin.App.Data.Entities.Competitor;
using EfCompetition = SelreLin.App.Data.Entities.Competition;
using EfJump = SelreLin.App.Data.Entities.Jump;

namespace SelreLin.App.ImportExport;

public class CupDataExporter : ICsvExporter
{
	private ComputeContext Compute;
	private bool modeCc;
	private bool cupTypeRc;

	public CupDataExporter(ComputeContext compute, bool modeCc, bool cupTypeRc)
	{
		Compute = compute;
		this.modeCc = modeCc;
		this.cupTypeRc = cupTypeRc;
	}

	public void Export(CsvWriter writer)
	{
		var useCcClasses = Compute.Competition.ActualUseCcClasses;
		// With useCcClasses true and modeCc false, rows use the regular Class and JumpingOnlyRank;
		// if useCcClasses is false, both flags are false and rows use Class with ConditionalRank.
		var exportUsingCcClasses = useCcClasses && modeCc;
		var exportUsingClasses = useCcClasses && !modeCc;

		EfClass? GetClass(EfCompetitor c)
		{
			if (!exportUsingCcClasses)
				return c.Class;
			return c.CcClass;
		}

		var comp = Compute.Competition;
		var iComp = new IntermediateCompetition(comp.Name, comp.StartTime);
		var data = new List<IntermediateCupData>();

		var query = comp.Competitors.AsEnumerable();

		if (comp.Type == CompetitionType.Combined)
		{
			// Non-combined competitors stay in only when a CC-class competition is exported by
			// regular classes.
			if (!useCcClasses || exportUsingCcClasses)
			{
				query = query.Where(x => x.IsCombinedCompetitor);
			}
		}

		// Drops competitors with no class, a null cup group, or CupGroup.None.
		query = query.Where(x => GetClass(x)?.CupGroup is not (null or CupGroup.None));

		foreach (var c in query)
		{
			if (c.DataCompetitor is not DataCompetitor d)
				continue;
			var compute = Compute[c];
			var rank = exportUsingClasses ? compute.JumpingOnlyRank : compute.ConditionalRank;
			data.Add(new IntermediateCupData
			(
				d.FISCode,
				d.Firstname,
				d.Lastname,
				d.Birthdate,
				d.Gender,
				d.Club,
				d.District,
				d.Team,
				d.Nation,
				GetClass(c)?.CupGroup ?? default,
				IntermediateCupData.LookupPoints(rank, cupTypeRc),
				GetFlags(c),
				rank
			));
		}
		IntermediateCupData.Export(writer, iComp, data.OrderBy(x => x.Group).ThenByDescending(x => x.Points));
	}

	private IntermediateCupData.FlagEntry[] GetFlags(EfCompetitor competitor)
	{
		// Empty array when no qualified non-trial jump carries a status; the flags are in round
		// order.
		return Compute[competitor.Jumps]
			.Where(x => x.Qualified && !x.Model.Round.Trial)
			.OrderBy(x => x.Model.Round.OrderIndex)
			.Where(x => x.Model.Status.IsAny())
			.Select(x => new IntermediateCupData.FlagEntry(x.Model.Status, x.Model.Reason))
			.ToArray();
	}
}
