using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for exception information, to be deserialized when an exception has occurred.
    /// </summary>
    internal class ErrorResponse : Response
    {
        /// <summary>
        /// Header byte marking an error reply, so readers can tell it apart from a normal response.
        /// </summary>
        public const byte HeaderByte = 127;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="errorCode">a Java Error code or zero if not an Error (applies only to the JEssbase9 stand-alone process)</param>
        public ErrorResponse(long errorCode)
        {
            ErrorCode = errorCode;
            // The message is empty so the written string is never null.
            ErrorMessage = string.Empty;
        }

        public ErrorResponse(Exception exception)
        {
            ErrorCode = 0;
            // Concatenating with an empty string gives the exception's ToString text, or empty for
            // a null exception.
            ErrorMessage = exception + string.Empty;
        }

        public ErrorResponse(BinaryReader reader)
        {
            // Code first, then message, matching Write.
            ErrorCode = reader.ReadInt64();
            ErrorMessage = reader.ReadString();
        }

        /// <summary>
        /// a Java Error code or zero if not an Error (applies only to the JEssbase9 stand-alone process)
        /// </summary>
        public long ErrorCode { get; private set; }

        /// <summary>
        /// A string representation of the exception.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(ErrorCode);
            writer.Write(ErrorMessage);
        }
    }
}
