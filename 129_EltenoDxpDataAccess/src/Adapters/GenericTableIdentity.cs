using System;
using System.Xml;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Identifies a source table by its name alone, for data sources where the name is unique.
    /// The name is written as the text of the table element.
    /// </summary>
    [DataAccessApi]
    public sealed class GenericTableIdentity : TableIdentity
    {
        /// <summary>
        /// Creates a table identity for the table with the given name.
        /// </summary>
        /// <param name="name">The name of the table.</param>
        public GenericTableIdentity(string name)
        {
            this.Name = name ?? string.Empty;
        }

        /// <summary>
        /// Creates a table identity from its serialized XML, the name being the element's text.
        /// </summary>
        /// <param name="tableElement">The table element.</param>
        public GenericTableIdentity(XmlElement tableElement)
            : this(tableElement.InnerText)
        {
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Two identities are equal when their names are equal (ordinal comparison).
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is GenericTableIdentity other && string.Equals(this.Name, other.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Gets the hash code of the name.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(this.Name);
        }

        /// <summary>
        /// Writes the name as the text of the table element.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteString(this.Name);
        }
    }
}
