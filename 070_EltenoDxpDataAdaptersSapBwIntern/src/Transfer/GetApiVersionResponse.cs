/*
 * Returns the version text as one string after the header byte. The reading constructor expects
 * the header byte to be consumed already.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class GetApiVersionResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 121;

        #endregion

        public GetApiVersionResponse(String versionMessage)
        {
            VersionMessage = versionMessage;
        }

        public GetApiVersionResponse(BinaryReader reader)
        {
            VersionMessage = reader.ReadString();
        }

        #region Public properties

        public String VersionMessage { get; private set; }

        #endregion
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(GetApiVersionResponse.HeaderByte);

            // A null message is sent as an empty string, so the receiver never gets null.
            writer.Write(VersionMessage ?? String.Empty);
        }
    }
}
