/*
 * Caches one computed wrapper per entity, keyed by entity Id, so repeated lookups of the same
 * model return the same computed object. ComputeMap holds five private maps that share one
 * ComputeContext. It exposes indexers for single items and for lists, plus a generic dispatcher
 * over the four single-key maps. Each map builds its wrapper on first request under its own lock,
 * sets its context and model, stores it, and returns that stored instance on every later request
 * for the same key.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.App.Computation;

public class ComputeMap
{
    // Dedicated, thread-safe maps per entity type
    private readonly EntityMap<CompetitorComputed, Competitor> _competitors;
    private readonly EntityMap<JumpComputed, Jump> _jumps;
    private readonly EntityMap<LapComputed, Lap> _laps;
    private readonly EntityMap<TeamComputed, JumpingTeam> _teams;
    /// <summary>
    /// Keyed by the team and round pair, so one team gets a separate computed entry for each round.
    /// </summary>
    private readonly MultiEntityMap<TeamJumpComputed, JumpingTeam, Round> _teamJumps;

    /// <summary>
    /// Every map receives this same context, which each newly created computed object is given.
    /// </summary>
    public ComputeMap(ComputeContext context)
    {
        _competitors = new EntityMap<CompetitorComputed, Competitor>(context);
        _jumps = new EntityMap<JumpComputed, Jump>(context);
        _laps = new EntityMap<LapComputed, Lap>(context);
        _teams = new EntityMap<TeamComputed, JumpingTeam>(context);
        _teamJumps = new MultiEntityMap<TeamJumpComputed, JumpingTeam, Round>(context);
    }

    // Single item accessors
    public CompetitorComputed this[Competitor? model] => _competitors.Get(model);
    public JumpComputed this[Jump? model] => _jumps.Get(model);
    public LapComputed this[Lap? model] => _laps.Get(model);
    public TeamComputed this[JumpingTeam? model] => _teams.Get(model);
    /// <summary>
    /// Returns null when either the team or the round is null, and nothing is cached.
    /// </summary>
    public TeamJumpComputed this[JumpingTeam? team, Round? round] => _teamJumps.Get(team, round);
    // List accessors
    public List<CompetitorComputed> this[IEnumerable<Competitor>? models] => _competitors.GetList(models);
    public List<JumpComputed> this[IEnumerable<Jump>? models] => _jumps.GetList(models);
    public List<LapComputed> this[IEnumerable<Lap>? models] => _laps.GetList(models);
    public List<TeamComputed> this[IEnumerable<JumpingTeam>? models] => _teams.GetList(models);
    /// <summary>
    /// The single round is paired with every team in the sequence; a null sequence or a null round
    /// gives an empty list.
    /// </summary>
    public List<TeamJumpComputed> this[IEnumerable<JumpingTeam>? teams, Round? round] => _teamJumps.GetList(teams, round);

    // Generic method - dispatches to the correct map
    public object GetGeneric<TModel>(TModel model) where TModel : EntityBase
    {
        // Boxing lets the value be cast to the concrete type once typeof(TModel) has matched it;
        // only the four single-key types are dispatched, and any other TModel throws.
        object boxed = model;
        if (typeof(TModel) == typeof(Competitor))
            return _competitors.Get((Competitor)boxed);
        if (typeof(TModel) == typeof(Jump))
            return _jumps.Get((Jump)boxed);
        if (typeof(TModel) == typeof(Lap))
            return _laps.Get((Lap)boxed);
        if (typeof(TModel) == typeof(JumpingTeam))
            return _teams.Get((JumpingTeam)boxed);
        throw new ArgumentException("Unknown model type: " + typeof(TModel));
    }

    // Thread-safe, single entity map
    private class EntityMap<TComputed, TModel> : IDisposable
        where TComputed : ComputedEntity<TModel>, new()
        where TModel : EntityBase
    {
        private readonly object _lock = new();
        private readonly ComputeContext _context;
        /// <summary>
        /// Keyed by model Id only, so the model object first passed for an Id stays attached to the
        /// cached computed, even if a different instance with that Id is passed later.
        /// </summary>
        private readonly Dictionary<int, TComputed> _items;

        public EntityMap(ComputeContext context)
        {
            lock (_lock)
            {
                _context = context;
                _items = [];
            }
        }

        public TComputed Get(TModel model)
        {
            // A null model returns default, which is null for a class, and caches nothing.
            if (model == null) return default;
            lock (_lock)
            {
                var id = model.Id;
                // If Id 7 was requested before, the same instance comes back, so any state held on
                // it persists across calls.
                if (_items.TryGetValue(id, out var comp))
                    return comp;

                // Create new computed
                var newItem = new TComputed
                {
                    Context = _context,
                    Id = id,
                    Model = model
                };
                _items[id] = newItem;
                return newItem;
            }
        }

        public List<TComputed> GetList(IEnumerable<TModel>? models)
        {
            if (models == null) return [];
            lock (_lock)
            {
                // Monitor locks are reentrant, so each Get re-entering _lock on this thread does
                // not block. Holding the lock for the whole sequence keeps other threads from
                // interleaving, and ToList finishes enumerating before the lock is released.
                return models.Select(Get).ToList();
            }
        }

        public void Remove(TModel model)
        {
            lock (_lock)
            {
                // An Id that is not present is ignored, and the next Get for a removed Id builds a
                // fresh computed object.
                _items.Remove(model.Id);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Only the cached entries are dropped; the computed objects themselves are not
                // disposed.
                _items.Clear();
            }
        }
    }

    // Thread-safe map with two-level keys
    private class MultiEntityMap<TComputed, TModel1, TModel2> : IDisposable
        where TComputed : MultiComputedBase<TModel1, TModel2>, new()
        where TModel1 : EntityBase
        where TModel2 : EntityBase
    {
        private readonly object _lock = new();
        private readonly ComputeContext _context;
        private readonly Dictionary<(int, int), TComputed> _items;

        public MultiEntityMap(ComputeContext context)
        {
            lock (_lock)
            {
                _context = context;
                _items = [];
            }
        }

        public TComputed Get(TModel1 model1, TModel2 model2)
        {
            if (model1 == null || model2 == null) return default;
            lock (_lock)
            {
                var id1 = model1.Id;
                var id2 = model2.Id;
                // The value tuple compares both Ids, so team 3 in round 2 and team 3 in round 5
                // are distinct entries.
                var key = (id1, id2);

                if (_items.TryGetValue(key, out var comp))
                    return comp;

                // Create new computed
                var newItem = new TComputed
                {
                    Context = _context,
                    Model1 = model1,
                    Model2 = model2
                };
                // The new item carries the context and both models but no Id; the Id pair exists
                // only as the dictionary key.
                _items[key] = newItem;
                return newItem;
            }
        }

        public List<TComputed> GetList(IEnumerable<TModel1>? models, TModel2 model2)
        {
            if (models == null || model2 == null) return [];
            lock (_lock)
            {
                return models.Select(x => Get(x, model2)).ToList();
            }
        }

        public void Remove(TModel1 model1, TModel2 model2)
        {
            lock (_lock)
            {
                var key = (model1.Id, model2.Id);
                _items.Remove(key);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _items.Clear();
            }
        }
    }
}
