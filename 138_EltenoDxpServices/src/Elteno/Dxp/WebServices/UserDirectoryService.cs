namespace Elteno.Dxp.WebServices
{
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Services;

    
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UserDirectoryServiceSoapBinding", Namespace="http://www.springframework.org/schema/beans")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class UserDirectoryService : SessionEnabledSoapClient
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public UserDirectoryService()
        {
        }
    
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserPrincipal createUser([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string username, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string password) {
            object[] results = this.Invoke("createUser", new object[] {
                        username,
                        password});
            return ((UserPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void discardSearchResults([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string searchId) {
            this.Invoke("discardSearchResults", new object[] {
                        searchId});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EltenoPrincipal[] getMembers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal group) {
            object[] results = this.Invoke("getMembers", new object[] {
                        group});
            return ((EltenoPrincipal[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal[] getGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string regularExpression) {
            object[] results = this.Invoke("getGroups", new object[] {
                        regularExpression});
            return ((GroupPrincipal[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserPrincipal[] getUsers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string regularExpression) {
            object[] results = this.Invoke("getUsers", new object[] {
                        regularExpression});
            return ((UserPrincipal[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal, [System.Xml.Serialization.XmlElementAttribute("groups", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal[] groups) {
            this.Invoke("setGroups", new object[] {
                        principal,
                        groups});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool isUserModificationSupported() {
            object[] results = this.Invoke("isUserModificationSupported", new object[0]);
            return ((bool)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SearchResult searchMembers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal group) {
            object[] results = this.Invoke("searchMembers", new object[] {
                        group});
            return ((SearchResult)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal[] getGroupsRecursive([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal) {
            object[] results = this.Invoke("getGroupsRecursive", new object[] {
                        principal});
            return ((GroupPrincipal[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal createGroup([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string groupName) {
            object[] results = this.Invoke("createGroup", new object[] {
                        groupName});
            return ((GroupPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string exportUsers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int flag) {
            object[] results = this.Invoke("exportUsers", new object[] {
                        flag});
            return ((string)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void removePrincipal([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal) {
            this.Invoke("removePrincipal", new object[] {
                        principal});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal[] getParentGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal) {
            object[] results = this.Invoke("getParentGroups", new object[] {
                        principal});
            return ((GroupPrincipal[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void renamePrincipal([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string newName) {
            this.Invoke("renamePrincipal", new object[] {
                        principal,
                        newName});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setDisplayName([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string newName) {
            this.Invoke("setDisplayName", new object[] {
                        principal,
                        newName});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SearchResult searchUsersAndGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string regularExpression) {
            object[] results = this.Invoke("searchUsersAndGroups", new object[] {
                        regularExpression});
            return ((SearchResult)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SearchResult searchPrincipals([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string regularExpression, [System.Xml.Serialization.XmlElementAttribute("principalTypes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] principalType[] principalTypes, [System.Xml.Serialization.XmlElementAttribute("principalPropertyTypes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] principalProperty[] principalPropertyTypes, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int limit) {
            object[] results = this.Invoke("searchPrincipals", new object[] {
                        regularExpression,
                        principalTypes,
                        principalPropertyTypes,
                        limit});
            return ((SearchResult)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setPasswordForUser([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] UserPrincipal user, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string password) {
            this.Invoke("setPasswordForUser", new object[] {
                        user,
                        password});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SearchResult searchGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string regularExpression) {
            object[] results = this.Invoke("searchGroups", new object[] {
                        regularExpression});
            return ((SearchResult)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string importGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int flag, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string attachmentId) {
            object[] results = this.Invoke("importGroups", new object[] {
                        flag,
                        attachmentId});
            return ((string)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserPrincipal getUser([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string name) {
            object[] results = this.Invoke("getUser", new object[] {
                        name});
            return ((UserPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SearchResult searchUsers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string regularExpression) {
            object[] results = this.Invoke("searchUsers", new object[] {
                        regularExpression});
            return ((SearchResult)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EltenoPrincipal getPrincipal([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string id) {
            object[] results = this.Invoke("getPrincipal", new object[] {
                        id});
            return ((EltenoPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setMembers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal group, [System.Xml.Serialization.XmlElementAttribute("principals", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal[] principals) {
            this.Invoke("setMembers", new object[] {
                        group,
                        principals});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool isAdministrator() {
            object[] results = this.Invoke("isAdministrator", new object[0]);
            return ((bool)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setPassword([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string oldPassword, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string newPassword) {
            this.Invoke("setPassword", new object[] {
                        oldPassword,
                        newPassword});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal getPrimaryGroup([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal) {
            object[] results = this.Invoke("getPrimaryGroup", new object[] {
                        principal});
            return ((GroupPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setPrimaryGroup([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal group) {
            this.Invoke("setPrimaryGroup", new object[] {
                        principal,
                        group});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string importUsers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int flag, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string attachmentId) {
            object[] results = this.Invoke("importUsers", new object[] {
                        flag,
                        attachmentId});
            return ((string)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal getGroup([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string name) {
            object[] results = this.Invoke("getGroup", new object[] {
                        name});
            return ((GroupPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void addMembers([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal group, [System.Xml.Serialization.XmlElementAttribute("principals", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal[] principals) {
            this.Invoke("addMembers", new object[] {
                        group,
                        principals});
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal getAdministratorGroup() {
            object[] results = this.Invoke("getAdministratorGroup", new object[0]);
            return ((GroupPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal createChildGroup([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] GroupPrincipal parentGroup, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string groupName) {
            object[] results = this.Invoke("createChildGroup", new object[] {
                        parentGroup,
                        groupName});
            return ((GroupPrincipal)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupHierarchy[] getGroupHierarchy() {
            object[] results = this.Invoke("getGroupHierarchy", new object[0]);
            return ((GroupHierarchy[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EltenoPrincipal[] getSearchResults([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string searchId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int pageNumber, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int pageSize) {
            object[] results = this.Invoke("getSearchResults", new object[] {
                        searchId,
                        pageNumber,
                        pageSize});
            return ((EltenoPrincipal[])(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string exportGroups([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int flag) {
            object[] results = this.Invoke("exportGroups", new object[] {
                        flag});
            return ((string)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool isGroupModificationSupported() {
            object[] results = this.Invoke("isGroupModificationSupported", new object[0]);
            return ((bool)(results[0]));
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool isPasswordModificationSupported() {
            object[] results = this.Invoke("isPasswordModificationSupported", new object[0]);
            return ((bool)(results[0]));
        }
    }
}
