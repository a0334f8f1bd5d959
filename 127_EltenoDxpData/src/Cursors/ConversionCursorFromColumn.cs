/*
 * Exposes a column's values converted to another data type. The conversion happens lazily: each
 * read of CurrentValue or CurrentDataValue converts the input cursor's current value again through
 * the result type's converter, using the input type's formatter and the result type's invariant
 * formatter. Values the converter rejects with the caught exceptions come out as null instead of
 * throwing.
 */
using System;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Data.Cursors
{
    internal sealed class ConversionCursorFromColumn<T> : DataValueCursor<T>
    {
        /// <summary>
        /// A single DataValue is reused for every conversion, so each read overwrites what an
        /// earlier read returned.
        /// </summary>
        readonly DataValue currentDataValue;
        readonly IDataFormatter inputFormatter;
        readonly IDataFormatter resultFormatter;
        readonly IConverter resultConverter;
        readonly DataValueCursor inputCursor;
        readonly DataType resultDataType;
        readonly DataType inputDataType;

        internal ConversionCursorFromColumn(DataType inputDataType, DataType resultDataType , DataValueCursor inputCursor)
        {
            this.resultDataType = resultDataType;
            this.inputDataType = inputDataType;
            inputFormatter = inputDataType.Formatter;
            resultFormatter = resultDataType.InvariantFormatter;
            resultConverter = resultDataType.Converter;
            this.inputCursor = inputCursor;
            currentDataValue = DataValue.Create<T>();
        }

        internal override DataType DataType => resultDataType;

        public override T CurrentValue
        {
            get
            {
                var result = ConvertCurrentInput();
                return (T) result.ValidValue;
            }
        }

        /// <summary>
        /// This reflects only the input's validity. A valid input whose conversion yields null or
        /// fails still reports true here, while CurrentDataValue holds a null value.
        /// </summary>
        public override bool IsCurrentValueValid => inputCursor.CurrentDataValue.HasValidValue;

        public override DataValue CurrentDataValue
        {
            get { return ConvertCurrentInput(); }
        }

        /// <summary>
        /// A null input, a null converter result, and a FormatException, OverflowException or
        /// InvalidCastException all end in SetNullValue; any other exception propagates to the
        /// caller.
        /// </summary>
        private DataValue ConvertCurrentInput()
        {
            if (inputCursor.IsCurrentValueValid)
            {
                try
                {
                    var resultValueAsObject = resultConverter.ConvertValue(inputCursor.CurrentDataValue.ValidValue, inputFormatter, resultFormatter, inputDataType, resultDataType);
                    if (resultValueAsObject != null)
                    {
                        currentDataValue.ValidValue = resultValueAsObject;
                    }
                    else
                    {
                        currentDataValue.SetNullValue();
                    }
                }
                catch (FormatException)
                {
                    currentDataValue.SetNullValue();
                }
                catch (OverflowException)
                {
                    currentDataValue.SetNullValue();    
                }
                catch (InvalidCastException)
                {
                    currentDataValue.SetNullValue();    
                }
            }
            else
            {
                currentDataValue.SetNullValue();
            }

            return currentDataValue;
        }
    }
}
