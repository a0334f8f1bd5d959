namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>What a library search looks for.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    public partial class SearchParameters
    {
        private string searchExpressionField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string searchExpression
        {
            get
            {
                return this.searchExpressionField;
            }
            set
            {
                this.searchExpressionField = value;
            }
        }
    }
}
