using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// What the server tells a new session about itself: the capabilities it has, each named by a
    /// class path whose last part, after '$', is the capability.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("connection-info", Namespace="", IsNullable=false)]
    public class LiveViewConnectionInfo
    {
        [XmlArrayAttribute("capabilities")]
        [XmlArrayItemAttribute("capability", IsNullable=false)]
        public string[] capabilities { get; set; } = new string[0];

    }
}
