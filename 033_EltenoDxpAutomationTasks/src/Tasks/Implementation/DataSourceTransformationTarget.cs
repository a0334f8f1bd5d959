using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// The configuration for the data-source we want to transform to.
    /// </summary>
    [EltenoInternal]
    public sealed class DataSourceTransformationTarget : IComparable<DataSourceTransformationTarget>, IXmlSerializable
    {
        private const string ConnectionStringLocalName = "ConnectionString";
        private const string PasswordLocalName = "Password";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DataSourceTransformationTarget()
        {
        }

        /// <summary>
        /// Gets or sets the connection string to use for the transformation.
        /// </summary>
        public string? ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the password to use for the transformation.
        /// </summary>
        public string? Password { get; set; }

        /// <summary>
        /// Used for sorting.
        /// </summary>
        /// <param name="other">Other factor to compare to. </param>
        /// <returns>-1, 0, 1 for less than, equal, greater than. </returns>
        public int CompareTo(DataSourceTransformationTarget? other)
        {
            if (other == null)
            {
                return 1;
            }

            // Connection string is the first sort key, and password only breaks ties between equal
            // connection strings.
            int result = string.Compare(ConnectionString, other.ConnectionString, StringComparison.OrdinalIgnoreCase);
            if (result == 0)
            {
                // The password is also compared case-insensitively, so passwords that differ only
                // in letter case count as equal.
                result = string.Compare(Password, other.Password, StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Equality check.
        /// </summary>
        /// <param name="obj">Other argument to compare to. </param>
        /// <returns>True or False. </returns>
        public override bool Equals(object? obj)
        {
            var target = obj as DataSourceTransformationTarget;
            if (target == null)
            {
                return false;
            }

            // This must match CompareTo: two targets are equal only when both fields match without
            // regard to case.
            return string.Equals(ConnectionString, target.ConnectionString, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Password, target.Password, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator ==(DataSourceTransformationTarget? left, DataSourceTransformationTarget? right)
        {
            if (left is null || right is null)
            {
                return left is null && right is null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator !=(DataSourceTransformationTarget? left, DataSourceTransformationTarget? right) => !(left == right);

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator <(DataSourceTransformationTarget? left, DataSourceTransformationTarget? right) => !(left == right) && (null == left || left.CompareTo(right) < 0);

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator >(DataSourceTransformationTarget? left, DataSourceTransformationTarget? right) => !(left == right) && (null != left && left.CompareTo(right) > 0);

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator <=(DataSourceTransformationTarget? left, DataSourceTransformationTarget? right) => left < right || left == right;

        /// <summary>
        /// Compare operands
        /// </summary>
        /// <returns>True or False</returns>
        public static bool operator >=(DataSourceTransformationTarget? left, DataSourceTransformationTarget? right) => left > right || left == right;

        /// <summary>
        /// Returns the hash code of the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Hash the same fields as Equals, ignoring case, so that equal targets share a hash code.
            return (ConnectionString == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(ConnectionString))
                ^ (Password == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Password));
        }

        /// <summary>
        /// Returns an XmlSchema.
        /// </summary>
        /// <returns>Null</returns>
        public XmlSchema? GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates a DataSourceTransformationTarget from a XML-serialized form.
        /// </summary>
        /// <param name="reader"> XmlReader instance </param>
        /// <exception cref = "ArgumentNullException" > <paramref name="reader"/> is <b>null</b>.</exception>
        public void ReadXml(XmlReader reader)
        {
            Robustness.ValidateArgumentNotNull(nameof(reader), reader);

            // Both child elements are optional but must come in this order: ConnectionString, then
            // Password.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }

            if (reader.IsStartElement(ConnectionStringLocalName))
            {
                ConnectionString = reader.ReadElementString(ConnectionStringLocalName);
            }

            if (reader.IsStartElement(PasswordLocalName))
            {
                // The password is kept as raw inner XML, not as text, so that an encrypted XML
                // payload survives a round trip.
                string? password = reader.ReadInnerXml();
                if (password != null)
                {
                    // Whitespace around the markup is trimmed so that indentation added by the
                    // writer does not change the stored value.
                    password = password.Trim();
                }

                Password = password;
            }

            // If an unexpected element comes before the end tag, this call throws an XmlException.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes an XML-serialized version of this object.
        /// </summary>
        /// <param name="writer">The Xml writer instance.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <b>null</b>.</exception>
        public void WriteXml(XmlWriter writer)
        {
            Robustness.ValidateArgumentNotNull(nameof(writer), writer);

            // Null fields are left out of the XML, and ReadXml then leaves them null.
            if (ConnectionString != null)
            {
                writer.WriteElementString(ConnectionStringLocalName, ConnectionString);
            }

            if (Password != null)
            {
                writer.WriteStartElement(PasswordLocalName);

                // An empty or whitespace-only password is written as an empty element, which reads
                // back as an empty string, not null.
                if (!string.IsNullOrEmpty(Password.Trim()))
                {
                    // The password is parsed as XML and written as child nodes, so it must be
                    // well-formed markup such as Encrypt produces.
                    SafeXmlHelper.LoadXmlDocumentFromExplicitXml(Password).WriteContentTo(writer);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The empty transformation uses an empty connection string and a null password; IsEmpty
        /// returns true for it.
        /// </summary>
        internal static DataSourceTransformationTarget CreateEmpty() => new()
        {
            ConnectionString = string.Empty,
            Password = null
        };

        internal bool IsEmpty()
        {
            // After trimming, whitespace-only values count as empty. For example, "  " and null
            // both make IsEmpty true.
            var normalizedConnectionString = ConnectionString?.Trim();
            var normalizedPassword = Password?.Trim();

            return string.IsNullOrEmpty(normalizedConnectionString) && string.IsNullOrEmpty(normalizedPassword);
        }

    }
}
