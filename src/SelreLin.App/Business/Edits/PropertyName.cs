/*
 * Lists the property identifiers, nested in the Edits namespace, as 28 members with implicit
 * values 0 to 27, so inserting a member renumbers every later one.
 */
namespace SelreLin.App.Business
{
	namespace Edits
	{
		public enum PropertyName
		{
			StyleA,
			StyleB,
			StyleC,
			StyleD,
			StyleE,
			LandingValue,
			Distance,
			Gate,
			JuryGate,
			Speed,
			Wind,
			Status,
			Reason,
			Fall,
			StartTime,
			ComputedRank,
			ComputedPoints,
			ComputedTotalPoints,
			ComputedWillQualify,
			ComputedToBeat,
			ComputedTotalTime,
			ComputedGateOrPending,
			ComputedJuryGateOrPending,
			ComputedCrGateRequest,
			PhotoFinish,
			PhotoFinishOrder,
			HasStarted,
			IsNextStarting,
		}
	}
}
