using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelreLin.MVVM.PropertyListener;

namespace SelreLin.MVVM;

/// <summary>
/// Base of the view models and entities: raises <see cref="PropertyChanged"/>.
/// </summary>
public abstract class PropertyChangedBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Raises the change of a property whose field was set directly.</summary>
    protected void SetPropertyChanged([CallerMemberName] string? propertyName = null) => OnPropertyChanged(propertyName);

    /// <summary>Sets the field and raises the change; false if the value was already equal.</summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>Starts raising the changes of the [DependsOn] properties of this object.</summary>
    protected void AttachPropertyListeners(PropertyListenerManager manager) => manager.Attach(this, name => OnPropertyChanged(name));

    protected void DestroyPropertyListeners(PropertyListenerManager manager) => manager.Detach(this);
}
