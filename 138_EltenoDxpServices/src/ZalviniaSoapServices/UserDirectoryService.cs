namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ConfigurationName="UserDirectoryService")]
    internal interface UserDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        setPasswordResponse setPassword(setPassword request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setPasswordResponse> setPasswordAsync(setPassword request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        discardSearchResultsResponse discardSearchResults(discardSearchResults request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<discardSearchResultsResponse> discardSearchResultsAsync(discardSearchResults request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        isGroupModificationSupportedResponse isGroupModificationSupported(isGroupModificationSupported request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<isGroupModificationSupportedResponse> isGroupModificationSupportedAsync(isGroupModificationSupported request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getUserResponse getUser(getUser request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getUserResponse> getUserAsync(getUser request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        searchGroupsResponse searchGroups(searchGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<searchGroupsResponse> searchGroupsAsync(searchGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        renamePrincipalResponse renamePrincipal(renamePrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<renamePrincipalResponse> renamePrincipalAsync(renamePrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        setDisplayNameResponse setDisplayName(setDisplayName request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setDisplayNameResponse> setDisplayNameAsync(setDisplayName request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        searchUsersResponse searchUsers(searchUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<searchUsersResponse> searchUsersAsync(searchUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        removePrincipalResponse removePrincipal(removePrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<removePrincipalResponse> removePrincipalAsync(removePrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getPrincipalResponse getPrincipal(getPrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getPrincipalResponse> getPrincipalAsync(getPrincipal request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        searchMembersResponse searchMembers(searchMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<searchMembersResponse> searchMembersAsync(searchMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getUsersResponse getUsers(getUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getUsersResponse> getUsersAsync(getUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        setPasswordForUserResponse setPasswordForUser(setPasswordForUser request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setPasswordForUserResponse> setPasswordForUserAsync(setPasswordForUser request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        setMembersResponse setMembers(setMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setMembersResponse> setMembersAsync(setMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getAdministratorGroupResponse getAdministratorGroup(getAdministratorGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getAdministratorGroupResponse> getAdministratorGroupAsync(getAdministratorGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        createChildGroupResponse createChildGroup(createChildGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<createChildGroupResponse> createChildGroupAsync(createChildGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        isAdministratorResponse isAdministrator(isAdministrator request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<isAdministratorResponse> isAdministratorAsync(isAdministrator request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        setGroupsResponse setGroups(setGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setGroupsResponse> setGroupsAsync(setGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        importGroupsResponse importGroups(importGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<importGroupsResponse> importGroupsAsync(importGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getGroupsResponse getGroups(getGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getGroupsResponse> getGroupsAsync(getGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        setPrimaryGroupResponse setPrimaryGroup(setPrimaryGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<setPrimaryGroupResponse> setPrimaryGroupAsync(setPrimaryGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getGroupsRecursiveResponse getGroupsRecursive(getGroupsRecursive request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getGroupsRecursiveResponse> getGroupsRecursiveAsync(getGroupsRecursive request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        createGroupResponse createGroup(createGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<createGroupResponse> createGroupAsync(createGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        exportUsersResponse exportUsers(exportUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<exportUsersResponse> exportUsersAsync(exportUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        importUsersResponse importUsers(importUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<importUsersResponse> importUsersAsync(importUsers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getPrimaryGroupResponse getPrimaryGroup(getPrimaryGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getPrimaryGroupResponse> getPrimaryGroupAsync(getPrimaryGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getParentGroupsResponse getParentGroups(getParentGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getParentGroupsResponse> getParentGroupsAsync(getParentGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        isPasswordModificationSupportedResponse isPasswordModificationSupported(isPasswordModificationSupported request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<isPasswordModificationSupportedResponse> isPasswordModificationSupportedAsync(isPasswordModificationSupported request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        searchUsersAndGroupsResponse searchUsersAndGroups(searchUsersAndGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<searchUsersAndGroupsResponse> searchUsersAndGroupsAsync(searchUsersAndGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getImmutableGroupsResponse getImmutableGroups(getImmutableGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getImmutableGroupsResponse> getImmutableGroupsAsync(getImmutableGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getDefaultGroupsResponse getDefaultGroups(getDefaultGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getDefaultGroupsResponse> getDefaultGroupsAsync(getDefaultGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getGroupHierarchyResponse getGroupHierarchy(getGroupHierarchy request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getGroupHierarchyResponse> getGroupHierarchyAsync(getGroupHierarchy request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        addMembersResponse addMembers(addMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<addMembersResponse> addMembersAsync(addMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getGroupResponse getGroup(getGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getGroupResponse> getGroupAsync(getGroup request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        isUserModificationSupportedResponse isUserModificationSupported(isUserModificationSupported request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<isUserModificationSupportedResponse> isUserModificationSupportedAsync(isUserModificationSupported request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        exportGroupsResponse exportGroups(exportGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<exportGroupsResponse> exportGroupsAsync(exportGroups request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        searchPrincipalsResponse searchPrincipals(searchPrincipals request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<searchPrincipalsResponse> searchPrincipalsAsync(searchPrincipals request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        createUserResponse createUser(createUser request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<createUserResponse> createUserAsync(createUser request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getSearchResultsResponse getSearchResults(getSearchResults request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getSearchResultsResponse> getSearchResultsAsync(getSearchResults request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultInfo), Action="", Name="UserDirectoryWebServiceException", Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        getMembersResponse getMembers(getMembers request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<getMembersResponse> getMembersAsync(getMembers request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    [Elteno.Dxp.Internal.EltenoInternal()]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public enum principalProperty {
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        NAME,
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        DISPLAY_NAME,
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        EMAIL,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    [Elteno.Dxp.Internal.EltenoInternal()]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public enum principalType {
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        User,
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        Group,
    }
}
