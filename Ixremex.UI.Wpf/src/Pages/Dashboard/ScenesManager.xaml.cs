/*
 * WPF page code-behind; all its content and behavior come from the XAML markup.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard;

public partial class ScenesManager : Page
{
    public ScenesManager() => InitializeComponent();
}
