using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Request to start or to drop the named tables.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("start-drop-tables-request", Namespace="", IsNullable=false)]
    public class startdroptablesrequest
    {
        [XmlAttributeAttribute("is-start")]
        public bool isStart { get; set; }

        [XmlElementAttribute("table")]
        public string[] tables { get; set; }

    }
}
