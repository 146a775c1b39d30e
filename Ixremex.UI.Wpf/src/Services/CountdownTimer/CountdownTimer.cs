/*
 * Runs one action once after a delay in seconds. Countdown stores the action and starts a
 * DispatcherTimer, and Tick stops the timer before invoking the action. A new call replaces the
 * pending action and restarts the interval.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Ixremex.UI.Wpf.Services.CountdownTimer
{
    internal sealed class CountdownTimer : ICountdownTimer
    {
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        private Action _countdownAction;
        public Task Countdown(int seconds, Action countdownAction)
        {
            _countdownAction = countdownAction;
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // calls, so each expiry fires the action once.
            _dispatcherTimer.Tick -= Tick;
            _dispatcherTimer.Tick += Tick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, seconds);
            _dispatcherTimer.Start();
            // The returned task is already complete and does not wait for the timer.
            return Task.CompletedTask;
        }

        private void Tick(object sender, EventArgs e) 
        {
            _dispatcherTimer.Stop();
            _countdownAction.Invoke();
        }
    }
}
