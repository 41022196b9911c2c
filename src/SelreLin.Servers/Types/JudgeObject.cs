/*
 * Gives XML round-tripping to judge data objects through XmlSerializer. ToXml serializes whatever
 * concrete type the instance is, and FromXml parses a string back into a requested type. The
 * derived classes below set their root element names with XmlRoot. Their public settable
 * properties become child elements named after the properties.
 */
using System.Xml;
using System.Xml.Serialization;

namespace SelreLin.Servers.Types
{
    public abstract class JudgeObject
    {
        /// <summary>
        /// Serializes with GetType() rather than the base type, so the derived class's XmlRoot name
        /// and its own properties are written. The XML declaration is left out, and the single
        /// empty namespace mapping stops the serializer from adding its default xsi and xsd
        /// namespace attributes to the root. For example, a JudgeRound with Order 2 starts with a
        /// bare Round element.
        /// </summary>
        public string ToXml()
        {
            using var stringWriter = new StringWriter();
            var xmlWriterSettings = new XmlWriterSettings {OmitXmlDeclaration = true};
            using XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings);
            var serializer = new XmlSerializer(GetType());
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            serializer.Serialize(xmlWriter, this, ns);
            return stringWriter.ToString();
        }

        /// <summary>
        /// T must match the root element the XML carries, for example JudgeStatus for a Status
        /// root. Any result that is not a T, null included, ends in InvalidOperationException.
        /// </summary>
        public static T FromXml<T>(string xml)
        {
            using var stringReader = new StringReader(xml);
            var serializer = new XmlSerializer(typeof(T));
            var source = serializer.Deserialize(stringReader);
            return source is T value ? value : throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Status snapshot with the current and next bib, gate, round and light stage and time.
    /// Nullable members can be left unset.
    /// </summary>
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
        public int? LightStage { get; set; }
        public int? LightTime { get; set; }
    }

    /// <summary>
    /// Competitor with start order, bib, FIS code, name, comment and six optional body and ski
    /// measurements.
    /// </summary>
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

    /// <summary>
    /// Competitors and Rounds are arrays. Their item elements follow XmlSerializer's array
    /// defaults, not the XmlRoot names given to JudgeCompetitor and JudgeRound.
    /// </summary>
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
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build the object when
        /// deserializing.
        /// </summary>
        public JudgeAlert()
        {
        }

        /// <summary>
        /// Turns each judge type into its numeric value and joins the values with commas. For
        /// example, types numbered 1 and 3 give "1,3", and no arguments give an empty string. The
        /// outer Join receives that single string and returns it unchanged.
        /// </summary>
        public JudgeAlert(params JudgeType[] judges) => Judges = string.Join(",", String.Join(",", judges.Select(x => (int) x)));
        public string? Judges { get; set; }
    }
}
