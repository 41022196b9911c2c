/*
 * Supplies the types for a tournament report spanning several competitions. TournamentReportArgs
 * carries the details info, the competitions and the trial flag, and TournamentReportContext pairs
 * those args with an EntityLayer. TournamentReportBuilder gives the default title and creates a
 * TournamentReport from a context. TournamentReportBase stores the context for derived reports.
 */
using SelreLin.App.Business;
using SelreLin.App.Reporting.Reports;
using SelreLin.Core.Reporting;
using SelreLin.Localization.Properties;

namespace SelreLin.App.Reporting
{
   public class TournamentReportArgs
   {
      public TournamentReportArgs(ReportDetailsInfo detailsInfo, SelreLin.App.Data.Entities.Competition[] competitions,
                                  bool includeTrial)
      {
         DetailsInfo = detailsInfo;
         Competitions = competitions;
         IncludeTrial = includeTrial;
      }

      public ReportDetailsInfo DetailsInfo { get; }
      public SelreLin.App.Data.Entities.Competition[] Competitions { get; }
      public bool IncludeTrial { get; }
   }

   class TournamentReportBuilder
   {
      public string GetDefaultTitle()
      {
         return R.CaptionResultListReportTitle.Get();
      }

      public TournamentReport GetReport(TournamentReportContext context)
      {
         return new TournamentReport(context);
      }
   }

   class TournamentReportContext
   {
      public TournamentReportContext(TournamentReportArgs args, EntityLayer entityLayer)
      {
         Args = args;
         EntityLayer = entityLayer;
      }

      public TournamentReportArgs Args { get; }
      /// <summary>
      /// Protected, so only subclasses of this context can reach it; reports deriving from
      /// TournamentReportBase see just Args through Context.
      /// </summary>
      protected EntityLayer EntityLayer { get; }
   }

   abstract class TournamentReportBase : SelreLin.Core.Reporting.ReportBase
   {
      protected TournamentReportBase(TournamentReportContext context)
      {
         Context = context;
      }

      internal TournamentReportContext Context { get; }
   }
}
