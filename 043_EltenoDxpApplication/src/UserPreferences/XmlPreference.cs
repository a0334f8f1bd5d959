using System;

namespace Elteno.Dxp.Application.UserPreferences
{
    /// <summary>
    /// A preference value that is an XML document, kept as its text; it is edited in the
    /// preferences through the type editor that the forms part registers for this type.
    /// </summary>
    [Serializable]
    internal sealed class XmlPreference
    {
        /// <summary>
        /// Creates a value holding <paramref name="xml"/>; null is kept as empty text.
        /// </summary>
        public XmlPreference(string xml)
        {
            this.Xml = xml ?? string.Empty;
        }

        /// <summary>
        /// Gets the XML text.
        /// </summary>
        public string Xml { get; }

        /// <summary>
        /// Returns the XML text.
        /// </summary>
        public override string ToString()
        {
            return this.Xml;
        }
    }
}
