/*
 * Bundles everything one report run needs: the details info, the competition, its classes, its
 * rounds, an optional lap and the chosen option flags. The constructor copies the sequences into
 * arrays and sorts rounds by OrderIndex, so LastRound is the round with the highest order index.
 * Null classes or rounds give null arrays and a null LastRound.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Reporting;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.Reporting
{
    public class CompetitionReportArgs
    {
        public CompetitionReportArgs(ReportDetailsInfo detailsInfo, Competition competition, IEnumerable<Class> classes, IEnumerable<Round> rounds, int? lapIndex, Dictionary<ReportOption, bool> options)
        {
            DetailsInfo = detailsInfo;
            Competition = competition;
            Classes = classes?.ToArray();
            Rounds = rounds?.OrderBy(x => x.OrderIndex).ToArray();
            LastRound = Rounds?.LastOrDefault();
            LapIndex = lapIndex;
            Options = options;
        }

        public ReportDetailsInfo DetailsInfo { get; }
        public Competition Competition { get; }
        public Class[] Classes { get; }
        public Round[] Rounds { get; }
        public Round LastRound { get; }
        public int? LapIndex { get; }
        public Dictionary<ReportOption, bool> Options { get; }

        /// <summary>
        /// Returns null when the option is absent, so callers can tell an unset option from one set
        /// to false.
        /// </summary>
        public bool? GetOption(ReportOption option)
            => Options.TryGetValue(option, out var value) ? value : null;
    }
}
