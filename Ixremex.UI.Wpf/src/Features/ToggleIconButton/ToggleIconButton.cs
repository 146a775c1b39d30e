/*
 * Tracks which enum state a button is in and exposes the icon path mapped to that state. Whenever
 * Toggle sets the state, it raises a change for IconPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ixremex.UI.Wpf.Features.ToggleIconButton;

public class ToggleIconButton<TState> : INotifyPropertyChanged where TState : Enum
{
    public string IconPath => _stateIconPaths[_state];
    public TState State => _state;

    private ToggleIconButton()
    {
    }

    public ToggleIconButton(Dictionary<TState, string> stateIconPaths, TState initialState)
    {
        // Fewer than two entries are rejected, since Toggle needs a first and a second key to
        // switch between.
        if (stateIconPaths.Count < 2)
        {
            throw new Exception("Toggle button must have 2 states at least");
        }

        _stateIconPaths = stateIconPaths;
        _state = initialState;
    }

    public void Toggle()
    {
        TState firstState = _stateIconPaths.Keys.First();
        TState secondState = _stateIconPaths.Keys.Skip(1).FirstOrDefault();

        // Switches between the first two keys in the dictionary's enumeration order. From the
        // first key it goes to the second; from any other state, including a third key, it goes
        // back to the first.
        if (EqualityComparer<TState>.Default.Equals(_state, firstState))
        {
            _state = secondState;
        }
        else
        {
            _state = firstState;
        }

        OnPropertyChanged(nameof(IconPath));
    }

    public void Toggle(TState state)
    {
        // Accepts any value, but a state with no entry in the dictionary makes the IconPath getter
        // throw when it is read.
        _state = state;
        OnPropertyChanged(nameof(IconPath));
    }

    private Dictionary<TState, string> _stateIconPaths;
    private TState _state;

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
