/*
 * Names whether camera preview movement is locked or unlocked.
 */
namespace Ixremex.UI.Wpf.ViewModels
{
    public enum CameraPreviewMovementStatus
    {
        Unlocked = 0,
        Locked = 1,
    }
}
