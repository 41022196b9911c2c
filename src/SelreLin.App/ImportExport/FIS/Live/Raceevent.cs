/*
 * Describes the raceevent part of a live timing message for XmlSerializer. Each list maps to
 * repeated child elements named by its XmlElement attribute with no wrapper element, so an empty
 * list writes nothing. The nested entry types all carry the bib of the competitor the entry refers
 * to.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelreLin.App.ImportExport.FIS.Live;

/// <summary>
///     Ski Jumping Events DTD
/// </summary>
[Serializable]
public class Raceevent
{
    [XmlElement("nextstart")]
    public List<Nextstart> NextstartList { get; set; } = new();

    [XmlElement("start")]
    public List<Start> StartList { get; set; } = new();

    [XmlElement("inter")]
    public List<Inter> InterList { get; set; } = new();

    [XmlElement("finish")]
    public List<Finish> FinishList { get; set; } = new();

    [XmlElement("ff")]
    public List<PhotoFinish> PhotoFinishList { get; set; } = new();

    [XmlElement("speed")]
    public List<Speed> SpeedList { get; set; } = new();

    [XmlElement("judge")]
    public List<Judge> JudgeList { get; set; } = new();

    /// <summary>
    /// PointsRank is used for judgetotal, points and cumul alike, so only the element name tells
    /// these entries apart.
    /// </summary>
    [XmlElement("judgetotal")]
    public List<PointsRank> JudgetotalList { get; set; } = new();

    [XmlElement("length")]
    public List<Length> LengthList { get; set; } = new();

    [XmlElement("windcompensation")]
    public List<Windcompensation> WindcompensationList { get; set; } = new();

    [XmlElement("gatecompensation")]
    public List<Gatecompensation> GatecompensationList { get; set; } = new();

    [XmlElement("tobeat")]
    public List<JumpTobeat> JumpTobeatList { get; set; } = new();

    [XmlElement("points")]
    public List<PointsRank> PointsList { get; set; } = new();

    [XmlElement("cumul")]
    public List<PointsRank> CumulList { get; set; } = new();

    /// <summary>
    /// Status entries such as dnf, dns, q and dq need only a bib, so they use the base type
    /// directly.
    /// </summary>
    [XmlElement("dnf")]
    public List<BibAttributeBase> DnfList { get; set; } = new();

    [XmlElement("dns")]
    public List<BibAttributeBase> DnsList { get; set; } = new();

    [XmlElement("nps")]
    public List<BibAttributeBase> NpsList { get; set; } = new();

    [XmlElement("q")]
    public List<BibAttributeBase> QualifiedList { get; set; } = new();

    [XmlElement("nq")]
    public List<BibAttributeBase> NotQualifiedList { get; set; } = new();

    [XmlElement("dq")]
    public List<BibAttributeBase> DsqList { get; set; } = new();

    /// <summary>
    /// Base for every entry: bib and correction are written as attributes of the entry's own
    /// element, for example bib 12 gives bib="12".
    /// </summary>
    public class BibAttributeBase
    {
        [XmlAttribute]
        public int bib { get; set; }

        /// <summary>
        /// Written as an attribute only when set; a null correction leaves it out.
        /// </summary>
        [XmlAttribute]
        public string? correction { get; set; }
    }

    public class Nextstart : BibAttributeBase;

    public class Start : BibAttributeBase;

    public class Inter : BibAttributeBase
    {
        [XmlAttribute]
        public int i { get; set; }

        /// <summary>
        /// Properties without XmlAttribute become child elements, so time and diff are nested
        /// elements rather than attributes.
        /// </summary>
        public string? time { get; set; }

        public string? diff { get; set; }

        /// <summary>
        /// Defaults to 1, and as an int it is always written.
        /// </summary>
        [XmlAttribute]
        public int precision { get; set; } = 1;
    }

    public class Finish : BibAttributeBase
    {
        public string? time { get; set; }

        public string? diff { get; set; }

        /// <summary>
        /// Unlike PointsRank.rank, this int is always written, including 0 when it was never set.
        /// </summary>
        public int rank { get; set; }

        public string? rankindex { get; set; }

        public string? orderindex { get; set; }

        [XmlAttribute]
        public int precision { get; set; } = 1;
    }

    public class PhotoFinish : BibAttributeBase;

    public class Speed : BibAttributeBase
    {
        /// <summary>
        /// Written as a speed child element, while s is an attribute that defaults to 1.
        /// </summary>
        public decimal speed { get; set; }

        [XmlAttribute]
        public int s { get; set; } = 1;
    }

    public class Judge : BibAttributeBase
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances.
        /// </summary>
        public Judge()
        {
        }

        public Judge(int bib, int j, decimal points, bool discard)
        {
            this.bib = bib;
            this.j = j;
            this.points = points;

            // Only a discarded score gets an empty discard element; otherwise discard stays null
            // and no element is written.
            if (discard)
                this.discard = new Discard();
        }

        [XmlAttribute]
        public int j { get; set; }

        public decimal points { get; set; }

        public Discard? discard { get; set; }

        public class Discard;
    }

    public class Length : BibAttributeBase
    {
        public decimal length { get; set; }

        public decimal diff { get; set; }

        public decimal points { get; set; }
    }

    public class Gatecompensation : BibAttributeBase
    {
        public decimal gate { get; set; }
        public decimal points { get; set; }
    }

    public class Windcompensation : BibAttributeBase
    {
        public decimal wind { get; set; }

        public decimal points { get; set; }
    }

    public class JumpTobeat : BibAttributeBase
    {
        public decimal distance { get; set; }
    }

    public class PointsRank : BibAttributeBase
    {
        public decimal points { get; set; }

        /// <summary>
        /// Being a string, a null rank is left out of the XML instead of being written as 0.
        /// </summary>
        public string? rank { get; set; }
    }
}
