/*
 * Ends the application by shutting down the current WPF Application.
 */
namespace Ixremex.UI.Wpf.Services.AppManager
{
    internal class AppManager : IAppManager
    {
        public void Shutdown()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
