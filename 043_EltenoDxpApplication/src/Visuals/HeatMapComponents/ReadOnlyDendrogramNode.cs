/*
 * Holds a read-only snapshot of one dendrogram node, taken once from a DendrogramNode: its index,
 * parent, level, row and child index sets, and U/V layout values. It also defines RectangleUV, a
 * settable rectangle in U/V space whose end values are derived from start plus width and which can
 * be clamped into the unit square.
 */
using System;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Has no setters; the two index sets are held through AsReadOnly wrappers, and a null set on
	/// the source node stays null here, so readers such as PruneLine check ValidChildren for null.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Immutable]
	class ReadOnlyDendrogramNode
	{
		private readonly bool isValid;
		private readonly int nodeIndex;
		private readonly int parentIndex;
		private readonly RectangleUV boundsUV;
		private readonly IndexSet baseRows;
		private readonly IndexSet validChildren;
		private readonly double u, leftmostValidChildU, rightmostValidChildU, firstValidChildU, lastValidChildU;
		private readonly double v, deepestChildV;
		private readonly double totalHeight;
		private readonly double totalHeightForWholeDendrogram;
		private readonly int level;

		/// <summary>
		/// Reads every value once at construction, so later changes to the scalar fields of
		/// mutableNode do not show here.
		/// </summary>
		public ReadOnlyDendrogramNode(DendrogramNode mutableNode)
		{
			this.isValid = mutableNode.IsValid;
			this.nodeIndex = mutableNode.NodeIndex;
			this.parentIndex = mutableNode.ParentIndex;
			if (mutableNode.ValidChildren != null)
			{
				this.validChildren = mutableNode.ValidChildren.AsReadOnly();
			}
			else
			{
				this.validChildren = null;
			}
			this.level = mutableNode.Level;
			if (mutableNode.BaseRows != null)
			{
				this.baseRows = mutableNode.BaseRows.AsReadOnly();
			}
			else
			{
				this.baseRows = null;
			}
			this.boundsUV = mutableNode.UVBounds;
			this.u = mutableNode.U;
			this.leftmostValidChildU = mutableNode.ULeftmostValidChild;
			this.rightmostValidChildU = mutableNode.URightmostValidChild;
			this.firstValidChildU = mutableNode.UFirstvalidchild;
			this.lastValidChildU = mutableNode.ULastvalidchild;
			this.v = mutableNode.V;
			this.deepestChildV = mutableNode.VDeepestChild;
			this.totalHeight = mutableNode.TotalHeight;
			this.totalHeightForWholeDendrogram = mutableNode.TotalHeightForWholeDendrogram;
		}

		public bool IsValid
		{
			get { return this.isValid; }
		}

		public int NodeIndex
		{
			get { return this.nodeIndex; }
		}

		public int ParentIndex
		{
			get { return this.parentIndex; }
		}

		public RectangleUV UVBounds
		{
			get { return this.boundsUV; }
		}

		public IndexSet BaseRows
		{
			get
			{
				return this.baseRows;
			}
		}

		public IndexSet ValidChildren
		{
			get
			{
				return this.validChildren;
			}
		}

		public double U
		{
			get { return u;}
		}
		

		public double ULeftmostValidChild
		{
			get { return leftmostValidChildU; }
		}
		
		public double URightmostValidChild
		{
			get { return rightmostValidChildU; }
		}
		

		public double UFirstvalidchild
		{
			get { return firstValidChildU; }
		}
			
		public double ULastvalidchild
		{
			get { return lastValidChildU; }
		}

		public double V
		{
			get { return v; }
		}

		public double VDeepestChild
		{
			get { return deepestChildV; }
		}
		
		public double TotalHeight
		{
			get { return totalHeight; }
		}

		public double TotalHeightForWholeDendrogram
		{
			get { return totalHeightForWholeDendrogram; }
		}

		public int Level
		{
			get { return level; }
		}
	}

	/// <summary>
	/// Represents a rectangle in UV space
	/// </summary>
	[DoNotUseOutsideAssembly]
	class RectangleUV
	{
		/// <summary>
		/// Start values plus widths give UEnd and VEnd; nothing here stops the widths from being
		/// negative.
		/// </summary>
		private double u;
		private double v;
		private double widthU; 
		private double widthV;

		public RectangleUV()
		{
			u = 0;
			v = 0;
			widthU = 0;
			widthV = 0;
		}

		public RectangleUV(double u, double v, double widthU, double widthV)
		{
			this.u = u;
			this.v = v;
			this.widthU = widthU;
			this.widthV = widthV;
		}


		/// <summary>
		/// The lower left corner's U value
		/// </summary>
		public double UStart
		{
			get { return u; }
			set { u = value; }
		}
		/// <summary>
		/// The lower left corner's V value
		/// </summary>
		public double VStart
		{
			get { return v; }
			set { v = value; }
		}

		/// <summary>
		/// The width in the U direction
		/// </summary>
		public double UWidth
		{
			get
			{
				return widthU;
			}
			set
			{
				widthU = value;
			}
		}

		/// <summary>
		/// The width in the V direction
		/// </summary>
		public double VWidth
		{
			get
			{
				return widthV;
			}
			set
			{
				widthV = value;
			}
		}

		/// <summary>
		/// Example: UStart 0.25 and UWidth 0.5 give UEnd 0.75.
		/// </summary>
		public double UEnd
		{
			get
			{
				return this.u + widthU;
			}
		}

		public double VEnd
		{
			get
			{
				return this.v + widthV;
			}
		}

		/// <summary>
		/// Adjusts the U, V, width U and width V values so that the rectangle fits in the 0 to 1 rectangle
		/// </summary>
		public void FitIntoUnitRectangle()
		{
			// First clamps the starts into 0..1, then caps each width so the end is at most 1. For
			// example, u 0.8 with widthU 0.5 keeps u and cuts widthU to 0.2, and u 1.3 becomes 1
			// with widthU 0.
			u = Math.Min(1, u);
			v = Math.Min(1, v);
			u = Math.Max(0, u);
			v = Math.Max(0, v);
			widthU = Math.Min(1 - u, widthU);
			widthV = Math.Min(1 - v, widthV);
		}
	}
}
