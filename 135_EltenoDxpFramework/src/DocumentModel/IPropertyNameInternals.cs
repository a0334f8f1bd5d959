using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    // This interface abstracts away which object that handles the Internals of a particular PropertyName object.
    // Currently, the PropertyName class and some of its subclasses act as flyweight objects that shares
    // intrinsic state between different property name objects. It is however desired that the flyweight state is
    // separate from the PropertyName class. In order to achieve this, this interface is introduced which
    // tells classes that wants to manipulate the internals of PropertyName which object to manipulate.
    // The problem arised in the case where PropertyNameLists was used, because the reference of the PropertyName object
    // was changed after serialization. We thus use this interface to set up a case where a PropertyName object can
    // only be bound to one internals conceptually, but the actual object might change due to list item changes.
    internal interface IPropertyNameInternals
    {
        /// <summary>
        /// This is the only member: the name string of the PropertyName bound to these internals.
        /// </summary>
        String Name { get; }
    }

}
