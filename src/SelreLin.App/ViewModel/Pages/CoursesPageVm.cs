/*
 * View model for the courses page. It holds a name-searchable view of all courses, an add command
 * and a delete command that asks for confirmation. AddCourseFind is public, so other code can
 * create a course through the same dialog and get back its view model, or null when the dialog is
 * cancelled. Dispose detaches the view before base disposal.
 */
using CommunityToolkit.Mvvm.Input;

using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;

namespace SelreLin.App.ViewModel.Pages;

public partial class CoursesPageVm : MainViewModel.PageBase
{
    public SearchableViewWrapper<CourseVm> FilteredCourses { get; }

    public CoursesPageVm(MainViewModel mainContext)
        : base(mainContext)
    {
        FilteredCourses = EntityRepository.Courses.WrapViewSearchable(x => x.Name, x => x.Name);
    }

    public void Focused()
    {
        FilteredCourses.SearchQuery = "";
    }

    [RelayCommand]
    private void AddCourse()
    {
        // The returned view model is not needed here.
        AddCourseFind();
    }

    public CourseVm? AddCourseFind()
    {
        CourseDialogVm courseEditor = new();
        var dialogResult = new InputDialogService().ShowDialog(R.AddCourse, courseEditor);
        // Anything other than an explicit true, including null, counts as a cancel.
        if (dialogResult != true)
        {
            return null;
        }
        Data.Entities.Course newCourse = new(courseEditor.Name, courseEditor.Distance, courseEditor.HeightDiff, courseEditor.MaximumClimb, courseEditor.TotalClimb);
        // FindVm looks up the view model of the entity that was just added; the ! asserts that it
        // is found.
        return EntityLayer.AddCourse(newCourse).FindVm()!;
    }

    [RelayCommand]
    private void DeleteCourse(CourseVm? item)
    {
        // A null parameter, with no row bound, is ignored.
        if (item is null)
        {
            return;
        }
        if (DialogUtils.ShowDeleteConfirmation(R.Course, item.Name))
        {
            EntityLayer.RemoveCourse(item.Model);
        }
    }

    public override void Dispose()
    {
        FilteredCourses.Detach();
        base.Dispose();
    }
}
