/*
 * Produces a plain-text team ranking from all teams of the competition, since class selection is
 * disabled. Teams are grouped by team class, and each group becomes one comma-joined ranking line.
 * Lines that are not blank are joined with a blank line between them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;

namespace SelreLin.App.Reporting
{
   class TextResultListTeamsReportBuilder : CompetitionReportBuilder
   {
      public TextResultListTeamsReportBuilder()
      {
         TitleOption = false;
         RoundSelection = MVVM.ListSelectionMode.Multiple;
         ClassSelection = MVVM.ListSelectionMode.None;
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionTextResultList.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         // Teams with a null TeamClass form a group of their own.
         IEnumerable<string> parts = context.Args.Competition.JumpingTeams.GroupBy(x => x.TeamClass)
                                            .Select(x => GetRankingString(context.Compute[x]));
         return string.Join("\n\n", parts.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray());
      }

      private string GetRankingString(IEnumerable<TeamComputed> teams)
      {
         var contents = new List<string>();
         foreach (TeamComputed team in teams.OrderByNullLast(x => x.SelectedRank))
         {
            IEnumerable<string> competitors =
               team.Model.Competitors.OrderByNullLast(x => x.GroupBib).Select(x => x.DataCompetitor?.Fullname);
            // Teams ranked 4th or lower lose their member list. Ranks 1 to 3 and unranked teams,
            // where a null rank compares false with 3, list their members in GroupBib order.
            // Example: rank 2 gives "2. Team 250.0 (A, B)" and rank 5 gives "5. Team 240.0".
            if (team.SelectedRank > 3)
            {
               contents.Add(string.Format(CultureInfo.InvariantCulture,
                                          @"{0} {1} {2:0.0}",
                                          team.SelectedRank == null ? "" : $"{team.SelectedRank}.",
                                          team.Model.Name, team.SelectedPoints)
                                   .Trim());
            }
            else
            {
               contents.Add(string.Format(CultureInfo.InvariantCulture,
                                          @"{0} {1} {2:0.0} ({3})",
                                          team.SelectedRank == null ? "" : $"{team.SelectedRank}.",
                                          team.Model.Name, team.SelectedPoints,
                                          string.Join(", ", competitors))
                                   .Trim());
            }
         }

         return string.Join(", ", contents);
      }
   }
}
