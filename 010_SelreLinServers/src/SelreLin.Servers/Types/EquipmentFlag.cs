namespace SelreLin.Servers.Types
{
    public enum EquipmentFlag
    {
        OK,
        DSQ,
        Warning,
        Advice
    }
}
