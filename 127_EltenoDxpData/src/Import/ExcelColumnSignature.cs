/*
 * Holds, for one worksheet column, candidate names and data types from several sources: the name
 * row, a generated name, user input, the type row and heuristics. Two selector properties,
 * ColumnNameSource and DataTypeSource, decide which candidate ColumnName and DataType return.
 * ExternalColumnName ignores both selectors and any user-defined name.
 */
using System;

namespace Elteno.Dxp.Data.Import
{
    internal class ExcelColumnSignature
    {
        private int columnIndex;
        private string nameRowColumnName;
        private string generatedColumnName;
        private string userDefinedColumnName;
        private ExcelInformationSource columnNameSource;
        private DataType typeRowDataType;
        private DataType userDefinedDataType;
        private DataType heuristicsDataType;
        private ExcelInformationSource dataTypeSource;

        public ExcelColumnSignature()
        {
        }

        public int ColumnIndex
        {
            get { return columnIndex; }
            set { columnIndex = value; }
        }

        public string NameRowColumnName
        {
            get { return nameRowColumnName; }
            set { nameRowColumnName = value; }
        }

        public string GeneratedColumnName
        {
            get { return generatedColumnName; }
            set { generatedColumnName = value; }
        }

        public string UserDefinedColumnName
        {
            get { return userDefinedColumnName; }
            set { userDefinedColumnName = value; }
        }

        public ExcelInformationSource ColumnNameSource
        {
            get { return columnNameSource; }
            set { columnNameSource = value; }
        }

        public DataType TypeRowDataType
        {
            get { return typeRowDataType; }
            set { typeRowDataType = value; }
        }

        public DataType UserDefinedDataType
        {
            get { return userDefinedDataType; }
            set { userDefinedDataType = value; }
        }

        public DataType HeuristicsDataType
        {
            get { return heuristicsDataType; }
            set { heuristicsDataType = value; }
        }

        public ExcelInformationSource DataTypeSource
        {
            get { return dataTypeSource; }
            set { dataTypeSource = value; }
        }

        /// <summary>
        /// Picks the type that matches DataTypeSource. The Generated source always gives String,
        /// whatever the stored types are. Any other source, including NameRow, throws
        /// InvalidOperationException, so DataTypeSource must be set before this is read.
        /// </summary>
        public DataType DataType
        {
            get
            {
                if (DataTypeSource == ExcelInformationSource.UserDefined)
                {
                    return UserDefinedDataType;
                }
                if (DataTypeSource == ExcelInformationSource.TypeRow)
                {
                    return TypeRowDataType;
                }
                if (DataTypeSource == ExcelInformationSource.Heuristics)
                {
                    return HeuristicsDataType;
                }
                if (DataTypeSource == ExcelInformationSource.Generated)
                {
                    return DataType.String;
                }
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Picks the name that matches ColumnNameSource. TypeRow and Heuristics are not valid
        /// sources for a name and throw, as does any other value not handled above.
        /// </summary>
        public string ColumnName
        {
            get
            {
                if (ColumnNameSource == ExcelInformationSource.UserDefined)
                {
                    return UserDefinedColumnName;
                }
                if (ColumnNameSource == ExcelInformationSource.NameRow)
                {
                    return NameRowColumnName;
                }
                if (ColumnNameSource == ExcelInformationSource.Generated)
                {
                    return GeneratedColumnName;
                }
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Uses the name-row name if it is not null or empty, otherwise the generated name. For
        /// example, a null NameRowColumnName with GeneratedColumnName "Column 3" gives "Column 3".
        /// A user-defined name is never used here.
        /// </summary>
        public string ExternalColumnName
        {
            get
            {
                string name = NameRowColumnName;
                if (String.IsNullOrEmpty(name))
                {
                    name = GeneratedColumnName;
                }
                return name;
            }
        }
    }
}
