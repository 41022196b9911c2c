/*
 * Flat competitor record used as the row type for competitor CSV import and export, holding
 * identity, club and nation data, a seed, a tag and optional body measurements. The constructor
 * and SetMeasurements fill these two groups separately, and Female is a derived view over Gender
 * rather than stored data.
 */
using System;
using SelreLin.Core.Data;

namespace SelreLin.Core.ImportExport.Types
{
    public class IntermediateCompetitor
    {
        public IntermediateCompetitor() {}
        /// <summary>
        /// Leaves all measurement fields null; SetMeasurements fills them.
        /// </summary>
        public IntermediateCompetitor(string? firstname, string? lastname, DateTime? birthdate, Gender gender, string? club, string? district, string? team,
            string? nation, int? seed, int? fisCode, string? combinedTag)
        {
            Firstname = firstname;
            Lastname = lastname;
            Birthdate = birthdate;
            Gender = gender;
            Club = club;
            District = district;
            Team = team;
            Nation = nation;
            Seed = seed;
            FISCode = fisCode;
            CombinedTag = combinedTag;
        }

        public int? FISCode { get; set; }
        public string? Firstname { get; set; }
        public string? Lastname { get; set; }
        public DateTime? Birthdate { get; set; }
        public Gender Gender { get; set; }
        public string? Club { get; set; }
        public string? District { get; set; }
        public string? Team { get; set; }
        public string? Nation { get; set; }
        public int? Seed { get; set; }
        public string? CombinedTag { get; set; }

		/// <summary>
		/// Reading never yields null and is true only for Gender.Female, so any other gender reads
		/// as false. Writing null keeps the current Gender, true sets Female and false sets Male.
		/// </summary>
		public bool? Female
		{
			get => Gender == Gender.Female;
			set { if(value != null) Gender = value == true ? Gender.Female : Gender.Male; }
		}

        public decimal? MeasHeight { get; set; }

        public decimal? MeasCrotch { get; set; }

        public decimal? MeasArm { get; set; }

        public decimal? MeasNeck { get; set; }

        public decimal? MeasFoot { get; set; }

        public decimal? MeasSkis { get; set; }

        public DateTime? MeasTime { get; set; }

        public string? MeasComment { get; set; }

        public string? MeasuredBy { get; set; }

        /// <summary>
        /// Overwrites all nine measurement values at once, nulls included, and leaves the identity
        /// fields untouched.
        /// </summary>
        public void SetMeasurements(decimal? measHeight, decimal? measCrotch, decimal? measArm, decimal? measNeck, decimal? measFoot, decimal? measSkis,
            DateTime? measTime, string? measComment, string? measuredBy)
        {
            MeasHeight = measHeight;
            MeasCrotch = measCrotch;
            MeasArm = measArm;
            MeasNeck = measNeck;
            MeasFoot = measFoot;
            MeasSkis = measSkis;
            MeasTime = measTime;
            MeasComment = measComment;
            MeasuredBy = measuredBy;
        }
    }
}
