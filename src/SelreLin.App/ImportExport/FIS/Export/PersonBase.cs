/*
 * Shared name and nation fields for jury and judge entries. First and last names pass through
 * FoldToASCII, nulls stay null, and the nation is stored unchanged.
 */
using SelreLin.Lib.Extensions;
using System;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class PersonBase
    {
        public PersonBase() { }

        public PersonBase(string lastname, string firstname, string nation)
        {
            Lastname = lastname?.FoldToASCII();
            Firstname = firstname?.FoldToASCII();
            Nation = nation;
        }

        public string Lastname { get; set; }

        public string Firstname { get; set; }

        public string Nation { get; set; }
    }
}
