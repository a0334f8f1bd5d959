using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// The server's answer to a request that returns no data: success, or failure with its error.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("simple-response", Namespace="", IsNullable=false)]
    public class simpleresponse
    {
        [XmlElementAttribute("error")]
        public errortype error { get; set; }

        [XmlAttributeAttribute()]
        public responsestatustype status { get; set; }

    }
}
