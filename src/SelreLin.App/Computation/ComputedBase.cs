/*
 * These are base types for computed objects that derive from PropertyChangedBase. Each holds the
 * ComputeContext it belongs to, plus either one model with an Id or a pair of models.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.MVVM;

namespace SelreLin.App.Computation
{
    public abstract class ComputedBase : PropertyChangedBase
    {
        public ComputeContext Context { get; set; }

        /// <summary>
        /// This reads through Context, so Context must be assigned first or a
        /// NullReferenceException follows.
        /// </summary>
        protected Competition Competition => Context.Competition;
    }

    public abstract class ComputedEntity<TModel> : ComputedBase where TModel : EntityBase
    {
        public int Id { get; set; }

        public TModel Model { get; set; }
    }

    public abstract class MultiComputedBase<TModel1, TModel2> : ComputedBase where TModel1 : EntityBase where TModel2 : EntityBase
    {
        public TModel1 Model1 { get; set; }

        public TModel2 Model2 { get; set; }
    }
}
