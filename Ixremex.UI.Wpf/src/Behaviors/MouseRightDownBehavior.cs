/*
 * Attaches a command to any UI element so that a right mouse button press on it runs that command.
 * Setting the Command attached property triggers OnCommandChanged, which hooks
 * MouseRightButtonDown and marks the element with the private HandlerAdded flag. On each press,
 * the handler reads the current command and runs it if CanExecute allows.
 */
using System.Windows;
using System.Windows.Input;

namespace Ixremex.UI.Wpf.Behaviors
{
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

        /// <summary>
        /// This per-element flag keeps the handler from being attached more than once when the
        /// command is reassigned. It defaults to false.
        /// </summary>
        private static readonly DependencyProperty HandlerAddedProperty =
            DependencyProperty.RegisterAttached("HandlerAdded", typeof(bool), typeof(MouseRightDownBehavior), new PropertyMetadata(false));

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler is added once, when the element first gets a command; it looks up the
            // current command when the click happens, so later changes need no other handler.
            if (d is UIElement element && !(bool)element.GetValue(HandlerAddedProperty))
            {
                element.SetValue(HandlerAddedProperty, true);
                // The handler is never removed, so a command later set to null makes presses do
                // nothing. The event is not marked handled and continues routing.
                element.MouseRightButtonDown += (object sender, MouseButtonEventArgs args) =>
                {
                    var command = GetCommand(element);

                    // The command gets a null parameter for both CanExecute and Execute.
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                };
            }
        }
    }
}
