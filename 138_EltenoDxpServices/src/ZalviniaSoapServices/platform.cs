namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Configuration.Provider;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd")]
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
[EditorBrowsable(EditorBrowsableState.Never)]
    public enum platform {
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        LINUX,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        WINDOWS,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        WINDOWS_X86,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        WINDOWS_X64,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        SUNOS,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        OSX,
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        UNIVERSAL,
    }
}
