/*
 * Collects the pieces of a row query over one table or view: an ordered list of select cursors,
 * where conditions, result-level validity filters and order-by entries. Each Create method makes a
 * cursor and appends it to the select list. The Where methods each add one condition, and all of
 * them are later joined with And. Build hands the builder to DataRowCursor2, which reads the
 * frozen state through GetDataRowCursorInternals. The type-check context and metadata builder
 * decide which tables and columns a condition may name, and Where(Selection) adds more tables to
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Cursors
{
    /// <summary>
    ///   A cursor builder can be used to create a cursor based on a data table.
    /// </summary>
    /// <seealso cref="DxpDataCursorsManager.CreateDataRowCursorBuilder(DataTable)"/>
    sealed internal class DataRowCursorBuilder
    {
        /// <summary>
        /// Select list in the order the cursors were created or added. It holds both extension
        /// cursors and expression cursors; only the non-extension ones count when order-by
        /// positions are worked out in GetDataRowCursorInternals.
        /// </summary>
        readonly List<IDataRowCompatibleCursor> cursors;
        /// <summary>
        /// Order-by entries in the order AddOrderBy was called. Each refers to a cursor that must
        /// already be in the select list.
        /// </summary>
        private readonly List<Pair<IDataRowCompatibleCursor, SortOrder>> orderBy;
        /// <summary>
        /// Every entry becomes one condition, and GetWhere joins them with And, so each extra Where
        /// call narrows the rows further.
        /// </summary>
        readonly List<WhereBuilder> whereBuilders;
        /// <summary>
        /// Validity filters that apply to a selected cursor's result rather than to the source
        /// table. Each pairs a condition with the alias the condition refers to, keyed by the
        /// cursor instance.
        /// </summary>
        private readonly Dictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>> whereBuildersOnResult;
        /// <summary>
        /// Resolves table and column names during parsing. CreateEmpty shares this instance with
        /// the copy, and Where(Selection) may add tables to it.
        /// </summary>
        readonly QualifiedTypeCheckContext typeCheckContext;

        /// <summary>
        /// Qualifies the column references built by CreateCast and the WhereColumn helpers.
        /// </summary>
        readonly string tableName;
        /// <summary>
        /// Metadata source for Build and the Metadata property. Like the type-check context, it is
        /// shared with builders made by CreateEmpty.
        /// </summary>
        readonly MetadataBuilder metadata;

        

        /// <summary>
        ///   Constructs a cursor for an SBDF file. Used by the Sbdf reader.
        /// </summary>
        /// <param name="typeCheckContext"> Is used to resolve references during parsing. </param>
        /// <param name="tableName"> The name of the table. </param>
        public DataRowCursorBuilder(QualifiedTypeCheckContext typeCheckContext, string tableName, MetadataBuilder metadata)
        {
            // The other public constructors all chain here, so every builder starts with empty
            // select, where and order-by lists.
            this.typeCheckContext = typeCheckContext;
            this.tableName = tableName;
            this.cursors = new List<IDataRowCompatibleCursor>();
            this.whereBuilders = new List<WhereBuilder>();
            // Uses reference equality so that two cursor objects that compare equal still get
            // separate result filters. Adding the same instance twice makes Dictionary.Add throw.
            this.whereBuildersOnResult = new Dictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>>(ReferenceEqualityComparer<IDataRowCompatibleCursor>.Default);
            this.orderBy = new List<Pair<IDataRowCompatibleCursor, SortOrder>>();
            this.metadata = metadata;
        }

        /// <summary>
        ///   Constructs a cursor for the specified view.
        /// </summary>
        /// <param name="view"> A data view to associate the cursor with. </param>
        /// <exception cref="ArgumentNullException"> Raised if any of the parameters are null. </exception>
        /// <exception cref="ArgumentException"> Raised if <paramref name="view"/> is associated with a different Elteno instance thanthe specified <see cref="DxpDataCursorsManager"/>. </exception>
        public DataRowCursorBuilder(DataView2 view)
            : this(QualifiedTypeCheckContext.Create(view), view.Name, MetadataBuilder.Create(view))
        {
        }

        /// <summary>
        ///   Constructs a cursor for the specified table
        /// </summary>
        /// <param name="table"> A data table to associate the cursor with. </param>
        /// <exception cref="ArgumentNullException"> Raised if any of the parameters are null. </exception>
        /// <exception cref="ArgumentException"> Raised if <paramref name="table"/> is associated with a different Elteno instance than the specified <see cref="DxpDataCursorsManager"/>. </exception>
        public DataRowCursorBuilder(DataTable table)
            : this(QualifiedTypeCheckContext.Create(table), table.Name, MetadataBuilder.Create(table))
        {
        }

        /// <summary>
        ///   Constructs a DataCursor for working with elteno.views created directly via CreateView.
        /// </summary>
        /// <param name="view"> The CXX-level view. </param>
        /// <param name="propertyRegistry"> The property registry. </param>
        /// <param name="methodRegistry"> The method registry. </param>
        /// <param name="session"> The session the view comes from. </param>
        public DataRowCursorBuilder(CxxViewResult view, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, CxxSession session)
            : this(view.View, view.ResultProperties, propertyRegistry, methodRegistry, session)
        {
        }

        /// <summary>
        ///   Constructs a DataCursor for working with elteno.views created directly via WorkRequest.
        /// </summary>
        /// <param name="view"> The CXX-level view. </param>
        /// <param name="propertyRegistry"> The property registry. </param>
        /// <param name="methodRegistry"> The method registry. </param>
        /// <param name="session"> The session the view comes from. </param>
        public DataRowCursorBuilder(CxxCreateViewResult view, ResultProperties resultProperties, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, CxxSession session)
            : this(new QualifiedTypeCheckContext(view, propertyRegistry, methodRegistry, session), view.ViewName, CreateMetadataBuilder(view, resultProperties, propertyRegistry, session, methodRegistry))
        {
        }

        /// <summary>
        /// Builds from a context object that already carries the type-check context, table name and
        /// metadata, passing them through unchanged.
        /// </summary>
        public DataRowCursorBuilder(DataRowCursorBuilderContext context)
            : this(context.TypeCheckContext, context.TableName, context.Metadata)
        {
        }

        /// <summary>
        ///   Gets a value indicating whether this instance of <see cref="DataTableCursorBuilder"/> is valid to build a cursor from. A cursor
        ///   builder is only valid for cursor creating if it has at least one non extension cursor associated with it.
        /// </summary>
        public bool IsValid
        {
            // A builder with only extension cursors, or with none at all, is not valid.
            get { return cursors.Any(cursor => !cursor.IsExtensionCursor); }
        }

        /// <summary>
        ///   Gets the data cursors associated with the cursor builder for selecting from a table.
        /// </summary>
        public IList<IDataRowCompatibleCursor> SelectCursors
        {
            // The read-only wrapper stays live over the internal list, so cursors created after
            // reading this property still show up in it.
            get { return this.cursors.AsReadOnly(); }
        }

        /// <summary>
        ///   The distinct value is for telling the repository to only return unique value-combinations
        /// </summary>
        public bool Distinct { get; set; }

        /// <summary>
        /// Gets the name of the table or view this cursor is working on.
        /// </summary>
        public string TableName
        {
            get { return tableName; }
        }

        /// <summary>
        /// Exposes the context that CreateEmpty passes on, so a copy resolves names against the
        /// same instance.
        /// </summary>
        public QualifiedTypeCheckContext TypeCheckContext
        {
            get { return this.typeCheckContext; }
        }

        public Metadata Metadata
        {
            // Builds the metadata again on every read, so tables registered later, for example by
            // Where(Selection), are included.
            get { return this.metadata.Build(); }
        }

        /// <summary>
        /// Returns a new builder that has the same queried view with the same metadata,
        /// but without any columns in the select clause and no where clause.
        /// </summary>
        /// <remarks>
        /// This should be used instead of using the copy constructor on the CXX level.
        /// This method does not actually copy any of the CXX-level auto-created persistence or temp view objects, it only
        /// copies the metadata.
        /// </remarks>
        public static DataRowCursorBuilder CreateEmpty(DataRowCursorBuilder builder)
        {
            // Passes the same type-check context and metadata builder instances, not copies.
            // Tables that either builder registers later are therefore seen by both. Cursors,
            // conditions, order-by entries and Distinct start out empty.
            return new DataRowCursorBuilder(builder.TypeCheckContext, builder.tableName, builder.metadata);
        }

        #region Column/Cursor creation

        /// <summary>
        /// Forwards the array to the enumerable overload.
        /// </summary>
        public void Add(params DataValueCursor[] valueCursors)
        {
            // The cast is needed so the call binds to the IEnumerable overload instead of calling
            // this method again.
            Add((IEnumerable<DataValueCursor>)valueCursors);
        }

        public void Add(IEnumerable<DataValueCursor> valueCursors)
        {
            // Cursors are appended one at a time. If a later cursor fails the type check, the ones
            // before it stay in the select list.
            foreach (DataValueCursor c in valueCursors)
            {
                // Only cursors that also implement IDataRowCompatibleCursor can join a row cursor;
                // any other DataValueCursor makes the method throw.
                IDataRowCompatibleCursor cursor = c as IDataRowCompatibleCursor;
                if (cursor == null)
                    throw ExceptionHelper.InvalidOperation("This cursor type does not support working with datarowcursor");

                this.cursors.Add(cursor);
            }
        }

        /// <summary>
        /// Builds a <see cref="DataRowCursor"/> based on this builder settings.
        /// </summary>
        /// <returns> The new cursor. </returns>
        /// <exception cref="DataException">
        /// Raised if the builder is invalid, or if there is a problem with the view, table or cursorbuilder.
        /// </exception>
        public DataRowCursor2 Build()
        {
            return new DataRowCursor2(this);
        }

        /// <summary>
        /// This function should be used to create myCursorBuilder.Create&lt;string&gt;(myColumns[0]);
        /// Do NOT use myCursorBuilder.Create&lt;string&gt;(myColumns[0] as CxxDataColumn) in this context.
        /// </summary>
        /// <typeparam name="T">The type of the cursor you wish to create.</typeparam>
        /// <param name="column">The column to base the cursor on.</param>
        /// <returns>The created cursor. </returns>
        /// <exception cref="ArgumentNullException"> Raised if any of the parameters are null. </exception>
        /// <exception cref="ArgumentException"> Raised if <paramref name="column"/> or <paramref name="type"/> is associated with a different Elteno instance than the specified <see cref="DxpDataCursorsManager"/>  </exception>
        public ExpressionCursor<T> Create<[EltenoDataType]T>(IDataColumn column)
        {
            // Finds the concrete column behind the interface. A null result makes the method throw
            // NotSupported, whose message names the column as a hierarchy.
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.NotSupported("{0} seems to be a hierarchy which is not supported", column.Properties.Name);
            // The resolved column goes to the CxxDataColumn overload, which builds the typed
            // column expression.
            return Create<T>(column2);
        }

        public IDataRowCompatibleCursor Create(IDataColumn column)
        {
            // Same resolution as the generic overload, but the cursor's value type is taken from
            // the column's own data type.
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.NotSupported("{0} seems to be a hierarchy which is not supported", column.Properties.Name);
            return Create(column2);
        }

        public ExpressionCursor<T> Create<[EltenoDataType]T>(CxxDataColumn column)
        {
            // Builds the typed column expression and registers it through
            // Create(ExpressionCursorBuilder), which appends it to the select list.
            var builder = ExpressionCursorBuilder.Column<T>(column);
            return Create(builder);
        }

        /// <summary>
        /// The only way for a cursor to return a stream is to use this function.
        /// </summary>
        /// <param name="column">The column to base the cursor on.</param>
        /// <returns>The created cursor. BlobGetter is guaranteed to be valid on all the rows. </returns>
        /// <exception cref="ArgumentNullException"> Raised if any of the parameters are null. </exception>
        /// <exception cref="ArgumentException"> Raised if <paramref name="column"/> is associated with a different Elteno instance than the specified <see cref="DxpDataCursorsManager"/>  </exception>
        public DataRowCompatibleCursor<BlobGetter> CreateWkbBlobStreamCursor(IDataColumn column)
        {
            // The cast throws InvalidCastException if DataValueCursor.Create returns any other
            // cursor type for BlobGetter.
            DataRowCompatibleCursor<BlobGetter> cursor = (DataRowCompatibleCursor<BlobGetter>)DataValueCursor.Create(column, typeof(BlobGetter));
            cursors.Add(cursor);
            return cursor;
        }

        public ExpressionCursor<int> CreateRowIndex()
        {
            // Distinct is checked only at this moment. The row index cursor selects the internal
            // row index rather than a column.
            if (Distinct)
                throw ExceptionHelper.InvalidOperation("Cannot use RowIndex cursors with Distinct.");
            ExpressionCursor<int> cursor = new ExpressionCursor<int>(ParsedSelectItem.InternalRowIndex, ColumnOrigin.RowIndex);
            cursors.Add(cursor);
            return cursor;
        }

        public IDataRowCompatibleCursor Create(CxxDataColumn column)
        {
            // The T of ExpressionCursor<int> serves only to reach the static factory. The cursor's
            // real type comes from the column's DataType, and the result is boxed as the
            // non-generic interface.
            var cursor = ExpressionCursor<int>.CreateBoxedCursor(column.Properties.DataType, ParsedSelectItem.Column(new QualifiedName(column.Properties.Name)), ParsedSelectItem.EmptyList, column.ColumnOrigin);
            cursors.Add(cursor);
            return cursor;
        }

        public IDataRowCompatibleCursor CreateLazy(CxxDataColumn column)
        {
            // Same select item as Create(CxxDataColumn), but built as a lazy cursor and with no
            // column origin passed.
            var cursor = LazyExpressionCursor<int>.CreateBoxedCursor(column.Properties.DataType, ParsedSelectItem.Column(new QualifiedName(column.Properties.Name)));
            cursors.Add(cursor);
            return cursor;
        }

        /// <summary>
        ///   Creates a new instance of extension cursor, and adds it to the cursorbuilder.
        /// </summary>
        /// <param name="blockGetter"> The blockgetter to create the cursor on. </param>
        /// <returns> The new cursor. </returns>
        /// <exception cref="ArgumentNullException"> Raised if either of the parameters are null. </exception>
        /// <exception cref="ArgumentException"> Raised if <paramref name="blockGetter"/> is associated with a different Elteno instance than the specified <see cref="DataCursorsManager"/>. </exception>
        public IDataRowCompatibleCursor<T> Create<[EltenoDataType]T>(BlockGetter<T> blockGetter)
        {
            // An extension cursor pulls its values from the given block getter. IsValid ignores
            // it, and AddOrderBy rejects it.
            var cursor = new ExtensionCursor<T>(blockGetter);
            cursors.Add(cursor);
            return cursor;
        }

        /// <summary>
        /// A shortcut to creating string cursors on columns and hierarchies. This
        /// will create a cursor that returns the column properties (column categories if
        /// appropriate / formatted node path for hierarchies).
        /// All errors will be ignored in these cursors, i.e. if you are creating on a column
        /// and you access it on a bad row you will just get null.
        /// </summary>
        public ExpressionCursor<string> CreateFormatted(IDataColumn column)
        {
            // A regular column is formatted with formatInvalidValues set to true. Otherwise the
            // column is treated as a hierarchy and formatted as a node path.
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 != null)
                return CreateFormatted(column2, true);
            var hierarchy = DataColumn.GetImplementationHierarchy(column);
            // Brackets each level and joins the levels with "].[", so levels A and B read as
            // [A].[B]. This path leaves formatInvalidValues at false.
            var cursor = CreateFormattedNodePath(hierarchy, "[", "].[", "]");
            return cursor;
        }

        /// <summary>
        ///   Creates a Column Properties cursor representing formatted values of a column. This is useful for exporting a column
        ///   with all formatting (such as categorical columns) applied, as opposed to a regular cursor which will return the raw values.
        /// </summary>
        /// <param name="column"> The column to create a cursor on. </param>
        /// <param name="formatInvalidValues"> Defines if an attempt to format an invalid value should succeed or throw. If true, the formatting function will be tried even against invalid values; a success will cause it to return the formatted value, a failure will cause it to return an empty string. If false, no attempt to format the value will be made. Formatting error can occur when an invalid value is used in a mathematical formula (for instance parsing an incorrectly formatted string). </param>
        /// <exception cref="ArgumentNullException"> Raised if the <paramref name="column"/> is null. </exception>
        /// <exception cref="ArgumentException"> Raised if the <paramref name="column"/> is associated with a different Elteno instance than the specified <see cref="DataCursorsManager"/>. </exception>
        public ExpressionCursor<string> CreateFormatted(CxxDataColumn column, bool formatInvalidValues, bool cache = false)
        {
            // The select item holds the formatting expression, so the cursor yields formatted
            // strings rather than raw values. The cache flag is passed into that expression.
            var result = new ExpressionCursor<string>(ParsedSelectItem.FormattedCursorExpression(column, formatInvalidValues, cache), column.ColumnOrigin);
            cursors.Add(result);
            return result;
        }

        public LazyExpressionCursor<string> CreateLazyFormatted(CxxDataColumn column, bool formatInvalidValues, bool cache = false)
        {
            // Lazy form of CreateFormatted(CxxDataColumn); it carries no column origin.
            var result = new LazyExpressionCursor<string>(ParsedSelectItem.FormattedCursorExpression(column, formatInvalidValues, cache));
            cursors.Add(result);
            return result;
        }

        /// <summary>
        ///   Creates a Column Properties cursor representing the formatted node path of the node as defined by a elteno.hierarchy. This method takes additional arguments
        ///   which are applied to the hierarchy level formatting functions when returning the path of the node (on these levels default return "/" as white space,  removing the need for prefix and postfix). Note however
        ///   that it is possible to modify the formatting function on the level in the elteno.hierarchy which will override the default as defined in the optional arguments. 
        /// </summary>
        /// <param name="hierarchy"> The level to designate. </param>
        /// <param name="prefix"> String to be added before the each level. </param>
        /// <param name="concatenator"> String added between each level to be concatenated. </param>
        /// <param name="postfix"> String added at the end, after the last concatenation (only included when a valid value is returned). </param>
        /// <returns> The new cursor. </returns>
        /// <exception cref="ArgumentNullException"> Raised if the <paramref name="prefix"/>, <paramref name="concatenator"/> or <paramref name="postfix"/> are null. </exception>
        public ExpressionCursor<string> CreateFormattedNodePath(CxxDataHierarchy hierarchy, string prefix, string concatenator, string postfix, bool formatInvalidValues = false)
        {
            // Collects one origin per level and then merges them, so the cursor reports all the
            // hierarchy's levels as its origin.
            ImmutableListBuilder<ColumnOrigin> levelOrigins = new ImmutableListBuilder<ColumnOrigin>();
            for (int level = 0; level < hierarchy.LevelCount; level++)
            {
                levelOrigins.Add(hierarchy.GetLevelOrigin(level));
            }
            ExpressionCursor<string> result = new ExpressionCursor<string>(ParsedSelectItem.FormattedHierarchyCursorExpression(hierarchy, prefix, concatenator, postfix, formatInvalidValues), ColumnOrigin.Combine(levelOrigins.Build()));
            cursors.Add(result);
            return result;
        }

        /// <summary>
        /// Creates an extension cursor that is always false in validity.
        /// </summary>
        public IDataRowCompatibleCursor<T> CreateInvalid<[EltenoDataType]T>()
        {
            // Registers an extension cursor, so IsValid ignores it and AddOrderBy rejects it.
            var result = ExtensionCursor<T>.CreateInvalid();
            this.cursors.Add(result);
            return result;
        }

        /// <summary>
        /// Creates an constant cursor that is always invalid.
        /// </summary>
        public ExpressionCursor<T> CreateInvalid<[EltenoDataType]T>(DataType dataType)
        {
            // Unlike the parameterless overload, this builds an expression cursor, so it counts
            // towards IsValid and can be ordered by.
            var builder = ExpressionCursorBuilder.InvalidConstant<T>(dataType);
            return Create(builder);
        }

        public ExpressionCursor<double> CreateNumeric(CxxDataColumn column)
        {
            // Defaults to no caching.
            return CreateNumeric(column, false);
        }

        public ExpressionCursor<double> CreateNumeric(CxxDataColumn column, bool performCaching)
        {
            // Builds the numeric expression with the caching choice and registers it through
            // Create(ExpressionCursorBuilder).
            var builder = ExpressionCursorBuilder.CreateNumeric(column, performCaching);
            return Create(builder);
        }

		public IDataRowCompatibleCursor CreateCast(CxxDataColumn column, DataType resultType)
		{
            // When no conversion is needed, a plain column cursor is returned instead of a cast.
            if (column.DataType == resultType)
                return Create(column);

			// Unlike Create(CxxDataColumn), the column reference here is qualified with TableName.
			var inputColumn = ExpressionCursorBuilder.Column(column.DataType, new QualifiedName(column.Properties.Name, TableName), column.ColumnOrigin);
			// The visitor chooses the CLR type T that matches resultType and builds a Cast<T>
			// cursor. The builder passed to CastCreator is this one, so the new cursor is appended
			// to this select list.
			return resultType.Accept(new CastCreator(this,inputColumn));
		}

        /// <summary>
        /// Every typed expression cursor path ends here: build the expression, then append the
        /// cursor to the select list.
        /// </summary>
        public ExpressionCursor<T> Create<[EltenoDataType]T>(ExpressionCursorBuilder<T> builder)
        {
            var result = builder.Build();
            cursors.Add(result);
            return result;
        }


        public ExpressionCursor<double> CreateNumeric(IDataColumn column)
        {
            // A hierarchy resolves to null and makes the method throw InvalidOperation.
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.InvalidOperation("A numeric cursor cannot be created on a hierarchy.");
            return this.CreateNumeric(column2);
        }

        /// <summary>
        ///   Creates a cursor from a <see cref="ColumnExpressionParsed"/>. Use the Parsed member on ColumnExpression to convert ColumnExpression to ColumnExpressionParsed.
        /// </summary>
        public ExpressionCursor<T> Create<[EltenoDataType]T>(ColumnExpressionParsed parsed, ColumnOrigin origin)
        {
            // Uses the parsed syntax tree as it is, with the origin the caller gives.
            var result = new ExpressionCursor<T>(parsed.SyntaxTree, origin);
            cursors.Add(result);
            return result;
        }

        /// <summary>
        /// 	Creates an extension cursor that is always valid and has the specified constant value
        /// </summary>
        /// <param name="value"> The constant value to use for the cursor. </param>
        /// <returns> The new cursor. </returns>
        public IDataRowCompatibleCursor<T> CreateValidConstant<[EltenoDataType]T>(T value)
        {
            // Registers an extension cursor. The expression-based overload below is the one that
            // can be used in AddOrderBy.
            var result = ExtensionCursor<T>.CreateConstantValid(value);
            cursors.Add(result);
            return result;
        }

        /// <summary>
        /// Creates a constant cursor.
        /// </summary>
        public ExpressionCursor<T> CreateValidConstant<[EltenoDataType]T>(T value, DataType dataType)
        {
            // Builds a constant expression of the given data type and registers it like any other
            // expression cursor.
            var builder = ExpressionCursorBuilder.ValidConstant<T>(value, dataType);
            return Create(builder);
        }

        public ExpressionCursor<int> CreateValueIndex(IDataColumn column, bool beforeFiltering, bool performCaching)
        {
            // Resolves the concrete column and throws InvalidOperation for a hierarchy.
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.InvalidOperation("A value index cursor cannot be created on a hierarchy.");
            return CreateValueIndex(column2, beforeFiltering, performCaching);
        }

        public ExpressionCursor<int> CreateValueIndex(CxxDataColumn column, bool beforeFiltering, bool performCaching)
        {
            // Value index over the named column, with the caching flag carried in the select item.
            ParsedSelectItem selectItem = ParsedSelectItem.ValueIndex(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name)), performCaching);
            ImmutableListBuilder<ParsedSelectItem> nestedSelectItems = new ImmutableListBuilder<ParsedSelectItem>();
            // With beforeFiltering, the value-index expression moves into the nested select list
            // under a fresh GUID alias. The cursor's own select item then reads that alias,
            // qualified by DataRowCursor2.SubQueryName.
            if (beforeFiltering)
            {
                // A fresh GUID keeps the alias from clashing with any real column name or with
                // other value-index cursors on this builder.
                string name = Guid.NewGuid().ToString();
                TopLevelAliasReplacer replacer = new TopLevelAliasReplacer(new ParsedAlias(name));
                nestedSelectItems.Add(selectItem.Accept(replacer));
                selectItem = ParsedSelectItem.Column(new QualifiedName(name, DataRowCursor2.SubQueryName), name);
            }
            // When beforeFiltering is false, the nested list is empty and the cursor selects the
            // value index directly.
            ExpressionCursor<int> cursor = new ExpressionCursor<int>(selectItem, nestedSelectItems.Build(), column.ColumnOrigin);
            cursors.Add(cursor);
            return cursor;
        }
        #endregion

        #region Where clause

        /// <summary>
        /// Picks the cheapest condition for the set. Examples: full adds nothing; empty adds False;
        /// {7} becomes a single-row test; {3,4,5,6} gives 3 + 4 - 1 = 6 equal to Last, so it
        /// becomes the window 3..6. Only sets with gaps go further down.
        /// </summary>
        public void Where(IndexSet whereClause)
        {
            // A full set filters nothing, so no condition is added.
            if (whereClause.IsFull)
                return;
            if (whereClause.IsEmpty)
            {
                // An empty set still needs a condition, so the constant False is added to make the
                // query return no rows.
                whereBuilders.Add(WhereBuilder.Create(ParsedSelectItem.False));
                return;
            }
            else if (whereClause.Count == 1)
            {
                this.WhereRow(whereClause.First);
                return;
            }
            else if (whereClause.First + whereClause.Count - 1 == whereClause.Last)
            {
                this.WhereWindow(whereClause.First, whereClause.Last);
                return;
            }

            // Non-contiguous sets such as {2,7,9} are either written out as an inline IN list or
            // stored to be transferred as a column later. UseQueryForIndexSet makes that choice.
            if (CxxIndexSetUtilities.UseQueryForIndexSet(whereClause))
            {
                //This path was introduced due to a tremendous performance hit. We previously used
                //the WhereInSelection syntax-node in all cases. However, that seemed to cause query complexity
                //an order of magnitude slower than doing a full 'where RowIndex IN (3, 4, 5, 8)' - which was an
                //unexpected find. The below seems like it could potentially have memory issues if there are very
                //many rows. However, as we use the CxxIndexSetUtilities.UseQueryForIndexSet to determine when
                //to use this and when to use WhereInSelection we are safe.
                var itemsBuilder = new ImmutableListBuilder<ParsedSelectItem>(whereClause.Count);
                foreach (var index in whereClause)
                {
                    // Each row index becomes an integer constant, and the IN comparison tests the
                    // internal row index against all of them.
                    itemsBuilder.Add(ParsedSelectItem.Constant(index, DataType.Integer));
                }
                ParsedInComparison syntaxNode = new ParsedInComparison(ParsedSelectItem.InternalRowIndex, itemsBuilder.Build());

                whereBuilders.Add(WhereBuilder.Create(syntaxNode));
            }
            else
            {
                // The set is stored as it is and is only transferred to the session when GetWhere
                // runs on the IndexSetWhereBuilder.
                whereBuilders.Add(WhereBuilder.Create(whereClause));
            }
        }

        public void Where(ColumnExpressionParsed whereClause)
        {
            // Takes the parsed syntax tree directly; it is ANDed with the other conditions later.
            whereBuilders.Add(WhereBuilder.Create(whereClause.SyntaxTree));
        }

        public void Where(DataSelection selection, DataTable dataTable, DisposableCollection toDispose)
        {
            // Turns the data selection into a Selection for this table, then follows the Selection
            // overload.
            Where(selection.GetSelection2(dataTable), dataTable, toDispose);
        }

        public void Where(Selection selection, DataTable dataTable, DisposableCollection toDispose)
        {
            // A null selection adds no condition, so every row stays included.
            if (selection == null)
                return;
            // Parses the selection's where query against the given table. Objects created along
            // the way are handed to toDispose.
            ColumnExpressionParsed where = ColumnExpressionParsed.Create(selection.GetWhereQuery(dataTable, toDispose), dataTable);
            // Registers the table's group in both the metadata builder and the type-check context.
            // Because CreateEmpty shares these instances, builders linked to this one see the
            // registration too.
            metadata.Add(dataTable.TableGroup);
            typeCheckContext.Add(dataTable.TableGroup);
            // A view is also registered by itself. The type-check context gets it only when its
            // name is missing, while the metadata builder always receives it.
            if (dataTable is DataView)
            {
                metadata.Add(dataTable, true);
                if (!typeCheckContext.ContainsTable(dataTable.Name))
                {
                    typeCheckContext.Add(dataTable);
                }
            }

            // Both the context and the metadata get the parsed condition through
            // HorribleHackForFreeColumnsDoNotUse before the condition is stored.
            typeCheckContext.HorribleHackForFreeColumnsDoNotUse(where);
            metadata.HorribleHackForFreeColumnsDoNotUse(where);
            this.Where(where);

        }

        public void WhereFirstN(int count)
        {
            // Adds a condition that keeps only the first count rows.
            this.whereBuilders.Add(WhereBuilder.Create(ParsedSelectItem.FirstNWhere(count)));
        }

        public void WhereOrderedEnumerable(IEnumerable<int> rowIndices)
        {
            // An IndexSet takes the Where(IndexSet) path so it gets the full, empty, single-row
            // and window shortcuts.
            var set = rowIndices as IndexSet;
            if (set != null)
            {
                Where(set);
                return;
            }
            // Starting an enumeration tells whether the sequence is empty. An empty sequence
            // becomes False, so no rows match; otherwise the indices go into OrderedIndicesWhere,
            // which expects them already in order.
            whereBuilders.Add(WhereBuilder.Create(rowIndices.GetEnumerator().MoveNext() ? ParsedSelectItem.OrderedIndicesWhere(rowIndices) : ParsedSelectItem.False));
        }

        public void WherePossiblyUnorderedEnumerable(IEnumerable<int> rowIndices)
        {
            var set = rowIndices as IndexSet;
            if (set != null)
            {
                Where(set);
                return;
            }

            // Copies the indices into a list and sorts them, so {8,3,5} becomes [3,5,8] before it
            // is handed to WhereOrderedEnumerable.
            var ids = new List<int>(rowIndices);
            Sorter.Sort(ids);
            WhereOrderedEnumerable(ids);
        }

        public void WhereWindow(int minRowIndex, int maxRowIndex)
        {
            // A window of one row becomes the single-row condition. Where(IndexSet) passes First
            // and Last, so both ends of the window are included.
            if (minRowIndex == maxRowIndex)
            {
                WhereRow(minRowIndex);
                return;
            }
            whereBuilders.Add(WhereBuilder.Create(ParsedSelectItem.WindowWhere(minRowIndex, maxRowIndex)));
        }

        public void WhereRow(int rowIndex)
        {
            // Adds a condition that matches exactly one row index.
            whereBuilders.Add(WhereBuilder.Create(ParsedSelectItem.WhereRow(rowIndex)));
        }

        public void WhereColumnIs<[EltenoDataType]T>(IDataColumn column, T value)
        {
            // All the WhereColumn helpers below resolve the interface column first and throw an
            // argument exception for a hierarchy.
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.Argument("Hierarchy unsupported");

            WhereColumnIs(column2, value);
            
        }

        public void WhereColumnIs<[EltenoDataType]T>(CxxDataColumn column, T value)
        {
            // The column is qualified with TableName, and the constant is typed from the column's
            // DataType, not from T.
            Where(ParsedSelectItem.Equal(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, TableName)), ParsedSelectItem.Constant(value, column.Properties.DataType)));
        }

        public void WhereColumnGreaterOrEqual<[EltenoDataType]T>(IDataColumn column, T value)
        {
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.Argument("Hierarchy unsupported");

            WhereColumnGreaterOrEqual(column2, value);
        }

        public void WhereColumnGreaterOrEqual<[EltenoDataType]T>(CxxDataColumn column, T value)
        {
            // Same shape as WhereColumnIs, but with a greater-or-equal comparison against the
            // typed constant.
            var parsed = ParsedSelectItem.GreaterThanOrEqual(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, TableName)), ParsedSelectItem.Constant(value, column.Properties.DataType));
            Where(parsed);
        }

        public void WhereColumnGreater<[EltenoDataType]T>(IDataColumn column, T value)
        {
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.Argument("Hierarchy unsupported");

            WhereColumnGreater(column2, value);
        }

        public void WhereColumnGreater<[EltenoDataType]T>(CxxDataColumn column, T value)
        {
            // Strictly greater comparison, with the column qualified by TableName.
            var parsed = ParsedSelectItem.GreaterThan(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, TableName)), ParsedSelectItem.Constant(value, column.Properties.DataType));
            Where(parsed);
        }

        public void WhereColumnLessOrEqual<[EltenoDataType]T>(IDataColumn column, T value)
        {
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.Argument("Hierarchy unsupported");

            WhereColumnLessOrEqual(column2, value);
        }

        public void WhereColumnLessOrEqual<[EltenoDataType]T>(CxxDataColumn column, T value)
        {
            // Less-or-equal comparison, with the constant typed by the column's DataType.
            var parsed = ParsedSelectItem.LessThanOrEqual(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, TableName)), ParsedSelectItem.Constant(value, column.Properties.DataType));
            Where(parsed);
        }

        public void WhereColumnLess<[EltenoDataType]T>(IDataColumn column, T value)
        {
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.Argument("Hierarchy unsupported");

            WhereColumnLess(column2, value);
        }

        public void WhereColumnLess<[EltenoDataType]T>(CxxDataColumn column, T value)
        {
            // Strictly less comparison; it is ANDed with every other condition at query time.
            var parsed = ParsedSelectItem.LessThan(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, TableName)), ParsedSelectItem.Constant(value, column.Properties.DataType));
            Where(parsed);
        }

        public void WhereValid(IDataColumn column)
        {
            var column2 = DataColumn.GetImplementationColumn(column);
            if (column2 == null)
                throw ExceptionHelper.Argument("Hierarchy unsupported");

            WhereValid(column2);
        }

        public void WhereAllValid<[EltenoDataType]T>(params ExpressionCursor<T>[] cursors)
        {
            // The cast makes the call bind to the IEnumerable overload.
            WhereAllValid((IEnumerable<ExpressionCursor<T>>)cursors);
        }

        public void WhereAllValid<[EltenoDataType]T>(IEnumerable<ExpressionCursor<T>> cursors)
        {
            // Each cursor gets its own GUID alias, and the IsValid condition reads that alias from
            // DataRowCursor2.OuterSubQueryName. The filter therefore tests the cursor's computed
            // result, not a source column. Passing the same cursor twice throws, because the
            // result-filter map is keyed by instance.
            foreach (var cursor in cursors)
            {
                string name = Guid.NewGuid().ToString();
                WhereOnResult(cursor, ParsedSelectItem.IsValid(ParsedSelectItem.Column(new QualifiedName(name, DataRowCursor2.OuterSubQueryName))), new ParsedAlias(name));
            }
        }

        public void WhereValid(CxxDataColumn column)
        {
            // Keeps only rows where the column's value is valid, with the column qualified by
            // TableName.
            Where(ParsedSelectItem.IsValid(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, TableName))));
        }

        #endregion

        #region OrderBy clause

        public void AddOrderBy(IDataRowCompatibleCursor cursor, SortOrder sortOrder)
        {
            // Only a cursor already in the select list can be ordered by; otherwise validation
            // fails.
            Robustness.Validate(cursors.Contains(cursor), "The cursor to order by must be part of the select clause");
            // Extension cursors are rejected, because their values come from a block getter
            // outside the query.
            if (cursor.IsExtensionCursor)
                throw ExceptionHelper.Argument("An extension cursor cannot be an orderby cursor as the sort happens in C++");
            orderBy.Add(new Pair<IDataRowCompatibleCursor, SortOrder>(cursor, sortOrder));
        }

        [DoNotUseOutsideAssembly]
        internal IDataRowCursorInternals GetDataRowCursorInternals()
        {
            // Gives each non-extension cursor its position among non-extension cursors only. With
            // cursors [A, E (extension), B], A gets 0 and B gets 1, so order-by entries refer to
            // those positions.
            Dictionary<IDataRowCompatibleCursor, int> indexByCursor = new Dictionary<IDataRowCompatibleCursor, int>();
            int index = 0;
            foreach (IDataRowCompatibleCursor cursor in cursors)
            {
                if (!cursor.IsExtensionCursor)
                {
                    indexByCursor.Add(cursor, index++);
                }
            }
            List<Pair<int, SortOrder>> indexedOrderBy = new List<Pair<int, SortOrder>>();
            foreach (Pair<IDataRowCompatibleCursor, SortOrder> pair in orderBy)
            {
                // The lookup always succeeds, because AddOrderBy only accepts cursors from the
                // select list that are not extension cursors. The order of calls is kept.
                indexedOrderBy.Add(new Pair<int, SortOrder>(indexByCursor[pair.First], pair.Second));
            }
            return new DataRowCursorInternals(this.whereBuilders, indexedOrderBy, this.whereBuildersOnResult);
        }
        #endregion


        /// <summary>
        /// Frozen view of the builder's conditions and order-by entries, as consumed by
        /// DataRowCursor2.
        /// </summary>
        class DataRowCursorInternals : IDataRowCursorInternals
        {
            private readonly ImmutableDictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>> whereBuildersOnResult;
            private readonly ImmutableList<WhereBuilder> whereBuilders;

            private readonly ImmutableList<Pair<int, SortOrder>> orderBy;

            public DataRowCursorInternals(
                IList<WhereBuilder> whereBuilders,
                IList<Pair<int, SortOrder>> orderBy,
                Dictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>> whereBuildersOnResult
            )
            {
                // Wraps the builder's collections in immutable types for the cursor that reads
                // them.
                this.whereBuildersOnResult = new ImmutableDictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>>(whereBuildersOnResult);
                this.whereBuilders = new ImmutableList<WhereBuilder>(whereBuilders);
                this.orderBy = new ImmutableList<Pair<int, SortOrder>>(orderBy);
            }

            public IList<Pair<int, SortOrder>> OrderBy
            {
                get { return orderBy;}
            }

            public ImmutableDictionary<IDataRowCompatibleCursor, Pair<ParsedSelectItem, ParsedAlias>> WhereBuildersOnResult
            {
                get { return whereBuildersOnResult; }
            }

            /// <summary>
            /// Asks each where builder for its condition in the order they were added. Null
            /// conditions are skipped. Only builders that report a transferred column add that
            /// column and its origin to the output lists, so the two lists stay the same length.
            /// </summary>
            public ParsedSelectItem GetWhere(CxxSession session, CxxTableId tableId, out List<CxxColumnId> whereColumns, out List<ColumnOrigin> origins)
            {
                whereColumns = new List<CxxColumnId>();
                origins = new List<ColumnOrigin>();
                List<ParsedSelectItem> whereConditions = new List<ParsedSelectItem>(whereBuilders.Count);
                foreach (var whereBuilder in whereBuilders)
                {
                    CxxColumnId whereColumn;
                    ColumnOrigin origin;
                    ParsedSelectItem where =
                    whereBuilder.GetWhere(session, tableId, out whereColumn, out origin);
                    if (where != null)
                    {
                        whereConditions.Add(where);
                        if (whereColumn != null)
                        {
                            whereColumns.Add(whereColumn);
                            origins.Add(origin);
                        }
                    }
                }

                // With no conditions, the result is null rather than an always-true expression.
                if (whereConditions.Count == 0)
                    return null;

                if (whereConditions.Count == 1)
                    return whereConditions[0];

                // Folds from the right, so [c0, c1, c2] becomes And(c0, And(c1, c2)) while keeping
                // the order the conditions were added.
                ParsedSelectItem syntaxNode = whereConditions[whereConditions.Count - 1];
                for (int i = whereConditions.Count - 2; i >= 0; i--)
                {
                    syntaxNode = new ParsedBinaryOperator("And", whereConditions[i], syntaxNode);
                }
                return syntaxNode;
            }
        }

        /// <summary>
        /// Defers turning a stored condition into a syntax node until the session and table id are
        /// known at query time.
        /// </summary>
        abstract class WhereBuilder
        {
            public static WhereBuilder Create(IndexSet where)
            {
                return new IndexSetWhereBuilder(where);
            }

            public static WhereBuilder Create(ParsedSelectItem whereClause)
            {
                return new AstWhereBuilder(whereClause);
            }

            /// <summary>
            /// Returns the condition. A builder that had to create a column reports it and its
            /// origin through the out parameters; otherwise both are null.
            /// </summary>
            public abstract ParsedSelectItem GetWhere(CxxSession session, CxxTableId tableId, out CxxColumnId whereColumn, out ColumnOrigin origin);
            class AstWhereBuilder : WhereBuilder
            {
                private readonly ParsedSelectItem whereClause;
                public AstWhereBuilder(ParsedSelectItem whereClause)
                {
                    this.whereClause = whereClause;
                }

                /// <summary>
                /// An already parsed condition needs no session work, so it is returned as it is
                /// with no column and no origin.
                /// </summary>
                public override ParsedSelectItem GetWhere(CxxSession session, CxxTableId tableId, out CxxColumnId whereColumn, out ColumnOrigin origin)
                {
                    whereColumn = null;
                    origin = null;
                    return whereClause;
                }
            }

            class IndexSetWhereBuilder : WhereBuilder
            {
                readonly IndexSet indexSet;

                public IndexSetWhereBuilder(IndexSet indexSet)
                {
                    this.indexSet = indexSet;
                }

                [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "It is correct to propagate through the SqlTranslator even though it may be questioned the actual casting work needed")]
                public override ParsedSelectItem GetWhere(CxxSession session, CxxTableId tableId, out CxxColumnId whereColumn, out ColumnOrigin origin)
                {
                    //This is the most safe way of transfering the index set. Getting the lowlevelrepresentation might be very slow, the memory crunching option is definitely faster hence this was removed.
                    whereColumn = CxxDataTransfer.TransferIndexSet(tableId, indexSet, session);
                    // The condition is just a reference to the transferred column by its low-level
                    // name. The origin is marked IndexSet so the caller can tell this column apart
                    // from real table columns.
                    QualifiedName processedColumn = new QualifiedName(whereColumn.LowLevelRepresentation);
                    origin = ColumnOrigin.IndexSet;
                    return ParsedSelectItem.Column(processedColumn);
                }
            }
        }


        /// <summary>
        /// Maps a target DataType to its matching CLR type T, so CreateCast can build a strongly
        /// typed cast cursor.
        /// </summary>
        private class CastCreator : DataTypeVisitorAdapter<IDataRowCompatibleCursor>
		{
			readonly DataRowCursorBuilder cursorbuilder;
			readonly ExpressionCursorBuilder inputColumn;

			public CastCreator(DataRowCursorBuilder cursorbuilder, ExpressionCursorBuilder inputColumn)
			{
				this.cursorbuilder = cursorbuilder;
				this.inputColumn = inputColumn;
			}

			protected override IDataRowCompatibleCursor Visit<T>(DataType dataType)
			{
				var builder = ExpressionCursorBuilder.Cast<T>(inputColumn, dataType);
				// Registers the cast through the outer builder, so the cursor joins that builder's
				// select list.
				return cursorbuilder.Create(builder);
			}
		}

        private static MetadataBuilder CreateMetadataBuilder(CxxCreateViewResult view, ResultProperties resultProperties, IDataPropertyRegistry  propertyRegistry, CxxSession session, GlobalMethodRegistry methodRegistry)
        {
            // Creates a metadata builder with one table entry, keyed by the view name and
            // describing the view's result properties.
            MetadataBuilder builder = new Hub.MetadataBuilder(propertyRegistry);
            builder.Add(view.ViewName, new TableMetadata(propertyRegistry, resultProperties, session, methodRegistry, view));
            return builder;
        }

        public void Where(ParsedSelectItem parsed)
        {
            // The common sink for the comparison and validity helpers: every parsed condition is
            // stored as an AST where builder.
            whereBuilders.Add(WhereBuilder.Create(parsed));
        }

        void WhereOnResult<[EltenoDataType]T>(ExpressionCursor<T> cursor, ParsedSelectItem parsed, ParsedAlias alias)
        {
            // Dictionary.Add throws if this cursor instance already has a result filter.
            whereBuildersOnResult.Add(cursor, new Pair<ParsedSelectItem, ParsedAlias>(parsed, alias));
        }
    }
}
