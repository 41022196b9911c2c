/*
 * Copies a chosen part of another competition's setup into a target, all inside one AutoContext.
 * Each source item is matched to an equivalent target item; when its option is on, a missing item
 * is added and the values are copied. Each match is stored in a source-to-target map that later
 * steps read through To to translate references. That is why master classes and rounds are mapped
 * before classes, classes before class rounds, competitors and laps, and team classes before
 * jumping teams.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.App.Business;

/// <summary>Copies the setup of another competition into the target: each item is matched to an equivalent one
/// of the target (added when its option is on), then its values are copied.</summary>
public partial class CompetitionCopier(CompetitionCopyOptions options, EntityLayer entityLayer, Competition target, Competition source)
{
	/// <summary>
	/// Maps a source entity to its matched target entity; an entry exists only when a match was
	/// found or added.
	/// </summary>
	private readonly Dictionary<EntityBase, EntityBase> _map = [];

	public void CopySetup()
	{
		using var _ = new AutoContext(entityLayer);

		if (options.Information)
			target.CopyFrom(source);
		if (options.Logos)
			(target.Logo1, target.Logo2, target.LogoFooter) = (source.Logo1, source.Logo2, source.LogoFooter);

		foreach (var from in source.MasterClasses)
			Map(from, target.MasterClasses, x => x.Equivalent(from), options.MasterClasses,
				() => entityLayer.AddMasterClass(new MasterClass { Competition = target }), x => x.CopyFrom(from));
		foreach (var from in source.RoundsOrdered)
			Map(from, target.Rounds, x => x.Equivalent(from.Name), options.Rounds,
				() => entityLayer.AddRound(new Round(target, from.Name)), x => x.CopyFrom(from));
		foreach (var from in source.Classes)
			Map(from, target.Classes, x => x.Equivalent(from), options.Classes,
				() => entityLayer.AddClass(new Class(target, from.Hill, To(from.MasterClass), from.Course, from.Name)), x => { x.CopyFrom(from); x.MasterClass = To(from.MasterClass); });
		// Class rounds are never added, only matched by their translated class and round; a pair
		// whose class or round was not mapped finds nothing and is skipped.
		if (options.Rounds || options.Classes)
			foreach (var from in source.Classes.SelectMany(x => x.ClassRounds))
				target.Classes.SelectMany(x => x.ClassRounds).FirstOrDefault(x => x.Class == To(from.Class) && x.Round == To(from.Round))?.CopyFrom(from);

		foreach (var from in source.TeamClasses)
			Map(from, target.TeamClasses, x => x.Equivalent(from), options.Teams,
				() => entityLayer.AddTeamClass(new TeamClass(target, from.Name)), x => x.CopyFrom(from));
		foreach (var from in source.JumpingTeams)
			Map(from, target.JumpingTeams, x => x.Equivalent(from.Name, from.Unofficial, To(from.TeamClass)), options.Teams,
				() => entityLayer.AddJumpingTeam(new JumpingTeam(target, from.Name, from.Unofficial, teamClass: To(from.TeamClass))), x => x.CopyFrom(from));

		if (options.Officials)
			foreach (var from in source.HillsInfo)
				target.HillsInfo.FirstOrDefault(x => x.Hill == from.Hill)?.CopyFrom(from);

		// Skips source competitors whose data competitor is already in the target in the
		// translated class, so repeating the copy adds no duplicates.
		if (options.Competitors)
			foreach (var from in source.Competitors.Where(x => !target.Competitors.Any(c => c.DataCompetitor == x.DataCompetitor && c.Class == To(x.Class))))
				entityLayer.AddCompetitor(new Competitor(target, from.DataCompetitor, from.Combined, from.CombinedTag, from.CombinedTagSecondary,
					To(from.Class), To(from.JumpingTeam), from.Bib, from.LateEntry, from.HasLicense) { Class2 = To(from.Class2), CombinedBib = from.CombinedBib });

		// Only mapped classes contribute laps, taken in order index order so that added laps
		// follow the source order.
		if (options.Laps)
			foreach (var from in source.Classes.Where(x => To(x) != null).SelectMany(x => x.LapsInfo.OrderBy(l => l.OrderIndex)))
				Map(from, To(from.Class).LapsInfo, x => x.Equivalent(from), true, () => entityLayer.AddLapInfo(new LapInfo(To(from.Class))), x => x.CopyFrom(from));

		if (options.MissingBibsJumping)
			CopyMissingBibs(false);
		if (options.MissingBibsCombined)
			CopyMissingBibs(true);
	}

	private void Map<T>(T from, IEnumerable<T> targets, Func<T, bool> equivalent, bool copy, Func<T> add, Action<T> copyFrom) where T : EntityBase
	{
		// With copy off, an existing equivalent is still mapped for later references but left
		// unchanged, and nothing is added.
		var to = targets.FirstOrDefault(equivalent);
		if (copy)
			copyFrom(to ??= add());
		if (to != null)
			_map[from] = to;
	}

	/// <summary>
	/// Gives null for null input or for a source entity that has no match.
	/// </summary>
	private T To<T>(T from) where T : EntityBase => from != null && _map.TryGetValue(from, out var to) ? (T)to : null;

	private void CopyMissingBibs(bool combined) =>
		entityLayer.UpdateMissingBibs(target, source.MissingBibs.Where(x => x.Combined == combined).Select(x => x.Number).ToArray(), combined);
}
