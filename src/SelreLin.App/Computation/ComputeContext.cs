/*
 * Runs all result computation for one competition. The constructor builds the helpers, the
 * computed-entity map, the orderer and the computer. The public entry points then drive them under
 * a single static lock that every instance shares. The indexers and GetNull overloads read
 * computed objects from the map. The settings and computation entry points call Options.Sync
 * first, then configure the computer with the classes to process and call one of its Entry
 * methods, while the reorder and gate methods skip the sync. Most entry points catch exceptions,
 * log them and return false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SelreLin.App.Data.Entities;
using SelreLin.App.Computation.Entities;

using CO = SelreLin.App.Data.Entities.CompetitionOptions;
using Serilog;

namespace SelreLin.App.Computation
{
    public class ComputeContext
    {
        /// <summary>
        /// The lock is static, so it serialises work across every ComputeContext instance, not just
        /// this one. C# lock is reentrant on the same thread, which lets SetHeatGroups and
        /// RecomputeInternal call other locking methods while they hold it.
        /// </summary>
        private static readonly object Lock = new object();

        private readonly ComputeMap _map;
        private readonly Orderer _orderer;
        /// <summary>
        /// The computer is handed the same _orderer instance, so it and this class drive one
        /// orderer.
        /// </summary>
        private readonly Computer _computer;

        /// <summary>
        /// This is a shared options singleton. The computing entry points call Sync on it inside
        /// the lock before doing any work.
        /// </summary>
        private static CO Options => CO.Instance;

        public ComputeContext(Competition competition)
        {
            if (competition is null)
                throw new ArgumentNullException(nameof(competition));

            // Construction holds the shared lock, so no context computes while these parts are
            // created. The computer must come last because it takes the orderer built just before
            // it.
            lock (Lock)
            {
                Competition = competition;
                Helpers = new ComputeHelpers(this);
                _map = new ComputeMap(this);
                _orderer = new Orderer(this);
                _computer = new Computer(this, _orderer);
            }
        }

        // Read-only

        public ComputeHelpers Helpers { get; }

        public Competition Competition { get; }

        /// <summary>
        /// This is only changed by SetSelectedOrderRound, under the lock.
        /// </summary>
        public Round SelectedOrderRound { get; private set; }

        /// <summary>
        /// This and SelectedResultModeCc are only changed together by SetResultRound, under the
        /// lock.
        /// </summary>
        public Round SelectedResultRound { get; private set; }

        public bool SelectedResultModeCc { get; private set; }

        // Computed entities access

        public CompetitorComputed this[Competitor model] => _map[model];

        /// <summary>
        /// Every indexer and GetNull overload forwards to the map. The team-and-round forms look up
        /// one team's result for a single round, and the sequence forms return a list of computed
        /// objects.
        /// </summary>
        public JumpComputed this[Jump model] => _map[model];

        public LapComputed this[Lap model] => _map[model];

        public TeamComputed this[JumpingTeam model] => _map[model];

        public TeamJumpComputed this[JumpingTeam team, Round round] => _map[team, round];

        public List<CompetitorComputed> this[IEnumerable<Competitor> models] => _map[models];

        public List<JumpComputed> this[IEnumerable<Jump> models] => _map[models];

        public List<LapComputed> this[IEnumerable<Lap> models] => _map[models];

        public List<TeamComputed> this[IEnumerable<JumpingTeam> models] => _map[models];

        public List<TeamJumpComputed> this[IEnumerable<JumpingTeam> teams, Round round] => _map[teams, round];

        public CompetitorComputed GetNull(Competitor model) => _map[model];

        public JumpComputed GetNull(Jump model) => _map[model];

        public LapComputed GetNull(Lap model) => _map[model];

        public TeamComputed GetNull(JumpingTeam model) => _map[model];

        public TeamJumpComputed GetNull(JumpingTeam team, Round round) => _map[team, round];

        /// <summary>
        /// Lets a caller that only knows the model's base entity type get its computed object,
        /// typed as object.
        /// </summary>
        public object GetGeneric<TModel>(TModel model) where TModel : Core.Data.EntityBase => _map.GetGeneric(model);

        // Configuration

        public void SetResultRound(Round round, bool modeCc = false)
        {
            lock (Lock)
            {
                DebugStartTimer();
                Options.Sync();
                SelectedResultRound = round;
                SelectedResultModeCc = modeCc;
                // The computer is configured with every class of the competition before the
                // selected-result update, so the update covers all classes.
                _computer.Configure(Competition.Classes.ToArray());
                _computer.EntryUpdateSelectedResults();
                DebugFinishTimer("Set result rounds");
            }
        }

        /// <summary>
        /// Picks the round with the highest OrderIndex. For example, rounds with OrderIndex 0, 1
        /// and 2 select the one with 2. A null sequence passes a null round on through the
        /// null-conditional operator.
        /// </summary>
        public void SetResultRoundLast(IEnumerable<Round> rounds, bool modeCc = false) =>
            SetResultRound(rounds?.MaxBy(x => x.OrderIndex), modeCc);

        public void SetSelectedOrderRound(Round round)
        {
            lock (Lock)
            {
                DebugStartTimer();
                Options.Sync();
                SelectedOrderRound = round;
                // The round is stored before OrderSelected runs, so the new round is in place when
                // ordering happens.
                _orderer.OrderSelected();
                DebugFinishTimer("Set order round");
            }
        }

        // Entire competition recomputation

        public bool Recompute(ComputeMode mode = ComputeMode.All) => RecomputeInternal(mode, Competition.Classes.ToArray());
        /// <summary>
        /// These overloads return false without computing when the argument is null. Otherwise they
        /// return RecomputeInternal's result, which is false only when the computation threw.
        /// </summary>
        public bool RecomputeByClass(Class cls, ComputeMode mode = ComputeMode.All) =>
            cls != null && RecomputeInternal(mode, cls);

        public bool RecomputeByClasses(IEnumerable<Class> classes, ComputeMode mode = ComputeMode.All) =>
            classes != null && RecomputeInternal(mode, classes.ToArray());

        /// <summary>
        /// A jump only affects jumping results, so only its competitor's Class is recomputed, in
        /// Jumping mode. A lap likewise recomputes its competitor's CcClass in CrossCountry mode.
        /// </summary>
        public bool RecomputeByJump(Jump jump) =>
            jump != null && RecomputeByClass(jump.Competitor.Class, ComputeMode.Jumping);

        public bool RecomputeByLap(Lap lap) =>
            lap != null && RecomputeByClass(lap.Competitor.CcClass, ComputeMode.CrossCountry);

        // Specific computations

        public bool UpdateToBeat()
        {
            // Returns true once the update has run. Any exception is logged and reported as false.
            try
            {
                lock (Lock)
                {
                    DebugStartTimer();
                    Options.Sync();
                    _computer.UpdateToBeat();
                    DebugFinishTimer("Update to-beat");
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Update to-beat");
                return false;
            }
        }

        /// <summary>
        /// Sets heat groups for the given lap, refreshes that lap's gates, then recomputes the
        /// whole competition, all in one lock hold so no other computation interleaves.
        /// </summary>
        public bool SetHeatGroups(int lapIndex)
        {
            try
            {
                lock (Lock)
                {
                    Options.Sync();
                    _computer.Configure(Competition.Classes.ToArray());
                    _computer.EntrySetHeatGroups(lapIndex);
                    _orderer.UpdateLapGates(lapIndex);
                    // Recompute takes the lock again and catches its own exceptions, so a failure
                    // there is logged while this method still returns true.
                    Recompute();
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Update to-beat");
                return false;
            }
        }

        /// <summary>
        /// The params array lets single-class callers pass one Class directly.
        /// </summary>
        private bool RecomputeInternal(ComputeMode mode, params Class[] classes)
        {
            try
            {
                lock (Lock)
                {
                    Options.Sync();
                    // For combined competitions the cross-country order is refreshed before the
                    // timer starts and before configuring. UpdateCcOrder re-enters the lock and
                    // handles its own errors, so a failed reorder does not stop the computation.
                    if (Competition.Type == Core.Data.CompetitionType.Combined)
                        UpdateCcOrder();
                    DebugStartTimer();
                    _computer.Configure(classes);
                    // The competition type picks the computer entry, and combined competitions
                    // branch again on format, with several formats sharing one routine. For
                    // example, MassStart, Inverted, SeparateDay and CompactMassStart all use
                    // EntryComputeMassStart. Only the combined routines receive mode. A type or
                    // format that matches no case computes nothing and still returns true.
                    switch (Competition.Type)
                    {
                        case Core.Data.CompetitionType.Individual:
                            _computer.EntryComputeJumping();
                            break;
                        case Core.Data.CompetitionType.Combined:
                            switch (Competition.CombinedFormat)
                            {
                                case Core.Data.CombinedFormat.Gundersen:
                                case Core.Data.CombinedFormat.ReducedCC:
                                case Core.Data.CombinedFormat.Unranked:
                                    _computer.EntryComputeGundersen(mode);
                                    break;
                                case Core.Data.CombinedFormat.Compact:
                                    _computer.EntryComputeCompact(mode);
                                    break;
                                case Core.Data.CombinedFormat.MassStart:
                                case Core.Data.CombinedFormat.Inverted:
                                case Core.Data.CombinedFormat.SeparateDay:
                                case Core.Data.CombinedFormat.CompactMassStart:
                                    _computer.EntryComputeMassStart(mode);
                                    break;
                                case Core.Data.CombinedFormat.TeamSprint:
                                case Core.Data.CombinedFormat.Team:
                                case Core.Data.CombinedFormat.ClassicSprintFIS:
                                    _computer.EntryComputeTeamSprint(mode);
                                    break;
                                case Core.Data.CombinedFormat.SuperSprint:
                                case Core.Data.CombinedFormat.SingleJumpPrependScores:
                                case Core.Data.CombinedFormat.Boenisch:
                                    _computer.EntryComputeSuperSprint(mode);
                                    break;
                                case Core.Data.CombinedFormat.KombiSprint:
                                    _computer.EntryComputeKombiSprint(mode);
                                    break;
                            }
                            break;
                        case Core.Data.CompetitionType.Team:
                            _computer.EntryComputeTeamJumping();
                            break;
                    }
                    DebugFinishTimer("Compute");
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Recompute");
                return false;
            }
        }

        /// <summary>
        /// Reorders cross-country only, without Options.Sync or gate updates. RecomputeInternal
        /// calls it for combined competitions.
        /// </summary>
        public bool UpdateCcOrder()
        {
            try
            {
                lock (Lock)
                {
                    DebugStartTimer();
                    _orderer.OrderCc();
                    DebugFinishTimer("Update cross-country order");
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Update cross-country order");
                return false;
            }
        }

        /// <summary>
        /// Reorders first and then updates gates, both in one lock hold, so gate assignment runs on
        /// the fresh order.
        /// </summary>
        public bool UpdateCcGates()
        {
            try
            {
                lock (Lock)
                {
                    DebugStartTimer();
                    _orderer.OrderCc();
                    _orderer.UpdateCcGates();
                    DebugFinishTimer("Update cross-country gates");
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Update cross-country gates");
                return false;
            }
        }

        /// <summary>
        /// Updates gates for one lap only, with no reordering and no Options.Sync.
        /// </summary>
        public bool UpdateLapGates(int lapIndex)
        {
            try
            {
                lock (Lock)
                {
                    DebugStartTimer();
                    _orderer.UpdateLapGates(lapIndex);
                    DebugFinishTimer("Update cross-country gates");
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Update cross-country gates");
                return false;
            }
        }

        // Debugging

        [Conditional("DEBUG")]
        private void DebugStartTimer()
        {
        }

        /// <summary>
        /// Both timer helpers are marked Conditional, so their calls, including the evaluation of
        /// their arguments, are removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugFinishTimer(string format, params object[] args)
        {
        }
    }
}
