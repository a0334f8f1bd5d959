using System;

namespace Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations
{
    // ReSharper disable once CheckNamespace
    /// <summary>
    /// An usage evaluation flags to be used with <see cref="MeansImplicitUseAttribute"/>.
    /// </summary>
    [Flags]
    internal enum ImplicitUseTargetFlags
    {
        /// <summary> Equals to <see cref="Itself"/>. </summary>
        Default = Itself,

        /// <summary> Indicates an implicit assignment or instantiation of just marked entity. </summary>
        Itself = 1,

        /// <summary>
        /// Indicates an implicit assignment or instantiation of marked entity members. Useful when an entity is implicitly instantiated
        /// through some convention, e.g. ORM entity. Properties, methods, fields and events could be surely implicitly used
        /// (e.g. you won't get any warning related to implicitly used DB column). 
        /// </summary>
        Members = 2,

        /// <summary>
        /// This is a convenience value (aka mask or a
        /// combination of other enumeration values) indicating an implicit assignment or instantiation of both marked entity
        /// and its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
