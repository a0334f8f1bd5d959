/*
 * Gives the current time and starts timers returned as disposable handles.
 */
using System;
using System.Threading;

namespace Elteno.Dxp.Application.WebView
{
    interface ITimeProvider
    {
        DateTime Now { get; }
        IDisposable Timer(TimerCallback onTimer, int dueTime);
    }
}
