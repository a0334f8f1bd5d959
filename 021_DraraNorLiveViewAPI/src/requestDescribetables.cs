using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Request to describe the server's tables.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class requestDescribetables
    {
        [XmlAttributeAttribute("include-internal-fields")]
        public bool includeinternalfields { get; set; }

        [XmlAttributeAttribute("include-sys-tables")]
        public bool includesystables { get; set; }

    }
}
