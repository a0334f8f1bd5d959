using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// The server's answer to a send-tuple: the response tuple as JSON, or an error.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("send-tuple-response", Namespace="", IsNullable=false)]
    public class sendtupleresponse
    {
        [XmlElementAttribute("error")]
        public sendtupleerrortype error { get; set; }

        [XmlElementAttribute("json-tuple-result")]
        public string jsontupleresult { get; set; }

    }
}
