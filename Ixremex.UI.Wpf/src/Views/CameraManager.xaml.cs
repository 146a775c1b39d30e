/*
 * Turns three button clicks in the camera manager window into awaitable events. Each click handler
 * checks that something subscribed, builds the matching event args and awaits the subscriber's
 * Task, so the window itself holds no camera logic. Handlers are async void, so an exception from
 * an awaited subscriber is raised on the UI thread.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ixremex.UI.Wpf.UIEvents.CameraManager;

namespace Ixremex.UI.Wpf.Views;

public partial class CameraManager : Window
{
    public delegate Task AdoptCameraFromListEventHandler(
        object sender,
        AdoptCameraFromListEventArgs e);

    public event AdoptCameraFromListEventHandler AdoptCameraFromList;

    public delegate Task DiscoverUnadoptedCamerasEventHandler(
        object sender,
        DiscoverUnadoptedCamerasEventArgs e);

    public event DiscoverUnadoptedCamerasEventHandler DiscoverUnadoptedCameras;

    public delegate Task ReloadAdoptedCamerasEventHandler(
        object sender,
        ReloadAdoptedCamerasEventArgs e);

    public event ReloadAdoptedCamerasEventHandler ReloadAdoptedCameras;

    public CameraManager() { InitializeComponent(); }

    private async void AdoptCameraFromList_OnClick(object sender, RoutedEventArgs e)
    {
        // The null-conditional makes this comparison false when there are no subscribers, so the
        // click is then ignored.
        if (AdoptCameraFromList?.GetInvocationList().Length > 0)
        {
            // The clicked button's Tag carries the id, turned into a string by ToString.
            var id = ((Button)sender).Tag.ToString();
            // With several subscribers, all of them run in order, but only the Task of the last
            // one is awaited.
            await AdoptCameraFromList.Invoke(sender, new AdoptCameraFromListEventArgs(id));
        }
    }

    private async void DiscoverUnadoptedCameras_OnClick(object sender, RoutedEventArgs e)
    {
        if (DiscoverUnadoptedCameras?.GetInvocationList().Length > 0)
        {
            await DiscoverUnadoptedCameras.Invoke(sender, new DiscoverUnadoptedCamerasEventArgs());
        }
    }

    private async void ReloadAdoptedCameras_OnClick(object sender, RoutedEventArgs e)
    {
        if (ReloadAdoptedCameras?.GetInvocationList().Length > 0)
        {
            await ReloadAdoptedCameras.Invoke(sender, new ReloadAdoptedCamerasEventArgs());
        }
    }
}
