/*
 * View model for a competition's information page, covering logos, weather and round statistics,
 * classes, team classes, jumping teams, master classes and rounds. Most add commands follow one
 * path: an InputDialogService dialog is shown, and on OK an entity is built from the dialog values
 * and added through EntityLayer. The matching view model is then returned via FindVm, so the *Find
 * methods can also serve as callbacks for creating items from inside other dialogs. Any change to
 * rounds is followed by SetResultRoundLast, and most round changes also call SortCompetitorRounds,
 * keeping the result round and competitor round order in step with the model.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Lib;
using SelreLin.MVVM;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.ViewModel.Pages
{
  public partial class InformationPageVm : CompetitionViewModel.CompetitionPageBase
  {
    /// <summary>
    /// The setter goes through State.SetCompetitionType rather than writing the entity, and raises
    /// PropertyChanged only when the value actually differs.
    /// </summary>
    public CompetitionType CurrentCompetitionType { get => Competition.Type; set { if (CurrentCompetitionType != value) { State.SetCompetitionType(value); OnPropertyChanged(nameof(CurrentCompetitionType)); } } }
    public CombinedFormat CurrentCombinedFormat { get => Competition.CombinedFormat; set { if (CurrentCombinedFormat != value) { State.SetCombinedFormat(value); OnPropertyChanged(nameof(CurrentCombinedFormat)); } } }
    public Array CompetitionTypes { get; }
    public Array CombinedFormats { get; }
    public Array PrologueTimingModes { get; }
    public Array LapTimingModes { get; }
    public Array CcTagModes { get; }
    public Array KombiModes { get; }
    public string[] EwoxxHeats { get; }
    /// <summary>
    /// Read straight from FisNations on every access, so nothing is cached on the page.
    /// </summary>
    public IEnumerable<string> Nations => FisNations.Nations;
    public ViewWrapper<object> HillItems { get; }
    public ViewWrapper<object> CourseItems { get; }
    public ViewWrapper<object> MasterClassItems { get; }
    public ViewWrapper<object> TeamClassItems { get; }
    public ViewWrapper<RoundVm> Rounds { get; }
    public ViewWrapper<ClassVm> Classes { get; }
    public ViewWrapper<TeamClassVm> TeamClasses { get; }
    public ViewWrapper<JumpingTeamVm> JumpingTeams { get; }
    public ViewWrapper<MasterClassVm> MasterClasses { get; }

    [RelayCommand]
    private void ChangeLogo(string logo)
    {
      // Each of the three logo slots uses the same open dialog; the command parameter selects
      // which slot gets the picture.
      var dlg = new System.Windows.Forms.OpenFileDialog() { Filter = "Image file (*.bmp, *.jpg, *.jpeg,  *.gif, *.png) | *.bmp; *.jpg; *.jpeg; *.gif; *.png" };
      if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        try
        {
          // Both the loaded image and its reduced copy are disposed as soon as the assignment
          // returns, so the logo setters work from image2 while it is still alive.
          using (var image = System.Drawing.Image.FromFile(dlg.FileName))
          {
            using (var image2 = image.ReduceSize(1080))
            {
              // Only "1", "2" and "Footer" are recognised; any other parameter loads and shrinks
              // the file but stores it nowhere.
              if (logo == "1") Competition.Logo1 = image2;
              if (logo == "2") Competition.Logo2 = image2;
              if (logo == "Footer") Competition.LogoFooter = image2;
            }
          }
        }
        catch (Exception ex)
        {
          // A file that can't be read or decoded leaves the existing logo unchanged and is
          // reported to the user.
          Log.Error(ex, "Setting logo");
          DialogUtils.ShowErrorDialog(ex, R.XTheImageICouldNotOpen.Get());
        }
      }
    }

    [RelayCommand]
    private void ResetLogo(string logo)
    {
      // An unrecognised parameter clears nothing.
      if (logo == "1") Competition.Logo1 = null;
      if (logo == "2") Competition.Logo2 = null;
      if (logo == "Footer") Competition.LogoFooter = null;
    }

    [RelayCommand]
    private void SaveImage(string logo)
    {
      try
      {
        // Reads the stored model data rather than the view model copy. An unknown key throws
        // ArgumentException, which the catch below logs and shows like any other save failure.
        System.Drawing.Image image = logo switch
        {
          "1" => Competition.Model.Logo1.ToImage(),
          "2" => Competition.Model.Logo2.ToImage(),
          "Footer" => Competition.Model.LogoFooter.ToImage(),
          _ => throw new ArgumentException("Invalid logo type", nameof(logo))
        };
        // No stored logo for that slot means no dialog is opened.
        if (image == null) return;

        var save = new System.Windows.Forms.SaveFileDialog() { Filter = "Image file (*.png) | *.png", FileName = "Logo.png" };
        if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          image.Save(save.FileName);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Save image");
        DialogUtils.ShowErrorDialog(ex, R.XITheLogoCouldNotBeSaved.Get());
      }
    }

    [RelayCommand]
    private void EditCompetition()
    {
      // The dialog starts from the model's current values, and they are copied back and persisted
      // only on OK; cancelling leaves the model untouched.
      var dialog = new CompetitionStatsDialogVm(Competition.Model);
      var dialogService = new InputDialogService();
      var ok = dialogService.ShowDialog(R.EditCompetition.Get(), dialog);
      if (ok.GetValueOrDefault())
      {
        Competition.Model.Weather = dialog.Weather;
        Competition.Model.SnowConditions = dialog.SnowConditions;
        Competition.Model.AirTemp = dialog.AirTemp;
        Competition.Model.SnowTemp = dialog.SnowTemp;
        Competition.Model.Humidity = dialog.Humidity;
        EntityLayer.SaveChanges();
      }
    }

    [RelayCommand]
    private void AddClass()
    {
      AddClassFind();
    }

    /// <summary>
    /// Returns null on cancel. The dialog receives the hill, master class and course add callbacks
    /// so the user can create those items in-line before picking them.
    /// </summary>
    public ClassVm? AddClassFind()
    {
      var dialog = new ClassDialogVm(Competition, CompetitionContext.MainContext.HillsPageContext.AddHillFind, CompetitionContext.InformationPageContext.AddMasterClassFind, CompetitionContext.MainContext.CoursesPageContext.AddCourseFind);
      var dialogService = new InputDialogService();
      // The == true comparison treats a null EnableTeams the same as false, giving the plain class
      // title.
      var groupTitle = Competition.EnableTeams == true ? R.NewSubgroup.Get() : R.NewClass.Get();
      var ok = dialogService.ShowDialog(groupTitle, dialog);
      if (!ok.GetValueOrDefault())
        return null;

      // Unselected hill, master class or course pass null models into the constructor.
      var @class = new Class(State.Competition, dialog.Hill?.Model, dialog.MasterClass?.Model, dialog.Course?.Model, dialog.Name, dialog.Ranked, dialog.UnusedBibs, default, default, dialog.CombinedPointFactor, dialog.CombinedStartTime, dialog.CombinedWave1, dialog.CombinedWave2);
      var item = EntityLayer.AddClass(@class);
      return item.FindVm<ClassVm>();
    }

    [RelayCommand]
    public void DeleteClass(ClassVm? item)
    {
      if (item == null)
        return;

      // Removal happens only after confirmation, and the single item is wrapped in an array for
      // the bulk remove call.
      if (DialogUtils.ShowDeleteConfirmation(Competition.EnableTeams == true ? R.XVsUsersToDelete.Get() : R.XVsClassesToDelete.Get(), item.DisplayName))
        EntityLayer.RemoveClasses(new Class[] { item.Model });
    }

    [RelayCommand]
    private void AddTeamClass()
    {
      AddTeamClassFind();
    }

    private TeamClassVm? AddTeamClassFind()
    {
      // The dropdown is editable, so the value may be one of these three names or free text; on OK
      // the value is taken to be non-null.
      var teamClassTypes = new[] { R.TeamCompetition.Get(), R.Ewoxx.Get(), R.DoubleMixed.Get() };
      var dialog = new EditableDropdownDialogVm(R.RoundType.Get(), teamClassTypes, null);
      var dialogService = new InputDialogService();
      var ok = dialogService.ShowDialog(R.NewClass.Get(), dialog);
      if (!ok.GetValueOrDefault())
        return null;

      var @class = new TeamClass(Competition.Model, dialog.Value!, default);
      var item = EntityLayer.AddTeamClass(@class);
      return item.FindVm<TeamClassVm>();
    }

    [RelayCommand]
    public void DeleteTeamClass(TeamClassVm teamClass)
    {
      if (teamClass == null)
        return;

      if (DialogUtils.ShowDeleteConfirmation(R.XVsClassesToDelete.Get(), teamClass.Name))
        EntityLayer.RemoveTeamClasses(new TeamClass[] { teamClass.Model });
    }

    [RelayCommand]
    private void AddJumpingTeam()
    {
      AddJumpingTeamFind();
    }

    public JumpingTeamVm? AddJumpingTeamFind()
    {
      // Passing AddTeamClassFind lets the team dialog create a missing team class on the spot.
      var dialog = new JumpingTeamDialogVm(Competition, AddTeamClassFind);
      var dialogService = new InputDialogService();
      var ok = dialogService.ShowDialog(R.NewTeam.Get(), dialog);
      if (!ok.GetValueOrDefault())
        return null;

      // The dialog's Official flag is inverted before it is passed as the constructor's third
      // argument.
      var jumpingTeam = new JumpingTeam(Competition.Model, dialog.Name, !dialog.Official, dialog.Bib, dialog.TeamClass?.Model);
      var item = EntityLayer.AddJumpingTeam(jumpingTeam);
      return item.FindVm<JumpingTeamVm>();
    }

    [RelayCommand]
    private void DeleteJumpingTeam(JumpingTeamVm jumpingTeam)
    {
      if (jumpingTeam == null)
        return;

      if (DialogUtils.ShowDeleteConfirmation(R.XVsTeamsToDelete.Get(), jumpingTeam.Name))
        EntityLayer.RemoveJumpingTeams(new JumpingTeam[] { jumpingTeam.Model });
    }

    [RelayCommand]
    public void AssignTeamBibs()
    {
      var dialogService = new InputDialogService();
      // The dialog lists team classes in their ordered sequence and offers only random assignment
      // here.
      var dialogVm = new BibNumberDialogVm(false, State.Competition.TeamClassesOrdered.FindVm<TeamClassVm>(), AssignmentMethod.Random);
      // The title changes to the team wording only when the competition type is Team.
      var showSubgroups = State.Competition.Type == CompetitionType.Team;
      var ok = dialogService.ShowDialog(showSubgroups ? R.AssignTeamBibs.Get() : R.AssignBibs.Get(), dialogVm);
      if (!ok.GetValueOrDefault())
        return;

      // No selected team class means bibs are assigned across every team class of the competition.
      var teamClasses = dialogVm.SelectedTeamClass != null
        ? new[] { dialogVm.SelectedTeamClass.Model }
        : State.Competition.TeamClasses;

      var bibAssigner = new BibNumberAssigner(State.Compute);
      // An empty start number falls back to 1.
      bibAssigner.AssignTeams(teamClasses, dialogVm.Bib ?? 1);

      WarnOnMissingGroupBibs();
    }

    [RelayCommand]
    public void AssignTeamCcBibs()
    {
      var dialogService = new InputDialogService();
      // Cross-country team bibs can come from points, start times or a copy of the jumping bibs,
      // and the chosen method is passed on to the assigner.
      var dialogVm = new BibNumberDialogVm(false, State.Competition.TeamClassesOrdered.FindVm<TeamClassVm>(), AssignmentMethod.Points, AssignmentMethod.StartTimes, AssignmentMethod.CopyJumping);
      var ok = dialogService.ShowDialog(R.AssignTeamCcBibs.Get(), dialogVm);
      if (!ok.GetValueOrDefault())
        return;

      var teamClasses = dialogVm.SelectedTeamClass != null
        ? new[] { dialogVm.SelectedTeamClass.Model }
        : State.Competition.TeamClasses;

      var bibAssigner = new BibNumberAssigner(State.Compute);
      bibAssigner.AssignTeamCc(teamClasses, dialogVm.Bib ?? 1, dialogVm.Method);

      WarnOnMissingGroupBibs();
    }

    private void WarnOnMissingGroupBibs()
    {
      // Checks every class of the competition, not only the ones just assigned. Example: assigning
      // bibs to one team class still warns if a class in another team class has no GroupBib.
      if (Competition.Model.Classes.Any(x => !x.GroupBib.HasValue))
      {
        System.Windows.MessageBox.Show(R.NotAllSubgroupsBibsHaveBeenAssigned.Get(), R.BibAssignment.Get(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
      }
    }

    [RelayCommand]
    private void AddMasterClass()
    {
      AddMasterClassFind();
    }

    private MasterClassVm? AddMasterClassFind()
    {
      // The course add callback lets a new course be created from inside the group dialog.
      var dialog = new MasterClassDialogVm(Competition, CompetitionContext.MainContext.CoursesPageContext.AddCourseFind);
      var dialogService = new InputDialogService();
      var ok = dialogService.ShowDialog(R.NewGroup.Get(), dialog);
      if (!ok.GetValueOrDefault())
        return null;

      var @class = new MasterClass(Competition.Model, dialog.Name, dialog.Course?.Model, default, dialog.PointFactor, dialog.StartTime, dialog.Wave1, dialog.Wave2);
      var item = EntityLayer.AddMasterClass(@class);
      return item.FindVm<MasterClassVm>();
    }

    [RelayCommand]
    public void DeleteMasterClass(MasterClassVm? group)
    {
      if (group == null)
        return;

      if (DialogUtils.ShowDeleteConfirmation(R.XVsGroupsToDelete.Get(), group.Name))
        EntityLayer.RemoveMasterClasses(new MasterClass[] { group.Model });
    }

    [RelayCommand]
    public void AddRound()
    {
      // The list only offers suggestions; the editable dropdown also accepts other text, and a
      // null value becomes an empty string.
      var roundTypes = new[] { R.Prequalification.Get(), R.Qualification.Get(), R.NormalRound.Get(), R.MainRound.Get(), R.Prologue.Get(), R.Final.Get(), R.Round.Get(), R.Training.Get() };
      var dialog = new EditableDropdownDialogVm(R.RoundType.Get(), roundTypes, null);
      var dialogService = new InputDialogService();
      var ok = dialogService.ShowDialog(R.NewRound.Get(), dialog);
      if (ok.GetValueOrDefault())
        AddRound(dialog.Value ?? string.Empty);
    }

    public void AddRound(string roundType)
    {
      var s = roundType.ToLower();
      // Matching is case-insensitive substring search against the localized names. Any type whose
      // text contains the normal, main, prologue or plain round word counts as ranked, so a typed
      // name combining words can be ranked even if another word in it would not be. Training or
      // qualification names count as unranked only when they contain none of the four.
      var ranked = s.Contains(R.NormalRound.Get().ToLower()) || s.Contains(R.MainRound.Get().ToLower()) || s.Contains(R.Prologue.Get().ToLower()) || s.Contains(R.Round.Get().ToLower());
      var round = new Round(Competition.Model, roundType, !ranked);

      EntityLayer.AddRound(round);

      // Adding a round can change which round is last, so the result round is recomputed and the
      // competitor rounds are re-sorted.
      State.Compute.SetResultRoundLast(Competition.Model.Rounds);
      VmRepo.SortCompetitorRounds();
    }

    [RelayCommand]
    public void DeleteRound(RoundVm? round)
    {
      if (round == null)
        return;

      if (DialogUtils.ShowDeleteConfirmation(R.XVsRoundsToDelete.Get(), round.Name))
      {
        // The current round is cleared before removal so State never points at a deleted round.
        if (round.Model == State.CurrentRound)
          State.SetCurrentRound(null);

        EntityLayer.RemoveRounds(new Round[] { round.Model });
        State.Compute.SetResultRoundLast(Competition.Model.Rounds);
      }
    }

    [RelayCommand]
    private void EditRound(RoundVm round)
    {
      if (round == null)
        return;

      var dialog = new RoundStatsDialogVm(round.Model);
      var dialogService = new InputDialogService();
      var ok = dialogService.ShowDialog(R.EditRound.Get(), dialog);
      if (ok.GetValueOrDefault())
      {
        round.Model.EndTime = dialog.EndTime;
        round.Model.Weather = dialog.Weather;
        round.Model.AirTemp = dialog.AirTemp;
        round.Model.SnowTemp = dialog.SnowTemp;
        round.Model.Humidity = dialog.Humidity;
        // With wind disabled, all existing wind values are left as they were.
        if (dialog.EnableWind)
        {
          round.Model.WindMin = dialog.WindMin;
          round.Model.WindMax = dialog.WindMax;
          if (dialog.WindAvg != null)
          {
            // The average is stored as sum and count, so the sum is rebuilt from the current count
            // and sum/count gives back the entered average. Example: average 0.8 with count 5
            // gives sum 4.0; with count 0 the count becomes 1 and the sum 0.8.
            if (round.Model.WindCount <= 0)
              round.Model.WindCount = 1;
            round.Model.WindSum = dialog.WindAvg.Value * round.Model.WindCount;
          }
          else
          {
            // Clearing the average resets both parts, so no stale average remains.
            round.Model.WindSum = 0;
            round.Model.WindCount = 0;
          }
        }
        EntityLayer.SaveChanges();
      }
    }

    [RelayCommand]
    private void MoveRoundUp(RoundVm round)
    {
      if (round == null)
        return;

      // Reordering changes which round is last, so the result round and the competitor round order
      // are refreshed afterwards.
      EntityLayer.MoveRoundUp(round.Model);
      State.Compute.SetResultRoundLast(Competition.Model.Rounds);
      VmRepo.SortCompetitorRounds();
    }

    [RelayCommand]
    private void MoveRoundDown(RoundVm round)
    {
      if (round == null)
        return;

      EntityLayer.MoveRoundDown(round.Model);
      State.Compute.SetResultRoundLast(Competition.Model.Rounds);
      VmRepo.SortCompetitorRounds();
    }

    public override void Dispose()
    {
      // Detaches from State events first so the handlers below can't fire on a disposed page, and
      // the base disposal runs last.
      State.CompetitionTypeChanged -= State_CompetitionTypeChanged;
      State.CombinedFormatChanged -= State_CombinedFormatChanged;

      HillItems.Detach();
      CourseItems.Detach();
      MasterClassItems.Detach();
      TeamClassItems.Detach();
      Rounds.Detach();
      Classes.Detach();
      TeamClasses.Detach();
      JumpingTeams.Detach();
      MasterClasses.Detach();

      base.Dispose();
    }

    /// <summary>
    /// Refreshes the binding when State changes the type, whether through the setter above or from
    /// elsewhere.
    /// </summary>
    private void State_CompetitionTypeChanged(object? sender, EventArgs e)
    {
      SetPropertyChanged(nameof(CurrentCompetitionType));
    }

    private void State_CombinedFormatChanged(object? sender, EventArgs e)
    {
      SetPropertyChanged(nameof(CurrentCombinedFormat));
    }
  }
}
