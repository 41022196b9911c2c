/*
 * XML-serializable judge objects, each with its own root element name: the current status,
 * competitors with their body and ski measurements, rounds, a competition grouping competitors and
 * rounds, and an alert naming judges. All inherit ToXml and FromXml from JudgeObject.
 */
using System.Xml.Serialization;

namespace SelreLin.Servers.Types;

[Serializable]
[XmlRoot("Status")]
public class JudgeStatus : JudgeObject
{
    public long? Timestamp { get; set; }
    public string? Name { get; set; }
    public string? StartTime { get; set; }
    public int Gate { get; set; }
    public string? Round { get; set; }
    public string? Class { get; set; }
    public string? Hill { get; set; }
    public string? Bib { get; set; }
    public string? NextBib { get; set; }
}

[Serializable]
[XmlRoot("Competitor")]
public class JudgeCompetitor : JudgeObject
{
    public int Order { get; set; }
    public string? Bib { get; set; }
    public int? FISCode { get; set; }
    public string? Name { get; set; }
    public string? Comment { get; set; }
    public decimal? Height { get; set; }
    public decimal? Crotch { get; set; }
    public decimal? Arm { get; set; }
    public decimal? Neck { get; set; }
    public decimal? Foot { get; set; }
    public decimal? Skis { get; set; }
}

[Serializable]
[XmlRoot("Round")]
public class JudgeRound : JudgeObject
{
    public int Order { get; set; }
    public string? Name { get; set; }
}

[Serializable]
[XmlRoot("Competition")]
public class JudgeCompetition : JudgeObject
{
    public int Id { get; set; }
    public JudgeCompetitor[]? Competitors { get; set; }
    public JudgeRound[]? Rounds { get; set; }
}

[Serializable]
[XmlRoot("Alert")]
public class JudgeAlert : JudgeObject
{
    public string? Judges { get; set; }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create the object when reading
    /// XML.
    /// </summary>
    public JudgeAlert()
    { } // Keep default constructor

    /// <summary>
    /// Stores the judge types as their integer codes joined by commas, so StyleA and Wind give
    /// "1,8"; with no arguments Judges becomes an empty string.
    /// </summary>
    public JudgeAlert(params JudgeType[] judges)
    {
        Judges = string.Join(",", judges.Select(x => (int)x));
    }
}
