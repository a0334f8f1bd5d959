using System;

namespace Elteno.Dxp.Framework.Services
{
    /// <summary>
    /// A service that the service registry it is registered in disposes when the registry is disposed.
    /// </summary>
    internal interface IDisposableService : IDisposable
    {
    }
}
