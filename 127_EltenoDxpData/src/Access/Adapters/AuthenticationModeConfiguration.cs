namespace Elteno.Dxp.Data.Access.Adapters
{
    using System.Xml.Serialization;

    using Elteno.Dxp.Internal;

	[EltenoInternal]
	[XmlType("adapters")]
    public class AuthenticationModeConfiguration
    {
        // Setups the schema used to parse the given XML stream.
        // The class layout should match this element.
		[XmlElement("adapter")]
        public AuthenticationModeConfigurationElement[] Adapters { get; set; }
    }

    /// <summary>
    /// One adapter entry in the config file, read as a name attribute and a mode attribute.
    /// </summary>
    [EltenoInternal]
    public class AuthenticationModeConfigurationElement
    {
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("mode")]
		public string Mode { get; set; }
    }
}
