/*
 * Flags that choose what the setup copier copies; the string indexer sets a flag by its property
 * name through reflection and throws ArgumentException for an unknown name.
 */
namespace SelreLin.App.Business;

/// <summary>What <see cref="CompetitionCopier"/> copies; the keys are the property names (CopySetupDialogVm).</summary>
public class CompetitionCopyOptions
{
	public bool Information { get; set; }
	public bool Logos { get; set; }
	public bool Rounds { get; set; }
	public bool Classes { get; set; }
	public bool Teams { get; set; }
	public bool MasterClasses { get; set; }
	public bool Officials { get; set; }
	public bool Competitors { get; set; }
	public bool Laps { get; set; }
	public bool MissingBibsJumping { get; set; }
	public bool MissingBibsCombined { get; set; }

	public bool this[string key]
	{
		// Property names are matched case-sensitively.
		set => (GetType().GetProperty(key) ?? throw new ArgumentException($"Unknown copy option '{key}'", nameof(key))).SetValue(this, value);
	}
}
