/*
 * WPF page code-behind that only calls InitializeComponent when the page is created.
 */
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Pages.Dashboard
{
    public partial class PromptGroups : Page
    {
        public PromptGroups() => InitializeComponent();
    }
}
