/*
 * Static factories build a parsed select expression for a column and wrap it in a typed cursor:
 * plain, null-substituted, numeric, time, formatted, or a concatenated hierarchy label.
 * InitFromReader sizes the buffers and fetches the typed reader method, and MoveNextBlock refills
 * data and valid for each block. The current value is the buffer entry at the row cursor's
 * IndexInBlock. GetExpression and GetSubQueryParts hand the expressions on through the base class.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors;

// This is the cursor you get when you create a cursor from a column; it builds a select expression for the column
// and reads the values of that expression block by block.
[DoNotUseOutsideAssembly]
internal sealed class DataColumnValueCursor<T> : DataRowCompatibleCursor<T>
{
    /// <summary>
    /// This DataValue is reused on every CurrentDataValue read, so earlier results are overwritten.
    /// </summary>
    private readonly DataValue<T> dataValue = new DataValue<T>();
    private readonly ParsedSelectItem expression;
    private readonly DataType returnType;
    private readonly ApiCompatibilityDataRowCursorContext apiContext;
    /// <summary>
    /// Empty unless the value is computed in the subquery; null for cursors made through
    /// CreateForExistingExpression.
    /// </summary>
    private readonly ImmutableList<ParsedSelectItem> subQueryParts;

    /// <summary>
    /// Buffers for the current block. They may be longer than the block, since they only grow.
    /// </summary>
    private T[] data;
    private bool[] valid;

    private ReaderMethod<T> readerMethod;
    private ulong cursorIndex;

    internal DataColumnValueCursor(ParsedSelectItem expression, DataType returnType, bool computeBeforeFiltering,
        ApiCompatibilityDataRowCursorContext apiContext)
        : this(returnType)
    {
        var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>();
        // The expression moves into the subquery under a fresh GUID alias, and this cursor then
        // only selects that alias from the subquery. Each such cursor therefore gets a distinct
        // subquery column name.
        if (computeBeforeFiltering)
        {
            var alias = Guid.NewGuid().ToString();
            var replacer = new TopLevelAliasReplacer(new ParsedAlias(alias));
            subQueryParts.Add(expression.Accept(replacer));
            expression = ParsedSelectItem.Column(new QualifiedName(alias, DataRowCursor2.SubQueryName), alias);
        }

        this.expression = expression;
        this.apiContext = apiContext;
        this.subQueryParts = subQueryParts.Build();
    }

    /// <summary>
    /// Creates a new instance of this cursor for a subquery result, this is useful in the case where we need the cursor
    /// once and then discard it, because we won't need QualifiedNames and such
    /// </summary>
    private DataColumnValueCursor(DataType returnType)
    {
        // Leaves no expression, subquery parts or API context, so GetApiCompatibilityContext
        // throws and GetExpression returns null for such cursors.
        this.expression = null;
        this.returnType = returnType;
        this.apiContext = null;
        this.subQueryParts = null;
    }

    /// <summary>
    /// Both Current members index the block buffers, so they are only meaningful after
    /// InitFromReader has allocated them.
    /// </summary>
    public override bool IsCurrentValueValid => valid[RowCursor.IndexInBlock];

    public override DataValue CurrentDataValue
    {
        get
        {
            if (IsCurrentValueValid)
            {
                dataValue.ValidValue = CurrentValue;
            }
            else
            {
                dataValue.SetNullValue();
            }

            return dataValue!;
        }
    }

    public override T CurrentValue
    {
        get
        {
            return data[RowCursor.IndexInBlock];
        }
    }
    internal override DataType DataType => returnType;

    public static DataColumnValueCursor<T> Create(CxxDataColumn column, bool replaceInvalid, T invalidReplacement,
        ApiCompatibilityDataRowCursorContext context)
    {
        ParsedSelectItem expression = ParsedSelectItem.Column(new QualifiedName(column.Properties.Name));

        // Wraps the column in a null substitution with a constant of the column's own type, so
        // invalid rows read as invalidReplacement.
        if (replaceInvalid)
        {
            expression =
                ParsedSelectItem.SubstituteNull(expression,
                    ParsedSelectItem.Constant(invalidReplacement, column.Properties.DataType));
        }

        return new DataColumnValueCursor<T>(expression, column.Properties.DataType, false, context);
    }

    public static DataColumnValueCursor<double> CreateNumeric(CxxDataColumn column, bool replaceInvalid, double invalidReplacement,
        bool performCaching, ApiCompatibilityDataRowCursorContext cursorContext)
    {
        var expression = ParsedSelectItem.NumericCursorExpression(column, replaceInvalid, invalidReplacement, performCaching);
        // String and Binary columns have their numeric expression computed in the subquery; other
        // types select it directly.
        var computeBeforeFiltering = column.Properties.DataType == DataType.String || column.Properties.DataType == DataType.Binary;
        return new DataColumnValueCursor<double>(expression, DataType.Real, computeBeforeFiltering, cursorContext);
    }

    public static DataColumnValueCursor<DateTime> CreateTime(CxxDataColumn column, ApiCompatibilityDataRowCursorContext cursorContext)
    {
        var expression = ParsedSelectItem.TimeCursorExpression(column);
        return new DataColumnValueCursor<DateTime>(expression, DataType.DateTime, false, cursorContext);
    }

    public static DataColumnValueCursor<string> CreateFormatted(CxxDataColumn column, ApiCompatibilityDataRowCursorContext context)
    {
        var expression = ParsedSelectItem.FormattedCursorExpression(column, true, false);
        return new DataColumnValueCursor<string>(expression, DataType.String, false, context);
    }

    public static DataColumnValueCursor<string> FormattedConcatenatedHierarchyValues(
        CxxDataHierarchy hierarchy,
        string prefix,
        string concatenator,
        string postfix,
        ApiCompatibilityDataRowCursorContext context)
    {
        var expression = ParsedSelectItem.FormattedHierarchyCursorExpression(hierarchy, prefix, concatenator, postfix, false);

        return new DataColumnValueCursor<string>(expression, DataType.String, false, context);
    }

    public static DataColumnValueCursor<T> CreateForExistingExpression(DataType returnType)
    {
        return new DataColumnValueCursor<T>(returnType);
    }

    protected override ApiCompatibilityDataRowCursorContext GetApiCompatibilityContext()
    {
        if (apiContext == null)
        {
            throw ExceptionHelper.InvalidOperation("This cursor has not been created through the public api");
        }
        return apiContext;
    }

    protected override ParsedSelectItem GetExpression()
    {
        return expression;
    }

    protected override ImmutableList<ParsedSelectItem> GetSubQueryParts()
    {
        return subQueryParts;
    }

    internal override T[] GetCurrentBlock(out bool[] valid)
    {
        valid = this.valid;
        return data;
    }

    protected override void InitFromReader(CxxReader reader, ulong cursorIndex, DataType returnType)
    {
        data = new T[RowCursor.AvailableInBlock];
        valid = new bool[RowCursor.AvailableInBlock];
        this.cursorIndex = cursorIndex;
        // The reader method is chosen from the returnType argument, not from the field.
        readerMethod = CxxReaderUtilities.GetReaderMethodGetter<T>(returnType)(reader);
    }

    protected override void MoveNextBlock()
    {
        var blockSize = RowCursor.AvailableInBlock;
        // The buffers only grow. For example, if they were allocated for 1024 rows, a 512-row
        // block reuses them and a 2048-row block reallocates both arrays. The reader then writes
        // the first blockSize entries.
        if (data.Length < (int)blockSize)
        {
            data = new T[blockSize];
            valid = new bool[blockSize];
        }

        readerMethod(cursorIndex, data, valid, blockSize);
    }
}
