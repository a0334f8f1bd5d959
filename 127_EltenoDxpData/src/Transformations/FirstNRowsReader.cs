/*
 * Wraps another reader and passes through at most the first max of its rows, sharing the input's
 * columns and result properties. An internal counter tracks how many rows have been passed, and
 * reset clears that counter and rewinds the input.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Transformations
{
	internal sealed class FirstNRowsReader : DataRowReader
	{
        readonly DataRowReader input;
        readonly bool ownsInput;
        readonly int max;
        int index = 0;

        public FirstNRowsReader(DataRowReader input, int max, bool ownsInput = false)
        {
            this.input = input;
            this.max = max;
            this.ownsInput = ownsInput;
        }

        internal override ulong MaxRowsThatWillBeProduced => (ulong)max;

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return input.Columns;
		}

		/// <inheritdoc />
		protected override ResultProperties GetResultPropertiesCore()
		{
			return input.ResultProperties;
        }

        /// <summary>
        /// The input is advanced before the limit is checked. With max = 2, calls one and two
        /// return true, and call three reads a third input row, finds index 3 &gt; 2, rewinds the
        /// input and returns false.
        /// </summary>
        protected override bool MoveNextCore()
        {
            if (!input.MoveNext())
            {
                input.Reset();
                return false;
            }

            index++;

            if (index > max)
            {
                input.Reset();
                return false;
            }

            return true;
        }

        protected override void ResetCore()
        {
            this.index = 0;
            input.Reset();
        }

        /// <summary>
        /// The wrapped reader is disposed only when the constructor was told this reader owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && ownsInput)
                input.Dispose();
            base.Dispose(disposing);
        }
	}
}
