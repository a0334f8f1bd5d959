using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// One sort field of an order-by and its direction.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class orderbytypeDirections
    {
        [XmlAttributeAttribute("field")]
        public string field { get; set; }

        [XmlAttributeAttribute("direction")]
        public orderbytypeDirectionsDirection direction { get; set; }

    }
}
