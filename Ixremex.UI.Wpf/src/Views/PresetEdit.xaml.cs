using System;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Views;

/// <summary>
/// Interaction logic for PresetEdit.xaml
/// </summary>
public partial class PresetEdit : Window
{
    /// <summary>
    /// Empty Constructor for FluentInteractions
    /// </summary>
    private PresetEdit() { }

    public PresetEdit(Guid? presetId = null, Func<Task> afterSaveSuccess = null)
    {
        InitializeComponent();
        // The lambda hands the view model an action that closes this window; both parameters may
        // be null.
        DataContext = new PresetEditViewModel(() => Close(), presetId, afterSaveSuccess);
    }
}
