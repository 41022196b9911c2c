/*
 * Four equipment-check outcomes. Each outcome can also be named by an alias that has the same
 * numeric value.
 */
namespace SelreLin.Servers.Types
{
    public enum EquipmentFlag
    {
        OK,
        DSQ,
        Warning,
        Advice,
        /// <summary>
        /// Aliases add no new values, so InvalidSkis and DSQ compare equal, and turning either into
        /// a string can give either name.
        /// </summary>
        Ok = OK,
        InvalidSkis = DSQ,
        InvalidSuit = Warning,
        Blocked = Advice
    }
}
