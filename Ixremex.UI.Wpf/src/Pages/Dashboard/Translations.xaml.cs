/*
 * WPF page code-behind; creating it only loads the page's XAML-declared elements.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard;

public partial class Translations : Page
{
    public Translations() => InitializeComponent();
}
