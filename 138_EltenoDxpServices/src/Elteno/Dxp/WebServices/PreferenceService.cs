namespace Elteno.Dxp.WebServices {
    using Elteno.Dxp.Internal;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]

    [EltenoInternal]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Web.Services.WebServiceBindingAttribute(Name="PreferenceServiceSoapBinding", Namespace="http://www.springframework.org/schema/beans")]
    public class PreferenceService : Elteno.Dxp.Services.SessionEnabledSoapClient {

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public PreferenceService() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void setPreferencesForPrincipal([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal, [System.Xml.Serialization.XmlElementAttribute("preferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Preference[] preferences) {
            this.Invoke("setPreferencesForPrincipal", new object[] {
                        principal,
                        preferences});
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PreferenceObjectKey getDefaultGroupPreferenceObject([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string principal) {
            object[] results = this.Invoke("getDefaultGroupPreferenceObject", new object[] {
                        principal});
            return ((PreferenceObjectKey)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PreferenceDiff synchronizePreferences([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] PreferenceDiff request) {
            object[] results = this.Invoke("synchronizePreferences", new object[] {
                        request});
            return ((PreferenceDiff)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PreferenceObjectDiff synchronizePreferenceObjects([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] PreferenceObjectDiff request) {
            object[] results = this.Invoke("synchronizePreferenceObjects", new object[] {
                        request});
            return ((PreferenceObjectDiff)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void setPreferenceObjects([System.Xml.Serialization.XmlElementAttribute("preferenceObjects", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] PreferenceObjectEntry[] preferenceObjects) {
            this.Invoke("setPreferenceObjects", new object[] {
                        preferenceObjects});
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void setPreferences([System.Xml.Serialization.XmlElementAttribute("preferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Preference[] preferences) {
            this.Invoke("setPreferences", new object[] {
                        preferences});
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", ResponseNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Preference[] getPreferences([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] EltenoPrincipal principal, [System.Xml.Serialization.XmlElementAttribute("preferenceKeys", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] PreferenceKey[] preferenceKeys) {
            object[] results = this.Invoke("getPreferences", new object[] {
                        principal,
                        preferenceKeys});
            return ((Preference[])(results[0]));
        }
    }
}
