/*
 * View model for a competition's competitors page. It exposes a bib-searchable filtered view of
 * the competitors and option lists of classes and jumping teams. Its relay commands open dialogs,
 * then write the changes through EntityLayer or a BibNumberAssigner. Adding a competitor or
 * assigning bibs re-runs the filtered view afterwards. Changing cross-country flags sets the
 * cross-country page's CompetitorsDirty flag. Dispose detaches the three wrapped views before the
 * base class disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.Input;

using DiffMatchPatch;

using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;

namespace SelreLin.App.ViewModel.Pages;

public partial class CompetitorsPageVm : CompetitionViewModel.CompetitionPageBase
{
    public FilteredCompetitorView FilteredCompetitors { get; }

    public ViewWrapper<object> ClassItems { get; }

    public ViewWrapper<object> JumpingTeamItems { get; }

    public CompetitorsPageVm(CompetitionViewModel competitionContext)
        : base(competitionContext)
    {
        FilteredCompetitors = new(State, x => x.Bib, nameof(CompetitorVm.Bib));
        // The WithEmpty source mixes an empty entry with the classes, so items are typed as object
        // and the selector yields null for anything that is not a ClassVm.
        ClassItems = VmRepo.Classes.WithEmpty.WrapView(
            x => (x as ClassVm)?.DisplayName);
        JumpingTeamItems = VmRepo.JumpingTeams.WithEmpty.WrapView(
            x => (x as JumpingTeamVm)?.Bib);
    }

    public void Focused()
    {
        FilteredCompetitors.SearchQuery = "";
    }

    [RelayCommand]
    private void AddCompetitor()
    {
        // Hands over the add-and-return methods of the athletes and information pages, so the
        // dialog can create an athlete, class or jumping team while it is open.
        CompetitorDialogVm competitorEditor = new(Competition, MainContext.DataCompetitorsPageContext.AddCompetitorFind,
                                                  CompetitionContext.InformationPageContext.AddClassFind,
                                                  CompetitionContext.InformationPageContext.AddJumpingTeamFind);
        var dialogResult = new InputDialogService().ShowDialog(R.AddCompetitor, competitorEditor);
        // ShowDialog returns bool?, so a cancel or a null result both skip the add.
        if (dialogResult == true)
        {
            // The null-conditional .Model calls let the athlete, class and team be left empty and
            // passed as null.
            Competitor newCompetitor = new(Competition.Model, competitorEditor.DataCompetitor?.Model, competitorEditor.Combined, competitorEditor.CombinedTag, null, competitorEditor.Class?.Model, competitorEditor.JumpingTeam?.Model, competitorEditor.Bib, competitorEditor.LateEntry, competitorEditor.HasLicense);
            EntityLayer.AddCompetitor(newCompetitor);
            // Re-runs the filter so the new entry appears in the list.
            FilteredCompetitors.Refresh();
        }
    }

    [RelayCommand]
    private void DeleteCompetitor(CompetitorVm? competitor)
    {
        // The command parameter can be null when no row is bound, so the command does nothing.
        if (competitor is null)
        {
            return;
        }
        if (DialogUtils.ShowDeleteConfirmation(R.Competitor, competitor.Fullname))
        {
            EntityLayer.RemoveCompetitors(competitor.Model);
        }
    }

    [RelayCommand]
    private void MarkAllCrossCountry()
    {
        // The dirty flag below is set whether the user answers Yes or No.
        if (MessageBox.Show(R.MarkAllCrossCountry.Get(),
                            R.Note.Get(),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning) == MessageBoxResult.Yes)
        {
            foreach (var competitor in VmRepo.Competitors)
            {
                // Covers every competitor in the repository, across all classes.
                competitor.Combined = true;
            }
        }
        CompetitionContext.CrossCountryPageContext.CompetitorsDirty = true;
    }

    [RelayCommand]
    private void AssignBib()
    {
        // With teams enabled, bibs are assigned per team on the competition info tab. That call is
        // queued on the dispatcher rather than made directly, so it runs after this command
        // returns.
        if (Competition.EnableTeams)
        {
            MainContext.SetTab(MainViewModel.Tab.CompetitionInfo);
            Application.Current.Dispatcher.BeginInvoke(() => CompetitionContext.InformationPageContext.AssignTeamBibs());
            return;
        }

        // True when the same athlete is entered more than once across classes, for example one
        // person in two classes.
        bool includeReference = State.Competition.Classes.SelectMany(x => x.Competitors).Select(x => x.DataCompetitor).ContainsDuplicates();
        var classes = VmRepo.Classes.OrderBy(x => x.DisplayName);

        // A cross-country start offers only the StartPoints method, with seeding off. Otherwise
        // seeding follows the user setting, and Random or Name can be chosen.
        BibNumberDialogVm dialogVm = Competition.Model.CrossCountryStart switch
        {
            true => new(includeReference, false, classes, AssignmentMethod.StartPoints),
            false => new(includeReference, Settings.Default.EnableSeeding, classes, AssignmentMethod.Random, AssignmentMethod.Name),
        };

        // Show bib assignment dialog and verify result
        if (new InputDialogService().ShowDialog(R.AssignBibs, dialogVm) != true)
        {
            return;
        }
        var selectedClasses = dialogVm.GetSelectedClasses();
        // Stops if the user declines to overwrite existing bibs.
        if (!VerifyBibNumberAssignment(selectedClasses))
        {
            return;
        }

        // Do the assignment
        var classesModel = selectedClasses.Select(x => x.Model);
        BibNumberAssigner bibAssigner = new(State.Compute);
        // An empty start bib in the dialog means numbering starts at 1.
        bibAssigner.Assign(classesModel, dialogVm.Bib ?? 1, dialogVm.Method, dialogVm.ReuseMode);
        FilteredCompetitors.Refresh();
    }

    /// <summary>
    /// Returns true without asking unless some competitor already has a bib; then only a Yes answer
    /// lets the assignment go ahead. Classless competitors with bibs trigger the prompt even when
    /// they are not in the selection.
    /// </summary>
    private bool VerifyBibNumberAssignment(IEnumerable<ClassVm> classes)
    {
        // Check if competitors in current selection already have bib assigned
        if (Competition.Model.Competitors.Any(x => x.Class is null && x.Bib.HasValue) ||
            classes.SelectMany(x => x.Model.Competitors).Any(x => x.Bib.HasValue))
        {
            return MessageBox.Show(R.RewriteAssignedBibNumbers.Get(), R.ConfirmDeletion.Get(), MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                   MessageBoxResult.Yes;
        }
        return true;
    }

    [RelayCommand]
    private void GoToDataCompetitor(CompetitorVm? competitor)
    {
        MainContext.SetTab(MainViewModel.Tab.Athletes);
        // The tab still switches when competitor is null, and null is passed as the selection.
        MainContext.DataCompetitorsPageContext.SetSelectedCompetitor(competitor?.DataCompetitor);
    }

    [RelayCommand]
    private void ReplaceCompetitor(CompetitorVm? competitor)
    {
        if (competitor is null)
        {
            return;
        }
        // Preselects the currently linked athlete when there is one.
        DataCompetitorVm? replacement = competitor.DataCompetitor is not null
                                        ? DialogHelpers.SelectCompetitor(R.SelectSportsman.Get(), competitor.DataCompetitor)
                                        : DialogHelpers.SelectCompetitor(R.SelectSportsman.Get());

        if (replacement is not null)
        {
            // Only the athlete link changes; class, bib and flags stay as they are.
            competitor.Model.DataCompetitor = replacement.Model;
            EntityLayer.SaveChanges();
        }
    }

    [RelayCommand]
    private void AnyCombinedToggled(CompetitorVm? competitor)
    {
        // The parameter is unused; any toggle just marks the cross-country competitor list as
        // stale.
        CompetitionContext.CrossCountryPageContext.CompetitorsDirty = true;
    }

    public override void Dispose()
    {
        FilteredCompetitors.Detach();
        ClassItems.Detach();
        JumpingTeamItems.Detach();
        base.Dispose();
    }
}
