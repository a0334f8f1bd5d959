/*
 * Sends the names of a request pipe and a response pipe as two length-prefixed strings after the
 * command byte. The reading constructor starts at the first name, so the command byte must be
 * consumed already.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class CreateOperationsHandlerRequest
    {
        #region Constants

        public const byte CommandByte = 122;

        #endregion

        public CreateOperationsHandlerRequest(String requestPipeName, String responsePipeName)
        {
            RequestPipeName = requestPipeName;
            ResponsePipeName = responsePipeName;
        }

        public CreateOperationsHandlerRequest(BinaryReader reader)
        {
            RequestPipeName = reader.ReadString();
            ResponsePipeName = reader.ReadString();
        }

        #region Public properties

        public String RequestPipeName { get; private set; }

        public String ResponsePipeName { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(CreateOperationsHandlerRequest.CommandByte);

            // Null names are sent as empty strings and arrive as empty strings, never as null.
            writer.Write(RequestPipeName ?? String.Empty);
            writer.Write(ResponsePipeName ?? String.Empty);
        }
    }
}
