#pragma warning disable 1591

namespace Elteno.Dxp.WebServices {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using Elteno.Dxp.Internal;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum Permission {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Read,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Write,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Owner,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Execute,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum SortMode {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Ascending,

        [EditorBrowsable(EditorBrowsableState.Never)]
        Descending,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum PropertyName {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        None,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Title,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Modified,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Created,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Accessed,
        
        [System.Xml.Serialization.XmlEnumAttribute("Content-size")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        Contentsize,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Description,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum Fields {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Default,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Properties,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Permissions,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Dependencies,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Path,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Content,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum ConflictResolution {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        KeepNew,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        KeepBoth,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        KeepOld,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum DeploymentWarningType {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        DuplicateDeclarationOfPublicResource,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        UnresolvedAssemblyReference,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        UnresolvedNonAssemblyReference,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        MissingSetupLauncher,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        MissingLoader,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        MissingStarter,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        OtherIssue,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [EltenoInternal()]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum principalType {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        User,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Group,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum principalProperty {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        NAME,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        DISPLAY_NAME,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        EMAIL,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum ServiceProviderType {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        Internal,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        External,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        All,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum UserDirectoryOperation {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        ReadUsers,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        WriteUsers,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        ReadGroups,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        WriteGroups,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    [EltenoInternal()]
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
}

#pragma warning restore 1591
