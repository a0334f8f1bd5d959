namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	using System.Collections.Generic;
	using System.Drawing;

	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Cached state used to persist the current layout of the dendrogram.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DendrogramLayoutState
	{
		#region Variables

		/// <summary>
		/// Each bounds array is indexed by node index, so the same position in every array
		/// describes the same node.
		/// </summary>
		private readonly RectangleF[] nodePickBounds;
		private readonly RectangleF[] mainNodeLineBounds;
		private readonly RectangleF[] nodeToParentLineBounds;
		private readonly PruneLine pruneLine;
		private readonly double zoomFactorV;
		private readonly IList<TextPlotDetail>[] tooltips;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DendrogramLayoutState"/> class.
		/// </summary>
		/// <param name="nodePickBounds">The pick bounds for the nodes.</param>
		/// <param name="mainNodeLineBounds">The bounds for the node lines.</param>
		/// <param name="nodeToParentLineBounds">The bounds for the lines from node and up to the parent.</param>
		/// <param name="pruneLine">The bounds for the prune line.</param>
		/// <param name="zoomFactorVDirection">ZoomFactor in vertical direction.</param>
		public DendrogramLayoutState(RectangleF[] nodePickBounds, RectangleF[] mainNodeLineBounds, RectangleF[] nodeToParentLineBounds, PruneLine pruneLine, double zoomFactorVDirection)
		{
			this.nodePickBounds = nodePickBounds;
			this.mainNodeLineBounds = mainNodeLineBounds;
			this.nodeToParentLineBounds = nodeToParentLineBounds;
			this.pruneLine = pruneLine;
			this.zoomFactorV = zoomFactorVDirection;

			// Tooltips are sized to the node count and start as all-null entries, filled per node
			// later; a null nodePickBounds throws here.
			this.tooltips = new IList<TextPlotDetail>[nodePickBounds.Length];
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the node pick bounds.
		/// </summary>
		public RectangleF[] NodePickBounds
		{
			// The arrays are returned by reference, so callers can change the cached layout in
			// place.
			get { return this.nodePickBounds; }
		}

		/// <summary>
		/// Gets the main node line bounds.
		/// </summary>
		public RectangleF[] MainNodeLineBounds
		{
			get { return this.mainNodeLineBounds; }
		}

		/// <summary>
		/// Gets the node to parent line bounds.
		/// </summary>
		public RectangleF[] NodeToParentLineBounds
		{
			get { return this.nodeToParentLineBounds; }
		}

		/// <summary>
		/// Gets the prune line.
		/// </summary>
		public PruneLine PruneLine
		{
			get { return this.pruneLine; }
		}

		/// <summary>
		/// Gets zoomFactor.
		/// </summary>
		public double ZoomFactorV
		{
			get { return this.zoomFactorV; }
		}
		/// <summary>
		/// Gets the tooltips.
		/// </summary>
		public IList<TextPlotDetail>[] Tooltips
		{
			get { return this.tooltips; }
		}

		#endregion
	}
}
