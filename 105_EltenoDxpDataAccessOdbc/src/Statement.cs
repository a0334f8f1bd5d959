using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
    /// <summary>
    /// Wrapper around SQL statement
    /// </summary>
    internal sealed class Statement : IDisposable
    {
        /// <summary>
        /// Provides information about a new result set
        /// </summary>
        internal sealed class ResultSetDescriptor : IEnumerable<ColumnDescriptor>, IDisposable
        {
            /// <summary>
            /// The statement is owned here; it is freed when this descriptor is disposed, and the
            /// attribute collections read it lazily, so it must stay open while descriptors are in
            /// use.
            /// </summary>
            private readonly Statement statement;
            private readonly IReadOnlyList<ColumnDescriptor> descriptors;

            /// <summary>
            /// Instances are made only through Create, which executes the query before any column
            /// is described.
            /// </summary>
            private ResultSetDescriptor(Statement statement, IReadOnlyList<ColumnDescriptor> descriptors)
            {
                this.statement = statement;
                this.descriptors = descriptors;
            }

            /// <summary>
            /// Gets a <see cref="ColumnDescriptor"/> for the given 0-based index
            /// </summary>
            public ColumnDescriptor this[int index] => this.descriptors[index];

            /// <summary>
            /// Constructs a new <see cref="ResultSetDescriptor"/> with references to column descriptors
            /// in the provided query using the provided connection
            /// </summary>
            public static ResultSetDescriptor Create(Connection connection, string query)
            {
                // The new statement is not disposed here; ownership passes to the returned
                // descriptor, and if GetColumnDescriptors throws, the statement is left for its
                // finalizer.
                Statement statement = connection.NewStatement();
                IReadOnlyList<ColumnDescriptor> cds = statement.GetColumnDescriptors(query);
                return new ResultSetDescriptor(statement, cds);
            }

            /// <summary>
            /// Disposes the underlying statement and resources
            /// </summary>
            public void Dispose()
            {
                this.statement.Dispose();
            }

            #region IEnumerable<ColumnDescriptor> Members

            /// <summary>
            /// Create an enumerator
            /// </summary>
            public IEnumerator<ColumnDescriptor> GetEnumerator()
            {
                // Select(x => x) keeps callers from casting the enumerator back to the underlying
                // list.
                return this.descriptors.Select(x => x).GetEnumerator();
            }

            #endregion IEnumerable<ColumnDescriptor> Members

            #region IEnumerable Members

            /// <summary>
            /// Create an enumerator
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            #endregion IEnumerable Members
        }

        /// <summary>
        /// Holds per-column attribute lookups. Values are fetched from the driver on first access
        /// and cached, so nothing is read at construction time.
        /// </summary>
        internal sealed class ColumnDescriptor
        {
            internal enum Type
            {
                Unknown,
                String,
                Numeric
            }

            public ColumnDescriptor(Statement statement, short columnIndex)
            {
                this.StringAttributes = new StringAttributeCollection(statement, columnIndex);
                this.NumericAttributes = new NumericAttributeCollection(statement, columnIndex);
            }

            internal StringAttributeCollection StringAttributes { get; }
            internal NumericAttributeCollection NumericAttributes { get; }

            /// <summary>
            /// Decides which attribute collection may serve a descriptor, so a numeric attribute
            /// can never be read through the string buffer path or the reverse.
            /// </summary>
            internal static Type DescriptorType(SqlDesc descriptor)
            {
                switch (descriptor)
                {
                    case SqlDesc.ConciseType:
                    case SqlDesc.DisplaySize:
                    case SqlDesc.Unsigned:
                    case SqlDesc.FixedPrecScale:
                    case SqlDesc.Updatable:
                    case SqlDesc.AutoUniqueValue:
                    case SqlDesc.CaseSensitive:
                    case SqlDesc.Searchable:
                    case SqlDesc.ArraySize:
                    case SqlDesc.NumPrecRadix:
                    case SqlDesc.Count:
                    case SqlDesc.Type:
                    case SqlDesc.Length:
                    case SqlDesc.Precision:
                    case SqlDesc.Scale:
                    case SqlDesc.Nullable:
                    case SqlDesc.Unnamed:
                    case SqlDesc.OctetLength:
                        return Type.Numeric;
                    case SqlDesc.TypeName:
                    case SqlDesc.TableName:
                    case SqlDesc.SchemaName:
                    case SqlDesc.CatalogName:
                    case SqlDesc.Label:
                    case SqlDesc.BaseColumnName:
                    case SqlDesc.BaseTableName:
                    case SqlDesc.LiteralPrefix:
                    case SqlDesc.LiteralSuffix:
                    case SqlDesc.LocalTypeName:
                    case SqlDesc.Name:
                        return Type.String;
                    // Pointer and descriptor-only fields cannot be read through the column
                    // attribute call, so asking for them fails straight away rather than returning
                    // a meaningless value.
                    case SqlDesc.ArrayStatusPtr:
                    case SqlDesc.BindOffsetPtr:
                    case SqlDesc.BindType:
                    case SqlDesc.DatetimeIntervalPrecision:
                    case SqlDesc.MaximumScale:
                    case SqlDesc.MinimumScale:
                    case SqlDesc.ParameterType:
                    case SqlDesc.RowsProcessedPtr:
                    case SqlDesc.Rowver:
                    case SqlDesc.OctetLengthPtr:
                    case SqlDesc.DatetimeIntervalCode:
                    case SqlDesc.IndicatorPtr:
                    case SqlDesc.DataPtr:
                    case SqlDesc.AllocType:
                        throw new ArgumentOutOfRangeException(descriptor.ToString(), "Not supported");
                    // Values not listed above map to Unknown, which both collections then reject
                    // with an exception.
                    default:
                        return Type.Unknown;
                }
            }
        }

        internal sealed class NumericAttributeCollection
        {
            private readonly Statement statement;
            private readonly short columnIndex;
            /// <summary>
            /// Each attribute is cached as a Lazy rather than a value. The lock only covers the
            /// dictionary, and the driver call runs outside it, once per attribute.
            /// </summary>
            private readonly Dictionary<SqlDesc, Lazy<int>> numericAttributeCache = new Dictionary<SqlDesc, Lazy<int>>();

            public NumericAttributeCollection(Statement statement, short columnIndex)
            {
                this.statement = statement;
                this.columnIndex = columnIndex;
            }

            public int this[SqlDesc attribute]
            {
                get
                {
                    ColumnDescriptor.Type type = ColumnDescriptor.DescriptorType(attribute);
                    if (type != ColumnDescriptor.Type.Numeric)
                    {
                        // The type is checked before the cache so that an unsupported attribute
                        // never leaves an entry behind.
                        throw new ArgumentOutOfRangeException(@"The attribute " + attribute.ToString() + @" was assumed to have type " + ColumnDescriptor.Type.Numeric + @", but the actual type is " + type.ToString());
                    }

                    Lazy<int> attributeValue;
                    lock (this.numericAttributeCache)
                    {
                        if (!this.numericAttributeCache.TryGetValue(attribute, out attributeValue))
                        {
                            attributeValue = this.InitLazy(attribute);
                            this.numericAttributeCache[attribute] = attributeValue;
                        }
                    }

                    // A failing driver call is cached by Lazy in ExecutionAndPublication mode, so
                    // later reads of the same attribute rethrow the same exception instead of
                    // trying again.
                    return attributeValue.Value;
                }
            }

            private Lazy<int> InitLazy(SqlDesc attribute)
            {
                return new Lazy<int>(() => this.statement.GetNumericAttribute(attribute, this.columnIndex), LazyThreadSafetyMode.ExecutionAndPublication);
            }
        }

        internal sealed class StringAttributeCollection
        {
            private readonly Statement statement;
            private readonly short columnIndex;
            /// <summary>
            /// Same caching scheme as NumericAttributeCollection: a per-attribute Lazy, with the
            /// driver call made outside the dictionary lock.
            /// </summary>
            private readonly Dictionary<SqlDesc, Lazy<string>> stringAttributeCache = new Dictionary<SqlDesc, Lazy<string>>();

            public StringAttributeCollection(Statement statement, short columnIndex)
            {
                this.statement = statement;
                this.columnIndex = columnIndex;
            }

            public string this[SqlDesc attribute]
            {
                get
                {
                    ColumnDescriptor.Type type = ColumnDescriptor.DescriptorType(attribute);
                    if (type != ColumnDescriptor.Type.String)
                    {
                        throw new ArgumentOutOfRangeException(@"The attribute " + attribute.ToString() + @" was expected to have type " + ColumnDescriptor.Type.String.ToString() + @", but the actual type is " + type);
                    }

                    Lazy<string> attrValue;
                    lock (this.stringAttributeCache)
                    {
                        if (!this.stringAttributeCache.TryGetValue(attribute, out attrValue))
                        {
                            attrValue = this.InitLazy(attribute);
                            this.stringAttributeCache[attribute] = attrValue;
                        }
                    }
                    return attrValue.Value;
                }
            }

            private Lazy<string> InitLazy(SqlDesc attribute)
            {
                return new Lazy<string>(() => this.statement.GetStringAttribute(attribute, this.columnIndex), LazyThreadSafetyMode.ExecutionAndPublication);
            }
        }

        /// <summary>
        /// Reads statement attributes that may be unsupported; failures become Undefined rather
        /// than exceptions.
        /// </summary>
        internal sealed class AttributeCollection
        {
            private readonly Handle stmtHandle;
            private readonly IOdbcDriverManager driverManager;

            internal AttributeCollection(Handle stmtHandle, IOdbcDriverManager driverManager)
            {
                this.stmtHandle = stmtHandle;
                this.driverManager = driverManager;
            }

            /// <summary>
            /// If the driver cannot report the bookmark attribute, this falls back to Off, so
            /// column indexing starts at 1.
            /// </summary>
            internal BookmarkUsage UseBookmarks =>
                this.GetULen(StatementAttribute.UseBookmarks)
                    .Exec(l => (BookmarkUsage) l)
                    .ValueOrDefault(BookmarkUsage.Off);

            private Optional<long> GetULen(StatementAttribute attr)
            {
                try
                {
                    long value;
                    ExceptionHelper.ThrowIfError(
                        this.driverManager.GetStmtULenAttr(this.stmtHandle, attr, out value),
                        this.driverManager,
                        HandleType.Statement,
                        this.stmtHandle);
                    return value;
                }
                catch (OdbcException)
                {
                    return Optional<long>.Undefined;
                }
            }
        }

        // https://docs.microsoft.com/en-us/sql/odbc/reference/appendixes/column-attributes
        // 
        // [From the docs]
        //
        // An ODBC 2.x driver can return up to 255 characters in the character buffer in either the ANSI or Unicode
        // namespace, for a maximum buffer length of 256 bytes for ANSI drivers and 512 bytes for Unicode drivers.
        // However, drivers that use the Unicode ANSI mapping layer can require up to 1,024 bytes for their buffers.
        //
        // An ODBC 3.x driver can return up to 255 characters in the character buffer in either the ANSI or Unicode
        // namespace, for a maximum buffer length of 508 bytes. We recommend that a 2,048 byte buffer be allocated
        // for all column attribute values.
        private const int ColumnStringAttributeDefaultAllocationSize = 1024;

        // https://docs.microsoft.com/en-us/sql/odbc/reference/syntax/sqlcolattribute-function
        // [From the docs]
        //
        // a 2,048-byte buffer in the ANSI namespace is large enough to contain all of the possible information for the column
        private const int MinimumColumnSize = 1024;

        private readonly Handle handle;
        private readonly IOdbcDriverManager driverManager;
        private readonly IInfoProvider infoProvider;
        /// <summary>
        /// Guards against a double free when Dispose runs explicitly and then again from the
        /// finalizer.
        /// </summary>
        private bool disposed;

        // The statement handle is created by the connection
        internal Statement(Handle handle, IOdbcDriverManager driverManager, IInfoProvider infoProvider)
        {
            this.handle = handle;
            this.driverManager = driverManager;
            this.infoProvider = infoProvider;
            this.Attributes = new AttributeCollection(this.handle, this.driverManager);
        }

        /// <summary>
        /// Make sure that we do free the resources, even if the user forgets to call Dispose.
        /// </summary>
        ~Statement()
        {
            // Frees the native statement handle if the owner never disposed it.
            this.Dispose();
        }

        internal AttributeCollection Attributes { get; }

        internal Handle Handle => this.handle;

        /// <summary>
        /// Free the underlying resources of this statement.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            // The handle is freed before the flag is set, so an exception here leaves the
            // statement marked as not disposed and a later Dispose tries again.
            this.driverManager.SqlFreeHandle(HandleType.Statement, this.handle);
            this.disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns diagnostic messages for the specified handle.
        /// </summary>
        /// <param name="driverManager">Low level driver access</param>
        /// <param name="statementHandle">an ODBC statement handle</param>
        /// <returns>String containing formatted list of diagnostic messages.</returns>
        internal static string Diagnostic(IOdbcDriverManager driverManager, Handle statementHandle)
        {
            // Only the first diagnostic record is read.
            int recordNumber = 1; // Index to first diagnostic record

            // We know by experience that any database will return a string of at most 5 characters for this
            const int SQLStateLength = 5;

            StringBuilder sqlStateBuilder = new StringBuilder(SQLStateLength);

            // Our hardcoded default for now. Must be at least big enough to hold the diagnostic with the
            // largest value for TextLength.
            // The header or some of the examples of SQLGetDiagRec suggest that 255 is the max size of the
            // message?
            const int MessageBufferLength = 1024;

            var messageBuilder = new StringBuilder(MessageBufferLength);

            IntPtr nativeErrorPtr = IntPtr.Zero; // Dummy argument for call to SQLGetDiagRec

            var textLengthPtr = IntPtr.Zero; // Dummy argument for call to SQLGetDiagRec

            driverManager.GetDiagnosticRecord(
                HandleType.Statement,
                statementHandle,
                recordNumber,
                sqlStateBuilder,
                ref nativeErrorPtr,
                messageBuilder,
                ref textLengthPtr);

            // Returns only the five-character SQLSTATE; the message text written into
            // messageBuilder is discarded.
            return sqlStateBuilder.ToString();
        }

        /// <summary>
        /// Returns the result set as a <see cref="DataTable"/>.
        /// </summary>
        internal DataTable Result()
        {
            // Column 0 is always present: it is either the bookmark column or an empty
            // placeholder. A DataTable column is therefore added for it too.
            ColDesc[] columns = this.DescribeColumns();

            var table = new DataTable();
            foreach (ColDesc col in columns)
            {
                table.Columns.Add(col.Name);
            }

            RowConsumer rowConsumer = RowConsumer.TableBuilder(this.driverManager, columns);
            // The loop keeps fetching while the result is Success or SuccessWithInfo; NoData ends
            // it normally.
            ReturnCode res = this.driverManager.Fetch(this.handle);
            while (res == ReturnCode.SuccessWithInfo || res == ReturnCode.Success)
            {
                DataRow row = table.NewRow();
                rowConsumer.ReadRow(row, this.handle);
                table.Rows.Add(row);
                res = this.driverManager.Fetch(this.handle);
            }

            // Any other return code stops reading, and an error is raised with its diagnostic.
            if (res != ReturnCode.NoData)
            {
                ExceptionHelper.ThrowIfError(res, this.driverManager, HandleType.Statement, this.handle);
            }

            return table;
        }

        /// <summary>
        /// Consumes all rows in the active result set using the provided consumer.
        /// </summary>
        /// <param name="consumer">Result consumer</param>
        internal void ConsumeResultSet(IResultConsumer consumer)
        {
            ColDesc[] columns = this.DescribeColumns();
            // The consumer gets the live handle and reads the current row itself on each ReadRow,
            // so it must not keep the handle after this call.
            consumer.Initialize(this.driverManager, this.Handle, columns);

            ReturnCode res = this.driverManager.Fetch(this.handle);
            while (res == ReturnCode.SuccessWithInfo || res == ReturnCode.Success)
            {
                consumer.ReadRow();
                res = this.driverManager.Fetch(this.handle);
            }

            // Same rule as Result: an error ending is raised with its diagnostic.
            if (res != ReturnCode.NoData)
            {
                ExceptionHelper.ThrowIfError(res, this.driverManager, HandleType.Statement, this.handle);
            }
        }

        /// <summary>
        /// Executes the query on this handle, so its result set stays open for a later fetch.
        /// </summary>
        internal ColDesc[] GetSchema(string query)
        {
            ExceptionHelper.ThrowIfError(
                this.driverManager.ExecDirect(this.handle, query),
                this.driverManager,
                HandleType.Statement,
                this.handle);
            return this.DescribeColumns();
        }

        /// <summary>
        /// Returns a list of <see cref="ColumnDescriptor"/> for the provided query using the
        /// handle in this <see cref="Statement"/>.
        /// </summary>
        /// <param name="query">Sql query</param>
        /// <returns>List of Columndescriptors</returns>
        private IReadOnlyList<ColumnDescriptor> GetColumnDescriptors(string query)
        {
            ExceptionHelper.ThrowIfError(
                this.driverManager.ExecDirect(this.handle, query),
                this.driverManager,
                HandleType.Statement,
                this.handle);

            int numReturnedCols = 0;
            this.driverManager.NumResultCols(this.handle, ref numReturnedCols);
            bool useBookmarks = this.Attributes.UseBookmarks != BookmarkUsage.Off;

            // We add 1 for the bookmarks special column, which stays empty when bookmarks are disabled
            int numColumns = numReturnedCols + 1;

            var descriptors = new ColumnDescriptor[numColumns];

            if (!useBookmarks)
            {
                descriptors[0] = null;
            }

            // When bookmarks are off, index 0 stays null, so callers enumerating the descriptors
            // must skip or tolerate null.
            for (int columnIdx = !useBookmarks ? 1 : 0; columnIdx < numColumns; columnIdx++)
            {
                descriptors[columnIdx] = new ColumnDescriptor(this, (short)columnIdx);
            }

            return descriptors;
        }

        /// <summary>
        /// Retuns a list of <see cref="ColDesc"/> describing the active result set of the statement
        /// </summary>
        /// <returns>A list of <see cref="ColDesc"/> for the active result set</returns>
        private ColDesc[] DescribeColumns()
        {
            int numReturnedCols = 0;
            this.driverManager.NumResultCols(this.handle, ref numReturnedCols);
            List<ColDesc> colInfos = new List<ColDesc>();

            // The buffer is sized to the larger of the driver's reported maximum name length and
            // 1024; a missing value counts as 0, so 1024 is used.
            StringBuilder nameBuffer = new StringBuilder(
                Math.Max(
                    this.infoProvider.GetInfoInt(InfoType.SQL_MAX_COLUMN_NAME_LEN).ValueOrDefault(0),
                    MinimumColumnSize));
            short nameLen = 0; // Used only to discard value, length of nameBuffer is 'nameBuffer.Capacity'
            // A single builder is reused, and its ref fields are overwritten by each DescribeCol
            // call; Build is expected to take a snapshot.
            ColDesc.Builder colBuilder = new ColDesc.Builder();
            bool useBookmarks = this.Attributes.UseBookmarks != BookmarkUsage.Off;

            if (!useBookmarks)
            {
                // The placeholder for column 0 is built before any DescribeCol call, so it carries
                // the builder's initial values.
                colInfos.Add(colBuilder.Build());
            }

            // The loop uses <= because ODBC columns are numbered from 1 up to and including
            // numReturnedCols.
            for (int col = !useBookmarks ? 1 : 0; col <= numReturnedCols; col++)
            {
                // The buffer is cleared so that a shorter name cannot keep leftover characters
                // from the previous column.
                nameBuffer.Clear();

                ExceptionHelper.ThrowIfError(
                    this.driverManager.DescribeCol(
                        this.handle,
                        (short)col,
                        nameBuffer,
                        (short)nameBuffer.Capacity,
                        ref nameLen,
                        ref colBuilder.OdbcType,
                        ref colBuilder.ColSize,
                        ref colBuilder.DecimalDigits,
                        ref colBuilder.Nullable),
                    this.driverManager,
                    HandleType.Statement,
                    this.handle);

                colBuilder.Name = nameBuffer.ToString();
                colInfos.Add(colBuilder.Build());
            }

            return colInfos.ToArray();
        }

        private int GetNumericAttribute(SqlDesc attribute, short columnIndex)
        {
            short nameLen = 0;
            IntPtr val = IntPtr.Zero;

            ExceptionHelper.ThrowIfError(
                this.driverManager.SqlColAttribute(this.Handle, columnIndex, (short)attribute, null, 0, ref nameLen, ref val),
                this.driverManager,
                HandleType.Statement,
                this.Handle);

            // ToInt32 throws OverflowException on a 64-bit process when the driver returns a value
            // outside the int range.
            return val.ToInt32();
        }

        private string GetStringAttribute(SqlDesc attribute, short columnNumber)
        {
            // The 1024-character buffer covers the 255-character attribute limit described above,
            // including the mapping layer case.
            StringBuilder buf = new StringBuilder(ColumnStringAttributeDefaultAllocationSize);
            short strLen = 0;
            IntPtr num = IntPtr.Zero;

            ExceptionHelper.ThrowIfError(
                this.driverManager.SqlColAttribute(
                    this.Handle,
                    columnNumber,
                    (short)attribute,
                    buf,
                    (short)buf.Capacity,
                    ref strLen,
                    ref num),
                this.driverManager,
                HandleType.Statement,
                this.Handle);

            return buf.ToString();
        }
    }
}
