/*
 * Turns enumerated DataValue items into block writes on a CxxWriter, choosing the writer call from
 * the engine's data type for the column at index. WriteBlock reads up to count values from the
 * caller's enumerator into parallel data and valid arrays and then makes a single write, using the
 * all-valid overload when no value was invalid. Binary data is instead written one row at a time.
 * Two DataType visitors map a DataType to the matching writer-method getter or to the placeholder
 * value used for invalid cells. The enumerator belongs to the caller and is advanced in place, so
 * repeated calls continue where the previous block stopped.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Utilities for calling the CxxWriter class
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class CxxWriterUtilities
	{
		/// <summary>
		/// Wraps per-row WriteBinary calls in the same WriterMethod shape as the array writers; a
		/// row whose valid flag is false is written as a null byte array at its position i.
		/// </summary>
		private static readonly WriterMethodGetter<BinaryLargeObject> binaryMethodWriterGetter = writer => new WriterMethod<BinaryLargeObject>((ix, data, valid, count) =>
		                                                                                                                                                   {
		                                                                                                                                                   for (ulong i = 0; i < count; i++)
		                                                                                                                                                   {
			                                                                                                                                                   writer.WriteBinary(ix, (valid[i]) ? data[i].GetBytes() : (byte[])null, i);
		                                                                                                                                                   }
		                                                                                                                                                   });

		/// <summary>
		/// Gets the method for writing a BinaryLargeObject.
		/// </summary>
		public static WriterMethodGetter<BinaryLargeObject> BinaryMethodWriterGetter
		{
			get { return binaryMethodWriterGetter; }
		}

		/// <summary>
		/// Writes a block of data using writeFunc. 
		/// </summary>
		public static ulong WriteBlock(CxxWriter writer, ulong index, ulong count, IEnumerator<DataValue> values)
		{
			// Real and SingleReal pass the same method group twice; overload resolution binds one
			// to the four-argument delegate that takes the valid array and the other to the
			// three-argument all-valid delegate.
			switch (writer.GetDataType(index))
			{
				case CxxDataType.Integer:
					return WriteBlock<int>(index, count, values, writer.WriteInt, writer.WriteIntOnlyValid);
				case CxxDataType.Real:
					return WriteBlock<double>(index, count, values, writer.WriteDouble, writer.WriteDouble);
				case CxxDataType.String:
					return WriteBlock<string>(index, count, values, writer.WriteString, writer.WriteStringOnlyValid);
				case CxxDataType.Boolean:
					return WriteBlock<bool>(index, count, values, writer.WriteBool, writer.WriteBoolOnlyValid);
				case CxxDataType.LongInteger:
					return WriteBlock<long>(index, count, values, writer.WriteLong, writer.WriteLongOnlyValid);
				case CxxDataType.SingleReal:
					return WriteBlock<float>(index, count, values, writer.WriteFloat, writer.WriteFloat);
				case CxxDataType.Binary:
					return WriteBinaryBlock(writer, index, count, values);
				case CxxDataType.Currency:
					return WriteBlock<decimal>(index, count, values, writer.WriteDecimal, writer.WriteDecimalOnlyValid);
				case CxxDataType.Time:
					return WriteBlock<DateTime>(index, count, values, writer.WriteTime, writer.WriteTimeOnlyValid);
				case CxxDataType.DateTime:
					return WriteBlock<DateTime>(index, count, values, writer.WriteDateTime, writer.WriteDateTimeOnlyValid);
				case CxxDataType.Date:
					return WriteBlock<DateTime>(index, count, values, writer.WriteDate, writer.WriteDateOnlyValid);
				case CxxDataType.TimeSpan:
					return WriteBlock<TimeSpan>(index, count, values, writer.WriteTimeSpan, writer.WriteTimeSpanOnlyValid);
				default:
					throw ExceptionHelper.InvalidOperation("Illegal data type {0}", writer.GetDataType(index));
			}
		}

		/// <summary>
		/// Retrieves a writer method getter for the given datatype and type
		/// </summary>
		public static WriterMethodGetter<T> GetWriterMethodGetter<T>(DataType dataType)
		{
			// Accept calls the visitor method for the data type; T must be the exact type of the
			// returned getter, e.g. GetWriterMethodGetter<int>(DataType.String) fails when casting
			// a WriterMethodGetter<string> to WriterMethodGetter<int>.
			return dataType.Accept(new WriterMethodGetterFinder<T>());
		}

		/// <summary>
		/// Retrieves the invalid value for the data type.
		/// </summary>
		public static T GetInvalidValue<T>(DataType datatype)
		{
			// As with the writer getter, T must be the exact CLR type that the visitor boxes for
			// this data type, or the unboxing cast throws.
			return datatype.Accept(new InvalidValueGetter<T>());
		}

		/// <summary>
		/// Each getter is cast through object because a concrete delegate type cannot be converted
		/// directly to WriterMethodGetter&lt;T&gt;.
		/// </summary>
		private sealed class WriterMethodGetterFinder<T> : IDataTypeVisitor<WriterMethodGetter<T>>
		{
			public WriterMethodGetter<T> VisitUndefined()
			{
				throw ExceptionHelper.InvalidOperation("Undefined is not a supported datatype");
			}

			public WriterMethodGetter<T> VisitString()
			{
				return (WriterMethodGetter<T>) (object) CxxWriter.StringMethodGetter;
			}

			public WriterMethodGetter<T> VisitInteger()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.IntMethodGetter;
			}

			public WriterMethodGetter<T> VisitReal()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.DoubleMethodGetter;
			}

			public WriterMethodGetter<T> VisitDate()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.DateMethodGetter;
			}

			public WriterMethodGetter<T> VisitDateTime()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.DateTimeMethodGetter;
			}

			public WriterMethodGetter<T> VisitTime()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.TimeMethodGetter;
			}

			public WriterMethodGetter<T> VisitCurrency()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.DecimalMethodGetter;
			}

			public WriterMethodGetter<T> VisitBinary()
			{
				return (WriterMethodGetter<T>)(object)BinaryMethodWriterGetter;
			}

			public WriterMethodGetter<T> VisitBoolean()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.BoolMethodGetter;
			}

			public WriterMethodGetter<T> VisitLongInteger()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.LongMethodGetter;
			}

			public WriterMethodGetter<T> VisitTimeSpan()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.TimeSpanMethodGetter;
			}

			public WriterMethodGetter<T> VisitSingleReal()
			{
				return (WriterMethodGetter<T>)(object)CxxWriter.FloatMethodGetter;
			}
		}

		/// <summary>
		/// Supplies the filler value of the data type's own type for cells without a valid value:
		/// NaN for Real and SingleReal, and a zero, empty, false or minimum value for the others.
		/// </summary>
		private sealed class InvalidValueGetter<T> : IDataTypeVisitor<T>
		{
			public T VisitUndefined()
			{
				throw ExceptionHelper.InvalidOperation("Undefined is not a supported datatype");
			}

			public T VisitString()
			{
				return (T) (object) string.Empty;
			}

			public T VisitInteger()
			{
				// The literal boxes an int, so unboxing only succeeds when T is exactly int; the
				// long integer case boxes 0L for the same reason.
				return (T)(object)0;
			}

			public T VisitReal()
			{
				return (T)(object)Double.NaN;
			}

			public T VisitDate()
			{
				return (T)(object)DateTime.MinValue;
			}

			public T VisitDateTime()
			{
				return (T)(object)DateTime.MinValue;
			}

			public T VisitTime()
			{
				return (T)(object)DateTime.MinValue;
			}

			public T VisitCurrency()
			{
				return (T)(object)Decimal.Zero;
			}

			public T VisitBinary()
			{
				// Binary placeholders come from a fresh builder with nothing added.
				var bob = new BinaryLargeObjectBuilder();
				return (T)(object)bob.Build();
			}

			public T VisitBoolean()
			{
				return (T)(object)false;
			}

			public T VisitLongInteger()
			{
				return (T)(object)0L;
			}

			public T VisitTimeSpan()
			{
				return (T)(object)TimeSpan.Zero;
			}

			public T VisitSingleReal()
			{
				return (T)(object)Single.NaN;
			}
		}

		private static ulong WriteBlock<T>(ulong index, ulong count, IEnumerator<DataValue> valueEnum, Action<ulong, T[], bool[], ulong> writeFunc, Action<ulong, T[], ulong> writeFuncAllValid) 
		{
			// Both arrays are sized to count even if the enumerator ends early; the returned count
			// tells the writer how many leading entries are filled.
			T[] data = new T[count];
			bool[] valid = new bool[count];
			
			var allValid = true;

			ulong retval;
			// The bound is tested before MoveNext so that a full block does not advance the
			// enumerator and drop the next block's first value.
			for (retval = 0; retval < count && valueEnum.MoveNext(); retval++)
			{
				// Throws InvalidCastException if the enumerated value's type does not match T for
				// the column's data type.
				var val = (DataValue<T>)valueEnum.Current;  // just a cast, not a copy operation.
				var isValid = val.HasValidValue;
				valid[retval] = isValid;
				allValid &= isValid;
				// ValidValue is stored even for invalid rows; the valid array tells the writer to
				// disregard those entries.
				data[retval] = val.ValidValue;
			}

			// Example: count 4 with values valid, invalid, valid and then an exhausted enumerator
			// gives retval 3 and allValid false, so writeFunc receives the flags true, false, true
			// and a count of 3. With no values read, allValid stays true and the all-valid writer
			// is called with a count of 0.
			if (allValid)
			{
				writeFuncAllValid(index, data, retval);
			}
			else
			{
				writeFunc(index, data, valid, retval);  // mixed valid/invalid values
			}

			// A result smaller than count means the enumerator ran out, so the caller can stop.
			return retval;
		}

		private static ulong  WriteBinaryBlock(CxxWriter writer, ulong index, ulong count, IEnumerator<DataValue> valueEnum)
		{
			var valid = new bool[count];
			ulong retval;
			// Uses the same bound-before-MoveNext order as WriteBlock; retval is the row position
			// within the block that is passed to WriteBinary.
			for (retval = 0; retval < count && valueEnum.MoveNext(); retval++)
			{
				var val = (DataValue<BinaryLargeObject>)valueEnum.Current;  // just a cast, not a copy operation.
				valid[retval] = val.HasValidValue;
				if (valid[retval])
					writer.WriteBinary(index, val.ValidValue.GetBytes(), retval);
				else
					writer.WriteBinary(index, null, retval);
			}

			return retval;
		}
	}
}
