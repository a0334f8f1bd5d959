namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System.IO;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// The header that starts a binary table stream: the four bytes "SBDF" followed by the major
    /// and the minor version of the format.
    /// </summary>
    public sealed class SbdfFileHeader
    {
        /// <summary>
        /// The major version that this code writes and reads.
        /// </summary>
        public const byte CurrentMajorVersion = 1;

        /// <summary>
        /// The minor version that this code writes.
        /// </summary>
        public const byte CurrentMinorVersion = 0;

        private static readonly byte[] Magic = { (byte)'S', (byte)'B', (byte)'D', (byte)'F' };

        private SbdfFileHeader(byte majorVersion, byte minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        /// <summary>
        /// Gets the major version of the stream.
        /// </summary>
        public byte MajorVersion { get; }

        /// <summary>
        /// Gets the minor version of the stream.
        /// </summary>
        public byte MinorVersion { get; }

        /// <summary>
        /// Writes the header of the current version.
        /// </summary>
        public static void WriteCurrentVersion(BinaryWriter writer)
        {
            Robustness.ValidateNotNull("writer", writer);
            writer.Write(Magic);
            writer.Write(CurrentMajorVersion);
            writer.Write(CurrentMinorVersion);
        }

        /// <summary>
        /// Reads the header; throws a <see cref="System.FormatException"/> when the stream does
        /// not start with a header of a version this code reads.
        /// </summary>
        public static SbdfFileHeader Read(BinaryReader reader)
        {
            if (!TryRead(reader, out SbdfFileHeader header))
            {
                throw Robustness.FormatException("The stream does not start with a supported SBDF header.");
            }

            return header;
        }

        /// <summary>
        /// Reads the header; returns false when the stream does not start with a header of a
        /// version this code reads.
        /// </summary>
        public static bool TryRead(BinaryReader reader, out SbdfFileHeader header)
        {
            Robustness.ValidateNotNull("reader", reader);
            header = null;
            byte[] magic = reader.ReadBytes(Magic.Length);
            if (magic.Length != Magic.Length)
            {
                return false;
            }

            for (int i = 0; i < Magic.Length; i++)
            {
                if (magic[i] != Magic[i])
                {
                    return false;
                }
            }

            byte[] version = reader.ReadBytes(2);
            if (version.Length != 2 || version[0] != CurrentMajorVersion)
            {
                return false;
            }

            header = new SbdfFileHeader(version[0], version[1]);
            return true;
        }
    }
}
