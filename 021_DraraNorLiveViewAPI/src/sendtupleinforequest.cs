using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Request for the schemas of a DraraNor input stream and of its response output stream.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("send-tuple-info-request", Namespace="", IsNullable=false)]
    public class sendtupleinforequest
    {
        [XmlAttributeAttribute("draranor-server-uri")]
        public string draranorserveruri { get; set; }

        [XmlAttributeAttribute("target-input-stream-name")]
        public string targetinputstreamname { get; set; }

        [XmlAttributeAttribute("response-output-stream-name")]
        public string responseoutputstreamname { get; set; }

    }
}
