/*
 * Stores the officials of one hill in one competition as numbered string and flag columns, with
 * index-based accessors that resolve the column by reflection on its property name. Designation,
 * Person and Jury use suffixes 1 to 7, while judges use letters A to E. CopyFrom moves the judge
 * count and all official columns but leaves the keys and navigations alone.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Xml.Serialization;
using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

/// <summary>Officials of one hill in one competition: 7 jury/official slots (index 0..6) and judges A..E (index 0..4).</summary>
[Serializable]
[Table("HillsInfo")]
public class HillInfo : EntityBase
{
    /// <summary>
    /// Parameterless constructor, needed by XmlSerializer.
    /// </summary>
    public HillInfo()
    {
    }

    public HillInfo(Competition competition, Hill hill, int numJudges) : this()
    {
        Competition = competition;
        Hill = hill;
        NumJudges = numJudges;
    }

    [ForeignKey(nameof(Competition))]
    public int CompetitionId { get; set => SetProperty(ref field, value); }
    [ForeignKey(nameof(Hill))]
    public int HillId { get; set => SetProperty(ref field, value); }
    public int NumJudges { get; set => SetProperty(ref field, value); }

    public string Designation1 { get; set => SetProperty(ref field, value); }
    public string Designation2 { get; set => SetProperty(ref field, value); }
    public string Designation3 { get; set => SetProperty(ref field, value); }
    public string Designation4 { get; set => SetProperty(ref field, value); }
    public string Designation5 { get; set => SetProperty(ref field, value); }
    public string Designation6 { get; set => SetProperty(ref field, value); }
    public string Designation7 { get; set => SetProperty(ref field, value); }
    public string Person1 { get; set => SetProperty(ref field, value); }
    public string Person2 { get; set => SetProperty(ref field, value); }
    public string Person3 { get; set => SetProperty(ref field, value); }
    public string Person4 { get; set => SetProperty(ref field, value); }
    public string Person5 { get; set => SetProperty(ref field, value); }
    public string Person6 { get; set => SetProperty(ref field, value); }
    public string Person7 { get; set => SetProperty(ref field, value); }
    public bool Jury1 { get; set => SetProperty(ref field, value); }
    public bool Jury2 { get; set => SetProperty(ref field, value); }
    public bool Jury3 { get; set => SetProperty(ref field, value); }
    public bool Jury4 { get; set => SetProperty(ref field, value); }
    public bool Jury5 { get; set => SetProperty(ref field, value); }
    public bool Jury6 { get; set => SetProperty(ref field, value); }
    public bool Jury7 { get; set => SetProperty(ref field, value); }
    public string JudgeA { get; set => SetProperty(ref field, value); }
    public string JudgeB { get; set => SetProperty(ref field, value); }
    public string JudgeC { get; set => SetProperty(ref field, value); }
    public string JudgeD { get; set => SetProperty(ref field, value); }
    public string JudgeE { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Navigations are left out of the XML, so a serialized entry carries only the ids and
    /// officials.
    /// </summary>
    [XmlIgnore]
    public virtual Competition Competition { get; set => SetProperty(ref field, value); }
    [XmlIgnore]
    public virtual Hill Hill { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Builds the property name from prefix and index: Judge with index 2 gives JudgeC, and Person
    /// with index 2 gives Person3. An index with no such property, such as Person with 7 (Person8)
    /// or a negative one, throws ArgumentOutOfRangeException.
    /// </summary>
    private static PropertyInfo Slot(string prefix, int index) =>
        typeof(HillInfo).GetProperty(prefix + (prefix == "Judge" ? ((char)('A' + index)).ToString() : (index + 1).ToString()))
        ?? throw new ArgumentOutOfRangeException(nameof(index));

    /// <summary>
    /// Each accessor call looks up the property again through reflection.
    /// </summary>
    public string GetDesignation(int index) => (string)Slot("Designation", index).GetValue(this);
    public string GetPerson(int index) => (string)Slot("Person", index).GetValue(this);
    public bool GetJury(int index) => (bool)Slot("Jury", index).GetValue(this);
    public void SetDesignation(int index, string value) => Slot("Designation", index).SetValue(this, value);
    public void SetPerson(int index, string value) => Slot("Person", index).SetValue(this, value);
    public void SetJury(int index, bool value) => Slot("Jury", index).SetValue(this, value);
    public void SetJudge(int index, string value) => Slot("Judge", index).SetValue(this, value);

    /// <summary>Copies the officials (not competition and hill).</summary>
    public void CopyFrom(HillInfo from)
    {
        NumJudges = from.NumJudges;
        // Name[..^1] drops the last character, so this picks slot properties such as Person3 or
        // JudgeE but not NumJudges, the ids or the navigations.
        foreach (var p in typeof(HillInfo).GetProperties().Where(p => p.Name[..^1] is "Designation" or "Person" or "Jury" or "Judge"))
            p.SetValue(this, p.GetValue(from));
    }
}
