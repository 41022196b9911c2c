/*
 * Wraps a TeamClass entity in the same way as MasterClassVm, for the combined settings. It has
 * pass-through properties and wave offsets converted between stored seconds and TimeSpan. The
 * course is saved at once when it changes and is also exposed as its view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Attributes;
using System.ComponentModel.DataAnnotations;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class TeamClassVm : EntityViewModel<TeamClass>
{
	[DependsOn(nameof(TeamClass.Course))]
	public object? CourseModel
	{
		get => Model.Course;
		set
		{
			// Saves through the repository's entity layer only when SafeSetOrClear reports a
			// change.
			var isChanged = SafeSetOrClear(value, (model, val) => model.Course = val,
			x => x.Course);

			if (isChanged)
			{
				Repository.EntityLayer.SaveChanges();
			}
		}
	}

	[DependsOn(nameof(TeamClass.Course))]
	public CourseVm? Course => Model.Course?.FindVm<CourseVm>(Repository);
	
	[DependsOn]
	public string? Name
	{
		get => Model.Name;
		set => Model.Name = value;
	}

	[DependsOn]
	[PositiveDecimal(true)]
	public decimal? CombinedDistance
	{
		get => Model.CombinedDistance;
		set => Model.CombinedDistance = value;
	}

	[DependsOn]
	public int? CombinedLaps
	{
		get => Model.CombinedLaps;
		set => Model.CombinedLaps = value;
	}

	[DependsOn]
	[PositiveDecimal(true)]
	public decimal? CombinedPointFactor
	{
		get => Model.CombinedPointFactor;
		set => Model.CombinedPointFactor = value;
	}

	[DependsOn]
	public TimeOnly? CombinedStartTime
	{
		get => Model.CombinedStartTime;
		set => Model.CombinedStartTime = value;
	}

	[DependsOn]
	public TimeSpan? CombinedWave1
	{
		get => Model.CombinedWave1.SecondsToTimeSpan();
		// The cast truncates, so 125.9 seconds is stored as 125.
		set => Model.CombinedWave1 = (int?)(value)?.TotalSeconds;
	}

	[DependsOn]
	public TimeSpan? CombinedWave2
	{
		get => Model.CombinedWave2.SecondsToTimeSpan();
		set => Model.CombinedWave2 = (int?)(value)?.TotalSeconds;
	}
	
	
	/// <summary>
	/// Notifies when laps, distance or the course's distance change, while the value itself is
	/// computed by the model.
	/// </summary>
	[DependsOn(DependsOnContext.InternalProperty,
		nameof(CombinedLaps), nameof(CombinedDistance), nameof(Model) + "|" + nameof(TeamClass.Course) + "." + nameof(Course.Distance))]
	public decimal? ActualDistance => Model.ActualDistance;
}
