/*
 * Offers two hill choices drawn from the hills of all classes, each with an "all hills" option. It
 * also remembers the chosen hill ids in static fields between dialog instances. Subclasses call
 * AddHillInputs to add the two selection inputs and restore the last choice. Closing stores the
 * current ids.
 */
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Extensions;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class MultiHillDialogVm : InputDialogVm
{
	/// <summary>
	/// Static, so the last choice carries over to every later instance of this dialog or its
	/// subclasses.
	/// </summary>
	private static int? _hillId1;

	private static int? _hillId2;

	private object? hillObject1;

	private object? hillObject2;

	public object? HillObject1
	{
		get
		{
			return hillObject1;
		}
		set
		{
			if (!object.Equals(hillObject1, value))
			{
				hillObject1 = value;
				OnPropertyChanged("HillId1");
				OnPropertyChanged("HillObject1");
			}
		}
	}

	public object? HillObject2
	{
		get
		{
			return hillObject2;
		}
		set
		{
			if (!object.Equals(hillObject2, value))
			{
				hillObject2 = value;
				OnPropertyChanged("HillId2");
				OnPropertyChanged("HillObject2");
			}
		}
	}

	/// <summary>
	/// Null when the "all" item or nothing is selected, because only a HillVm yields an Id.
	/// </summary>
	public int? HillId1 => (HillObject1 as HillVm)?.Id;

	public int? HillId2 => (HillObject2 as HillVm)?.Id;

	protected void AddHillInputs()
	{
		DataFormatMessage<string> allHillsItem = new DataFormatMessage<string>(R.All.Get());
		// The hills are taken from all classes, with nulls and duplicates removed. They are
		// ordered by K-point and then by name, with the "all" item added as one more choice.
		List<object> hillItems = EntityRepository.Instance.Classes.Select((ClassVm x) => x.Hill).DistinctNotNull().OrderBy((HillVm x) => x.KPoint)
			.ThenBy((HillVm x) => x.Name)
			.InsertObject(allHillsItem)
			.ToList();
		AddInput(new ItemDialogInput("HillObject1", R.Hill.Get() + " 1", hillItems, "KPointString"));
		AddInput(new ItemDialogInput("HillObject2", R.Hill.Get() + " 2", hillItems, "KPointString"));
		// The remembered id is matched against each item. When it is null, the "all" item also
		// matches, because its Id is null too; when no item matches, the "all" item is used.
		HillObject1 = hillItems.FirstOrDefault((object x) => (x as HillVm)?.Id == _hillId1) ?? allHillsItem;
		HillObject2 = hillItems.FirstOrDefault((object x) => (x as HillVm)?.Id == _hillId2) ?? allHillsItem;
	}

	protected override void Closing()
	{
		// A null id is stored when "all" is chosen, which makes that the choice next time.
		_hillId1 = HillId1;
		_hillId2 = HillId2;
	}
}
