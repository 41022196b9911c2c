/*
 * Produces a plain-text results summary with one block per selected class: a heading of class and
 * hill name, then the class's scored competitors in rank order, joined by commas. Each entry gives
 * rank, name, club, points and the distances of the competitor's jumps. Blocks are separated by a
 * blank line, and all numbers are formatted with invariant culture.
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
   class TextResultListReportBuilder : CompetitionReportBuilder
   {
      public TextResultListReportBuilder()
      {
         TitleOption = false;
         RoundSelection = MVVM.ListSelectionMode.Multiple;
      }

      public override string GetDefaultTitle(Competition competition)
      {
         return R.CaptionTextResultList.Get();
      }

      public override object GetReport(CompetitionReportContext context)
      {
         Class[] classes = context.Args.Classes;

         var parts = new List<string>();

         foreach (Class c in classes)
         {
            var lines = new List<string>();

            // Ranked competitors come first in rank order and unranked ones last; competitors
            // without SelectedPoints are dropped, so a class where nobody scored prints only its
            // heading.
            foreach (CompetitorComputed competitor in context.Compute[c.Competitors]
                                                             .OrderByNullLast(x => x.SelectedRank)
                                                             .Where(x => x.SelectedPoints != null))
            {
               var distances = new List<string>();
               foreach (Jump jump in context.GetCompetitorJumps(competitor.Model).Where(x => x.Distance != null))
               {
                  if (jump.Distance != null)
                  {
                     distances.Add(jump.Distance.Value.ToString("0.0", CultureInfo.InvariantCulture));
                  }
               }

               // Example: rank 2, points 123.4 and distances 98.5 and 101 give "2. Name Club 123.4
               // (98.5 101.0)"; without a rank the leading empty field leaves a space that Trim
               // removes.
               lines.Add(string.Format(CultureInfo.InvariantCulture,
                                       @"{0} {1} {2} {3:0.0} ({4})",
                                       competitor.SelectedRank == null ? "" : $"{competitor.SelectedRank}.",
                                       competitor.Model.DataCompetitor?.Fullname ?? "",
                                       competitor.Model.DataCompetitor?.Club ?? "",
                                       competitor.SelectedPoints,
                                       string.Join(@" ", distances)).Trim());
            }

            parts.Add(string.Format(CultureInfo.InvariantCulture,
                                    "{0} {1}\n{2}",
                                    c.Name,
                                    c.Hill?.Name ?? "",
                                    string.Join(", ", lines)));
         }

         return string.Join("\n\n", parts);
      }
   }
}
