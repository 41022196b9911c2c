using QuestPDF.Infrastructure;

namespace SelreLin.Reporting
{
    /// <summary>A builder for tables, that builds from data to a output.</summary>
    internal interface IBuildable
    {
        /// <summary>
        /// Implementations render into the given QuestPDF container, receiving the calling table
        /// builder.
        /// </summary>
        void Build(TableBuilder tableBuilder, IContainer container);
    }
}
