/*
 * Adapts the per-type callbacks of the data type visitor to one generic hook, so a subclass writes
 * a single Visit<T> instead of a dozen methods. Each typed Visit method passes the CLR type that
 * holds that data type's values as T, along with the DataType instance itself, while the undefined
 * type throws instead. There are two adapters: one for visitors that return nothing and one whose
 * hook returns a TOutput.
 */
using System;

namespace Elteno.Dxp.Data
{
	internal abstract class DataTypeVisitorAdapter : IDataTypeVisitor
	{
		public void VisitUndefined()
		{
			throw Internal.Utilities.ExceptionHelper.InvalidOperation("Undefined data type.");
		}


		/// <summary>
		/// Implemented once per subclass. T is the storage type, and dataType tells apart kinds
		/// that share it, since Date, DateTime and Time all arrive with T = DateTime.
		/// </summary>
		protected abstract void Visit<T>(DataType dataType);

		public void VisitString()
		{
			Visit<string>(DataType.String);
		}

		public void VisitInteger()
		{
			Visit<int>(DataType.Integer);
		}

		public void VisitReal()
		{
			Visit<double>(DataType.Real);
		}

		public void VisitDate()
		{
			Visit<DateTime>(DataType.Date);
		}

		public void VisitDateTime()
		{
			Visit<DateTime>(DataType.DateTime);
		}

		public void VisitTime()
		{
			Visit<DateTime>(DataType.Time);
		}

		public void VisitCurrency()
		{
			Visit<decimal>(DataType.Currency);
		}

		public void VisitBinary()
		{
			Visit<BinaryLargeObject>(DataType.Binary);
		}

		public void VisitBoolean()
		{
			Visit<bool>(DataType.Boolean);
		}

		public void VisitLongInteger()
		{
			Visit<long>(DataType.LongInteger);
		}

		public void VisitTimeSpan()
		{
			Visit<TimeSpan>(DataType.TimeSpan);
		}

		public void VisitSingleReal()
		{
			Visit<float>(DataType.SingleReal);
		}
	}


	internal abstract class DataTypeVisitorAdapter<TOutput> : IDataTypeVisitor<TOutput>
	{
		public TOutput VisitUndefined()
		{
			throw Internal.Utilities.ExceptionHelper.InvalidOperation("Undefined data type.");
		}


		/// <summary>
		/// Same contract as the void adapter; whatever this returns is what every typed Visit
		/// method returns.
		/// </summary>
		protected abstract TOutput Visit<T>(DataType dataType);

		public TOutput VisitString()
		{
			return Visit<string>(DataType.String);
		}

		public TOutput VisitInteger()
		{
			return Visit<int>(DataType.Integer);
		}

		public TOutput VisitReal()
		{
			return Visit<double>(DataType.Real);
		}

		public TOutput VisitDate()
		{
			return Visit<DateTime>(DataType.Date);
		}

		public TOutput VisitDateTime()
		{
			return Visit<DateTime>(DataType.DateTime);
		}

		public TOutput VisitTime()
		{
			return Visit<DateTime>(DataType.Time);
		}

		public TOutput VisitCurrency()
		{
			return Visit<decimal>(DataType.Currency);
		}

		public TOutput VisitBinary()
		{
			return Visit<BinaryLargeObject>(DataType.Binary);
		}

		public TOutput VisitBoolean()
		{
			return Visit<bool>(DataType.Boolean);
		}

		public TOutput VisitLongInteger()
		{
			return Visit<long>(DataType.LongInteger);
		}

		public TOutput VisitTimeSpan()
		{
			return Visit<TimeSpan>(DataType.TimeSpan);
		}

		public TOutput VisitSingleReal()
		{
			return Visit<float>(DataType.SingleReal);
		}
	}
}
