using System;

namespace Elteno.Dxp.Framework.Services
{
    /// <summary>
    /// A public service that the service registry it is registered in disposes when the registry is disposed.
    /// </summary>
    public interface IDisposableServiceForPublicServices : IDisposable
    {
    }
}
