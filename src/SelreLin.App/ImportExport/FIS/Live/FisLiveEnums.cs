/*
 * Codes for FIS live disciplines and for the two live modes.
 */
namespace SelreLin.App.ImportExport.FIS.Live
{
	public enum LiveFisDiscipline
	{
		SJI,
		SJT,
		SJK,
		SJF,
		NCT,
		NCR,
		NCM,
		NCG,
		NCG2,
	}

	public enum LiveFisMode
	{
		Jumping,
		CrossCountry
	}
}
