/*
 * Combines change notification and enumeration with clearing, reloading and reporting a model
 * type.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SelreLin.Core.Data;

public interface IEntityTable : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable
{
    void Clear();
    void Reload();
    Type GetModelType();
}
