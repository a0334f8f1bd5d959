using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A query configuration as the server stores it, for example an alert rule's query: the table,
    /// the query string when one was given explicitly, and the query type.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="query")]
    public class query
    {
        [XmlAttributeAttribute("table")]
        public string table { get; set; }

        [XmlAttributeAttribute("query-type")]
        [DefaultValueAttribute(querytype.SNAPSHOT)]
        public querytype querytype { get; set; } = querytype.SNAPSHOT;

        [XmlElementAttribute("query-string")]
        public string querystring { get; set; }

    }
}
