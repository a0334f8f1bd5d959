using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// An error the server reports for a send-tuple: its code and message.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="send-tuple-error-type")]
    public class sendtupleerrortype
    {
        [XmlAttributeAttribute("code")]
        public int code { get; set; }

        [XmlElementAttribute("message")]
        public string message { get; set; }

    }
}
