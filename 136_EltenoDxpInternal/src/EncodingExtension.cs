using System.Text;

namespace Elteno.Dxp.Internal
{
    /// <summary>
    /// Extends the default .NET Encoding class.
    /// </summary>
    internal static class EncodingExtension
    {
        /// <summary>
        /// Use to get an Encoding object for the specified code page
        /// </summary>
        /// <param name="codepage"></param>
        /// <returns></returns>
        public static Encoding GetEncoding(int codepage)
        {
            // Throws for code pages that the platform does not provide.
            return Encoding.GetEncoding(codepage);
        }
    }
}
