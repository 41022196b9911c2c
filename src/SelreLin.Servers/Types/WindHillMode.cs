/*
 * Hill mode selection, where Hillsize is an alternate spelling equal to HillSize.
 */
namespace SelreLin.Servers.Types;

public enum WindHillMode
{
    Kpoint,
    HillSize,
    Hillsize = HillSize
}
