using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A table made from a query on another table, with its indices.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="query-based-table")]
    public class querybasedtable
    {
        [XmlElementAttribute("indices")]
        public string indices { get; set; }

        [XmlElementAttribute("query")]
        public string query { get; set; }

        [XmlElementAttribute("query-target-table")]
        public string queryTargetTable { get; set; }

    }
}
