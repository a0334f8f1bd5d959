using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Specialized ViewPropertyValueInfo class
    /// </summary>
    [DoNotUseOutsideAssembly] // Used by generated code.
    internal static class SnapshotCrossReferenceViewPropertyValueInfo
    {
        /// <summary>
        /// Gets the actual DocumentNode in the valueInfo.
        /// This method is only meant to be used from the generated code.
        /// </summary>
        /// <param name="valueInfo"></param>
        /// <returns></returns>
        public static T RawGetNode<T>(SnapshotViewPropertyValueInfo<SnapshotMultiplexor> valueInfo) where T : DocumentNode
        {
            // Uses RawGetValue, so the value's validity is not applied, unlike GetNode.
            return GetNodeFromSnapshotMultiplexor<T>(valueInfo.RawGetValue());
        }

        /// <summary>
        /// Gets the actual DocumentNode in the valueInfo.
        /// This method is meant to be used to do a public getter API method to get the node.
        /// Validity is handled appropriately.
        /// </summary>
        public static T GetNode<T>(SnapshotViewPropertyValueInfo<SnapshotMultiplexor> valueInfo) where T : DocumentNode
        {
            return GetNodeFromSnapshotMultiplexor<T>(valueInfo.GetValue());
        }

        public static SnapshotViewPropertyValueInfo<SnapshotMultiplexor> CreateFromValueInfo<T>(ViewPropertyValueInfo<T> valueInfo)
            where T : DocumentNode
        {
            // A null node maps to a null multiplexor, keeping the validity span.
            T documentNode = valueInfo.RawGetValue();
            return new SnapshotViewPropertyValueInfo<SnapshotMultiplexor>(
                documentNode == null ? null : documentNode.NodeInternals.SnapshotMultiplexor,
                valueInfo.ValiditySpan);
        }

        private static T GetNodeFromSnapshotMultiplexor<T>(SnapshotMultiplexor snapshotMultiplexor)
            where T : DocumentNode
        {
            // GetNode resolves the node for the current thread's generation, or the live node
            // outside a snapshot transaction.
            return snapshotMultiplexor == null ? null : (T)snapshotMultiplexor.GetNode();
        }
    }
}
