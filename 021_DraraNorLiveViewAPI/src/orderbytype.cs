using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// The order of a query's rows: the sort fields, each with its direction, in sort order.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="order-by-type")]
    public class orderbytype
    {
        [XmlElementAttribute("directions")]
        public orderbytypeDirections[] directions { get; set; }

    }
}
