namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System;
 
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ConfigurationName="PreferenceService")]
    internal interface PreferenceService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getPreferencesResponse getPreferences(Elteno.Dxp.Services.ZalviniaSoapServices.getPreferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getPreferencesResponse> getPreferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getPreferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesResponse setPreferences(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesResponse> setPreferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjectsResponse synchronizePreferenceObjects(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjects request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjectsResponse> synchronizePreferenceObjectsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjects request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjectsResponse setPreferenceObjects(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjects request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjectsResponse> setPreferenceObjectsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjects request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferencesResponse synchronizePreferences(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferencesResponse> synchronizePreferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipalResponse setPreferencesForPrincipal(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipalResponse> setPreferencesForPrincipalAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="PreferenceWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObjectResponse getDefaultGroupPreferenceObject(Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObject request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObjectResponse> getDefaultGroupPreferenceObjectAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObject request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public enum PlatformType {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        LINUX,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        WINDOWS,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        WINDOWS_X86,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        WINDOWS_X64,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        SUNOS,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        OSX,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        UNIVERSAL,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", ConfigurationName="QueryManagerService")]
    internal interface QueryManagerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.setDataSourceCredentialsResponse setDataSourceCredentials(Elteno.Dxp.Services.ZalviniaSoapServices.setDataSourceCredentials request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setDataSourceCredentialsResponse> setDataSourceCredentialsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setDataSourceCredentials request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForIdResponse getJobSpecForId(Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForId request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForIdResponse> getJobSpecForIdAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForId request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForLinkResponse getJobSpecForLink(Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForLink request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForLinkResponse> getJobSpecForLinkAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getJobSpecForLink request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getJobStatusResponse getJobStatus(Elteno.Dxp.Services.ZalviniaSoapServices.getJobStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getJobStatusResponse> getJobStatusAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getJobStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        Elteno.Dxp.Services.ZalviniaSoapServices.closeJobResponse closeJob(Elteno.Dxp.Services.ZalviniaSoapServices.closeJob request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.closeJobResponse> closeJobAsync(Elteno.Dxp.Services.ZalviniaSoapServices.closeJob request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.openJobExResponse openJobEx(Elteno.Dxp.Services.ZalviniaSoapServices.openJobEx request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.openJobExResponse> openJobExAsync(Elteno.Dxp.Services.ZalviniaSoapServices.openJobEx request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getDataBlockResponse getDataBlock(Elteno.Dxp.Services.ZalviniaSoapServices.getDataBlock request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getDataBlockResponse> getDataBlockAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getDataBlock request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getNamedParameterReferencesResponse getNamedParameterReferences(Elteno.Dxp.Services.ZalviniaSoapServices.getNamedParameterReferences request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getNamedParameterReferencesResponse> getNamedParameterReferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getNamedParameterReferences request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public enum PropertyName {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        None,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Title,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Modified,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Created,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Accessed,
        
        [System.Xml.Serialization.XmlEnumAttribute("Content-size")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Contentsize,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Description,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public enum SortMode {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Ascending,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Descending,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", ConfigurationName="TcsLibraryService")]
    internal interface TcsLibraryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getAccountItemsResponse getAccountItems(Elteno.Dxp.Services.ZalviniaSoapServices.getAccountItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getAccountItemsResponse> getAccountItemsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getAccountItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getItemsResponse getItems(Elteno.Dxp.Services.ZalviniaSoapServices.getItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getItemsResponse> getItemsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.sharedByMeResponse sharedByMe(Elteno.Dxp.Services.ZalviniaSoapServices.sharedByMe request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.sharedByMeResponse> sharedByMeAsync(Elteno.Dxp.Services.ZalviniaSoapServices.sharedByMe request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.sharedWithMeResponse sharedWithMe(Elteno.Dxp.Services.ZalviniaSoapServices.sharedWithMe request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.sharedWithMeResponse> sharedWithMeAsync(Elteno.Dxp.Services.ZalviniaSoapServices.sharedWithMe request);
    }
}
