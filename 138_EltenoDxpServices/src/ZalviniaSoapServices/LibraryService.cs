#pragma warning disable 1591

namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", ConfigurationName="LibraryService")]
    internal interface LibraryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        copyItemsResponse copyItems(copyItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<copyItemsResponse> copyItemsAsync(copyItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        jobStatusResponse jobStatus(jobStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<jobStatusResponse> jobStatusAsync(jobStatus request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        saveItemResponse saveItem(saveItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<saveItemResponse> saveItemAsync(saveItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        setLibraryFavoriteResponse setLibraryFavorite(setLibraryFavorite request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setLibraryFavoriteResponse> setLibraryFavoriteAsync(setLibraryFavorite request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginSearchResponse beginSearch(beginSearch request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginSearchResponse> beginSearchAsync(beginSearch request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endTryDeleteItemsResponse endTryDeleteItems(endTryDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endTryDeleteItemsResponse> endTryDeleteItemsAsync(endTryDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endLoadItemsResponse endLoadItems(endLoadItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endLoadItemsResponse> endLoadItemsAsync(endLoadItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginTryDeleteItemsResponse beginTryDeleteItems(beginTryDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginTryDeleteItemsResponse> beginTryDeleteItemsAsync(beginTryDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        cancelJobResponse cancelJob(cancelJob request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<cancelJobResponse> cancelJobAsync(cancelJob request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginCopyItemsResponse beginCopyItems(beginCopyItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginCopyItemsResponse> beginCopyItemsAsync(beginCopyItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        loadTypesResponse loadTypes(loadTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loadTypesResponse> loadTypesAsync(loadTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginLoadContentResponse beginLoadContent(beginLoadContent request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginLoadContentResponse> beginLoadContentAsync(beginLoadContent request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        listDependentItemsResponse listDependentItems(listDependentItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<listDependentItemsResponse> listDependentItemsAsync(listDependentItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        searchResponse search(SearchRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<searchResponse> searchAsync(SearchRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        listRemappedDependenciesResponse listRemappedDependencies(listRemappedDependencies request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<listRemappedDependenciesResponse> listRemappedDependenciesAsync(listRemappedDependencies request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        moveItemsResponse moveItems(moveItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<moveItemsResponse> moveItemsAsync(moveItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        loadContentResponse loadContent(loadContent request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loadContentResponse> loadContentAsync(loadContent request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        loadModifiedResponse loadModified(loadModified request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loadModifiedResponse> loadModifiedAsync(loadModified request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endLoadContentResponse endLoadContent(endLoadContent request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endLoadContentResponse> endLoadContentAsync(endLoadContent request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        loadVisibleTypesResponse loadVisibleTypes(loadVisibleTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loadVisibleTypesResponse> loadVisibleTypesAsync(loadVisibleTypes request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginMoveItemsResponse beginMoveItems(beginMoveItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginMoveItemsResponse> beginMoveItemsAsync(beginMoveItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        guidToPathResponse guidToPath(guidToPath request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<guidToPathResponse> guidToPathAsync(guidToPath request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        pathToGuidResponse pathToGuid(pathToGuid request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<pathToGuidResponse> pathToGuidAsync(pathToGuid request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endMoveItemsResponse endMoveItems(endMoveItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endMoveItemsResponse> endMoveItemsAsync(endMoveItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginDeleteItemsResponse beginDeleteItems(beginDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginDeleteItemsResponse> beginDeleteItemsAsync(beginDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        loadItemsResponse loadItems(loadItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<loadItemsResponse> loadItemsAsync(loadItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        listFavoritesResponse listFavorites(listFavorites request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<listFavoritesResponse> listFavoritesAsync(listFavorites request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endSearchResponse endSearch(endSearch request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endSearchResponse> endSearchAsync(endSearch request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginSaveItemResponse beginSaveItem(beginSaveItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginSaveItemResponse> beginSaveItemAsync(beginSaveItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        beginLoadItemsResponse beginLoadItems(beginLoadItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<beginLoadItemsResponse> beginLoadItemsAsync(beginLoadItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endCopyItemsResponse endCopyItems(endCopyItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endCopyItemsResponse> endCopyItemsAsync(endCopyItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endSaveItemResponse endSaveItem(endSaveItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endSaveItemResponse> endSaveItemAsync(endSaveItem request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        deleteItemsResponse deleteItems(deleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<deleteItemsResponse> deleteItemsAsync(deleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        tryDeleteItemsResponse tryDeleteItems(tryDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<tryDeleteItemsResponse> tryDeleteItemsAsync(tryDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameter(Name="return")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        listChildrenResponse listChildren(listChildren request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<listChildrenResponse> listChildrenAsync(listChildren request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="LibraryException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EltenoPrincipal))]
        endDeleteItemsResponse endDeleteItems(endDeleteItems request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<endDeleteItemsResponse> endDeleteItemsAsync(endDeleteItems request);
    }
}
#pragma warning restore 1591
