/*
 * WPF page class; its constructor only loads the associated XAML layout.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard;

public partial class VideoConverter : Page
{
    public VideoConverter() => InitializeComponent();
}
