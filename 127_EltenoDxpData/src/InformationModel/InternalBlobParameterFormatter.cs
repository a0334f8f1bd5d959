using System;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Blob parameter formatter for internal use: the bytes of a blob as base64 text.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class InternalBlobParameterFormatter : DataFormatterBase
    {
        internal InternalBlobParameterFormatter()
            : base()
        {
            // Just exist so that we get the right accessibility
        }

        /// <summary>
        /// Formats the blob into an internal representation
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
        /// Parses base64 text into a blob.
        /// </summary>
        /// <param name="s">string to parse</param>
        /// <returns>a BinaryLargeObject</returns>
        public override object Parse(string s)
        {
            return BinaryLargeObject.Create(Convert.FromBase64String(s));
        }
    }
}
