/*
 * Lets the user scrub through recorded time one millisecond at a time and asks a callback to
 * preview the frame at the chosen instant. When the board enters Challenge, InitTimestampAxis
 * copies TimeAxis's recorded seconds into a flat array in which each slot holds one millisecond
 * timestamp. SelectedIndex is a slot number into that array. Every assignment to SelectedIndex
 * sends that slot's timestamp to the preview callback along with a cancellation token. The
 * stepping, percent and marker-jump methods all move by setting SelectedIndex, and the jumps
 * compare marker timestamps with slot contents.
 */
using RecEngine.Engine.Abstractions.Time;
using Ixremex.UI.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ixremex.UI.Wpf.Features.ChallengeAxis;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixremex.UI.Wpf.Features.ChallengePlayer;

public sealed class ChallengePlayer : INotifyPropertyChanged
{
    /// <summary>
    /// Shows the step size used by PlayMillisecondsForward and PlayMillisecondsBackward. The
    /// increase and decrease methods keep it between 1 and 300.
    /// </summary>
    public string RewindFrames => $"{_rewindMilliseconds} ms";
    public Visibility Visibility { get; private set; }
    public long MaxIndex { get; private set; }

    public void CallBroadcastFramePreview()
    {
        // Assigning the same value reruns the setter, which sends the current slot's timestamp to
        // the preview callback again.
        SelectedIndex = SelectedIndex;
    }

    public double SelectedIndex
    {
        get { return _selectedIndex; }
        set
        {
            _selectedIndex = value;

            OnPropertyChanged(nameof(SelectedIndex));
            var dateNow = DateTime.Now;
            var diff = dateNow - _newFramePreviewLastCallTime;
            // When two selections come within 25 ms of each other, the token given to the previous
            // callback is cancelled and a fresh source is made, so a fast drag can abandon earlier
            // previews. Slower selections reuse the same token.
            if (diff.TotalMilliseconds < 25)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
            }

            lock (_millisecondsAxisLockObject)
            {
                // The cast truncates the double index, so 12.7 reads slot 12. The callback's Task
                // is not awaited here.
                var previewTimestamp = _millisecondsAxis[(int)SelectedIndex];
                var token = _cancellationTokenSource.Token;
                _newFrameToPreviewSelected(previewTimestamp, token);
            }
            _newFramePreviewLastCallTime = dateNow;
        }
    }

    /// <summary>
    /// Returns recorded axis seconds around the current second: up to four before it, the current
    /// one, and up to four after it. With seconds 10..20 and current 15, the result is 11..19.
    /// </summary>
    public (ReTimestamp[] timestamps, bool hasAnyFrame) CountChallengeSecondsRange()
    {
        var orderedSeconds = _timeAxis.PassedTimestamps
            .Select(ts => ts.AsSeconds)
            .Distinct()
            .OrderBy(ts => ts)
            .ToList();

        if (!orderedSeconds.Any())
        {
            return (timestamps: Array.Empty<ReTimestamp>(), hasAnyFrame: false);
        }

        var secondsInRange = new List<ReTimestamp>();
        // The left loop starts at the current second itself, so five left items mean the current
        // second plus four earlier ones.
        int maxLeftItems = 5;
        int maxRightItems = 4;

        long currentSecond = _millisecondsAxis[(int)SelectedIndex] / 1000;
        int currentSecondIndex = orderedSeconds.IndexOf(currentSecond);
        // Returns an empty result when the current second is not among the axis's present seconds,
        // such as a second dropped from the window since InitTimestampAxis ran.
        if (currentSecondIndex == -1)
        {
            return (timestamps: Array.Empty<ReTimestamp>(), hasAnyFrame: false);
        }

        for (int i = currentSecondIndex; i >= 0 && maxLeftItems > 0; i--, maxLeftItems--)
        {
            secondsInRange.Add(ReTimestamp.FromMilliseconds(orderedSeconds[i] * 1000));
        }

        for (int i = currentSecondIndex + 1; i < orderedSeconds.Count && maxRightItems > 0; i++, maxRightItems--)
        {
            secondsInRange.Add(ReTimestamp.FromMilliseconds(orderedSeconds[i] * 1000));
        }

        return (timestamps: secondsInRange
             .OrderBy(o => o.AsSeconds).ToArray(), hasAnyFrame: true);
    }

    public void JumpToRightMarker()
    {
        var currentMillisecond = _millisecondsAxis[(int)SelectedIndex];
        var anyHasMarker = _timeAxis.AxisMarkers.Any(m => m.Timestamp > currentMillisecond);
        if (!anyHasMarker)
        {
            return;
        }

        // Picks the earliest marker after the current millisecond, then looks for the first slot
        // holding exactly that value. If that second is not in the array, no slot matches and the
        // position stays where it is.
        var nearestMillisecond = _timeAxis.AxisMarkers.Where(m => m.Timestamp > currentMillisecond).Min(m => m.Timestamp);
        for (int i = 0; i < _millisecondsAxis.Length; i++)
        {
            if (_millisecondsAxis[i] == nearestMillisecond)
            {
                SelectedIndex = i;
                break;
            }
        }
    }

    public void JumpToLeftMarker()
    {
        var currentMillisecond = _millisecondsAxis[(int)SelectedIndex];
        var anyHasMarker = _timeAxis.AxisMarkers.Any(m => m.Timestamp < currentMillisecond);
        if (!anyHasMarker)
        {
            return;
        }

        var nearestMillisecond = _timeAxis.AxisMarkers.Where(m => m.Timestamp < currentMillisecond).Max(m => m.Timestamp);
        for (int i = 0; i < _millisecondsAxis.Length; i++)
        {
            if (_millisecondsAxis[i] == nearestMillisecond)
            {
                SelectedIndex = i;
                break;
            }
        }
    }

    private long GetTheNewestMarkerIndex()
    {
        // Max throws on an empty sequence, so this relies on GetInitialPlayerPosition checking for
        // markers first. A marker with no matching slot falls back to the last slot.
        long theNewestTimestamp = _timeAxis.AxisMarkers.Max(m => m.Timestamp);
        for (int i = 0; i < _millisecondsAxis.Length; i++)
        {
            if (_millisecondsAxis[i] == theNewestTimestamp)
            {
                return i;
            }
        }

        return MaxIndex;
    }

    public void PlayMillisecondsForward()
    {
        // Steps are counted in slots, one millisecond each within a recorded second, and can cross
        // into the next recorded second. With a step of 10, slot 995 moves to 1005, which is
        // offset 5 of the second recorded second. Moves past the end stop at MaxIndex.
        if (SelectedIndex + _rewindMilliseconds <= MaxIndex)
        {
            SelectedIndex += _rewindMilliseconds;
            return;
        }
        SelectedIndex = MaxIndex;
    }

    public void PlayMillisecondsBackward()
    {
        if (SelectedIndex - _rewindMilliseconds >= 0)
        {
            SelectedIndex -= _rewindMilliseconds;
            return;
        }
        SelectedIndex = 0;
    }

    public void PlayTimeAxisPercentForward(double percent)
    {
        // percent is a fraction of the whole array, truncated to whole slots. With 60 player
        // seconds MaxIndex is 59999, so 0.1 moves 5999 slots.
        var frames = (long)(MaxIndex * percent);

        if (SelectedIndex + frames <= MaxIndex)
        {
            SelectedIndex += frames;
            return;
        }
        SelectedIndex = MaxIndex;
    }

    public void PlayTimeAxisPercentBackward(double percent)
    {
        var frames = (long)(MaxIndex * percent);

        if (SelectedIndex - frames >= 0)
        {
            SelectedIndex -= frames;
            return;
        }
        SelectedIndex = 0;
    }

    private ChallengePlayer() { }

    public ChallengePlayer(TimeAxis timeAxis, int playerSeconds, Func<long, CancellationToken, Task> newFrameToPreviewSelected)
    {
        _rewindMilliseconds = 10;
        _newFrameToPreviewSelected = newFrameToPreviewSelected;
        // The array has fixed room for playerSeconds seconds, and MaxIndex is its last slot, for
        // example 59999 for 60 seconds.
        _millisecondsAxis = new long[playerSeconds * 1000];

        _timeAxis = timeAxis;
        MaxIndex = (playerSeconds * 1000) - 1;
    }

    /// <summary>
    /// Each recorded second fills 1000 slots, offsets 0 to 999. With seconds 100 and 101, slots
    /// 0–999 hold 100000–100999 and slots 1000–1999 hold 101000–101999. All remaining slots hold
    /// 101999.
    /// </summary>
    private void InitTimestampAxis()
    {
        var uniqTimestamps = _timeAxis
            .PassedTimestamps
            .Select(ts => ts.AsSeconds)
            .Distinct()
            .OrderBy(ts => ts)
            .ToArray();

        // With no second recorded yet (P before the axis's first tick) every slot holds 999.
        var theLast = uniqTimestamps.DefaultIfEmpty().Max() * 1000 + 999;

        int i = 0;
        for (int j = 0; j < uniqTimestamps.Length; j++)
        {
            for (int m = 0; m < 1000; m++)
            {
                _millisecondsAxis[i] = uniqTimestamps[j] * 1000 + m;
                i++;
            }
        }

        for (; i < _millisecondsAxis.Length; i++)
        {
            _millisecondsAxis[i] = theLast;
        }
    }

    private long GetInitialPlayerPosition()
    {
        // With no markers the player opens at the last slot, which holds either the newest
        // recorded instant or padding equal to it.
        if (!_timeAxis.AxisMarkers.Any())
        {
            return MaxIndex;
        }

        return GetTheNewestMarkerIndex();
    }

    public void IncreaseRewindFrames()
    {
        if (_rewindMilliseconds >= 300)
        {
            return;
        }

        _rewindMilliseconds++;
        OnPropertyChanged(nameof(RewindFrames));
    }

    public void DecreaseRewindFrames()
    {
        if (_rewindMilliseconds == 1)
        {
            return;
        }

        _rewindMilliseconds--;
        OnPropertyChanged(nameof(RewindFrames));
    }

    public void ChallengeBoardStateChanged(ChallengeBoardState state)
    {
        if (state == ChallengeBoardState.Challenge)
        {
            // The array must be rebuilt before SelectedIndex is set, because the setter reads a
            // slot and sends it to the callback.
            InitTimestampAxis();
            SelectedIndex = GetInitialPlayerPosition();
            Visibility = Visibility.Visible;
            OnPropertyChanged(nameof(SelectedIndex));
        }
        else
        {
            // Leaving Challenge only hides the player; the array keeps its contents until the next
            // rebuild.
            Visibility = Visibility.Hidden;
        }
        OnPropertyChanged(nameof(Visibility));
    }

    private short _rewindMilliseconds;
    private readonly long[] _millisecondsAxis;
    /// <summary>
    /// Static, so one lock is shared by every ChallengePlayer.
    /// </summary>
    private static object _millisecondsAxisLockObject = new();
    private readonly TimeAxis _timeAxis;
    private readonly Func<long, CancellationToken, Task> _newFrameToPreviewSelected;
    private double _selectedIndex;
    private CancellationTokenSource _cancellationTokenSource = new();
    /// <summary>
    /// Starts at construction time, so the first selection is measured against it for the 25 ms
    /// check.
    /// </summary>
    private DateTime _newFramePreviewLastCallTime = DateTime.Now;
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
