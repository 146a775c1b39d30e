/*
 * WPF page class whose constructor only builds the markup-defined visual tree.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard;

public partial class Presets : Page
{
    public Presets() => InitializeComponent();
}
