using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// A delegate to methods that can be executed by a worker thread.
    /// </summary>
    [ApiVersion("2.1.0")]
    public delegate void WorkerThreadExecutor();

}
