/*
 * Horizontal alignment choices for report content: left, center or right.
 */
namespace SelreLin.Reporting
{
    internal enum HorizontalAlignment
    {
        Left, Center, Right
    }
}
