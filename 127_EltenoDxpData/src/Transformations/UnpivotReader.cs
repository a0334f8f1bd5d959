/*
 * Unpivots a table by turning each input row into one output row per value column. Identity
 * columns are copied through, a category column gets the value column's name converted to the
 * category type, and a result column gets that column's value cast to the result type. The
 * constructor resolves the column signatures and reports missing ones as a load error. It then
 * builds one row cursor holding the casts and identity cursors. MoveNextCore steps through the
 * value columns of the current input row, using valueColumnIndex as the state it shares with
 * ResetCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataProperties;
using log4net;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// A <see cref="DataRowReader"/> that unpivots a table.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class UnpivotReader : DataRowReader
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (UnpivotReader));

		private readonly System.Collections.ObjectModel.Collection<CxxDataColumn> valueColumns;
		/// <summary>
		/// When true, a value that is not valid in the current row produces no output row.
		/// </summary>
		private readonly bool removeNullValue;
		/// <summary>
		/// Position of the next value column to emit for the current input row. A value equal to
		/// valueColumns.Count means the row is used up and the next read must advance the row
		/// cursor.
		/// </summary>
		private int valueColumnIndex;
		private readonly DataRowCursor2 rowCursor;
		/// <summary>
		/// Set only when the caller hands over ownership, so Dispose releases the input only in
		/// that case.
		/// </summary>
		private readonly CxxViewResult ownedInput;
		/// <summary>
		/// The result and category values are not read from the input directly; these setters write
		/// them into mutable cursors that back the last two output columns.
		/// </summary>
		private readonly UnpivotSetter setter;
		private readonly NameSetter nameSetter;
		private readonly Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<DataRowReaderColumn> resultColumns;

		public UnpivotReader(
			CxxSession session,
			IDataPropertyRegistry propertyRegistry,
			GlobalMethodRegistry globalMethodRegistry,
			IList<DataColumnSignature> identityColumnSigs,
			IList<DataColumnSignature> valueColumnSigs,
			CxxViewResult input,
			string categoryName,
			DataType categoryType,
			string resultName, DataType resultType, bool removeNullValue, PartialDataLoadReport loadReport, bool ownsInput,
			List<ImmutableDataColumnProperties> inputColumnProperties
			) : base(loadReport)
		{
			if (ownsInput)
			{
				ownedInput = input;
			}

			this.removeNullValue = removeNullValue;

			var identityColumns = new List<CxxDataColumn>();
			var missingColumnSigs = new List<DataColumnSignature>();
			// Passed by ref through both lookup loops, so whatever TryGetColumn stores there on
			// the first lookup is reused for later ones.
			var cachedLookupDictionary = default(Dictionary<DataColumnSignature, int>);
			var resultSourceColumnDataProperties = new List<ImmutableDataColumnProperties>();

			int index = 0;
			foreach (var identityColumnSig in identityColumnSigs)
			{
				int inputColumnIndex;
				// The index found here is used both in input.Columns and in inputColumnProperties,
				// so these two must line up position by position.
				if (DataRowReaderColumnCollection.TryGetColumn(identityColumnSig, DataColumnSignature.MatchBehavior.Default,
					ref cachedLookupDictionary, () => inputColumnProperties.Select(x=>new DataColumnSignature(new DataColumnProperties(x, isReadonly: true))), out inputColumnIndex))
				{
					identityColumns.Add(input.Columns[inputColumnIndex]);
					// Kept parallel to identityColumns; the later loop reads it through the
					// counter k.
					resultSourceColumnDataProperties.Add(inputColumnProperties[inputColumnIndex]);
				}
				else
				{
					missingColumnSigs.Add(identityColumnSig);
				}

				index++;
				// Checks for cancellation once every 100 columns; with 250 identity columns, the
				// check runs after the 100th and the 200th.
				if (index%100 == 0)
				{
					ProgressService.CurrentProgress.CheckCancel();
				}
			}

			valueColumns = new System.Collections.ObjectModel.Collection<CxxDataColumn>();

			var rowCursorBuilder = new DataRowCursorBuilder(input, propertyRegistry, globalMethodRegistry, session);
			// The counter restarts so that the value columns get their own cancellation checks.
			index = 0;
			foreach (var valueColumnSig in valueColumnSigs)
			{
				int inputColumnIndex;
				if (DataRowReaderColumnCollection.TryGetColumn(valueColumnSig, DataColumnSignature.MatchBehavior.Default,
					ref cachedLookupDictionary, () => inputColumnProperties.Select(x => new DataColumnSignature(new DataColumnProperties(x, isReadonly: true))), out inputColumnIndex))
				{
					var valueColumn = input.Columns[inputColumnIndex];
					valueColumns.Add(valueColumn);
					// Only found columns get a cast, so valueColumns and the cast cursors stay in
					// step. MoveNextCore indexes rowCursor.Cursors by value-column position, which
					// relies on these casts being created before the identity cursors.
					rowCursorBuilder.CreateCast(valueColumn, resultType);
				}
				else
				{
					missingColumnSigs.Add(valueColumnSig);
				}

				index++;
				if (index%100 == 0)
				{
					ProgressService.CurrentProgress.CheckCancel();
				}
			}

			var categoryCursor = DataValueCursor.CreateMutableCursor(categoryType);
			var resultCursor = DataValueCursor.CreateMutableCursor(resultType);
			this.nameSetter = NameSetter.Create(categoryCursor, categoryType);
			this.setter = UnpivotSetter.Create(resultCursor);
			// Starting at Count makes the first MoveNextCore advance the row cursor before it
			// emits anything.
			this.valueColumnIndex = valueColumns.Count;

			// Missing columns count as a load error, but construction continues with the columns
			// that were found.
			if (missingColumnSigs.Count > 0)
			{
				var message = GetMissingColumnsReport(missingColumnSigs);
				Logger.Info(message);
				loadReport.AddError(message);
			}

			var resultColumnsBuilder = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<DataRowReaderColumn>();

			var k = 0;
			foreach (var column in identityColumns)
			{
				var cursor = rowCursorBuilder.Create(column);

				// The output column takes the identity column's name and type, and its properties
				// are propagated from the matching input column's properties.
				var resultColumn = new DataRowReaderColumn(column.Name,
					column.DataType,
					new DataColumnProperties(new WrappedPropertyContainer(resultSourceColumnDataProperties[k])).Propagate(propertyRegistry as DataPropertyRegistry, true, column.Properties.DataType.Formatter, column.Properties.DataType),
					ExpressionCursorAsDataValueCursor<int>.Create(cursor, column.DataType),
					column.ColumnOrigin
					);
				resultColumnsBuilder.Add(resultColumn);
				k++;
			}

			// When the builder has no select cursors, an empty cursor stands in. MoveNextCore
			// returns false anyway whenever valueColumns is empty.
			this.rowCursor = rowCursorBuilder.SelectCursors.Count > 0 ? rowCursorBuilder.Build() : DataRowCursor2.CreateEmpty(globalMethodRegistry, propertyRegistry, session, input.TableId);
			// Builds brace-wrapped, comma-separated lists, one entry per value column. Delimiters
			// go into all three lists together, so a column without ExternalId leaves an empty
			// slot. For example, a first column without an id and a second column with id x give
			// "{,x}".
			var valueColumnExternalIds = new StringBuilder("{");
			var valueColumnNames = new StringBuilder("{");
			var valueColumnDataTypeNames = new StringBuilder("{");
			var delimiter = ",";
			var resultColumnOriginsBuilder = new Elteno.Dxp.Framework.ImmutableCollections.ImmutableListBuilder<ColumnOrigin>();
			foreach (var valueColumn in valueColumns)
			{
				if (valueColumnNames.Length > 1)
				{
					valueColumnExternalIds.Append(delimiter);
					valueColumnNames.Append(delimiter);
					valueColumnDataTypeNames.Append(delimiter);
				}
				if (valueColumn.Properties.PropertyExists("ExternalId"))
				{
					valueColumnExternalIds.Append((string)valueColumn.Properties.GetProperty("ExternalId"));
				}
				valueColumnNames.Append(valueColumn.Name);
				valueColumnDataTypeNames.Append(valueColumn.DataType.Name);
				resultColumnOriginsBuilder.Add(valueColumn.ColumnOrigin);
			}
			valueColumnExternalIds.Append("}");
			valueColumnNames.Append("}");
			valueColumnDataTypeNames.Append("}");

			var categoryColumnProperties = new DataColumnProperties();
			categoryColumnProperties.SetProperty(UnpivotTransformation.ColumnCategoryProperty, "category");

			var resultColumnProperties = new DataColumnProperties();
			resultColumnProperties.SetProperty(UnpivotTransformation.ColumnCategoryProperty, "result");
			resultColumnProperties.SetProperty(UnpivotTransformation.SourceColumnExternalIdsProperty, valueColumnExternalIds.ToString());
			resultColumnProperties.SetProperty(UnpivotTransformation.SourceColumnNamesProperty, valueColumnNames.ToString());
			resultColumnProperties.SetProperty(UnpivotTransformation.SourceColumnTypesProperty, valueColumnDataTypeNames.ToString());

			// Both new columns share one origin, combined from the origins of all value columns.
			var resultColumnOrigin = ColumnOrigin.Combine(resultColumnOriginsBuilder.Build());
			resultColumnsBuilder.Add(new DataRowReaderColumn(categoryName, categoryType, categoryColumnProperties, categoryCursor, resultColumnOrigin));
			resultColumnsBuilder.Add(new DataRowReaderColumn(resultName, resultType, resultColumnProperties, resultCursor, resultColumnOrigin));

			this.resultColumns = resultColumnsBuilder.Build();
		}

		/// <summary>
		/// The row cursor is always owned by this reader; the input is disposed only when it was
		/// handed over.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.rowCursor.Dispose();
				if(ownedInput != null)
				{
					ownedInput.Dispose();
				}
			}
		}

		/// <summary>
		/// Lists each missing name once. When several signatures share a name, the first one
		/// decides which external identifier is shown, so two missing signatures named Sales
		/// produce a single line.
		/// </summary>
		private static string GetMissingColumnsReport(IList<DataColumnSignature> missingColumnSigs)
		{
			var sb = new StringBuilder(Resources.Pivot_ColumnNotFound);
			var existing = new System.Collections.Generic.HashSet<string>();
			foreach (var signature in missingColumnSigs)
			{
				if (!existing.Contains(signature.Name))
				{
					sb.Append("\n ");
					sb.Append(signature.Name);
					if (!string.IsNullOrEmpty(signature.ExternalIdentifier))
					{
						sb.Append(" [");
						sb.Append(signature.ExternalIdentifier);
						sb.Append("]");
					}
					existing.Add(signature.Name);
				}
			}
			return sb.ToString();
		}

		protected override ResultProperties GetResultPropertiesCore()
		{
			var resultProperties = new ResultProperties();
			resultProperties.SetProperty("Transformation", UnpivotTransformation.PropertyPrefix);
			return resultProperties;
		}

		/// <summary>
		/// Restores the constructor's starting state, so the next read begins with a fresh input
		/// row.
		/// </summary>
		protected override void ResetCore()
		{
			this.valueColumnIndex = valueColumns.Count;
			this.rowCursor.Reset();
		}

		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			return this.resultColumns;
		}

		#region UnpivotSetter/Getter classes

		/// <summary>
		/// Picks the generic setter by the cursor's runtime value type. Ten value types are
		/// handled, and any other type throws.
		/// </summary>
		private abstract class UnpivotSetter
		{
			public abstract void SetValue(DataValue value);

			public static UnpivotSetter Create(DataValueCursor cursor)
			{
				var opt = cursor as MutableValueCursor<double>;
				if (opt != null)
				{
					return new UnpivotSetter<double>(opt);
				}
				var opt2 = cursor as MutableValueCursor<int>;
				if (opt2 != null)
				{
					return new UnpivotSetter<int>(opt2);
				}
				var opt3 = cursor as MutableValueCursor<System.DateTime>;
				if (opt3 != null)
				{
					return new UnpivotSetter<System.DateTime>(opt3);
				}
				var opt4 = cursor as MutableValueCursor<string>;
				if (opt4 != null)
				{
					return new UnpivotSetter<string>(opt4);
				}
				var opt5 = cursor as MutableValueCursor<decimal>;
				if (opt5 != null)
				{
					return new UnpivotSetter<decimal>(opt5);
				}
				var opt6 = cursor as MutableValueCursor<BinaryLargeObject>;
				if (opt6 != null)
				{
					return new UnpivotSetter<BinaryLargeObject>(opt6);
				}
				var opt7 = cursor as MutableValueCursor<bool>;
				if (opt7 != null)
				{
					return new UnpivotSetter<bool>(opt7);
				}
				var opt8 = cursor as MutableValueCursor<long>;
				if (opt8 != null)
				{
					return new UnpivotSetter<long>(opt8);
				}
				var opt9 = cursor as MutableValueCursor<System.TimeSpan>;
				if (opt9 != null)
				{
					return new UnpivotSetter<System.TimeSpan>(opt9);
				}
				var opt10 = cursor as MutableValueCursor<float>;
				if (opt10 != null)
				{
					return new UnpivotSetter<float>(opt10);
				}
				throw new InvalidOperationException("Unexpected type in unpivot reader.");
			}
		}

		private sealed class UnpivotSetter<T> : UnpivotSetter
		{
			private readonly MutableValueCursor<T> cursor;

			public UnpivotSetter(MutableValueCursor<T> realCursor)
			{
				this.cursor = realCursor;
			}

			public override void SetValue(DataValue value)
			{
				this.cursor.MutableDataValue.AssignFrom(value);
			}
		}

		/// <summary>
		/// Mirrors UnpivotSetter, but converts a column name into the category type instead of
		/// copying a data value.
		/// </summary>
		private abstract class NameSetter
		{
			public abstract void SetValue(string name);

			public static NameSetter Create(DataValueCursor cursor, DataType dataType)
			{
				var opt = cursor as MutableValueCursor<double>;
				if (opt != null)
				{
					return new NameSetter<double>(opt, dataType);
				}
				var opt2 = cursor as MutableValueCursor<int>;
				if (opt2 != null)
				{
					return new NameSetter<int>(opt2, dataType);
				}
				var opt3 = cursor as MutableValueCursor<System.DateTime>;
				if (opt3 != null)
				{
					return new NameSetter<System.DateTime>(opt3, dataType);
				}
				var opt4 = cursor as MutableValueCursor<string>;
				if (opt4 != null)
				{
					return new NameSetter<string>(opt4, dataType);
				}
				var opt5 = cursor as MutableValueCursor<decimal>;
				if (opt5 != null)
				{
					return new NameSetter<decimal>(opt5, dataType);
				}
				var opt6 = cursor as MutableValueCursor<BinaryLargeObject>;
				if (opt6 != null)
				{
					return new NameSetter<BinaryLargeObject>(opt6, dataType);
				}
				var opt7 = cursor as MutableValueCursor<bool>;
				if (opt7 != null)
				{
					return new NameSetter<bool>(opt7, dataType);
				}
				var opt8 = cursor as MutableValueCursor<long>;
				if (opt8 != null)
				{
					return new NameSetter<long>(opt8, dataType);
				}
				var opt9 = cursor as MutableValueCursor<System.TimeSpan>;
				if (opt9 != null)
				{
					return new NameSetter<System.TimeSpan>(opt9, dataType);
				}
				var opt10 = cursor as MutableValueCursor<float>;
				if (opt10 != null)
				{
					return new NameSetter<float>(opt10, dataType);
				}
				throw new InvalidOperationException("Unexpected type in unpivot reader.");
			}
		}

		private sealed class NameSetter<T> : NameSetter
		{
			private readonly IConverter converter;
			private readonly MutableValueCursor<T> cursor;
			private readonly DataType categoryType;

			public NameSetter(MutableValueCursor<T> realCursor, DataType dataType)
			{
				this.categoryType = dataType;
				this.cursor = realCursor;
				converter = dataType.Converter;
			}

			public override void SetValue(string name)
			{
				// Converts the name from string formatting into the category type's formatting. A
				// null conversion result becomes a null category value rather than an error.
				var convertedValue = converter.ConvertValue(name, DataType.String.Formatter, categoryType.Formatter);
				if (convertedValue == null)
				{
					this.cursor.MutableDataValue.SetNullValue();
				}
				else
				{
					this.cursor.MutableDataValue.ValidValue = (T)convertedValue;
				}
			}
		}

		#endregion UnpivotSetter/Getter classes

		/// <summary>
		/// Loops until one value is emitted or the input runs out. For example, with two value
		/// columns, removeNullValue set and a row holding (null, 5), index 0 is skipped and index 1
		/// is emitted, leaving the index at 2. The next call then advances the row cursor.
		/// </summary>
		protected override bool MoveNextCore()
		{
			var read = false;
			do
			{
				if (this.valueColumnIndex >= this.valueColumns.Count)
				{
					// With no value columns the reader returns false at once, so it yields no rows
					// even when the input has rows.
					if (this.valueColumns.Count > 0 && this.rowCursor.MoveNext())
					{
						this.valueColumnIndex = 0;
					}
					else
					{
						return false;
					}
				}

				// we are only here if the row cursor reference column count is > 0

				var valueCursor = this.rowCursor.Cursors[this.valueColumnIndex];
				// A null value still produces a row with a null result when removeNullValue is
				// false.
				if (!this.removeNullValue || valueCursor.IsCurrentValueValid)
				{
					var columnName = this.valueColumns[this.valueColumnIndex].Name;
					this.nameSetter.SetValue(columnName);
					this.setter.SetValue(valueCursor.CurrentDataValueDoNotUse);
					read = true;
				}

				// Advanced whether or not the value was emitted, so a skipped null never blocks
				// the columns after it.
				this.valueColumnIndex++;
			} while (!read);

			return true;
		}
	}
}
