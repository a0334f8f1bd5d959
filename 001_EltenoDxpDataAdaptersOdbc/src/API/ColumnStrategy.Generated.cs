namespace Elteno.Dxp.Data.Adapters.Odbc.API {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ColumnStrategy", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd")]
    internal enum ColumnStrategy {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Default = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Query = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Catalog = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InformationSchema = 3,
    }
}
