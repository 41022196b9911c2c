/*
 * A jury member entry that reuses PersonBase for name and nation and writes its jury function as
 * an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class Member : PersonBase
    {
        public Member() { }
        public Member(string lastname, string firstname, string nation, FisJuryFunction function) : base(lastname, firstname, nation)
        {
            Function = function;
        }

        [XmlAttribute]
        public FisJuryFunction Function { get; set; }
    }
}
