using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// One query parameter of an HTTP alert action: its name and value.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class queryparameterkeyvaluetypeQueryparameter
    {
        [XmlAttributeAttribute("query-key")]
        public string querykey { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }

    }
}
