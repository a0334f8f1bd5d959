using System; 

namespace Elteno.Dxp.Internal.JetBrainsAnnotations 
{    
    /// <summary>Indicates that the function argument should be a string literal and match one of the parameters of the caller function.</summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)] 
    internal sealed class InvokerParameterNameAttribute : Attribute 
    {  
    }
}
