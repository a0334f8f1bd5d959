using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A version number with its text form.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="version-type")]
    public class versiontype
    {
        [XmlAttributeAttribute("version-number")]
        public long versionnumber { get; set; }

        [XmlAttributeAttribute("version-string")]
        public string versionstring { get; set; }

    }
}
