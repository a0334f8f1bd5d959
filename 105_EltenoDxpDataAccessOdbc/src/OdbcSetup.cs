/*
 * Reads all entries of a named DSN from odbc.ini through the ODBC installer function
 * SQLGetPrivateProfileStringW. ReadDsnProperties first asks for the section's key list and splits
 * it on nulls. It then asks once per key for its value, reusing one 1024-character buffer for
 * every call.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class OdbcSetup
    {
        /// <summary>
        /// Uses the native OdbcSetup library to read the properties of a DSN.
        /// </summary>
        /// <param name="dsnName">The name of the DSN.</param>
        /// <returns>A dictionary containing the key value pairs in the DSN.</returns>
        internal static IDictionary<string, string> ReadDsnProperties(string dsnName)
        {
            // A null entry makes the native call return all key names of the section instead of a
            // single value.
            const string intitialSection = null, keyInitialValue = "";

            const string filename = "odbc.ini";

            // Results longer than the buffer are cut by the native call. The buffer is not cleared
            // between calls, so each value is read only up to its first null.
            char[] buffer = new char[1024];
            var result = new Dictionary<string, string>();

            //Get the keys
            SqlGetPrivateProfileString(dsnName, intitialSection, keyInitialValue, buffer, buffer.Length, filename);

            var keys = SplitNullSeparatedString(buffer);

            foreach (var key in keys)
            {
                SqlGetPrivateProfileString(dsnName, key, keyInitialValue, buffer, buffer.Length, filename);
                // Add throws ArgumentException if the key list contains the same name twice.
                result.Add(key, FromNullTerminatedCharArray(buffer));
            }

            return result;
        }

        internal static int SqlGetPrivateProfileString(
            string lpczSection, string lpczEntry, string lpczDefault, char[] retBuffer, int cbuffer, string filename)
        {
            // cbuffer is a count of characters, matching the char array length the callers pass.
            return NativeMethods.NativeSqlGetPrivateProfileString(lpczSection, lpczEntry, lpczDefault, retBuffer, cbuffer, filename);
        }

        private static string FromNullTerminatedCharArray(char[] content)
        {
            var result = new StringBuilder();
            // Copies characters up to the first null, giving the value as a managed string.
            for (var i = 0; i < content.Length - 1; i++)
            {
                if (content[i] == '\0')
                {
                    break;
                }

                result.Append(content[i]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Splits a null-separated list that ends with two nulls. Example: "a\0b\0\0" gives a and
        /// b; each null closes the current name, and a null directly after it ends the scan.
        /// </summary>
        private static List<string> SplitNullSeparatedString(char[] content)
        {
            var result = new List<string>();
            var builder = new StringBuilder();
            for (var i = 0; i < content.Length - 1; i++)
            {
                if (content[i] == '\0')
                {
                    result.Add(builder.ToString());
                    builder.Clear();
                    if (content[i + 1] == '\0')
                    {
                        break;
                    }
                }
                else
                {
                    builder.Append(content[i]);
                }
            }

            return result;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// The Unicode entry point is bound explicitly, with strings marshalled as UTF-16 and
            /// the char array filled in place.
            /// </summary>
            private const string OdbcSetupDllName = "odbccp32.dll";

            [DllImport(OdbcSetupDllName, EntryPoint = "SQLGetPrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true, ThrowOnUnmappableChar = false)]
            internal static extern int NativeSqlGetPrivateProfileString(
                [MarshalAs(UnmanagedType.LPWStr)] string lpczSection,
                [MarshalAs(UnmanagedType.LPWStr)] string lpczEntry,
                [MarshalAs(UnmanagedType.LPWStr)] string lpczDefault,
                char[] retBuffer,
                int cbuffer,
                [MarshalAs(UnmanagedType.LPWStr)] string filename);
        }
    }
}
