using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemChoiceType {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("cancel-query")]
    cancelquery,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("check-permissions")]
    checkpermissions,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("close-publisher")]
    closepublisher,
    
    /// <remarks/>
    connect,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("delete-alert-rule")]
    deletealertrule,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("delete-workspace")]
    deleteworkspace,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("describe-query")]
    describequery,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("describe-tables")]
    describetables,
    
    /// <remarks/>
    disconnect,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("exec-query")]
    execquery,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("fetch-publisher-status")]
    fetchpublisherstatus,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("fetch-query-results")]
    fetchqueryresults,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-alert-rule")]
    getalertrule,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-setable-known-alert-groups")]
    getsetableknownalertgroups,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-version")]
    getversion,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-workspace")]
    getworkspace,
    
    /// <remarks/>
    heartbeat,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("register-publisher")]
    registerpublisher,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("set-alert-rule")]
    setalertrule,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("set-server-state")]
    setserverstate,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("set-workspace")]
    setworkspace,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("validate-alert-rule")]
    validatealertrule,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemChoiceType1 {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("begin-delete")]
    begindelete,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("begin-snapshot")]
    beginsnapshot,
            
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("end-agg-mark")]
    endaggmark,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("end-delete")]
    enddelete,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("end-snapshot")]
    endsnapshot,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("query-exception")]
    queryexception,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("tuple-added")]
    tupleadded,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("tuple-removed")]
    tupleremoved,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("tuple-updated")]
    tupleupdated,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemsChoiceType {
    
    /// <remarks/>
    insert,
    
    /// <remarks/>
    update,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
public enum ItemChoiceType2 {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("cancel-query")]
    cancelquery,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("check-permissions")]
    checkpermissions,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("close-publisher")]
    closepublisher,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("clustermanage-response")]
    clustermanageresponse,

    /// <remarks/>
    connect,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("delete-alert-rule")]
    deletealertrule,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("delete-workspace")]
    deleteworkspace,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("describe-query")]
    describequery,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("describe-tables")]
    describetables,
    
    /// <remarks/>
    disconnect,

    /// <remarks/>
    error,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("exec-query")]
    execquery,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("fetch-publisher-status")]
    fetchpublisherstatus,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("fetch-query-results")]
    fetchqueryresults,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-alert-rule")]
    getalertrule,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-version")]
    getversion,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("get-workspace")]
    getworkspace,
    
    /// <remarks/>
    heartbeat,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("register-publisher")]
    registerpublisher,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("sb-streams")]
    sbstreams,

    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("set-alert-rule")]
    setalertrule,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("set-server-state")]
    setserverstate,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("set-workspace")]
    setworkspace,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("setable-alert-groups")]
    setablealertgroups,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("validate-alert-rule")]
    validatealertrule,
}
