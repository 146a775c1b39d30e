/*
 * Holds a progress value and its upper bound for WPF binding, and raises PropertyChanged when the
 * value moves. TimeAxis creates one with the bound set to its length in seconds and passes it the
 * count of recorded seconds on each tick.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ixremex.UI.Wpf.Features.ChallengeAxis;

public class AxisLoader : INotifyPropertyChanged
{
    public double ElapsedSeconds { get; private set; }
    public double MaxElapsedSeconds { get; private set; }

    private AxisLoader() { }

    public AxisLoader(double elapsedSeconds, double maxElapsedSeconds, Visibility visibility = Visibility.Visible)
    {
        ElapsedSeconds = elapsedSeconds;
        MaxElapsedSeconds = maxElapsedSeconds;
    }

    /// <summary>
    /// The check uses the stored value, not the new one. Once ElapsedSeconds has reached
    /// MaxElapsedSeconds, later calls change nothing and raise no event.
    /// </summary>
    public void UpdateProgress(double elapsedSeconds)
    {
        if (ElapsedSeconds < MaxElapsedSeconds)
        {
            ElapsedSeconds = elapsedSeconds;
            OnPropertyChanged(nameof(ElapsedSeconds));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
