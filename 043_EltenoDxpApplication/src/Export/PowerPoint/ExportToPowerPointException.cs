/*
 * A sealed, serializable exception with the usual parameterless, message and inner-exception
 * constructors; the private constructor lets runtime serialization rebuild it from serialized
 * state.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
    [Serializable]
    internal sealed class ExportToPowerPointException : Exception
    {
        public ExportToPowerPointException(string message) : base(message) { }

        public ExportToPowerPointException() { }

        public ExportToPowerPointException(string message, Exception innerException) : base(message, innerException) { }

        private ExportToPowerPointException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
