/*
 * Run discipline codes; XmlEnum maps Empty to an empty string in XmlSerializer.
 */
using System.Xml.Serialization;

namespace SelreLin.App.ImportExport.FIS.Live
{
	public enum FisRunDiscipline
	{
		[XmlEnum(Name = "")]
		Empty,
		T1,
		T2,
		T3,
		T4,
		Q,
		TRI,
		KO,
		PR
	}
}
