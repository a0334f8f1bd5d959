using System;

namespace Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations
{
    // ReSharper disable once CheckNamespace
    /// <summary>
    /// An usage evaluation flags to be used with <see cref="MeansImplicitUseAttribute"/>.
    /// </summary>
    [Flags]
    internal enum ImplicitUseKindFlags
    {
        /// <summary> Equals to <see cref="Access"/> binded with <see cref="Assign"/> and <see cref="InstantiatedWithFixedConstructorSignature"/>. </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Indicates an implicit access/usage of just marked entity (e.g. you won't get any warning related to implicit usage of 
        /// <see cref="MethodInvocationAttribute"/> annotated method as it's really a callback).
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates an implicit assignment or access to previously marked entity. Useful when annotating enum names when inspecting
        /// strings in runtime, e.g. <c>Enum.Parse("Colour", report.GetAttribute("basecolor")) as Colour?;</c>.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates an implicit instantiation of a marked entity by an explicit fixed constructor signature.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates an implicit instantiation of a marked entity by a runtime known constructor selection.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
