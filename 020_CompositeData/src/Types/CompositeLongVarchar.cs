/*
 * Holds a nullable LONGVARCHAR value and exposes it as a string through ICompositeValue, mapped to
 * DbType.String. SetDSInfo adds this type's descriptive row to a data-type schema table.
 */
using System;
using System.Data;
using Composite.Data.CompositeClient;

namespace Composite.Data.Types
{
	internal struct CompositeLongVarchar : ICompositeValue
	{

		readonly string mValue;
		readonly bool isNull;
		readonly int mLength;
		/// <summary>
		/// Constructory for CompositeLongVarchar with null values
		/// </summary>
		/// <param name="isNull">if isNull == true then the value is set to NULL</param>
		public CompositeLongVarchar(bool isNull)
		{
			this.isNull = isNull;
			// A null value still holds an empty string, so Value returns "" rather than null;
			// callers must check IsNull.
			mValue = "";
			mLength = 0;
		}

		public CompositeLongVarchar(string val)
		{
			isNull = false;
			mValue = val;
			// A null val throws a NullReferenceException here. Otherwise the length is cached, so
			// "abc" gives 3.
			mLength = val.Length;
		}

		public bool IsNull
		{
			get { return isNull; }
		}

		CompositeDbType ICompositeValue.CompositeDbType
		{
			get { return CompositeDbType.LONGVARCHAR; }
		}

		DbType ICompositeValue.DbType
		{
			get { return DbType.String; }
		}

		object ICompositeValue.Value
		{
			get { return mValue; }
		}

		public string Value
		{
			get { return mValue; }
		}

		Type ICompositeValue.SystemType
		{
			get { return typeof(string); }
		}

		string ICompositeValue.CompositeTypeName
		{
			get { return "LONGVARCHAR"; }
		}

		internal static void SetDSInfo(DataTable dsTable)
		{
			// The caller's table must already define every column set below, or the row indexer
			// throws. Each call adds one more row, so calling it twice lists the type twice.
			DataRow newRow = dsTable.NewRow();

			newRow["TypeName"] = "LONGVARCHAR";
			newRow["ProviderDbType"] = CompositeDbType.LONGVARCHAR; ;
			newRow["ColumnSize"] = 0; ;

			newRow["CreateFormat"] = "String";
			newRow["CreateParameters"] = null;
			newRow["DataType"] = "string";
			newRow["IsAutoincrementable"] = false;
			newRow["IsBestMatch"] = true;
			newRow["IsCaseSensitive"] = false;
			newRow["IsFixedLength"] = true;
			newRow["IsFixedPrecisionScale"] = true;
			newRow["IsLong"] = false;
			newRow["IsNullable"] = true;
			newRow["IsSearchable"] = true;
			newRow["IsSearchableWithLike"] = false;
			newRow["IsUnsigned"] = false;
			newRow["MaximumScale"] = 0;
			newRow["MinimumScale"] = 0;
			newRow["IsConcurrencyType"] = DBNull.Value;
			newRow["IsLiteralsSupported"] = false;
			newRow["LiteralPrefix"] = null;
			newRow["LiteralSuffix"] = null;
			newRow["NativeDataType"] = null;
			dsTable.Rows.Add(newRow);
		}
	}
}
