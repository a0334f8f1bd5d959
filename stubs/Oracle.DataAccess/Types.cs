// A stand-in for the ODP.NET value types (Oracle.DataAccess.Types), written from the callers in
// the Oracle adapter: each wraps the .NET value it stands for and converts as ODP.NET does.
using System;
using System.Data.SqlTypes;
using System.Text;

namespace Oracle.DataAccess.Types
{
	/// <summary>An Oracle NUMBER (up to 38 digits; here held as a .NET decimal).</summary>
	public struct OracleDecimal : IEquatable<OracleDecimal>, INullable
	{
		private readonly bool hasValue;

		public OracleDecimal(decimal value)
		{
			Value = value;
			hasValue = true;
		}

		/// <summary>Gets whether this is the database NULL (a default instance).</summary>
		public bool IsNull => !hasValue;

		/// <summary>Gets the value.</summary>
		public decimal Value { get; }

		/// <summary>Rounds the value to the given number of significant digits.</summary>
		public static OracleDecimal SetPrecision(OracleDecimal value, int precision)
		{
			if (value.Value == 0m) return value;
			int magnitude = (int)Math.Floor(Math.Log10((double)Math.Abs(value.Value))) + 1;
			int decimals = precision - magnitude;
			if (decimals >= 0) return new OracleDecimal(Math.Round(value.Value, Math.Min(decimals, 28), MidpointRounding.AwayFromZero));
			decimal factor = (decimal)Math.Pow(10, -decimals);
			return new OracleDecimal(Math.Round(value.Value / factor, MidpointRounding.AwayFromZero) * factor);
		}

		public static implicit operator OracleDecimal(decimal value) => new OracleDecimal(value);
		public static implicit operator OracleDecimal(int value) => new OracleDecimal(value);
		public static explicit operator decimal(OracleDecimal value) => value.Value;
		public static explicit operator int(OracleDecimal value) => (int)value.Value;
		public static explicit operator long(OracleDecimal value) => (long)value.Value;
		public static explicit operator double(OracleDecimal value) => (double)value.Value;
		public static explicit operator float(OracleDecimal value) => (float)value.Value;
		public static bool operator ==(OracleDecimal left, OracleDecimal right) => left.Value == right.Value;
		public static bool operator !=(OracleDecimal left, OracleDecimal right) => left.Value != right.Value;
		public bool Equals(OracleDecimal other) => Value == other.Value;
		public override bool Equals(object obj) => obj is OracleDecimal other && Equals(other);
		public override int GetHashCode() => Value.GetHashCode();
		public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>An Oracle character value.</summary>
	public struct OracleString : IEquatable<OracleString>, INullable
	{
		private readonly bool hasValue;

		public OracleString(string value)
		{
			Value = value;
			hasValue = true;
		}

		/// <summary>Gets whether this is the database NULL (a default instance).</summary>
		public bool IsNull => !hasValue;

		/// <summary>Gets the value.</summary>
		public string Value { get; }

		/// <summary>Gets the characters as UTF-16 (little endian) bytes.</summary>
		public byte[] GetUnicodeBytes() => Encoding.Unicode.GetBytes(Value ?? string.Empty);

		public static explicit operator string(OracleString value) => value.Value;
		public bool Equals(OracleString other) => string.Equals(Value, other.Value, StringComparison.Ordinal);
		public override bool Equals(object obj) => obj is OracleString other ? Equals(other) : obj is string text && string.Equals(Value, text, StringComparison.Ordinal);
		public override int GetHashCode() => Value?.GetHashCode() ?? 0;
		public override string ToString() => Value;
	}

	/// <summary>An Oracle DATE.</summary>
	public struct OracleDate : INullable
	{
		private readonly bool hasValue;

		public OracleDate(DateTime value)
		{
			Value = value;
			hasValue = true;
		}

		/// <summary>Gets whether this is the database NULL (a default instance).</summary>
		public bool IsNull => !hasValue;

		/// <summary>Gets the value.</summary>
		public DateTime Value { get; }

		public static explicit operator DateTime(OracleDate value) => value.Value;
	}

	/// <summary>An Oracle TIMESTAMP.</summary>
	public struct OracleTimeStamp : INullable
	{
		private readonly bool hasValue;

		public OracleTimeStamp(DateTime value)
		{
			Value = value;
			hasValue = true;
		}

		/// <summary>Gets whether this is the database NULL (a default instance).</summary>
		public bool IsNull => !hasValue;

		/// <summary>Gets the value.</summary>
		public DateTime Value { get; }

		public static explicit operator DateTime(OracleTimeStamp value) => value.Value;
	}

	/// <summary>An Oracle INTERVAL DAY TO SECOND.</summary>
	public struct OracleIntervalDS : INullable
	{
		private readonly bool hasValue;

		public OracleIntervalDS(TimeSpan value)
		{
			Value = value;
			hasValue = true;
		}

		/// <summary>Gets whether this is the database NULL (a default instance).</summary>
		public bool IsNull => !hasValue;

		/// <summary>Gets the value.</summary>
		public TimeSpan Value { get; }

		public static explicit operator TimeSpan(OracleIntervalDS value) => value.Value;
	}

	/// <summary>An Oracle RAW value.</summary>
	public struct OracleBinary : INullable
	{
		private readonly bool hasValue;

		public OracleBinary(byte[] value)
		{
			Value = value;
			hasValue = true;
		}

		/// <summary>Gets whether this is the database NULL (a default instance).</summary>
		public bool IsNull => !hasValue;

		/// <summary>Gets the bytes.</summary>
		public byte[] Value { get; }
	}

	/// <summary>An Oracle CLOB or NCLOB.</summary>
	public sealed class OracleClob : INullable
	{
		public OracleClob(string value)
		{
			Value = value;
		}

		/// <summary>Gets whether this is the database NULL.</summary>
		public bool IsNull => Value == null;

		/// <summary>Gets the characters.</summary>
		public string Value { get; }
	}

	/// <summary>An Oracle BLOB.</summary>
	public sealed class OracleBlob : INullable
	{
		public OracleBlob(byte[] value)
		{
			Value = value;
		}

		/// <summary>Gets whether this is the database NULL.</summary>
		public bool IsNull => Value == null;

		/// <summary>Gets the bytes.</summary>
		public byte[] Value { get; }
	}

	/// <summary>An Oracle BFILE (a file on the server).</summary>
	public sealed class OracleBFile : INullable
	{
		public OracleBFile(byte[] value)
		{
			Value = value;
		}

		/// <summary>Gets whether this is the database NULL.</summary>
		public bool IsNull => Value == null;

		/// <summary>Gets the bytes of the file.</summary>
		public byte[] Value { get; }
	}
}
