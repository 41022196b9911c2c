/*
 * Assigns start bibs to individual competitors and teams. This covers the jumping bib (Bib) and
 * the cross-country bibs (CombinedBib, LapsBib), and copies bibs into tags. Every public entry
 * point except AssignTeams first recomputes the shared ComputeContext. It then orders competitors
 * by the chosen AssignmentMethod, takes numbers from a BibNumberIterator (or a plain counter for
 * team cross-country bibs), writes them into the entities, and raises a static event. Jumping
 * assignment walks classes in round order and can give a person entered in several classes,
 * through one DataCompetitor, a single shared bib. Cross-country assignment writes through a
 * PropertyInfo taken from an expression, so one code path fills either bib property.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using Serilog;
using System.Reflection;

namespace SelreLin.App.Business
{
    public class BibNumberAssigner
    {
        /// <summary>
        /// Shared context whose indexer supplies computed values such as CcPoints, StartPoints and
        /// RunTime; these are only current after Recompute.
        /// </summary>
        private readonly ComputeContext _compute;
        private Competition Competition { get => _compute.Competition; }

        /// <summary>
        /// Static events raised with a null sender, so subscribers hear assignments from every
        /// instance.
        /// </summary>
        public static event EventHandler? AssignedJumping;
        public static event EventHandler? AssignedCc;

        public BibNumberAssigner(ComputeContext compute)
        {
            _compute = compute;
        }

        public void Assign(IEnumerable<Class> classes, int startBib, AssignmentMethod method, BibReuseMode reuseMode)
        {
            // Recompute runs first so the StartPoints and RunTime values read during ordering are
            // up to date.
            _compute.Recompute(ComputeMode.All);
            var numiter = new BibNumberIterator(startBib, false, Competition.MissingBibs);

            // Competitors without a class are never reached by the class loop below, so their old
            // bibs are cleared here.
            ResetNoClassBibs();

            var competitorFilterMap = CreateCompetitorFilterMap(reuseMode);

            // Numbering continues across classes in the order of their first counting round; with
            // LINQ's default nullable comparer, classes with no such round sort first.
            foreach (var cls in classes.OrderBy(x => x.FirstCountingClassRound?.Order))
            {
                Assign(cls, competitorFilterMap, numiter, method);
            }

            // After all classes are numbered, each competitor sharing a DataCompetitor takes the
            // bib the iterator recorded for that person. This covers the entries that were
            // filtered out of numbering.
            if (reuseMode != BibReuseMode.Disabled)
            {
                ReuseBibs(numiter.CompetitorBibMap);
            }

            AssignedJumping?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Competitors whose DataCompetitor has no entry in the map keep their current bib.
        /// </summary>
        private void ReuseBibs(Dictionary<DataCompetitor, int> bibMap)
        {
            foreach (var comp in Competition.Competitors)
            {
                if (comp.DataCompetitor != null && bibMap.TryGetValue(comp.DataCompetitor, out int bib))
                {
                    comp.Bib = bib;
                }
            }
        }

        /// <summary>
        /// Maps each DataCompetitor to the one Competitor entry that receives a bib. Later classes
        /// overwrite earlier ones, so the last class visited wins. With Lowest the order is
        /// reversed: for a person in classes with OrderIndex 1 and 3, the entry in class 1 is kept.
        /// Otherwise the class 3 entry is kept.
        /// </summary>
        private Dictionary<DataCompetitor, Competitor> CreateCompetitorFilterMap(BibReuseMode reuseMode)
        {
            var compByDataComp = new Dictionary<DataCompetitor, Competitor>();

            if (reuseMode == BibReuseMode.Disabled)
            {
                // An empty map lets the filter in the class-level Assign pass every competitor.
                return compByDataComp;
            }

            var orderedClasses = Competition.Classes.OrderBy(x => x.FirstCountingClassRound?.OrderIndex);
            IEnumerable<Class> enumeratedClasses = reuseMode switch
            {
                BibReuseMode.Lowest => orderedClasses.Reverse(),
                _ => orderedClasses,
            };

            foreach (var cls in enumeratedClasses)
            {
                foreach (var comp in cls.Competitors)
                {
                    if (comp.DataCompetitor == null)
                    {
                        continue;
                    }
                    compByDataComp[comp.DataCompetitor] = comp;
                }
            }

            return compByDataComp;
        }

        private void Assign(Class cls, Dictionary<DataCompetitor, Competitor> competitorFilterMap, BibNumberIterator bibnum, AssignmentMethod method)
        {
            // Keeps competitors with no DataCompetitor, those not in the map, and the entry chosen
            // for their person; every other entry of a shared person is skipped.
            var competitors = cls.Competitors
                .Where(x => x.DataCompetitor == null || !competitorFilterMap.ContainsKey(x.DataCompetitor) || competitorFilterMap[x.DataCompetitor] == x);

            // firstBib is read before Skip reserves ExtraCompetitors numbers, so those reserved
            // numbers fall inside the class range. For example, CurrentBib 10, two extras and
            // three competitors with no gaps give CurrentBib 15, so the range is 10–14.
            var firstBib = bibnum.CurrentBib;
            bibnum.Skip(cls.ExtraCompetitors);

            AssignByMethod(competitors, bibnum, method);

            var lastBib = bibnum.CurrentBib - 1;

            // When no number was skipped or handed out, lastBib is below firstBib and the class
            // range is cleared.
            if (firstBib > lastBib)
            {
                cls.FirstBib = null;
                cls.LastBib = null;
            }
            else
            {
                cls.FirstBib = firstBib;
                cls.LastBib = lastBib;
            }
        }

        /// <summary>
        /// Only Name, Seeding, Random and StartPoints write jumping bibs; the other methods leave
        /// the competitors' bibs as they were.
        /// </summary>
        private void AssignByMethod(IEnumerable<Competitor> competitors, BibNumberIterator bibnum, AssignmentMethod method)
        {
            switch (method)
            {
                case AssignmentMethod.Name:
                    AssignByName(bibnum, competitors);
                    break;
                case AssignmentMethod.Seeding:
                    // A null property selects the jumping-bib branch of AssignSeeding, which
                    // writes Bib directly.
                    AssignSeeding(bibnum, competitors.ToList(), null);
                    break;
                case AssignmentMethod.Random:
                    AssignByRandom(bibnum, competitors);
                    break;
                case AssignmentMethod.StartPoints:
                    AssignByStartPoints(bibnum, competitors);
                    break;
                case AssignmentMethod.Points:
                case AssignmentMethod.StartTimes:
                case AssignmentMethod.PrologueResults:
                case AssignmentMethod.CopyPrologue:
                case AssignmentMethod.CopyJumping:
                default:
                    break;
            }
        }

        /// <summary>
        /// Does not recompute and passes no missing bibs. Teams are shuffled within each class, and
        /// numbering runs on across the classes in the order given.
        /// </summary>
        public void AssignTeams(IEnumerable<TeamClass> classes, int startBib)
        {
            var numiter = new BibNumberIterator(startBib, false);
            foreach (var cls in classes)
            {
                foreach (var team in cls.Teams.OrderByRandom())
                {
                    team.Bib = numiter.Next();
                }
            }
            AssignedJumping?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Fills CombinedBib for the starting groups built by GroupCcStarting.
        /// </summary>
        public void AssignCc(int startBib, AssignmentMethod method)
        {
            AssignCcProperty(startBib, method, x => x.CombinedBib);
        }

        public void AssignLapsBibCc(IEnumerable<Class> classes, int startBib, AssignmentMethod method)
        {
            var startingClasses = classes.Select(x => new ComputeHelpers.CcStartingClassDescriptor(x, _compute[x.CombinedCompetitors]));
            // The filter keeps only competitors whose first entry in LapsOrdered has computed data
            // that IsValid; with no lap or no computed data they count as invalid and their
            // LapsBib is cleared.
            AssignCcProperty(startingClasses, startBib, method, x => x.LapsBib, x => _compute.GetNull(x.LapsOrdered.FirstOrDefault())?.IsValid ?? false);
        }

        private void AssignCcProperty(int startBib, AssignmentMethod method, System.Linq.Expressions.Expression<Func<Competitor, int?>> member, Predicate<Competitor>? customFilter = null)
        {
            var classes = _compute.Helpers.GroupCcStarting(_compute);
            AssignCcProperty(classes, startBib, method, member, customFilter);
        }

        private void AssignCcProperty(IEnumerable<ComputeHelpers.CcClassDescriptor> classes, int startBib, AssignmentMethod method, System.Linq.Expressions.Expression<Func<Competitor, int?>> member, Predicate<Competitor>? customFilter = null)
        {
            // The expression must be a direct property access such as x => x.LapsBib, otherwise
            // InvalidOperationException is thrown before anything changes.
            var prop = (member.Body as System.Linq.Expressions.MemberExpression)?.Member as PropertyInfo ?? throw new InvalidOperationException();

            _compute.Recompute(ComputeMode.All);
            var bibnum = new BibNumberIterator(startBib, true, Competition.MissingBibs);

            var startingClasses = _compute.Helpers.SortByStartTimes(classes).ToList();
            // A competitor is valid when it has a CcClass, is not DNS by CombinedStatus, and has
            // computed CcPoints (unless CrossCountryStart is set), and it also passes any custom
            // filter.
            var validCompetitors = Competition.Competitors
                .Where(x => x != null && x.CcClass != null && !x.CombinedStatus.IsDns() && (Competition.CrossCountryStart || _compute[x].CcPoints.HasValue) && (customFilter == null || customFilter(x)))
                .ToList();
            // Evaluated lazily; it is enumerated only at the final clearing loop, after the
            // switch.
            var otherCompetitors = Competition.Competitors.Except(validCompetitors);
            Func<Competitor, bool> isPertinentCompetitorFilter = competitor => validCompetitors.Contains(competitor);

            switch (method)
            {
                case AssignmentMethod.Seeding:
                    foreach (var thisClass in startingClasses)
                    {
                        var competitors = thisClass.Competitors.Select(x => x.Model).Where(isPertinentCompetitorFilter).ToList();
                        AssignSeeding(bibnum, competitors, prop);
                    }
                    break;

                case AssignmentMethod.Random:
                    foreach (var thisClass in startingClasses)
                    {
                        var competitors = thisClass.Competitors.Select(x => x.Model).Where(isPertinentCompetitorFilter).OrderByRandom();
                        foreach (var comp in competitors)
                        {
                            prop.SetValue(comp, bibnum.Next(comp), null);
                        }
                    }
                    break;

                case AssignmentMethod.Points:
                    foreach (var thisClass in startingClasses)
                    {
                        // Ranked classes order by CcPoints, highest first; unranked classes use
                        // the negated jumping bib. For bibs 3 and 7, -3 > -7 puts bib 3 first.
                        // Ties fall back to the jumping bib.
                        var competitors = thisClass.Competitors.Select(x => x.Model).Where(isPertinentCompetitorFilter)
                            .OrderByDescending(x => x.CcClass?.ActualRanked == true ? _compute[x].CcPoints : -x.Bib)
                            .ThenBy(x => x.Bib);
                        foreach (var comp in competitors)
                        {
                            prop.SetValue(comp, bibnum.Next(comp), null);
                        }
                    }
                    break;

                case AssignmentMethod.StartTimes:
                    foreach (var thisClass in startingClasses)
                    {
                        // Missing start times go last, then higher CcPoints come first, then lower
                        // jumping bibs, with missing bibs last.
                        var competitors = thisClass.Competitors.Select(x => x.Model).Where(isPertinentCompetitorFilter)
                            .OrderByNullLast(x => x.CombinedStartTime)
                            .ThenByDescending(x => _compute[x].CcPoints)
                            .ThenByNullLast(x => x.Bib);
                        foreach (var comp in competitors)
                        {
                            prop.SetValue(comp, bibnum.Next(comp), null);
                        }
                    }
                    break;

                case AssignmentMethod.PrologueResults:
                    foreach (var thisClass in startingClasses)
                    {
                        // Ordered by prologue total-time rank, unranked last, with ties broken by
                        // CombinedBib.
                        var competitors = thisClass.Competitors.Select(x => x.Model).Where(isPertinentCompetitorFilter)
                            .OrderByNullLast(x => _compute[x].CcTotalTimeRank)
                            .ThenByNullLast(x => x.CombinedBib);
                        foreach (var comp in competitors)
                        {
                            prop.SetValue(comp, bibnum.Next(comp), null);
                        }
                    }
                    break;

                case AssignmentMethod.CopyPrologue:
                    // The copy methods use no iterator and copy values for valid competitors only.
                    // Invalid competitors are then cleared below.
                    foreach (var comp in validCompetitors)
                    {
                        prop.SetValue(comp, comp.CombinedBib);
                    }
                    break;

                case AssignmentMethod.CopyJumping:
                    foreach (var comp in validCompetitors)
                    {
                        prop.SetValue(comp, comp.Bib);
                    }
                    break;

                // These return before clearing, raising AssignedCc or updating the order, so no
                // bib changes.
                case AssignmentMethod.StartPoints:
                    // This method is not supported for cc bibs
                    return;

                default:
                    return;
            }

            // Only invalid competitors are cleared. A valid competitor outside the starting
            // classes processed here keeps its previous value.
            foreach (var comp in otherCompetitors)
            {
                prop.SetValue(comp, null);
            }

            AssignedCc?.Invoke(null, EventArgs.Empty);
            _compute.UpdateCcOrder();
        }

        /// <summary>
        /// Either copies Bib to CombinedBib, or numbers teams consecutively from startBib with a
        /// plain counter, so no missing bibs are skipped. For example, teams A (2 runners), B
        /// (none) and C (1) from startBib 1 give A=1, C=2 and B=null.
        /// </summary>
        public void AssignTeamCc(IEnumerable<TeamClass> classes, int startBib, AssignmentMethod method)
        {
            _compute.Recompute(ComputeMode.All);

            var teams = classes.SelectMany(x => x.Teams);

            if (method == AssignmentMethod.CopyJumping)
            {
                foreach (var team in teams)
                {
                    team.CombinedBib = team.Bib;
                }
            }
            else
            {
                List<JumpingTeam> orderedTeams;
                switch (method)
                {
                    case AssignmentMethod.Points:
                        // Teams are grouped by their class's combined start time, nulls first,
                        // then ordered by computed rank, with ties broken by jumping bib.
                        orderedTeams = teams.OrderBy(x => x.TeamClass?.CombinedStartTime).ThenBy(x => _compute[x].SelectedRank).ThenBy(x => x.Bib).ToList();
                        break;
                    case AssignmentMethod.StartTimes:
                        orderedTeams = teams.OrderBy(x => x.TeamClass?.CombinedStartTime).ThenBy(x => _compute[x].StartTime).ThenBy(x => x.Bib).ToList();
                        break;
                    default:
                        // Any other method logs a warning and returns without changing bibs or
                        // raising AssignedCc.
                        Log.Warning("Unknown cross-country assignment method '{Method}'", method);
                        return;
                }
                var orderedTeamsWithRunners = orderedTeams.Where(x => x.Competitors.Count > 0).ToList();
                var bibnum = startBib;
                foreach (var team in orderedTeamsWithRunners)
                {
                    team.CombinedBib = bibnum++;
                }
                foreach (var team in orderedTeams.Except(orderedTeamsWithRunners))
                {
                    team.CombinedBib = null;
                }
            }

            AssignedCc?.Invoke(null, EventArgs.Empty);
            _compute.UpdateCcOrder();
        }

        private void ResetNoClassBibs()
        {
            foreach (var comp in Competition.Competitors.Where(x => x.Class == null))
            {
                comp.Bib = null;
            }
        }

        private void AssignByName(BibNumberIterator bibnum, IEnumerable<Competitor> competitors)
        {
            // Orders by first name, then last name; competitors without a DataCompetitor have null
            // keys and come first.
            foreach (var comp in competitors.OrderBy(x => x.DataCompetitor?.Firstname).ThenBy(x => x.DataCompetitor?.Lastname))
            {
                comp.Bib = bibnum.Next(comp);
            }
        }

        private void AssignByRandom(BibNumberIterator bibnum, IEnumerable<Competitor> competitors)
        {
            foreach (var comp in competitors.OrderByRandom())
            {
                comp.Bib = bibnum.Next(comp);
            }
        }

        private void AssignByStartPoints(BibNumberIterator bibnum, IEnumerable<Competitor> competitors)
        {
            // Lowest start points get the lowest bibs, and ties are broken by run time with
            // missing run times last.
            foreach (var comp in competitors.OrderBy(x => _compute[x].StartPoints).ThenByNullLast(x => _compute[x].RunTime))
            {
                comp.Bib = bibnum.Next(comp);
            }
        }

        /// <param name="combinedProp">The cross-country bib to set (combined or laps bib); null for the jumping bib</param>
        private void AssignSeeding(BibNumberIterator bibnum, ICollection<Competitor> competitors, PropertyInfo combinedProp)
        {
            // Splits competitors into late entries, unseeded entries (seed null or 0) and
            // positively seeded entries; the late-entry flag takes precedence over any seed.
            var lateEntries = competitors.Where(x => x.LateEntry).OrderByRandom();
            var notSeeded = competitors.Where(x => !x.LateEntry && (x.DataCompetitor?.Seed == null || x.DataCompetitor.Seed == 0)).OrderByRandom();
            var seeded = competitors.Where(x => !x.LateEntry && x.DataCompetitor?.Seed > 0);
            // For cross-country bibs, seeds go in ascending order, so seed 1 gets the group's
            // first number, then shuffled unseeded entries, then shuffled late entries.
            if (combinedProp != null)
            {
                foreach (var comp in seeded.OrderBy(x => x.DataCompetitor?.Seed))
                {
                    combinedProp.SetValue(comp, bibnum.Next(comp));
                }
                foreach (var comp in notSeeded)
                {
                    combinedProp.SetValue(comp, bibnum.Next(comp));
                }
                foreach (var comp in lateEntries)
                {
                    combinedProp.SetValue(comp, bibnum.Next(comp));
                }
            }
            else
            {
                // The jumping order is reversed. For example, from bib 1 with two late entries,
                // three unseeded and seeds 1–2: late entries get 1–2, unseeded get 3–5, seed 2
                // gets 6 and seed 1 gets 7.
                foreach (var comp in lateEntries)
                {
                    comp.Bib = bibnum.Next(comp);
                }
                foreach (var comp in notSeeded)
                {
                    comp.Bib = bibnum.Next(comp);
                }
                foreach (var comp in seeded.OrderByDescending(x => x.DataCompetitor?.Seed))
                {
                    comp.Bib = bibnum.Next(comp);
                }
            }
        }

        /// <summary>
        /// Recomputes first so CombinedDisplayBib is current, then copies it into CombinedTag for
        /// every combined competitor of the given competition.
        /// </summary>
        public void SetTagsToBibs(Competition competition)
        {
            _compute.Recompute(ComputeMode.All);

            foreach (var comp in competition.CombinedCompetitors)
            {
                comp.CombinedTag = comp.CombinedDisplayBib;
            }
        }
    }
}
