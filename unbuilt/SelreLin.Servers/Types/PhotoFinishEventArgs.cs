/*
 * Carries an order per bib, where an order may be null, with no round or bib of its own.
 */
namespace SelreLin.Servers.Types;

public class PhotoFinishEventArgs : JudgeDataEventArgs
{
    public PhotoFinishEventArgs(Dictionary<string, int?> bibOrders)
        : base(JudgeType.PhotoFinish, null, null)
    {
        BibOrders = bibOrders;
    }

    public Dictionary<string, int?> BibOrders { get; set; }
}
