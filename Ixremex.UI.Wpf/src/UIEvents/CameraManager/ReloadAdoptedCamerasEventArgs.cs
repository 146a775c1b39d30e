/*
 * An event-argument type with no members; its type alone marks the event.
 */
namespace Ixremex.UI.Wpf.UIEvents.CameraManager
{
    public class ReloadAdoptedCamerasEventArgs
    {
    }
}
