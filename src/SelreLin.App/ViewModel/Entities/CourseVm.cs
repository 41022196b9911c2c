/*
 * Exposes a course entity to the view layer by forwarding each property straight to the wrapped
 * Model, so reads and writes go to the entity itself and nothing is stored in this class. Every
 * property carries a bare DependsOn, and Name is also marked Required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelreLin.App.Data.Entities;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities
{
    [Serializable]
    public class CourseVm : EntityViewModel<Course>
    {
        [Required(ErrorMessage = "Required")]
        [DependsOn]
        public string Name { get { return Model.Name; } set { Model.Name = value; } }
        [DependsOn]
        public decimal? Distance { get { return Model.Distance; } set { Model.Distance = value; } }
        [DependsOn]
        public decimal? HeightDiff { get { return Model.HeightDiff; } set { Model.HeightDiff = value; } }
        [DependsOn]
        public decimal? MaximumClimb { get { return Model.MaximumClimb; } set { Model.MaximumClimb = value; } }
        [DependsOn]
        public decimal? TotalClimb { get { return Model.TotalClimb; } set { Model.TotalClimb = value; } }

        public CourseVm()
        {
        }
    }
}
