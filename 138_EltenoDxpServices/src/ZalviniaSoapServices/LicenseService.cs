#pragma warning disable 1591

namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/licenses.xsd", ConfigurationName="LicenseService")]
    internal interface LicenseService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LicenseWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        getLicensesResponse getLicenses(getLicenses request);
    }
    
}

#pragma warning restore 1591
