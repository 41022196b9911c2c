/*
 * Presents the details attached to a hill as forwarding properties over Model: the judge count,
 * seven numbered designation, person and jury slots, and five lettered judge names. Two properties
 * reach into the related hill. Hill turns Model.Hill into its view model through the repository,
 * while HillName reads the name directly from the entity. All writable values go straight to the
 * entity, and this class keeps no state of its own.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities
{
    [Serializable]
    public class HillInfoVm : EntityViewModel<HillInfo>
    {
        /// <summary>
        /// Hill has no setter and no DependsOn. Each read looks up the view model matching
        /// Model.Hill through ModelConverterExtensions.FindVm with this object's Repository, so it
        /// always reflects whichever hill the entity currently points at.
        /// </summary>
        public HillVm Hill { get { return ModelConverterExtensions.FindVm<HillVm>(Model.Hill, Repository); } }
        /// <summary>
        /// NumJudges is non-nullable and validated with PositiveInt(false), while the nullable
        /// integers in the other view models use PositiveInt(true).
        /// </summary>
        [PositiveInt(false)]
        [DependsOn]
        public int NumJudges { get { return Model.NumJudges; } set { Model.NumJudges = value; } }
        [DependsOn]
        public string Designation1 { get { return Model.Designation1; } set { Model.Designation1 = value; } }
        [DependsOn]
        public string Designation2 { get { return Model.Designation2; } set { Model.Designation2 = value; } }
        [DependsOn]
        public string Designation3 { get { return Model.Designation3; } set { Model.Designation3 = value; } }
        [DependsOn]
        public string Designation4 { get { return Model.Designation4; } set { Model.Designation4 = value; } }
        [DependsOn]
        public string Designation5 { get { return Model.Designation5; } set { Model.Designation5 = value; } }
        [DependsOn]
        public string Designation6 { get { return Model.Designation6; } set { Model.Designation6 = value; } }
        [DependsOn]
        public string Designation7 { get { return Model.Designation7; } set { Model.Designation7 = value; } }
        [DependsOn]
        public string Person1 { get { return Model.Person1; } set { Model.Person1 = value; } }
        [DependsOn]
        public string Person2 { get { return Model.Person2; } set { Model.Person2 = value; } }
        [DependsOn]
        public string Person3 { get { return Model.Person3; } set { Model.Person3 = value; } }
        [DependsOn]
        public string Person4 { get { return Model.Person4; } set { Model.Person4 = value; } }
        [DependsOn]
        public string Person5 { get { return Model.Person5; } set { Model.Person5 = value; } }
        [DependsOn]
        public string Person6 { get { return Model.Person6; } set { Model.Person6 = value; } }
        [DependsOn]
        public string Person7 { get { return Model.Person7; } set { Model.Person7 = value; } }

        /// <summary>
        /// The seven Jury flags use the same numbering, 1 to 7, as the Designation and Person
        /// slots; each one is a plain bool on the entity.
        /// </summary>
        [DependsOn]
        public bool Jury1 { get { return Model.Jury1; } set { Model.Jury1 = value; } }
        [DependsOn]
        public bool Jury2 { get { return Model.Jury2; } set { Model.Jury2 = value; } }
        [DependsOn]
        public bool Jury3 { get { return Model.Jury3; } set { Model.Jury3 = value; } }
        [DependsOn]
        public bool Jury4 { get { return Model.Jury4; } set { Model.Jury4 = value; } }
        [DependsOn]
        public bool Jury5 { get { return Model.Jury5; } set { Model.Jury5 = value; } }
        [DependsOn]
        public bool Jury6 { get { return Model.Jury6; } set { Model.Jury6 = value; } }
        [DependsOn]
        public bool Jury7 { get { return Model.Jury7; } set { Model.Jury7 = value; } }
        [DependsOn]
        public string JudgeA { get { return Model.JudgeA; } set { Model.JudgeA = value; } }
        [DependsOn]
        public string JudgeB { get { return Model.JudgeB; } set { Model.JudgeB = value; } }
        [DependsOn]
        public string JudgeC { get { return Model.JudgeC; } set { Model.JudgeC = value; } }
        [DependsOn]
        public string JudgeD { get { return Model.JudgeD; } set { Model.JudgeD = value; } }
        [DependsOn]
        public string JudgeE { get { return Model.JudgeE; } set { Model.JudgeE = value; } }
        /// <summary>
        /// The DependsOn here uses the "Hill|Name" form. The getter, however, bypasses the Hill
        /// view model and reads Model.Hill.Name straight from the entity, so Model.Hill must be set
        /// whenever this property is read.
        /// </summary>
        [DependsOn("Hill|Name")]
        public string HillName { get { return Model.Hill.Name; } }

        public HillInfoVm()
        {
        }
    }
}
