using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Request to create a table, either from a schema and indices or from a query on another table.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("create-table-request", Namespace="", IsNullable=false)]
    public class createtablerequest
    {
        [XmlElementAttribute("schema-and-indices", typeof(schemaandindices))]
        [XmlElementAttribute("query-based-table", typeof(querybasedtable))]
        public object Item { get; set; }

        [XmlAttributeAttribute("table-name")]
        public string tablename { get; set; }

        [XmlAttributeAttribute()]
        public string description { get; set; }

    }
}
