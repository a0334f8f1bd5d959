using System.IO;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Wrapper for information needed by the UI representation of the parse options.
    /// </summary>
    internal class TextDataSourceUIHelper
    {
        /// <summary>
        /// Bundles the open stream with the reader that has already parsed it, so the dialog can
        /// re-parse without opening the file again.
        /// </summary>
        private readonly Stream stream;
        private readonly TextDataReader reader;

        internal TextDataSourceUIHelper(Stream stream, TextDataReader reader)
        {
            this.stream = stream;
            this.reader = reader;
        }

        internal TextDataReader Reader
        {
            get { return this.reader; }
        }

        internal Stream Stream
        {
            get { return this.stream; }
        }
    }
}
