namespace Ixremex.UI.Wpf.Abstraction;

/// <summary>
/// Marks a window as a view.
/// </summary>
public interface IView
{
}
