/*
 * Abstract base for one kind of competition report. A subclass sets the protected-set flags and
 * selection modes in its constructor to describe which inputs the report dialog should offer, and
 * registers its options through AddOptions. Saved keeps the user's last choices between runs.
 * GetReport throws NotSupportedException unless overridden, the default title is empty, and the
 * header falls back to the title.
 */
using SelreLin.App.Data.Entities;
using SelreLin.MVVM;
using System.Collections.Generic;

namespace SelreLin.App.Reporting
{
    internal abstract class CompetitionReportBuilder
    {
        public bool TitleOption { get; protected set; } = true;
        public bool UseEndTime { get; protected set; }
        public bool UseCcStartTime { get; protected set; }
        public bool UseLapStartTime { get; protected set; }
        /// <summary>
        /// Classes default to multiple selection; rounds and laps keep the enum's default value
        /// unless a subclass sets them.
        /// </summary>
        public ListSelectionMode ClassSelection { get; protected set; } = ListSelectionMode.Multiple;
        public ListSelectionMode RoundSelection { get; protected set; }
        public ListSelectionMode LapSelection { get; protected set; }
        public List<ReportOption> AvailableOptions { get; } = new List<ReportOption>();

        public SavedSettings Saved { get; } = new SavedSettings();

        public virtual string GetDefaultTitle(Competition competition) => "";
        public virtual string GetDefaultHeader(Competition competition) => GetDefaultTitle(competition);
        public virtual object GetReport(CompetitionReportContext context) => throw new System.NotSupportedException();

        /// <summary>
        /// Appends in call order with no duplicate check, so registering an option twice lists it
        /// twice.
        /// </summary>
        protected void AddOptions(params ReportOption[] options)
        {
            AvailableOptions.AddRange(options);
        }

        public class SavedSettings
        {
            public int[] ClassIds { get; set; }
            public int[] RoundIds { get; set; }
            public int? LapIndex { get; set; }

            public bool? GetOption(ReportOption option)
                => OptionValues.TryGetValue(option, out var value) ? value : null;

            /// <summary>
            /// Ids and lap are replaced outright, but option values are merged: keys missing from
            /// optionValues keep their previous value. For example, passing only {Wind: false}
            /// leaves License still true.
            /// </summary>
            public void Update(int[] classIds, int[] roundIds, int? lapIndex, Dictionary<ReportOption, bool> optionValues)
            {
                ClassIds = classIds;
                RoundIds = roundIds;
                LapIndex = lapIndex;

                foreach (var item in optionValues)
                {
                    OptionValues[item.Key] = item.Value;
                }
            }

            /// <summary>
            /// Every listed option starts as true; an option not in this table reads as null from
            /// GetOption until Update stores a value for it.
            /// </summary>
            public Dictionary<ReportOption, bool> OptionValues { get; } = new()
            {
                { ReportOption.License, true },
                { ReportOption.StartTime, true },
                { ReportOption.Seeding, true },
                { ReportOption.ShowNames, true },
                { ReportOption.IncludeDns, true },
                { ReportOption.IncludeCombinedDns, true },
                { ReportOption.EquipmentStatus, true },
                { ReportOption.Wind, true },
                { ReportOption.ShowK, true }
            };
        }
    }
}
