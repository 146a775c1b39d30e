/*
 * Keeps a rolling window of recorded seconds, at most axisLengthSeconds long, plus a list of
 * colored markers, and turns each marker into a horizontal position on the UI axis. A one-second
 * timer drives UpdateAxis, which trims the window, drops markers older than it, appends the
 * current second and pushes the count into Loader. Start and Stop arm and disarm that timer.
 * AddMarker and the AxisMarkers getter run on the caller's thread, so reads and writes of the
 * seconds and markers after construction go through _axisLock. Positions are scaled by the width
 * last reported through ActualUiAxisWidthUpdated.
 */
using RecEngine.Engine.Abstractions.Time;
using Ixremex.UI.Wpf.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Drawing;

namespace Ixremex.UI.Wpf.Features.ChallengeAxis;

public class TimeAxis : INotifyPropertyChanged
{
    public AxisLoader Loader { get; private set; }
    /// <summary>
    /// Copies the queue under the lock, so callers enumerate a snapshot that later ticks cannot
    /// change.
    /// </summary>
    public IEnumerable<ReTimestamp> PassedTimestamps { get { lock (_axisLock) return _passedTimestamps.ToArray(); } }

    public TimeAxis(int axisLengthSeconds)
    {
        _actualUiAxisWidth = 0;
        _state = TimeAxisState.Stopped;
        _axisLengthSeconds = axisLengthSeconds;
        _markers = new List<Marker>();
        _passedTimestamps = new Queue<ReTimestamp>(axisLengthSeconds);
        // Created disarmed; Start arms it.
        _axisTimer = new Timer(UpdateAxis, null, Timeout.Infinite, Timeout.Infinite);
        Loader = new AxisLoader(0, _axisLengthSeconds);

        // The width starts at 0, so until the view invokes ActualUiAxisWidthUpdated every marker
        // is placed at x = -3.75.
        ActualUiAxisWidthUpdated += delegate (double actualWidth)
        {
            _actualUiAxisWidth = actualWidth;
        };
    }

    /// <summary>
    /// Runs on a thread-pool thread, so PropertyChanged is raised there. Order matters: drop the
    /// oldest second when full, prune markers against the new oldest, then append the current
    /// second. The seconds and markers are changed and read under one lock, since the UI thread
    /// adds markers and reads both.
    /// </summary>
    private void UpdateAxis(object? state)
    {
        lock (_axisLock)
        {
            RemoveOutOfAxisRangeTimestamps();
            RemoveOutOfAxisRangeMarkers();
            AddCurrentTimestampToAxis();

            Loader.UpdateProgress(_passedTimestamps.Count);
        }
        OnPropertyChanged(nameof(AxisMarkers));
    }

    private void RemoveOutOfAxisRangeTimestamps()
    {
        // Dropping one second per tick is enough, because at most one second is appended per tick.
        if (_passedTimestamps.Count >= _axisLengthSeconds)
        {
            _passedTimestamps.Dequeue();
        }
    }

    private void AddCurrentTimestampToAxis()
    {
        var currentSecondTimestamp = ReTimestamp.Now;
        var axisIsFull = _passedTimestamps.Count >= _axisLengthSeconds;
        // The comparison is at second resolution, so two ticks inside the same second store that
        // second only once.
        var tsAlreadyExistsOnAxis = _passedTimestamps.Any(timestamp => timestamp.EqualsBySeconds(currentSecondTimestamp));
        if (axisIsFull || tsAlreadyExistsOnAxis)
        {
            return;
        }

        _passedTimestamps.Enqueue(currentSecondTimestamp);
    }

    private void RemoveOutOfAxisRangeMarkers()
    {
        var markersExists = _markers.Any();
        var passedTimestampsExists = _passedTimestamps.Any();

        if (markersExists && passedTimestampsExists)
        {
            var theOldestAllowedTimestamp = _passedTimestamps.Peek();

            // Removes markers whose second is older than the oldest kept second; a marker in that
            // same second stays.
            _markers.RemoveAll(marker => marker.Timestamp.AsSeconds < theOldestAllowedTimestamp.AsSeconds);
        }
    }

    public void Start()
    {
        if (_state == TimeAxisState.Started)
        {
            return;
        }

        _state = TimeAxisState.Started;
        StartOrResumeTimer();
    }

    public void Stop()
    {
        if (_state == TimeAxisState.Stopped)
        {
            return;
        }

        _state = TimeAxisState.Stopped;
        StopTimer();
    }

    public void AddMarker(ReTimestamp timestamp, Color color)
    {
        lock (_axisLock)
            _markers.Add(new Marker(timestamp, color));
        OnPropertyChanged(nameof(AxisMarkers));
    }

    public IEnumerable<AxisMarker> AxisMarkers
    {
        get
        {
            // Each x is the width times the proportion, minus half of WidthOfMarkerControl. With
            // width 600 and proportion 0.0417 it is 25 - 3.75 = 21.25. The array is built inside
            // the lock, so the walk over the queue cannot race a tick.
            lock (_axisLock)
                return _markers.Select(marker =>
                    new AxisMarker(marker.Timestamp.AsMilliseconds, marker.Color,
                        new PositionInCanvas(_actualUiAxisWidth * CountMarkerPositionProportionOnAxis(marker) - (WidthOfMarkerControl / 2), 0))).ToArray();
        }
    }

    const float WidthOfMarkerControl = 7.5f;

    private float CountMarkerPositionProportionOnAxis(
        Marker marker, ushort widthOfMarkerControl = 15)
    {
        int secondIndex = 0;
        foreach (var timestamp in _passedTimestamps)
        {
            if (timestamp.EqualsBySeconds(marker.Timestamp))
            {
                var millisecondsIntoSecond = marker.Timestamp.AsMilliseconds % 1000;
                // The proportion is the marker's offset into the window in milliseconds over the
                // window length. With 60 seconds, a marker 500 ms into the third kept second gives
                // (2·1000 + 500) / 60000 ≈ 0.0417.
                return ((secondIndex * 1000) + millisecondsIntoSecond) / (_axisLengthSeconds * 1000.0f);
            }
            secondIndex++;
        }


        // A marker whose second is no longer in the window gets -1, which places it left of the
        // axis start.
        return -1;
    }

    private void StopTimer()
    {
        _axisTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    private void StartOrResumeTimer()
    {
        // A due time of zero runs the first tick at once, then one tick every second.
        _axisTimer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(1));
    }

    private double _actualUiAxisWidth;
    private TimeAxisState _state;

    private readonly int _axisLengthSeconds;
    private readonly List<Marker> _markers;
    private readonly Queue<ReTimestamp> _passedTimestamps;
    private readonly Timer _axisTimer;
    private readonly object _axisLock = new();

    public Action<double> ActualUiAxisWidthUpdated;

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
