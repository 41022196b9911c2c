/*
 * View model for an EmitEts1 device, with all its actions taken from EmitServerVm.
 */
using System.Diagnostics.CodeAnalysis;
using SelreLin.Timing.Devices;

namespace SelreLin.Core.Timing.Devices;

[ExcludeFromCodeCoverage]
internal class EmitEts1Vm : EmitServerVm<EmitEts1>
{
    public EmitEts1Vm( EmitEts1 device ) : base( device )
    {
    }
}
