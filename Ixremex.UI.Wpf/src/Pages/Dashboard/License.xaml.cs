/*
 * WPF page code-behind; construction does nothing beyond building the XAML-declared page.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard
{
    public partial class License : Page
    {
        public License() => InitializeComponent();
    }
}
