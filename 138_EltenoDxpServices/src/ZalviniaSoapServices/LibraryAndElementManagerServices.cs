namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", ConfigurationName="LibraryImportExportService")]
    internal interface LibraryImportExportService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectoryResponse listServerDirectory(Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectory request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectoryResponse> listServerDirectoryAsync(Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectory request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.importItemResponse importItem(Elteno.Dxp.Services.ZalviniaSoapServices.importItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.importItemResponse> importItemAsync(Elteno.Dxp.Services.ZalviniaSoapServices.importItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.listLogResponse listLog(Elteno.Dxp.Services.ZalviniaSoapServices.listLog request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.listLogResponse> listLogAsync(Elteno.Dxp.Services.ZalviniaSoapServices.listLog request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.exportItemResponse exportItem(Elteno.Dxp.Services.ZalviniaSoapServices.exportItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.exportItemResponse> exportItemAsync(Elteno.Dxp.Services.ZalviniaSoapServices.exportItem request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public enum Fields {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Default,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Properties,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Permissions,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Dependencies,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Path,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Content,

        [System.Xml.Serialization.XmlEnumAttribute("External Content")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        ExternalContent,

        [System.Xml.Serialization.XmlEnumAttribute("Content Metadata")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        ContentMetadata,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Favorite,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public enum IntendedClient {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Core,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Web,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Forms,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        EltenoServer,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        Worker,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        NodeManager,
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        PythonService,

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        StatisticaService,

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        TERRservice,

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        YoyodyneService,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", ConfigurationName="LibraryAccessControlService")]
    internal interface LibraryAccessControlService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissionsResponse clearAllPermissions(Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissions request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissionsResponse> clearAllPermissionsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissions request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissionsResponse getEffectivePermissions(Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissions request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissionsResponse> getEffectivePermissionsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissions request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPermissionsResponse setPermissions(Elteno.Dxp.Services.ZalviniaSoapServices.setPermissions request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPermissionsResponse> setPermissionsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPermissions request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", ConfigurationName="ElementManagerService")]
    internal interface ElementManagerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.updateDataSourceResponse updateDataSource(Elteno.Dxp.Services.ZalviniaSoapServices.updateDataSource request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.updateDataSourceResponse> updateDataSourceAsync(Elteno.Dxp.Services.ZalviniaSoapServices.updateDataSource request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.testUpdateDataSourceResponse testUpdateDataSource(Elteno.Dxp.Services.ZalviniaSoapServices.testUpdateDataSource request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.testUpdateDataSourceResponse> testUpdateDataSourceAsync(Elteno.Dxp.Services.ZalviniaSoapServices.testUpdateDataSource request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.updateElementResponse updateElement(Elteno.Dxp.Services.ZalviniaSoapServices.updateElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.updateElementResponse> updateElementAsync(Elteno.Dxp.Services.ZalviniaSoapServices.updateElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.findJoinsResponse findJoins(Elteno.Dxp.Services.ZalviniaSoapServices.findJoins request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.findJoinsResponse> findJoinsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.findJoins request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getDependentElementsForAliasesResponse getDependentElementsForAliases(Elteno.Dxp.Services.ZalviniaSoapServices.getDependentElementsForAliases request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getDependentElementsForAliasesResponse> getDependentElementsForAliasesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getDependentElementsForAliases request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.loadDataSourceElementResponse loadDataSourceElement(Elteno.Dxp.Services.ZalviniaSoapServices.loadDataSourceElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.loadDataSourceElementResponse> loadDataSourceElementAsync(Elteno.Dxp.Services.ZalviniaSoapServices.loadDataSourceElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.loadElementResponse loadElement(Elteno.Dxp.Services.ZalviniaSoapServices.loadElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.loadElementResponse> loadElementAsync(Elteno.Dxp.Services.ZalviniaSoapServices.loadElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.addElementResponse addElement(Elteno.Dxp.Services.ZalviniaSoapServices.addElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.addElementResponse> addElementAsync(Elteno.Dxp.Services.ZalviniaSoapServices.addElement request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.testRedirectFromIdResponse testRedirectFromId(Elteno.Dxp.Services.ZalviniaSoapServices.testRedirectFromId request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.testRedirectFromIdResponse> testRedirectFromIdAsync(Elteno.Dxp.Services.ZalviniaSoapServices.testRedirectFromId request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.addTableAliasResponse addTableAlias(Elteno.Dxp.Services.ZalviniaSoapServices.addTableAlias request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.addTableAliasResponse> addTableAliasAsync(Elteno.Dxp.Services.ZalviniaSoapServices.addTableAlias request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.loadElementsResponse loadElements(Elteno.Dxp.Services.ZalviniaSoapServices.loadElements request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.loadElementsResponse> loadElementsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.loadElements request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.redirectFromIdResponse redirectFromId(Elteno.Dxp.Services.ZalviniaSoapServices.redirectFromId request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.redirectFromIdResponse> redirectFromIdAsync(Elteno.Dxp.Services.ZalviniaSoapServices.redirectFromId request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.validateElementsResponse validateElements(Elteno.Dxp.Services.ZalviniaSoapServices.validateElements request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.validateElementsResponse> validateElementsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.validateElements request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.getSQLResponse getSQL(Elteno.Dxp.Services.ZalviniaSoapServices.getSQL request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getSQLResponse> getSQLAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getSQL request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceElementsResponse listDataSourceElements(Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceElements request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceElementsResponse> listDataSourceElementsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceElements request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceTypesResponse listDataSourceTypes(Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceTypesResponse> listDataSourceTypesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.listDataSourceTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.IMFaultInfo), Action="", Name="InformationModelWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Elteno.Dxp.Services.ZalviniaSoapServices.FaultInfo))]
        Elteno.Dxp.Services.ZalviniaSoapServices.removeTableAliasesResponse removeTableAliases(Elteno.Dxp.Services.ZalviniaSoapServices.removeTableAliases request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.removeTableAliasesResponse> removeTableAliasesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.removeTableAliases request);
    }
}
