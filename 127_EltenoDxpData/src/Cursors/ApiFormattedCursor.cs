using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors;

// The Mehod that the StringFormatterCreator uses thereby formats all values in advance, instead of formatting them one by one,
// The issue is that for large datasets the cost of allocating is so high that this created hangs in some context, we could mitigate
// that with the use of the paged memory cxx api, so that we could free the memory after it has been used, but that is sort of a hack,
// I prefer this method since cxx hopefully should never have to use this.
/// <summary>
/// A cursor that formats all values into strings
/// </summary>
/// <typeparam name="TInput">The type that the input column returns</typeparam>
[DoNotUseOutsideAssembly]
internal sealed class ApiFormattedCursor<TInput> : DataRowCompatibleCursor<string>
{
    /// <summary>
    /// Reused for every read, so a DataValue returned earlier changes when the cursor moves.
    /// </summary>
    private readonly DataValue<string> dataValue;
    private readonly IDataRowCompatibleCursor<TInput> inputCursor;
    private readonly IDataFormatter formatter;
    private readonly ApiCompatibilityDataRowCursorContext apiContext;
    /// <summary>
    /// Computed once and stored for every invalid row, so the block loop does not call
    /// FormatInvalid per row.
    /// </summary>
    private readonly string invalidString;

    /// <summary>
    /// Buffers for a single block; they are replaced only when a larger block arrives, so their
    /// length can exceed the rows in the current block.
    /// </summary>
    private string[] data;
    private bool[] valids;

    public ApiFormattedCursor(CxxDataColumn inputColumn, IDataFormatter formatter)
    {
        this.formatter = formatter;
        // The input cursor shares this cursor's RowCursor (see InitFromReader), so indexing by
        // RowCursor.IndexInBlock reads the matching input row.
        inputCursor = (DataRowCompatibleCursor<TInput>)DataValueCursor.Create(inputColumn);
        dataValue = (DataValue<string>)DataValue.Create(DataType.String);
        apiContext = ApiCompatibilityDataRowCursorContext.Create(inputColumn);
        invalidString = this.formatter.FormatInvalid(null);
    }

    /// <summary>
    ///   Gets the current <see cref="DataValue" />. If moving the cursor changes its value then the DataValue that this property returns will be updated so that
    ///   it contains the new value.
    /// </summary>
    public override DataValue CurrentDataValue
    {
        get
        {
            // The validity flag is checked first because an invalid slot holds the invalid-format
            // string, which must not become a valid value.
            if (IsCurrentValueValid)
            {
                dataValue.ValidValue = CurrentValue;
            }
            else
            {
                dataValue.SetNullValue();
            }

            return dataValue;
        }
    }

    /// <summary>
    ///   Gets the current value of the formatted expression. Throws an exception if the current value is null. Use <see cref = "IsCurrentValueValid" /> to check
    ///   if the value is null.
    /// </summary>
    public override string CurrentValue => data[RowCursor.IndexInBlock];

    /// <summary>
    ///   Gets whether the CurrentValue is valid. If it is not what CurrentValue will return is uspecified.
    /// </summary>
    public override bool IsCurrentValueValid => valids[RowCursor.IndexInBlock];

    internal override DataType DataType => DataType.String;

    public static DataValueCursor<string> CreateApiFormatted(CxxDataColumn column, IDataFormatter formatter)
    {
        return column.Properties.DataType.Accept(new Creator(column, formatter));
    }

    #region Creator
    private sealed class Creator : DataTypeVisitorAdapter<DataValueCursor<string>>
    {
        private readonly CxxDataColumn column;
        private readonly IDataFormatter formatter;

        public Creator(CxxDataColumn column, IDataFormatter formatter)
        {
            this.column = column;
            this.formatter = formatter;
        }

        /// <summary>
        /// T is the column's own data type, so the input cursor reads values in their native type
        /// before formatting.
        /// </summary>
        protected override DataValueCursor<string> Visit<T>(DataType dataType)
        {
            return new ApiFormattedCursor<T>(column, formatter);
        }
    }
    #endregion

    internal override string[] GetCurrentBlock(out bool[] valid)
    {
        valid = valids;
        return data;
    }

    protected override ApiCompatibilityDataRowCursorContext GetApiCompatibilityContext()
    {
        return apiContext;
    }

    /// <summary>
    /// The input cursor is initialised first because it sets the block size that the buffers are
    /// sized from.
    /// </summary>
    protected override void InitFromReader(CxxReader reader, ulong cursorIndex, DataType returnType)
    {
        inputCursor.InitFromReader(RowCursor,reader, cursorIndex, returnType);
        var blockSize = RowCursor.AvailableInBlock;
        data = new string[blockSize];
        valids = new bool[blockSize];
    }

    protected override void MoveNextBlock()
    {
        // The input block must be read before formatting, because every row in this block is
        // formatted from it.
        inputCursor.MoveNextBlock();
        var blockSize = RowCursor.AvailableInBlock;
        // Buffers only grow; a smaller block reuses the larger arrays, and the loop stops at
        // blockSize, so entries beyond it are stale.
        if (data.Length < (int)blockSize)
        {
            data = new string[blockSize];
            valids = new bool[blockSize];
        }

        bool[] inValid;
        var inData = inputCursor.GetCurrentBlock(out inValid);
        for (ulong i = 0; i < blockSize; i++)
        {
            // Each row in the block is formatted now, so later reads of CurrentValue are just
            // array lookups.
            data[i] = inValid[i] == true ? formatter.Format(inData[i]) : this.invalidString;
            valids[i] = inValid[i];
        }
    }

    /// <summary>
    /// The query is rebuilt from the input expression, so formatting is not part of it and is done
    /// here.
    /// </summary>
    protected override ParsedSelectItem GetExpression()
    {
        return inputCursor.GetExpression();
    }

    protected override ImmutableList<ParsedSelectItem> GetSubQueryParts()
    {
        return inputCursor.GetSubqueryParts();
    }
}
