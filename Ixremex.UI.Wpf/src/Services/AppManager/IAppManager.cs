/*
 * Declares a single shutdown operation for the running application.
 */
namespace Ixremex.UI.Wpf.Services.AppManager
{
    interface IAppManager
    {
        void Shutdown();
    }
}
