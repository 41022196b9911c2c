/*
 * Reports validation errors to WPF through INotifyDataErrorInfo by checking the validation
 * attributes of the public properties on every request, with no cached error state. Each property
 * change raises ErrorsChanged for that property and a HasError change, so bindings ask GetErrors
 * again.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SelreLin.MVVM;

/// <summary>
/// View model validated by the data annotations on its properties.
/// </summary>
public abstract class ViewModelBase : PropertyChangedBase, INotifyDataErrorInfo, IDisposable
{
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>True while any property breaks one of its validation attributes.</summary>
    public bool HasError => Validate(null).Any();

    bool INotifyDataErrorInfo.HasErrors => HasError;

    public IEnumerable GetErrors(string? propertyName) => Validate(propertyName).Select(x => x.ErrorMessage).ToList();

    public virtual void Dispose()
    {
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // A notification about HasError itself needs no ErrorsChanged and no second HasError
        // notice; the call below goes straight to the base and does not come back here.
        if (propertyName == nameof(HasError))
            return;

        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        base.OnPropertyChanged(nameof(HasError));
    }

    private IEnumerable<ValidationResult> Validate(string? propertyName)
    {
        var results = new List<ValidationResult>();
        foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // A null name validates every property; indexers are skipped because GetValue would
            // need index arguments.
            if (propertyName != null && property.Name != propertyName || property.GetIndexParameters().Length > 0)
                continue;

            var attributes = property.GetCustomAttributes<ValidationAttribute>(true).ToList();
            if (attributes.Count == 0)
                continue;

            var context = new ValidationContext(this) { MemberName = property.Name, DisplayName = property.Name };
            // All results collect in one list, so HasError is true as soon as any single property
            // fails.
            Validator.TryValidateValue(property.GetValue(this), context, results, attributes);
        }
        return results;
    }
}
