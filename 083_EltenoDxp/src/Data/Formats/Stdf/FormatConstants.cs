/*
 * Gathers the fixed strings and the one separator character that make up the text metadata syntax:
 * terminators, the escapes that start header and comment lines, and attribute names paired with
 * their allowed identifier values.
 */
namespace Elteno.Dxp.Data.Formats.Stdf
{
    internal sealed class FormatConstants
    {
        public const string ValueTerminator = ";";
        /// <summary>
        /// Always a carriage return followed by a line feed, whatever platform the code runs on,
        /// unlike Environment.NewLine.
        /// </summary>
        public const string LineTerminator = "\r\n";
        public const string HeaderLineEscape = "\\!";
        public const string CommentLineEscape = "\\*";
        public const string FileTypeAttribute = "filetype";
        public const string FileTypeIdentifier = "Elteno.DataFormat.Text";

        public const string VersionAttribute = "version";
        public const string VersionOneIdentifier = "1.0";
        public const string VersionTwoIdentifier = "2.0";

        public const string PropertyAttribute = "property";

        public const string CategoryAttribute = "category";
        public const string CategoryTableIdentifier = "Table";
        public const string CategoryColumnIdentifier = "Column";

        public const string TypeAttribute = "type";
        public const string ValueAttribute = "value";

        /// <summary>
        /// Declared as a char rather than a string, so it fits char overloads such as IndexOf(char)
        /// and Split.
        /// </summary>
        public const char AssignmentSeparator = '=';

        /// <summary>
        /// The Byte Order Mark for text encoded as UTF-8.
        /// </summary>
        public const string Utf8Bom = "\x00EF\x00BB\x00BF";
    }
}
