using System.Linq;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Cursors
{
	/// <summary>
	/// A value cursor needs to implement this in order to use it with the ReadOnlyDataRow_&lt;T&gt; implementation
	/// </summary>
	internal interface IDataRowCompatibleCursor
	{
		/// <summary>
		/// Returns the current value as an DataValue. 
		/// This is used for when the DataRow implementations interacts with the low level data row implementations.
		/// </summary>
		DataValue CurrentDataValueDoNotUse
		{
			// Named DoNotUse, yet the interface still requires it: only the DataRow bridge to the
			// low level rows reads the value this way, so every cursor has to supply it.
			get;
		}

		/// <summary>
		/// Return the current value as an object. This will be null if the value is invalid
		/// </summary>
		object CurrentValueAsObject { get; }

		/// <summary>
		/// Gets the current value and returns a value telling whether it was valid or not
		/// </summary>
		bool IsCurrentValueValid { get; }

		/// <summary>
		/// Tells whether this cursor iterates an extension column or not
		/// </summary>
		bool IsExtensionCursor { get; }

		/// <summary>
		/// Initializes the cursor from a reader.
		/// </summary>
		void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType dataType);

		/// <summary>
		/// Asserts that this cursor is suitable for use with a api compatibility row context
		/// </summary>
		ApiCompatibilityDataRowCursorContext GetApiCompatibilityContext();

		/// <summary>
		/// Performance improves if cursors are updated via a block. Some DataRow operations therefore uses this method instead.
		/// </summary>
		object[] GetCurrentBlockAsObject(out bool[] valid);

		/// <summary>
		/// Moves the next block.
		/// </summary>
		void MoveNextBlock();

		/// <summary>
		/// Get the expression that this cursor is wrapping.
		/// </summary>
		Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem GetExpression();

        /// <summary>
        /// Some cursors may need to be initialized into the R process. This function is used to collect
        /// all subparts of the class that needs extra initialization.
        /// </summary>
        Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectItem> GetSubqueryParts();
    }

    /// <summary>
    /// The typed version of the IDataRowCompatibleCursor
    /// </summary>
    internal interface IDataRowCompatibleCursor<T> : IDataRowCompatibleCursor
    {
        /// <summary>
        /// Gets the current value
        /// </summary>
        T CurrentValue { get; }
        /// <summary>
        /// Performance improves if cursors are updated via a block. Some DataRow operations therefore uses this method instead.
        /// </summary>
        T[] GetCurrentBlock(out bool[] valid);
    }
}
