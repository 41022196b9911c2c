/*
 * Edits a hill's list of gate distances as HillGateVm rows, loaded from Hill.GatesList or from a
 * CSV import and written back through GetGatesList or a CSV export. A CollectionChanged handler
 * numbers the rows the user adds and hooks their Edited event. Each edit trims empty rows from the
 * end and recomputes which rows lack a distance. CanSubmit is true only when no row is missing a
 * distance, and Submit or Cancel ask the host to close with true or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport;
using SelreLin.Core.ImportExport;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

internal partial class HillGatesDialogVm : PropertyChangedBase, IDialogResultVmHelper
{
	private bool _canSubmit;

	public ObservableCollection<HillGateVm> Items { get; } = new ObservableCollection<HillGateVm>();

	public HillGatesDialogVm(Hill hill)
	{
		// The handler is subscribed before loading so that the rows LoadDistances creates also get
		// their Edited handler.
		Items.CollectionChanged += Items_CollectionChanged;
		LoadDistances(hill.GatesList);
		UpdateCanSubmit();
	}

	private void LoadDistances(IEnumerable<int> distances)
	{
		Items.Clear();
		foreach (int distance in distances)
		{
			// Loaded rows come from the constructor that leaves UserAdded false, so they keep this
			// 1-based number: three distances give rows labelled 1-2, 2-3 and 3-4.
			Items.Add(new HillGateVm(Items.Count + 1, distance));
		}
	}

	public bool CanExport => Items.Any();

	public bool CanSubmit
	{
		get
		{
			return _canSubmit;
		}
		private set
		{
			if (_canSubmit != value)
			{
				_canSubmit = value;
				OnPropertyChanged(nameof(CanSubmit));
			}
		}
	}

	public event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;

	public int[] GetGatesList()
	{
		// A row with no distance is written as 0.
		return Items.Select((HillGateVm x) => x.Distance.GetValueOrDefault()).ToArray();
	}

	private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		switch (e.Action)
		{
		case NotifyCollectionChangedAction.Add:
			if (e.NewItems != null)
			{
				foreach (HillGateVm item in e.NewItems.Cast<HillGateVm>())
				{
					if (item.UserAdded)
					{
						item.UserAdded = false;
						// Count already includes the new row, so a row appended to four existing
						// rows becomes gate 5.
						item.FromGate = Items.Count;
					}

					item.Edited += Item_Edited;
				}

				UpdateCanSubmit();
			}

			break;
		case NotifyCollectionChangedAction.Remove:
			if (e.OldItems != null)
			{
				foreach (HillGateVm item in e.OldItems.Cast<HillGateVm>())
				{
					item.Edited -= Item_Edited;
				}

				UpdateCanSubmit();
			}

			break;
		}

		base.SetPropertyChanged("CanExport");
	}

	private void Item_Edited(object sender, EventArgs e)
	{
		if (!(sender is HillGateVm hillGateVm))
		{
			return;
		}

		// Only an edit on the last row trims the list: with distances 80, empty, empty and the
		// last row edited, the loop removes both empty rows and stops at 80.
		if (hillGateVm == Items.LastOrDefault())
		{
			for (int index = Items.Count - 1; index >= 0; index--)
			{
				if (Items[index].Distance.HasValue)
				{
					break;
				}

				Items.RemoveAt(index);
			}
		}

		UpdateCanSubmit();
	}

	private void UpdateCanSubmit()
	{
		foreach (HillGateVm item in Items)
		{
			item.HasError = !item.Distance.HasValue;
		}

		// An empty list has no errors, so CanSubmit is true with zero rows.
		CanSubmit = Items.All((HillGateVm x) => !x.HasError);
	}

	[RelayCommand]
	private void Import()
	{
		HillGatesImporter hillGatesImporter = new HillGatesImporter();
		if (ImportExportDialog.ShowCsvImportDialog(hillGatesImporter))
		{
			LoadDistances(hillGatesImporter.Distances);
		}
	}

	[RelayCommand]
	private void Export()
	{
		ImportExportDialog.ShowCsvExportDialog(new HillGatesExporter(GetGatesList()));
	}

	[RelayCommand]
	private void Submit()
	{
		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(dialogResult: true));
	}

	[RelayCommand]
	private void Cancel()
	{
		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(dialogResult: false));
	}
}

internal class HillGateVm : PropertyChangedBase, IEditableObject
{
	internal bool UserAdded;

	private int _fromGate;

	private bool _hasError;

	private int? _distance;

	public HillGateVm()
		: this(0, null)
	{
		UserAdded = true;
	}

	public HillGateVm(int fromGate, int? distance)
	{
		FromGate = fromGate;
		Distance = distance;
	}

	public int FromGate
	{
		get
		{
			return _fromGate;
		}
		set
		{
			if (_fromGate != value)
			{
				_fromGate = value;
				OnPropertyChanged(nameof(Gates));
				OnPropertyChanged(nameof(FromGate));
			}
		}
	}

	public bool HasError
	{
		get
		{
			return _hasError;
		}
		set
		{
			if (_hasError != value)
			{
				_hasError = value;
				OnPropertyChanged(nameof(HasError));
			}
		}
	}

	public int? Distance
	{
		get
		{
			return _distance;
		}
		set
		{
			if (!Nullable.Equals(_distance, value))
			{
				// Negative input is clamped to 0; null stays null and makes UpdateCanSubmit mark
				// the row as an error.
				_distance = value.HasValue ? Math.Max(0, value.Value) : null;
				OnPropertyChanged(nameof(Distance));
			}
		}
	}

	public string Gates => $"{FromGate}-{FromGate + 1}";

	public event EventHandler Edited;

	public void BeginEdit()
	{
	}

	/// <summary>
	/// Cancelling still raises Edited, so the dialog rechecks the list whether or not the edit was
	/// kept.
	/// </summary>
	public void CancelEdit()
	{
		EndEdit();
	}

	public void EndEdit()
	{
		this.Edited?.Invoke(this, EventArgs.Empty);
	}
}
