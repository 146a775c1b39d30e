using System;

namespace Ixremex.UI.Wpf.Features.CameraInspector
{
    /// <summary>
    /// A camera property next to the value its preset expects; compareCondition is called as
    /// (current, expected).
    /// </summary>
    public class PropertyInspectionResult<T>(T expectedProperty, T currentProperty, Func<T, T, bool> compareCondition)
    {
        public T ExpectedProperty { get; } = expectedProperty;
        public T CurrentProperty { get; } = currentProperty;
        public bool IsCorrect { get; } = compareCondition(currentProperty, expectedProperty);
    }
}
