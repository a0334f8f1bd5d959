using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides methods for handling asynchronous tasks and allows for progressive evaluation, and returning a result in
    /// chunks while evaluation continues in the background.
    /// </summary>
    /// <typeparam name="TModel">The type of the source model node.</typeparam>
    /// <typeparam name="TItem">The type of the source item.</typeparam>
    [ApiVersion("2.2.0")]
    [ApiExtendable]
    public abstract class CustomWorker<TModel, TItem>
        : Worker<TModel, TItem>
        where TModel : DocumentNode
        where TItem : WorkItem
    {
        /// <summary>
        /// Initializes a new instance of the CustomWorker class.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected CustomWorker()
        {
        }
    }
}
