/*
 * Reports a failure with a category, an integer code, a message and a flag saying whether the
 * client must be recreated. On the wire the header byte is followed by the category as an Int32,
 * the code, the message string and the flag. The reading constructor expects the header byte to be
 * consumed already.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class ErrorResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 127;

        #endregion

        /// <summary>
        /// InvalidClient keeps its default of false with this constructor.
        /// </summary>
        public ErrorResponse(ErrorCategory category, int errorCode, String errorMessage)
        {
            Category = category;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ErrorResponse(String errorMessage)
        {
            // Errors built from a message alone are classed as SapBwClient with code 0 and do not
            // invalidate the client.
            Category = Transfer.ErrorCategory.SapBwClient;
            ErrorCode = 0;
            ErrorMessage = errorMessage;
            InvalidClient = false;
        }

        public ErrorResponse(Exception exception) : this(exception, false)
        {}

        public ErrorResponse(Exception exception, bool invalidateClient)
        {
            Category = Transfer.ErrorCategory.SapBwClient;
            ErrorCode = 0;
            // Concatenating with an empty string turns a null exception into an empty message
            // instead of null. Otherwise the full ToString output, including the stack trace, is
            // sent.
            ErrorMessage = exception?.ToString() + String.Empty;
            InvalidClient = invalidateClient;
        }

        public ErrorResponse(BinaryReader reader)
        {
            int category = reader.ReadInt32();
            // An integer outside the defined ErrorCategory values is rejected with an IOException.
            // A corrupt or misaligned stream therefore fails here instead of producing an
            // undefined enum value.
            if (!Enum.IsDefined(typeof(ErrorCategory), category))
            {
                throw new IOException($"{category} is not a valid error category");
            }
            Category = (ErrorCategory)Enum.ToObject(typeof(ErrorCategory), category);
            ErrorCode = reader.ReadInt32();
            ErrorMessage = reader.ReadString();
            InvalidClient = reader.ReadBoolean();
        }

        #region Public properties
        /// <summary>
        /// Field to determine what part of the process the error resulted from, this gives extra information so the adapter can act on required error checking levels
        /// </summary>
        public ErrorCategory Category { get; private set; }

        public Int32 ErrorCode { get; private set; }

        public String ErrorMessage { get; private set; }
        
        /// <summary>
        /// Field used to flag that the SSB client has died and must be recreated
        /// </summary>
        public bool InvalidClient { get; private set; }
        #endregion
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(ErrorResponse.HeaderByte);

            writer.Write((int)Category);
            writer.Write(ErrorCode);
            writer.Write(ErrorMessage ?? String.Empty);
            writer.Write(InvalidClient);
        }
    }
}
