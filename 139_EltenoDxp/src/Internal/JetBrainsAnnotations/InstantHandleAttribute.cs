using System; 

namespace Elteno.Dxp.Internal.JetBrainsAnnotations 
{ 
    /// <summary> 
    /// Indicates that a delegate parameter is invoked or closed by annotated method. 
    /// It is recommended to add the annotation if the marked method immediately executes passed delegate 
    /// (for example, <see cref="System.Linq.Enumerable.Any{T}"/>), or <see cref="Action.Invoke()"/> is allowed on <c>null</c> value, 
    /// or the annotated method synchronously enumerates passed enumerable or queryable parameter using one of its methods, for example, <see cref="System.Linq.Enumerable.ToArray{T}"/>. 
    /// When the parameter type is <see cref="System.Collections.Generic.IEnumerable{T}"/>, the type parameter has the same declaration side as the method annotated. 
    /// </summary> 
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)] 
    internal sealed class InstantHandleAttribute : Attribute 
    { 
    } 
} 
