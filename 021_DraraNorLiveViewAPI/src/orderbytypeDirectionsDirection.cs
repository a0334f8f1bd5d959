using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Sort direction of one order-by field.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true)]
    public enum orderbytypeDirectionsDirection
    {
        ASC,
        DESC,
    }
}
