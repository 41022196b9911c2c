/*
 * Wraps a MasterClass entity for binding, with most properties passing straight through to the
 * model and DependsOn marking which model changes raise notifications. Wave offsets are stored on
 * the model as whole seconds and shown as TimeSpan values. A course change is saved at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Attributes;
using System.ComponentModel.DataAnnotations;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class MasterClassVm : EntityViewModel<MasterClass>
{
	[DependsOn(nameof(MasterClass.Course))]
	public object? CourseModel
	{
		get => Model.Course;
		set
		{
			// Saves through the repository's entity layer only when SafeSetOrClear reports a
			// change, so reassigning the same course causes no save.
			var isChanged = SafeSetOrClear(value, (model, val) => model.Course = val,
			x => x.Course);

			if (isChanged)
			{
				Repository.EntityLayer.SaveChanges();
			}
		}
	}

	[Required(ErrorMessage = "Required")]
	[DependsOn]
	public string? Name
	{
		get => Model.Name;
		set => Model.Name = value;
	}

	[DependsOn]
	[PositiveDecimal(true)]
	public decimal? Distance
	{
		get => Model.Distance;
		set => Model.Distance = value;
	}

	[DependsOn]
	public int? Laps
	{
		get => Model.Laps;
		set => Model.Laps = value;
	}

	[DependsOn]
	[PositiveDecimal(true)]
	public decimal? PointFactor
	{
		get => Model.PointFactor;
		set => Model.PointFactor = value;
	}

	[DependsOn]
	public TimeOnly? StartTime
	{
		get => Model.StartTime;
		set => Model.StartTime = value;
	}

	[DependsOn]
	public TimeSpan? Wave1
	{
		get => Model.Wave1.SecondsToTimeSpan();
		// The cast truncates, so 90.7 seconds is stored as 90; null clears the value.
		set => Model.Wave1 = (int?)(value)?.TotalSeconds;
	}

	[DependsOn]
	public TimeSpan? Wave2
	{
		get => Model.Wave2.SecondsToTimeSpan();
		set => Model.Wave2 = (int?)(value)?.TotalSeconds;
	}

	[DependsOn(nameof(MasterClass.Course) + "." + nameof(Course.Name))]
	public string? CourseName => Model.Course?.Name;

	[DependsOn(nameof(StartTime))]
	public string? StartTimeString => StartTime?.ToString("HH:mm:ss");

	[DependsOn(nameof(Name), nameof(StartTime))]
	public string? DisplayName
	{
		get
		{
			// With Name "Elite" and StartTime 09:30 this gives "Elite (09:30:00)"; a null Name
			// with a time gives " (09:30:00)", which Trim turns into "(09:30:00)".
			string? text = StartTime is null ? Name : Name + " (" + StartTimeString + ")";
			text ??= "";
			return text.Trim();
		}
	}

	[DependsOn(DependsOnContext.InternalProperty,
		nameof(Laps), nameof(Distance), nameof(Model) + "|" + nameof(MasterClass.Course) + "." + nameof(Course.Distance))]
	public decimal? ActualDistance => Model.ActualDistance;
}
