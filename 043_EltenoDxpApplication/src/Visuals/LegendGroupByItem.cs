using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An item in the legend that represents the group by axis.
    /// </summary>
    [Serializable, ApiVersion("2.0"), PersistenceVersion(1, 1)]
    public sealed class LegendGroupByItem : LegendAxisItem
    {
        /// <summary>
        /// The title is excluded from serialization, so after deserialization it is null until
        /// SetTitle is called again.
        /// </summary>
        [NonSerialized]
        private string title;

        /// <summary>
        /// Gets the name of the legend item
        /// </summary>
        [ApiVersion("2.0")]
        public override string Title
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// The owner has to call this to supply the title, since this class never computes one
        /// itself.
        /// </summary>
        internal void SetTitle(string newTitle)
        {
            title = newTitle;
        }

        internal LegendGroupByItem(bool visible)
            : base(visible)
        {
        }

        private LegendGroupByItem(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Method used when serializing a LegendGroupByItem
        /// </summary>
        /// <param name="info">instance to add serialization data to</param>
        /// <param name="context">serialization context</param>
        protected sealed override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Only the base data is written, which matches the title not being persisted; the
            // override is sealed so no subclass can add fields.
            base.GetObjectData(info, context);
        }
    }
}
