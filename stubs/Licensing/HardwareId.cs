// Stand-in for the maker's machine id used by the licence service: the machine name.
namespace SelreLin.Core.Code;

public static class HardwareId
{
    public static string Get() => Environment.MachineName;
}
