using System;
using System.Data;
using System.Data.Common;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// A named parameter of a CompositeCommand. Its CompositeDbType is what the statements send
    /// to the server; ColumnIndex is its 1-based position, kept up to date by the
    /// CompositeParameterCollection it belongs to.
    /// </summary>
    public sealed class CompositeParameter : DbParameter, ICloneable
    {
        private string parameterName = "";
        private object value;
        private CompositeDbType compositeDbType = CompositeDbType.VARCHAR;
        private bool typeSet;
        private ParameterDirection direction = ParameterDirection.Input;
        private string sourceColumn = "";

        public CompositeParameter()
        {
        }

        /// <summary>
        /// Takes the database type from the value, as when DbType is never set.
        /// </summary>
        public CompositeParameter(string parameterName, object value)
        {
            this.parameterName = parameterName;
            Value = value;
        }

        public CompositeParameter(string parameterName, CompositeDbType dbType)
        {
            this.parameterName = parameterName;
            CompositeDbType = dbType;
        }

        public CompositeParameter(string parameterName, CompositeDbType dbType, int size)
            : this(parameterName, dbType)
        {
            Size = size;
        }

        public CompositeParameter(string parameterName, CompositeDbType dbType, int size, string sourceColumn)
            : this(parameterName, dbType, size)
        {
            SourceColumn = sourceColumn;
        }

        /// <summary>
        /// The collection that holds this parameter, or null.
        /// </summary>
        internal CompositeParameterCollection Collection { get; set; }

        /// <summary>
        /// 1-based position of the parameter in its collection.
        /// </summary>
        internal int ColumnIndex { get; set; }

        public CompositeDbType CompositeDbType
        {
            get { return compositeDbType; }
            set
            {
                compositeDbType = value;
                typeSet = true;
            }
        }

        public override DbType DbType
        {
            get { return ToDbType(compositeDbType); }
            set { CompositeDbType = ToCompositeDbType(value); }
        }

        public override ParameterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value ?? ""; }
        }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get { return sourceColumn; }
            set { sourceColumn = value ?? ""; }
        }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        /// <summary>
        /// Setting a value before any type was set takes the type from the value.
        /// </summary>
        public override object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                if (!typeSet && value != null && !(value is DBNull))
                {
                    compositeDbType = ToCompositeDbType(value.GetType());
                }
            }
        }

        public override void ResetDbType()
        {
            typeSet = false;
            compositeDbType = value == null || value is DBNull ? CompositeDbType.VARCHAR : ToCompositeDbType(value.GetType());
        }

        /// <summary>
        /// A copy with the same name, type, value and mapping, held by no collection.
        /// </summary>
        public object Clone()
        {
            CompositeParameter copy = (CompositeParameter) MemberwiseClone();
            copy.Collection = null;
            return copy;
        }

        public override string ToString()
        {
            return parameterName;
        }

        private static CompositeDbType ToCompositeDbType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return CompositeDbType.BOOLEAN;
                case TypeCode.Byte:
                case TypeCode.SByte: return CompositeDbType.TINYINT;
                case TypeCode.Int16: return CompositeDbType.SMALLINT;
                case TypeCode.Int32: return CompositeDbType.INTEGER;
                case TypeCode.Int64: return CompositeDbType.BIGINT;
                case TypeCode.Single: return CompositeDbType.REAL;
                case TypeCode.Double: return CompositeDbType.DOUBLE;
                case TypeCode.Decimal: return CompositeDbType.DECIMAL;
                case TypeCode.DateTime: return CompositeDbType.TIMESTAMP;
                case TypeCode.Char: return CompositeDbType.CHAR;
                case TypeCode.String: return CompositeDbType.VARCHAR;
            }
            return type == typeof(byte[]) ? CompositeDbType.VARBINARY : CompositeDbType.OTHER;
        }

        private static CompositeDbType ToCompositeDbType(DbType type)
        {
            switch (type)
            {
                case DbType.Boolean: return CompositeDbType.BOOLEAN;
                case DbType.Byte:
                case DbType.SByte: return CompositeDbType.TINYINT;
                case DbType.Int16:
                case DbType.UInt16: return CompositeDbType.SMALLINT;
                case DbType.Int32:
                case DbType.UInt32: return CompositeDbType.INTEGER;
                case DbType.Int64:
                case DbType.UInt64: return CompositeDbType.BIGINT;
                case DbType.Single: return CompositeDbType.REAL;
                case DbType.Double: return CompositeDbType.DOUBLE;
                case DbType.Currency:
                case DbType.Decimal: return CompositeDbType.DECIMAL;
                case DbType.VarNumeric: return CompositeDbType.NUMERIC;
                case DbType.Date: return CompositeDbType.DATE;
                case DbType.Time: return CompositeDbType.TIME;
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset: return CompositeDbType.TIMESTAMP;
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength: return CompositeDbType.CHAR;
                case DbType.Binary: return CompositeDbType.VARBINARY;
                case DbType.Xml: return CompositeDbType.SQLXML;
                case DbType.Object: return CompositeDbType.OTHER;
                default: return CompositeDbType.VARCHAR;
            }
        }

        private static DbType ToDbType(CompositeDbType type)
        {
            switch (type)
            {
                case CompositeDbType.BIT:
                case CompositeDbType.BOOLEAN: return DbType.Boolean;
                case CompositeDbType.TINYINT: return DbType.Byte;
                case CompositeDbType.SMALLINT: return DbType.Int16;
                case CompositeDbType.INTEGER: return DbType.Int32;
                case CompositeDbType.BIGINT: return DbType.Int64;
                case CompositeDbType.REAL: return DbType.Single;
                case CompositeDbType.FLOAT:
                case CompositeDbType.DOUBLE: return DbType.Double;
                case CompositeDbType.NUMERIC:
                case CompositeDbType.DECIMAL: return DbType.Decimal;
                case CompositeDbType.DATE: return DbType.Date;
                case CompositeDbType.TIME: return DbType.Time;
                case CompositeDbType.TIMESTAMP: return DbType.DateTime;
                case CompositeDbType.CHAR: return DbType.StringFixedLength;
                case CompositeDbType.BINARY:
                case CompositeDbType.VARBINARY:
                case CompositeDbType.LONGVARBINARY:
                case CompositeDbType.BLOB: return DbType.Binary;
                case CompositeDbType.SQLXML: return DbType.Xml;
                case CompositeDbType.OTHER:
                case CompositeDbType.NULL: return DbType.Object;
                default: return DbType.String;
            }
        }
    }
}
