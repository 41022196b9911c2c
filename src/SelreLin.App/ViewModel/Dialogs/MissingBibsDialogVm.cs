/*
 * Lets the user edit a list of missing bib numbers as text. The constructor sorts the given bibs
 * and joins them with commas. Bibs parses the text back into an int array.
 */
using System;
using System.Collections.Generic;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class MissingBibsDialogVm : InputDialogVm
{
	private string bibListString;

	[BibNumberList]
	public string? BibListString
	{
		get
		{
			return bibListString;
		}
		set
		{
			if (!string.Equals(bibListString, value, StringComparison.Ordinal))
			{
				bibListString = value;
				OnPropertyChanged("Bibs");
				OnPropertyChanged("BibListString");
			}
		}
	}

	public int[] Bibs
	{
		get
		{
			if (string.IsNullOrWhiteSpace(BibListString))
			{
				return Array.Empty<int>();
			}
			try
			{
				List<int> bibs = new List<int>();
				// Splitting on both space and comma leaves empty pieces. For example, "3, 7,x"
				// splits into "3", "", "7" and "x". TryParse drops the empty and non-numeric
				// pieces, so the result is [3, 7].
				foreach (string bibString in BibListString.Split(' ', ','))
				{
					if (int.TryParse(bibString, out var bib))
					{
						bibs.Add(bib);
					}
				}
				return bibs.ToArray();
			}
			catch
			{
				return Array.Empty<int>();
			}
		}
	}

	public MissingBibsDialogVm(int[] missingBibs)
	{
		// Array.Sort reorders the caller's array in place, so the caller also sees it sorted.
		Array.Sort(missingBibs);
		BibListString = string.Join(", ", missingBibs);
		AddInput(new TextDialogInput("BibListString", R.EnterBibsSeparatedBy.Get()));
	}
}
