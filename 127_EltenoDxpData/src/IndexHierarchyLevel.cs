using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cxx;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// A <see cref="DataLevel"/> that is used only to create list of unique index columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class IndexHierarchyLevel : DataLevel {
		readonly CxxDataColumn implColumn;

		/// <summary>
		/// Construct a data level representing a list of unique values
		/// </summary>
		public IndexHierarchyLevel(CxxDataColumn implColumn) {
			// The column is required, because Formatter, NodeValueType and the node collection all
			// read from it.
			Robustness.ValidateArgumentNotNull("implColumn", implColumn);
			this.implColumn = implColumn;
		}

		/// <summary>
		/// Returns the name of this level.
		/// </summary>
		public override string Name { get { return "UniqueValues"; } }
		
		/// <summary>
		/// Returns the <see cref="IDataFormatter"/> of the <see cref="DataLevel"/> node values.
		/// </summary>
		public override IDataFormatter Formatter {
			get { return implColumn.Properties.Formatter; }
		}

		/// <summary>
		/// Returns the value type of the <see cref="DataLevel"/>.
		/// </summary>
		public override DataType NodeValueType {
			get { return implColumn.Properties.DataType; }
		}

		/// <summary>
		/// Obtains a <see cref="DataNodeCollection"/> that represents the unique index list.
		/// <paramref name="nodeCountLimit"/> limits the maximum number of nodes that can be present in a <see cref="DataNodeCollection"/>.
		/// <para>No error is returned if the number of nodes is higher than <paramref name="nodeCountLimit"/>.</para>
		/// </summary>
		/// <param name="nodeCountLimit">The node count limit. Must have a value between 0 and <see cref="Int32.MaxValue"/>.</param>
		/// <param name="nodes">The <see cref="DataNodeCollection"/> that will be set to the collection if the operation succeeds.</param>
		/// <returns><see langword="true"/> if a <see cref="DataNodeCollection"/> was successfully returned; otherwise, <see langword="false"/>.</returns>
		public override bool TryGetNodes(int nodeCountLimit, out DataNodeCollection nodes) {
			// The limit is only range checked. The collection built next is not truncated to it,
			// and the method always reports success.
			Robustness.ValidateArgumentRange("nodeCountLimit", 0, int.MaxValue, nodeCountLimit);
			nodes = new IndexNodeCollection(implColumn);
			return true;
		}
	}
}
