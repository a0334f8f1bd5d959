/*
 * Public, serializable details object for a miniature visualization that exposes its "Rows" and
 * "Action" detail items as NamedDetailItem. Both properties hide the base members with new and
 * look up their items by name through GetDetailItem, returning null whenever the lookup does not
 * yield a NamedDetailItem. The internal constructors handle normal creation and deserialization
 * from SerializationInfo, and the nested PropertyNames can only be derived from, since it is
 * abstract with a protected constructor.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Provides access to the details of a <see cref="MiniatureVisualization"/>.
    /// </summary>
    /// <seealso cref="NamedDetailItem"/>
    [PersistenceVersion(9, 0)]
    [Serializable]
    [ApiVersion("4.0.0")]
    public class MiniatureVisualizationDetails : Details
    {
        /// <summary />
        [DoNotUseOutsideAssembly]
        internal MiniatureVisualizationDetails()
        { }

        /// <summary />
        [DoNotUseOutsideAssembly]
        internal MiniatureVisualizationDetails(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary/>
        [ApiVersion("4.0.0")]
        public abstract new class PropertyNames : Details.PropertyNames
        {
            /// <summary />
            protected PropertyNames()
            { }
        }

        /// <summary>
        /// Provides access to fetching the "Rows" <see cref="NamedDetailItem"/>.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances",
            Justification = "A custom event args is used.")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "The property is implemented in this class and is thus safe to call.")]
        public new NamedDetailItem Rows
        {
            // Cast with as, so a null lookup or an item of another type gives null instead of
            // throwing.
            [ApiVersion("4.0.0")]
            get { return this.GetDetailItem("Rows") as NamedDetailItem; }
        }

        /// <summary>
        /// Provides access to fetching the "Action" <see cref="NamedDetailItem"/>.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances",
            Justification = "A custom event args is used.")]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "The property is implemented in this class and is thus safe to call.")]
        public new NamedDetailItem Action
        {
            // Looked up by the literal key "Action", which must match the stored item's name
            // exactly.
            [ApiVersion("4.0.0")]
            get { return this.GetDetailItem("Action") as NamedDetailItem; }
        }
    }
}
