/*
 * Presents a hill's numeric parameters, such as the K-point, meter value, hill size, record, gate,
 * head and tail factors and jury distance, as properties forwarded to Model. Most are validated by
 * attributes such as PositiveInt, PositiveDecimal or Distance. Only KPointString is computed
 * locally, by formatting KPoint for display.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Data.Entities;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities
{
    [Serializable]
    public class HillVm : EntityViewModel<Hill>
    {
        [Required(ErrorMessage = "Required")]
        [DependsOn]
        public string Name { get { return Model.Name; } set { Model.Name = value; } }
        [PositiveInt(false)]
        [DependsOn]
        public int KPoint { get { return Model.KPoint; } set { Model.KPoint = value; } }
        [PositiveDecimal(false)]
        [DependsOn]
        public decimal MeterValue { get { return Model.MeterValue; } set { Model.MeterValue = value; } }
        [PositiveInt(true)]
        [DependsOn]
        public int? HillSize { get { return Model.HillSize; } set { Model.HillSize = value; } }
        [Distance(true)]
        [DependsOn]
        public decimal? HillRecord { get { return Model.HillRecord; } set { Model.HillRecord = value; } }
        /// <summary>
        /// GateFactor and GateDistanceFactor carry no validation attribute here, unlike the other
        /// numeric factors.
        /// </summary>
        [DependsOn]
        public decimal? GateFactor { get { return Model.GateFactor; } set { Model.GateFactor = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? HeadFactor { get { return Model.HeadFactor; } set { Model.HeadFactor = value; } }
        [PositiveDecimal(true)]
        [DependsOn]
        public decimal? TailFactor { get { return Model.TailFactor; } set { Model.TailFactor = value; } }
        [Distance(true)]
        [DependsOn]
        public decimal? JuryDistance { get { return Model.JuryDistance; } set { Model.JuryDistance = value; } }
        [DependsOn]
        public decimal? GateDistanceFactor { get { return Model.GateDistanceFactor; } set { Model.GateDistanceFactor = value; } }

        /// <summary>
        /// Built from the view model's KPoint and listed as depending on it. For a KPoint of 120
        /// the getter returns "K120", and for the default of 0 it returns "K0".
        /// </summary>
        [DependsOn("KPoint")]
        public string KPointString { get { return $"K{KPoint}"; } }

        public HillVm()
        {
        }
    }
}
