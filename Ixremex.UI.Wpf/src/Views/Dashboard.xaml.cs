using Ixremex.UI.Wpf.Abstraction;
using System.Windows;
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : Window, IView
    {
        /// <summary>
        /// This window holds no logic of its own beyond its markup.
        /// </summary>
        public Dashboard() { InitializeComponent(); }
    }
}
