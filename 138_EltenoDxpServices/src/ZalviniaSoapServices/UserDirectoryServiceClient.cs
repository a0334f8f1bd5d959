namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.Diagnostics;
    using System.ComponentModel;
    using System;
    using System.Xml.Serialization;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class UserDirectoryServiceClient : System.ServiceModel.ClientBase<UserDirectoryService>, UserDirectoryService {
        
        /// <summary>
        /// Implement this partial method to configure the service endpoint.
        /// </summary>
        /// <param name="serviceEndpoint">The endpoint to configure</param>
        /// <param name="clientCredentials">The client credentials</param>
        static partial void ConfigureEndpoint(System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Description.ClientCredentials clientCredentials);
        
        public UserDirectoryServiceClient() : 
                base(UserDirectoryServiceClient.GetDefaultBinding(), UserDirectoryServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.UserDirectoryServicePort.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public UserDirectoryServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(UserDirectoryServiceClient.GetBindingForEndpoint(endpointConfiguration), UserDirectoryServiceClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public UserDirectoryServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(UserDirectoryServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public UserDirectoryServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(UserDirectoryServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public UserDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setPasswordResponse UserDirectoryService.setPassword(setPassword request) {
            return base.Channel.setPassword(request);
        }
        
        public void setPassword(string oldPassword, string newPassword) {
            setPassword inValue = new setPassword();
            inValue.oldPassword = oldPassword;
            inValue.newPassword = newPassword;
            setPasswordResponse retVal = ((UserDirectoryService)(this)).setPassword(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setPasswordResponse> UserDirectoryService.setPasswordAsync(setPassword request) {
            return base.Channel.setPasswordAsync(request);
        }
        
        public System.Threading.Tasks.Task<setPasswordResponse> setPasswordAsync(string oldPassword, string newPassword) {
            setPassword inValue = new setPassword();
            inValue.oldPassword = oldPassword;
            inValue.newPassword = newPassword;
            return ((UserDirectoryService)(this)).setPasswordAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        discardSearchResultsResponse UserDirectoryService.discardSearchResults(discardSearchResults request) {
            return base.Channel.discardSearchResults(request);
        }
        
        public void discardSearchResults(string searchId) {
            discardSearchResults inValue = new discardSearchResults();
            inValue.searchId = searchId;
            discardSearchResultsResponse retVal = ((UserDirectoryService)(this)).discardSearchResults(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<discardSearchResultsResponse> UserDirectoryService.discardSearchResultsAsync(discardSearchResults request) {
            return base.Channel.discardSearchResultsAsync(request);
        }
        
        public System.Threading.Tasks.Task<discardSearchResultsResponse> discardSearchResultsAsync(string searchId) {
            discardSearchResults inValue = new discardSearchResults();
            inValue.searchId = searchId;
            return ((UserDirectoryService)(this)).discardSearchResultsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        isGroupModificationSupportedResponse UserDirectoryService.isGroupModificationSupported(isGroupModificationSupported request) {
            return base.Channel.isGroupModificationSupported(request);
        }
        
        public bool isGroupModificationSupported() {
            isGroupModificationSupported inValue = new isGroupModificationSupported();
            isGroupModificationSupportedResponse retVal = ((UserDirectoryService)(this)).isGroupModificationSupported(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<isGroupModificationSupportedResponse> UserDirectoryService.isGroupModificationSupportedAsync(isGroupModificationSupported request) {
            return base.Channel.isGroupModificationSupportedAsync(request);
        }
        
        public System.Threading.Tasks.Task<isGroupModificationSupportedResponse> isGroupModificationSupportedAsync() {
            isGroupModificationSupported inValue = new isGroupModificationSupported();
            return ((UserDirectoryService)(this)).isGroupModificationSupportedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getUserResponse UserDirectoryService.getUser(getUser request) {
            return base.Channel.getUser(request);
        }
        
        public UserPrincipal getUser(string name) {
            getUser inValue = new getUser();
            inValue.name = name;
            getUserResponse retVal = ((UserDirectoryService)(this)).getUser(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getUserResponse> UserDirectoryService.getUserAsync(getUser request) {
            return base.Channel.getUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<getUserResponse> getUserAsync(string name) {
            getUser inValue = new getUser();
            inValue.name = name;
            return ((UserDirectoryService)(this)).getUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchGroupsResponse UserDirectoryService.searchGroups(searchGroups request) {
            return base.Channel.searchGroups(request);
        }
        
        public SearchResult searchGroups(string regularExpression) {
            searchGroups inValue = new searchGroups();
            inValue.regularExpression = regularExpression;
            searchGroupsResponse retVal = ((UserDirectoryService)(this)).searchGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchGroupsResponse> UserDirectoryService.searchGroupsAsync(searchGroups request) {
            return base.Channel.searchGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchGroupsResponse> searchGroupsAsync(string regularExpression) {
            searchGroups inValue = new searchGroups();
            inValue.regularExpression = regularExpression;
            return ((UserDirectoryService)(this)).searchGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        renamePrincipalResponse UserDirectoryService.renamePrincipal(renamePrincipal request) {
            return base.Channel.renamePrincipal(request);
        }
        
        public void renamePrincipal(EltenoPrincipal principal, string newName) {
            renamePrincipal inValue = new renamePrincipal();
            inValue.principal = principal;
            inValue.newName = newName;
            renamePrincipalResponse retVal = ((UserDirectoryService)(this)).renamePrincipal(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<renamePrincipalResponse> UserDirectoryService.renamePrincipalAsync(renamePrincipal request) {
            return base.Channel.renamePrincipalAsync(request);
        }
        
        public System.Threading.Tasks.Task<renamePrincipalResponse> renamePrincipalAsync(EltenoPrincipal principal, string newName) {
            renamePrincipal inValue = new renamePrincipal();
            inValue.principal = principal;
            inValue.newName = newName;
            return ((UserDirectoryService)(this)).renamePrincipalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setDisplayNameResponse UserDirectoryService.setDisplayName(setDisplayName request) {
            return base.Channel.setDisplayName(request);
        }
        
        public void setDisplayName(EltenoPrincipal principal, string newName) {
            setDisplayName inValue = new setDisplayName();
            inValue.principal = principal;
            inValue.newName = newName;
            setDisplayNameResponse retVal = ((UserDirectoryService)(this)).setDisplayName(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setDisplayNameResponse> UserDirectoryService.setDisplayNameAsync(setDisplayName request) {
            return base.Channel.setDisplayNameAsync(request);
        }
        
        public System.Threading.Tasks.Task<setDisplayNameResponse> setDisplayNameAsync(EltenoPrincipal principal, string newName) {
            setDisplayName inValue = new setDisplayName();
            inValue.principal = principal;
            inValue.newName = newName;
            return ((UserDirectoryService)(this)).setDisplayNameAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchUsersResponse UserDirectoryService.searchUsers(searchUsers request) {
            return base.Channel.searchUsers(request);
        }
        
        public SearchResult searchUsers(string regularExpression) {
            searchUsers inValue = new searchUsers();
            inValue.regularExpression = regularExpression;
            searchUsersResponse retVal = ((UserDirectoryService)(this)).searchUsers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchUsersResponse> UserDirectoryService.searchUsersAsync(searchUsers request) {
            return base.Channel.searchUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchUsersResponse> searchUsersAsync(string regularExpression) {
            searchUsers inValue = new searchUsers();
            inValue.regularExpression = regularExpression;
            return ((UserDirectoryService)(this)).searchUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removePrincipalResponse UserDirectoryService.removePrincipal(removePrincipal request) {
            return base.Channel.removePrincipal(request);
        }
        
        public void removePrincipal(EltenoPrincipal principal) {
            removePrincipal inValue = new removePrincipal();
            inValue.principal = principal;
            removePrincipalResponse retVal = ((UserDirectoryService)(this)).removePrincipal(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removePrincipalResponse> UserDirectoryService.removePrincipalAsync(removePrincipal request) {
            return base.Channel.removePrincipalAsync(request);
        }
        
        public System.Threading.Tasks.Task<removePrincipalResponse> removePrincipalAsync(EltenoPrincipal principal) {
            removePrincipal inValue = new removePrincipal();
            inValue.principal = principal;
            return ((UserDirectoryService)(this)).removePrincipalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPrincipalResponse UserDirectoryService.getPrincipal(getPrincipal request) {
            return base.Channel.getPrincipal(request);
        }
        
        public EltenoPrincipal getPrincipal(string id) {
            getPrincipal inValue = new getPrincipal();
            inValue.id = id;
            getPrincipalResponse retVal = ((UserDirectoryService)(this)).getPrincipal(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getPrincipalResponse> UserDirectoryService.getPrincipalAsync(getPrincipal request) {
            return base.Channel.getPrincipalAsync(request);
        }
        
        public System.Threading.Tasks.Task<getPrincipalResponse> getPrincipalAsync(string id) {
            getPrincipal inValue = new getPrincipal();
            inValue.id = id;
            return ((UserDirectoryService)(this)).getPrincipalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchMembersResponse UserDirectoryService.searchMembers(searchMembers request) {
            return base.Channel.searchMembers(request);
        }
        
        public SearchResult searchMembers(GroupPrincipal group) {
            searchMembers inValue = new searchMembers();
            inValue.group = group;
            searchMembersResponse retVal = ((UserDirectoryService)(this)).searchMembers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchMembersResponse> UserDirectoryService.searchMembersAsync(searchMembers request) {
            return base.Channel.searchMembersAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchMembersResponse> searchMembersAsync(GroupPrincipal group) {
            searchMembers inValue = new searchMembers();
            inValue.group = group;
            return ((UserDirectoryService)(this)).searchMembersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getUsersResponse UserDirectoryService.getUsers(getUsers request) {
            return base.Channel.getUsers(request);
        }
        
        public UserPrincipal[] getUsers(string regularExpression) {
            getUsers inValue = new getUsers();
            inValue.regularExpression = regularExpression;
            getUsersResponse retVal = ((UserDirectoryService)(this)).getUsers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getUsersResponse> UserDirectoryService.getUsersAsync(getUsers request) {
            return base.Channel.getUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<getUsersResponse> getUsersAsync(string regularExpression) {
            getUsers inValue = new getUsers();
            inValue.regularExpression = regularExpression;
            return ((UserDirectoryService)(this)).getUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setPasswordForUserResponse UserDirectoryService.setPasswordForUser(setPasswordForUser request) {
            return base.Channel.setPasswordForUser(request);
        }
        
        public void setPasswordForUser(UserPrincipal user, string password) {
            setPasswordForUser inValue = new setPasswordForUser();
            inValue.user = user;
            inValue.password = password;
            setPasswordForUserResponse retVal = ((UserDirectoryService)(this)).setPasswordForUser(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setPasswordForUserResponse> UserDirectoryService.setPasswordForUserAsync(setPasswordForUser request) {
            return base.Channel.setPasswordForUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<setPasswordForUserResponse> setPasswordForUserAsync(UserPrincipal user, string password) {
            setPasswordForUser inValue = new setPasswordForUser();
            inValue.user = user;
            inValue.password = password;
            return ((UserDirectoryService)(this)).setPasswordForUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setMembersResponse UserDirectoryService.setMembers(setMembers request) {
            return base.Channel.setMembers(request);
        }
        
        public void setMembers(GroupPrincipal group, EltenoPrincipal[] principals) {
            setMembers inValue = new setMembers();
            inValue.group = group;
            inValue.principals = principals;
            setMembersResponse retVal = ((UserDirectoryService)(this)).setMembers(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setMembersResponse> UserDirectoryService.setMembersAsync(setMembers request) {
            return base.Channel.setMembersAsync(request);
        }
        
        public System.Threading.Tasks.Task<setMembersResponse> setMembersAsync(GroupPrincipal group, EltenoPrincipal[] principals) {
            setMembers inValue = new setMembers();
            inValue.group = group;
            inValue.principals = principals;
            return ((UserDirectoryService)(this)).setMembersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAdministratorGroupResponse UserDirectoryService.getAdministratorGroup(getAdministratorGroup request) {
            return base.Channel.getAdministratorGroup(request);
        }
        
        public GroupPrincipal getAdministratorGroup() {
            getAdministratorGroup inValue = new getAdministratorGroup();
            getAdministratorGroupResponse retVal = ((UserDirectoryService)(this)).getAdministratorGroup(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getAdministratorGroupResponse> UserDirectoryService.getAdministratorGroupAsync(getAdministratorGroup request) {
            return base.Channel.getAdministratorGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<getAdministratorGroupResponse> getAdministratorGroupAsync() {
            getAdministratorGroup inValue = new getAdministratorGroup();
            return ((UserDirectoryService)(this)).getAdministratorGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        createChildGroupResponse UserDirectoryService.createChildGroup(createChildGroup request) {
            return base.Channel.createChildGroup(request);
        }
        
        public GroupPrincipal createChildGroup(GroupPrincipal parentGroup, string groupName) {
            createChildGroup inValue = new createChildGroup();
            inValue.parentGroup = parentGroup;
            inValue.groupName = groupName;
            createChildGroupResponse retVal = ((UserDirectoryService)(this)).createChildGroup(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createChildGroupResponse> UserDirectoryService.createChildGroupAsync(createChildGroup request) {
            return base.Channel.createChildGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<createChildGroupResponse> createChildGroupAsync(GroupPrincipal parentGroup, string groupName) {
            createChildGroup inValue = new createChildGroup();
            inValue.parentGroup = parentGroup;
            inValue.groupName = groupName;
            return ((UserDirectoryService)(this)).createChildGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        isAdministratorResponse UserDirectoryService.isAdministrator(isAdministrator request) {
            return base.Channel.isAdministrator(request);
        }
        
        public bool isAdministrator() {
            isAdministrator inValue = new isAdministrator();
            isAdministratorResponse retVal = ((UserDirectoryService)(this)).isAdministrator(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<isAdministratorResponse> UserDirectoryService.isAdministratorAsync(isAdministrator request) {
            return base.Channel.isAdministratorAsync(request);
        }
        
        public System.Threading.Tasks.Task<isAdministratorResponse> isAdministratorAsync() {
            isAdministrator inValue = new isAdministrator();
            return ((UserDirectoryService)(this)).isAdministratorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setGroupsResponse UserDirectoryService.setGroups(setGroups request) {
            return base.Channel.setGroups(request);
        }
        
        public void setGroups(EltenoPrincipal principal, GroupPrincipal[] groups) {
            setGroups inValue = new setGroups();
            inValue.principal = principal;
            inValue.groups = groups;
            setGroupsResponse retVal = ((UserDirectoryService)(this)).setGroups(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setGroupsResponse> UserDirectoryService.setGroupsAsync(setGroups request) {
            return base.Channel.setGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<setGroupsResponse> setGroupsAsync(EltenoPrincipal principal, GroupPrincipal[] groups) {
            setGroups inValue = new setGroups();
            inValue.principal = principal;
            inValue.groups = groups;
            return ((UserDirectoryService)(this)).setGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importGroupsResponse UserDirectoryService.importGroups(importGroups request) {
            return base.Channel.importGroups(request);
        }
        
        public string importGroups(int flag, string attachmentId) {
            importGroups inValue = new importGroups();
            inValue.flag = flag;
            inValue.attachmentId = attachmentId;
            importGroupsResponse retVal = ((UserDirectoryService)(this)).importGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importGroupsResponse> UserDirectoryService.importGroupsAsync(importGroups request) {
            return base.Channel.importGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<importGroupsResponse> importGroupsAsync(int flag, string attachmentId) {
            importGroups inValue = new importGroups();
            inValue.flag = flag;
            inValue.attachmentId = attachmentId;
            return ((UserDirectoryService)(this)).importGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getGroupsResponse UserDirectoryService.getGroups(getGroups request) {
            return base.Channel.getGroups(request);
        }
        
        public GroupPrincipal[] getGroups(string regularExpression) {
            getGroups inValue = new getGroups();
            inValue.regularExpression = regularExpression;
            getGroupsResponse retVal = ((UserDirectoryService)(this)).getGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getGroupsResponse> UserDirectoryService.getGroupsAsync(getGroups request) {
            return base.Channel.getGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getGroupsResponse> getGroupsAsync(string regularExpression) {
            getGroups inValue = new getGroups();
            inValue.regularExpression = regularExpression;
            return ((UserDirectoryService)(this)).getGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setPrimaryGroupResponse UserDirectoryService.setPrimaryGroup(setPrimaryGroup request) {
            return base.Channel.setPrimaryGroup(request);
        }
        
        public void setPrimaryGroup(EltenoPrincipal principal, GroupPrincipal group) {
            setPrimaryGroup inValue = new setPrimaryGroup();
            inValue.principal = principal;
            inValue.group = group;
            setPrimaryGroupResponse retVal = ((UserDirectoryService)(this)).setPrimaryGroup(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setPrimaryGroupResponse> UserDirectoryService.setPrimaryGroupAsync(setPrimaryGroup request) {
            return base.Channel.setPrimaryGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<setPrimaryGroupResponse> setPrimaryGroupAsync(EltenoPrincipal principal, GroupPrincipal group) {
            setPrimaryGroup inValue = new setPrimaryGroup();
            inValue.principal = principal;
            inValue.group = group;
            return ((UserDirectoryService)(this)).setPrimaryGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getGroupsRecursiveResponse UserDirectoryService.getGroupsRecursive(getGroupsRecursive request) {
            return base.Channel.getGroupsRecursive(request);
        }
        
        public GroupPrincipal[] getGroupsRecursive(EltenoPrincipal principal) {
            getGroupsRecursive inValue = new getGroupsRecursive();
            inValue.principal = principal;
            getGroupsRecursiveResponse retVal = ((UserDirectoryService)(this)).getGroupsRecursive(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getGroupsRecursiveResponse> UserDirectoryService.getGroupsRecursiveAsync(getGroupsRecursive request) {
            return base.Channel.getGroupsRecursiveAsync(request);
        }
        
        public System.Threading.Tasks.Task<getGroupsRecursiveResponse> getGroupsRecursiveAsync(EltenoPrincipal principal) {
            getGroupsRecursive inValue = new getGroupsRecursive();
            inValue.principal = principal;
            return ((UserDirectoryService)(this)).getGroupsRecursiveAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        createGroupResponse UserDirectoryService.createGroup(createGroup request) {
            return base.Channel.createGroup(request);
        }
        
        public GroupPrincipal createGroup(string groupName) {
            createGroup inValue = new createGroup();
            inValue.groupName = groupName;
            createGroupResponse retVal = ((UserDirectoryService)(this)).createGroup(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createGroupResponse> UserDirectoryService.createGroupAsync(createGroup request) {
            return base.Channel.createGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<createGroupResponse> createGroupAsync(string groupName) {
            createGroup inValue = new createGroup();
            inValue.groupName = groupName;
            return ((UserDirectoryService)(this)).createGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        exportUsersResponse UserDirectoryService.exportUsers(exportUsers request) {
            return base.Channel.exportUsers(request);
        }
        
        public string exportUsers(int flag) {
            exportUsers inValue = new exportUsers();
            inValue.flag = flag;
            exportUsersResponse retVal = ((UserDirectoryService)(this)).exportUsers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<exportUsersResponse> UserDirectoryService.exportUsersAsync(exportUsers request) {
            return base.Channel.exportUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<exportUsersResponse> exportUsersAsync(int flag) {
            exportUsers inValue = new exportUsers();
            inValue.flag = flag;
            return ((UserDirectoryService)(this)).exportUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        importUsersResponse UserDirectoryService.importUsers(importUsers request) {
            return base.Channel.importUsers(request);
        }
        
        public string importUsers(int flag, string attachmentId) {
            importUsers inValue = new importUsers();
            inValue.flag = flag;
            inValue.attachmentId = attachmentId;
            importUsersResponse retVal = ((UserDirectoryService)(this)).importUsers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<importUsersResponse> UserDirectoryService.importUsersAsync(importUsers request) {
            return base.Channel.importUsersAsync(request);
        }
        
        public System.Threading.Tasks.Task<importUsersResponse> importUsersAsync(int flag, string attachmentId) {
            importUsers inValue = new importUsers();
            inValue.flag = flag;
            inValue.attachmentId = attachmentId;
            return ((UserDirectoryService)(this)).importUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPrimaryGroupResponse UserDirectoryService.getPrimaryGroup(getPrimaryGroup request) {
            return base.Channel.getPrimaryGroup(request);
        }
        
        public GroupPrincipal getPrimaryGroup(EltenoPrincipal principal) {
            getPrimaryGroup inValue = new getPrimaryGroup();
            inValue.principal = principal;
            getPrimaryGroupResponse retVal = ((UserDirectoryService)(this)).getPrimaryGroup(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getPrimaryGroupResponse> UserDirectoryService.getPrimaryGroupAsync(getPrimaryGroup request) {
            return base.Channel.getPrimaryGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<getPrimaryGroupResponse> getPrimaryGroupAsync(EltenoPrincipal principal) {
            getPrimaryGroup inValue = new getPrimaryGroup();
            inValue.principal = principal;
            return ((UserDirectoryService)(this)).getPrimaryGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getParentGroupsResponse UserDirectoryService.getParentGroups(getParentGroups request) {
            return base.Channel.getParentGroups(request);
        }
        
        public GroupPrincipal[] getParentGroups(EltenoPrincipal principal) {
            getParentGroups inValue = new getParentGroups();
            inValue.principal = principal;
            getParentGroupsResponse retVal = ((UserDirectoryService)(this)).getParentGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getParentGroupsResponse> UserDirectoryService.getParentGroupsAsync(getParentGroups request) {
            return base.Channel.getParentGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getParentGroupsResponse> getParentGroupsAsync(EltenoPrincipal principal) {
            getParentGroups inValue = new getParentGroups();
            inValue.principal = principal;
            return ((UserDirectoryService)(this)).getParentGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        isPasswordModificationSupportedResponse UserDirectoryService.isPasswordModificationSupported(isPasswordModificationSupported request) {
            return base.Channel.isPasswordModificationSupported(request);
        }
        
        public bool isPasswordModificationSupported() {
            isPasswordModificationSupported inValue = new isPasswordModificationSupported();
            isPasswordModificationSupportedResponse retVal = ((UserDirectoryService)(this)).isPasswordModificationSupported(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<isPasswordModificationSupportedResponse> UserDirectoryService.isPasswordModificationSupportedAsync(isPasswordModificationSupported request) {
            return base.Channel.isPasswordModificationSupportedAsync(request);
        }
        
        public System.Threading.Tasks.Task<isPasswordModificationSupportedResponse> isPasswordModificationSupportedAsync() {
            isPasswordModificationSupported inValue = new isPasswordModificationSupported();
            return ((UserDirectoryService)(this)).isPasswordModificationSupportedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchUsersAndGroupsResponse UserDirectoryService.searchUsersAndGroups(searchUsersAndGroups request) {
            return base.Channel.searchUsersAndGroups(request);
        }
        
        public SearchResult searchUsersAndGroups(string regularExpression) {
            searchUsersAndGroups inValue = new searchUsersAndGroups();
            inValue.regularExpression = regularExpression;
            searchUsersAndGroupsResponse retVal = ((UserDirectoryService)(this)).searchUsersAndGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchUsersAndGroupsResponse> UserDirectoryService.searchUsersAndGroupsAsync(searchUsersAndGroups request) {
            return base.Channel.searchUsersAndGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchUsersAndGroupsResponse> searchUsersAndGroupsAsync(string regularExpression) {
            searchUsersAndGroups inValue = new searchUsersAndGroups();
            inValue.regularExpression = regularExpression;
            return ((UserDirectoryService)(this)).searchUsersAndGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getImmutableGroupsResponse UserDirectoryService.getImmutableGroups(getImmutableGroups request) {
            return base.Channel.getImmutableGroups(request);
        }
        
        public GroupPrincipal[] getImmutableGroups() {
            getImmutableGroups inValue = new getImmutableGroups();
            getImmutableGroupsResponse retVal = ((UserDirectoryService)(this)).getImmutableGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getImmutableGroupsResponse> UserDirectoryService.getImmutableGroupsAsync(getImmutableGroups request) {
            return base.Channel.getImmutableGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getImmutableGroupsResponse> getImmutableGroupsAsync() {
            getImmutableGroups inValue = new getImmutableGroups();
            return ((UserDirectoryService)(this)).getImmutableGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDefaultGroupsResponse UserDirectoryService.getDefaultGroups(getDefaultGroups request) {
            return base.Channel.getDefaultGroups(request);
        }
        
        public GroupPrincipal[] getDefaultGroups() {
            getDefaultGroups inValue = new getDefaultGroups();
            getDefaultGroupsResponse retVal = ((UserDirectoryService)(this)).getDefaultGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDefaultGroupsResponse> UserDirectoryService.getDefaultGroupsAsync(getDefaultGroups request) {
            return base.Channel.getDefaultGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getDefaultGroupsResponse> getDefaultGroupsAsync() {
            getDefaultGroups inValue = new getDefaultGroups();
            return ((UserDirectoryService)(this)).getDefaultGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getGroupHierarchyResponse UserDirectoryService.getGroupHierarchy(getGroupHierarchy request) {
            return base.Channel.getGroupHierarchy(request);
        }
        
        public GroupHierarchy[] getGroupHierarchy() {
            getGroupHierarchy inValue = new getGroupHierarchy();
            getGroupHierarchyResponse retVal = ((UserDirectoryService)(this)).getGroupHierarchy(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getGroupHierarchyResponse> UserDirectoryService.getGroupHierarchyAsync(getGroupHierarchy request) {
            return base.Channel.getGroupHierarchyAsync(request);
        }
        
        public System.Threading.Tasks.Task<getGroupHierarchyResponse> getGroupHierarchyAsync() {
            getGroupHierarchy inValue = new getGroupHierarchy();
            return ((UserDirectoryService)(this)).getGroupHierarchyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addMembersResponse UserDirectoryService.addMembers(addMembers request) {
            return base.Channel.addMembers(request);
        }
        
        public void addMembers(GroupPrincipal group, EltenoPrincipal[] principals) {
            addMembers inValue = new addMembers();
            inValue.group = group;
            inValue.principals = principals;
            addMembersResponse retVal = ((UserDirectoryService)(this)).addMembers(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addMembersResponse> UserDirectoryService.addMembersAsync(addMembers request) {
            return base.Channel.addMembersAsync(request);
        }
        
        public System.Threading.Tasks.Task<addMembersResponse> addMembersAsync(GroupPrincipal group, EltenoPrincipal[] principals) {
            addMembers inValue = new addMembers();
            inValue.group = group;
            inValue.principals = principals;
            return ((UserDirectoryService)(this)).addMembersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getGroupResponse UserDirectoryService.getGroup(getGroup request) {
            return base.Channel.getGroup(request);
        }
        
        public GroupPrincipal getGroup(string name) {
            getGroup inValue = new getGroup();
            inValue.name = name;
            getGroupResponse retVal = ((UserDirectoryService)(this)).getGroup(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getGroupResponse> UserDirectoryService.getGroupAsync(getGroup request) {
            return base.Channel.getGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<getGroupResponse> getGroupAsync(string name) {
            getGroup inValue = new getGroup();
            inValue.name = name;
            return ((UserDirectoryService)(this)).getGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        isUserModificationSupportedResponse UserDirectoryService.isUserModificationSupported(isUserModificationSupported request) {
            return base.Channel.isUserModificationSupported(request);
        }
        
        public bool isUserModificationSupported() {
            isUserModificationSupported inValue = new isUserModificationSupported();
            isUserModificationSupportedResponse retVal = ((UserDirectoryService)(this)).isUserModificationSupported(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<isUserModificationSupportedResponse> UserDirectoryService.isUserModificationSupportedAsync(isUserModificationSupported request) {
            return base.Channel.isUserModificationSupportedAsync(request);
        }
        
        public System.Threading.Tasks.Task<isUserModificationSupportedResponse> isUserModificationSupportedAsync() {
            isUserModificationSupported inValue = new isUserModificationSupported();
            return ((UserDirectoryService)(this)).isUserModificationSupportedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        exportGroupsResponse UserDirectoryService.exportGroups(exportGroups request) {
            return base.Channel.exportGroups(request);
        }
        
        public string exportGroups(int flag) {
            exportGroups inValue = new exportGroups();
            inValue.flag = flag;
            exportGroupsResponse retVal = ((UserDirectoryService)(this)).exportGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<exportGroupsResponse> UserDirectoryService.exportGroupsAsync(exportGroups request) {
            return base.Channel.exportGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<exportGroupsResponse> exportGroupsAsync(int flag) {
            exportGroups inValue = new exportGroups();
            inValue.flag = flag;
            return ((UserDirectoryService)(this)).exportGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchPrincipalsResponse UserDirectoryService.searchPrincipals(searchPrincipals request) {
            return base.Channel.searchPrincipals(request);
        }
        
        public SearchResult searchPrincipals(string regularExpression, principalType[] principalTypes, principalProperty[] principalPropertyTypes, int limit) {
            searchPrincipals inValue = new searchPrincipals();
            inValue.regularExpression = regularExpression;
            inValue.principalTypes = principalTypes;
            inValue.principalPropertyTypes = principalPropertyTypes;
            inValue.limit = limit;
            searchPrincipalsResponse retVal = ((UserDirectoryService)(this)).searchPrincipals(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchPrincipalsResponse> UserDirectoryService.searchPrincipalsAsync(searchPrincipals request) {
            return base.Channel.searchPrincipalsAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchPrincipalsResponse> searchPrincipalsAsync(string regularExpression, principalType[] principalTypes, principalProperty[] principalPropertyTypes, int limit) {
            searchPrincipals inValue = new searchPrincipals();
            inValue.regularExpression = regularExpression;
            inValue.principalTypes = principalTypes;
            inValue.principalPropertyTypes = principalPropertyTypes;
            inValue.limit = limit;
            return ((UserDirectoryService)(this)).searchPrincipalsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        createUserResponse UserDirectoryService.createUser(createUser request) {
            return base.Channel.createUser(request);
        }
        
        public UserPrincipal createUser(string username, string password) {
            createUser inValue = new createUser();
            inValue.username = username;
            inValue.password = password;
            createUserResponse retVal = ((UserDirectoryService)(this)).createUser(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createUserResponse> UserDirectoryService.createUserAsync(createUser request) {
            return base.Channel.createUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<createUserResponse> createUserAsync(string username, string password) {
            createUser inValue = new createUser();
            inValue.username = username;
            inValue.password = password;
            return ((UserDirectoryService)(this)).createUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSearchResultsResponse UserDirectoryService.getSearchResults(getSearchResults request) {
            return base.Channel.getSearchResults(request);
        }
        
        public EltenoPrincipal[] getSearchResults(string searchId, int pageNumber, int pageSize) {
            getSearchResults inValue = new getSearchResults();
            inValue.searchId = searchId;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            getSearchResultsResponse retVal = ((UserDirectoryService)(this)).getSearchResults(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getSearchResultsResponse> UserDirectoryService.getSearchResultsAsync(getSearchResults request) {
            return base.Channel.getSearchResultsAsync(request);
        }
        
        public System.Threading.Tasks.Task<getSearchResultsResponse> getSearchResultsAsync(string searchId, int pageNumber, int pageSize) {
            getSearchResults inValue = new getSearchResults();
            inValue.searchId = searchId;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            return ((UserDirectoryService)(this)).getSearchResultsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getMembersResponse UserDirectoryService.getMembers(getMembers request) {
            return base.Channel.getMembers(request);
        }
        
        public EltenoPrincipal[] getMembers(GroupPrincipal group) {
            getMembers inValue = new getMembers();
            inValue.group = group;
            getMembersResponse retVal = ((UserDirectoryService)(this)).getMembers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getMembersResponse> UserDirectoryService.getMembersAsync(getMembers request) {
            return base.Channel.getMembersAsync(request);
        }
        
        public System.Threading.Tasks.Task<getMembersResponse> getMembersAsync(GroupPrincipal group) {
            getMembers inValue = new getMembers();
            inValue.group = group;
            return ((UserDirectoryService)(this)).getMembersAsync(inValue);
        }
        
        /// <summary>
        /// Asynchronously opens the client.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        /// <summary>
        /// Asynchronously closes the client.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.UserDirectoryServicePort)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.UserDirectoryServicePort)) {
                return new System.ServiceModel.EndpointAddress("http://directory-host.example/elteno/ws/UserDirectoryService");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return UserDirectoryServiceClient.GetBindingForEndpoint(EndpointConfiguration.UserDirectoryServicePort);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return UserDirectoryServiceClient.GetEndpointAddress(EndpointConfiguration.UserDirectoryServicePort);
        }
        
        public enum EndpointConfiguration {
            
            UserDirectoryServicePort,
        }
    }
}
