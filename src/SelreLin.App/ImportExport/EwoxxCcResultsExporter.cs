/*
 * Writes cross-country competitors as semicolon-separated UTF-8 CSV with invariant-culture
 * formatting. Export builds a class map from two competition flags: the cross-country start and
 * whether the combined format is KombiSprint. That map decides which columns exist and what their
 * headers are. Each sorted competitor view model becomes a flat IntermediateCompetitor row, and
 * the map names its properties. The KombiSprint flag is also checked again inside the row
 * constructor, where it picks which rank and time fill the total columns.
 */
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.App.Business;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.TypeConverters;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// The exporter to export cross-country results to the Ewoxx structure.
    /// </summary>
    public class EwoxxCcResultsExporter : ICsvExporter
    {
        /// <summary>
        /// Competition state read during Export, both for the two column flags and for the
        /// competitor list.
        /// </summary>
        private readonly CompetitionState state;

        /// <summary>
        /// Initializes a new instance of the <see cref="EwoxxCcResultsExporter"/> class.
        /// </summary>
        /// <param name="state">The instance of the <see cref="CompetitionState"/>.</param>
        public EwoxxCcResultsExporter(CompetitionState state)
        {
            this.state = state;
        }

        /// <inheritdoc />
        public ValueDelimiter? DefaultDelimiter => ValueDelimiter.Semicolon;

        /// <inheritdoc />
        public Encoding DefaultEncoding => Encoding.UTF8;

        /// <inheritdoc />
        public void Configure(FileConfiguration configuration)
        {
            // Invariant culture keeps number and date output the same whatever the machine's
            // regional settings are.
            configuration.SetCulture(CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        public void Export(CsvWriter writer)
        {
            // The map has to be registered before WriteRecords, because it fixes the column set.
            // Both flags are read once here, so every row in the file shares the same header.
            writer.Context.RegisterClassMap(new IntermediateCompetitorClassMap(state.Competition.CrossCountryStart, state.Competition.CombinedFormat == CombinedFormat.KombiSprint));

            // Sorting is first by the OrderIndex of the first counting round of the competitor's
            // class, and competitors with no class or round go last. Within that, the sort is by
            // total time rank when the cross-country finish flag is set, or by start rank
            // otherwise, again with missing ranks last. For example, ranks 2, null, 1 in one class
            // come out as 1, 2, null.
            var competitors = state.Competition.CombinedCompetitors
                .FindVm<CompetitorVm>(null)
                .OrderByNullLast(x => x.Model.CcClass?.FirstCountingClassRound?.OrderIndex)
                .ThenByNullLast(x => state.Competition.CrossCountryFinish ? x.CcTotalTimeRank : x.CcStartRank)
                .Select(x => new IntermediateCompetitor(x));

            // The query is only run here, when CsvHelper enumerates it while writing the rows.
            writer.WriteRecords(competitors);
        }

    /// <summary>
    /// One flat CSV row copied from a competitor view model; the registered map decides which of
    /// its properties are written and under which header.
    /// </summary>
    internal class IntermediateCompetitor
    {
        public IntermediateCompetitor()
        {
        }

        public IntermediateCompetitor(CompetitorVm competitor)
        {
            // In KombiSprint the total columns take the start rank and the kombi time, instead of
            // the total time rank and total time.
            var kombis = competitor.Model.Competition.CombinedFormat == CombinedFormat.KombiSprint;

            this.Fiscode = competitor.FISCode;
            // Names come from the FIS spelling on the linked data competitor and stay null when
            // there is no data competitor.
            this.Lastname = competitor.DataCompetitor?.FisLastname;
            this.Firstname = competitor.DataCompetitor?.FisFirstname;
            // The birthdate is fixed to day.month.year, so 5 March 2001 becomes 05.03.2001; a
            // missing date leaves the column empty.
            this.Birthdate = competitor.Birthdate?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            this.Club = competitor.Club;
            this.Nation = competitor.Nation;
            this.Class = competitor.CcClassName;

            // Bibs are written as text, and a missing bib gives an empty field.
            this.BibJp = competitor.DisplayBib?.ToString();
            this.BibCc = competitor.CombinedDisplayBib?.ToString();
            this.RankCc = competitor.Computed.CcTimeRank;
            this.TotalRank = kombis ? competitor.Computed.CcStartRank : competitor.Computed.CcTotalTimeRank;
            this.StartPoints = competitor.Computed.StartPoints;
            this.StartTime = competitor.CombinedStartTime;
            this.FinishTime = competitor.CombinedFinishTime;
            this.Time = competitor.Computed.RunTime;
            this.TotalTime = kombis ? competitor.Computed.KombiTime : competitor.Computed.TotalTime;
            this.BonusSeconds = competitor.Computed.BonusSeconds;
            // The photo finish column is a marker: y when the flag is set, an empty string
            // otherwise.
            this.PhotoFinish = competitor.Computed.PhotoFinish ? "y" : "";
            this.Status = competitor.CombinedStatus.ToFlagString();
            this.Reason = competitor.CombinedReason;
        }

        public int? Fiscode { get; set; }

        public string? Lastname { get; set; }

        public string? Firstname { get; set; }

        public string? Birthdate { get; set; }

        public string? Club { get; set; }

        public string? Nation { get; set; }

        public string? Class { get; set; }

        public string? BibJp { get; set; }

        public string? BibCc { get; set; }

        public int? RankCc { get; set; }

        public int? TotalRank { get; set; }

        public decimal? StartPoints { get; set; }

        public TimeOnly? StartTime { get; set; }

        public TimeOnly? FinishTime { get; set; }

        public TimeSpan? Time { get; set; }

        public TimeSpan? TotalTime { get; set; }

        public int? BonusSeconds { get; set; }

        public string? PhotoFinish { get; set; }

        public string? Status { get; set; }

        public string? Reason { get; set; }
    }

    /// <summary>
    /// Columns come out in the order the Map calls run, so the optional blocks always sit between
    /// rankcc and time.
    /// </summary>
    internal sealed class IntermediateCompetitorClassMap : ClassMap<IntermediateCompetitor>
    {
        public IntermediateCompetitorClassMap(bool ccStart, bool kombisprint)
        {
            Map(m => m.Fiscode).Name("fiscode");
            Map(m => m.Lastname).Name("lastname");
            Map(m => m.Firstname).Name("firstname");
            Map(m => m.Birthdate).Name("bd");
            Map(m => m.Club).Name("club");
            Map(m => m.Nation).Name("noc");
            Map(m => m.Class).Name("class");
            Map(m => m.BibJp).Name("bibjp");
            Map(m => m.BibCc).Name("bibcc");
            Map(m => m.RankCc).Name("rankcc");

            // With a cross-country start and no KombiSprint, the file has points but no totals.
            // Without a cross-country start it has totals but no points. KombiSprint always adds
            // totals and bonus seconds, plus points when the start flag is also set.
            if (ccStart)
            {
                Map(m => m.StartPoints).Name("points").TypeConverter<DecimalConverter>();
            }

            if (!ccStart || kombisprint)
            {
                Map(m => m.TotalTime).Name("totaltime").TypeConverter<DeciTimeSpanConverter>();
                Map(m => m.TotalRank).Name("totalrank");
            }

            if (kombisprint)
            {
                Map(m => m.BonusSeconds).Name("bonusseconds");
            }

            // These six columns are written in every layout.
            Map(m => m.Time).Name("time").TypeConverter<DeciTimeSpanConverter>();
            Map(m => m.StartTime).Name("starttime").TypeConverter<TimeOnlyConverter>();
            Map(m => m.FinishTime).Name("finishtime").TypeConverter<MilliTimeOnlyConverter>();
            Map(m => m.PhotoFinish).Name("photofinish");
            Map(m => m.Status).Name("status");
            Map(m => m.Reason).Name("reason");
        }
    }
    }
}
