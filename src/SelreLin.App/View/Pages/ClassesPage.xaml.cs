/*
 * UserControl code-behind whose constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace SelreLin.App.View.Pages
{
    public partial class ClassesPage : UserControl
    {
        public ClassesPage()
        {
            InitializeComponent();
        }
    }
}
