/*
 * View model for an EmitEcb1 device, with all its actions taken from EmitServerVm.
 */
using System.Diagnostics.CodeAnalysis;
using SelreLin.Timing.Devices;

namespace SelreLin.Core.Timing.Devices;

[ExcludeFromCodeCoverage]
internal class EmitEcb1Vm : EmitServerVm<EmitEcb1>
{
    public EmitEcb1Vm( EmitEcb1 device ) : base( device )
    {
    }
}
