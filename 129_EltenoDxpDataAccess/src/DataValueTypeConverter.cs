/*
 * Translates a DataValueType into its counterparts in other type systems (an Stdf value type, a
 * .NET runtime Type and an SQL data type) and maps an Stdf value type back. The first three
 * conversions switch directly on the internal type id. The SQL mapping goes through the type's
 * Accept<T> dispatch into a nested visitor that asks SqlQueryFactory for each type. Every switch
 * lists the same twelve ids, so a new id needs a case in each of them and in Accept, or the
 * default branch throws EnumNotImplementedException.
 */
namespace Elteno.Dxp.Data.Access
{
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Class for converting <see cref="DataValueType"/> to types from other APIs.
	/// </summary>
	[DataAccessApi]
	public static class DataValueTypeConverter
	{
		///<summary>
		///Converts from one type system to another. 
		///</summary>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "dataValueType", Justification = "This is checked.")]
		public static StdfValueType ToSbdfValueType(DataValueType dataValueType)
		{
			Robustness.ValidateArgumentNotNull("dataValueType", dataValueType);

			// TypeId is read only after the argument has been validated, since the switch depends
			// on dereferencing it.
			var typeId = dataValueType.TypeId;
			// Each id maps to the Stdf value type of the same name; no two ids share a target
			// here.
			switch (typeId)
			{
				case DataValueType.DataValueTypeId.BoolType:
					return StdfValueType.Bool;
				case DataValueType.DataValueTypeId.IntType:
					return StdfValueType.Int;
				case DataValueType.DataValueTypeId.LongType:
					return StdfValueType.Long;
				case DataValueType.DataValueTypeId.FloatType:
					return StdfValueType.Float;
				case DataValueType.DataValueTypeId.DoubleType:
					return StdfValueType.Double;
				case DataValueType.DataValueTypeId.DateTimeType:
					return StdfValueType.DateTime;
				case DataValueType.DataValueTypeId.DateType:
					return StdfValueType.Date;
				case DataValueType.DataValueTypeId.TimeType:
					return StdfValueType.Time;
				case DataValueType.DataValueTypeId.TimeSpanType:
					return StdfValueType.TimeSpan;
				case DataValueType.DataValueTypeId.StringType:
					return StdfValueType.String;
				case DataValueType.DataValueTypeId.BinaryType:
					return StdfValueType.Binary;
				case DataValueType.DataValueTypeId.DecimalType:
					return StdfValueType.Decimal;
				default:
					// Reached only by an id value outside the listed members, for example one
					// added to DataValueTypeId without a matching case here.
					throw new EnumNotImplementedException<DataValueType.DataValueTypeId>(typeId);
			}
		}

		///<summary>
		///Converts from one type system to another. 
		///</summary>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "sbdfValueType", Justification = "This is checked.")]
		public static DataValueType ToDataValueType(StdfValueType sbdfValueType)
		{
			Robustness.ValidateArgumentNotNull("sbdfValueType", sbdfValueType);

			var typeId = sbdfValueType.TypeId;

			// This is the reverse of ToSbdfValueType: the Stdf id selects one of the shared static
			// DataValueType instances, so the result compares equal with == to the corresponding
			// field.
			switch (typeId)
			{
				case StdfValueTypeId.BoolType:
					return DataValueType.Bool;
				case StdfValueTypeId.IntType:
					return DataValueType.Int;
				case StdfValueTypeId.LongType:
					return DataValueType.Long;
				case StdfValueTypeId.FloatType:
					return DataValueType.Float;
				case StdfValueTypeId.DoubleType:
					return DataValueType.Double;
				case StdfValueTypeId.DateTimeType:
					return DataValueType.DateTime;
				case StdfValueTypeId.DateType:
					return DataValueType.Date;
				case StdfValueTypeId.TimeType:
					return DataValueType.Time;
				case StdfValueTypeId.TimeSpanType:
					return DataValueType.TimeSpan;
				case StdfValueTypeId.StringType:
					return DataValueType.String;
				case StdfValueTypeId.BinaryType:
					return DataValueType.Binary;
				case StdfValueTypeId.DecimalType:
					return DataValueType.Decimal;
				default:
					throw new EnumNotImplementedException<StdfValueTypeId>(typeId);
			}
		}

		/// <summary>
		/// Returns the corresponding runtime type of the <see cref="DataValueType"/>
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "dataValueType", Justification = "This is checked.")]
		public static Type ToRuntimeType(DataValueType dataValueType)
		{
			Robustness.ValidateArgumentNotNull("dataValueType", dataValueType);

			var typeId = dataValueType.TypeId;
			switch (typeId)
			{
				case DataValueType.DataValueTypeId.BoolType:
					return typeof(bool);
				case DataValueType.DataValueTypeId.IntType:
					// Only int is returned, even though DataValueType.FromType also maps short and
					// byte to Int, so a short or byte source comes back as int.
					return typeof(int);
				case DataValueType.DataValueTypeId.LongType:
					return typeof(long);
				case DataValueType.DataValueTypeId.FloatType:
					return typeof(float);
				case DataValueType.DataValueTypeId.DoubleType:
					return typeof(double);
				case DataValueType.DataValueTypeId.DateTimeType:
					return typeof(DateTime);
				// Date, Time and DateTime all map to DateTime, so this mapping cannot be inverted:
				// DataValueType.FromType(typeof(DateTime)) yields DataValueType.DateTime, never
				// Date or Time.
				case DataValueType.DataValueTypeId.DateType:
					return typeof(DateTime);
				case DataValueType.DataValueTypeId.TimeType:
					return typeof(DateTime);
				case DataValueType.DataValueTypeId.TimeSpanType:
					return typeof(TimeSpan);
				case DataValueType.DataValueTypeId.StringType:
					return typeof(string);
				case DataValueType.DataValueTypeId.BinaryType:
					return typeof(byte[]);
				case DataValueType.DataValueTypeId.DecimalType:
					return typeof(decimal);
				default:
					throw new EnumNotImplementedException<DataValueType.DataValueTypeId>(typeId);
			}
		}

		/// <summary>
		/// Returns the corresponding SQL data type of the <see cref="DataValueType"/>
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "dataValueType", Justification = "This is checked.")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Convert switches.")]
		public static SqlDataType ToSqlDataType(this DataValueType dataValueType)
		{
			Robustness.ValidateArgumentNotNull("dataValueType", dataValueType);

			// A fresh visitor is created for each call; it holds no fields. Accept<T> picks the
			// Visit method matching the type id and throws EnumNotImplementedException for an id
			// it does not list.
			SqlDataTypeConverter visitor = new SqlDataTypeConverter();
			return dataValueType.Accept(visitor);
		}

		/// <summary>
		/// Returns the corresponding <see cref="Elteno.Dxp.Data.DataType"/> of the <see cref="DataValueType"/>.
		/// </summary>
		internal static Elteno.Dxp.Data.DataType ToDataType(this DataValueType dataValueType)
		{
			// Unlike the public conversions above, this method delegates without validating its
			// argument first.
			return Elteno.Dxp.Data.DataType.ToDataType(dataValueType);
		}
		
		/// <summary>
		/// Has one method per type id, each returning the SqlDataType built by the matching
		/// SqlQueryFactory creator; for example, VisitLong gives CreateLongType().
		/// </summary>
		private class SqlDataTypeConverter : IDataValueTypeVisitor<SqlDataType>
		{
			public SqlDataType VisitString()
			{
				return SqlQueryFactory.CreateVarcharType();
			}

			public SqlDataType VisitInt()
			{
				return SqlQueryFactory.CreateIntegerType();
			}

			public SqlDataType VisitDouble()
			{
				return SqlQueryFactory.CreateDoubleType();
			}

			public SqlDataType VisitDate()
			{
				return SqlQueryFactory.CreateDateType();
			}

			public SqlDataType VisitDateTime()
			{
				return SqlQueryFactory.CreateDateTimeType();
			}

			public SqlDataType VisitTime()
			{
				return SqlQueryFactory.CreateTimeType();
			}

			public SqlDataType VisitDecimal()
			{
				return SqlQueryFactory.CreateDecimalType();
			}

			public SqlDataType VisitBinary()
			{
				return SqlQueryFactory.CreateBitType();
			}

			public SqlDataType VisitBool()
			{
				return SqlQueryFactory.CreateBitType();
			}

			public SqlDataType VisitLong()
			{
				return SqlQueryFactory.CreateLongType();
			}

			public SqlDataType VisitTimeSpan()
			{
				return SqlQueryFactory.CreateTimeSpanType();
			}

			public SqlDataType VisitFloat()
			{
				return SqlQueryFactory.CreateFloatType();
			}
		}
	}
}
