/*
 * Returns an environment report as one string after the header byte. The reading constructor reads
 * it back once that byte is consumed.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class GetEnvironmentReportResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 122;

        #endregion

        /// <summary>
        /// The parameter is named versionMessage but is stored as the environment report.
        /// </summary>
        public GetEnvironmentReportResponse(String versionMessage)
        {
            EnvironmentReport = versionMessage;
        }

        public GetEnvironmentReportResponse(BinaryReader reader)
        {
            EnvironmentReport = reader.ReadString();
        }

        #region Public properties

        public String EnvironmentReport { get; private set; }

        #endregion
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(GetEnvironmentReportResponse.HeaderByte);

            // Null becomes an empty string on the wire.
            writer.Write(EnvironmentReport ?? String.Empty);
        }
    }
}
