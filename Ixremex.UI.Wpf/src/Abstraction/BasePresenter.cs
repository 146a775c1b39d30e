using System.Windows;

namespace Ixremex.UI.Wpf.Abstraction;

/// <summary>
/// Owns one window of type T. The view exists from construction on, so subclasses can set its
/// DataContext in their own constructors.
/// </summary>
public abstract class BasePresenter<T> where T : Window, new()
{
    protected T View { get; set; }

    protected BasePresenter()
    {
        View = new T();
    }

    public virtual void Show()
    {
        View.Show();
    }

    /// <summary>
    /// Modal: returns only when the window has closed.
    /// </summary>
    protected void ShowDialog()
    {
        View.ShowDialog();
    }

    public void Close()
    {
        View.Close();
    }

    /// <summary>
    /// A closed window cannot be shown again, so a new one is built; the old one is closed so it
    /// does not keep the application alive.
    /// </summary>
    protected void Init(object viewModel)
    {
        View?.Close();
        View = new T();
        View.DataContext = viewModel;
    }

    protected void ReplaceView(T view)
    {
        View?.Close();
        View = view;
    }
}
