/*
 * Object model that XmlSerializer turns into the livetiming messages sent by LiveFisConnection.
 * Livetiming is the root with header attributes and one optional child per message kind; race
 * info, run definitions and start lists nest below it. Element and attribute names are the
 * property names unless an Xml attribute renames them. Many numbers and dates are held as strings
 * formatted in the constructors, and a null string property is simply absent from the output.
 */
using System.Globalization;
using System.Xml.Serialization;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.ImportExport.FIS.Live;

[Serializable, XmlRoot("livetiming")]
public class Livetiming
{
    public Livetiming()
    {
        // Stamped in UTC when the object is built, not when it is sent.
        timestamp = DateTime.UtcNow.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    }

    [XmlAttribute]
    public int codex { get; set; }

    [XmlAttribute("passwd")]
    public string? password { get; set; }

    /// <summary>
    /// Filled in by LiveFisConnection.SendAsync together with codex and password.
    /// </summary>
    [XmlAttribute]
    public string? sequence { get; set; }

    [XmlAttribute]
    public string? timestamp { get; set; }

    /// <summary>
    /// Null children are omitted, so a message usually carries one of them, e.g. ConnectAsync sets
    /// only keepalive.
    /// </summary>
    public Raceinfo? raceinfo { get; set; }
    public Command? command { get; set; }
    public Message? message { get; set; }
    public Startlist? startlist { get; set; }
    public Raceevent? raceevent { get; set; }
    public Keepalive? keepalive { get; set; }
}

[Serializable]
public class Raceinfo
{
    public Raceinfo()
    {
    }

    /// <summary>
    /// Event and slope are folded to ASCII while the other texts pass unchanged. Numbers are
    /// formatted invariantly, and mvalue always has one decimal, e.g. 2 becomes "2.0".
    /// </summary>
    public Raceinfo(
        string? eventName,
        string? slope,
        string? discipline,
        FisRaceGender gender,
        string? category,
        string? place,
        int? hillsize,
        int? kpoint,
        decimal? mvalue,
        bool team
    )
    {
        Event = eventName?.FoldToASCII();
        this.slope = slope?.FoldToASCII();
        this.discipline = discipline;
        this.gender = gender;
        this.category = category;
        this.place = place;

        this.hillsize = hillsize?.ToString();
        this.kpoint = kpoint?.ToString();
        this.mvalue = mvalue?.ToString("0.0", CultureInfo.InvariantCulture);

        // Being a team race is signalled by an empty team element being present; otherwise it
        // stays null and is omitted.
        if (team)
        {
            this.team = new Empty();
        }
    }

    [XmlElement("event")]
    public string? Event { get; set; }
    public string? slope { get; set; }
    public string? discipline { get; set; }
    public FisRaceGender gender { get; set; }
    public string? category { get; set; }
    public string? place { get; set; }

    public string? hillsize { get; set; }
    public string? kpoint { get; set; }

    public string? mvalue { get; set; }

    public Empty? team { get; set; }


    /// <summary>
    /// Serialized as repeated run elements directly under raceinfo, with no wrapper element.
    /// </summary>
    [XmlElement("run")] public List<Run> RunList { get; set; } = new();

    public class Run
    {
        public Run()
        {
        }

        /// <summary>
        /// The date and time are split into unpadded numbers, e.g. 5 March at 14:07 gives month
        /// "3", day "5", hour "14", minute "7". A null time leaves all five fields out. No time
        /// zone conversion is applied.
        /// </summary>
        public Run(
            int no,
            FisRunDiscipline discipline,
            DateTime? time,
            Racedef racedef)
        {
            this.no = no;
            this.discipline = discipline;
            
            year = time?.Year.ToString();
            month = time?.Month.ToString();
            day = time?.Day.ToString();
            
            hour = time?.Hour.ToString();
            minute = time?.Minute.ToString();
            
            this.racedef = racedef;
        }

        [XmlAttribute]
        public int no { get; set; }
        
        public FisRunDiscipline discipline { get; set; }

        public string? gatesnumber { get; set; }

        public string? height { get; set; }

        public string? mclimb { get; set; }
        public string? tclimb { get; set; }
        
        public string? year { get; set; }
        public string? month { get; set; }
        public string? day { get; set; }

        public string? hour { get; set; }
        public string? minute { get; set; }
        
        /// <summary>
        /// Always present, since it is initialised even when the parameterless constructor is used.
        /// </summary>
        public Racedef racedef { get; set; } = new();

        public class Racedef
        {
            public RacedefSpeed? speed { get; set; }

            public RacedefFinish? finish { get; set; }

            /// <summary>
            /// Each judge and each intermediate point becomes its own repeated element under
            /// racedef.
            /// </summary>
            [XmlElement("judge")] public List<RacedefJudge> JudgeList { get; set; } = new();

            [XmlElement("inter")] public List<RacedefInter> InterList { get; set; } = new();

            public class RacedefSpeed
            {
                [XmlAttribute]
                public int s { get; set; } = 1;
            }

            public class RacedefJudge
            {
                public RacedefJudge()
                {
                }

                public RacedefJudge(int j)
                {
                    this.j = j;
                }

                [XmlAttribute]
                public int j { get; set; }
            }

            public class RacedefInter
            {
                [XmlAttribute]
                public int i { get; set; }

                public decimal distance { get; set; }
            }

            public class RacedefFinish
            {
                public decimal distance { get; set; }
            }
        }
    }
}

/// <summary>
/// Each command is an empty element that is present only when set.
/// </summary>
[Serializable]
public class Command
{
    public Empty? clear { get; set; }
    public Empty? endrun { get; set; }
}

[Serializable]
public class Message
{
    public string? text { get;set; }
}

/// <summary>
/// One start list per run number, with racers written as repeated racer elements.
/// </summary>
[Serializable]
public class Startlist
{
    public Startlist()
    {
    }

    public Startlist(int runno)
    {
        this.runno = runno;
    }

    [XmlAttribute]
    public int runno { get; set; }

    [XmlElement("racer")] public List<Racer> RacerList { get; set; } = new();

    public class Racer
    {
        public Racer()
        {
        }

        public Racer(
            int order,
            int bib,
            string? lastname,
            string? firstname,
            string? nat,
            int fiscode)
        {
            this.order = order;
            this.bib = bib;
            this.lastname = lastname;
            this.firstname = firstname;
            this.nat = nat;
            this.fiscode = fiscode;
        }

        /// <summary>
        /// Order is an attribute, while the other racer fields are child elements. Starttime is not
        /// set by the constructor, so it is omitted unless assigned.
        /// </summary>
        [XmlAttribute("order")]
        public int order { get; set; }
        public int bib { get; set; }
        public string? lastname { get; set; }
        public string? firstname { get; set; }
        public string? nat { get; set; }
        public int fiscode { get; set; }
        
        public string? starttime { get; set; }
    }
}
