/*
 * Shows how DependsOn chains change notifications once listeners are attached through a
 * PropertyListenerManager. ClassVm.Hill follows Model.Hill, HillName follows the name of the
 * current hill, and Title follows HillName. The test renames the hill, replaces it, renames the
 * old hill and then detaches, checking which notifications each step raises.
 */
using SelreLin.MVVM;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.PropertyListener;

namespace SelreLin.Tests.MVVM;

public class DependsOnTests
{
    private sealed class Hill : PropertyChangedBase
    {
        private string? _name;

        public string? Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
    }

    private sealed class ClassModel : PropertyChangedBase
    {
        private Hill? _hill;

        public Hill? Hill
        {
            get => _hill;
            set => SetProperty(ref _hill, value);
        }
    }

    private sealed class ClassVm : PropertyChangedBase
    {
        public ClassVm(ClassModel model) => Model = model;

        public ClassModel Model { get; }

        /// <summary>
        /// When Model.Hill is replaced, the test expects "Hill" to be raised.
        /// </summary>
        [DependsOn]
        public Hill? Hill => Model.Hill;

        /// <summary>
        /// The path goes through this view model's own Hill, so the listener has to move from the
        /// old hill to the new one when Hill changes.
        /// </summary>
        [DependsOn(DependsOnContext.Local, "Hill.Name")]
        public string HillName => Hill?.Name ?? "";

        /// <summary>
        /// Title hangs off HillName, so each change that raises HillName also raises Title.
        /// </summary>
        [DependsOn(DependsOnContext.Default, nameof(HillName))]
        public string Title => "Class on " + HillName;

        public void Attach(PropertyListenerManager manager) => AttachPropertyListeners(manager);

        public void Detach(PropertyListenerManager manager) => DestroyPropertyListeners(manager);
    }

    [Fact]
    public void DependentProperty_IsRaised_WhenItsSourceChanges()
    {
        var oldHill = new Hill { Name = "Normal" };
        var model = new ClassModel { Hill = oldHill };
        var vm = new ClassVm(model);
        var manager = new PropertyListenerManager();
        vm.Attach(manager);
        var raised = new List<string?>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        oldHill.Name = "Large";
        // The names are sorted before comparing, so the order of notifications is not checked.
        Assert.Equal(["HillName", "Title"], raised.Order());

        raised.Clear();
        var newHill = new Hill { Name = "Flying" };
        model.Hill = newHill;
        Assert.Equal(["Hill", "HillName", "Title"], raised.Order());

        raised.Clear();
        // The replaced hill must no longer be watched.
        oldHill.Name = "Old";
        Assert.Empty(raised);
        newHill.Name = "Mammoth";
        Assert.Equal(["HillName", "Title"], raised.Order());

        raised.Clear();
        // Detach removes the listeners, so even the current hill raises nothing.
        vm.Detach(manager);
        newHill.Name = "Gone";
        Assert.Empty(raised);
    }
}
