using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A schema given as XML, with its key fields. A response without key fields leaves an
    /// empty list.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="schema-xml-type")]
    public class schemaxmltype
    {
        [XmlArrayAttribute("key-fields")]
        [XmlArrayItemAttribute("key-field", IsNullable=false)]
        public string[] keyFields { get; set; } = new string[0];

        [XmlTextAttribute()]
        public string Value { get; set; }

    }
}
