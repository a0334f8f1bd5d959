using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// One field substitution of an alert action: the field id and the text put in its place.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class fieldsubstitutionstypeField
    {
        [XmlAttributeAttribute("id")]
        public string id { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }

    }
}
