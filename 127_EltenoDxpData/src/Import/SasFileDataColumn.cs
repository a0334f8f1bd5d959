using System;
using System.Runtime.Serialization;
using Microsoft.Interop.ADO;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents a column in a SAS file
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal class SasFileDataColumn : ISerializable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SasFileDataColumn));

        private readonly DataType dataType;
        private readonly string sasDataType;
        private readonly string sasFormatString;
        private readonly string name;
        private readonly string description;
        private readonly int columnIndex;

        /// <summary>
        /// Data type of column, as defined by Elteno.Dxp.Data.
        /// </summary>
        public DataType DataType
        {
            get { return dataType; }
        }
	
        /// <summary>
        /// Column type; this is the representation type of Elteno.Dxp.Data DataType.
        /// This is used while reading the column from the SAS data set.
        /// </summary>
        public Type Type
        {
            get
            {
                // The reader compares this against typeof(DateTime) to decide whether GetDateTime
                // converts the value.
                return this.dataType.RepresentationType;
            }
        }

        /// <summary>
        /// SAS data type.
        /// </summary>
        public string SasDataType
        {
            get { return sasDataType; }
        }

        /// <summary>
        /// SAS format string.
        /// </summary>
        public string SasFormatString
        {
            get { return sasFormatString; }
        }

        /// <summary>
        /// Column name
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Column description
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Column index
        /// </summary>
        public int ColumnIndex
        {
            get { return columnIndex; }
        }

        /// <summary>
        /// Constructor for SasFileDataColumn
        /// </summary>
        /// <param name="name">Column name</param>
        /// <param name="description">Column description</param>
        /// <param name="dataType">Column type</param>
        /// <param name="sasDataType">SAS data type</param>
        /// <param name="sasFormatString">SAS format string</param>
        /// <param name="columnIndex">Column index</param>
        public SasFileDataColumn(string name, string description,
            DataType dataType,
            string sasDataType, string sasFormatString, int columnIndex)
        {
            this.dataType = dataType;
            this.sasDataType = sasDataType;
            this.sasFormatString = sasFormatString;
            this.name = name;
            this.description = description;
            this.columnIndex = columnIndex;
        }

        #region ISerializable Members

        /// <summary>
        /// The keys and value kinds must match GetObjectData. DataType is stored by name and
        /// restored through DataType.FromName.
        /// </summary>
        private SasFileDataColumn(SerializationInfo info, StreamingContext context)
        {
            name = info.GetString("Name");
            description = info.GetString("Description");
            string newDataType = info.GetString("DataType");
            dataType = DataType.FromName(newDataType);
            sasDataType = info.GetString("SasDataType");
            sasFormatString = info.GetString("SasFormatString");
            columnIndex = info.GetInt32("ColumnIndex");
        }

        /// <summary>
        /// Gets object data
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", name);
            info.AddValue("Description", description);
            // Only the DataType name is written, so it must resolve through DataType.FromName when
            // loaded.
            info.AddValue("DataType", dataType.Name);
            info.AddValue("SasDataType", sasDataType);
            info.AddValue("SasFormatString", sasFormatString);
            info.AddValue("ColumnIndex", columnIndex);
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Factory method for creating column.
        /// </summary>
        /// <param name="mapToEltenoTypes">Should SAS format be taken into account</param>
        /// <param name="fieldDataType">Field data type</param>
        /// <param name="fieldFormatString">Field format string</param>
        /// <param name="fieldName">Field name</param>
        /// <param name="fieldDescription">Field description</param>
        /// <param name="fieldIndex">Field index</param>
        /// <returns>Column based upon given arguments</returns>
        internal static SasFileDataColumn Create(bool mapToEltenoTypes, DataTypeEnum fieldDataType,
            object fieldFormatString, object fieldName, object fieldDescription, int fieldIndex)
        {
            Type columnType = null;

            // fieldName is cast without a null check; the reader calls Create only for non-null
            // names.
            string columnName = (string)fieldName;
            string sasFormatString = String.Empty;
            string columnDescription = String.Empty;

            DataType columnDataType = DataType.Undefined;
            string columnSasDataType = String.Empty;

            // Data description
            if (!SasFileUtilities.IsNull(fieldDescription))
            {
                // A missing description falls back to the column name, so the reader always has a
                // description to make unique.
                columnDescription = (string)fieldDescription;
            }
            else
            {
                columnDescription = columnName;
            }

            // SAS data format type from SAS metadata, informational purpose only:
            columnSasDataType = DataType.FromImportType(SasFileUtilities.AdoTypeToNetType(fieldDataType)).ToString();

            // Updated SAS formatting and correcting types
            if (mapToEltenoTypes && !(SasFileUtilities.IsNull(fieldFormatString)))
            {
                try
                {
                    // A format name that is not a string raises InvalidCastException. The catch
                    // below then clears the format and falls back to the ADO type.
                    sasFormatString = (string)fieldFormatString;
                    columnType = SasFileUtilities.SasFormatToType(sasFormatString);

                    if (columnType != null)
                    {
                        columnDataType = DataType.FromImportType(columnType);
                        // Date, date-time and time formats all map to typeof(DateTime), so the SAS
                        // format is used to refine the DataType.
                        if (columnType == typeof(DateTime))
                        {
                            SasDataType sasDataType = SasFileUtilities.GetSasDataType(sasFormatString);
                            if (sasDataType == Import.SasDataType.Date)
                            {
                                columnDataType = Data.DataType.Date;
                            }
                            else if (sasDataType == Import.SasDataType.DateTime)
                            {
                                columnDataType = Data.DataType.DateTime;
                            }
                            else if (sasDataType == Import.SasDataType.Time)
                            {
                                columnDataType = Data.DataType.Time;
                            }
                        }
                    }
                    else
                    {
                        // An unrecognized format keeps sasFormatString but takes the ADO field
                        // type.
                        columnType = SasFileUtilities.AdoTypeToNetType(fieldDataType);
                        columnDataType = DataType.FromImportType(SasFileUtilities.AdoTypeToNetType(fieldDataType));
                    }
                }
                catch (InvalidCastException)
                {
                    // Retaining previous type.
                    sasFormatString = String.Empty;
                    columnType = SasFileUtilities.AdoTypeToNetType(fieldDataType);
                    columnDataType = DataType.FromImportType(SasFileUtilities.AdoTypeToNetType(fieldDataType));
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(Localization.Format("Unable to read SAS formatting for column '{0}'.",columnName));
                    }
                }
            }
            else
            {
                // With mapping off or no format, the format string stays empty and only the ADO
                // type counts.
                sasFormatString = string.Empty;
                columnType = SasFileUtilities.AdoTypeToNetType(fieldDataType);
                columnDataType = DataType.FromImportType(SasFileUtilities.AdoTypeToNetType(fieldDataType));
            }
            // fieldIndex becomes ColumnIndex, the real index the reader uses for Fields and
            // actualColumns.
            return new SasFileDataColumn(columnName, columnDescription, columnDataType, columnSasDataType, sasFormatString, fieldIndex);
        }
        #endregion Factory methods
    }
}
