/*
 * Wraps a Round entity, with most properties passing through to the model. AllOrderRankedState
 * condenses OrderRanked across the class rounds into a three-state value, and setting it writes to
 * every class round. It has no DependsOn, so UpdateAllOrderRankedState raises its change
 * notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Data.Entities;
using SelreLin.MVVM.Attributes;
using System.ComponentModel.DataAnnotations;

namespace SelreLin.App.ViewModel.Entities
{
	[Serializable]
	public class RoundVm : EntityViewModel<Round>
	{
		public bool? AllOrderRankedState
		{
			get
			{
				if (Disposed)
				{
					return null;
				}

				// Only class rounds that allow a ranked starting order count: none counted gives
				// false, all ranked gives true, none ranked gives false, and a mix gives null.
				var orderRanked = Model.ClassRounds
					.Where(x => x.AllowRankedStartingOrder)
					.Select(x => x.OrderRanked)
					.ToList();

				if (!orderRanked.Any())
				{
					return false;
				}

				if (orderRanked.All(x => x))
				{
					return true;
				}

				if (orderRanked.All(x => !x))
				{
					return false;
				}

				return null;
			}
			// True copies each class's ActualRanked rather than forcing true, and both branches
			// touch every class round, including ones the getter ignores; null changes nothing.
			set
			{
				if (value == true)
				{
					foreach (var classRound in Model.ClassRounds)
					{
						classRound.OrderRanked = classRound.Class.ActualRanked;
					}
				}
				else if (value == false)
				{
					foreach (var classRound in Model.ClassRounds)
					{
						classRound.OrderRanked = false;
					}
				}
			}
		}

		[DependsOn]
		public int OrderIndex
		{
			get => Model.OrderIndex;
			set => Model.OrderIndex = value;
		}
		
		[DependsOn]
		public string? EwoxxCode
		{
			get => Model.EwoxxCode;
			set => Model.EwoxxCode = value;
		}

		[Required]
		[DependsOn]
		public string? Name
		{
			get => Model.Name;
			set => Model.Name = value;
		}
		
		[DependsOn]
		public bool Trial
		{
			get => Model.Trial;
			set => Model.Trial = value;
		}
		
		[DependsOn]
		public bool CombinedTrial
		{
			get => Model.CombinedTrial;
			set => Model.CombinedTrial = value;
		}

		[DependsOn]
		public bool ActualStyleEnabled
		{
			get => Model.ActualStyleEnabled;
			// The getter reads the derived ActualStyleEnabled, while the setter writes Style on
			// the model.
			set => Model.Style = value;
		}
		
		[DependsOn(DependsOnContext.InternalProperty, nameof(AllowQualifiedNumber))]
		[DependsOn]
		[PositiveInt(true)]
		public int? QualifiedNumber
		{
			// Reads null for a round with OrderIndex 0 or less, even when the model holds a
			// number.
			get => AllowQualifiedNumber ? Model.QualifiedNumber : null;
			set => Model.QualifiedNumber = value;
		}

		[DependsOn]
		public DateTime? StartTime
		{
			get => Model.StartTime;
			set => Model.StartTime = value;
		}
		
		[DependsOn(nameof(Round.HasEnded))]
		public bool HasEnded => Model.HasEnded;
		
		[DependsOn(nameof(Round.OrderIndex))]
		public bool AllowQualifiedNumber => Model.OrderIndex > 0;

		[DependsOn(nameof(Round.OrderIndex), nameof(Round.Trial))]
		public bool AllowRankedStartingOrder
		{
			get
			{
				if (Model is { } round)
				{
					return round.OrderIndex > 0
						   && !round.Trial;
				}

				return false;
			}
		}

		public void UpdateAllOrderRankedState()
		{
			SetPropertyChanged(nameof(AllOrderRankedState));
		}
	}
}
