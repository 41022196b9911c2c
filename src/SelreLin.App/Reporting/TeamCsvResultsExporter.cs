/*
 * Writes team competition results to CSV by walking every team class, mapping its name through
 * options.ClassNameMap, and passing each team member to TryAddCompetitor with the team's rank and
 * a rank cap derived from the team count.
 */
using System.Collections.Generic;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;

namespace SelreLin.App.Reporting
{
   public class TeamCsvResultsExporter : CsvResultsExporterBase
   {
      protected override void OnBuild(CsvResultsOptions options, ComputeContext compute, List<Class> classes,
                                      Round round)
      {
         foreach (TeamClass teamClass in compute.Competition.TeamClasses)
         {
            // A null team class name is looked up under the empty-string key.
            string className = options.ClassNameMap[teamClass.Name ?? ""];
            ICollection<JumpingTeam> teams = teamClass.Teams;
            int? maxRank = options.GetMaxRank(teams.Count);
            foreach (JumpingTeam team in teams)
            {
               // Every member of a team gets the team's ConditionalRank, which is null when
               // GetNull finds no computed entry for the team.
               int? rank = compute.GetNull(team)?.ConditionalRank;
               foreach (Competitor competitor in team.Competitors)
               {
                  TryAddCompetitor(options, maxRank, rank, className, competitor);
               }
            }
         }
      }
   }
}
