using System;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Views;

/// <summary>
/// Interaction logic for PromptGroupEdit.xaml
/// </summary>
public partial class PromptGroupEdit : Window
{
    /// <summary>
    /// Empty Constructor for FluentInteractions
    /// </summary>
    private PromptGroupEdit() { }

    public PromptGroupEdit(Guid? promptGroupId = null, Func<Task> afterSaveSuccess = null)
    {
        InitializeComponent();
        // The view model receives an action that closes this window; the id and the callback may
        // both be null.
        DataContext = new PromptGroupEditViewModel(() => Close(), promptGroupId, afterSaveSuccess);
    }
}
