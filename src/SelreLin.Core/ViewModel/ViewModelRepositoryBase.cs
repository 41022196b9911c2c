/*
 * Owns a list of view-model mappings. Subclasses register and initialize them through AddMappings,
 * and Dispose disposes them all.
 */
namespace SelreLin.Core.ViewModel;

public abstract class ViewModelRepositoryBase : IDisposable
{
    public ViewModelRepositoryBase()
    {
        Mappings = new List<IViewModelMapping>();
    }

    public bool Disposed { get; private set; }

    public List<IViewModelMapping> Mappings { get; }

    public void Dispose()
    {
        // The flag is set before the mappings are disposed. Each mapping must also implement
        // IDisposable, or the cast throws.
        Disposed = true;
        foreach (var mapping in Mappings)
        {
            ((IDisposable)mapping).Dispose();
        }
    }

    protected void AddMappings(bool addData, params IViewModelMapping[] mappings)
    {
        Mappings.AddRange(mappings);
        foreach (var mapping in mappings)
        {
            mapping.Initialize(addData);
        }
    }
}
