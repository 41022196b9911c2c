/*
 * Holds one view-model mapping per entity collection of an EntityLayer, along with the compute
 * context and competition state that state-aware view models read when they are initialized. The
 * shared instance is built on first access over EntityLayer.Instance, with property listeners on
 * and no compute. SetState must then supply a state whose Compute is set before GetCurrentCompute
 * can succeed. The constructor fills every mapping property and passes them all, with the addData
 * flag, to the base repository's AddMappings. The lookup lists and SortCompetitorRounds read the
 * mapped view models at call time.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ViewModel;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.PropertyListener;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelreLin.App.ViewModel
{
    public class EntityRepository : ViewModelRepositoryBase
    {
        /// <summary>
        /// Created on first read; because the compute starts null, GetCurrentCompute throws until
        /// SetState gives a state that has a Compute.
        /// </summary>
        public static EntityRepository Instance => _instance ??= new EntityRepository(EntityLayer.Instance, null, true, true);

        private static EntityRepository _instance = null;

        /// <summary>
        /// SetState replaces both fields together; the compute starts as the constructor argument.
        /// </summary>
        private ComputeContext _currentCompute;
        private CompetitionState _currentState;

        public bool UsePropertyListeners { get; }

        public PropertyListenerManager PropertyListenerManager { get; }

        public EntityLayer EntityLayer { get; }

        public ViewModelMapping<Hill, HillVm> Hills { get; }
        public ViewModelMapping<Course, CourseVm> Courses { get; }
        public ViewModelMapping<Class, ClassVm> Classes { get; }
        public ViewModelMapping<DataCompetitor, DataCompetitorVm> DataCompetitors { get; }
        public ViewModelMapping<Competition, CompetitionVm> Competitions { get; }
        public ViewModelMapping<HillInfo, HillInfoVm> HillsInfo { get; }
        public ViewModelMapping<Round, RoundVm> Rounds { get; }
        public ViewModelMapping<Competitor, CompetitorVm> Competitors { get; }
        public ViewModelMapping<Jump, JumpVm> Jumps { get; }
        public ViewModelMapping<ClassRound, ClassRoundVm> ClassRounds { get; }
        public ViewModelMapping<TeamClass, TeamClassVm> TeamClasses { get; }
        public ViewModelMapping<LapInfo, LapInfoVm> LapsInfo { get; }
        public ViewModelMapping<Lap, LapVm> Laps { get; }
        public ViewModelMapping<JumpingTeam, JumpingTeamVm> JumpingTeams { get; }
        public ViewModelMapping<MasterClass, MasterClassVm> MasterClasses { get; }

        /// <summary>
        /// Each enumeration re-reads DataCompetitors, drops nulls and duplicates, and sorts with
        /// the default string ordering; the three properties below do the same on their own field.
        /// </summary>
        public IEnumerable<string> Clubs => DataCompetitors.Select(x => x.Club).DistinctNotNull().OrderBy(x => x);
        public IEnumerable<string> Teams => DataCompetitors.Select(x => x.Team).DistinctNotNull().OrderBy(x => x);
        public IEnumerable<string> Districts => DataCompetitors.Select(x => x.District).DistinctNotNull().OrderBy(x => x);
        public IEnumerable<string> Nations => DataCompetitors.Select(x => x.Nation).DistinctNotNull().OrderBy(x => x);

        private EntityRepository(EntityLayer entityLayer, ComputeContext compute, bool addData, bool usePropertyListeners)
        {
            UsePropertyListeners = usePropertyListeners;

            EntityLayer = entityLayer;

            // The manager exists only when listeners are on; EntityViewModel throws
            // InvalidOperationException if the flag is set but the manager is null.
            if (UsePropertyListeners)
            {
                PropertyListenerManager = new();
            }

            _currentCompute = compute;    
            _currentState = null;

            // Each mapping property is assigned inside the array initializer, so the properties
            // and the array hold the same objects; Competitors and Jumps also receive a predicate
            // over their forejumper flag.
            var mappings = new IViewModelMapping[]
            {
                Hills = new(this, EntityLayer.Hills),
                Courses = new(this, EntityLayer.Courses),
                Classes = new(this, EntityLayer.Classes),
                DataCompetitors = new(this, EntityLayer.DataCompetitors),
                Competitions = new(this, EntityLayer.Competitions),
                HillsInfo = new(this, EntityLayer.HillsInfo),
                Rounds = new(this, EntityLayer.Rounds),
                Competitors = new(this, EntityLayer.Competitors, (x) => x.IsForejumper),
                Jumps = new(this, EntityLayer.Jumps, (x) => x.IsForejump),
                ClassRounds = new(this, EntityLayer.ClassRounds),
                TeamClasses = new(this, EntityLayer.TeamClasses),
                LapsInfo = new(this, EntityLayer.LapsInfo),
                Laps = new(this, EntityLayer.Laps),
                JumpingTeams = new(this, EntityLayer.JumpingTeams),
                MasterClasses = new(this, EntityLayer.MasterClasses)
            };

            // Runs only after every mapping property has been assigned, because the mappings are
            // handed to the base repository here.
            AddMappings(addData, mappings);
        }

        public void SetState(CompetitionState state)
        {
            _currentState = state;
            // Passing null clears both the state and the compute.
            _currentCompute = state?.Compute;
        }

        public ComputeContext GetCurrentCompute()
        {
            // Throws when no compute has been set, for example on the shared instance before
            // SetState.
            return _currentCompute 
                ?? throw new InvalidOperationException();
        }

        public CompetitionState GetCurrentState()
        {
            return _currentState;
        }

        public void SortCompetitorRounds()
        {
            // Sorts each competitor view model's Jumps in place, using that collection's own
            // comparison.
            foreach (var x in Competitors)
            {
                x.Jumps.Sort();
            }
        }
    }
}
