using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// One field of a schema given as a field list: its name and data type.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class schematypeField
    {
        [XmlAttributeAttribute("name")]
        public string name { get; set; }

        [XmlAttributeAttribute("type")]
        public datatype type { get; set; }

    }
}
