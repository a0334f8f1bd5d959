using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots {
	/// <summary>
	/// Button specification for the edit calculation button.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditCalculationButtonSpecification : ButtonSpecification {
		private readonly Visualization visualization;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditCalculationButtonSpecification"/> class.
		/// </summary>
		public EditCalculationButtonSpecification(Visualization visualization, WebControlBase invalidationTarget) : base(WebControlResources.EditCalculation) {
			this.visualization = visualization;
			// The trigger follows both the table reference and the table's column producer, so
			// replacing the table or changing its calculation invalidates the content and
			// re-evaluates Visible.
			Trigger columnProducerTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(visualization.Data, VisualizationData.PropertyNames.DataTableReference, DataTable.PropertyNames.ColumnProducer);
			EventManager.AddEventHandler(invalidationTarget.InvalidateContent, new[] { columnProducerTrigger });

			// The table is read again at click time rather than captured, because the reference
			// can change after construction and may be null by then.
			ClickAction = absoluteBounds => {
				DataTable dataTable = visualization.Data.DataTableReference;
				if (dataTable != null) {
					dataTable.EditSettings();
				}
			};
		}

		/// <summary>
		/// Returns true if the button should be visible.
		/// </summary>
		public override bool Visible {
			get {
				var dataTable = visualization.Data.DataTableReference;
				// Shown only for a non-null transformed data table that has editable settings; the
				// click action checks only for null.
				return dataTable != null && dataTable.TableType == DataTableType.Calculated && dataTable.HasEditableSettings;
			}
		}

		/// <summary>
		/// Returns the absolute uri to the svg resource corresponding to this button specification.
		/// </summary>
		/// <returns></returns>
		protected override string GetSvgUrl() {
			return "Images/Buttons/Calculator.svg";
		}

		/// <summary>
		/// Gets the names of the different button states. The default state should always be included.
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<string> EnumerateClasses() {
			// This is the default state class; it is the only state this button yields.
			yield return "calculator-button";
		}
	}
}
