namespace Elteno.Dxp.Data.Adapters.Odbc.API {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResultLimitation", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd")]
    internal enum ResultLimitation {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Top = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Limit = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RowNum = 2,
    }
}
