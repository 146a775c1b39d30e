/*
 * Opens the prompt editor by passing Close, the required prompt group id, the optional prompt id
 * and the optional afterSaveSuccess callback to PromptEditViewModel.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Views;

public partial class PromptEdit : Window
{
    /// <summary>
    /// Empty Constructor for FluentInteractions
    /// </summary>
    private PromptEdit() { }

    public PromptEdit(Guid promptGroupId, Guid? promptId = null, Func<Task> afterSaveSuccess = null)
    {
        InitializeComponent();
        DataContext = new PromptEditViewModel(Close, promptGroupId, promptId, afterSaveSuccess);
    }
}
