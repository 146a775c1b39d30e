/*
 * WPF page whose constructor only runs the generated InitializeComponent for its XAML.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard;

public partial class Teams : Page
{
    public Teams() => InitializeComponent();
}
