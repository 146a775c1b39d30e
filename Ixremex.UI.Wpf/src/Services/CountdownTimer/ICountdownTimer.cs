/*
 * Declares an awaitable countdown over seconds that takes an action.
 */
using System;
using System.Threading.Tasks;

namespace Ixremex.UI.Wpf.Services.CountdownTimer
{
    interface ICountdownTimer
    {
        Task Countdown(int seconds, Action countdownAction);
    }
}
