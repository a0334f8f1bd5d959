/*
 * Contract for reacting to an exception, given the service provider available at that moment.
 */
using System;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal interface ICrashHandler
    {
        void HandleCrash(IServiceProvider serviceProvider, Exception exception);
    }
}
