/*
 * Builds a serializable snapshot of a competition for live output. For each hill it collects the
 * named judges, the officials and the hill's figures, and it adds a schedule of cross-country
 * parts and jumping rounds. The constructor does all the work: one pass over the ordered hills,
 * then the schedule. The nested types only hold the results, except Hill, which reads through to
 * the entity on each access. Judges, Officials and Hills each get one entry per hill in the same
 * order, so index i in each list refers to the same hill.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using System.Globalization;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveCompetitionInfo
{
    public List<JudgeList> Judges { get; }
    public List<OfficialList> Officials { get; }
    public List<Hill> Hills { get; }
    public List<ScheduleItem> Schedule { get; }

    public LiveCompetitionInfo(Competition competition)
    {
        Judges = [];
        Officials = [];
        Hills = [];
        Schedule = [];

        foreach (var x in competition.HillsInfoOrdered)
        {
            var hill = x.Hill;

            var judgeList = new JudgeList
            {
                Hill = hill.Name,
            };

            // NumJudges decides which judge letters can be added: with NumJudges 3 only A, B and C
            // can be added, and D and E are skipped even when named. A blank name is skipped too,
            // so the letters can have gaps, for example A and C only.
            if (x.NumJudges > 0 && !string.IsNullOrEmpty(x.JudgeA))
            {
                judgeList.List.Add(new Person("A", x.JudgeA));
            }

            if (x.NumJudges > 1 && !string.IsNullOrEmpty(x.JudgeB))
            {
                judgeList.List.Add(new Person("B", x.JudgeB));
            }

            if (x.NumJudges > 2 && !string.IsNullOrEmpty(x.JudgeC))
            {
                judgeList.List.Add(new Person("C", x.JudgeC));
            }

            if (x.NumJudges > 3 && !string.IsNullOrEmpty(x.JudgeD))
            {
                judgeList.List.Add(new Person("D", x.JudgeD));
            }

            if (x.NumJudges > 4 && !string.IsNullOrEmpty(x.JudgeE))
            {
                judgeList.List.Add(new Person("E", x.JudgeE));
            }

            Judges.Add(judgeList);

            var officialList = new OfficialList
            {
                Hill = hill.Name
            };
            // Each hill has seven official slots, indices 0 to 6. A slot is listed only when both
            // its designation and its person are non-blank, and its jury flag is carried along.
            for (var i = 0; i < 7; i++)
            {
                var designation = x.GetDesignation(i);
                var person = x.GetPerson(i);
                var jury = x.GetJury(i);

                if (!designation.IsNullOrWhiteSpace() && !person.IsNullOrWhiteSpace())
                {
                    officialList.List.Add(new Person(designation, person, jury));
                }
            }

            Officials.Add(officialList);

            Hills.Add(new Hill(competition, hill));
        }

        // One cross-country item is built even for non-combined competitions, where it has no
        // classes and no start time.
        var ccSchedule = new ScheduleItem
        {
            Type = "cc"
        };

        if (competition.Type == CompetitionType.Combined)
        {
            if (competition.EnableTeams)
            {
                foreach (var x in competition.TeamClasses.Where(x => x.CombinedStartTime.HasValue).OrderBy(x => x.CombinedStartTime))
                {
                    ccSchedule.Classes.Add(new ScheduleItem.Class
                    {
                        Name = x.Name,
                        StartTime = x.CombinedStartTime?.ToString("HH:mm", CultureInfo.InvariantCulture)
                    });

                    // Because of ??= and the ascending order, the item's start time comes from the
                    // first (earliest) class, passed through SetTime on the competition's
                    // StartTime. It stays null while the competition has no StartTime.
                    ccSchedule.StartTime ??= competition.StartTime?.SetTime(x.CombinedStartTime);
                }
            }
            else
            {
                foreach (var x in competition.Classes.Where(x => x.ActualStartTime.HasValue).OrderBy(x => x.ActualStartTime))
                {
                    ccSchedule.Classes.Add(new ScheduleItem.Class
                    {
                        Name = x.Name,
                        StartTime = x.ActualStartTime?.ToString("HH:mm", CultureInfo.InvariantCulture)
                    });

                    // Same rule as the team branch, but using each class's ActualStartTime.
                    ccSchedule.StartTime ??= competition.StartTime?.SetTime(x.ActualStartTime);
                }
            }
        }

        // The cross-country item goes before or after the rounds depending on the start and finish
        // flags. With both set, the same instance appears twice in Schedule.
        if (competition.CrossCountryStart)
        {
            Schedule.Add(ccSchedule);
        }

        foreach (var x in competition.RoundsOrdered)
        {
            var round = new ScheduleItem
            {
                Type = "round",
                Name = x.Name,
                StartTime = x.StartTime
            };

            // Classes inside a round are listed by their Order, and OrderRanked carries the class
            // round's actual ranked-order setting.
            foreach (var y in x.ClassRounds.OrderBy(x => x.Order))
            {
                round.Classes.Add(new ScheduleItem.Class
                {
                    Name = y.Class.Name,
                    OrderRanked = y.ActualOrderRanked
                });
            }

            Schedule.Add(round);
        }

        if (competition.CrossCountryFinish)
        {
            Schedule.Add(ccSchedule);
        }
    }

    public class JudgeList
    {
        public string Hill { get; set; }
        public List<Person> List { get; } = [];
    }

    public class OfficialList
    {
        public string Hill { get; set; }
        public List<Person> List { get; } = [];
    }

    public class Person(string type, string name, bool? jury = null)
    {
        public string Type { get; } = type;
        public string Name { get; } = name;
        public bool? Jury { get; } = jury;
    }

    public class Hill(Competition competition, Data.Entities.Hill hill)
    {
        private readonly Competition _competition = competition;
        private readonly Data.Entities.Hill _hill = hill;

        public string Name => _hill.Name;

        public int? KPoint => _hill.KPoint;

        public int? HillSize => _hill.HillSize;

        public decimal? JuryDistance => _hill.JuryDistance;

        public decimal? HillRecord => _hill.HillRecord;

        public decimal? MeterValue => _hill.MeterValue;

        /// <summary>
        /// Uses the distance-based gate factor when the competition has ActualDistanceGates,
        /// otherwise the plain gate factor.
        /// </summary>
        public decimal? GateFactor => _competition.ActualDistanceGates ? _hill.GateDistanceFactor : _hill.GateFactor;

        /// <summary>
        /// The wind factors read as null while wind is disabled in CompetitionOptions, which is
        /// checked on each access.
        /// </summary>
        public decimal? HeadFactor => CompetitionOptions.Instance.EnableWind ? _hill.HeadFactor : null;

        public decimal? TailFactor => CompetitionOptions.Instance.EnableWind ? _hill.TailFactor : null;
    }

    public class ScheduleItem
    {
        public string Type { get; init; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public List<Class> Classes { get; } = [];

        public class Class
        {
            public string Name { get; init; }
            public string StartTime { get; init; }
            public bool? OrderRanked { get; init; }
        }
    }
}
