namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.ComponentModel;
    using System;
    using System.Xml.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum ConflictResolution {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        KeepNew,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        KeepBoth,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        KeepOld,
        
        /// <summary>Import: the incoming item gets a unique name (item1, item2, ...).</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Rename,
        
        /// <summary>Import: the incoming folder's contents are merged into the existing folder.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Merge,
        
        /// <summary>Import: the incoming item replaces the existing one.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Replace,
        
        /// <summary>Move and copy: the operation stops at a name conflict and the server reports it.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Abort,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum DataSourceElementType {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        DataSource,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Schema,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Table,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Catalog,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Column,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Procedure,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        TableAlias,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        ProcedureColumn,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum DeploymentState {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Added,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        ModifiedNew,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        ModifiedOld,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Removed,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Unchanged,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", ConfigurationName="BookmarkService")]
    internal interface BookmarkService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        updateResponse update(UpdateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<updateResponse> updateAsync(UpdateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        loadItemsResponseBookmark loadItems(loadItemsBookmark request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loadItemsResponseBookmark> loadItemsAsync(loadItemsBookmark request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        clearBookmarksResponse clearBookmarks(clearBookmarks request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<clearBookmarksResponse> clearBookmarksAsync(clearBookmarks request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        checkForUpdatesResponse checkForUpdates(checkForUpdates request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<checkForUpdatesResponse> checkForUpdatesAsync(checkForUpdates request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", ConfigurationName="ClientDeploymentService")]
    internal interface ClientDeploymentService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        createWorkspaceResponse createWorkspace(createWorkspace request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<createWorkspaceResponse> createWorkspaceAsync(createWorkspace request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        deployWorkspaceResponse deployWorkspace(deployWorkspace request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<deployWorkspaceResponse> deployWorkspaceAsync(deployWorkspace request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        addFileResponse addFile(addFile request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<addFileResponse> addFileAsync(addFile request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getPackageResponse getPackage(getPackage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getPackageResponse> getPackageAsync(getPackage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDistributionMetaDataResponse getDistributionMetaData(getDistributionMetaData request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getDistributionMetaDataResponse> getDistributionMetaDataAsync(getDistributionMetaData request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDistributionResponse getDistribution(getDistribution request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getDistributionResponse> getDistributionAsync(getDistribution request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="ClientDeploymentException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDeploymentAreasResponse getDeploymentAreas(getDeploymentAreas request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getDeploymentAreasResponse> getDeploymentAreasAsync(getDeploymentAreas request);
    }
}
