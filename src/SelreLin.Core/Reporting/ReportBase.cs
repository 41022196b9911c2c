using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.Core.Reporting;

/// <summary>
/// Base class for reports.
/// </summary>
public abstract class ReportBase : IComponent
{

    /// <summary>
    /// Create report component.
    /// </summary>
    protected ReportBase()
    {

    }

    /// <summary>
    /// Compose the report. Must be overidden in inheriting classes.
    /// </summary>
    public abstract void Compose( IContainer container );

    /// <summary>
    /// Is this report landscape rather than portrait?
    /// </summary>
    public bool Landscape { get; protected set; }

    /// <summary>
    /// If not HasHeader then this will be ignored.
    ///
    /// If set then when creating a document for this report this custom header will take the place of any default header used for the document.
    ///
    /// Note that if this is not set but the report is hasHeader then the creator will use the default header built into <see cref="ReportDocument"/>.
    /// </summary>
    public IComponent? CustomHeader { get; protected set; }


    /// <summary>
    /// If not HasFooter then this will be ignored.
    ///
    /// If set then when creating a document for this report this custom footer will take the place of any default footer used for the document.
    ///
    /// Note that if this is not set but the report is hasFooter then the creator will use the default footer built into <see cref="ReportDocument"/>. 
    /// </summary>
    public IComponent? CustomFooter { get; protected set; }

    /// <summary>
    /// Indicates that this report has a header.
    /// This will default to true.
    /// </summary>
    public bool HasHeader { get; protected set; } = true;

    /// <summary>
    /// Indicates that this report has a footer.
    /// This will default to true.
    /// </summary>
    public bool HasFooter { get; protected set; } = true;

}
