/*
 * Defines the object tree that XmlSerializer writes out as the FIS results document. A Fisresults
 * root holds a Raceheader plus either a Race_jp or a Race_nk, each with race info, jury and run
 * details, and ranked and not-ranked competitor lists. Constructors take typed values and store
 * most numbers as preformatted invariant-culture strings, so the XML text is fixed when the
 * objects are built. Null references and ShouldSerialize methods decide which optional elements
 * and attributes appear. Every type keeps a public parameterless constructor, which XmlSerializer
 * needs to create it.
 */
using SelreLin.Lib.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class Fisresults
    {
        public Fisresults() { }
		
		/// <summary>
		/// Fills only JP_race. NK_race stays null, and XmlSerializer leaves null elements out of
		/// the XML.
		/// </summary>
		public Fisresults(Raceheader raceheader, Race_jp race)
        {
            Raceheader = raceheader;
            JP_race = race;
        }

		/// <summary>
		/// Mirrors the other constructor: only NK_race is set, so a root built this way carries one
		/// race element.
		/// </summary>
		public Fisresults(Raceheader raceheader, Race_nk race)
		{
			Raceheader = raceheader;
			NK_race = race;
		}

		public Raceheader Raceheader { get; set; }
        
        public Race_jp JP_race { get; set; }
        
        public Race_nk NK_race { get; set; }

	}

    [Serializable]
    public class Raceheader
    {
        public Raceheader() { }

        /// <summary>
        /// Event name and place go through FoldToASCII, and null stays null. Nation, discipline and
        /// category are stored as given.
        /// </summary>
        public Raceheader(FisSector sector, FisRaceGender gender, int season, int codex, string nation, 
            string discipline, string category, FisType type, string eventname, string place, Date racedate)
        {
            Sector = sector;
            Gender = gender;
            Season = season;
            Codex = codex;
            Nation = nation;
            Discipline = discipline;
            Category = category;
            Type = type;
            Eventname = eventname?.FoldToASCII();
            Place = place?.FoldToASCII();
            Racedate = racedate;
        }

        [XmlAttribute]
        public FisSector Sector { get; set; }

        [XmlAttribute]
        public FisRaceGender Gender { get; set; }

        public int Season { get; set; }
        
        public int Codex { get; set; }
        
        public string Nation { get; set; }
        
        public string Discipline { get; set; }
        
        public string Category { get; set; }
        
        /// <summary>
        /// These unit defaults appear in every header unless a caller overwrites them, because the
        /// constructor never sets them.
        /// </summary>
        public string Tempunit { get; set; } = "C";
        
        public string Longunit { get; set; } = "m";
        
        public string Speedunit { get; set; } = "kmh";
        
        public string Windunit { get; set; } = "ms";

        public FisType Type { get; set; }

        public string Eventname { get; set; }

        public string Place { get; set; }

        public Date Racedate { get; set; }

        /// <summary>
        /// The constructor never sets this, so it is omitted unless a caller assigns an Empty
        /// instance, which then serializes as an empty element.
        /// </summary>
        public Empty NK_photof { get; set; }
    }

    [Serializable]
    public class RaceBase
    {
        public RaceBase() { }
    }

    [Serializable]
    public class Race_jp : RaceBase
    {
        public Race_jp() { }

		/// <summary>
		/// Stores only the race info. Both classification containers already start as empty
		/// instances.
		/// </summary>
		public Race_jp(Raceinfo_jp raceinfo)
        {
            JP_raceinfo = raceinfo;
        }
        
        public Raceinfo_jp JP_raceinfo { get; set; }

		/// <summary>
		/// Both containers start non-null so callers can add to their lists at once.
		/// JP_notclassified reuses Classified_jp, so it also has ranked and not-ranked lists.
		/// </summary>
		public Classified_jp JP_classified { get; set; } = new ();

        public Classified_jp JP_notclassified { get; set; } = new();
	}

    [Serializable]
    public class Race_nk : RaceBase
    {
        public Race_nk() { }
		
        /// <summary>
        /// One race record carries both a Raceinfo_jp and a Raceinfo_cc, and its containers start
        /// empty as in Race_jp.
        /// </summary>
        public Race_nk(Raceinfo_jp raceinfo_jp, Raceinfo_cc raceinfo_cc)
        {
            NK_raceinfo_jp = raceinfo_jp;
            NK_raceinfo_cc = raceinfo_cc;
        }
        
        public Raceinfo_jp NK_raceinfo_jp { get; set; }
		
        public Raceinfo_cc NK_raceinfo_cc { get; set; }

		public Classified_nk NK_classified { get; set; } = new();

        public Classified_nk NK_notclassified { get; set; } = new();
	}

    /// <summary>
    /// These timing and software fields are shared by both race info kinds. No constructor here
    /// sets them, so they stay null and are omitted unless assigned.
    /// </summary>
    [Serializable]
    public class RaceinfoBase
    {
        public RaceinfoBase() { }
        
        public string Timingby { get; set; }
        
        public string Dataprocessingby { get; set; }
        
        public string Softwarecompany { get; set; }
        
        public string Softwarename { get; set; }
        
        public string Softwareversion { get; set; } 
    }

    [Serializable]
    public class Raceinfo_jp : RaceinfoBase
    {
        public Raceinfo_jp() { }

        /// <summary>
        /// Factors become fixed-decimal invariant text, so the separator is always a point. For
        /// example, mvalue 2m gives "2.0" and gatefactor 7.2m gives "7.20".
        /// </summary>
        public Raceinfo_jp(FisHill hill, YesNo plastic, int hillsize, int kpoint, 
            decimal mvalue, decimal gatefactor, decimal windfactorhead, decimal windfactortail)
        {
            Hill = hill;
            Plastic = plastic;
            Hillsize = hillsize;
            Kpoint = kpoint;
            Mvalue = mvalue.ToString("0.0", CultureInfo.InvariantCulture);
            Gatefactor = gatefactor.ToString("0.00", CultureInfo.InvariantCulture);
            Windfactorhead = windfactorhead.ToString("0.00", CultureInfo.InvariantCulture);
            Windfactortail = windfactortail.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// XmlElement on a list writes each item as a repeated sibling element named Jury, Member
        /// or Judges, with no wrapping element around the list.
        /// </summary>
        [XmlElement("Jury")]
        public List<Member> JuryList { get; set; } = new();

        [XmlElement("Member")]
		public List<Member> MemberList { get; set; } = new();

        [XmlElement("Judges")]
		public List<Judges> JudgesList { get; set; } = new();

        public FisHill Hill { get; set; }
        
        public YesNo Plastic { get; set; }

        public int Hillsize { get; set; }
        
        public int Kpoint { get; set; }
        
        public string Mvalue { get; set; }
        
        public string Gatefactor { get; set; }
        
        public string Windfactorhead { get; set; }
        
        public string Windfactortail { get; set; }
        
        /// <summary>
        /// The constructor does not set these two, so they are omitted unless a caller fills them.
        /// </summary>
        public string Secondperpoint { get; set; }
        
        public string Pointsperminute { get; set; }

        [XmlElement("Runinfo")]
        public List<Runinfo_jp> RuninfoList { get; set; } = new();
    }

    [Serializable]
    public class Raceinfo_cc : RaceinfoBase
    {
        public Raceinfo_cc() { }

        /// <summary>
        /// Uses the same flat layout as Raceinfo_jp, with one Runinfo element per entry.
        /// </summary>
        [XmlElement("Runinfo")]
        public List<Runinfo_cc> RuninfoList { get; set; } = new();
    }

    [Serializable]
    public class Classified_jp
    {
        public Classified_jp() { }

		[XmlElement("JP_ranked")]
        public List<Ranked_jp> JP_rankedList { get; set; } = new();

		[XmlElement("JP_notranked")]
		public List<Ranked_jp> JP_notrankedList { get; set; } = new();
	}
	
	[Serializable]
	public class Classified_nk
	{
		public Classified_nk() { }

		[XmlElement("NK_ranked")]
		public List<Ranked_nk> NK_rankedList { get; set; } = new();
	
		[XmlElement("NK_notranked")]
		public List<Ranked_nk> NK_notrankedList { get; set; } = new();
	}

	[Serializable]
    public class Ranked_jp
    {
        public Ranked_jp() { }

        /// <summary>
        /// Ranked form: Status is always QLF here, and rank and order become text. Neither
        /// Competitor nor Team is set, so one must be assigned afterwards.
        /// </summary>
        public Ranked_jp(int rank, int order, int bib, Result_jp result, Resultdetail_jp resultdetail)
        {
            Status = FisStatus.QLF;
            Rank = rank.ToString();
            Order = order.ToString();
            Bib = bib;
            JP_result = result;
            JP_resultdetail = resultdetail;
        }
        
        /// <summary>
        /// Not-ranked form: Rank, Order and JP_result stay null and are omitted. A null status2
        /// leaves Status2 null.
        /// </summary>
        public Ranked_jp(FisStatus status, FisStatus? status2, int bib, Resultdetail_jp resultdetail)
        {
            Status = status;
            Status2 = status2?.ToString();
            Bib = bib;
            JP_resultdetail = resultdetail;
        }

        [XmlAttribute]
        public FisStatus Status { get; set; }

        [XmlAttribute]
        public string Status2 { get; set; }

        /// <summary>
        /// XmlSerializer checks ShouldSerialize methods named after a property. This one drops the
        /// Status2 attribute when it is null or empty.
        /// </summary>
        public bool ShouldSerializeStatus2() => !string.IsNullOrEmpty(Status2);

        public string Rank { get; set; }
        
        public string Order { get; set; }
        
        public int Bib { get; set; }
        
        public Competitor Competitor { get; set; }
        
        public Team Team { get; set; }
        
        public Result_jp JP_result { get; set; }
        
        public Resultdetail_jp JP_resultdetail { get; set; }
    }
	
	[Serializable]
	public class Ranked_nk
	{
		public Ranked_nk() { }

        /// <summary>
        /// The rank is wrapped in PfRank so a photo finish shows as an attribute on the rank
        /// element. Status is not set here, so it keeps the default FisStatus value, which is still
        /// written.
        /// </summary>
        public Ranked_nk(int rank, bool photoFinish, int order, int bib, Result_nk result, Resultdetail_nk resultdetail)
        {
            Rank = new PfRank(rank, photoFinish);
            Order = order.ToString();
            Bib = bib;
            NK_result = result;
            NK_resultdetail = resultdetail;
        }

        /// <summary>
        /// Not-ranked form: only status and bib are set. Rank, order and both result elements stay
        /// null.
        /// </summary>
        public Ranked_nk(FisStatus status, int bib)
        {
            Status = status;
            Bib = bib;
        }

        [XmlAttribute]
        public FisStatus Status { get; set; }

        public PfRank Rank { get; set; }
		
        public string Order { get; set; }
		
        public int Bib { get; set; }
		
        public Competitor Competitor { get; set; }
		
        public Team Team { get; set; }
		
        public Result_nk NK_result { get; set; }
        
        public Resultdetail_nk NK_resultdetail{ get; set; }
	}

	[Serializable]
    public class Result_jp
    {
        public Result_jp() { }

        /// <summary>
        /// Points are stored with one decimal in invariant culture, so 98m becomes "98.0".
        /// </summary>
        public Result_jp(decimal pointsdescend)
        {
            Pointsdescend = pointsdescend.ToString("0.0", CultureInfo.InvariantCulture);
        }

        public string Pointsdescend { get; set; }
    }

	[Serializable]
	public class Result_nk
	{
		public Result_nk() { }

        /// <summary>
        /// Each optional value is formatted only when present and otherwise stays null, so its
        /// element is omitted. Jumprank differs: ToString on a null int? gives an empty string, so
        /// an empty Jumprank element is still written.
        /// </summary>
        public Result_nk(TimeSpan? totalTime, TimeSpan? timeBehind, decimal? jumpPoints, int? jumpRank)
        {
            Totaltime = totalTime?.ToFullString(true, CultureInfo.InvariantCulture);
            Diff = timeBehind?.ToShortString(true, CultureInfo.InvariantCulture);
            Jumppoints = jumpPoints?.ToString("0.0", CultureInfo.InvariantCulture);
            Jumprank = jumpRank.ToString();
        }

        public string Totaltime { get; set; }
        
        public string Diff { get; set; }
        
        public string Jumppoints { get; set; }
        
        public string Jumprank { get; set; }
	}

	[Serializable]
	public class Resultdetail_jp
    {
        public Resultdetail_jp() { }

        /// <summary>
        /// The list is typed JumpBase so Jump and TeamJump entries can share it, each written as a
        /// Jump element.
        /// </summary>
        [XmlElement("Jump")]
        public List<JumpBase> JumpList { get; set; } = [];
	}
    
	[Serializable]
	public class Resultdetail_nk
	{
		public Resultdetail_nk() { }
		
        [XmlElement("Jump")]
        public List<JumpBase> JumpList { get; set; } = [];
		
        /// <summary>
        /// Each entry becomes a Race element holding intermediate times, and nothing in these
        /// constructors fills it.
        /// </summary>
        [XmlElement("Race")]
        public List<Race> RaceList { get; set; } = [];
	}

    [Serializable]
    public class PfRank
    {
        public PfRank() { }

        /// <summary>
        /// Pf is "y" for a photo finish. Otherwise it stays null and the attribute is omitted,
        /// leaving only the rank as element text.
        /// </summary>
        public PfRank(int rank, bool photoFinish)
        {
            Value = rank.ToString();
            PhotoFinish = photoFinish ? "y" : null;
        }

        [XmlAttribute("Pf")]
        public string PhotoFinish { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class JudgemarksValue
    {
        public JudgemarksValue() { }

        /// <summary>
        /// The mark is written with one decimal in invariant culture, and the counted flag is
        /// spelled "yes" or "no".
        /// </summary>
        public JudgemarksValue(decimal value, bool counted)
        {
            Value = value.ToString("0.0", CultureInfo.InvariantCulture);
            Counted = counted ? "yes" : "no";
        }

        [XmlAttribute("counted")]
        public string Counted { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class Judgesmarks
    {
        public Judgesmarks() { }

        /// <summary>
        /// The lowest and highest of five marks are flagged as not counted and left out of the
        /// total, and ties pick the last position. With 17.5, 18, 18, 19 and 18.5, A is the min and
        /// D the max, so Totalpoints is 91.0 - 36.5 = "54.5".
        /// </summary>
        public Judgesmarks(decimal a, decimal b, decimal c, decimal d, decimal e)
        {
            decimal[] judges = [a, b, c, d, e];
            decimal min = judges.Min();
            decimal max = judges.Max();

            int indexMin = Array.LastIndexOf(judges, min);
            // If all five marks are 18.0, the min is found at E (index 4) and E becomes 19. The
            // max search then lands on D, so D and E are not counted and the total is 90 - 36 =
            // "54.0".
            judges[indexMin] = max + 1; //make sure min and max value mark is not in the same judge to avoid skipping both

            int indexMax = Array.LastIndexOf(judges, max);

            A = new JudgemarksValue(a, indexMin != 0 && indexMax != 0);
            B = new JudgemarksValue(b, indexMin != 1 && indexMax != 1);
            C = new JudgemarksValue(c, indexMin != 2 && indexMax != 2);
            D = new JudgemarksValue(d, indexMin != 3 && indexMax != 3);
            E = new JudgemarksValue(e, indexMin != 4 && indexMax != 4);
            
            // The total uses the original min and max values, so overwriting the array entry above
            // does not change it.
            Totalpoints = (a + b + c + d + e - min - max).ToString("0.0", CultureInfo.InvariantCulture);
        }

        public string Totalpoints { get; set; }

        public JudgemarksValue A { get; set; }

        public JudgemarksValue B { get; set; }

        public JudgemarksValue C { get; set; }

        public JudgemarksValue D { get; set; }

        public JudgemarksValue E { get; set; }
    }

    [Serializable]
    public class JumpBase
    {
        /// <summary>
        /// A null value means no status was given for this jump.
        /// </summary>
        private FisStatus? _status;

        public JumpBase() { }

        public JumpBase(int no, FisStatus? status = null)
        {
            No = no.ToString();
            _status = status;
        }

        [XmlAttribute]
        public string No { get; set; }

        [XmlAttribute]
        public FisStatus Status
        {
            // Reading Status when no value was given throws InvalidOperationException.
            // ShouldSerializeStatus below leaves the attribute out in that case.
            get => _status ?? throw new InvalidOperationException();
            set => _status = value;
        }

        public bool ShouldSerializeStatus() => _status.HasValue;
    }

    [Serializable]
    public class Jump : JumpBase
    {
        public Jump() { }

        /// <summary>
        /// Distance and point values get one decimal and wind gets two, all in invariant culture. A
        /// null speed stays null, and its element is omitted.
        /// </summary>
        public Jump(int no, decimal distance, decimal distancepoints, decimal? speed,
            int gate, decimal gatepoints, decimal wind, decimal windpoints,
            decimal pointsdescend, int rank, Judgesmarks judgesmarks)
            : base(no)
        {
            Distance = distance.ToString("0.0", CultureInfo.InvariantCulture);
            Distancepoints = distancepoints.ToString("0.0", CultureInfo.InvariantCulture);
            Speed = speed?.ToString("0.0", CultureInfo.InvariantCulture);
            Gate = gate;
            Gatepoints = gatepoints.ToString("0.0", CultureInfo.InvariantCulture);
            Wind = wind.ToString("0.00", CultureInfo.InvariantCulture);
            Windpoints = windpoints.ToString("0.0", CultureInfo.InvariantCulture);
            Pointsdescend = pointsdescend.ToString("0.0", CultureInfo.InvariantCulture);
            Rank = rank;
            Judgesmarks = judgesmarks;
        }
        
        public string Distance { get; set; }
        
        public string Distancepoints { get; set; }
        
        public string Speed { get; set; }
        
        public Judgesmarks Judgesmarks { get; set; }
        
        public int Gate { get; set; }
        
        public string Gatepoints { get; set; }
        
        public string Wind { get; set; }
        
        public string Windpoints { get; set; }
        
        public string Pointsdescend { get; set; }
        
        public int Rank { get; set; }
    }

    [Serializable]
    public class TeamJump : JumpBase
    {
        public TeamJump() { }

        /// <summary>
        /// A team-level jump carries only points and rank, with no distance, wind or judge marks.
        /// </summary>
        public TeamJump(int no, decimal pointsdescend, int rank)
            : base(no)
        {
            Pointsdescend = pointsdescend.ToString("0.0", CultureInfo.InvariantCulture);
            Rank = rank;
        }

        public string Pointsdescend { get; set; }

        public int Rank { get; set; }
    }

    [Serializable]
    public class Race
    {
        public Race() { }

        /// <summary>
        /// Callers fill this list, and each entry becomes an Intermediate element.
        /// </summary>
        [XmlElement("Intermediate")]
        public List<RaceIntermediate> IntermediateList { get; set; } = [];
    }

    [Serializable]
    public class RaceIntermediate
    {
        public RaceIntermediate() { }

        [XmlAttribute("i")]
        public string Index { get; set; }

        public string Time { get; set; }

        public string Diff { get; set; }

        public int Rank { get; set; }
    }

    /// <summary>
    /// It has no members, so an instance serializes as an empty element, as used for NK_photof.
    /// </summary>
    [Serializable]
    public class Empty
    {
        public Empty() { }
    }
}
