#pragma warning disable 1591

namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/09/login.xsd", ConfigurationName="LoginService")]
    internal interface LoginService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LoginWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void logout();
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task logoutAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LoginWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        loginResponse login(LoginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loginResponse> loginAsync(LoginRequest request);
    }
}

#pragma warning restore 1591
