/*
 * Carries photo-finish placings as judge event data, mapping each bib to an order that may be
 * null, with no round or bib of its own.
 */
namespace SelreLin.Servers.Types
{
    public class PhotoFinishEventArgs(Dictionary<string, int?> bibOrders) : JudgeDataEventArgs(JudgeType.PhotoFinish, null, null)
    {
        public Dictionary<string, int?> BibOrders { get; set; } = bibOrders;
    }
}
