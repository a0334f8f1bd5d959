#pragma warning disable 1591
namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using Elteno.Dxp.Internal;
    using System.ComponentModel;

    [EltenoInternalAttribute]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    public enum Permission {
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        Read,
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        Write,
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        Owner,
        
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        Execute,
    }
}
#pragma warning restore 1591
