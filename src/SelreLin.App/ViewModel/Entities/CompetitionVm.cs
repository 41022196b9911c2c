/*
 * Wraps a Competition model for binding, with most properties reading and writing straight through
 * to Model and marked DependsOn. Derived properties name the properties they are computed from in
 * DependsOn. Setting UseCcClasses also asks the repository's entity layer to refresh competitor
 * laps for this model. PreInit subscribes to the shared CompetitionOptions Synced event, and
 * Dispose removes that handler before calling the base Dispose; while subscribed, each sync raises
 * a change for ActualCoachRequest.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Data.Entities;
using SelreLin.Core;
using SelreLin.Core.Data;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace SelreLin.App.ViewModel.Entities
{
    [Serializable]
    public class CompetitionVm : EntityViewModel<Competition>
    {
        [DependsOn]
        public CompetitionType Type { get => Model.Type; set => Model.Type = value; }
        [DependsOn]
        public CombinedFormat CombinedFormat { get => Model.CombinedFormat; set => Model.CombinedFormat = value; }
        [DependsOn]
        public TimingMode PrologueTimingMode { get => Model.PrologueTimingMode; set => Model.PrologueTimingMode = value; }
        [DependsOn]
        public TimingMode LapTimingMode { get => Model.LapTimingMode; set => Model.LapTimingMode = value; }
        [DependsOn]
        public CcTagMode CcTagMode { get => Model.CcTagMode; set => Model.CcTagMode = value; }
        [DependsOn]
        [Required(ErrorMessage = "Required")]
        public string Name { get => Model.Name; set => Model.Name = value; }
        [DependsOn]
        public string Place { get => Model.Place; set => Model.Place = value; }
        [DependsOn]
        public string Club { get => Model.Club; set => Model.Club = value; }
        [DependsOn]
        public string Code { get => Model.Code; set => Model.Code = value; }
        [DependsOn]
        public DateTime? StartTime { get => Model.StartTime; set => Model.StartTime = value; }
        [DependsOn]
        public bool CustomClassOrder { get => Model.CustomClassOrder; set => Model.CustomClassOrder = value; }
        [DependsOn]
        public bool CoachRequest { get => Model.CoachRequest; set => Model.CoachRequest = value; }
        [DependsOn]
        public bool UseCcClasses
        {
            get => Model.UseCcClasses;
            set
            {
                // The model is written before the refresh so RefreshCompetitorLaps sees the new
                // UseCcClasses value.
                Model.UseCcClasses = value;
                EntityRepository.Instance.EntityLayer.RefreshCompetitorLaps(Model);
            }
        }
        [DependsOn]
        public bool UseEwoxx { get => Model.UseEwoxx; set => Model.UseEwoxx = value; }
        [DependsOn]
        public bool DistanceGates { get => Model.DistanceGates; set => Model.DistanceGates = value; }
        [DependsOn]
        public bool UseGate95 { get => Model.UseGate95; set => Model.UseGate95 = value; }
        [DependsOn]
        public int CombinedGates { get => Model.CombinedGates; set => Model.CombinedGates = value; }

        /// <summary>
        /// The model stores whole seconds as a nullable int, so a stored 90 reads as 1:30 and a
        /// null model value reads as null.
        /// </summary>
        [DependsOn]
        public TimeSpan? PrologueInterval { get => Model.PrologueInterval.HasValue ? TimeSpan.FromSeconds(Model.PrologueInterval.Value) : null;
            // The cast truncates fractional seconds, so an interval of 1.9 seconds is stored as 1;
            // a null TimeSpan stores null.
            set => Model.PrologueInterval = (int?)value?.TotalSeconds;
        }
        /// <summary>
        /// The logo properties are write-only: an image is converted to bytes on the model, and the
        /// UI reads it back through the matching Bindable property.
        /// </summary>
        [DependsOn]
        public Image Logo1 { set => Model.Logo1 = value.ToBytes(); }
        [DependsOn]
        public Image Logo2 { set => Model.Logo2 = value.ToBytes(); }
        [DependsOn]
        public Image LogoFooter { set => Model.LogoFooter = value.ToBytes(); }

        [DependsOn]
        public bool EnableCombinedStartFinish => Model.EnableCombinedStartFinish;
        [DependsOn]
        public bool EnableLapTiming => Model.EnableLapTiming;
        [DependsOn]
        public bool EnableLapTimingStartFinish => Model.EnableLapTimingStartFinish;
        [DependsOn]
        public bool EnableSecondaryTags => Model.EnableSecondaryTags;
        [DependsOn]
        public bool ActualCoachRequest => Model.ActualCoachRequest;

        /// <summary>
        /// Each read rebuilds the bitmap from the stored bytes, so nothing is cached between reads.
        /// </summary>
        [DependsOn(nameof(Logo1))]
        public BitmapSource BindableLogo1 => Model.Logo1.GetBitmapSource(Model.Logo1.ToImage());
        [DependsOn(nameof(Logo2))]
        public BitmapSource BindableLogo2 => Model.Logo2.GetBitmapSource(Model.Logo2.ToImage());
        [DependsOn(nameof(LogoFooter))]
        public BitmapSource BindableLogoFooter => Model.LogoFooter.GetBitmapSource(Model.LogoFooter.ToImage());
        /// <summary>
        /// Late entry is offered exactly when the model reports that teams are not enabled.
        /// </summary>
        [DependsOn(nameof(EnableTeams))]
        public bool EnableLateEntry { get => !Model.EnableTeams; }

        /// <summary>
        /// With no start time this is just Name; otherwise it is Name followed by the short date in
        /// parentheses, formatted in the current culture.
        /// </summary>
        [DependsOn(nameof(StartTime), nameof(Name))]
        public string DateDisplayName => StartTime == null ? Name : $"{Name} ({StartTime?.ToShortDateString()})";
        [DependsOn(nameof(StartTime))]
        public string ShortStartTime => StartTime?.ToShortDateString();
        /// <summary>
        /// Returns the same short date string as ShortStartTime.
        /// </summary>
        [DependsOn(nameof(StartTime))]
        public string ShortStartDate => StartTime?.ToShortDateString();
        /// <summary>
        /// TypeJumping is true only for the Individual competition type.
        /// </summary>
        [DependsOn(nameof(Type))]
        public bool TypeJumping => Type == CompetitionType.Individual;
        [DependsOn(nameof(Type))]
        public bool TypeTeams => Type == CompetitionType.Team;
        [DependsOn(nameof(Type))]
        public bool TypeCombined => Type == CompetitionType.Combined;
        [DependsOn(nameof(CombinedFormat))]
        public bool FormatMassStart => CombinedFormat == CombinedFormat.MassStart;
        [DependsOn]
        public bool EnableTeams => Model.EnableTeams;
        /// <summary>
        /// The dependency is given as a string literal rather than through nameof.
        /// </summary>
        [DependsOn("ImportedFunctionaries")]
        public bool HasImportedFunctionaries => Model.ImportedFunctionaries != null;

        protected override void PreInit()
        {
            // The handler is attached to a shared singleton, so it stays attached until Dispose
            // removes it.
            CompetitionOptions.Instance.Synced += CompetitionOptions_Synced;
        }

        public override void Dispose()
        {
            CompetitionOptions.Instance.Synced -= CompetitionOptions_Synced;
            base.Dispose();
        }

        private void CompetitionOptions_Synced(object sender, EventArgs e)
        {
            // Only ActualCoachRequest is refreshed on sync, and its value is still read from the
            // model.
            SetPropertyChanged(nameof(ActualCoachRequest));
        }
    }

}
