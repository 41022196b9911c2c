/*
 * Status codes. None and Approved both equal NO, the zero default.
 */
namespace SelreLin.Servers.Types;

public enum ExmIrmType
{
    NO = 0,
    DNS,
    DSQ,
    NPS,
    None = NO,
    Approved = NO,
    Disqualified = DSQ,
    NotRated = NPS
}
