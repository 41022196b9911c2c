/*
 * Edits a master class: its name, an optional point factor, a start time, two optional wave start
 * times and a course. The constructor adds the point-factor input only when the competition
 * enables point factors, and adds the two wave-time inputs only for a cross-country finish. Wave1
 * and Wave2 give the wave times as whole seconds, and Course gives the chosen item as a course.
 * Each setter also raises change notices for the value derived from it, so views bound to those
 * values refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class MasterClassDialogVm : InputDialogVm
{
	private string name;

	private decimal? pointFactor;

	private TimeOnly? startTime;

	private TimeOnly? waveStartTime1;

	private TimeOnly? waveStartTime2;

	private object? courseObject;

	[Required(ErrorMessage = "Required")]
	public string? Name
	{
		get
		{
			return name;
		}
		set
		{
			if (!string.Equals(name, value, StringComparison.Ordinal))
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}
	}

	[PositiveDecimal(true)]
	public decimal? PointFactor
	{
		get
		{
			return pointFactor;
		}
		set
		{
			if (!decimal.Equals(pointFactor, value))
			{
				pointFactor = value;
				OnPropertyChanged("PointFactor");
			}
		}
	}

	public TimeOnly? StartTime
	{
		get
		{
			return startTime;
		}
		set
		{
			if (!TimeOnly.Equals(startTime, value))
			{
				startTime = value;
				OnPropertyChanged("StartTime");
			}
		}
	}

	public TimeOnly? WaveStartTime1
	{
		get
		{
			return waveStartTime1;
		}
		set
		{
			if (!TimeOnly.Equals(waveStartTime1, value))
			{
				waveStartTime1 = value;
				// Wave1 is derived from this time, so it is announced as changed too.
				OnPropertyChanged("Wave1");
				OnPropertyChanged("WaveStartTime1");
			}
		}
	}

	public TimeOnly? WaveStartTime2
	{
		get
		{
			return waveStartTime2;
		}
		set
		{
			if (!TimeOnly.Equals(waveStartTime2, value))
			{
				waveStartTime2 = value;
				// Same reason as for wave 1: Wave2 depends on this value.
				OnPropertyChanged("Wave2");
				OnPropertyChanged("WaveStartTime2");
			}
		}
	}

	public int? Wave1
	{
		get
		{
			// The time of day is turned into seconds since midnight and cut to an int, dropping
			// any fraction. For example, 00:02:30.7 gives 150.
			double? seconds = WaveStartTime1?.ToTimeSpan().TotalSeconds;
			if (!seconds.HasValue)
			{
				return null;
			}
			// Here seconds has a value, so GetValueOrDefault returns it as is.
			return (int)seconds.GetValueOrDefault();
		}
	}

	public int? Wave2
	{
		get
		{
			double? seconds = WaveStartTime2?.ToTimeSpan().TotalSeconds;
			if (!seconds.HasValue)
			{
				return null;
			}
			return (int)seconds.GetValueOrDefault();
		}
	}

	public object? CourseObject
	{
		get
		{
			return courseObject;
		}
		set
		{
			if (!object.Equals(courseObject, value))
			{
				courseObject = value;
				// Course is a cast of this object, so it must be announced as changed as well.
				OnPropertyChanged("Course");
				OnPropertyChanged("CourseObject");
			}
		}
	}

	/// <summary>
	/// Returns null for any selected item that is not a CourseVm.
	/// </summary>
	public CourseVm? Course => CourseObject as CourseVm;

	public MasterClassDialogVm(CompetitionVm competition, Func<CourseVm?> addCourse)
	{
		// Courses are listed by name and passed through InsertNullModel before they are offered in
		// the course selection.
		IEnumerable<object?> courses = EntityRepository.Instance.Courses.OrderBy((CourseVm x) => x.Name).InsertNullModel();
		AddInput(new TextDialogInput("Name", R.Name.Get()));
		if (competition.Model.EnablePointFactor)
		{
			AddInput(new TextDialogInput("PointFactor", R.PointsPerMinute.Get()));
		}
		AddInput(new TimeDialogInput("StartTime", R.StartTime.Get(), "HH:mm:ss"));
		if (competition.Model.CrossCountryFinish)
		{
			AddInput(new DialogInputGroup(new TimeDialogInput("WaveStartTime1", R.WaveStart.Get() + " 1", TimeSpan.FromMinutes(1.0), TimeSpan.FromMinutes(15.0).ToTimeOnly(), "mm:ss"), new TimeDialogInput("WaveStartTime2", R.WaveStart.Get() + " 2", TimeSpan.FromMinutes(1.0), TimeSpan.FromMinutes(15.0).ToTimeOnly(), "mm:ss")));
		}
		// The point factor is set from the combined format even when its input is hidden, so the
		// value is there whether or not the user can see it.
		PointFactor = CompetitionDataHelpers.GetPointFactor(competition.CombinedFormat);
		AddInput(new ItemDialogInput("CourseObject", R.Course.Get(), courses, "Name", addCourse));
	}
}
