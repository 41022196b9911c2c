/*
 * Extends the entity view model with the compute context and competition state that are current in
 * the repository at initialization. It also adds a computed object for the model that is looked up
 * on first read and cached.
 */
using SelreLin.App.Computation;
using SelreLin.Core.Data;
using System;

namespace SelreLin.App.ViewModel
{
    public abstract class StateEntityViewModel<TModel, TComputed>
        : EntityViewModel<TModel>
        where TModel : EntityBase
        where TComputed : ComputedBase
    {
        public ComputeContext Compute { get; private set; }
        public Business.CompetitionState State { get; private set; }
        public TComputed Computed 
        { 
            get 
            {
                if (Disposed)
                {
                    // Disposed is set by the base Dispose, so a read after disposal fails here
                    // instead of returning or looking up a cached value.
                    throw new ObjectDisposedException(nameof(EntityViewModel<TModel>));
                }

                if (_computed == null)
                {
                    // Looked up once through the captured Compute and kept until Dispose clears
                    // it.
                    _computed = (TComputed)Compute.GetGeneric(Model);

                    if (_computed == null)
                    {
                        throw new Exception($"Could not lookup computed {Model}");
                    }
                }

                return _computed;
            }
        }

        private TComputed _computed = null;

        public override void InitializeRepo(object model, Core.ViewModel.ViewModelRepositoryBase repo)
        {
            var repository = (EntityRepository)repo;

            // Read before base initialization; throws InvalidOperationException if the repository
            // has no compute yet.
            Compute = repository.GetCurrentCompute();
            State = repository.GetCurrentState();

            base.InitializeRepo(model, repo);
        }

        public override void Dispose()
        {
            _computed = null;
            State = null;
            base.Dispose();
        }
    }
}
