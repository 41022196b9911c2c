/*
 * Presents a team entity together with the results computed for it. Editable fields forward to
 * Model, while rank, points and time values are read-only and come from the TeamComputed object
 * exposed as Computed. The team class is exposed twice. TeamClassModel accepts a raw object from
 * the view and writes it through SafeSetOrClear, saving the repository's entity layer when that
 * call reports success. TeamClass returns the matching TeamClassVm, or null when the team has
 * none.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities
{
    [Serializable]
    public class JumpingTeamVm : StateEntityViewModel<JumpingTeam, TeamComputed>
    {
        [DependsOn("TeamClass")]
        public object TeamClassModel
        {
            get { return Model.TeamClass; }
            set
            {
                // SafeSetOrClear receives the untyped value and a selector for TeamClass, and its
                // boolean result decides whether Repository.EntityLayer.SaveChanges runs. A false
                // result therefore leaves nothing saved by this setter.
                if (SafeSetOrClear<TeamClass>(value, x => x.TeamClass))
                {
                    Repository.EntityLayer.SaveChanges();
                }
            }
        }
        [DependsOn("TeamClass")]
        public TeamClassVm TeamClass
        {
            get
            {
                var teamClass = Model.TeamClass;
                // A team with no class yields null here instead of passing null on to FindVm.
                if (teamClass == null)
                {
                    return null;
                }
                return ModelConverterExtensions.FindVm<TeamClassVm>(teamClass, Repository);
            }
        }
        [Required(ErrorMessage = "Required")]
        [DependsOn]
        public string Name { get { return Model.Name; } set { Model.Name = value; } }
        [DependsOn]
        public string Nation { get { return Model.Nation; } set { Model.Nation = value; } }
        [PositiveInt(true)]
        [DependsOn]
        public int? FISCode { get { return Model.FISCode; } set { Model.FISCode = value; } }
        [BibNumber(true)]
        [DependsOn]
        public int? Bib { get { return Model.Bib; } set { Model.Bib = value; } }
        [BibNumber(true)]
        [DependsOn]
        public int? CombinedBib { get { return Model.CombinedBib; } set { Model.CombinedBib = value; } }
        [DependsOn]
        public bool Unofficial { get { return Model.Unofficial; } set { Model.Unofficial = value; } }
        /// <summary>
        /// Falls back to an empty string when the team has no class, so bindings show a blank
        /// rather than null.
        /// </summary>
        [DependsOn("TeamClass.Name")]
        public string TeamClassName { get { return Model.TeamClass?.Name ?? ""; } }
        /// <summary>
        /// This property and all those below have no setters and read only from Computed; the
        /// DependsOn Computed context ties them to that object rather than to Model.
        /// </summary>
        [DependsOn(DependsOnContext.Computed)]
        public int? SelectedRank { get { return Computed.SelectedRank; } }
        [DependsOn(DependsOnContext.Computed)]
        public decimal? SelectedPoints { get { return Computed.SelectedPoints; } }
        [DependsOn(DependsOnContext.Computed)]
        public decimal? SelectedPointsBehind { get { return Computed.SelectedPointsBehind; } }
        [DependsOn(DependsOnContext.Computed)]
        public int? CcRank { get { return Computed.CcRank; } }
        [DependsOn(DependsOnContext.Computed)]
        public int? CcTimeRank { get { return Computed.CcTimeRank; } }
        [DependsOn(DependsOnContext.Computed)]
        public int? CcGate { get { return Computed.CcGate; } }
        [DependsOn(DependsOnContext.Computed)]
        public System.TimeSpan? TotalTime { get { return Computed.TotalTime; } }
        [DependsOn(DependsOnContext.Computed)]
        public System.TimeSpan? TimeBehind { get { return Computed.TimeBehind; } }
        [DependsOn(DependsOnContext.Computed)]
        public System.TimeSpan? ActualStartDiff { get { return Computed.ActualStartDiff; } }
        [DependsOn(DependsOnContext.Computed)]
        public System.TimeSpan? RunTime { get { return Computed.RunTime; } }
        [DependsOn(DependsOnContext.Computed)]
        public System.TimeOnly? FinishTime { get { return Computed.FinishTime; } }

        public JumpingTeamVm()
        {
        }
    }
}
