/*
 * Holds process-wide values for a fixed set of report options, ShowNation, Statistics and Weather,
 * all starting false, read through TryGet and changed through TryUpdate.
 */
using System.Collections.Generic;

namespace SelreLin.App.Reporting
{
   public static class GlobalReportOptions
   {
      private static readonly Dictionary<ReportOption, bool> Options = new()
                                                                       {
                                                                          [ReportOption.ShowNation] = false,
                                                                          [ReportOption.Statistics] = false,
                                                                          [ReportOption.Weather] = false,
                                                                       };

      public static bool? TryGet(ReportOption option)
      {
         // Returns null for any option outside these three keys, so callers can tell an option
         // that is not global from one set to false.
         return Options.TryGetValue(option, out bool value) ? value : null;
      }

      public static void TryUpdate(Dictionary<ReportOption, bool> optionValues)
      {
         foreach (var (key, value) in optionValues)
         {
            // Keys not already present are ignored, so the dictionary's key set never grows.
            if (Options.ContainsKey(key))
            {
               Options[key] = value;
            }
         }
      }
   }
}
