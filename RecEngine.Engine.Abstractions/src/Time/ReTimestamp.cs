using System;

namespace RecEngine.Engine.Abstractions.Time;

/// <summary>
/// Milliseconds since the Unix epoch, from the one clock shared by cameras and UI. Blank is 0.
/// </summary>
public readonly struct ReTimestamp
{
    private readonly long _milliseconds;

    private ReTimestamp(long milliseconds)
    {
        _milliseconds = milliseconds;
    }

    public static ReTimestamp Now => new(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    public static ReTimestamp Blank => default;

    public static ReTimestamp FromMilliseconds(long milliseconds) => new(milliseconds);

    public long AsMilliseconds => _milliseconds;

    /// <summary>
    /// The whole second, truncated: 12345 ms is second 12.
    /// </summary>
    public long AsSeconds => _milliseconds / 1000;

    /// <summary>
    /// Whole seconds between the two: 0 exactly when both fall in the same second.
    /// </summary>
    public long DiffInSeconds(ReTimestamp other) => AsSeconds - other.AsSeconds;

    public bool EqualsBySeconds(ReTimestamp other) => AsSeconds == other.AsSeconds;
}
