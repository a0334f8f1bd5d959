namespace Elteno.Dxp.Data.Access
{
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	/// <summary>
	/// This class represents a basic value type of the SBDF format
	/// <para>
	/// A significant portion of the functionality provided by this class is internal.
	/// This is to simplify version control when extending the class with additional operations
	/// to provide a clean binary distribution.
	/// </para>
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Need to support nice formats for reading/writing data types.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Convert switches.")]
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class DataValueType
	{
		/// <summary>
		/// String value type. Most basic representation. Can represent every other type.
		/// </summary>
		public static readonly DataValueType String = new DataValueType(DataValueTypeId.StringType, "String");

		/// <summary>
		/// Integer value type. Roughly representing System.int. Can represent any other numeric type.
		/// </summary>
		public static readonly DataValueType Int = new DataValueType(DataValueTypeId.IntType, "Integer");

		/// <summary>
		/// Floating value type. Roughly representing System.Double. Can represent any other numeric type.
		/// </summary>
		public static readonly DataValueType Double = new DataValueType(DataValueTypeId.DoubleType, "Double");

		/// <summary>
		/// Date value type. Roughly representing System.DateTime. Can represent a data time without any time part.
		/// </summary>
		public static readonly DataValueType Date = new DataValueType(DataValueTypeId.DateType, "Date");

		/// <summary>
		/// DateTime value type. Roughly representing System.DateTime.
		/// </summary>
		public static readonly DataValueType DateTime = new DataValueType(DataValueTypeId.DateTimeType, "DateTime");

		/// <summary>
		/// TimeOfDay value type. Roughly representing System.DateTime. Can represent a time of a day. 
		/// </summary>
		public static readonly DataValueType Time = new DataValueType(DataValueTypeId.TimeType, "Time");

		/// <summary>
		/// Binary value type. Roughly representing System.Byte[]. Can not represent any other type.
		/// </summary>
		public static readonly DataValueType Binary = new DataValueType(DataValueTypeId.BinaryType, "Binary");

		/// <summary>
		/// Bool value type. Roughly representing System.bool. Can not represent any other type.
		/// </summary>
		public static readonly DataValueType Bool = new DataValueType(DataValueTypeId.BoolType, "Boolean");

		/// <summary>
		/// Float value type. Roughly representing System.float. Can represent any other numeric type.
		/// </summary>
		public static readonly DataValueType Float = new DataValueType(DataValueTypeId.FloatType, "Float");

		/// <summary>
		/// Long value type. Roughly representing System.Int64. Can represent any other numeric type.
		/// </summary>
		public static readonly DataValueType Long = new DataValueType(DataValueTypeId.LongType, "Long");

		/// <summary>
		/// TimeSpan value type. Roughly representing System.TimeSpan.
		/// </summary>
		public static readonly DataValueType TimeSpan = new DataValueType(DataValueTypeId.TimeSpanType, "TimeSpan");
		
		/// <summary>
		/// Decimal value type. Roughly representing System.Decimal. Can represent any other numeric type without loosing precision. 
		/// </summary>
		public static readonly DataValueType Decimal = new DataValueType(DataValueTypeId.DecimalType, "Decimal");

		/// <summary>
		/// An enum with the possible values defining an SBDF type.
		/// </summary>
		internal enum DataValueTypeId
		{
			/// <summary>
			/// These numbers are the ids used by the converters and visitors; 11 is not assigned,
			/// so reusing or renumbering a value changes which type an id maps to.
			/// </summary>
			BoolType = 1,
			IntType = 2,
			LongType = 3,
			FloatType = 4,
			DoubleType = 5,
			DateTimeType = 6,
			DateType = 7,
			TimeType = 8,
			TimeSpanType = 9,
			StringType = 10,
			BinaryType = 12,
			DecimalType = 13,
		}
		
		/// <summary>
		/// The id alone decides equality, so two instances with the same id compare equal even if
		/// built separately.
		/// </summary>
		private readonly DataValueTypeId typeId;
		private readonly string typeName;

		/// <summary>
		/// The constructor is private, so the twelve static fields are the only instances; adding a
		/// type means a new field here plus a case in every switch below.
		/// </summary>
		private DataValueType(DataValueTypeId typeId, string typeName)
		{
			this.typeId = typeId;
			this.typeName = typeName;
		}

		/// <summary>
		/// An enumeration over all defined types.
		/// </summary>
		public static IEnumerable<DataValueType> AllTypes
		{
			get
			{
				// AllTypes lists types alphabetically by field name, not by id; callers relying on
				// order get this fixed alphabetical order.
				yield return Binary;
				yield return Bool;
				yield return Date;
				yield return DateTime;
				yield return Decimal;
				yield return Double;
				yield return Float;
				yield return Int;
				yield return Long;
				yield return String;
				yield return Time;
				yield return TimeSpan;
			}
		}

		/// <summary>
		/// An enumeration over all defined numeric types.
		/// </summary>
		public static IEnumerable<DataValueType> NumericTypes
		{
			get
			{
				// Keep this list in step with IsNumeric, which is defined as membership here, so a
				// type left out is never treated as numeric.
				yield return Decimal;
				yield return Double;
				yield return Float;
				yield return Int;
				yield return Long;
			}
		}

		/// <summary>
		/// An enumeration over all defined time types.
		/// </summary>
		public static IEnumerable<DataValueType> TimeTypes
		{
			get
			{
				// TimeSpan is left out, so IsTime is false for TimeSpan; only Date, DateTime and
				// Time count as time types.
				yield return Date;
				yield return DateTime;
				yield return Time;
			}
		}

		/// <summary>
		/// The name of this type.
		/// <para>This is the symbolic name of the type as used in the SBDF format.</para>
		/// </summary>
		public string TypeName
		{
			get { return this.typeName; }
		}

		/// <summary>
		/// Returns true if this is a numeric type, or false otherwise.
		/// </summary>
		public bool IsNumeric
		{
			// Each call builds a fresh iterator and scans up to five items using Equals, so the
			// cost is small but not constant-time field access.
			get { return NumericTypes.Contains(this); }
		}

		/// <summary>
		/// Returns true if this is a time type, or false otherwise.
		/// </summary>
		public bool IsTime
		{
			get { return TimeTypes.Contains(this); }
		}

		internal DataValueTypeId TypeId
		{
			get { return this.typeId; }
		}

		/// <summary>
		/// Creates one of the defined types from a name.
		/// </summary>
		/// <param name="typeName">The name of the requested DataValueType.</param>
		/// <returns>A supported data value type.</returns>
		public static DataValueType FromTypeName(string typeName)
		{
			// Matching is exact and case-sensitive, so "integer" or "Int" throws; the accepted
			// names are the TypeName strings, e.g. "Integer" and "Boolean", not the field names.
			switch (typeName)
			{
				case "Boolean":
					return Bool;
				case "Integer":
					return Int;
				case "Long":
					return Long;
				case "Float":
					return Float;
				case "Double":
					return Double;
				case "DateTime":
					return DateTime;
				case "Date":
					return Date;
				case "Time":
					return Time;
				case "TimeSpan":
					return TimeSpan;
				case "String":
					return String;
				case "Binary":
					return Binary;
				case "Decimal":
					return Decimal;
				default:
					throw ExceptionHelper.Argument("Unknown type name {0}", typeName);
			}
		}

		///<summary>
		///Returns the <see cref="DataValueType"/> associated with the given .NET Framework type
		///</summary>
		///<param name="type">A .NET Framework type mappable to an <see cref="DataValueType"/></param>
		///<returns>An <see cref="DataValueType"/> corresponding to the given <see cref="Type"/></returns>
		///<exception cref="ArgumentException">If the <paramref name="type"/> is not mappable t an <see cref="DataValueType"/></exception>
		public static DataValueType FromType(Type type)
		{
			// Several runtime types collapse into one value type, so FromType is not the inverse
			// of ToRuntimeType: short and byte both give Int, and DateTime always gives DateTime,
			// never Date or Time.
			if (type == typeof(string))
			{
				return DataValueType.String;
			}

			if (type == typeof(bool))
			{
				return DataValueType.Bool;
			}

			if (type == typeof(int) || type == typeof(short) || type == typeof(byte))
			{
				return DataValueType.Int;
			}

			if (type == typeof(long))
			{
				return DataValueType.Long;
			}

			if (type == typeof(float))
			{
				return DataValueType.Float;
			}

			if (type == typeof(double))
			{
				return DataValueType.Double;
			}

			if (type == typeof(DateTime))
			{
				return DataValueType.DateTime;
			}

			if (type == typeof(TimeSpan))
			{
				return DataValueType.TimeSpan;
			}

			if (type == typeof(byte[]))
			{
				return DataValueType.Binary;
			}

			if (type == typeof(decimal))
			{
				return DataValueType.Decimal;
			}

			// Any other type throws, including nullable forms such as int? and other integer types
			// like uint or sbyte.
			throw ExceptionHelper.Argument("The type: {0} ({1}) was not possible to convert", type.Name, type.FullName);
		}

		/// <summary>
		/// Checks if two data types have an equal type id.
		/// </summary>
		/// <param name="left">The first data type</param>
		/// <param name="right">The second data type</param>
		/// <returns>true if the type ids are equals.</returns>
		public static bool operator ==(DataValueType left, DataValueType right)
		{
			// The casts to object avoid calling this operator recursively; two nulls are equal and
			// a null never equals an instance.
			if ((object)left == null)
			{
				return (object)right == null;
			}
			return left.Equals(right);
		}

		/// <summary>
		/// Checks if two data types do not have equal type id.
		/// </summary>
		/// <param name="left">The first data type</param>
		/// <param name="right">The second data type</param>
		/// <returns>true if the type ids are not equals.</returns>
		public static bool operator !=(DataValueType left, DataValueType right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Checks if two data types have an equal type id.
		/// </summary>
		/// <param name="obj">The other data type</param>
		/// <returns>true if the type ids are equals.</returns>
		public override bool Equals(object obj)
		{
			// Any non-DataValueType, including null, is unequal.
			var other = obj as DataValueType;
			return other != null && this.TypeId == other.TypeId;
		}

		/// <summary>
		/// The hash code for this value type.
		/// </summary>
		/// <returns>This data has a hash code which is equal to hashcode
		/// of the string type name multiplied by a constant.</returns>
		public override int GetHashCode()
		{
			// Combines id and name; since each id has exactly one name here, instances equal by id
			// also get the same hash.
			return 37*this.TypeId.GetHashCode() + this.TypeName.GetHashCodeOrdinal();
		}

		/// <summary>
		/// A string equal to the typename of this data type.
		/// The same string as <see cref="TypeName"/>.
		/// </summary>
		/// <returns>A string representing this data value type.</returns>
		public override string ToString()
		{
			return this.TypeName;
		}

		internal T Accept<T>(IDataValueTypeVisitor<T> visitor)
		{
			// Every id must have a case here and in the void overload below; an id without one
			// throws EnumNotImplementedException at run time, not at compile time.
			switch (this.typeId)
			{
				case DataValueTypeId.BoolType:
					return visitor.VisitBool();
				case DataValueTypeId.IntType:
					return visitor.VisitInt();
				case DataValueTypeId.LongType:
					return visitor.VisitLong();
				case DataValueTypeId.FloatType:
					return visitor.VisitFloat();
				case DataValueTypeId.DoubleType:
					return visitor.VisitDouble();
				case DataValueTypeId.DateTimeType:
					return visitor.VisitDateTime();
				case DataValueTypeId.DateType:
					return visitor.VisitDate();
				case DataValueTypeId.TimeType:
					return visitor.VisitTime();
				case DataValueTypeId.TimeSpanType:
					return visitor.VisitTimeSpan();
				case DataValueTypeId.StringType:
					return visitor.VisitString();
				case DataValueTypeId.BinaryType:
					return visitor.VisitBinary();
				case DataValueTypeId.DecimalType:
					return visitor.VisitDecimal();
				default:
					throw new EnumNotImplementedException<DataValueTypeId>(this.typeId);
			}
		}

		internal void Accept(IDataValueTypeVisitor visitor)
		{
			switch (this.typeId)
			{
				case DataValueTypeId.BoolType:
					visitor.VisitBool();
					return;
				case DataValueTypeId.IntType:
					visitor.VisitInt();
					return;
				case DataValueTypeId.LongType:
					visitor.VisitLong();
					return;
				case DataValueTypeId.FloatType:
					visitor.VisitFloat();
					return;
				case DataValueTypeId.DoubleType:
					visitor.VisitDouble();
					return;
				case DataValueTypeId.DateTimeType:
					visitor.VisitDateTime();
					return;
				case DataValueTypeId.DateType:
					visitor.VisitDate();
					return;
				case DataValueTypeId.TimeType:
					visitor.VisitTime();
					return;
				case DataValueTypeId.TimeSpanType:
					visitor.VisitTimeSpan();
					return;
				case DataValueTypeId.StringType:
					visitor.VisitString();
					return;
				case DataValueTypeId.BinaryType:
					visitor.VisitBinary();
					return;
				case DataValueTypeId.DecimalType:
					visitor.VisitDecimal();
					return;
				default:
					throw new EnumNotImplementedException<DataValueTypeId>(this.typeId);
			}
		}
	}
}
