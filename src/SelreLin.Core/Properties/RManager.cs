/*
 * Creates a CustomResourceManager for this assembly's SelreLin.Core.Properties.Resources on the
 * first Instance read, then keeps returning that cached object.
 */
using System.Reflection;
using SelreLin.Localization;

namespace SelreLin.Core.Properties;


public static class RManager
{
    private static CustomResourceManager? _instance;
    
    public static CustomResourceManager Instance
    {
        get
        {
            if (_instance != null) return _instance;

            _instance = new CustomResourceManager("SelreLin.Core.Properties.Resources", typeof(RManager).Assembly);

            return _instance;
        }
    }
}
