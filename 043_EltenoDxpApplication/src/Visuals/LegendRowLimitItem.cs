/*
 * Legend text item that reports the row limit configured on the enclosing table plot, under a
 * fixed localized title.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend item that shows the row limit of the table.
	/// </summary>
	[ApiVersion("5.5.0")]
	[PersistenceVersion(12, 0)]
	[Serializable]
	public sealed class LegendRowLimitItem : LegendTextItem
	{
		#region Constructors

		internal LegendRowLimitItem(bool visible)
			: base(visible)
		{
		}

		#endregion

		#region Serialization And Cloning

		private LegendRowLimitItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the text of the legend item.
		/// </summary>
		public override string Text
		{
			get
			{
				// The limit is read from the nearest TablePlotBase ancestor. A limit of 1000
				// formats the row-limit resource with 1000, while no limit gives an empty string.
				int? rowLimit = Context.GetAncestor<TablePlotBase>().DataConfiguration.MaxNumberOfRows;
				return rowLimit.HasValue
					? Localization.Format(Resources.RowLimitLegendText, rowLimit.Value)
					: string.Empty;
			}
		}

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		public override string Title
		{
			get { return Resources.RowLimitLegendTitle; }
		}

		#endregion

		#region Internal Methods

		internal override Trigger GetHasContentTriggerCore()
		{
			Visualization visualization = Context.GetAncestor<Visualization>();
			// Content is re-checked whenever the plot data model is rebuilt; with no visualization
			// ancestor it is never re-checked.
			return visualization == null
				? Trigger.NeverTrigger
				: visualization.PlotDataModel.BuildTrigger;
		}

		#endregion
	}
}
