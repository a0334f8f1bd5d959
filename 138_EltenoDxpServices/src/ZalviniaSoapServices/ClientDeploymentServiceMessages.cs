namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;
    using Elteno.Dxp.Internal;
    using System.ComponentModel;
    
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="createWorkspace", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class createWorkspace
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string area;
        
        public createWorkspace()
        {
        }
        
        public createWorkspace(string area)
        {
            this.area = area;
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="createWorkspaceResponse", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class createWorkspaceResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ClientDistribution @return;
        
        public createWorkspaceResponse()
        {
        }
        
        public createWorkspaceResponse(ClientDistribution @return)
        {
            this.@return = @return;
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="deployWorkspace", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class deployWorkspace
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string version;
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=1)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=2)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool forceUpdate;
        
        public deployWorkspace()
        {
        }
        
        public deployWorkspace(string version, string description, bool forceUpdate)
        {
            this.version = version;
            this.description = description;
            this.forceUpdate = forceUpdate;
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="deployWorkspaceResponse", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class deployWorkspaceResponse
    {
        public deployWorkspaceResponse()
        {
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="addFile", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class addFile
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string attachmentID;
        
        public addFile()
        {
        }
        
        public addFile(string attachmentID)
        {
            this.attachmentID = attachmentID;
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="addFileResponse", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class addFileResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ClientDistribution @return;
        
        public addFileResponse()
        {
        }
        
        public addFileResponse(ClientDistribution @return)
        {
            this.@return = @return;
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="getPackage", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class getPackage
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string packageID;
        
        public getPackage()
        {
        }
        
        public getPackage(string packageID)
        {
            this.packageID = packageID;
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="getPackageResponse", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal class getPackageResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public getPackageResponse()
        {
        }
        
        public getPackageResponse(string @return)
        {
            this.@return = @return;
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [EltenoInternal]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public class ClientPackage
    {
        private string nameField;

        private string versionField;

        private string descriptionField;

        private System.DateTimeOffset lastModifiedField;

        private string idField;

        private string seriesIdField;

        private IntendedClient intendedClientField;

        private PlatformType intendedPlatformField;

        private DeploymentState deploymentStateField;

        public ClientPackage()
        {
            this.intendedPlatformField = PlatformType.WINDOWS;
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public System.DateTime lastModified
        {
            get
            {
                return WcfSoapHelpers.ToDateTime(((System.DateTimeOffset)(this.lastModifiedField.LocalDateTime)));
            }
            set
            {
                this.lastModifiedField = WcfSoapHelpers.ToDateTimeOffset(value);
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public string seriesId
        {
            get
            {
                return this.seriesIdField;
            }
            set
            {
                this.seriesIdField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public IntendedClient intendedClient
        {
            get
            {
                return this.intendedClientField;
            }
            set
            {
                this.intendedClientField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public PlatformType intendedPlatform
        {
            get
            {
                return this.intendedPlatformField;
            }
            set
            {
                this.intendedPlatformField = value;
            }
        }

        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DeploymentState deploymentState
        {
            get
            {
                return this.deploymentStateField;
            }
            set
            {
                this.deploymentStateField = value;
            }
        }
    }
}
