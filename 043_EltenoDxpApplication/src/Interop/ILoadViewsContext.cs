/*
 * COM-visible context that creates objects from type names and returns each as a raw IUnknown
 * pointer.
 */
namespace Elteno.Dxp.Application.Interop
{
    using System.Runtime.InteropServices;

    using Elteno.Dxp.Internal;

    [ApiVersion("2.0")]
    [Guid("8b9a5de5-deb8-11db-97f1-0011d8b1a5f4")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILoadViewsContext
    {
        /// <summary>
        /// The name must be assembly-qualified, naming the assembly as well as the type.
        /// </summary>
        [ApiVersion("2.0")]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateObject(string assemblyQualifiedTypeName);

        /// <summary>
        /// Takes the type name and a code base as separate arguments, unlike CreateObject.
        /// </summary>
        [ApiVersion("2.0")]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateObjectFrom(string typeName, string codeBase);
    }
}
