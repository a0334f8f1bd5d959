using System.Text;
using Elteno.Dxp.Data.Access.Odbc;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Reads one cell as character data into a reusable buffer whose size is fixed at construction,
    /// then passes the resulting text to the subclass.
    /// </summary>
    internal abstract class StringConsumer : ICellConsumer<string>
    {
        private readonly IOdbcDriverManager driverManager;
        private readonly StringBuilder buffer;

        protected StringConsumer(int bufferSize, IOdbcDriverManager driverManager) 
        {
            this.driverManager = driverManager;
            this.buffer = new StringBuilder(bufferSize);
        }

        public void Consume(Handle statementHandle, int index)
        {

            int occupiedLength = 0;
            var extractionCode = driverManager.GetStringData(statementHandle,
                index, (short)SqlCType.Char, buffer, buffer.Capacity, ref occupiedLength);

            // An error code throws here, before the buffer contents are used.
            ExceptionHelper.ThrowIfError(extractionCode, driverManager, HandleType.Statement, statementHandle);

            // A null cell writes nothing to the buffer and is passed on as null; otherwise the
            // result is whatever the driver wrote during this call.
            ConsumeExtracted(occupiedLength == Constants.SQL_NULL_DATA ? null : buffer.ToString(), index);
        }

        public abstract void ConsumeExtracted(string data, int index);
    }
}
