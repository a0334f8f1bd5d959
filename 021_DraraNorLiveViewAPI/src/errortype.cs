using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// An error the server reports: its code and detail text.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="error-type")]
    public class errortype
    {
        [XmlAttributeAttribute("code")]
        public int code { get; set; }

        [XmlElementAttribute("detail")]
        public string detail { get; set; }

    }
}
