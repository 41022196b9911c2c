/*
 * Names computation scopes; All is 0, the default value.
 */
namespace SelreLin.App.Computation
{
	public enum ComputeMode
	{
		All,
		Jumping,
		CrossCountry,
		Laps,
	}
}
