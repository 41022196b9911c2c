/*
 * Typed shortcuts over the generic FindVm. Each overload fixes the view model type for one entity
 * type, so callers need not name it. Single entities map to one view model, and sequences map to a
 * List of view models.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;

namespace SelreLin.App.ViewModel;

// The view model of an entity where the caller names no view model type (JumpingPageVm, CoursesPageVm).
internal static class ModelVmExtensions
{
    public static RoundVm FindVm(this Round model) => model.FindVm<RoundVm>();
    public static CompetitorVm FindVm(this Competitor model) => model.FindVm<CompetitorVm>();
    public static JumpVm FindVm(this Jump model) => model.FindVm<JumpVm>();
    public static ClassRoundVm FindVm(this ClassRound model) => model.FindVm<ClassRoundVm>();
    public static CourseVm FindVm(this Course model) => model.FindVm<CourseVm>();
    /// <summary>
    /// The sequence overloads exist only for rounds, competitors, classes and hill info. Other
    /// entity lists must call the generic form with an explicit type.
    /// </summary>
    public static List<RoundVm> FindVm(this IEnumerable<Round> models) => models.FindVm<RoundVm>();
    public static List<CompetitorVm> FindVm(this IEnumerable<Competitor> models) => models.FindVm<CompetitorVm>();
    public static List<ClassVm> FindVm(this IEnumerable<Class> models) => models.FindVm<ClassVm>();
    public static List<HillInfoVm> FindVm(this IEnumerable<HillInfo> models) => models.FindVm<HillInfoVm>();
}
