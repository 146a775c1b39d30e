/*
 * Hosts ManageDetailsViewModel and hands it this window's Close method, so the view model can
 * close its own window.
 */
using Ixremex.UI.Wpf.ViewModels;
using System.Windows;

namespace Ixremex.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ManageDetails.xaml
    /// </summary>
    public partial class ManageDetails : Window
    {
        public ManageDetails(ManageDetailsViewModel vm)
        {
            InitializeComponent();
            vm.SetWindowCloseAction(Close);
            DataContext = vm;
        }
    }
}
