using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// One parameter of a Java alert action: its key and value.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class alertruleActionExecjavaParameter
    {
        [XmlAttributeAttribute("key")]
        public string key { get; set; }

        [XmlTextAttribute()]
        public string Value { get; set; }

    }
}
