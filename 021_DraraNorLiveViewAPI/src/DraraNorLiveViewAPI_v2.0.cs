using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="external-connection-type-type")]
public enum externalconnectiontypetype {
    
    /// <remarks/>
    LiveView,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("custom-table-provider")]
    customtableprovider,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("CEP-query-tables")]
    CEPquerytables,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("jdbc-tables")]
    jdbctables,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("active-spaces-tables")]
    activespacestables
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="direction-type")]
public enum directiontype {
    
    /// <remarks/>
    ASC,
    
    /// <remarks/>
    DESC,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="data-type-type")]
public enum datatypetype {
    
    /// <remarks/>
    @string,
    
    /// <remarks/>
    @long,

    /// <remarks/>
    @double,
    
    /// <remarks/>
    @int,

    /// <remarks/>
    timestamp,

    /// <remarks/>
    blob,

    /// <remarks/>
    @bool,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="client-type")]
public enum clienttype {
    
    /// <remarks/>
    streaming_binary_big,
    
    /// <remarks/>
    streaming_binary_little,
    
    /// <remarks/>
    polling,
    
    /// <remarks/>
    websockets,
    
    /// <remarks/>
    rest_v1,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="response-status-type")]
public enum responsestatustype {
    
    /// <remarks/>
    success,
    
    /// <remarks/>
    failure,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="server-state")]
public enum serverstate {
    
    /// <remarks/>
    stopped,
    
    /// <remarks/>
    starting,
    
    /// <remarks/>
    started,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="query-type")]
public enum querytype {
    
    /// <remarks/>
    SNAPSHOT,
    
    /// <remarks/>
    SNAPSHOT_AND_CONTINUOUS,
    
    /// <remarks/>
    CONTINUOUS,
    
    /// <remarks/>
    DELETE,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="status-type")]
public enum statustype {
    
    /// <remarks/>
    valid,
    
    /// <remarks/>
    invalid,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="alert-type")]
public enum alerttype {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("query-alert")]
    queryalert,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("cron-alert")]
    cronalert,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(TypeName="data-type")]
public enum datatype {
    
    /// <remarks/>
    @string,
    
    /// <remarks/>
    @double,
    
    /// <remarks/>
    @long,
    
    /// <remarks/>
    @int,
    
    /// <remarks/>
    @float,
    
    /// <remarks/>
    @boolean,
    
    /// <remarks/>
    timestamp,
    
    /// <remarks/>
    blob,
    
    /// <remarks/>
    list,
}
