using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	/// <summary>
	/// Kinds of objects that can appear as operands in a calculation expression.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum CalculationObjectType
	{
		/// <summary>
		/// The most important column in a DXP/CXX-expression. The have <see cref="CalculationType"/> <see cref="CalculationType.Column"/>
		/// and are e.g. <see cref="SourceColumn"/>, <see cref="HierarchyColumn"/> or aggregation columns.
		/// </summary>
		Column,

		/// <summary>
		/// DME-hierarchies, <see cref="SourceHierarchy"/> and <see cref="SourcePartialHierarchy"/>
		/// </summary>
		Hierarchy,

		/// <summary>
		/// This can be a hierarchy, a column or a <see cref="DataValue"/> i.e. an AbstractExpression, :s
		/// static enough to constant fold into an intersection `/`.
		/// </summary>
		Intersection,

		/// <summary>
		/// A constant tuple, e.g. [a b] as in <code>B >= {[a b c d]}</code>.
		/// </summary>
		NodeTuple,

		/// <summary>
		/// A prime, `'`, applied to another DXP/CXX-expression.
		/// </summary>
		Nested,

		/// <summary>
		/// Represents a <code>/*</code> token from a method registry to
		/// indicate that a method shall unpivot its argument. The unpivot marker is never returned by a <see cref="IColumn.ParseNode"/>
		/// so all usages are within a method(schema).
		/// </summary>
		UnpivotMarker,

		/// <summary>
		/// Another name of <see cref="Column"/>, read where a navigation method (All, Previous,
		/// Intersect, ...) takes a column as its node argument.
		/// </summary>
		Unknown = Column,

		/// <summary>
		/// The plain value (column) arguments: another name of <see cref="Column"/>, read where a
		/// slot typed with <see cref="DataType.Undefined"/> accepts any value argument.
		/// </summary>
		Value = Column,

		/// <summary>
		/// Another name of <see cref="Column"/>, used where a slot of undefined data type accepts any value argument.
		/// </summary>
		Any = Column,

		/// <summary>
		/// Another name of <see cref="Column"/>, used where a slot of undefined data type accepts any value argument.
		/// </summary>
		Undefined = Column
	}
}
