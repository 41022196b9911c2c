/*
 * A judge entry that takes name and nation from PersonBase and writes its judging function as a
 * Function attribute.
 */
using System;
using System.Xml.Serialization;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class Judges : PersonBase
    {
        public Judges() { }
        public Judges(string lastname, string firstname, string nation, FisJudgeFunction function) : base(lastname, firstname, nation)
        {
            Function = function;
        }

        [XmlAttribute]
        public FisJudgeFunction Function { get; set; }
    }
}
