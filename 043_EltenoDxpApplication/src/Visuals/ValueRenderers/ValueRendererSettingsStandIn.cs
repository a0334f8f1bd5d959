using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Threading;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Serves as a stand-in for a missing Value Renderer. The setting of this value renderer will hold on to its serialized
    /// form after deserialization. This way the intentions of the nodes that refer to this value renderer can be inspected.
    /// Since this class derives from <see cref="ValueRendererSettings"/>, it is still fully compatible with the rest of the system
    /// (e.g. you can attach it to table columns).
    /// </summary>
    /// <seealso cref="ValueRendererSettings"/>
    [ExtensionStandIn]
    [PersistenceVersion(4, 0)]
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal sealed class ValueRendererSettingsStandIn : ValueRendererSettings, IExplicitlyClonable
    {
        /// <summary>
        /// Holds the serialized form of the missing extension so it can be written back out
        /// unchanged.
        /// </summary>
        private readonly MissingExtension missingExtension;

        private ValueRendererSettingsStandIn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base data is handed over so the helper can capture what the base constructor
            // does not consume.
            missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
        }

        /// <inheritdoc/>
        internal override bool GeneratesImages
        {
            // A missing renderer never produces images.
            get { return false; }
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Writing the captured data after the base data lets the missing extension's content
            // round-trip even though its type is not available.
            StandInHelper.Serialize(info, context, missingExtension);
        }

        object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState,
            StreamingContext sContext, StreamingContext dContext)
        {
            // Cloning goes through the helper so the captured serialized form travels with the
            // copy.
            return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
        }

        void IExplicitlyClonable.UpdateReferences(CloneDict dict)
        {
            // References inside the captured data must point at the cloned nodes, not at the
            // originals.
            missingExtension.UpdateReferences(dict);
        }
    }
}
