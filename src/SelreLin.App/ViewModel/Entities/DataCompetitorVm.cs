/*
 * Wraps a competitor entity for the view layer, with almost every property reading and writing the
 * matching member of Model directly. Seed and FISCode are validated with PositiveInt(true), and
 * the six body measurements with PositiveDecimal(true). Only MinimumWeight is computed in the view
 * model itself: it is derived from two measurement properties by DataHelpers, and its DependsOn
 * names those two view-model properties as its sources. Fullname and FisFullname are read-only and
 * come straight from the entity.
 */
using SelreLin.Core.Data;
using SelreLin.Lib;
using System;
using SelreLin.App.Data.Entities;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities
{
    [Serializable]
    public class DataCompetitorVm : EntityViewModel<DataCompetitor>
    {
        [DependsOn]
        public string Firstname { get { return Model.Firstname; } set { Model.Firstname = value; } }
        [DependsOn]
        public string Lastname { get { return Model.Lastname; } set { Model.Lastname = value; } }
        [DependsOn]
        public string FisFirstname { get { return Model.FisFirstname; } set { Model.FisFirstname = value; } }
        [DependsOn]
        public string FisLastname { get { return Model.FisLastname; } set { Model.FisLastname = value; } }
        [DependsOn]
        public DateTime? Birthdate { get { return Model.Birthdate; } set { Model.Birthdate = value; } }
        [DependsOn]
        public string Club { get { return Model.Club; } set { Model.Club = value; } }
        [DependsOn]
        public string District { get { return Model.District; } set { Model.District = value; } }
        [DependsOn]
        public string Team { get { return Model.Team; } set { Model.Team = value; } }
        [DependsOn]
        public string Nation { get { return Model.Nation; } set { Model.Nation = value; } }
        [DependsOn]
        public Gender Gender { get { return Model.Gender; } set { Model.Gender = value; } }
        [PositiveInt(true)]
        [DependsOn]
        public int? Seed { get { return Model.Seed; } set { Model.Seed = value; } }
        [PositiveInt(true)]
        [DependsOn]
        public int? FISCode { get { return Model.FISCode; } set { Model.FISCode = value; } }
        [DependsOn]
        public string EwoxxCode { get { return Model.EwoxxCode; } set { Model.EwoxxCode = value; } }
        [DependsOn]
        public string CombinedTag { get { return Model.CombinedTag; } set { Model.CombinedTag = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? MeasHeight { get { return Model.MeasHeight; } set { Model.MeasHeight = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? MeasCrotch { get { return Model.MeasCrotch; } set { Model.MeasCrotch = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? MeasArm { get { return Model.MeasArm; } set { Model.MeasArm = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? MeasNeck { get { return Model.MeasNeck; } set { Model.MeasNeck = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? MeasFoot { get { return Model.MeasFoot; } set { Model.MeasFoot = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? MeasSkis { get { return Model.MeasSkis; } set { Model.MeasSkis = value; } }
        [DependsOn]
        public DateTime? MeasTime { get { return Model.MeasTime; } set { Model.MeasTime = value; } }
        [DependsOn]
        public string MeasComment { get { return Model.MeasComment; } set { Model.MeasComment = value; } }
        [DependsOn]
        public string MeasuredBy { get { return Model.MeasuredBy; } set { Model.MeasuredBy = value; } }
        /// <summary>
        /// Unlike the bare DependsOn attributes above, this one uses the ViewModel context and
        /// lists MeasHeight and MeasSkis, the two properties the getter passes to
        /// DataHelpers.GetMinimumWeight. There is no setter and no stored field, so each read
        /// recomputes the value from the current measurements.
        /// </summary>
        [DependsOn(DependsOnContext.ViewModel, "MeasHeight", "MeasSkis")]
        public decimal? MinimumWeight { get { return DataHelpers.GetMinimumWeight(MeasHeight, MeasSkis);} }
        /// <summary>
        /// Fullname and FisFullname have no setters, so the view cannot write them; whatever the
        /// entity returns is shown as is.
        /// </summary>
        [DependsOn]
        public string Fullname { get { return Model.Fullname; } }
        [DependsOn]
        public string FisFullname { get { return Model.FisFullname; } }

        public DataCompetitorVm()
        {
        }
    }
}
