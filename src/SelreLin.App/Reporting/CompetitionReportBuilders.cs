/*
 * Defines the concrete competition report builders as CompetitionReportBuilder subclasses. Most of
 * them use their constructor to set title, class, round and lap selection modes, time flags and
 * the report options they offer. In overrides they return a localized default title, sometimes a
 * default header, and the report object. GetReport receives a CompetitionReportContext and picks
 * the report class, in several builders by checking an option in context.Args or the competition's
 * combined format and flags. The three stub classes override no method, so their titles and
 * reports are inherited from the base class.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Reports;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;

namespace SelreLin.App.Reporting
{
   /// <summary>
   /// Only turns off the title option; class and round selection keep their inherited values.
   /// </summary>
   class ClassesReportBuilderStub : CompetitionReportBuilder
   {
      public ClassesReportBuilderStub()
      {
         TitleOption = false;
      }
   }

   /// <summary>
   /// Differs from ClassesReportBuilderStub only in limiting round selection to a single round.
   /// </summary>
   class ClassesRoundReportBuilderStub : CompetitionReportBuilder
   {
      public ClassesRoundReportBuilderStub()
      {
         TitleOption = false;
         RoundSelection = MVVM.ListSelectionMode.Single;
      }
   }

   /// <summary>
   /// Round-only variant: classes cannot be picked at all and exactly one round is chosen.
   /// </summary>
   class RoundReportBuilderStub : CompetitionReportBuilder
   {
      public RoundReportBuilderStub()
      {
         TitleOption = false;
         ClassSelection = MVVM.ListSelectionMode.None;
         RoundSelection = MVVM.ListSelectionMode.Single;
      }
   }

   /// <summary>
   /// Judge list for a single round, without a title option, offering the ShowNames and IncludeDns
   /// options.
   /// </summary>
   class JudgeListReportBuilder : CompetitionReportBuilder
   {
      public JudgeListReportBuilder()
      {
         TitleOption = false;

         RoundSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.ShowNames, ReportOption.IncludeDns);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionJudgeListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JudgeListReport(context);
      }
   }

   /// <summary>
   /// Judge protocol over one or more rounds with the end time flag on; the Vertical option it
   /// offers switches layouts in GetReport.
   /// </summary>
   class JudgeProtocolReportBuilder : CompetitionReportBuilder
   {
      public JudgeProtocolReportBuilder()
      {
         UseEndTime = true;
         RoundSelection = MVVM.ListSelectionMode.Multiple;
         AddOptions(ReportOption.ShowNation, ReportOption.Vertical);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionJudgeReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         // Comparing with true means only an explicit true selects the vertical layout; any other
         // result, null included if the option type allows it, gives the horizontal
         // JudgeProtocolReport.
         return context.Args.GetOption(ReportOption.Vertical) == true
            ? new JudgeProtocolVerticalReport(context)
            : new JudgeProtocolReport(context);
      }
   }

   /// <summary>
   /// Club list with inherited selection settings, offering license, license age and nation
   /// columns.
   /// </summary>
   class ClubListReportBuilder : CompetitionReportBuilder
   {
      public ClubListReportBuilder()
      {
         AddOptions(ReportOption.License, ReportOption.LicenseAge, ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionClubList.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new ClubReport(context);
      }
   }

   /// <summary>
   /// Same constructor settings as ClubListReportBuilder, but produces TeamReport.
   /// </summary>
   class TeamListReportBuilder : CompetitionReportBuilder
   {
      public TeamListReportBuilder()
      {
         AddOptions(ReportOption.License, ReportOption.LicenseAge, ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionTeamList.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new TeamReport(context);
      }
   }

   /// <summary>
   /// Has no constructor, so all selection modes, flags and options stay at their inherited values.
   /// </summary>
   class NationListReportBuilder : CompetitionReportBuilder
   {
      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionNationList.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new NationReport(context);
      }
   }

   /// <summary>
   /// Jumping start list for one round with the widest option set of the start lists here; it also
   /// overrides the default header with the start-list comment template.
   /// </summary>
   class StartListReportBuilder : CompetitionReportBuilder
   {
      public StartListReportBuilder()
      {
         RoundSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.IncludeDns, ReportOption.StartTime, ReportOption.Seeding, ReportOption.UnusedBibs,
                    ReportOption.ShowK, ReportOption.ShowNation, ReportOption.ShowFis);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionStartListReportTitle.Get();
      }

      public override string GetDefaultHeader(Competition competition)
      {
         return R.ReportTemplateStartListComment.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JumpingStartlistReport(context);
      }
   }

   /// <summary>
   /// Shares the start-list title but overrides no header and offers only the DNS, start time and
   /// nation options.
   /// </summary>
   class StartListCrotchReportBuilder : CompetitionReportBuilder
   {
      public StartListCrotchReportBuilder()
      {
         RoundSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.IncludeDns, ReportOption.StartTime, ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionStartListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JumpingStartlistCrotchReport(context);
      }
   }

   /// <summary>
   /// Start list for equipment measurement: offers EquipmentStatus in place of the nation and FIS
   /// options.
   /// </summary>
   class StartListMeasurementsReportBuilder : CompetitionReportBuilder
   {
      public StartListMeasurementsReportBuilder()
      {
         RoundSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.IncludeDns, ReportOption.StartTime, ReportOption.EquipmentStatus);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionStartListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JumpingStartlistMeasurementsReport(context);
      }
   }

   /// <summary>
   /// Individual jumping results over multiple rounds with the end time flag on; ModeCcClasses is
   /// offered here but not by the team result list.
   /// </summary>
   class ResultListReportBuilder : CompetitionReportBuilder
   {
      public ResultListReportBuilder()
      {
         UseEndTime = true;
         RoundSelection = MVVM.ListSelectionMode.Multiple;
         AddOptions(ReportOption.Signature, ReportOption.IncludeDns, ReportOption.StartTime, ReportOption.Speed,
                    ReportOption.Wind, ReportOption.UnrankedOrder, ReportOption.ShowNation, ReportOption.Statistics,
                    ReportOption.Weather, ReportOption.ModeCcClasses);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionResultListReportTitle.Get();
      }

      public override string GetDefaultHeader(Competition competition)
      {
         return R.ReportTemplateResultListComment.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JumpingResultsReport(context);
      }
   }

   /// <summary>
   /// Returns the same JumpingStartlistReport as StartListReportBuilder, so the two differ only in
   /// their options: Seeding, UnusedBibs and ShowK are not offered here.
   /// </summary>
   class StartListTeamsReportBuilder : CompetitionReportBuilder
   {
      public StartListTeamsReportBuilder()
      {
         RoundSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.IncludeDns, ReportOption.StartTime, ReportOption.ShowNation, ReportOption.ShowFis);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionStartListReportTitle.Get();
      }

      public override string GetDefaultHeader(Competition competition)
      {
         return R.ReportTemplateStartListComment.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JumpingStartlistReport(context);
      }
   }

   /// <summary>
   /// Same options as ResultListReportBuilder minus ModeCcClasses, producing
   /// JumpingTeamResultsReport.
   /// </summary>
   class ResultListTeamsReportBuilder : CompetitionReportBuilder
   {
      public ResultListTeamsReportBuilder()
      {
         UseEndTime = true;
         RoundSelection = MVVM.ListSelectionMode.Multiple;
         AddOptions(ReportOption.Signature, ReportOption.IncludeDns, ReportOption.StartTime, ReportOption.Speed,
                    ReportOption.Wind, ReportOption.UnrankedOrder, ReportOption.ShowNation, ReportOption.Statistics,
                    ReportOption.Weather);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionResultListReportTitle.Get();
      }

      public override string GetDefaultHeader(Competition competition)
      {
         return R.ReportTemplateResultListComment.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new JumpingTeamResultsReport(context);
      }
   }

   /// <summary>
   /// Lane list restricted to a single selected class, offering the Big and nation options.
   /// </summary>
   class LaneListReportBuilder : CompetitionReportBuilder
   {
      public LaneListReportBuilder()
      {
         ClassSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.Big, ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionLaneList.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new CcLaneReport(context);
      }
   }

   /// <summary>
   /// Combined-competition start list with the CC start time flag; the title switches to the lap
   /// variant when EnableLaps is set.
   /// </summary>
   class StartListCombinedReportBuilder : CompetitionReportBuilder
   {
      public StartListCombinedReportBuilder()
      {
         UseCcStartTime = true;
         AddOptions(ReportOption.IncludeCombinedDns, ReportOption.StartTime, ReportOption.ShowNation,
                    ReportOption.ShowTags);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return competition.EnableLaps
            ? R.CaptionCcLapStartListReportTitle.Get()
            : R.CaptionCcStartListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         // Order matters: the mass-start format is checked first, so a mass-start competition with
         // combined teams enabled still gets MassStartStartlistReport; otherwise teams give
         // CcTeamStartlistReport and everything else CcStartlistReport.
         if (context.Args.Competition.CombinedFormat == CombinedFormat.MassStart)
         {
            return new MassStartStartlistReport(context);
         }

         if (context.Args.Competition.EnableCombinedTeams)
         {
            return new CcTeamStartlistReport(context);
         }

         return new CcStartlistReport(context);
      }
   }

   /// <summary>
   /// Kombisprint results use MassStartResultsReport with true as the second argument, while
   /// ResultListCombinedReportBuilder passes false.
   /// </summary>
   class ResultListKombisprintReportBuilder : CompetitionReportBuilder
   {
      public ResultListKombisprintReportBuilder()
      {
         UseCcStartTime = true;
         UseEndTime = true;
         AddOptions(ReportOption.Signature, ReportOption.IncludeCombinedDns, ReportOption.StartTime,
                    ReportOption.ShowNation, ReportOption.Statistics);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionCcResultListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new MassStartResultsReport(context, true);
      }
   }

   class ResultListCombinedReportBuilder : CompetitionReportBuilder
   {
      public ResultListCombinedReportBuilder()
      {
         UseCcStartTime = true;
         UseEndTime = true;
         AddOptions(ReportOption.Signature, ReportOption.IncludeCombinedDns, ReportOption.StartTime,
                    ReportOption.ShowNation, ReportOption.Statistics);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return competition.EnableLaps
            ? R.CaptionCcLapResultListReportTitle.Get()
            : R.CaptionCcResultListReportTitle.Get();
      }

      /// <summary>
      /// Keys on CrossCountryStart rather than on CombinedFormat.MassStart as the combined start
      /// list does; that flag wins over EnableCombinedTeams, then teams get CcTeamResultsReport and
      /// all other cases CcResultsReport.
      /// </summary>
      public override object GetReport(CompetitionReportContext context)
      {
         if (context.Args.Competition.CrossCountryStart)
         {
            return new MassStartResultsReport(context, false);
         }

         if (context.Args.Competition.EnableCombinedTeams)
         {
            return new CcTeamResultsReport(context);
         }

         return new CcResultsReport(context);
      }
   }

   /// <summary>
   /// Total results with CC start and end time flags, offering signature, DNS, start time and
   /// nation options.
   /// </summary>
   class ResultListTotalReportBuilder : CompetitionReportBuilder
   {
      public ResultListTotalReportBuilder()
      {
         UseCcStartTime = true;
         UseEndTime = true;
         AddOptions(ReportOption.Signature, ReportOption.IncludeCombinedDns, ReportOption.StartTime,
                    ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionCcTotalResultListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         return new TotalResultsReport(context);
      }
   }

   /// <summary>
   /// Per-lap start list for one selected lap, using the lap start time flag.
   /// </summary>
   class StartListLapReportBuilder : CompetitionReportBuilder
   {
      public StartListLapReportBuilder()
      {
         UseLapStartTime = true;
         LapSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionLapStartListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         // SuperSprint, SingleJumpPrependScores and Boenisch share SuperLapStartlistReport and
         // KombiSprint has its own; any other format, for example MassStart, throws
         // NotImplementedException.
         return context.Args.Competition.CombinedFormat switch
                {
                   CombinedFormat.SuperSprint or CombinedFormat.SingleJumpPrependScores or CombinedFormat.Boenisch => new SuperLapStartlistReport(context),
                   CombinedFormat.KombiSprint => new KombiLapStartlistReport(context),
                   _ => throw new NotImplementedException()
                };
      }
   }

   /// <summary>
   /// Per-lap results for one selected lap with lap start and end time flags.
   /// </summary>
   class ResultListLapReportBuilder : CompetitionReportBuilder
   {
      public ResultListLapReportBuilder()
      {
         UseLapStartTime = true;
         UseEndTime = true;
         LapSelection = MVVM.ListSelectionMode.Single;
         AddOptions(ReportOption.ShowNation);
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionLapResultListReportTitle.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         // Same format split as the lap start list: SuperSprint, SingleJumpPrependScores and
         // Boenisch give SuperLapResultsReport, KombiSprint gives KombiLapResultsReport, and other
         // formats throw NotImplementedException.
         return context.Args.Competition.CombinedFormat switch
                {
                   CombinedFormat.SuperSprint or CombinedFormat.SingleJumpPrependScores or CombinedFormat.Boenisch => new SuperLapResultsReport(context),
                   CombinedFormat.KombiSprint => new KombiLapResultsReport(context),
                   _ => throw new NotImplementedException()
                };
      }
   }
}
