using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Holds a delegate that retrieves a plot detail, either without input or based on
	/// a view context, a pie chart sector or a bar chart segment.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DetailsRetriever
	{
		private readonly Func<Plot2dViewContext, IPlotDetail> viewContextRetriever;
		private readonly Func<PieChartSectorInformation, IPlotDetail> pieChartSectorRetriever;
		private readonly Func<BarChartLayer.BarSegment, IPlotDetail> barSegmentRetriever;
		private readonly Func<IPlotDetail> nullaryRetriever;

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailsRetriever"/> class without any retriever.
		/// </summary>
		public DetailsRetriever()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailsRetriever"/> class with a view context retriever.
		/// </summary>
		/// <param name="viewContextRetriever">The retriever to use.</param>
		public DetailsRetriever(Func<Plot2dViewContext, IPlotDetail> viewContextRetriever)
		{
			this.viewContextRetriever = viewContextRetriever;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailsRetriever"/> class with a pie chart sector retriever.
		/// </summary>
		/// <param name="pieChartSectorRetriever">The retriever to use.</param>
		public DetailsRetriever(Func<PieChartSectorInformation, IPlotDetail> pieChartSectorRetriever)
		{
			this.pieChartSectorRetriever = pieChartSectorRetriever;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailsRetriever"/> class with a bar segment retriever.
		/// </summary>
		/// <param name="barSegmentRetriever">The retriever to use.</param>
		public DetailsRetriever(Func<BarChartLayer.BarSegment, IPlotDetail> barSegmentRetriever)
		{
			this.barSegmentRetriever = barSegmentRetriever;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailsRetriever"/> class with a retriever that takes no input.
		/// </summary>
		/// <param name="nullaryRetriever">The retriever to use.</param>
		public DetailsRetriever(Func<IPlotDetail> nullaryRetriever)
		{
			this.nullaryRetriever = nullaryRetriever;
		}

		/// <summary>
		/// Gets the retriever that takes no input.
		/// </summary>
		public Func<IPlotDetail> NullaryRetriever
		{
			get { return nullaryRetriever; }
		}

		/// <summary>
		/// Gets the pie chart sector retriever.
		/// </summary>
		public Func<PieChartSectorInformation, IPlotDetail> PieChartSectorRetriever
		{
			get { return pieChartSectorRetriever; }
		}

		/// <summary>
		/// Gets the bar segment retriever.
		/// </summary>
		public Func<BarChartLayer.BarSegment, IPlotDetail> BarSegmentRetriever
		{
			get { return barSegmentRetriever; }
		}

		/// <summary>
		/// Gets the view context retriever.
		/// </summary>
		public Func<Plot2dViewContext, IPlotDetail> ViewContextRetriever
		{
			get { return viewContextRetriever; }
		}
	}
}
