using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A strongly typed <see cref="DocumentNodeHandle"/>.
    /// </summary>
    /// <typeparam name="T">The type of document nodes the handle is to reference.</typeparam>
    [ApiVersion("2.0")]
    [NotPersisted]
    public sealed class DocumentNodeHandle<T> : DocumentNodeHandle where T : DocumentNode
    {
        /// <summary>
        /// Taking only T lets the typed properties below cast the base node back to T.
        /// </summary>
        [ApiVersion("2.0")]
        public DocumentNodeHandle(T documentNode)
            : base(documentNode)
        {
        }

        /// <summary>
        /// Gets the strongly typed node the handle is referencing.
        /// </summary>
        public new T Node
        {
            [ApiVersion("2.0")]
            get { return (T)base.Node; }
        }

        /// <summary>
        /// INTERNAL: Gets the node in Analysis structure as strongly typed node (which could change).
        /// </summary>
        internal new T LiveNode
        {
            // A null live node casts to null; a live node of another type would throw
            // InvalidCastException.
            get { return (T)base.LiveNode; }
        }


        /// <summary>
        /// INTERNAL: Gets the node in Analysis structure as strongly typed node if and only if it is attached.
        /// </summary>
        internal T AttachedLiveNode
        {
            get
            {
                // Checked before the live node is read, so it is read only on the application
                // thread.
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                T liveNode = this.LiveNode;
                // Returns null both when there is no live node and when it is detached.
                return (liveNode != null && liveNode.IsAttached) ? liveNode : null;
            }
        }
    }
}
