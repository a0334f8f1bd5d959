/*
 * Lists the data modes a vector can carry; each member's name is its XML value except the last.
 */
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public enum DataType
    {
        // basic vector modes
        character,

        integer,

        numeric,

        single,

        logical,

        // other
        complex,

        factor,

        timeDate,

        ordered,

        CLASS,

        NULL,

        /// <summary>
        /// Identifiers cannot contain spaces, so XmlEnum maps this member to the XML text "list or
        /// NULL".
        /// </summary>
        [XmlEnum("list or NULL")] list_or_NULL
    }
}
