/*
 * Gives the copier a constructor that takes a competition state and uses its entity layer and
 * competition as the copy target.
 */
using SelreLin.App.Data.Entities;

namespace SelreLin.App.Business;

public partial class CompetitionCopier
{
	public CompetitionCopier(CompetitionCopyOptions options, CompetitionState target, Competition source)
		: this(options, target.EntityLayer, target.Competition, source)
	{
	}
}
