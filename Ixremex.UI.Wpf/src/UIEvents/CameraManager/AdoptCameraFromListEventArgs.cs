/*
 * Event data that carries a single read-only ConnectId string, set at construction.
 */
namespace Ixremex.UI.Wpf.UIEvents.CameraManager
{
    public class AdoptCameraFromListEventArgs
    {
        public AdoptCameraFromListEventArgs(string connectId)
        {
            ConnectId = connectId;
        }

        public string ConnectId { get; }
    }
}
