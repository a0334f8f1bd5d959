/*
 * Shared base for integer date part functions whose first argument is a date or time column.
 * Subclasses may declare more arguments. It places an optional formatter and comparer on the
 * output properties and builds one query key per input type. It also provides a managed column
 * computation. A Time column gives a constant null column. Otherwise the rows with valid values
 * are read through a cursor and passed to the function from CreateCoreComputer, and the rows that
 * were skipped are filled with invalid items so output rows line up with input rows.
 */
using System;
using System.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Base class for DatePart* methods.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class DatePartBase : NcfeMethodBase
	{
		/// <summary>
		/// This is the first argument's data type and is used only to build QueryOperatorName.
		/// </summary>
		private readonly DataType inputType;

		/// <summary>
		/// Constructs a new instance of <see cref="DatePartBase"/>.
		/// </summary>
		protected DatePartBase(string name, DataType inputType, IDataFormatter outputFormatter, IComparer outputComparer)
			: this(name, inputType, outputFormatter, outputComparer, CalculationType.Columns(new [] {inputType}))
		{
		}

		/// <summary>
		/// Constructs a new instance of <see cref="DatePartBase"/>.
		/// </summary>
		protected DatePartBase(string name, DataType inputType, IDataFormatter outputFormatter,
			IComparer outputComparer, ImmutableList<CalculationType> argumentTypes)
			: base(name, DataType.Integer, CreateMandatoryOutputProperties(outputFormatter, outputComparer), argumentTypes)
		{
			this.inputType = inputType;
		}

		/// <inheritdoc />
		public override bool RowBased { get { return true; } }

		/// <inheritdoc />
		public string Section
		{
			get
			{
				return Sections.DateAndTimeFunctions;
			}
		}

		internal override string QueryOperatorName
		{
			// The key is the method name, $ and the input type string, so each registered input
			// type gets its own operator.
			get { return Name + "$" + inputType?.ToString(); }
		}

		/// <summary>
		/// Returns a core computation function over <see cref="DateTime"/>.
		/// </summary>
		virtual protected Func<DateTime, int> CreateCoreComputer()
		{
			// This is the default for subclasses that give no managed function. CalculateColumn
			// calls it for any non-Time input, and the call then throws.
			throw new InvalidOperationException("Should be run in C++");
		}

		/// <inheritdoc />
		public override CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
		{
			// Only the first argument is read here. Extra declared arguments, such as the fiscal
			// functions' integer, play no part in this computation.
			var timeCol = arguments[0];
			var type = timeCol.Properties.DataType;
			var rows = timeCol.RowValues.Count;
			// A Time column returns a constant null Integer column with the same row count,
			// without reading any data.
			if (type == DataType.Time)
				return ColumnFactory.CreateConstantNullColumn(context.Session, context.MethodRegistry, DataType.Integer, rows);

			var ecc = new QualifiedTypeCheckContext(context.MethodRegistry, context.PropertyRegistry, context.Session);
			// A new GUID gives the column a table name that does not collide with other names in
			// the type-check context.
			var tableName = Guid.NewGuid().ToString();
			ecc.AddColumnAsTable(tableName, timeCol);

			var tableMetadata = new TableMetadata(context.PropertyRegistry, new[] {timeCol});
			var metaData = new MetadataBuilder(context.PropertyRegistry);
			metaData.Add(tableName, tableMetadata);

			var dataRowCursorBuilder = new DataRowCursorBuilder(ecc, tableName, metaData);
			var timeCursor = dataRowCursorBuilder.Create<DateTime>(timeCol);
			// The cursor visits only rows with valid values, so invalid rows are skipped and must
			// be padded back in below.
			dataRowCursorBuilder.WhereValid(timeCol);

			// The bin is passed to the column builder and is disposed when this block exits, after
			// Build has produced the result.
			using (var bin = new DisposableCollection())
			{
				var resultColumnBuilder = new ColumnBuilder<int>(context.Session, context.MethodRegistry, new UnboundPropertyContainer(), Guid.NewGuid().ToString(), DataType.Integer,
					timeCol.ColumnOrigin, bin);

				// The function is created before any row is read, so a subclass without an
				// override throws at this point.
				var method = CreateCoreComputer();
				var rowIndexCursor = dataRowCursorBuilder.CreateRowIndex();
				// i holds the index of the last row written. Starting it at -1 means a first valid
				// row at index 0 leaves no gap.
				int i = -1;
				using (var rowCursor = dataRowCursorBuilder.Build())
				{
					while (rowCursor.MoveNext())
					{
						var index = rowIndexCursor.CurrentValue;
						// For example, after row 2 the next valid row is 5, so n is 3. Rows 3 and
						// 4 get invalid items, then row 5 gets its computed value.
						int n = index - i;
						if (n > 1)
						{
							for (int j = 1; j < n; j++)
							{
								resultColumnBuilder.AddInvalidItem();
							}
						}
						i = index;
						resultColumnBuilder.AddItem(method.Invoke(timeCursor.CurrentValue));
					}
				}
				// This pads the trailing rows. With 10 rows and the last valid row at 7, rows 8
				// and 9 become invalid. If no row is valid, i stays -1 and every row is invalid.
				for (i = i + 1; i < rows; i++)
				{
					resultColumnBuilder.AddInvalidItem();
				}
				return resultColumnBuilder.Build();
			}
		}

		private static IDataPropertiesAccessor CreateMandatoryOutputProperties(IDataFormatter formatter, IComparer comparer)
		{
			// Only a non-null comparer or formatter is stored, under the keys Comparer and
			// Formatter. When both are null, neither property is set.
			var result = new UnboundPropertyContainer();
			if (comparer != null)
				result.SetProperty("Comparer", comparer);
			if (formatter != null)
				result.SetProperty("Formatter", formatter);
			return result;
		}
	}
}
