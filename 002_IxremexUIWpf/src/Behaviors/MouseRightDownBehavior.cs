using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.Behaviors
{
    /// <summary>
    /// Attached property that runs a command when the right mouse button goes down. The command
    /// gets null as its parameter.
    /// </summary>
    public static class MouseRightDownBehavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
            "Command",
            typeof(ICommand),
            typeof(MouseRightDownBehavior),
            new PropertyMetadata(null, OnCommandChanged));

        public static void SetCommand(UIElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        public static ICommand GetCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                // A handler is added on every change of the property. Each handler looks up the
                // current command when the click happens.
                element.MouseRightButtonDown += (object sender, MouseButtonEventArgs args) =>
                {
                    var command = GetCommand(element);

                    // Nothing runs while the command is null or CanExecute(null) returns false.
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                };
            }
        }
    }
}
