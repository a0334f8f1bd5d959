/*
 * A serializable document node with no data of its own. It links page-list changes in the current
 * document to the predictive modeling tool. When its event handlers are declared, it looks up the
 * analysis application and that application's document. If either is missing, it registers
 * nothing. Otherwise, any change to the page list calls
 * PredictiveModelingTool.OnDocumentPagesAddedOrDeleted with that document.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Predictives
{
    [Serializable]
    [PersistenceVersion(11, 0)]
    [DoNotUseOutsideAssembly]
    internal class PredictiveModelingToolState : CustomNode
    {
        public PredictiveModelingToolState() : base()
        {
        }

        /// <summary>
        /// The deserialization constructor. Because the class has no fields, base restores all
        /// state.
        /// </summary>
        protected PredictiveModelingToolState(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nothing extra is written. Any field added later must be saved here and restored in
            // the constructor above.
            base.GetObjectData(info, context);
        }

        /// <inheritdoc />
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            AnalysisApplication analysisApplication = Context.GetService<AnalysisApplication>();
            if (analysisApplication == null)
            {
                return;
            }

            Document document = analysisApplication.Document;
            if (document == null)
            {
                return;
            }

            Trigger pageTrigger = Trigger.CreatePropertyTrigger(document.Pages, DocumentNodeListBase<Page>.PropertyNames.Items);
            if (pageTrigger != null)
            {
                // The lambda captures the document found when handlers are declared; it is not
                // looked up again on each page change.
                InternalEventHandler pageEventHandler = (sender, e) => { PredictiveModelingTool.OnDocumentPagesAddedOrDeleted(document); };
                if (pageEventHandler != null)
                {
                    eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, pageEventHandler, pageTrigger);
                }
            }
        }
    }

}
