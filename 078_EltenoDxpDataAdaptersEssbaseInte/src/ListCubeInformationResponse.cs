using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for <see cref="CubeInformation"/>, to be deserialized when listing the cube information.
    /// </summary>
    internal class ListCubeInformationResponse : Response
    {
        public const byte HeaderByte = 7;

        public ListCubeInformationResponse(CubeInformation cubeInformation)
        {
            // Not null-checked; Write calls WriteOn on this value.
            CubeInformation = cubeInformation;
        }

        public ListCubeInformationResponse(BinaryReader reader)
        {
            CubeInformation = new CubeInformation(reader);
        }

        public CubeInformation CubeInformation { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            // CubeInformation writes no header of its own, so this header byte is the only one.
            CubeInformation.WriteOn(writer);
        }
    }
}
