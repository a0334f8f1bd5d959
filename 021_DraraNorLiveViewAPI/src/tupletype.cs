using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A tuple as the polling client receives it.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="tuple-type")]
    public class tupletype
    {
    }
}
