/*
 * Exposes an element's ActualWidth and ActualHeight as attached properties that bindings can read.
 * Setting Monitor to true on a FrameworkElement subscribes to its SizeChanged event and copies the
 * current size at once. Each later resize copies it again. Setting Monitor to false unsubscribes,
 * and the last copied values stay in place.
 */
using System.Windows;

namespace Ixremex.UI.Wpf.Helpers
{
    public static class BindableSize
    {
        /// <summary>
        /// Reads 0.0 until Monitor is turned on for the element.
        /// </summary>
        public static readonly DependencyProperty BindableActualWidthProperty =
            DependencyProperty.RegisterAttached("BindableActualWidth", typeof(double), typeof(BindableSize), new PropertyMetadata(0.0));

        public static readonly DependencyProperty BindableActualHeightProperty =
            DependencyProperty.RegisterAttached("BindableActualHeight", typeof(double), typeof(BindableSize), new PropertyMetadata(0.0));

        public static double GetBindableActualWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(BindableActualWidthProperty);
        }

        public static void SetBindableActualWidth(DependencyObject obj, double value)
        {
            obj.SetValue(BindableActualWidthProperty, value);
        }

        public static double GetBindableActualHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(BindableActualHeightProperty);
        }

        public static void SetBindableActualHeight(DependencyObject obj, double value)
        {
            obj.SetValue(BindableActualHeightProperty, value);
        }

        public static readonly DependencyProperty MonitorProperty =
            DependencyProperty.RegisterAttached("Monitor", typeof(bool), typeof(BindableSize), new PropertyMetadata(false, OnMonitorChanged));

        public static bool GetMonitor(DependencyObject obj)
        {
            return (bool)obj.GetValue(MonitorProperty);
        }

        public static void SetMonitor(DependencyObject obj, bool value)
        {
            obj.SetValue(MonitorProperty, value);
        }

        /// <summary>
        /// Targets that are not FrameworkElements are ignored, so Monitor has no effect on them.
        /// </summary>
        private static void OnMonitorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement fe)
            {
                if ((bool)e.NewValue)
                {
                    fe.SizeChanged += Fe_SizeChanged;
                    // The immediate copy lets an element that is already laid out report its size
                    // without waiting for a resize.
                    SetBindableActualWidth(fe, fe.ActualWidth);
                    SetBindableActualHeight(fe, fe.ActualHeight);
                }
                else
                {
                    // Removing a handler that was never added is a no-op for .NET events, so this
                    // is harmless if Monitor was never true.
                    fe.SizeChanged -= Fe_SizeChanged;
                }
            }
        }

        /// <summary>
        /// One static handler serves every monitored element, so the element is taken from sender
        /// rather than from captured state.
        /// </summary>
        private static void Fe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                SetBindableActualWidth(fe, fe.ActualWidth);
                SetBindableActualHeight(fe, fe.ActualHeight);
            }
        }
    }
}
