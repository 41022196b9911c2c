/*
 * Tests InputDialogVm submit and cancel with a required text input and a number input. It also
 * checks that ViewModelBase derives HasError and its errors from data annotations, and which
 * values the bib number attributes accept.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Dialogs;

namespace SelreLin.Tests.MVVM;

public class InputDialogTests
{
    private sealed class NameCountDialogVm : InputDialogVm
    {
        private string? _name;
        private int _count;

        public NameCountDialogVm()
        {
            // The inputs are tied to properties by name; the submit test expects two registered
            // inputs.
            AddInput(new TextDialogInput(nameof(Name), "Name"));
            AddInput(new NumberDialogInput(nameof(Count), "Count", 1, 10));
        }

        [Required]
        public string? Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public int Count
        {
            get => _count;
            set => SetProperty(ref _count, value);
        }

        public int ClosingCalls { get; private set; }

        /// <summary>
        /// Counting calls shows that Closing runs once after a successful submit and never on
        /// cancel.
        /// </summary>
        protected override void Closing() => ClosingCalls++;
    }

    [Fact]
    public void Submit_WaitsForTheRequiredText_ThenClosesWithTheValues()
    {
        var vm = new NameCountDialogVm { Count = 3 };
        bool? result = null;
        vm.RequestCloseDialog += (_, e) => result = e.DialogResult;

        // Name is null and fails Required, so submit raises no close request and result stays
        // null.
        vm.SubmitCommand.Execute(null);
        Assert.Null(result);

        vm.Name = "Anna";
        vm.SubmitCommand.Execute(null);

        Assert.True(result);
        // ClosingCalls is 1, so the failed submit did not call Closing.
        Assert.Equal(("Anna", 3, 1), (vm.Name, vm.Count, vm.ClosingCalls));
        Assert.Equal(2, vm.Inputs.Count);
    }

    [Fact]
    public void Cancel_ClosesWithFalse_WithoutClosing()
    {
        var vm = new NameCountDialogVm { Name = "Anna" };
        bool? result = null;
        vm.RequestCloseDialog += (_, e) => result = e.DialogResult;

        // Cancel asks to close with false and skips Closing.
        vm.CancelCommand.Execute(null);

        Assert.False(result);
        Assert.Equal(0, vm.ClosingCalls);
    }

    private sealed class EntryVm : SelreLin.MVVM.ViewModelBase
    {
        private string? _email;
        private int? _bib;

        /// <summary>
        /// GetErrors returns exactly this ErrorMessage text.
        /// </summary>
        [Required(ErrorMessage = "Required")]
        public string? Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        [BibNumber]
        public int? Bib
        {
            get => _bib;
            set => SetProperty(ref _bib, value);
        }
    }

    [Fact]
    public void ViewModelBase_HasError_FollowsTheDataAnnotations()
    {
        // Bib 0 fails BibNumber by default, so HasError stays true after Email is filled.
        var vm = new EntryVm { Bib = 0 };
        var changes = new List<string?>();
        vm.PropertyChanged += (_, e) => changes.Add(e.PropertyName);

        Assert.True(vm.HasError);
        Assert.Equal(["Required"], vm.GetErrors(nameof(EntryVm.Email)).Cast<string>());

        vm.Email = "anna@example.org";
        Assert.True(vm.HasError);
        Assert.Contains(nameof(vm.HasError), changes);

        // A null bib is allowed by default, so no error is left; GetErrors(null) returns the
        // errors of the whole object.
        vm.Bib = null;
        Assert.False(vm.HasError);
        Assert.Empty(vm.GetErrors(null));
    }

    [Fact]
    public void BibNumber_AllowsZeroOnlyWhenAsked()
    {
        Assert.False(new BibNumberAttribute().IsValid(0));
        Assert.True(new BibNumberAttribute(allowZero: true).IsValid(0));
        // allowNull false makes null invalid.
        Assert.False(new BibNumberAttribute(allowNull: false).IsValid(null));
    }

    [Fact]
    public void FullBibNumber_TakesASingleOrATeamBib()
    {
        var attribute = new FullBibNumberAttribute(false);
        // A bib is valid as one number or as two numbers joined by a dash or a space. A zero
        // second part, three parts, letters and the empty string are invalid.
        Assert.True(attribute.IsValid("12") && attribute.IsValid("3-2") && attribute.IsValid("3 2"));
        Assert.False(attribute.IsValid("3-0") || attribute.IsValid("1-2-3") || attribute.IsValid("x") || attribute.IsValid(""));
    }
}
