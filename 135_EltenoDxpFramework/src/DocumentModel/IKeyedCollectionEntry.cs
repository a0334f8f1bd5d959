/*
 * An entry in a keyed collection; the non-generic part exposes a secondary owner and a key-changed
 * notice, and the generic part validates and reacts to a new key and recognizes its own key
 * property.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{

    [DoNotUseOutsideAssembly]
    internal interface IKeyedCollectionEntry<TKey> : IKeyedCollectionEntry
    {
        void ValidateChangeToKey(TKey key);

        void ReactToKeyChanged(TKey value);

        bool IsKeyProperty(UndoableProperty<TKey> undoableProperty);
    }

    [DoNotUseOutsideAssembly]
    internal interface IKeyedCollectionEntry
    {
        INode SecondaryOwner { get; }

        void KeyChanged();
    }
}
