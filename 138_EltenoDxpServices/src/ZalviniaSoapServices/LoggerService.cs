#pragma warning disable 1591

namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2013/13/actionlog.xsd", ConfigurationName="LoggerService")]
    internal interface LoggerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        logResponse log(LogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<logResponse> logAsync(LogRequest request);
    }
}

#pragma warning restore 1591
