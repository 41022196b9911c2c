namespace SelreLin.App.Reporting;

/// <summary>How many ranked competitors per class the CSV results hold (CsvResultsOptions.GetMaxRank).</summary>
public enum NumCompetitorsMode
{
    All,
    OneThird,
    Custom,
}
