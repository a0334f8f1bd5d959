using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// The semantic interpretations of one field of a table.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="field-interpretation-type")]
    public class fieldinterpretationtype
    {
        [XmlAttributeAttribute("field-name")]
        public string fieldname { get; set; }

        [XmlElementAttribute("semantic-interpretation")]
        public string[] semanticinterpretation { get; set; }

    }
}
