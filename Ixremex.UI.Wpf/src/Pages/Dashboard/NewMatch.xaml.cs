/*
 * WPF page code-behind; its only logic is loading the XAML content on construction.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard;

public partial class NewMatch : Page
{
    public NewMatch() => InitializeComponent();
}
