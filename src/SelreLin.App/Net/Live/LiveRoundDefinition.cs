/*
 * Describes a round with one LiveClassDefinition per class round, sorted by Order. The round
 * counts as started once any class definition reports started, so a round with no class rounds is
 * not started.
 */
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveRoundDefinition
{
    public LiveRoundDefinition(ComputeContext compute, Round round)
    {
        Classes = [];
        Id = round.Id;
        Name = round.Name;

        foreach (var item in round.ClassRounds.OrderBy(x => x.Order))
            Classes.Add(new LiveClassDefinition(compute, item));

        Started = Classes.Any(x => x.Started);
    }

    public int Id { get; }
    public string Name { get; }
    public bool Started { get; }
    public List<LiveClassDefinition> Classes { get; }
}
