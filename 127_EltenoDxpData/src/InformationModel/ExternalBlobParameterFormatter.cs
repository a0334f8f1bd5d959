using System;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Blob parameter formatter for values that the user sees and enters: the bytes of a blob as
    /// base64 text; white space in entered text is ignored.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class ExternalBlobParameterFormatter : DataFormatterBase
    {
        internal ExternalBlobParameterFormatter()
            : base()
        {
            // Just exist so that we get the right accessibility
        }

        /// <summary>
        /// Formats the blob for display.
        /// </summary>
        /// <param name="o">the BinaryLargeObject (or byte array)</param>
        /// <returns>the bytes as base64 text, empty for no blob</returns>
        public override string Format(object o)
        {
            BinaryLargeObject blob = o as BinaryLargeObject;
            byte[] bytes = blob != null ? blob.GetBytes() : o as byte[];
            return bytes == null ? string.Empty : Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Parses base64 text, as the user entered it, into a blob.
        /// </summary>
        /// <param name="s">string to parse</param>
        /// <returns>a BinaryLargeObject</returns>
        public override object Parse(string s)
        {
            // Convert.FromBase64String skips white space, so text copied with line breaks parses.
            return BinaryLargeObject.Create(Convert.FromBase64String(s.Trim()));
        }
    }
}
