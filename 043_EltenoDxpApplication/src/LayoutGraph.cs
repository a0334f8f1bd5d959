using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A graph that represents the layout of nodes in two dimensions while
	/// having the relative positions and minimum distances between the nodes fixed.
	///
	/// <para>Example: Given three nodes in two dimensions we might want to have
	/// several specific layouts of these nodes to accommodate different window sizes.
	/// If we first create a short wide layout and then need a taller layout we have to make sure that
	/// the relative distances between the nodes already laid out is retained if we add a new layout.
	/// If the rightmost node is to the right of the topmost node in the short layout the same must
	/// apply in the tall layout if the node positions are to be as predictable as possible to the user.</para>
	/// </summary>
	internal static class LayoutGraph
	{
		/// <summary>
		/// Lock all edges in a graph based on <paramref name="node"/>, each time the longest path
		/// in the graph is locked. The method can be called repeatedly until all edges in the graph are locked.
		/// </summary>
		public static void LockGraph(Node node)
		{
			// Each pass locks the longest path that is still open, and locking it changes which
			// paths remain open. The loop stops when no start candidate yields a path.
			for (Path path = GetLongestPathInGraph(node); path != null; path = GetLongestPathInGraph(node))
			{
				path.Lock();
			}
		}

		/// <summary>
		/// Locates and returns the longest path in a graph,
		/// starting the search at the <paramref name="node"/>.
		/// </summary>
		public static Path GetLongestPathInGraph(Node node)
		{
			// Ties on MinSpan keep the order of the candidates, because OrderBy is stable and
			// LastOrDefault takes the last of the equal paths. With no candidates the result is
			// null, which ends LockGraph.
			return node
				.GetLongestPathStartCandidates()
				.Select(candidate => candidate.GetLongestPath())
				.OrderBy(path => path.MinSpan)
				.LastOrDefault();
		}

		/// <summary>
		/// Node in graph.
		/// Will be sorted based on relative position, treating them as 1D-variables.
		/// </summary>
		public class Node : Lockable
		{
			private readonly List<Edge> edges = new List<Edge>();

			/// <summary>
			/// Create a node with position retained as relative.
			/// </summary>
			/// <param name="relativePos">Relative position to preferred graph offset.</param>
			/// <param name="thickness">Thickness of node. Default is zero.</param>
			public Node(double relativePos, int thickness = 0)
			{
				this.RelativePos = relativePos;
				this.Thickness = thickness;
			}

			/// <summary>
			/// Relative position to preferred graph offset.
			/// </summary>
			public double RelativePos { get; }

			public int Thickness { get; }

			/// <summary>
			/// LockedValue marks the node's centre; subtracting half the thickness gives its
			/// leading edge. For example, a locked value of 50 and a thickness of 10 give position
			/// 45. Reading this before the node is locked throws.
			/// </summary>
			public int Position => (int) Math.Round(this.LockedValue - this.Thickness / 2.0);

			/// <summary>
			/// Create a new edge from this node to node <paramref name="other"/> with preferred minimum length.
			/// When <paramref name="other"/> is kept at the right of <see langword="this"/> node the edge
			/// should ideally be kept at it's assigned minimum length <paramref name="minSpan"/>.
			/// However it can be forced out of it's minimum length in case of a really narrow layout.
			///
			/// <para>It is possible to set the minimum span to a negative value to reflect negative space in the
			/// direction of the edge between two nodes. This will generally not test with the locking functions,
			/// since they are designed to keep minSpan and layout strictly positive. It is also likely that nodes
			/// close together will overlap in this scenario.</para>
			/// </summary>
			/// <param name="other">Node to connect to.</param>
			/// <param name="minSpan">Minimum span of the new edge.</param>
			/// <returns>The newly created edge.</returns>
			public Edge Connect(Node other, int minSpan)
			{
				var edge = new Edge(this, other, minSpan);
				this.edges.Add(edge);
				return edge;
			}

			public Path GetLongestPath()
			{
				// Starts from an empty path, so a node with no usable edges returns MinSpan 0 and
				// never null.
				Path maxPath = ZeroPath;
				this.edges
					.Where(e => !this.IsLocked || !e.NextNode.IsLocked)
					.Select(edge => new Path(edge).Concat(GetLongestPath(edge.NextNode)))
					.ForEach(path =>
					{
						// The comparison is strict, so among equal spans the first edge in
						// insertion order wins.
						if (path.MinSpan > maxPath.MinSpan)
						{
							maxPath = path;
						}
					});
				return maxPath;
			}

			private static Path GetLongestPath(Node node)
			{
				// The recursion stops at a locked node, so every path ends on a locked node or on
				// a leaf.
				return node.IsLocked
					? ZeroPath
					: node.GetLongestPath();
			}

			private static Path ZeroPath => new Path(new List<Edge>());

			/// <summary>
			/// Gets the `nodes' that will be the leading nodes of the longest path in a sub graph that contains
			/// the <see langword="this"/> node.
			/// </summary>
			/// <returns>The leading nodes of the longest path.</returns>
			public IEnumerable<Node> GetLongestPathStartCandidates()
			{
				// Only locked nodes with an unlocked successor can start a path, because Path.Lock
				// needs a locked value at its first node.
				if (this.IsLocked)
				{
					if (this.edges.Any(e => !e.NextNode.IsLocked))
						yield return this;
				}

				// The search descends into every successor, including locked ones, so candidates
				// deeper in the graph are found too.
				foreach (var edge in this.edges)
				{
					foreach (var node in edge.NextNode.GetLongestPathStartCandidates())
					{
						yield return node;
					}
				}
			}
		}

		/// <summary>
		/// Directed edge. Represents a distance between two 'nodes'.
		/// </summary>
		public class Edge : Lockable
		{
			public Node NextNode { get; }
			public Node PrevNode { get; }

			/// <summary>
			/// Gets the minimum length of the edge including the node-thickness on both sides.
			///
			/// <para>It is possible to set the minimum span to a negative value to reflect negative space in the
			/// direction of the edge between two nodes. This will generally not test with the locking functions,
			/// since they are designed to keep minSpan and layout strictly positive. It is also likely that nodes
			/// close together will overlap in this scenario.</para>
			/// </summary>
			public double MinSpanWithNodes { get; private set; }

			/// <summary>
			/// Gets how compressed the edge is in relation to a relative graph length.
			/// </summary>
			public double Threshold => IsLocked
				? 0
				: this.NextNode.RelativePos - this.PrevNode.RelativePos;

			public Edge(Node prevNode, Node nextNode, int minSpan)
			{
				this.PrevNode = prevNode;
				this.NextNode = nextNode;
				// Half of each node's thickness is added, so the span is measured centre to
				// centre. For example, minSpan 10 between thicknesses 4 and 6 gives 15.
				this.MinSpanWithNodes = minSpan + (prevNode.Thickness + nextNode.Thickness) / 2.0;
			}

			/// <summary>
			/// Gets the desired span of this edge. If edge is locked
			/// it will just return the locked value otherwise it will return a value that is dependant on
			/// the relative span of this edge in relation to the given absolute span.
			/// </summary>
			/// <param name="absoluteSpan">Absolute span to fit the edge into.</param>
			/// <param name="relativeSpan">Relative span to fit in absolute span.</param>
			/// <returns>Span from given absolute span.</returns>
			public double DesiredSpan(double absoluteSpan, double relativeSpan)
			{
				if (this.IsLocked)
					return LockedValue;

				var edgeSpan = this.NextNode.RelativePos - this.PrevNode.RelativePos;
				var desiredSpan = absoluteSpan * (edgeSpan / relativeSpan);

				// The proportional share is never allowed below the minimum, so a narrow layout
				// can overshoot absoluteSpan, and the last edge in Path.Lock then absorbs the
				// difference.
				return Math.Max(this.MinSpanWithNodes, desiredSpan);
			}

			public override void Lock(double value)
			{
				if (value < this.MinSpanWithNodes)
				{
					throw ExceptionHelper.InvalidOperation(
						"Cannot lock edge with value {0} less than MinSpan {1}".Printf(value, this.MinSpanWithNodes));
				}
				base.Lock(value);
				// After locking, the minimum is recomputed from the locked length plus half
				// thicknesses, which makes it larger than the locked value itself.
				this.MinSpanWithNodes = this.CalculateMinSpanWithNodes(value);
			}

			private double CalculateMinSpanWithNodes(double edgeLength) => edgeLength
				+ (this.PrevNode.Thickness + this.NextNode.Thickness) / 2.0;

			public void PropagateLock()
			{
				if (this.IsLocked && this.PrevNode.IsLocked && !this.NextNode.IsLocked)
				{
					// The next node's centre is the previous centre plus the edge length, so
					// propagation has to run from the start of the path.
					this.NextNode.Lock(this.PrevNode.LockedValue + this.LockedValue);
				}
				else
				{
					throw ExceptionHelper.InvalidOperation("Cannot propagate edge lock.");
				}
			}
		}

		/// <summary>
		/// Lockable value. Decorates a value with the facility to be locked.
		/// </summary>
		public abstract class Lockable
		{
			private double lockedValue;

			public virtual void Lock(double value)
			{
				if (this.IsLocked)
				{
					throw ExceptionHelper.InvalidOperation("This instance is already locked.");
				}
				this.lockedValue = value;
				this.IsLocked = true;
			}

			public bool IsLocked { get; private set; }

			public double LockedValue
			{
				get
				{
					if (!this.IsLocked)
					{
						throw ExceptionHelper.InvalidOperation("Cannot get locked value, this instance is not locked.");
					}
					return this.lockedValue;
				}
			}
		}

		public class Path
		{
			public double MinSpan { get; }

			private readonly List<Edge> edges;

			public Path(Edge edge) : this(new List<Edge> { edge })
			{
			}

			public Path(List<Edge> edges)
			{
				this.edges = edges;
				this.MinSpan = this.edges.Sum(e => e.MinSpanWithNodes);
			}

			public Path Concat(Path other)
			{
				// Empty paths (MinSpan 0) are accepted on either side, which allows the empty
				// result from a locked end to be appended.
				if (this.MinSpan > 0
					&& other.MinSpan > 0
					&& this.edges.Last().NextNode != other.edges.First().PrevNode)
				{
					throw ExceptionHelper.InvalidOperation("The paths are not connected.");
				}

				return new Path(this.edges.Concat(other.edges).ToList());
			}

			/// <summary>
			/// Lock this path in relation to the 'absolute' pixel layout. If all edges in the graph
			/// are either locked or is in a path that has been locked the entire graph will be defined.
			///
			/// <para>All edges will be locked in order of tension, which means the most compressed layouts
			/// will be locked before the more relaxed layouts in relation to the relative layout.</para>
			/// </summary>
			/// <exception cref="InvalidOperationException">
			/// In case all edges are already locked. Or if the first or last edge in this path is not locked. Or if a
			/// locked edge has a value less than it's minimum span. Or the graph contains unlocked spans.
			/// </exception>
			public void Lock()
			{
				// Both end nodes must already be locked; LockedValue throws otherwise.
				var absStart = this.edges.First().PrevNode.LockedValue;
				var absEnd = this.edges.Last().NextNode.LockedValue;

				var absoluteSpan = absEnd - absStart;
				var relativeStart = this.edges.First().PrevNode.RelativePos;
				var relativeEnd = this.edges.Last().NextNode.RelativePos;
				var relativeSpan = relativeEnd - relativeStart;

				var edgeArray = this.edges.ToList();
				// Sorting by threshold locks the most compressed edges first, because locked edges
				// report 0 and sort to the front. The last edge in the sorted list then takes
				// whatever span remains.
				edgeArray.Sort((e1, e2) => Math.Sign(e1.Threshold - e2.Threshold));
				for (int i = 0; i < edgeArray.Count - 1; i++)
				{
					var edge = edgeArray[i];
					var edgeRelSpan = edge.NextNode.RelativePos - edge.PrevNode.RelativePos;
					var edgeAbsSpan = edge.DesiredSpan(absoluteSpan, relativeSpan);

					// Relative and absolute spans are reduced together, so each later edge gets
					// its proportion of what is left rather than of the whole.
					absoluteSpan -= edgeAbsSpan;
					relativeSpan -= edgeRelSpan;

					if (!edge.IsLocked)
					{
						edge.Lock(edgeAbsSpan);
					}
				}

				// The remainder is locked unchecked against IsLocked, so if the last sorted edge
				// is already locked this throws.
				edgeArray[edgeArray.Count - 1].Lock(absoluteSpan);

				// Propagation follows path order, not sorted order, so each node is locked from a
				// predecessor that is already locked. The final node is skipped because it was
				// locked before.
				for (int i = 0; i < this.edges.Count - 1; i++)
				{
					this.edges[i].PropagateLock();
				}
			}
		}
	}
}
