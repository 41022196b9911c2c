/*
 * Carries a snapshot array of the entities to event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.Business;

public class EntitiesEventArgs<T>(IEnumerable<T> items) : EventArgs
{
	public T[] Items { get; } = items.ToArray();
}
