namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	using System;

	using Elteno.Dxp.Data;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Represents a single node in the dendrogram.
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal class DendrogramNode
    {
        #region Variables

        private readonly int nodeIndex;

        private bool isValid;
        private int parentIndex;

        private RectangleUV boundsUV;

        private IndexSet baseRows;
        private IndexSet validChildren;

        private double u;
        private double leftmostValidChildU;
        private double rightmostValidChildU;
        private double firstValidChildU;
        private double lastValidChildU;

        private double v;
        private double deepestChildV;
        private double totalHeight;
        private double totalHeightForWholeDendrogram;
        private int level;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="DendrogramNode"/> class.
        /// </summary>
        /// <param name="nodeIndex">The node index.</param>
        public DendrogramNode(int nodeIndex)
        {
            // A new node starts invalid with no parent (-1) and no level (-1) until layout assigns
            // them.
            this.isValid = false;
            this.nodeIndex = nodeIndex;
            this.parentIndex = -1;
            this.validChildren = null;
            this.baseRows = null;
            this.level = -1;

            this.boundsUV = new RectangleUV();

            this.u = 0;
            // Child u positions default to 0.5, the centre of the unit range, so a node without
            // valid children draws at the middle.
            this.leftmostValidChildU = 0.5;
            this.rightmostValidChildU = 0.5;
            this.firstValidChildU = 0.5;
            this.lastValidChildU = 0.5;

            this.v = 0;
            this.deepestChildV = 0;
            this.totalHeight = 0;
            this.totalHeightForWholeDendrogram = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets whether the node is valid or not.
        /// </summary>
        public bool IsValid
        {
            get { return this.isValid; }
            set { this.isValid = value; }
        }

        /// <summary>
        /// Gets the index of this node.
        /// </summary>
        public int NodeIndex
        {
            get { return this.nodeIndex; }
        }

        /// <summary>
        /// Gets and sets the index of the parent node.
        /// </summary>
        public int ParentIndex
        {
            get { return this.parentIndex; }
            set { this.parentIndex = value; }
        }

        /// <summary>
        /// Gets and sets the bounds of this node.
        /// </summary>
        public RectangleUV UVBounds
        {
            get { return this.boundsUV; }
            set 
            {
                // The value is clamped into the unit rectangle before it is stored.
                value.FitIntoUnitRectangle();
                this.boundsUV = value; 
            }
        }

        /// <summary>
        /// Gets and sets the set of (base) rows that are included in this node.
        /// </summary>
        public IndexSet BaseRows
        {
            get { return this.baseRows; }
            set { this.baseRows = value; }
        }

        /// <summary>
        /// Gets and sets the set of valid children of this node.
        /// </summary>
        public IndexSet ValidChildren
        {
            set { this.validChildren = value; }
            get { return this.validChildren; }
        }

		/// <summary>
		/// Gets and sets the u coordinate of this node.
		/// </summary>
		public double U
		{
			// U is clamped to [0, 1]; for example 1.3 is stored as 1 and -0.2 as 0.
			set { this.u = Math.Max(0, Math.Min(1, value)); }
			get { return this.u; }
		}

		/// <summary>
		/// Gets and sets the leftmost valid child u coordinate of this node.
		/// </summary>
		public double ULeftmostValidChild
		{
			set { this.leftmostValidChildU = Math.Max(0, Math.Min(1, value)); }
			get { return this.leftmostValidChildU; }
		}

		/// <summary>
		/// Gets and sets the rightmost valid child u coordinate of this node.
		/// </summary>
		public double URightmostValidChild
		{
			set { this.rightmostValidChildU = Math.Max(0, Math.Min(1, value)); }
			get { return this.rightmostValidChildU; }
		}

		/// <summary>
		/// Gets and sets the u coordinates of first valid child of this node.
		/// </summary>
		public double UFirstvalidchild
		{
			set { this.firstValidChildU = Math.Max(0, Math.Min(1, value)); }
			get { return this.firstValidChildU; }
		}

		/// <summary>
		/// Gets and sets the u coordinate of last valid child in this node.
		/// </summary>
		public double ULastvalidchild
		{
			set { this.lastValidChildU = Math.Max(0, Math.Min(1, value)); }
			get { return this.lastValidChildU; }
		}

		/// <summary>
		/// Gets and sets the v coordinate of this node.
		/// </summary>
		public double V
		{
			set { this.v = Math.Max(0, Math.Min(1, value)); }
			get { return this.v; }
		}

		/// <summary>
		/// Gets and sets the v coordinates of the deepest child of this node.
		/// </summary>
		public double VDeepestChild
		{
			// All u and v setters share the same [0, 1] clamp, so out-of-range layout input is
			// never stored.
			set { this.deepestChildV = Math.Max(0, Math.Min(1, value)); }
			get { return this.deepestChildV; }
		}

		/// <summary>
		/// Gets and sets the total height for this node, based on the node's children and pruning depth.
		/// </summary>
		public double TotalHeight 
        { 
            get { return this.totalHeight; }
            set 
            { 
                // Negative heights are stored as 0.
                this.totalHeight = Math.Max(0, value);
            }
        }

        /// <summary>
        /// Gets and sets the total height for the whole dendrogram.
        /// </summary>
        public double TotalHeightForWholeDendrogram
        {
            get 
            {
                return this.totalHeightForWholeDendrogram;
            }
            set
            {
                // The whole-dendrogram height is never less than this node's own height, so set
                // TotalHeight first; for example TotalHeight 5 and value 3 stores 5.
                if (value < this.totalHeight)
                    value = this.totalHeight;
                this.totalHeightForWholeDendrogram = value;
            }
        }

		/// <summary>
		/// Gets and sets the level of this node.
		/// </summary>
		public int Level
		{
			get { return this.level; }
			set { this.level = value; }
		}

		#endregion

    }
}
