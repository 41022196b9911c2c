/*
 * Enumerations of FIS export codes, with member names written as short uppercase codes; values are
 * implicit, counted from 0 in declaration order, so reordering changes stored numbers.
 */
namespace SelreLin.App.ImportExport.FIS.Export
{
	public enum FisStatus
	{
		QLF,
		DNS,
		DSQ,
		DNF,
		DNQ,
		DPO,
		DQB,
		NPS,
	}


	public enum FisType
	{
		Startlist,
		Partial,
		Unofficial,
		Official
	}

	public enum FisJuryFunction
	{
		RACEDIRECTOR,
		RACEDIRECTORASSISTANT,
		EQUIPMENTCONTROL,
		CHIEFCOMPETITION,
		CHIEFOFCOURSE,
		TECHNICALDELEGATE,
		TECHNICALDELEGATEASSISTANT,
		COORDINATOR
	}

	public enum FisJudgeFunction
	{
		A,
		B,
		C,
		D,
		E,
		SC
	}

	public enum FisCategory
	{
		WC,
		COC,
		QUA,
		FC,
		FIS,
		CHI,
		GP,
		YOG,
		WJC,
		SFWC,
	}

	public enum FisSector
	{
		JP,
		NK,
		CC
	}

	public enum FisRaceGender
	{
		M,
		W,
		A
	}

	public enum FisPersonGender
	{
		M,
		F
	}

	public enum YesNo
	{
		/// <summary>
		/// Yes is 0, so an unset YesNo reads as Yes.
		/// </summary>
		Yes,
		No
	}



	public enum FisPhase
	{
		T1,
		T2,
		T3,
		T4,
		T5,
		Q,
		F
	}



	public enum FisDiscipline
	{
		NH,
		LH,
		FH,
		TN,
		TL,
		TF,
		GUL,
		GUN,
		TE,
		TSP,
		MS,
		IN,
		SP,
		IM,
		TM,
		GU,
		HSP,
		MTS,
		CSP,
		QSP,
		HCS,
		PEN,
		/// <summary>
		/// Several members share this line but still take the next implicit values in order.
		/// </summary>
		NB, NBC, NBS, NC, NHC, NHS, JCB, CT, JT, TC,
	}

	/// <summary>
	/// These three names also appear in FisDiscipline, but the two types are separate and their
	/// values are not interchangeable.
	/// </summary>
	public enum FisHill
	{
		NH,
		LH,
		FH
	}
}
