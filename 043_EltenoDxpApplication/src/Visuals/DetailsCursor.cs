using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A plot details cursor evaluates details on a set of data rows.
	/// The visualization supplies a set of DetailsRetriever objects that provide <see cref="IPlotDetail"/> objects. 
	/// Instead of operating on individual data rows and building up strings directly, the <see cref="DetailsCursor"/>
	/// allows the caller to work on a higher level of abstraction. Examples include, when hovering over a pie chart
	/// sector, the chart sector is known not to a set of data rows but to a set of categories that gives the data row
	/// set each data row belongs to.
	/// <para>
	/// Each detail to be displayed is represented by a <see cref="DetailsRetriever"/> object that
	/// holds a delegate that returns an <see cref="IPlotDetail"/> object for the current data row.
	/// </para>
	/// </summary>
	internal sealed class DetailsCursor
	{
		/// <summary>
		/// New string constant.
		/// </summary>
		public const string NewLine = "\r\n";

		/// <summary>
		/// One parameterless delegate per retriever, in generator order, so each detail can be
		/// evaluated against whatever cursor state is current.
		/// </summary>
		readonly List<Func<IPlotDetail>> retrievers;

		/// <summary>
		/// Constructs a detail plot cursor from a set of details retrievers.
		/// </summary>
		/// <param name="generators">The generators to use</param>
		public DetailsCursor(IEnumerable<DetailsRetriever> generators)
		{
			retrievers = new List<Func<IPlotDetail>>();

			foreach (DetailsRetriever retriever in generators)
			{
				Func<IPlotDetail> nullaryRetriever = retriever.NullaryRetriever;
				Func<BarChartLayer.BarSegment, IPlotDetail> barSegmentRetriever = retriever.BarSegmentRetriever;
				Func<PieChartSectorInformation, IPlotDetail> pieChartSectorRetriever = retriever.PieChartSectorRetriever;
				Func<Plot2dViewContext, IPlotDetail> viewContextRetriever = retriever.ViewContextRetriever;
				// Only the first non-null retriever is used, tried in this order: nullary, view
				// context, bar segment, pie sector. A generator with none set adds nothing.
				if (nullaryRetriever != null)
				{
					retrievers.Add(nullaryRetriever);
				}
				else if (viewContextRetriever != null)
				{
					// The property is read when the delegate runs, not when it is built, so
					// setting ViewContext after construction still counts; a null context gives a
					// null detail.
					retrievers.Add(delegate { return ViewContext == null ? null : viewContextRetriever(ViewContext); });
				}
				else if (barSegmentRetriever != null)
				{
					retrievers.Add(delegate { return BarSegmentInformation == null ? null : barSegmentRetriever(BarSegmentInformation); });
				}
				else if (pieChartSectorRetriever != null)
				{
					retrievers.Add(delegate { return PieChartSectorInformation == null ? null : pieChartSectorRetriever(PieChartSectorInformation); });
				}
			}
		}

		/// <summary>
		/// Constructs a detail plot cursor for a trellis visualization, taking into account static properties as well as
		/// potential <see cref="TrellisVisualization.SetPlotDetail(Elteno.Dxp.Data.DataRow,Elteno.Dxp.Framework.DocumentModel.DocumentNode)"/> data object overrides
		/// </summary>
		/// <param name="plot">The visualization</param>
		/// <param name="cursorBuilder">The current cursor collection options</param>
		public DetailsCursor(TrellisVisualization plot, DataRowCursorBuilder cursorBuilder) :
			this(plot.GetDetails().GetDetailGenerators(cursorBuilder))
		{
		}

		/// <summary>
		/// Constructs a detail plot cursor for a miniature visualization, taking into account static properties as well as
		/// potential <see cref="TrellisVisualization.SetPlotDetail(Elteno.Dxp.Data.DataRow,Elteno.Dxp.Framework.DocumentModel.DocumentNode)"/> data object overrides
		/// </summary>
		/// <param name="plot">The miniature visualization</param>
		/// <param name="cursorBuilder">The current cursor collection options</param>
		public DetailsCursor(MiniatureVisualization plot, DataRowCursorBuilder cursorBuilder) :
			this(plot.GetDetails().GetDetailGenerators(cursorBuilder))
		{
		}

		/// <summary>
		/// Constructs a detail plot cursor for a map layer visualization, taking into account static properties as well as
		/// potential <see cref="TrellisVisualization.SetPlotDetail(Elteno.Dxp.Data.DataRow,Elteno.Dxp.Framework.DocumentModel.DocumentNode)"/> data object overrides
		/// </summary>
		/// <param name="layerVisualization">The layer visualization</param>
		/// <param name="cursorBuilder">The current cursor collection options</param>
		public DetailsCursor(LayerVisualization layerVisualization, DataRowCursorBuilder cursorBuilder) :
			this(layerVisualization.GetDetails().GetDetailGenerators(cursorBuilder))
		{
		}

		/// <summary>
		/// Gets or sets a set of details to be evaluated based at the point of a pie chart sector.
		/// </summary>
		public PieChartSectorInformation PieChartSectorInformation { get; set; }

		/// <summary>
		/// Gets or sets a set of details to be evaluated based at the point of a bar chart segment.
		/// </summary>
		public BarChartLayer.BarSegment BarSegmentInformation { get; set; }

		/// <summary>
		/// Gets or sets a set of details to be evaluated based at information available on the view.
		/// </summary>
		public Plot2dViewContext ViewContext { get; set; }

		/// <summary>
		/// Evaluates the plot details connected to a cursor location
		/// </summary>
		/// <returns>An enumerable list of details objects to be evaluated at the current data row</returns>
		public IEnumerable<IPlotDetail> GetCurrentPlotDetails()
		{
			// Retrievers run again on each enumeration, so the result reflects the current row and
			// current properties and should not be cached.
			return 
					from r in retrievers
					select r() into d
					where d != null
					select d;
		}

		/// <summary>
		/// Evaluates the plot details using a cursor
		/// </summary>
		/// <returns>An enumerable list of details objects to be evaluated at the current data row</returns>
		public IEnumerable<IPlotDetail> GetCurrentPlotDetailsIncludingNulls()
		{
			// Keeps nulls so that each position matches one retriever.
			return
					from r in retrievers
					select r();
		}

		/// <summary>
		/// Formats the current plot details for display, one detail per line.
		/// </summary>
		/// <returns>The ready-to-show tooltip string</returns>
		public string GetCurrentTooltip()
		{
			// Nulls have already been filtered, so every detail can be formatted; with no details
			// the result is an empty string.
			return string.Join(NewLine, GetCurrentPlotDetails().Select(d => d.FormatForDisplay()));
		}

		/// <summary>
		/// Performs the specified action for all data rows in the current data cursor collection.
		/// </summary>
		/// <param name="cursorBuilder">The cursor collection options.</param>
		/// <param name="action">The action to perform. This action is provided a plot details object for each data row</param>
		public void ForAll(DataRowCursorBuilder cursorBuilder, Action<IPlotDetail> action)
		{
			// With no select cursors the details are evaluated once for the current state instead
			// of for each row.
			if (cursorBuilder.SelectCursors.Count == 0)
			{
				ForCurrent(action);
				return;
			}
			// Disposing the cursor ends the row iteration whether the action returns normally or
			// throws.
			using (DataRowCursor2 cursor = cursorBuilder.Build())
			{
				while (cursor.MoveNext())
				{
					ForCurrent(action);
				}
			}
		}

		/// <summary>
		/// Performs the specified action on the current data row.
		/// </summary>
		/// <param name="action">The action to perform. This action is provided a plot details object for each data row</param>
		public void ForCurrent(Action<IPlotDetail> action)
		{
			foreach (var detail in GetCurrentPlotDetails())
			{
				action(detail);
			}
		}
	}
}
