using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A table's schema and indices, for creating the table.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(TypeName="schema-and-indices")]
    public class schemaandindices
    {
        [XmlElementAttribute("indices")]
        public string indices { get; set; }

        [XmlElementAttribute("table-schema-string")]
        public string tableschemastring { get; set; }

    }
}
