/*
 * Builds the time text shown in report headers.
 */
using System;
using SelreLin.Core.Properties;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Core.Reporting;

public static class ReportHelpers
{
    public static string FormatStartEndTime(DateTime? startTime, TimeOnly? endTime)
    {
        // No start time gives an empty string; for example, 09:05 with end 17:30 gives "09:05 -
        // 17:30", and without an end just "09:05".
        if (startTime == null) return "";

        var time = $"{startTime:HH:mm}";
        if (endTime != null)
        {
            time += $" - {endTime:HH:mm}";
        }

        return time;
    }

}
