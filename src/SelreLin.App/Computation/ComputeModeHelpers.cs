/*
 * Extension test for recomputing: ComputeMode.All always qualifies, any other mode only when
 * listed.
 */
namespace SelreLin.App.Computation
{
    public static class ComputeModeHelpers
    {
        public static bool ShouldRecompute(this ComputeMode mode, params ComputeMode[] validModes)
        {
            return mode == ComputeMode.All || validModes.Contains(mode);
        }
    }
}
