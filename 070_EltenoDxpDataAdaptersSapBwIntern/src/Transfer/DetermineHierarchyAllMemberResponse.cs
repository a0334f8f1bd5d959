/*
 * Returns the all member of a hierarchy as one string after the header byte. The reading
 * constructor expects that byte to be consumed already.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class DetermineHierarchyAllMemberResponse : Response
    {
        #region Constants

        public const byte HeaderByte = 10;

        #endregion

        /// <summary>
        /// Leaves Result null, which Write sends as an empty string.
        /// </summary>
        public DetermineHierarchyAllMemberResponse()
        {}


        public DetermineHierarchyAllMemberResponse(String allMember)
        {
            Result = allMember;
        }

        public DetermineHierarchyAllMemberResponse(BinaryReader reader)
        {
            Result = reader.ReadString();
        }

        #region Public properties

        public String Result { get; private set; }

        #endregion
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(DetermineHierarchyAllMemberResponse.HeaderByte);

            // A null result and an empty result both arrive as an empty string.
            writer.Write(Result ?? String.Empty);
        }
    }
}
