/*
 * Keeps in-memory entity tables in step with an Entity Framework context and is the entry point
 * for every edit to competition entities. A single instance is published through a static
 * accessor. Data tables (hills, courses, data competitors, competitions) are reloaded whole, while
 * competition tables are filled only for the competition passed to LoadCompetitionData. Each add
 * or remove method also creates or deletes the dependent rows (jumps, laps, class rounds, hill
 * infos) and clears references to the removed row, then has the ordered collections renumber their
 * order indices. Nested calls each open their own AutoContext scope inside the caller's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace SelreLin.App.Business;

public class EntityLayer : EntityLayerBase
{
	/// <summary>
	/// Shared instance, assigned once through SetInstance; it stays null until then.
	/// </summary>
	private static EntityLayer _instance;
	/// <summary>
	/// Reading this before SetInstance has been called throws instead of returning null.
	/// </summary>
	public static EntityLayer Instance => _instance ?? throw new InvalidOperationException();
	
	/// <summary>
	/// Refuses to replace an instance that is already set, so later calls throw and the first
	/// instance stays in use.
	/// </summary>
	public static void SetInstance(EntityLayer entityLayer)
	{
		if (_instance != null)
		{
			throw new InvalidOperationException("EntityLayer instance is already set");
		}
		_instance = entityLayer;
	}
	
	/// <summary>
	/// Builds both table groups, registers them in the base Tables list, then calls Reload last so
	/// every table property is assigned before any loading happens.
	/// </summary>
	public EntityLayer(bool readOnly) : base(readOnly)
	{
		// Each table is assigned to its property and collected into the group array in the same
		// expression, so both refer to the same object.
		DataTables = 
		[
			Hills = new EntityTable<Hill>(),
			Courses = new EntityTable<Course>(),
			DataCompetitors = new EntityTable<DataCompetitor>(),
			Competitions = new EntityTable<Competition>(),
		];
		CompetitionTables =
		[
			HillsInfo = new EntityTable<HillInfo>(),
			Classes = new EntityTable<Class>(),
			Rounds = new EntityTable<Round>(),
			Jumps = new EntityTable<Jump>(),
			Laps = new EntityTable<Lap>(),
			Competitors = new EntityTable<Competitor>(),
			ClassRounds = new EntityTable<ClassRound>(),
			TeamClasses = new EntityTable<TeamClass>(),
			LapsInfo = new EntityTable<LapInfo>(),
			JumpingTeams = new EntityTable<JumpingTeam>(),
			MasterClasses = new EntityTable<MasterClass>(),
			MissingBibs = new EntityTable<MissingBib>(),
		];
		Tables.AddRange(DataTables);
		Tables.AddRange(CompetitionTables);
		Reload();
	}
	
	/// <summary>
	/// Context is null until SetSources creates it; GetContext and GetMaxId both read it.
	/// </summary>
	public KModels Context { get; private set; }
	
	public IEntityTable[] DataTables { get; }
	public IEntityTable[] CompetitionTables { get; }
	
	#region Tables
	
	#region Data
	
	public EntityTable<Hill> Hills { get; }
	public EntityTable<Course> Courses { get; }
	
	public EntityTable<DataCompetitor> DataCompetitors { get; }
	public EntityTable<Competition> Competitions { get; }
	
	#endregion
	
	#region Competition
	
	public EntityTable<HillInfo> HillsInfo { get; }
	public EntityTable<Class> Classes { get; }
	public EntityTable<Round> Rounds { get; }
	public EntityTable<Jump> Jumps { get; }
	public EntityTable<Competitor> Competitors { get; }
	public EntityTable<ClassRound> ClassRounds { get; }
	public EntityTable<TeamClass> TeamClasses { get; }
	public EntityTable<LapInfo> LapsInfo { get; }
	public EntityTable<JumpingTeam> JumpingTeams { get; }
	public EntityTable<MasterClass> MasterClasses { get; }
	public EntityTable<Lap> Laps { get; }
	public EntityTable<MissingBib> MissingBibs { get; }
	
	#endregion
	
	#endregion
	
	
	/// <summary>
	/// Hands the base class the context that SetSources last created.
	/// </summary>
	protected override DbContext GetContext()
	{
		return Context;
	}
	
	protected override int GetMaxId()
	{
		return Context.GetMaxId();
	}
	
	/// <summary>
	/// Creates a new KModels context and binds every table to the matching set on it; any earlier
	/// context is no longer referenced by this class.
	/// </summary>
	protected override void SetSources()
	{
		Context = new KModels(null);
		Hills.SetSource(Context.Hills);
		Courses.SetSource(Context.Courses);
		DataCompetitors.SetSource(Context.DataCompetitors);
		Competitions.SetSource(Context.Competitions);
		HillsInfo.SetSource(Context.HillsInfo);
		Classes.SetSource(Context.Classes);
		Rounds.SetSource(Context.Rounds);
		Jumps.SetSource(Context.Jumps);
		Laps.SetSource(Context.Laps);
		Competitors.SetSource(Context.Competitors);
		ClassRounds.SetSource(Context.ClassRounds);
		TeamClasses.SetSource(Context.TeamClasses);
		LapsInfo.SetSource(Context.LapsInfo);
		JumpingTeams.SetSource(Context.JumpingTeams);
		MasterClasses.SetSource(Context.MasterClasses);
		MissingBibs.SetSource(Context.MissingBibs);
	}
	
	/// <summary>
	/// Empties both table groups but reloads only DataTables; competition tables stay empty until
	/// LoadCompetitionData fills them.
	/// </summary>
	protected override void ReloadTables()
	{
		using var _ = new AutoContext(this);
		
		foreach (var table in CompetitionTables)
		{
			table.Clear();
		}
		foreach (var table in DataTables)
		{
			table.Clear();
		}
		
		foreach (var table in DataTables)
		{
			table.Reload();
		}
	}
	
	/// <summary>
	/// Drops the loaded competition rows from memory without touching the data tables.
	/// </summary>
	public void UnloadCompetitionData()
	{
		using var _ = new AutoContext(this);
		
		foreach (var table in CompetitionTables)
		{
			table.Clear();
		}
	}
	
	/// <summary>
	/// Clears the competition tables, then loads only the rows belonging to the given competition;
	/// passing null leaves them empty and skips the timing log.
	/// </summary>
	public void LoadCompetitionData(Competition competition)
	{
		var sw = Stopwatch.StartNew();
		
		using (new AutoContext(this))
		{
			foreach (var table in CompetitionTables)
			{
				table.Clear();
			}
			if (competition != null)
			{
				// Hill infos, team classes, jumping teams, master classes and missing bibs come
				// from the competition's navigation collections, while the other tables query
				// their Source by competition id.
				HillsInfo.AddRange(competition.HillsInfo);
				Classes.AddRange(Classes.Source.Where(x => x.CompetitionId == competition.Id));
				// Include loads each round's Jumps with it.
				Rounds.AddRange(Rounds.Source.Where(x => x.CompetitionId == competition.Id).Include(x => x.Jumps));
				Competitors.AddRange(Competitors.Source.Where(x => x.CompetitionId == competition.Id).Include(x => x.Jumps));
				
				// Jumps, laps, class rounds and lap infos carry no competition id of their own, so
				// they are filtered through their competitor or class.
				Jumps.AddRange(Jumps.Source.Where(x => x.Competitor.CompetitionId == competition.Id));
				Laps.AddRange(Laps.Source.Where(x => x.Competitor.CompetitionId == competition.Id));
				ClassRounds.AddRange(ClassRounds.Source.Where(x => x.Class.CompetitionId == competition.Id));
				TeamClasses.AddRange(competition.TeamClasses);
				LapsInfo.AddRange(LapsInfo.Source.Where(x => x.Class.CompetitionId == competition.Id));
				
				JumpingTeams.AddRange(competition.JumpingTeams);
				MasterClasses.AddRange(competition.MasterClasses);
				MissingBibs.AddRange(competition.MissingBibs);
			}
		}
		
		// Elapsed time covers the table clearing as well as the loading.
		sw.Stop();
		// Log loading time
		if (competition != null)
		{
			Log.Information("Loaded competition {Name} in {Time} ms", competition.Name, sw.ElapsedMilliseconds);
		}
	}
	
	/// <summary>
	/// Raised before jumps are removed, while they are still in the table.
	/// </summary>
	public event EventHandler<EntitiesEventArgs<Jump>> RemovingJumps;
	/// <summary>
	/// Raised before classes are removed and before their competitors' class references are
	/// cleared.
	/// </summary>
	public event EventHandler<EntitiesEventArgs<Class>> RemovingClasses;
	
	/// <summary>
	/// Replaces the competition's missing bibs that share the given combined flag; bibs with the
	/// other flag are kept.
	/// </summary>
	public void UpdateMissingBibs(
		Competition competition,
		int[] bibs,
		bool combined
	)
	{
		using var _ = new AutoContext(this);
		
		// Sorts the caller's array in place, so the new rows are added in ascending bib order.
		Array.Sort(bibs);
		
		// clear
		MissingBibs.RemoveItems(competition.MissingBibs.Where(x => x.Combined == combined).ToArray());
		
		// add
		foreach (var bib in bibs.Distinct())
		{
			// Distinct drops repeated bibs: input [3, 1, 3] becomes [1, 3, 3] after sorting and
			// adds rows for 1 and 3.
			MissingBibs.AddItem(new MissingBib(competition, bib, combined));
		}
	}
	/// <summary>
	/// Removes every missing bib of the given competitions, whatever its combined flag; it opens no
	/// scope of its own.
	/// </summary>
	private void RemoveMissingBibs(
		params Competition[] items
	)
	{
		MissingBibs.RemoveItems(items.SelectMany(x => x.MissingBibs).ToArray());
	}
	
	#region hill
	
	public Hill AddHill(Hill item)
	{
		using var _ = new AutoContext(this);
		return Hills.AddItem(item);
	}
	/// <summary>
	/// Classes that point at the hill are set to no hill and the hill's infos are removed before
	/// the hill row itself.
	/// </summary>
	public void RemoveHill(Hill item)
	{
		using var _ = new AutoContext(this);
		
		foreach (var obj in item.Classes)
		{
			obj.Hill = null;
		}
		RemoveHillsInfo(item.HillsInfo.ToArray());
		
		Hills.RemoveItem(item);
	}
	
	#endregion
	
	#region course
	
	public Course AddCourse(Course item)
	{
		using var _ = new AutoContext(this);
		return Courses.AddItem(item);
	}
	/// <summary>
	/// Clears course references from classes, master classes and team classes so no row still
	/// points at the removed course.
	/// </summary>
	public void RemoveCourse(Course item)
	{
		using var _ = new AutoContext(this);
		
		foreach (var obj in item.Classes)
		{
			obj.Course = null;
		}
		foreach (var obj in item.MasterClasses)
		{
			obj.Course = null;
		}
		foreach (var obj in item.TeamClasses)
		{
			obj.Course = null;
		}
		
		Courses.RemoveItem(item);
	}
	
	#endregion
	
	#region data competitor
	
	public DataCompetitor AddDataCompetitor(DataCompetitor item)
	{
		using var _ = new AutoContext(this);
		return DataCompetitors.AddItem(item);
	}
	/// <summary>
	/// Removing the competitor's entries also removes their jumps and laps before the data
	/// competitor row goes.
	/// </summary>
	public void RemoveDataCompetitor(DataCompetitor item)
	{
		using var _ = new AutoContext(this);
		
		RemoveCompetitors(item.Competitors.ToArray());
		
		DataCompetitors.RemoveItem(item);
	}
	
	/// <summary>
	/// Returns whatever count ReplaceReferences on the entity reports, run inside this layer's
	/// scope.
	/// </summary>
	public int ReplaceDataCompetitorReferences(DataCompetitor item, DataCompetitor replaceWith)
	{
		using var _ = new AutoContext(this);
		
		return item.ReplaceReferences(replaceWith);
	}
	
	#endregion
	
	#region competition
	
	public Competition AddCompetition(Competition competition)
	{
		using var _ = new AutoContext(this);
		
		return Competitions.AddItem(competition);
	}
	/// <summary>
	/// Competitors go first, which also removes their jumps and laps, then each dependent
	/// collection is removed before the competitions themselves.
	/// </summary>
	public void RemoveCompetitions(params Competition[] items)
	{
		using var _ = new AutoContext(this);

		RemoveCompetitors(items.SelectMany(x => x.Competitors).ToArray());
		
		RemoveHillsInfo(items.SelectMany(x => x.HillsInfo).ToArray());
		// RemoveClasses also removes the classes' class rounds and lap infos and refreshes hill
		// infos for these competitions.
		RemoveClasses(items.SelectMany(x => x.Classes).ToArray());
		RemoveRounds(items.SelectMany(x => x.Rounds).ToArray());
		RemoveJumpingTeams(items.SelectMany(x => x.JumpingTeams).ToArray());
		RemoveMasterClasses(items.SelectMany(x => x.MasterClasses).ToArray());
		RemoveTeamClasses(items.SelectMany(x => x.TeamClasses).ToArray());
		RemoveMissingBibs(items);
		
		Competitions.RemoveItems(items);
	}
	
	#endregion competition

	#region class
	
	/// <summary>
	/// Adds a hill info with value 5 when the new hill has none in this competition yet, assigns
	/// the hill, then lets RefreshHillsInfo drop infos for hills no class uses any more.
	/// </summary>
	public void ChangeClassHill(Class cls, Hill newHill)
	{
		using var _ = new AutoContext(this);
		
		var competition = cls.Competition;
		
		if (newHill != null && competition.HillsInfo.All(x => x.Hill != newHill))
		{
			AddHillInfo(new HillInfo(competition, newHill, 5));
		}
		cls.Hill = newHill;
		RefreshHillsInfo(competition);
	}
	
	/// <summary>
	/// Only tops up laps against the competitor's current CcClass; the newClass argument is not
	/// read.
	/// </summary>
	public void ChangeCompetitorClass(Competitor competitor, Class newClass)
	{
		using var _ = new AutoContext(this);
		
		RefreshCompetitorLaps(competitor, competitor.CcClass);
	}
	public void ChangeCompetitorClass2(Competitor competitor, Class newClass)
	{
		using var _ = new AutoContext(this);
		
		RefreshCompetitorLaps(competitor, competitor.CcClass);
	}
	
	public void RefreshCompetitorLaps(Competition competition)
	{
		using var _ = new AutoContext(this);
		
		foreach (var competitor in competition.Competitors)
		{
			RefreshCompetitorLaps(competitor, competitor.CcClass);
		}
	}
	/// <summary>
	/// Adds laps until the count matches the class's lap infos and never removes any: a class with
	/// 4 lap infos and a competitor with 1 lap adds 3, and a null class or a surplus adds none.
	/// </summary>
	private void RefreshCompetitorLaps(Competitor competitor, Class cls)
	{
		int diff = (cls?.LapsInfo.Count ?? 0) - competitor.Laps.Count;
		for (int i = 0; i < diff; i++)
		{
			AddLap(new Lap(competitor));
		}
	}
	
	#endregion class
	
	#region hill info

	public HillInfo AddHillInfo(HillInfo hillInfo)
	{
		using var _ = new AutoContext(this);
		return HillsInfo.AddItem(hillInfo);
	}
	public void RemoveHillsInfo(params HillInfo[] items)
	{
		using var _ = new AutoContext(this);
		
		HillsInfo.RemoveItems(items);
	}

	/// <summary>
	/// Makes the competition's hill infos match the set of hills its classes use. Example: infos
	/// for hills {A, B} and classes on {B, C} remove A's infos and add an info for C with value 5.
	/// Null hills are ignored on both sides.
	/// </summary>
	public void RefreshHillsInfo(Competition competition)
	{
		using var _ = new AutoContext(this);
		
		// Source hills from HillInfo
		var hillsInfo = competition.HillsInfo.Select(x => x.Hill).DistinctNotNull().ToList();
		// Source hills from class
		var hillsClasses = competition.Classes.Select(x => x.Hill).DistinctNotNull().ToList();

		// Remove hills not in source
		var hillsRemove = hillsInfo.Except(hillsClasses).ToArray();
		for (int i = 0; i < hillsRemove.Length; i++)
		{
			var hill = hillsRemove[i];
			// Every info for the hill is removed, including duplicates for the same hill.
			RemoveHillsInfo(competition.HillsInfo.Where(x => x.Hill == hill).ToArray());
		}
		
		// Add hills from source to HillInfo
		var hillsAdd = hillsClasses.Except(hillsInfo).ToArray();
		for (int i = 0; i < hillsAdd.Length; i++)
		{
			var hill = hillsAdd[i];
			AddHillInfo(new HillInfo(competition, hill, 5));
		}
	}
	
	#endregion hill info

	#region classes
	
	/// <summary>
	/// Creates a class round for each existing round of the class's competition, then adds a hill
	/// info if the class's hill is new to the competition.
	/// </summary>
	public Class AddClass(Class cls)
	{
		using var _ = new AutoContext(this);
		
		var item = Classes.AddItem(cls);
		
		foreach (var round in cls.Competition.Rounds)
		{
			AddClassRound(new ClassRound(cls, round));
		}
		
		RefreshHillsInfo(cls.Competition);

		return item;
	}
	/// <summary>
	/// The event fires and the competitions are gathered before anything changes; RefreshHillsInfo
	/// runs after the scope closes, once the classes are gone.
	/// </summary>
	public void RemoveClasses(params Class[] items)
	{
		RemovingClasses?.Invoke(this, new EntitiesEventArgs<Class>(items));
		
		var competitions = items.Select(x => x.Competition).Distinct().ToArray();
		
		using (new AutoContext(this))
		{
			foreach (var item in items)
			{
				// Clears both class links on competitors (Class and Class2) so none still refers
				// to a removed class.
				foreach (var obj in item.Competitors)
				{
					obj.Class = null;
				}
				foreach (var obj in item.Competitors2)
				{
					obj.Class2 = null;
				}
			}
			
			RemoveClassRounds(items.SelectMany(x => x.ClassRounds).ToArray());
			RemoveLapsInfo(items.SelectMany(x => x.LapsInfo).ToArray());
			
			Classes.RemoveItems(items);
		}
		
		for (int i = 0; i < competitions.Length; i++)
		{
			RefreshHillsInfo(competitions[i]);
		}
	}
	
	#endregion
	
	#region class round
	
	/// <summary>
	/// Moves the class within its round, then copies the resulting order to the other rounds unless
	/// the competition uses a custom class order; returns MoveUp's result.
	/// </summary>
	public bool MoveClassUp(ClassRound classRound)
	{
		using var _ = new AutoContext(this);
		
		bool moveResult = classRound.MoveUp(classRound.Round.ClassRounds);
		
		// update custom class order
		CopyClassOrder(classRound.Round);
		
		return moveResult;
	}
	
	public bool MoveClassDown(ClassRound classRound)
	{
		using var _ = new AutoContext(this);
		
		bool moveResult = classRound.MoveDown(classRound.Round.ClassRounds);
		
		// update custom class order
		CopyClassOrder(classRound.Round);
		
		return moveResult;
	}
	
	/// <summary>
	/// In every round, class rounds with a non-negative index are renumbered 0, 1, 2… by hill K
	/// point, where a class without a hill sorts first, then by class name; class rounds with a
	/// negative index keep it.
	/// </summary>
	public void AutoOrderClasses(Competition competition)
	{
		using var _ = new AutoContext(this);
		
		foreach (var round in competition.Rounds)
		{
			var items = round.ClassRounds
				.Where(x => x.OrderIndex >= 0)
				.OrderBy(x => x.Class.Hill?.KPoint)
				.ThenBy(x => x.Class.Name);
			int index = 0;
			foreach (var item in items)
			{
				item.OrderIndex = index++;
			}
			
			round.ClassRounds.RefreshOrder();
		}
		
		// Afterwards, unless the order is custom, the first ordered round's sequence is pushed to
		// the others.
		CopyClassOrderFromFirst(competition);
	}
	
	public void RefreshClassOrder(Competition competition)
	{
		using var _ = new AutoContext(this);
		
		foreach (var round in competition.Rounds)
		{
			round.ClassRounds.RefreshOrder();
		}
	}
	
	/// <summary>
	/// Does nothing when the competition uses a custom class order or has no rounds.
	/// </summary>
	public void CopyClassOrderFromFirst(Competition competition)
	{
		if (!competition.CustomClassOrder)
		{
			var round = competition.RoundsOrdered.FirstOrDefault();
			CopyClassOrder(round);
		}
	}
	/// <summary>
	/// For each other round, a class round takes the order index of the same class's class round in
	/// the given round; a class absent from it keeps its index. SingleOrDefault throws if the given
	/// round holds two class rounds for one class.
	/// </summary>
	private void CopyClassOrder(Round round)
	{
		if (round == null || round.Competition.CustomClassOrder) return;
		 
		using var _ = new AutoContext(this);
		
		// set class order
		foreach (var otherRound in round.Competition.Rounds.Where(x => x != round))
		{
			foreach (var classRound in otherRound.ClassRounds)
			{
				var otherClassRound = round.ClassRounds.SingleOrDefault(x => x.Class == classRound.Class);
				if (otherClassRound != null)
				{
					classRound.OrderIndex = otherClassRound.OrderIndex;
				}
			}
			
			otherRound.ClassRounds.RefreshOrder();
		}
	}
	
	#endregion class round
	
	#region round

	/// <summary>
	/// The round enters with order index -1 before RefreshOrder runs on the competition's rounds,
	/// and it gets a class round for every class and a jump for every competitor.
	/// </summary>
	public Round AddRound(
		Round round
	)
	{
		using var _ = new AutoContext(this);
		
		round.OrderIndex = -1;
		
		var item = Rounds.AddItem(round);

		// Classes are visited by the order index of their first counting class round, so the new
		// round's class rounds are added in that sequence; classes without one come first.
		foreach (var cls in round.Competition.Classes.OrderBy(x => x.FirstCountingClassRound?.OrderIndex))
		{
			AddClassRound(new ClassRound(cls, round));
		}
		
		foreach (var competitor in round.Competition.Competitors)
		{
			AddJump(new Jump(round, competitor));
		}
		
		round.Competition.Rounds.RefreshOrder();
		
		return item;
	}
	/// <summary>
	/// Each round's jumps and class rounds are removed first, then each round is set to -1 and its
	/// competition's rounds are reordered before the rows are deleted.
	/// </summary>
	public void RemoveRounds(
		params Round[] items
	)
	{
		using var _ = new AutoContext(this);
		
		foreach (var round in items)
		{
			RemoveJumps(round.Jumps.ToArray());
			RemoveClassRounds(round.ClassRounds.ToArray());
		}
		
		foreach (var item in items)
		{
			item.OrderIndex = -1;
			item.Competition.Rounds.RefreshOrder();
		}
		
		Rounds.RemoveItems(items);
	}
	
	/// <summary>
	/// Returns the entity's MoveUp result for the round within its competition's rounds.
	/// </summary>
	public bool MoveRoundUp(Round round)
	{
		using var _ = new AutoContext(this);
	
		return round.MoveUp(round.Competition.Rounds);
	}
	public bool MoveRoundDown(Round round)
	{
		using var _ = new AutoContext(this);
	
		return round.MoveDown(round.Competition.Rounds);
	}
	
	#endregion round

	#region jump
	
	public Jump AddJump(Jump item)
	{
		using var _ = new AutoContext(this);
		return Jumps.AddItem(item);
	}
	/// <summary>
	/// The RemovingJumps event runs before this method's scope is opened.
	/// </summary>
	public void RemoveJumps(params Jump[] items)
	{
		RemovingJumps?.Invoke(this, new EntitiesEventArgs<Jump>(items));
		
		using var _ = new AutoContext(this);
		
		Jumps.RemoveItems(items);
	}
	
	#endregion jump

	#region competitors
	
	/// <summary>
	/// A jump is created for every existing round, and one lap for each lap info of the CcClass;
	/// all of these are added before the competitor row itself.
	/// </summary>
	public Competitor AddCompetitor(Competitor competitor)
	{
		using var _ = new AutoContext(this);
		
		foreach (var round in competitor.Competition.Rounds)
		{
			AddJump(new Jump(round, competitor));
		}
		if (competitor.CcClass != null)
		{
			for (int i = 0; i < competitor.CcClass.LapsInfo.Count; i++)
			{
				AddLap(new Lap(competitor));
			}
		}
		
		return Competitors.AddItem(competitor);
	}
	/// <summary>
	/// Jumps and laps of the competitors are removed before the competitors.
	/// </summary>
	public void RemoveCompetitors(
		params Competitor[] items
	)
	{
		using var _ = new AutoContext(this);
		
		RemoveJumps(items.SelectMany(x => x.Jumps).ToArray());
		RemoveLaps(items.SelectMany(x => x.Laps).ToArray());
		
		Competitors.RemoveItems(items);
	}
	
	#endregion
	
	#region class round
	
	/// <summary>
	/// The new class round gets index -1 after it is added, and its round's class rounds are
	/// reordered.
	/// </summary>
	public ClassRound AddClassRound(ClassRound item)
	{
		using var _ = new AutoContext(this);
		
		var result = ClassRounds.AddItem(item);
		
		item.OrderIndex = -1;
		item.Round.ClassRounds.RefreshOrder();
		
		return result;
	}
	/// <summary>
	/// Each class round is marked -1 and its round reordered before its row is removed, one at a
	/// time.
	/// </summary>
	public void RemoveClassRounds(
		params ClassRound[] items
	)
	{
		using var _ = new AutoContext(this);
		
		foreach (var item in items)
		{
			item.OrderIndex = -1;
			item.Round.ClassRounds.RefreshOrder();
			
			ClassRounds.RemoveItem(item);
		}
	}
	
	#endregion class round
	
	#region team class
	
	public TeamClass AddTeamClass(TeamClass item)
	{
		using var _ = new AutoContext(this);
		return TeamClasses.AddItem(item);
	}
	/// <summary>
	/// Teams in the removed classes are detached by setting their TeamClass to null.
	/// </summary>
	public void RemoveTeamClasses(params TeamClass[] items)
	{
		using var _ = new AutoContext(this);
		
		foreach (var item in items)
		{
			foreach (var obj in item.Teams)
			{
				obj.TeamClass = null;
			}
		}
		
		TeamClasses.RemoveItems(items);
	}
	
	#endregion team class
	
	#region jumping team
	
	public JumpingTeam AddJumpingTeam(JumpingTeam item)
	{
		using var _ = new AutoContext(this);
		return JumpingTeams.AddItem(item);
	}
	/// <summary>
	/// Competitors keep their rows but lose their JumpingTeam link.
	/// </summary>
	public void RemoveJumpingTeams(params JumpingTeam[] items)
	{
		using var _ = new AutoContext(this);
		
		foreach (var item in items)
		{
			foreach (var obj in item.Competitors)
			{
				obj.JumpingTeam = null;
			}
		}

		JumpingTeams.RemoveItems(items);
	}
	
	#endregion jumping team
	
	#region master class
	
	public MasterClass AddMasterClass(MasterClass item)
	{
		using var _ = new AutoContext(this);
		return MasterClasses.AddItem(item);
	}
	/// <summary>
	/// Classes under a removed master class are left with no master class.
	/// </summary>
	public void RemoveMasterClasses(params MasterClass[] items)
	{
		using var _ = new AutoContext(this);
		
		foreach (var item in items)
		{
			foreach (var obj in item.Classes)
			{
				obj.MasterClass = null;
			}
		}

		MasterClasses.RemoveItems(items);
	}
	
	#endregion master class

	#region lap/laps info
	
	/// <summary>
	/// After RefreshOrder assigns the new lap info's index, each cross-country competitor of the
	/// class with fewer than index + 1 laps gets one lap. Example: new index 2 adds a lap to
	/// competitors holding 0, 1 or 2 laps, only one each.
	/// </summary>
	public LapInfo AddLapInfo(LapInfo lapInfo)
	{
		using var _ = new AutoContext(this);
		
		lapInfo.OrderIndex = -1;
		var item = LapsInfo.AddItem(lapInfo);
		lapInfo.Class.LapsInfo.RefreshOrder();
		
		foreach (var ccCompetitor in lapInfo.Class.AllCcCompetitors)
		{
			if (ccCompetitor.Laps.Count < item.OrderIndex + 1)
			{
				AddLap(new Lap(ccCompetitor));
			}
		}
		
		return item;
	}
	/// <summary>
	/// Classes are collected before removal so their competitors can be trimmed once the lap infos
	/// are gone.
	/// </summary>
	public void RemoveLapsInfo(params LapInfo[] items)
	{
		using var _ = new AutoContext(this);

		var classes = items
			.Select(x => x.Class)
			.Distinct()
			.ToList();

		foreach (var item in items)
		{
			item.OrderIndex = -1;
			item.Class.LapsInfo.RefreshOrder();
		}
		
		LapsInfo.RemoveItems(items);
		
		{
			foreach (var cls in classes)
			{
				foreach (var ccCompetitor in cls.AllCcCompetitors)
				{
					// Surplus laps with the highest order index are removed: 5 laps against 3
					// remaining lap infos removes the 2 last laps.
					int count = ccCompetitor.Laps.Count - cls.LapsInfo.Count;
					if (count > 0)
					{
						var laps = ccCompetitor.Laps
							.OrderByDescending(x => x.OrderIndex)
							.Take(count);
						
						RemoveLaps(laps.ToArray());
					}
				}
			}
		}
	}
	
	#endregion lap/laps info
	
	#region lap
	
	/// <summary>
	/// The lap is added first, then set to -1 and the competitor's laps reordered.
	/// </summary>
	public Lap AddLap(Lap item)
	{
		using var _ = new AutoContext(this);
		
		var result = Laps.AddItem(item);
		
		result.OrderIndex = -1;
		item.Competitor.Laps.RefreshOrder();
		
		return result;
	}
	/// <summary>
	/// All laps are marked -1 first and each competitor's laps are reordered once, even when
	/// several of its laps are removed, before the rows go.
	/// </summary>
	public void RemoveLaps(params Lap[] items)
	{
		using var _ = new AutoContext(this);
		
		foreach (var item in items)
		{
			item.OrderIndex = -1;
		}
		
		foreach (var competitor in items.Select(x => x.Competitor).Distinct())
		{
			competitor.Laps.RefreshOrder();
		}
		
		Laps.RemoveItems(items);
	}
	
	/// <summary>
	/// Returns how many laps were removed: in each class, laps whose order index is at or past the
	/// lap info count (3 lap infos removes laps 3 and up), plus every lap of a competitor with no
	/// CcClass.
	/// </summary>
	public int CleanupLaps(Competition competition)
	{
		int removed = 0;
		
		using var _ = new AutoContext(this);
		
		foreach (var cls in competition.Classes)
		{
			int lapCount = cls.LapsInfo.Count;
			
			var items = cls.AllCcCompetitors
				.SelectMany(x => x.Laps)
				.Where(x => x.OrderIndex >= lapCount)
				.ToArray();
			
			// Counted before removal, from the array about to be removed.
			removed += items.Length;
			
			RemoveLaps(items);
		}
		
		{
			var items = competition.Competitors
				.Where(x => x.CcClass == null)
				.SelectMany(x => x.Laps)
				.ToArray();

			removed += items.Length;
			
			RemoveLaps(items);
		}
		
		return removed;
	}
	
	#endregion
}
