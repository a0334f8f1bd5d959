using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// This Data Panel contains only the data in the Data Canvas Mode.
	/// 
	/// The idea is to allow extensions using the Data Canvas (like the AFM) to remove the data manager from the user interface.
	/// 
	/// This will also mask out any data from the document (so users will not see what the source data looks like) and leave only
	/// what is produced using data exploration steps.
	/// </summary>
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(58, 0)]
	class DataCanvasDataPanel : Elteno.Dxp.Application.DataPanel
	{
		public DataCanvasDataPanel()
		{
		}

		private DataCanvasDataPanel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		// Only show data from the canvas

		/// <inheritdoc/>
		public override DataTable SelectedTable
		{
			get
			{
				DataTable selected = base.SelectedTable;
				// In this mode the unmasked selection from the base panel is returned as it is.
				if (IncludeAllTables)
				{
					//When in this mode, the Selected Table will now be a container for any Data Canvas created tables
					//So only when that's the case, we should keep the the "unmasked" Selected Table
					return selected;
				}

				// Prefers the table active in the canvas and falls back to the base selection when
				// there is none.
				return DataManager.Canvas.ActiveTable ?? selected;
			}
			set
			{
				// Setting goes to the base property, so a later get can still return the canvas
				// table instead.
				base.SelectedTable = value;
			}
		}

		/// <inheritdoc/>
		public override bool ShowRecommendationsDefault
		{
			get { return false; }
		}

		/// <inheritdoc/>
		public override bool ShowVisualizationRecommendations
		{
			get { return false; }
		}


		/// <summary>
		/// Histograms are always disabled in this panel.
		/// </summary>
		public override bool CanAddHistogram
		{
			get
			{
				// Dependency between Chart and Composite Chart in the Data Cavnas mode is not viable.
				return false;
			}
		}

		/// <inheritdoc/>
		protected override bool CanSelectTable(DataTable table)
		{
			// Any non-null table can be selected, whatever the base class would allow.
			return table != null;
		}

		// Keep Selected Columns in sync with the true column selection in the document
		public override IEnumerable<Guid> SelectedColumns
		{
			get { return base.SelectedColumns; }
			set
			{
				// Writes go to the document's own data panel; this panel's value then follows
				// through UpdateColumnSelection.
				Context.GetAncestor<Document>().DataPanel.SelectedColumns = value;
			}
		}

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Column selection is tied to the document's data panel, the single place where it is
			// kept.
			DataPanel dataPanel = Context.GetAncestor<Document>().DataPanel;

			//Keep Selected Column Up To Date
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, UpdateColumnSelection,
				new Trigger[] { Trigger.CreatePropertyTrigger(dataPanel, DataPanel.PropertyNames.SelectedColumns) });
		}

		private void UpdateColumnSelection(DocumentNode changedNode, PropertyName propertyName)
		{
			DataPanel dataPanel = Context.GetAncestor<Document>().DataPanel;
			// Sets the base property directly, because the overridden setter would write back to
			// the document panel again.
			base.SelectedColumns = dataPanel.SelectedColumns;
		}
	}
}
