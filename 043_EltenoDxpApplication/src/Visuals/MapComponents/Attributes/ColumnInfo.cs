namespace Elteno.Dxp.Application.Visuals.MapComponents.Attributes
{
	using System;
	using System.Globalization;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Internal;


	/// <summary>
	/// Base type for <see cref="ColumnInfo"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal abstract class ColumnInfo
	{
		private int columnId;
		private string name;
        private char typeChar;
		private Type representationType;
		private int fieldLength, decimalCount;
		private int recordOffset;

		/// <summary>
		/// Creates a Column information object from column header information.
		/// </summary>
		public static ColumnInfo Create(int columnId, int recordOffset, string name, char typeChar, int fieldLength, int decimalCount)
		{
			Type type;

			switch (typeChar)
			{
				case 'C':
					type = typeof(string);
					break;
				case 'D':
					type = typeof(DateTime);
					break;
				case 'F':
					type = typeof(double);
					break;
				case 'N':
					type = typeof(double);
					break;
				case 'L':
					// Logical fields are stored as text so they can still be indexed.
					type = typeof(string); // use string for both to be able to create an indexed column.
					break;
				default:
					type = typeof(object);
					break;
			}

			// Numeric fields without decimals become int; the two length branches give the same
			// type, and lengths above 4 stay double so wider values are not narrowed.
			if (type == typeof(double) && decimalCount == 0)
			{
				if (fieldLength <= 2)
				{
					type = typeof(int);
				}
				else if (fieldLength <= 4)
				{
					type = typeof(int);
				}
				else
				{
					type = typeof(double);
				}
			}


			if (type == typeof(string))
			{
				return new StringColumnInfo(columnId, recordOffset, name, typeChar, type, fieldLength, decimalCount);
			}
			else if (type == typeof(DateTime))
			{
				return new DateTimeColumnInfo(columnId, recordOffset, name, typeChar, type, fieldLength, decimalCount);
			}
			else if (type == typeof(int))
			{
				return new IntColumnInfo(columnId, recordOffset, name, typeChar, type, fieldLength, decimalCount);
			}
			else if (type == typeof(double))
			{
				return new DoubleColumnInfo(columnId, recordOffset, name, typeChar, type, fieldLength, decimalCount);
			}
		   
			// Unknown type characters fall through to an object column whose values never parse.
			return new UndefinedColumnInfo(columnId, recordOffset, name, typeChar, type, fieldLength, decimalCount);
		}

		/// <summary>
		/// Constructs a column information object.
		/// </summary>
		protected ColumnInfo(int columnId, int recordOffset, string name,char typeChar, Type representationType, int fieldLength, int decimalCount)
		{
			this.columnId = columnId;
			this.name = name;
			this.typeChar = typeChar;
			this.fieldLength = fieldLength;
			this.decimalCount = decimalCount;
			this.recordOffset = recordOffset;
			this.representationType = representationType;
		}

		/// <summary>
		/// The column id.
		/// </summary>
		public int ColumnId
		{
			get
			{
				return this.columnId;
			}
		}

		/// <summary>
		/// The column name.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// The column type character.
		/// </summary>
		public char TypeChar
		{
			get
			{
				return this.typeChar;
			}
		}

		/// <summary>
		/// Length of a field for this column.
		/// </summary>
		public int FieldLength
		{
			get
			{
				return this.fieldLength;
			}
		}


		/// <summary>
		/// Offset of this column in the data record.
		/// </summary>
		public int RecordOffset
		{
			get
			{
				return this.recordOffset;
			}
		}

		/// <summary>
		/// Number of decimals for this column.
		/// </summary>
		public int DecimalCount
		{
			get
			{
				return this.decimalCount;
			}
		}

		/// <summary>
		/// The representation type for this column.
		/// </summary>
		public Type RepresentationType
		{
			get
			{
				return representationType;
			}
		}

		/// <summary>
		/// The data type for this column.
		/// </summary>
		public DataType DataType
		{
			get
			{
				if (representationType == typeof(int))
				{
					return DataType.Integer;
				}
				if (representationType == typeof(DateTime))
				{
					return DataType.DateTime;
				}
				if (representationType == typeof(double))
				{
					return DataType.Real;
				}
				if (representationType == typeof(string))
				{
					return DataType.String;
				}
				if (representationType == typeof(bool))
				{
					return DataType.Boolean;
				}
				if (representationType == typeof(long))
				{
					return DataType.LongInteger;
				}
				if (representationType == typeof(TimeSpan))
				{
					return DataType.TimeSpan;
				}
				if (representationType == typeof(float))
				{
					return DataType.SingleReal;
				}

				return DataType.Undefined;
			}
		}
	}

	/// <summary>
	/// Represents the column definition for a dBase column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal abstract class ColumnInfo<T> : ColumnInfo
	{
		/// <summary>
		/// Constructs a column information object.
		/// </summary>
		protected ColumnInfo(int columnId, int recordOffset, string name, char typeChar, Type representationType, int fieldLength, int decimalCount)
			: base(columnId, recordOffset, name, typeChar, representationType, fieldLength, decimalCount)
		{
		}

		/// <summary>
		/// Tries to parse the input value into the format used by the <see cref="DataColumn"/>.
		/// </summary>
		/// <returns><c>true</c>  if the value could be parsed in the defined file format.</returns>
		public abstract bool TryParse(string trimmedText, out T cellValue);
	}

	/// <summary>
	/// Represents the column definition for a dBase string column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class StringColumnInfo : ColumnInfo<string>
	{
		/// <summary>
		/// Constructs a string specific column information object.
		/// </summary>
		public StringColumnInfo(int columnId, int recordOffset, string name, char typeChar,Type representationType, int fieldLength, int decimalCount)
			: base(columnId, recordOffset, name,typeChar, representationType, fieldLength, decimalCount)
		{
		}

		/// <summary>
		/// Tries to parse the input value into string format.
		/// </summary>
		/// <returns><c>true</c> if the string is not empty.</returns>
		public override bool TryParse(string trimmedText, out string cellValue)
		{
			// Null or empty text counts as a missing value rather than an empty string.
			if (string.IsNullOrEmpty(trimmedText))
			{
				cellValue = null;
				return false;
			}
			else
			{
				cellValue = trimmedText;
				return true;
			}
		}
	}

    /// <summary>
	/// Represents the column definition for a dBase real number column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class DoubleColumnInfo : ColumnInfo<double>
	{
		/// <summary>
		/// Constructs a double specific column information object.
		/// </summary>
		public DoubleColumnInfo(int columnId, int recordOffset, string name, char typeChar, Type representationType, int fieldLength, int decimalCount)
			: base(columnId, recordOffset, name,typeChar, representationType, fieldLength, decimalCount)
		{
		}

		/// <summary>
		/// Tries to parse the input value into a double value.
		/// </summary>
		/// <returns><c>true</c> if the string can be parsed into a double..</returns>
		public override bool TryParse(string trimmedText, out double cellValue)
		{	
			double localCellValue;
			var result = double.TryParse(trimmedText, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out localCellValue);
			if (result)
			{
				cellValue = localCellValue;
				return true;
			}
			else
			{
				cellValue = 0;
				return false;
			}
			
		}
	}

	/// <summary>
	/// Represents the column definition for a dBase integer column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class IntColumnInfo : ColumnInfo<int>
	{
		/// <summary>
		/// Constructs a Int specific column information object.
		/// </summary>
		public IntColumnInfo(int columnId, int recordOffset, string name, char typeChar,Type representationType, int fieldLength, int decimalCount)
			: base(columnId, recordOffset, name,typeChar, representationType, fieldLength, decimalCount)
		{
		}

		/// <summary>
		/// Tries to parse the input value into a <see cref="int"/>.
		/// </summary>
		/// <returns><c>true</c> if the value can be parsed into an int.</returns>
		public override bool TryParse(string trimmedText, out int cellValue)
		{
			int localCellValue;

			// Float style allows a decimal point and exponent, but a value with a nonzero fraction
			// or outside the int range fails and yields 0.
			var result = int.TryParse(trimmedText, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out localCellValue);

			if (result)
			{
				cellValue = localCellValue;
				return true;
			}
			else
			{
				cellValue = 0;
				return false;
			}

		}
	}

	/// <summary>
	/// Represents the column definition for a dBase DateTime column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class DateTimeColumnInfo : ColumnInfo<DateTime>
	{
		/// <summary>
		/// Constructs a DateTime specific column information object.
		/// </summary>
		public DateTimeColumnInfo(int columnId, int recordOffset, string name,char typeChar, Type representationType, int fieldLength, int decimalCount)
			: base(columnId, recordOffset, name,typeChar, representationType, fieldLength, decimalCount)
		{
		}

		/// <summary>
		/// Tries to parse the input value into a <see cref="DateTime"/>.
		/// </summary>
		/// <returns><c>true</c> if the value can be parsed into a DateTime.</returns>
		public override bool TryParse(string trimmedText, out DateTime cellValue)
		{

			DateTime localCellValue;
			// Dates must be exactly eight digits in year, month, day order, for example
			// "20240131"; any other text fails and yields the default DateTime.
			var result = DateTime.TryParseExact(trimmedText, "yyyyMMdd",
				CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out localCellValue);

			if (result)
			{
				cellValue = localCellValue;
				return true;
			}
			else
			{
				cellValue = default(DateTime);
				return false;
			}
		}
	}

	/// <summary>
	/// Represents the column definition for an undefined dBase column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class UndefinedColumnInfo : ColumnInfo<object>
	{
		/// <summary>
		/// Constructs an undefined specific column information object.
		/// </summary>
		public UndefinedColumnInfo(int columnId, int recordOffset, string name, char typeChar, Type representationType, int fieldLength, int decimalCount)
			: base(columnId, recordOffset, name,typeChar, representationType, fieldLength, decimalCount)
		{
		}

		/// <summary>
		/// Tries to parse an undefined column.
		/// </summary>
		/// <returns><c>false</c> since undefined columns cannot contain values.</returns>
		public override bool TryParse(string trimmedText, out object cellValue)
		{
			cellValue = null;
			return false;
		}
	}
}
