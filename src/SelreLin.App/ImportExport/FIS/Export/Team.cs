/*
 * Team identity for a ranked entry. A null fiscode becomes an empty string through
 * Nullable<int>.ToString, while name and nation are stored as given.
 */
using System;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class Team
    {
        public Team() { }

        public Team(int? fiscode, string teamname, string nation)
        {
            Fiscode = fiscode.ToString();
            Teamname = teamname;
            Nation = nation;
        }

        public string Fiscode { get; set; }
        public string Teamname { get; set; }
        public string Nation { get; set; }
    }
}
