using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides methods for handling asynchronous tasks and allows for progressive evaluation, and returning a result in
    /// chunks while evaluation continues in the background.
    /// </summary>
    /// <typeparam name="TWorker">The type of the worker for which this WorkerFactory is intended.</typeparam>
    /// <typeparam name="TModel">The type of the source model node.</typeparam>
    [ApiVersion("2.2.0")]
    [ApiExtendable]
    public abstract class CustomWorkerFactory<TWorker, TModel>
        : WorkerFactory<TWorker, TModel>
        where TWorker : Worker
        where TModel : DocumentNode
    {
        /// <summary>
        /// Initializes a new instance of the CustomWorkerFactory class.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected CustomWorkerFactory()
        {
        }
    }
}
