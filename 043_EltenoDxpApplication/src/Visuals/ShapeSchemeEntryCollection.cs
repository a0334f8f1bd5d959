/*
 * Presents the shape assignments held by the ancestor ShapeScheme as a keyed collection of
 * ShapeSchemeEntry objects. The collection keeps no entries of its own. Every read, count, lookup
 * and enumeration goes to the ShapeScheme found through Context.GetAncestor, and each key/shape
 * pair is wrapped in a new ShapeSchemeEntry owned by this collection. Writes pass only the key and
 * shape back to the scheme. The Items event relay turns changes to the scheme's ShapeMap property
 * into Items notifications on this collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A collection of <see cref="ShapeSchemeEntry"/> objects. 
    /// </summary>
    [Serializable]
    [PersistenceVersion(10, 10)]
    [ApiVersion("2.0")]
    [Obsolete("This class is obsolete. Use ShapeMap instead.")]
    public sealed class ShapeSchemeEntryCollection : DocumentNodeKeyedCollectionBase<CategoryKey, ShapeSchemeEntry>
    {
        /// <summary>
        /// Placeholder entry with no parent collection, key "dummy" and no shape, registered as a
        /// read-only property. GetObjectData writes it only for non-persistence serialization.
        /// </summary>
        [NonSerialized]
        private readonly ShapeSchemeEntry dummyShapeEntry;

        internal ShapeSchemeEntryCollection()
        {
            CreateReadOnlyProperty(PrivatePropertyNames.ShapeEntry, new ShapeSchemeEntry(null, new CategoryKey("dummy"), null), out dummyShapeEntry);
            InitEventRelay();
        }

        private ShapeSchemeEntryCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the placeholder back under the same property name that GetObjectData writes it
            // to.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ShapeEntry, out dummyShapeEntry);
            InitEventRelay();
        }

        /// <summary>
        /// Resolved on every access rather than cached, so each member reads whichever scheme the
        /// collection currently sits under.
        /// </summary>
        private ShapeScheme ShapeScheme
        {
            get
            {
                return Context.GetAncestor<ShapeScheme>();
            }
        }

        /// <summary>
        /// Stateless, so one static instance serves every collection. For a given node it casts to
        /// this class, finds that node's ShapeScheme and builds a trigger on its ShapeMap property.
        /// InitEventRelay binds this trigger to Items.
        /// </summary>
        static readonly StatelessDependencyDeclarer ShapeMapTrigger = new StatelessDependencyDeclarer(node =>
            Trigger.CreatePropertyTrigger((DocumentNode)((ShapeSchemeEntryCollection)node).ShapeScheme, ShapeScheme.PropertyNames.ShapeMap));
        /// <summary>
        /// Gets a <see cref="ShapeSchemeEntry"/> in the collection based on the specified key. If there is no ShapeSchemeEntry for the key, a new
        /// ShapeSchemeEntry with default properties is returned.
        /// </summary>
        /// <param name="key">The key of the shape scheme entry.</param>
        internal ShapeSchemeEntry this[CategoryKey key]
        {
            get
            {
                // A null key is rejected before the scheme is consulted.
                Robustness.ValidateArgumentNotNull("key", key);

                MarkerShape shape = ShapeScheme[key];

                // Each call wraps the scheme's shape for the key in a new entry object, so two
                // reads of the same key give distinct instances.
                return new ShapeSchemeEntry(this, key, shape);
            }
        }

        [Protected]
        internal void Add(ShapeSchemeEntry node)
        {
            // Only the key and shape reach the scheme. The passed entry object is not kept, so
            // later reads return new wrappers.
            ShapeScheme.AddWithCheck(node.Key, node.Shape);
        }

        internal void Clear()
        {
            ShapeScheme.Clear();
        }

        [DoNotUseOutsideAssembly]
        internal MarkerShape GetShape(CategoryKey key)
        {
            return ShapeScheme[key];
        }

        internal void SetItem(ShapeSchemeEntry item)
        {
            ShapeScheme[item.Key] = item.Shape;
        }

        internal bool TryGetValue(CategoryKey key, out ShapeSchemeEntry value)
        {
            Robustness.ValidateArgumentNotNull("key", key);
            MarkerShape shape;

            // Unlike the indexer, this goes through TryGetShape, and sets value to null and
            // returns false when the scheme has no shape for the key.
            if (ShapeScheme.TryGetShape(key, out shape))
            {
                value = new ShapeSchemeEntry(this, key, shape);
                return true;
            }
            value = null;
            return false;
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override bool ContainsCore(ShapeSchemeEntry entry)
        {
            // Membership is decided by key alone; an entry whose shape differs from the stored one
            // still counts as contained.
            return ShapeScheme.Contains(entry.Key);
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override bool ContainsKeyCore(CategoryKey key)
        {
            return ShapeScheme.Contains(key);
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override int GetCountCore()
        {
            return ShapeScheme.Count;
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override IEnumerator<ShapeSchemeEntry> GetEnumeratorCore()
        {
            // Enumeration is lazy: the scheme is read when iteration starts, and each pair becomes
            // a new entry.
            foreach (KeyValuePair<CategoryKey, MarkerShape> shape in ShapeScheme.GetItems())
            {
                yield return new ShapeSchemeEntry(this, shape.Key, shape.Value);
            }
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override ShapeSchemeEntry GetIndexedCore(int index)
        {
            // The index goes straight to the scheme's GetByIndex, which decides what range is
            // valid.
            KeyValuePair<CategoryKey, MarkerShape> shape = ShapeScheme.GetByIndex(index);
            return new ShapeSchemeEntry(this, shape.Key, shape.Value);
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The placeholder is left out when serializing for persistence.
            if (!context.IsPersistenceSerialization())
            {
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ShapeEntry, dummyShapeEntry);
            }
            base.GetObjectData(info, context);
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override int IndexOfCore(ShapeSchemeEntry entry)
        {
            // The lookup is by key, so the entry's shape plays no part in the index.
            return ShapeScheme.GetIndexByKey(entry.Key);
        }

        /// <inheritdoc cref="DocumentNodeKeyedCollectionBase{TKey, TValue}" />
        protected override ShapeSchemeEntry[] ToArrayCore()
        {
            // This copy is eager, unlike GetEnumeratorCore, so the array is a snapshot of the
            // scheme at the time of the call.
            List<ShapeSchemeEntry> entries = new List<ShapeSchemeEntry>();
            foreach (KeyValuePair<CategoryKey, MarkerShape> shape in ShapeScheme.GetItems())
            {
                entries.Add(new ShapeSchemeEntry(this, shape.Key, shape.Value));
            }

            return entries.ToArray();
        }

        private void InitEventRelay()
        {
            // Raises Items notifications whenever ShapeMapTrigger fires, that is, when the
            // ancestor scheme's ShapeMap property changes.
            CreateEventRelay(PropertyNames.Items, ShapeMapTrigger);
        }

        /// <summary>
        /// Property names used by <see cref="ShapeSchemeEntryCollection"/>.
        /// </summary>
        [ApiVersion("2.2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The name for the <see cref="DocumentNodeKeyedCollectionBase{TKey,TValue}"/> collection.
            /// Holds the value for <see cref="ShapeSchemeEntryCollection"/>.
            /// Notifications are also received when a <see cref="ShapeSchemeEntry"/> is changed.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");

            /// <summary>
            /// Creates a new instance of this class.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName ShapeEntry = CreatePropertyName("ShapeEntry");

            protected PrivatePropertyNames()
            {
            }
        }
    }
}
