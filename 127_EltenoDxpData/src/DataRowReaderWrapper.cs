using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A wrapper to a DataRowReader. Used to replace the result properties and the column properties.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataRowReaderWrapper : DataRowReader
    {
        private readonly DataRowReader dataRowReader;
        private readonly ResultProperties resultProperties;

        public DataRowReaderWrapper(DataRowReader dataRowReader)
            : this(dataRowReader, new ResultProperties())
        { }

        public DataRowReaderWrapper(DataRowReader dataRowReader, ResultProperties additionalResultProperties)
        {
            Robustness.ValidateArgumentNotNull("dataRowReader", dataRowReader);
            //We need to handle the keywords property in a special way, and only the main keyword property: Let the library code handle it
            resultProperties = new ResultProperties();
            foreach (string key in dataRowReader.ResultProperties.PropertyNames)
            {
                object value = dataRowReader.ResultProperties.GetProperty(key);
                // The Keywords key is matched ignoring case, and its string value is turned into a
                // keyword list. A value that is not a string is passed on as null.
                if (key.Equals("Keywords", StringComparison.OrdinalIgnoreCase))
                {
                    value = LibraryPropertyCollection.MakeKeywordList(value as string);
                }

                resultProperties.SetProperty(key, value);
            }

            // We will also add the result properties from the lib files.
            foreach (var additionalResultPropertiesKey in additionalResultProperties.PropertyNames)
            {
                // This is the value already copied from the wrapped reader, including any keyword
                // conversion done above.
                object currentValue = resultProperties.GetProperty(additionalResultPropertiesKey);
                object additionalResultPropertiesValue = additionalResultProperties.GetProperty(additionalResultPropertiesKey);
                string additionalResultPropertiesString = additionalResultPropertiesValue as string;

                if (additionalResultPropertiesKey.Equals("Keywords", StringComparison.OrdinalIgnoreCase))
                {
                    // We need to handle the keywords property in a special way, and only the main keyword property: Let the library code handle it
                    additionalResultPropertiesValue = LibraryPropertyCollection.MakeKeywordList(additionalResultPropertiesValue as string);
                }
                else
                {
                    // We will also parse string properties by the library format specification. Use the data type formatter to parse the value.
                    // The currentValue should have a validValue with a type representing selected type, including its format.
                    object parsedValue;
                    // A string is parsed only when an existing value of a non-string type is
                    // present, using the formatter of that value's type. If parsing fails, the raw
                    // string is stored instead.
                    if (additionalResultPropertiesString != null && currentValue != null && !(currentValue is string) &&
                        DataType.FromImportType(currentValue.GetType()).Formatter.TryParse(additionalResultPropertiesString, out parsedValue))
                    {
                        additionalResultPropertiesValue = parsedValue;
                    }
                }

                // An additional property always overrides a same-named property from the wrapped
                // reader.
                resultProperties.SetProperty(additionalResultPropertiesKey, additionalResultPropertiesValue);
            }

            this.dataRowReader = dataRowReader;
        }

        internal override bool TryCreateCxxRepresentation(CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, Elteno.Dxp.Data.AsyncImport.PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
        {
            return dataRowReader.TryCreateCxxRepresentation(session, exclusiveStartRowIndex, maxRowsThatWillBeRead, pendingViewRequestsManager, out table);
        }

        internal override void DisableReset()
        {
            dataRowReader.DisableReset();
        }

        /// <summary>
        /// New column objects are built on every call. They share the wrapped columns' cursors, so
        /// reading through either side moves both.
        /// </summary>
        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>();
            foreach (DataRowReaderColumn column in dataRowReader.Columns)
            {
                var newProperties = new DataColumnProperties();
                foreach (string propertyName in column.Properties.PropertyNames)
                {
                    // Keywords are converted to a keyword list, and the key is matched ignoring
                    // case. All other properties are copied as they are.
                    if (propertyName.Equals("Keywords", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //We need to handle the keywords property in a special way, and only the main keyword property: Let the library code handle it.
                        IList<string> newKeywords = LibraryPropertyCollection.MakeKeywordList(column.Properties.GetProperty(propertyName) as string);
                        newProperties.SetProperty(propertyName, newKeywords);
                    }
                    else
                    {
                        newProperties.SetProperty(propertyName, column.Properties.GetProperty(propertyName));
                    }
                }
                // The internal constructor keeps the original column origin instead of marking the
                // column as API-created, and it still fills in any missing formatter or comparer.
                columns.Add(new DataRowReaderColumn(column.Name, column.DataType, newProperties, column.Cursor, column.ColumnOrigin));
            }            
            return columns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return resultProperties;
        }

        protected override bool MoveNextCore()
        {
            return dataRowReader.MoveNext();
        }

        protected override void ResetCore()
        {
            dataRowReader.Reset();
        }

        protected override void Dispose(bool disposing)
        {
            // The wrapper owns the wrapped reader, so disposing the wrapper also disposes it.
            base.Dispose(disposing);
            if (disposing)
            {
                dataRowReader.Dispose();
            }
        }
    }
}
