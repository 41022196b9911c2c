/*
 * Gives a type a settable integer index for ordering.
 */
namespace SelreLin.Core.Data;

public interface IOrderable
{
    int OrderIndex { get; set; }
}
