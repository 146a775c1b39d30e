/*
 * WPF page whose constructor just calls InitializeComponent to load its markup.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard
{
    public partial class Maintenance : Page
    {
        public Maintenance() => InitializeComponent();
    }
}
