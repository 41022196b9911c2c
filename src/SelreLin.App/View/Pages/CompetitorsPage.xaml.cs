/*
 * UserControl code-behind whose only work is loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace SelreLin.App.View.Pages
{
    public partial class CompetitorsPage : UserControl
    {
        public CompetitorsPage()
        {
            InitializeComponent();
        }
    }
}
