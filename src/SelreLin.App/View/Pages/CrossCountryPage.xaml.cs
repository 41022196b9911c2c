/*
 * UserControl code-behind; all content and bindings come from its XAML markup.
 */
using System.Windows.Controls;

namespace SelreLin.App.View.Pages
{
    public partial class CrossCountryPage : UserControl
    {
        public CrossCountryPage()
        {
            InitializeComponent();
        }
    }
}
