/*
 * Supplies a tooltip detail that shows a plot action's description. The constructor and the
 * serialization constructor both fill the one cross-reference to the PlotAction. The serialization
 * constructor reads it under the same property name that GetObjectData writes, so the two must
 * stay in step. When details are gathered, GetDetailGeneratorsCore yields at most one
 * DetailsRetriever, and only if the action is enabled and has a non-empty description. That
 * retriever builds a text detail, titled with the tooltip resource, each time it is invoked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents an action detail.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class ActionDetailItem : NamedDetailItem
    {
        /// <summary>
        /// Cross-reference to the action whose description is shown. It is read through the
        /// PlotAction property and saved under PrivatePropertyNames.PlotAction.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<PlotAction> plotAction;

        [DoNotUseOutsideAssembly]
        internal ActionDetailItem(string name, PlotAction plotAction)
            : base(name)
        {
            CreateProperty(PrivatePropertyNames.PlotAction, out this.plotAction, plotAction);
        }

        /// <summary>
        /// Gets the display name of the detail.
        /// </summary>
        public override string DisplayName
        {
            get { return Resources.PlotActionTooltip; }
        }

        private PlotAction PlotAction
        {
            get { return this.plotAction.Value; }
        }

        /// <summary>
        /// Restores the cross-reference by the name GetObjectData writes it under. Changing one
        /// name without the other leaves the field unmatched on load.
        /// </summary>
        private ActionDetailItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.PlotAction, out this.plotAction);
        }

        /// <summary>
        /// Used to populate serialization data for the class.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.plotAction);
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName PlotAction = DocumentNode.PropertyNames.CreatePropertyName("PlotAction");
        }
        /// <summary>
        /// Enabled and Description are checked once, when the sequence is enumerated. The retriever
        /// reads the description again through the property each time it runs, so a later text
        /// change shows up, but a later disable does not remove the detail.
        /// </summary>
        internal override IEnumerable<DetailsRetriever> GetDetailGeneratorsCore(DataRowCursorBuilder cursorBuilder)
        {
            if (this.PlotAction.Enabled && !string.IsNullOrEmpty(this.PlotAction.Description))
            {
                yield return new DetailsRetriever(() =>
                    new TextPlotDetail(
                            this.DisplayName,
                            this.plotAction.Value.Description,
                            100));
            }
        }
    }
}
