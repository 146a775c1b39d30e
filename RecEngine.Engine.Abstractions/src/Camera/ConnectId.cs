using System.Collections.Generic;

namespace RecEngine.Engine.Abstractions.Camera;

/// <summary>
/// Identifies a camera. Two ids are equal when their values are equal, whatever their type.
/// </summary>
public class ConnectId<T>
{
    public T Value { get; }

    public ConnectId(T value)
    {
        Value = value;
    }

    public override bool Equals(object obj) => obj is ConnectId<T> other && EqualityComparer<T>.Default.Equals(Value, other.Value);

    public override int GetHashCode() => Value?.GetHashCode() ?? 0;

    public override string ToString() => Value?.ToString();
}

/// <summary>
/// An id whose value is the camera's serial number.
/// </summary>
public class ConnectId : ConnectId<string>
{
    public ConnectId(string value) : base(value)
    {
    }

    public static explicit operator string(ConnectId id) => id.Value;
}
