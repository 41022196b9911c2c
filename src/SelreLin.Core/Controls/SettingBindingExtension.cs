/*
 * Preset binding for XAML: both constructors point Source at Settings.Default and set TwoWay mode,
 * so markup only has to name the setting path.
 */
using SelreLin.Core.Properties;
using System.Windows.Data;

namespace SelreLin.Core.Controls;

public class SettingBindingExtension : Binding
{
    public SettingBindingExtension()
    {
        Initialize();
    }

    public SettingBindingExtension(string path) : base(path)
    {
        Initialize();
    }

    private void Initialize()
    {
        Source = Settings.Default;
        Mode = BindingMode.TwoWay;
    }
}
