/*
 * Plain mutable container of settings values, read and written directly by callers, with no
 * validation or logic of its own.
 */
using System;

namespace SelreLin.App.ImportExport.FIS.Export
{
    public class FisXmlSettings
    {
        public FisSector Sector { get; set; }
        public FisRaceGender Gender { get; set; }

        public int Season {  get; set; }

        public int Codex { get; set; }

        public string Nation { get; set; }

        public string Category { get; set; }
        public string Discipline { get; set; }
        public FisType Type { get; set; }
        public FisHill Hill { get; set; }
        public YesNo Plastic { get; set; }
        /// <summary>
        /// Both arrays start empty, not null, so enumerating them before assignment yields nothing.
        /// </summary>
        public Member[] Jury { get; set; } = [];
        public Member[] Members { get; set; } = [];

    }
}
