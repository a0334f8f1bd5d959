/*
 * Obsolete column wrapper that keeps a data column and the owning plot's TableColumnCollection,
 * and forwards link rendering and width to that collection, keyed by the data column's Id. The
 * undoable width and showTextAsLink fields are used only by serialization; the properties never
 * read or write them. The collection and data column references are not serialized, so only
 * instances built through the internal constructor can use the properties.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a visible column in String combined line representation
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    [Obsolete("Use TableColumn instead")]
    public sealed class TablePlotVisibleColumn : TablePlotColumn
    {
        /// <summary>
        /// PropertyNames
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : TablePlotColumn.PropertyNames
        {
            /// <summary>
            /// Width
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Width = DocumentNode.PropertyNames.CreatePropertyName("Width");
            /// <summary>
            /// ShowTextAsLink
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName ShowTextAsLink = DocumentNode.PropertyNames.CreatePropertyName("ShowTextAsLink");
        }

        readonly UndoableProperty<int> width;
        readonly UndoableProperty<bool> showTextAsLink;
        /// <summary>
        /// Not serialized; set only by the internal constructor.
        /// </summary>
        [NonSerialized]
        readonly TableColumnCollection collection;
        [NonSerialized]
        readonly DataColumn dc;

        /// <summary>
        /// Assigns only the forwarding targets; the undoable fields are not created on this path.
        /// </summary>
        internal TablePlotVisibleColumn(DataColumn column, TableColumnCollection collection)
        {
            this.collection = collection;
            this.dc = column;
        }

        internal override string GetDataColumnNameCore()
        {
            return dc.Name;
        }

        /// <summary>
        /// Gets or sets whether this column should be renderd as a link or not
        /// </summary>
        public bool ShowTextAsLink
        {
            [ApiVersion("2.0")]
            get
            {
                // True only for link renderer settings with a non-empty link template; a link
                // renderer whose template is null or empty reads as false.
                var vr = collection.GetRendererSettings(dc.Id);
                if (vr is LinkValueRendererSettings)
                {
                    string lt = (vr as LinkValueRendererSettings).LinkTemplate;
                    return lt != null && lt.Length != 0;
                }
                return false;
            }
            [ApiVersion("2.0")]
            set
            {
                // Assigning false switches the column to the default renderer, whatever renderer
                // it had before.
                collection.SetValueRenderer(dc, value ? ValueRendererTypeIdentifiers.LinkRenderer : ValueRendererTypeIdentifiers.DefaultRenderer);
            }
        }

        /// <summary>
        /// Gets or sets the column width
        /// </summary>
        public int Width
        {
            [ApiVersion("2.0")]
            get
            {
                return collection.GetWidth(dc.Id);
            }
            [ApiVersion("2.0")]
            set
            {
                // Widths below 10 are rejected before they reach the collection.
                Robustness.ValidateArgumentRange("Width",10,int.MaxValue, value);
                collection.SetWidth(dc.Id, value);
            }
        }

        #region serialization

        /// <summary>
        /// Restores the persisted undoable properties; collection and dc are NonSerialized and stay
        /// null on this path.
        /// </summary>
        TablePlotVisibleColumn(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.Width, out width);
            this.DeserializeProperty(info, context, PropertyNames.ShowTextAsLink, out showTextAsLink);
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, width);
            SerializeProperty(info, context, showTextAsLink);
        }
        #endregion
    }
}
