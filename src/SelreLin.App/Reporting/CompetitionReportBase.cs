/*
 * Gives competition reports shared access to one CompetitionReportContext, with shortcuts to its
 * arguments, entity layer and compute context that are always read through the current Context.
 */
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.Core.Reporting;

namespace SelreLin.App.Reporting;

internal abstract class CompetitionReportBase : ReportBase
{
    protected CompetitionReportBase(CompetitionReportContext context)
    {
        Context = context;
    }

    protected CompetitionReportContext Context { get; set; }

    protected CompetitionReportArgs Args => Context.Args;

    protected EntityLayer EntityLayer => Context.EntityLayer;

    protected ComputeContext Compute => Context.Compute;
}
