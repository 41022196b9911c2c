/*
 * Row type for cup standings CSV files, holding one competitor's identity, club, nation, cup
 * group, points and status flags. Flags holds FlagEntry values, each with an optional known
 * status, optional custom text and a description.
 */
using System;
using System.Runtime.CompilerServices;
using CsvHelper.Configuration.Attributes;
using SelreLin.Core.Data;
using SelreLin.Lib;

namespace SelreLin.Core.ImportExport.Types
{
    public class IntermediateCupData
    {
        public IntermediateCupData() {}

        /// <summary>
        /// Birthdate, Gender and Female are not set by this constructor.
        /// </summary>
        public IntermediateCupData(int? fisCode, string firstname, string? lastname, string? club, string? district, string? team, string? nation, 
            CupGroup group, int points, FlagEntry[] flags)
        {
            FISCode = fisCode;
            Firstname = firstname;
            Lastname = lastname;
            Club = club;
            District = district;
            Team = team;
            Nation = nation;
            Group = group;
            Points = points;
            Flags = flags;
        }

        public int? FISCode { get; set; }
        public string Firstname { get; set; }
        public string? Lastname { get; set; }
        public DateTime? Birthdate { get; set; }
        public Gender Gender { get; set; }
        public string? Club { get; set; }
        public string? District { get; set; }
        public string? Team { get; set; }
        public string? Nation { get; set; }
        public CupGroup Group { get; set; }
        public int Points { get; set; }
        public FlagEntry[] Flags { get; set; }

		/// <summary>
		/// Here Female is stored on its own and is not tied to Gender, unlike on
		/// IntermediateCompetitor.
		/// </summary>
		[Ignore]
        public bool? Female { get; set; }

        public record FlagEntry(KnownStatusFlags? KnownStatus, string? CustomStatus, string? Description);
    }
}
