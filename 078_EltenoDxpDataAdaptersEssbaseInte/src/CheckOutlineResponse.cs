using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for dimension names and aliases in an Essbase 9.3.1.0+ database, to be deserialized when
    /// calling checkOutline* from ICubeService.  DimensionNameData.cs is referenced by both the
    /// Essbase9 Elteno data adapter for .NET (client) and the JEssbase9 stand-alone process (server-side).  Ensure
    /// both versions are kept in sync.
    /// </summary>
    internal class CheckOutlineResponse : Response
    {
        /// <summary>
        /// Header byte that tells the reader this reply is a CheckOutlineResponse.
        /// </summary>
        public const byte HeaderByte = 8;

        public CheckOutlineResponse(bool hasAccountDimension, DimensionNameData[] dimensions)
        {
            HasAccountDimension = hasAccountDimension;
            // A null array becomes empty so Write can always emit a count of zero.
            DimensionNameDataArray = dimensions ?? Array.Empty<DimensionNameData>();
        }

        public CheckOutlineResponse(BinaryReader reader)
        {
            HasAccountDimension = reader.ReadBoolean();
            // The count is an Int32 followed by that many entries; a zero count gives an empty
            // array.
            var count = reader.ReadInt32();
            DimensionNameDataArray = new DimensionNameData[count];
            for(var i = 0; i < count; i++)
            {
                DimensionNameDataArray[i] = new DimensionNameData(reader);
            }
        }

        /// <summary>
        /// Provides the ordered list of dimensions (and their Aliases) from the most recently selected cube.
        /// </summary>
        public DimensionNameData[] DimensionNameDataArray { get; private set; }

        public bool HasAccountDimension { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(HasAccountDimension);
            // Length is written before the entries so the reader can size the array first.
            writer.Write(DimensionNameDataArray.Length);
            foreach (var dimensionNameData in DimensionNameDataArray)
            {
                dimensionNameData.Write(writer);
            }
        }
    }
}
