/*
 * Holds one athlete's identity for the results export. The constructor turns nullable numbers into
 * text, and a null fiscode or year of birth becomes an empty string.
 */
using SelreLin.Lib.Extensions;
using System;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class Competitor
    {
        public Competitor() { }

        public Competitor(int? fiscode, string lastname, string firstname, FisPersonGender? gender, string nation, int? yearofbirth, string clubname)
        {
            Fiscode = fiscode.ToString();
            Lastname = lastname;
            Firstname = firstname;
            Gender = gender;
            Nation = nation;
            Yearofbirth = yearofbirth.ToString();
            // Only the club name goes through FoldToASCII. Last and first names are kept as given,
            // and a null club name stays null.
            Clubname = clubname?.FoldToASCII();
        }

        public string Fiscode { get; set; }

        public string Lastname { get; set; }

        public string Firstname { get; set; }

        public FisPersonGender? Gender { get; set; }

        public string Nation { get; set; }

        public string Yearofbirth { get; set; }

        public string Clubname { get; set; }
    }
}
