using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy
{
	/// <summary>
	/// Base class to be used in addition to <see cref="CubeDataAdapter"/>. It is used to build the hierarchy tree
	/// based on output parameters from <see cref="CubeMetaData"/>.
	/// </summary>
	[DataAccessApi]
	public abstract class CubeViewHierarchyLoader
	{
		/// <summary>
		/// Type used as a column in <see cref="HierarchyNode"/>.
		/// </summary>
		[DataAccessApi]
		public enum Icon
		{
			/// <summary>
			/// Cube icon.
			/// </summary>
			Cube,

			/// <summary>
			/// Fact table icon.
			/// </summary>
			Fact,

			/// <summary>
			/// Dimension icon.
			/// </summary>
			Dimension,

			/// <summary>
			/// Hierarchy icon
			/// </summary>
			Hierarchy,

			/// <summary>
			/// Level 1 member icon.
			/// </summary>
			HierarchyMember,

			/// <summary>
			/// Level 1 member icon.
			/// </summary>
			HierarchyMember1,

			/// <summary>
			/// Level 2 member icon.
			/// </summary>
			HierarchyMember2,

			/// <summary>
			/// Level 3 member icon.
			/// </summary>
			HierarchyMember3,

			/// <summary>
			/// Level 4 member icon.
			/// </summary>
			HierarchyMember4,

			/// <summary>
			/// Level 5 member icon.
			/// </summary>
			HierarchyMember5,

			/// <summary>
			/// Level 6 member icon.
			/// </summary>
			HierarchyMember6,

			/// <summary>
			/// Named set icon
			/// </summary>
			NamedSet,

			/// <summary>
			/// No icon.
			/// </summary>
			NoIcon,

			/// <summary>
			/// Level member icon.
			/// </summary>
			Level,

			/// <summary>
			/// Level open member icon.
			/// </summary>
			LevelOpen,

			/// <summary>
			/// Unspecified icon type.
			/// </summary>
			Unknown,

			/// <summary>
			/// Parameter with default value assigned.
			/// </summary>
			Parameter,

			/// <summary>
			/// Required parameter, needs to be specified when using the report.
			/// </summary>
			RequiredParameter,

			/// <summary>
			/// Calculated measure icon.
			/// </summary>
			Calculated,

			/// <summary>
			/// Display folder icon.
			/// </summary>
			Folder,

			/// <summary>
			/// Folder icon for the results of a search.
			/// </summary>
			SearchResultFolder,

			/// <summary>
			/// Key performance indicator icon.
			/// </summary>
			Kpi,

			/// <summary>
			/// Attribute icon.
			/// </summary>
			Attribute,
		}

		#region MetaData Items

		/// <summary>Column Name</summary>
		public static readonly string MeasureGroup = "MeasureGroupName".ToUpper(CultureInfo.InvariantCulture);

		/// <summary>Column Name</summary>
		public static readonly string Dimension = "DimensionUniqueName".ToUpper(CultureInfo.InvariantCulture);

		/// <summary>Column Name</summary>
		public static readonly string EntityType = "EltenoCubeEntityType".ToUpper(CultureInfo.InvariantCulture);

		/// <summary>Column Name</summary>
		public static readonly string DisplayFolder = "DisplayFolder".ToUpper(CultureInfo.InvariantCulture);

		/// <summary>
		///  Node type
		/// </summary>
		public const string Measure = "Measure";
		/// <summary>
		///  Node type
		/// </summary>
		public const string Hierarchy = "Hierarchy";
		/// <summary>
		///  Node type
		/// </summary>
		public const string NamedSet = "NamedSet";
		/// <summary>
		///  Node type
		/// </summary>
		public const string Level = "Level";
		/// <summary>
		///  Prefix indicating cube entity type, used by Microsoft SQL Server Analysis Services adapters.
		/// </summary>
		public const string CubePrefix = "__CUBE";

		#endregion

		/// <summary>
		/// Override this method to build a tree what will be presented to the user.
		/// </summary>
		/// <param name="schema"></param>
		/// <returns></returns>
		protected abstract MutableHierarchyNode TransformCore(AdapterDataSchema schema);

		/// <summary>
		/// Override this method to use a different ordering of items in the view.
		/// </summary>
		/// <param name="tx"></param>
		/// <param name="ty"></param>
		/// <returns></returns>
		public abstract int Compare(MutableHierarchyNode tx, MutableHierarchyNode ty);

		/// <summary>
		/// Create a tree representation of a cube view hierarchy using metadata from <see cref="CubeMetaData"/>.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <returns>A representation of the tree.</returns>
		public HierarchyNode Transform(AdapterDataSchema schema)
		{
			// Children are sorted after the whole tree is built, using the subclass Compare for
			// every node.
			var theTree = TransformCore(schema);
			Traverse(theTree, x => x.SortChildren(Compare));
			return HierarchyNode.CreateRoot(theTree);
		}

		/// <summary>
		/// Extracts the hierarchy tree from the metadata and/or back-end. This is used to present input parameters.
		/// </summary>
		/// <param name="schema">The schema.</param>
		/// <returns>The tree</returns>
		public HierarchyNode TransformToParameterTree(AdapterDataSchema schema)
		{
			// The base TransformToParametersCore returns null, so null here means the adapter has
			// no parameter support.
			var theTree = TransformToParametersCore(schema);
			if (theTree != null)
			{
				return HierarchyNode.CreateRoot(theTree);
			}

			return null;
		}

		/// <summary>
		/// Gets the import size related to import of the supplied columns.
		/// </summary>
		/// <param name="dataSourceLink">The relevant link.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="selectedColumns">The selected columns.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="namedParameters">The named parameters.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The import size info.</returns>
		internal ImportSizeInfo GetImportSizeInfo(
			IDataSourceLinkExecutionContext dataSourceLink,
			AdapterDataSchema schema,
			ICollection<string> selectedColumns,
			IDictionary<string, SqlExpression> filters,
			IDictionary<string, SqlParameterValue> namedParameters,
			CancellationToken cancellationToken)
		{
			return GetImportSizeInfoCore(
				dataSourceLink,
				schema,
				selectedColumns,
				filters,
				namedParameters,
				cancellationToken);
		}

		/// <summary>
		/// Gets the import size related to import of the supplied columns.
		/// </summary>
		/// <param name="dataSourceLink">The relevant link.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="selectedColumns">The selected columns.</param>
		/// <param name="filters">The filters.</param>
		/// <param name="namedParameters">The named parameters.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The import size info.</returns>
		protected virtual ImportSizeInfo GetImportSizeInfoCore(
			IDataSourceLinkExecutionContext dataSourceLink,
			AdapterDataSchema schema,
			ICollection<string> selectedColumns,
			IDictionary<string, SqlExpression> filters,
			IDictionary<string, SqlParameterValue> namedParameters,
			CancellationToken cancellationToken)
		{
			// Adapters that offer import size must override this; the base always throws.
			throw ExceptionHelper.NotImplemented(
				"GetImportSizeInfoCore is not implemented by the data adapter.");
		}

		/// <summary>
		/// Extract parameters from metadata and/or back-end.
		/// (Optional override to enable parameter support.)
		/// </summary>
		/// <param name="schema"></param>
		/// <returns></returns>
		protected virtual MutableHierarchyNode TransformToParametersCore(AdapterDataSchema schema)
		{
			// Default meaning no parameters; TransformToParameterTree then returns null.
			return null;
		}

		/// <summary>
		/// Depth first with a not recursive stack.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node"></param>
		/// <param name="action"></param>
		private static void Traverse<T>(IHierarchyTreeNode<T> node, Action<T> action) where T : class, IHierarchyTreeNode<T>
		{
			// An explicit stack avoids recursion depth limits on deep trees. The visiting order is
			// not significant, because each action sorts only that node's own children.
			var nodeStack = new Stack<IHierarchyTreeNode<T>>();
			nodeStack.Push(node);

			while (nodeStack.Count > 0)
			{
				var current = nodeStack.Pop();
				action(current.Content);

				foreach (var childNode in current.ChildrenEnumerable)
				{
					nodeStack.Push(childNode);
				}
			}
		}
	}
}
