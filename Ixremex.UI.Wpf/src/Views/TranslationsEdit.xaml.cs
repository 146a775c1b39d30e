using System;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.ViewModels;

namespace Ixremex.UI.Wpf.Views;

/// <summary>
/// Interaction logic for TranslationsEdit.xaml
/// </summary>
public partial class TranslationsEdit : Window
{
    /// <summary>
    /// Empty Constructor for FluentInteractions
    /// </summary>
    private TranslationsEdit() { }

    public TranslationsEdit(Guid? translationsId = null, Func<Task> afterSaveSuccess = null)
    {
        InitializeComponent();
        DataContext = new TranslationsEditViewModel(Close, translationsId, afterSaveSuccess);
    }
}
