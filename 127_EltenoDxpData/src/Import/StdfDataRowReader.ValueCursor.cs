/*
 * Per-column cursor that StdfDataRowReader fills through ISetValue.SetValue. Null markers and
 * plain null become null values, error values become null and are reported once per column, and
 * for binary columns a non-empty byte array is wrapped as a BinaryLargeObject. Any other value is
 * cast to T.
 */
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import;

internal sealed partial class StdfDataRowReader
{
    private class ParsedValueCursor<T> : DataValueCursor<T>, ISetValue
    {
        private readonly PartialDataLoadReport loadReport;

        private readonly string columnName;

        private readonly DataType dataType;

        private readonly StdfValueType valueType;

        private readonly DataValue<T> dataValue;

        public ParsedValueCursor(StdfValueType valueType, PartialDataLoadReport loadReport, string columnName)
        {
            this.valueType = valueType;
            this.loadReport = loadReport;
            this.columnName = columnName;
            dataType = MapValueTypeToDataType(valueType);
            dataValue = DataValue.Create<T>();
            // Starts from the value type's null marker, so the cursor reads as null before the
            // first row.
            SetValue(valueType.NullValue);
        }

        public override DataValue CurrentDataValue => dataValue;

        public override T CurrentValue => dataValue.ValidValue;

        public override bool IsCurrentValueValid => dataValue.HasValidValue;

        internal override DataType DataType => dataType;

        public void SetValue(object value)
        {
            // Null is checked before errors, so a null marker is never reported as an error.
            if (valueType.IsNullValue(value) || value == null)
            {
                dataValue.SetNullValue();
            }
            else if (valueType.IsErrorValue(value))
            {
                dataValue.SetNullValue();
                loadReport.AddErrorOncePerColumn(columnName, valueType.GetErrorString(value));
            }
            else if (dataType == DataType.Binary)
            {
                byte[] array = (byte[])value;
                // An empty byte array gives a null value rather than an empty object.
                if (array.Length == 0)
                {
                    dataValue.SetNullValue();
                    return;
                }
                object value2 = BinaryLargeObject.Create(array);
                dataValue.ValidValue = (T)value2;
            }
            else
            {
                // The cast holds because CreateCursor chooses T from the same value type's
                // representation type.
                dataValue.ValidValue = (T)value;
            }
        }
    }

    /// <summary>
    /// Lets MoveNextCore set values on cursors without knowing each cursor's T.
    /// </summary>
    private interface ISetValue
    {
        void SetValue(object value);
    }
}
