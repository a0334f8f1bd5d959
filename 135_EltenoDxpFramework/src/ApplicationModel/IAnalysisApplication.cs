/*
 * Exposes the application as a service provider that also hands out its document view manager.
 */
using System;
using Elteno.Dxp.Framework.Commands;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal interface IAnalysisApplication : IServiceProvider
    {
        DocumentViewManager DocumentViewManager { get; }
    }
}
