/*
 * Builds a dendrogram from a hierarchical-clustering result and answers tree queries about it. The
 * constructor numbers leaves 0..N-1 in dendrogram order and internal nodes N..2N-2 in merge order.
 * It derives parent links and each node's contiguous leaf range, and stores per-node ParentID,
 * Height and category-key columns in a single attribute table. GetNode, GetRowsForNode and
 * CreatePruneColumn translate between root rows and derived rows through rootToDerivedIndexMap,
 * then walk the parent map or the leaf ranges. Export and GetLeafKeys read the attribute table
 * back, and Dispose releases it together with the index maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Hierarchies
{
	/// <summary>
	/// Row r of the attribute table describes node r, so every method here relies on the node ids
	/// staying equal to those row positions.
	/// </summary>
	internal sealed class HierarchicalClusteringHierarchy : DendrogramDataHierarchy
	{
		/// <summary>
		/// Maps root (unfiltered) row indexes to derived row indexes, where -1 marks a root row
		/// absent from the derived data. The constructor requires it to be immutable and to hold
		/// exactly N derived rows.
		/// </summary>
		private readonly IRowIndexMap rootToDerivedIndexMap;

		internal HierarchicalClusteringHierarchy(HierarchicalClusteringResult hierarchicalClusteringResult, IList<ICategoryKey> categoryKeys,
			ImmutableList<ColumnOrigin> categoryKeysOrigin, IList<DataColumnProperties> keyProperties, CxxSession session,
			GlobalMethodRegistry globalMethodRegistry, IRowIndexMap rootToDerivedIndexMap)
		{
			this.rootToDerivedIndexMap = rootToDerivedIndexMap;

			// Create index/sort order.
			PageableList<int> Order = hierarchicalClusteringResult.Order;
			// N is the leaf count. The tree then has 2N-1 nodes, and the root gets id 2N-2.
			int N = Order.Count;
			PageableListSettings settings = new PageableListSettings { CanReplaceValue = true };
			this.rowIndices = new PageableList<int>( settings );
			this.rowIndicesReversed = new PageableList<int>( settings );
			PageableList<int> nodeToLeftmostLeafNodeMapping = new PageableList<int>( settings );
			PageableList<int> nodeToRightmostLeafNodeMapping = new PageableList<int>( settings );

			for (int i = 0; i < N; i++)
			{
				nodeToLeftmostLeafNodeMapping.Add( i );
				nodeToRightmostLeafNodeMapping.Add( i );
				// Order is 1-based, so subtracting one turns it into a 0-based derived row.
				// rowIndices[leafPosition] gives the row shown at that position in the dendrogram.
				this.rowIndices.Add( Order[i] - 1 );
				this.rowIndicesReversed.Add( -1 );
			}
			// Inverts rowIndices so a row can be mapped back to its leaf position. For example,
			// rowIndices [3,0,2,1] gives rowIndicesReversed [1,3,2,0].
			for (int i = 0; i < N; i++)
			{
				this.rowIndicesReversed[this.rowIndices[i]] = i;
			}
			this.rowIndices.SetReadOnly();
			this.rowIndicesReversed.SetReadOnly();

			// Both sets are sized to the full node range 2N-1, so they can be intersected with any
			// node id.
			this.leafNodes = new IndexSet( 2 * N - 1, false );
			this.leafNodes.AddIndexes( 0, N );
			this.leafNodes = this.leafNodes.AsReadOnly();

			this.rootNodes = new IndexSet( 2 * N - 1, false );
			this.rootNodes.AddIndex( 2 * N - 2 );
			this.rootNodes = this.rootNodes.AsReadOnly();

			// Build up nodeToParent map.
			PageableList<int> merge1 = hierarchicalClusteringResult.Merge1;
			PageableList<int> merge2 = hierarchicalClusteringResult.Merge2;

			PageableList<int> nodeToParent =
				new PageableList<int>(
					new PageableListSettings { CanReplaceValue = true } );
			// Every node starts with parent -1. Only the root keeps it, because each merge below
			// overwrites the parent of its two inputs.
			for (int i = 0; i < 2 * N - 1; i++)
				nodeToParent.Add( -1 );

			for (int i = 0; i < N - 1; i++)
			{
				// A negative merge entry -k names the 1-based observation k, so it becomes row
				// k-1. A positive entry j names the result of merge step j, so it becomes node
				// N+j-1. For example, with N=4, -3 becomes row 2 and 2 becomes node 5.
				int index1 = merge1[i] < 0 ? -1 - merge1[i] : N + (merge1[i] - 1);
				int index2 = merge2[i] < 0 ? -1 - merge2[i] : N + (merge2[i] - 1);

				// Observations arrive as data rows, but leaf node ids are dendrogram positions, so
				// rows are translated through rowIndicesReversed.
				if (index1 < N) index1 = rowIndicesReversed[index1];
				if (index2 < N) index2 = rowIndicesReversed[index2];

				nodeToParent[index1] = i + N;
				nodeToParent[index2] = i + N;

				// Appends the leaf range of the new node N+i as the union of its children's
				// ranges. Because leaves follow the dendrogram order, every node covers one
				// contiguous run of leaf positions.
				nodeToLeftmostLeafNodeMapping.Add( Math.Min( nodeToLeftmostLeafNodeMapping[index1], nodeToLeftmostLeafNodeMapping[index2] ) );
				nodeToRightmostLeafNodeMapping.Add( Math.Max( nodeToRightmostLeafNodeMapping[index1], nodeToRightmostLeafNodeMapping[index2] ) );
			}

			this.correlation = false;
			// The first pair of unequal consecutive heights decides the flag: a decrease sets
			// correlation and an increase clears it. If all heights are equal, or there is only
			// one, the flag stays false.
			for (int i = 1; i < hierarchicalClusteringResult.Height.Count; i++)
			{
				if (hierarchicalClusteringResult.Height[i - 1] > hierarchicalClusteringResult.Height[i])
				{
					correlation = true;
					break;
				}
				if (hierarchicalClusteringResult.Height[i] > hierarchicalClusteringResult.Height[i - 1])
				{
					correlation = false;
					break;
				}
			}

			this.nodeToParentMap = new IndexMap( nodeToParent );
			this.nodeToLeftmostLeafNodeMapping = new IndexMap( nodeToLeftmostLeafNodeMapping );
			this.nodeToRightmostLeafNodeMapping = new IndexMap( nodeToRightmostLeafNodeMapping );

			this.hierarchicalClusteringResult = hierarchicalClusteringResult;
			this.session = session;
			this.globalMethodRegistry = globalMethodRegistry;

			// Columns are registered with the disposable collection while they are built, and the
			// using block disposes that collection once the single table has been created from
			// them.
			using (DisposableCollection disposable = new DisposableCollection())
			{
				List<CxxDataColumn> attributeColumns = new List<CxxDataColumn>();
				ColumnBuilder<int> ppb = new ColumnBuilder<int>(session,
					globalMethodRegistry, DataPropertyRegistry.GetDefaultColumnProperties(), "ParentID", DataType.Integer,
					ColumnOrigin.Indirect(OriginCalculationType.ParentIdHierarchicalClusteringHierarchy, hierarchicalClusteringResult.HeightOrigin), disposable);
				// ParentID holds one value per node, 2N-1 rows, with -1 for the root.
				ppb.AddItems( nodeToParent, new IndexSet( nodeToParent.Count ) );
				attributeColumns.Add( ppb.Build() );

				ColumnBuilder<double> db = new ColumnBuilder<double>(session,
					globalMethodRegistry, DataPropertyRegistry.GetDefaultColumnProperties(), "Height", DataType.Real, hierarchicalClusteringResult.HeightOrigin, disposable);
				// Leaves get height 0, and internal node N+i gets Height[i]. In correlation mode
				// it gets 1-h instead, so taller still means later merge.
				for (int i = 0; i < N; i++)
					db.AddItem( 0.0 );
				if (this.correlation)
				{
					foreach (double h in this.hierarchicalClusteringResult.Height)
						db.AddItem( -h + 1 );
				}
				else
				{
					db.AddItems( this.hierarchicalClusteringResult.Height, new IndexSet( this.hierarchicalClusteringResult.Height.Count ) );
				}
				attributeColumns.Add( db.Build() );

				// Adds one column per category-key part, typed from its data properties. Each
				// column has N leaf values followed by N-1 invalid entries, which keeps its rows
				// aligned with the node ids.
				for (int i = 0; i < keyProperties.Count; i++)
				{
					DataColumnProperties prop = keyProperties[i];
					DataType dt = prop.DataType;
					if (dt == DataType.String)
					{
						ColumnBuilder<string> builder = new ColumnBuilder<string>(session, globalMethodRegistry, prop, categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.Integer)
					{
						ColumnBuilder<int> builder = new ColumnBuilder<int>(session, globalMethodRegistry, prop, categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.Real)
					{
						ColumnBuilder<double> builder = new ColumnBuilder<double>(session, globalMethodRegistry, prop, categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt.IsTime)
					{
						ColumnBuilder<DateTime> builder = new ColumnBuilder<DateTime>(session, globalMethodRegistry, prop, categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.Currency)
					{
						ColumnBuilder<decimal> builder = new ColumnBuilder<decimal>(session, globalMethodRegistry, prop, categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.Binary)
					{
						ColumnBuilder<BinaryLargeObject> builder = new ColumnBuilder<BinaryLargeObject>(session, globalMethodRegistry, prop,
							categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.Boolean)
					{
						ColumnBuilder<bool> builder = new ColumnBuilder<bool>(session, globalMethodRegistry, prop,
							categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.LongInteger)
					{
						ColumnBuilder<long> builder = new ColumnBuilder<long>(session, globalMethodRegistry, prop,
							categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.TimeSpan)
					{
						ColumnBuilder<TimeSpan> builder = new ColumnBuilder<TimeSpan>(session, globalMethodRegistry, prop,
							categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else if (dt == DataType.SingleReal)
					{
						ColumnBuilder<float> builder = new ColumnBuilder<float>(session, globalMethodRegistry, prop,
							categoryKeysOrigin[i], disposable);
						AddItems( builder, i, categoryKeys );
						attributeColumns.Add( builder.Build() );
					}
					else
					{
						// Any key data type not handled by the branches above stops construction
						// with this exception.
						throw new NotSupportedException( "You cannot create an new column from expression that results in a " + dt + " DataType" );
					}
				}

				this.attributes = CxxViewResult.CreateSingleTableFromUnownedColumns(session, globalMethodRegistry, attributeColumns, new ResultProperties());
			}

			// All is built, now a couple of integrity checks.
			Robustness.Validate( this.rootToDerivedIndexMap.Immutable, "The root to derived index map must be immutable." );
			Robustness.Validate( this.rowIndices.Count == this.rootToDerivedIndexMap.DerivedRowCount,
				"Inconsistent rows between derived hierarchy and root to derived index map." );
		}

		public override int LevelCount
		{
			get
			{
				return this.rowIndices.Count;
			}
		}

		public override IndexSet Leaves
		{
			get
			{
				return this.leafNodes;
			}
		}

		public override int NodeCount
		{
			get
			{
				// The number of entries in the rightmost-leaf mapping, which is 2N-1.
				return this.nodeToRightmostLeafNodeMapping.BaseRowCount;
			}
		}

		public override IndexSet Roots
		{
			get
			{
				return this.rootNodes;
			}
		}

		/// <summary>
		/// The prune column data is calculated in a root context meaning it does not filter rows that has been filtered out.
		/// </summary>
		public override ColumnBuilder<string> CreatePruneColumn(IDataPropertyContainer props, DisposableCollection disposable, int level)
		{
			// The prune column's origin is an indirect origin over the origins of every attribute
			// column.
			var bld = ImmutableList<ColumnOrigin>.Empty.ToBuilder();
			foreach (CxxDataColumn dataColumn in this.attributes.Columns)
				bld.Add( dataColumn.ColumnOrigin );

			ColumnBuilder<string> builder = new ColumnBuilder<string>(this.attributes.Session,
				globalMethodRegistry, props, ColumnOrigin.Indirect( OriginCalculationType.DendrogramPruningColumn, bld.Build() ), disposable );

			// Iterates root rows, not derived rows. A row filtered out of the derived data maps to
			// node -1 and receives an invalid value.
			for (int i = 0; i < rootToDerivedIndexMap.BaseRowCount; i++)
			{
				int node = this.GetNode(i, level);
				if (node == -1)
				{
					builder.AddInvalidItem();
					continue;
				}

				// Leaves are labelled "*" plus their 1-based position. Internal nodes get
				// NodeCount-node, so with N=4 the root, node 6, is "1" and node 4 is "3".
				if (this.IsLeaf( node ))
					builder.AddItem( Localization.FormatInvariant( "*{0}", node + 1 ) );
				else
					builder.AddItem( Localization.FormatInvariant( "{0}", this.NodeCount - node ) );
			}

			return builder;
		}

		public override int GetNode(int rowIndex, int level)
		{
			int derivedRowIndex = this.rootToDerivedIndexMap.GetDerivedRowIndex( rowIndex );
			if (derivedRowIndex == -1)
				return -1;
			rowIndex = derivedRowIndex;

			// A derived row is turned into its leaf node id. An out-of-range row becomes -1.
			int index = rowIndex >= 0 && rowIndex < this.rowIndices.Count ? this.rowIndicesReversed[rowIndex] : -1;

			int parent = this.nodeToParentMap.GetDerivedRowIndex( index );
			int child = index;
			// Climbs from the leaf while the parent lies below the cut node T = NodeCount-level-1.
			// Level 0 cuts at the root, and each further level moves the cut one merge lower. For
			// example, with N=4 and level 1, T=5: leaf chain 0→4→6 stops with child 4 and parent
			// 6, while chain 2→5→6 stops at parent 5.
			while (parent != -1 && parent < NodeCount - level - 1)
			{
				child = parent;
				parent = this.nodeToParentMap.GetDerivedRowIndex( parent );
			}

			// A parent of -1 is only expected when the leaf has no parent at all, that is, a tree
			// with a single leaf. In that case the leaf itself is the node.
			if (parent == -1)
			{
				Robustness.Validate( this.Leaves.Count <= 1, Localization.FormatInvariant( "Expected <= 1 leaves." ) );
				return index;
			}

			// The walk ended exactly on the cut node, so that node is the cluster.
			if (parent == NodeCount - level - 1)
				return parent;

			// The parent is above the cut, so the last node below it, child, is the cluster for
			// this row.
			if (this.GetChildren( parent ).HasIndex( child ))
			{
				return child;
			}
			else
			{
				// Otherwise the method returns the first child of parent other than the cut node,
				// falling back to parent.
				int noTarget = NodeCount - level - 1;
				foreach (int sibling in this.GetChildren( parent ))
				{
					if (sibling != noTarget)
						return sibling;
				}
				return parent;
			}
		}

		public override double LevelHeight(int levelIndex)
		{
			if (correlation)
			{
				// Level LevelCount-1 is the leaf level with height 0. Level 0 reads Height[N-2],
				// the last merge, and level L reads Height[N-2-L]. In correlation mode the stored
				// value is 1-h.
				if (levelIndex == LevelCount - 1)
					return 0.0;
				return -hierarchicalClusteringResult.Height[LevelCount - 2 - levelIndex] + 1;
			}
			else
			{
				if (levelIndex == LevelCount - 1)
					return 0.0;
				return hierarchicalClusteringResult.Height[LevelCount - 2 - levelIndex];
			}
		}

		public override double LevelPresentationHeight(int levelIndex)
		{
			if (correlation)
			{
				// Undoes the 1-h transform, so the original correlation height is presented. The
				// leaf level therefore shows 1.
				return 1.0 - LevelHeight( levelIndex );
			}
			else
			{
				return LevelHeight( levelIndex );
			}
		}

		public override int LevelIndex(int nodeIndex)
		{
			// Leaves share the bottom level. Internal node n sits at level 2N-2-n, so the root is
			// at level 0 and node N, the first merge, is at level N-2.
			if (leafNodes.HasIndex( nodeIndex ))
				return LevelCount - 1;
			return NodeCount - nodeIndex - 1;
		}

		public override double GetNodeHeight(int nodeIndex)
		{
			var levelIndex = LevelIndex( nodeIndex );
			return LevelHeight( levelIndex );
		}

		public override IndexSet GetRowsForNode(int nodeIndex)
		{
			IndexSet derivedSet = this.GetRowsForNodeCore( nodeIndex );
			// The core result is in derived rows and is translated back to root row indexes here.
			return rootToDerivedIndexMap.GetBaseRowIndexes( derivedSet );
		}

		protected override IndexSet GetRowsForNodeCore(int nodeIndex)
		{
			IndexSet rowIndexSet = new IndexSet(this.rowIndices.Count);
			// A node's rows are the leaf positions first..last, mapped through rowIndices. For
			// example, positions 1..2 with rowIndices [3,0,2,1] give derived rows {0,2}.
			int firstLeaf = this.nodeToLeftmostLeafNodeMapping.GetDerivedRowIndex( nodeIndex );
			int lastLeaf = this.nodeToRightmostLeafNodeMapping.GetDerivedRowIndex( nodeIndex );
			rowIndexSet.AddIndexes( firstLeaf, lastLeaf - firstLeaf + 1 );

			IndexSetBuilder builder = new IndexSetBuilder(this.rowIndices.Count);
			builder.AddIndexes( this.rowIndices.Enumerate( rowIndexSet ) );
			return builder.Build();
		}

		public override bool IsLeaf(int nodeIndex)
		{
			// Leaf ids occupy 0..N-1, so a comparison against N is enough.
			return nodeIndex < this.rowIndices.Count;
		}

		public override IndexSet GetChildren(int nodeIndex)
		{
			// Inverse lookup of the parent map: all nodes whose parent is nodeIndex. Leaves get an
			// empty set.
			return this.nodeToParentMap.GetBaseRowIndexes( nodeIndex );
		}

		/// <summary>
		/// Returns -1 for the root.
		/// </summary>
		public override int GetParent(int nodeIndex)
		{
			return this.nodeToParentMap.GetDerivedRowIndex( nodeIndex );
		}

		public override CxxViewResult Export(string description)
		{
			ParsedSelectItem internalRowIndex = ParsedSelectItem.InternalRowIndex;

			// Leaf and node counts are fixed into the query as constants so each row can be
			// classified by its internal row index alone.
			ParsedConstant<int> leafCount = ParsedSelectItem.Constant( this.hierarchicalClusteringResult.Order.Count, DataType.Integer );
			ParsedConstant<int> maxInternalRowIndex = ParsedSelectItem.Constant( this.hierarchicalClusteringResult.Order.Count * 2 - 1,
				DataType.Integer );
			ParsedFunctionCall isLeaf = ParsedSelectItem.LessThan( internalRowIndex, leafCount );

			// PruningLevel is N-1 for leaves and 2N-2-row for internal nodes, the same numbering
			// as LevelIndex.
			ParsedSelectItem pruningLevel =
				ParsedSelectItem.Minus(
					ParsedSelectItem.If( isLeaf,
						leafCount,
						ParsedSelectItem.Minus( maxInternalRowIndex, internalRowIndex ) ), ParsedSelectItem.One,
					new ParsedAlias("PruningLevel") );
			// LeafOrder is the leaf's dendrogram position for leaf rows and null for internal
			// nodes.
			ParsedSelectItem leafOrder = ParsedSelectItem.If( isLeaf, internalRowIndex, ParsedSelectItem.Null, new ParsedAlias("LeafOrder") );

			var builder = ImmutableList<ParsedSelectItem>.Empty.ToBuilder();
			// The first five output columns are NodeID, ParentID, PruningLevel, Height and
			// LeafOrder. Export depends on attribute columns 0 and 1 being ParentID and Height.
			builder.Add( ParsedSelectItem.FunctionCall( "_InternalRowIndex", ImmutableList<ParsedSelectItem>.Empty, new ParsedAlias("NodeID") ) );
			builder.Add( ParsedSelectItem.Column( new QualifiedName( this.attributes.Columns[0].Name,
				this.attributes.View.ViewName ), this.attributes.Columns[0].Name ) );

			builder.Add( pruningLevel );

			builder.Add( ParsedSelectItem.Column( new QualifiedName( this.attributes.Columns[1].Name,
				this.attributes.View.ViewName ), this.attributes.Columns[1].Name ) );

			builder.Add( leafOrder );

			List<string> allAliases = new List<string>();
			foreach (ParsedSelectItem selectItem in builder)
			{
				allAliases.Add( selectItem.Alias.Name );
			}

			// Key columns are renamed through the generator so they cannot collide with the five
			// fixed aliases.
			UniqueNameGenerator nameGenerator = new UniqueNameGenerator( allAliases );

			for (int i = 2; i < this.attributes.Columns.Count; i++)
			{
				builder.Add( ParsedSelectItem.Column( new QualifiedName( this.attributes.Columns[i].Name,
					this.attributes.View.ViewName ), nameGenerator.CreateUniqueName( this.attributes.Columns[i].Name ) ) );
			}

			// The view name carries a new Guid on every call, so repeated exports produce distinct
			// view names.
			CreateViewExpressionParsed createViewExpression = CreateViewExpressionParsed.Create( "Exported HierarchicalClusteringHierarchy_" + Guid.NewGuid(),
				new QueryExpressionParsed(
					ParsedSelectStatement.Select( builder.Build() ).From( this.attributes.View.ViewName ) ) );

			QualifiedTypeCheckContext qualifiedTypeCheckContext = new QualifiedTypeCheckContext( this.attributes.View,
				EmptyDataPropertyRegistry.Instance, this.globalMethodRegistry, this.attributes.Session );
			// The select is type-checked against the attribute view, then compiled against
			// metadata that lists only that one table.
			CreateViewExpressionTypeChecked typecheckedExpression = createViewExpression.CreateTypecheckedExpression( qualifiedTypeCheckContext, this.attributes.View.ViewName );
			Dictionary<string, Elteno.Dxp.Data.Hub.TableMetadata> tables = new Dictionary<string, Elteno.Dxp.Data.Hub.TableMetadata>();
			tables.Add( this.attributes.View.ViewName, new Elteno.Dxp.Data.Hub.TableMetadata( EmptyDataPropertyRegistry.Instance, this.globalMethodRegistry, this.attributes ) );
			Elteno.Dxp.Data.Cxx.CxxCreateViewResult createViewResult = Elteno.Dxp.Data.Cxx.CxxCreateViewResult.Create( typecheckedExpression, new Elteno.Dxp.Data.Hub.Metadata( EmptyDataPropertyRegistry.Instance, tables ), session, false );
			ResultProperties resultProperties = new ResultProperties();
			resultProperties.SetProperty( "Description", description );
			return new CxxViewResult(createViewResult, resultProperties, session, globalMethodRegistry, false, null, null);
		}

		public override IEnumerable<ICategoryKey> GetLeafKeys(ICategoryKeyFactory categoryKeyFactory)
		{
			DataRowCursorBuilder builder = new Elteno.Dxp.Data.Cursors.DataRowCursorBuilder( this.attributes, EmptyDataPropertyRegistry.Instance, this.globalMethodRegistry, this.session );
			// Limits the cursor to the first N attribute rows, which are the leaves in dendrogram
			// order. Columns from index 2 onward are the key parts.
			builder.WhereFirstN( this.hierarchicalClusteringResult.Order.Count );
			List<IDataRowCompatibleCursor> cursors = new List<IDataRowCompatibleCursor>();
			for (int i = 2; i < this.attributes.Columns.Count; i++)
				cursors.Add( builder.Create( this.attributes.Columns[i] ) );

			// With no key columns, the same empty key is yielded once per leaf, so callers still
			// get N keys.
			if (cursors.Count == 0)
			{
				ICategoryKey emptyCategoryKey = categoryKeyFactory.Create();
				for (int r = 0; r < this.hierarchicalClusteringResult.Order.Count; r++)
					yield return emptyCategoryKey;
			}
			else
			{
				// The method is an iterator, so the cursor runs only as the result is enumerated.
				// Invalid cell values become null parts.
				foreach (CursorRow _ in builder.Build())
				{
					object[] parts = new object[cursors.Count];
					for (int c = 0; c < cursors.Count; c++)
						parts[c] = cursors[c].IsCurrentValueValid ? cursors[c].CurrentValueAsObject : null;

					yield return categoryKeyFactory.Create( parts );
				}
			}
		}

		public override void Dispose()
		{
			if (this.attributes != null)
				this.attributes.Dispose();
			this.nodeToLeftmostLeafNodeMapping.Dispose();
			this.nodeToRightmostLeafNodeMapping.Dispose();
			this.nodeToParentMap.Dispose();
			this.rowIndices.Dispose();
			this.rowIndicesReversed.Dispose();
		}

		private void AddItems<T>(ColumnBuilder<T> builder, int partIndex, IList<ICategoryKey> categoryKeys)
		{
			// Each leaf's single row is found through GetRowsForNodeCore, so the leaf-range
			// mapping must already be assigned before this runs. A non-null key part whose runtime
			// type is not T makes the cast throw InvalidCastException.
			foreach (int node in Leaves)
			{
				int index = this.GetRowsForNodeCore( node ).First;
				object item = categoryKeys[index].Parts[partIndex];
				if (item == null)
					builder.AddInvalidItem();
				else
					builder.AddItem( (T)item );
			}

			// Fill in invalid for the rest of the nodes.
			for (int i = 0; i < NodeCount - Leaves.Count; i++)
			{
				// Appends N-1 invalid entries, so the column reaches 2N-1 rows, one per node.
				builder.AddInvalidItem();
			}
		}

		/// <summary>
		/// These two maps give, for each node, the first and last leaf position it covers. Leaves
		/// map to themselves.
		/// </summary>
		private readonly IndexMap nodeToLeftmostLeafNodeMapping;
		private readonly IndexMap nodeToRightmostLeafNodeMapping;
		/// <summary>
		/// Maps each node to its parent node, with -1 for the root. Its inverse serves GetChildren.
		/// </summary>
		private readonly IndexMap nodeToParentMap;

		private readonly IndexSet leafNodes;
		private readonly IndexSet rootNodes;

		/// <summary>
		/// True when the clustering heights decrease. Heights are then stored and reported as 1-h.
		/// </summary>
		private readonly bool correlation;
		private readonly HierarchicalClusteringResult hierarchicalClusteringResult;
		private readonly CxxSession session;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly CxxViewResult attributes;
		/// <summary>
		/// Maps a leaf position to a derived row. rowIndicesReversed below maps a derived row back
		/// to its leaf position.
		/// </summary>
		private readonly PageableList<int> rowIndices;
		private readonly PageableList<int> rowIndicesReversed;
	}
}
