/*
 * Lists timing kinds, each tagged with a resource key for its displayed description.
 */
using SelreLin.Core.Localization;
using SelreLin.Core.Properties;

namespace SelreLin.Core.Timing
{
    public enum LocalizedTimingType
    {
        /// <summary>
        /// Each Offset value shares its base value's key, so paired entries display identically.
        /// </summary>
        [LocalizedDescription(R.FinishTime)]
        Finish,
        [LocalizedDescription(R.FinishTime)]
        FinishOffset,
        [LocalizedDescription(R.SplitTime)]
        Split,
        [LocalizedDescription(R.SplitTime)]
        SplitOffset,
        [LocalizedDescription(R.Ranks)]
        Ranks,
        [LocalizedDescription(R.FinishOrSplit)]
        SplitOrFinish,
    }
}
