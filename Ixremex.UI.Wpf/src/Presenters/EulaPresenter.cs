/*
 * Each Show builds a new Eula view from the service container and passes this presenter's Close as
 * its callback, then displays it.
 */
using LightInject;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.Presenters
{
    public class EulaPresenter : BasePresenter<Eula>
    {
        private readonly IServiceContainer _services;
        public EulaPresenter(IServiceContainer services)
        {
            _services = services;
        }
        public override void Show()
        {
            ReplaceView(new Eula(_services, Close));
            base.Show();
        }
    }
}
