/*
 * Carries a bool as an ICompositeValue reported as BOOLEAN and DbType.Boolean. It can also append
 * a row describing this type to a data source information table. Most interface members are
 * implemented explicitly, so on the struct itself only IsNull and the typed bool Value are
 * visible. Through the interface, Value returns the boxed bool.
 */
using System;
using System.Data;
using Composite.Data.CompositeClient;

namespace Composite.Data.Types
{
    internal struct CompositeBoolean : ICompositeValue
    {
        private readonly bool mValue;
        /// <summary>
        /// Never assigned true, so IsNull is always false.
        /// </summary>
        private readonly bool isNull;

        public CompositeBoolean(bool val)
        {
            isNull = false;
            mValue = val;
        }

        #region ICompositeValue Members

        public bool IsNull
        {
            get { return isNull; }
        }

        CompositeDbType ICompositeValue.CompositeDbType
        {
            get { return CompositeDbType.BOOLEAN; }
        }

        DbType ICompositeValue.DbType
        {
            get { return DbType.Boolean; }
        }

        Object ICompositeValue.Value
        {
            get { return mValue; }
        }

        public bool Value
        {
            get { return mValue; }
        }

        Type ICompositeValue.SystemType
        {
            get { return typeof (sbyte); }
        }

        string ICompositeValue.CompositeTypeName
        {
            get { return "BOOLEAN"; }
        }

        #endregion

        /// <summary>
        /// Appends one row describing this type to the given table. The table must already define
        /// every column named here, or the DataRow indexer throws. The row gives TINYINT as the
        /// type name and BOOLEAN as the create format, and maps the type to System.Boolean.
        /// </summary>
        internal static void SetDSInfo(DataTable dsTable)
        {
            DataRow row = dsTable.NewRow();
            row["TypeName"] = "TINYINT";
            row["ProviderDbType"] = CompositeDbType.BOOLEAN;
            row["ColumnSize"] = 0;
            row["CreateFormat"] = "BOOLEAN";
            row["CreateParameters"] = null;
            row["DataType"] = "System.Boolean";
            row["IsAutoincrementable"] = true;
            row["IsBestMatch"] = true;
            row["IsCaseSensitive"] = false;
            row["IsFixedLength"] = true;
            row["IsFixedPrecisionScale"] = true;
            row["IsLong"] = false;
            row["IsNullable"] = true;
            row["IsSearchable"] = true;
            row["IsSearchableWithLike"] = false;
            row["IsUnsigned"] = false;
            row["MaximumScale"] = 0;
            row["MinimumScale"] = 0;
            // Set to DBNull rather than a bool value.
            row["IsConcurrencyType"] = DBNull.Value;
            row["IsLiteralsSupported"] = false;
            row["LiteralPrefix"] = null;
            row["LiteralSuffix"] = null;
            row["NativeDataType"] = null;
            dsTable.Rows.Add(row);
        }
    }
}
