/*
 * WPF page code-behind; its constructor only loads the page's XAML-defined content.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard
{
    public partial class Cameras : Page
    {
        public Cameras() => InitializeComponent();
    }
}
