/*
 * Typed mutable property: it returns its trigger host and property name, reads its value in raw
 * and normal form, and registers or unregisters internal and external handler connections, each
 * paired with a reference trigger declarer.
 */
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IMutableProperty<T> : IMutableProperty
    {
        IMutablePropertyTriggerHost<T> GetMutablePropertyTriggerHost();

        /// <summary>
        /// Every Add here has a Remove taking the same connection type and declarer, so
        /// registrations are undone with the same pair of arguments.
        /// </summary>
        void AddInternal(InternalEventHandlerConnection dependant,
            ReferenceTriggerDeclarer<T> declarer);

        void RemoveInternal(InternalEventHandlerConnection dependant,
            ReferenceTriggerDeclarer<T> declarer);

        void AddExternal(ExternalEventHandlerConnection dependant,
            ReferenceTriggerDeclarer<T> declarer);

        void RemoveExternal(ExternalEventHandlerConnection dependant,
            ReferenceTriggerDeclarer<T> declarer);

        PropertyName GetPropertyName();

        T RawGetValue();

        T GetValue();
    }

}
