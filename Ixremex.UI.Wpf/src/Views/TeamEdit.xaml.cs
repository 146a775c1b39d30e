using System;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Views;

/// <summary>
/// Interaction logic for TeamEdit.xaml
/// </summary>
public partial class TeamEdit : Window
{
    /// <summary>
    /// Empty Constructor for FluentInteractions
    /// </summary>
    private TeamEdit() { }

    public TeamEdit(Guid? teamId = null, Func<Task> afterSaveSuccess = null)
    {
        InitializeComponent();
        DataContext = new TeamEditViewModel(Close, teamId, afterSaveSuccess);
    }
}
