// Stand-in for the FontAwesome5 WPF package (not served by the registry): only the icon names K-Jump uses.
namespace FontAwesome5;

/// <summary>
/// Only these names, so their numbers differ from the package's enum.
/// </summary>
public enum EFontAwesomeIcon
{
    None,
    Solid_CircleNotch,
    Solid_Cog,
    Solid_FlagCheckered,
    Solid_History,
    Solid_ListUl,
    Solid_Search,
    Solid_Stop,
    Solid_Stopwatch,
    Solid_SyncAlt,
    Solid_TrashAlt
}
