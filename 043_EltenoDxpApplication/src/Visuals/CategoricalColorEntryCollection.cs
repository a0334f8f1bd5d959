using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents the clone behaviors for CategoricalColorEntryCollection.
    /// </summary>
    /// <remarks><para>A Visualizaton is capable of providing several different colorings for
    /// a visual element.  The Categorical Color Map defines a Color mapping given a Category Key.
    /// The <see cref="CategoricalColorEntryCollection"/> uses this type to define the complete color mapping.</para>
    /// <para>Although this node contains a collection of definable color entries, it is not important to use or even be aware of.  The
    /// <see cref="CategoricalColorScheme.ColorMap"/> property that is relayed from this type has special functionality that its
    /// color entry collection property does not provide.</para>
    /// </remarks>
    /// <since>2.0</since>   
    [Serializable]
    [ApiVersion("2.0")]
    //Persistence version log:
    [PersistenceVersion(3, 0)] //10.8.1
    //3.0 10.8.5: Added indexer to CategoricalColorEntryCollection. This causes the source member to not be null anymore and
    //thus this colorMap of CategoricalColorScheme.ColorMap under certain circumstances now gets serialized.
    //2.0 07.10.2009: Schema change.
    [System.Obsolete("Use Coloring instead.")]
    public sealed class CategoricalColorEntryCollection : DocumentNodeKeyedCollectionBase<CategoryKey, CategoricalColorEntry>, IDeserializationCallback
    {
        /// <summary>
        /// The placeholder entry is created and saved only so that the persisted layout keeps a
        /// "ColorEntry" property. Entry data itself lives in the scheme's ColorMap.
        /// </summary>
        [NonSerialized]
        private readonly CategoricalColorEntry dummyColorEntry;

        internal CategoricalColorEntryCollection()
        {
            // The placeholder has no collection, so it never reads from or writes to the ColorMap.
            CreateReadOnlyProperty(PrivatePropertyNames.ColorEntry, new CategoricalColorEntry(null, new CategoryKey("dummy"), Color.Empty), out dummyColorEntry);

            InitEventRelay();
        }

        private void InitEventRelay()
        {
            // Changes to Items are relayed from the scheme's ColorMap, because the collection
            // itself stores no entries.
            CreateEventRelay(PropertyNames.Items, ColorMapTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

        private static readonly StatelessDependencyDeclarer ColorMapTrigger = new StatelessDependencyDeclarer(ColorMap_);

        private static Trigger ColorMap_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((CategoricalColorEntryCollection)node).GetAncestor<CategoricalColorScheme>(), new PropertyName[] { CategoricalColorScheme.PropertyNames.ColorMap });
        }

        #region Overrides

        /// <summary>
        /// Determines whether this collection contains the specified item.
        /// </summary>
        /// <param name="entry">The <see cref="CategoricalColorEntry"/> to search for in the collection.</param>
        /// <returns>True if an item with the same key is in the collection.</returns>
        protected override bool ContainsCore(CategoricalColorEntry entry)
        {
            // Matching is by key only. An entry with the same key and a different color still
            // counts as contained.
            return this.ColorMap.Contains(entry.Key);
        }

        /// <summary>
        /// Determines the index of a specific item in the collection.
        /// </summary>
        /// <param name="entry">The object to locate in the collection</param>
        /// <returns>The index of item if found in the collection; otherwise, -1.</returns>
        protected override int IndexOfCore(CategoricalColorEntry entry)
        {
            return this.ColorMap.GetIndexByKey(entry.Key);
        }

        /// <summary>
        /// Determines whether the collection contains an item with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>True if an item with the same key is in the collection.</returns>
        protected override bool ContainsKeyCore(CategoryKey key)
        {
            return this.ColorMap.Contains(key);
        }

        /// <summary>
        /// Gets the <see cref="CategoricalColorEntry"/> with the specified key.
        /// </summary>
        /// <value>The color entry with the specified key.</value>
        internal CategoricalColorEntry this[CategoryKey key]
        {
            get
            {
                Robustness.ValidateArgumentNotNull("key", key);

                // Each access builds a new entry object, so reference equality between two reads
                // of the same key never holds.
                return new CategoricalColorEntry(this, key, ColorMap[key]);
            }
        }

        /// <summary>
        /// Gets the indexed item.
        /// </summary>
        /// <param name="index">The index.</param>
        protected override CategoricalColorEntry GetIndexedCore(int index)
        {
            var entry = ColorMap.GetByIndex(index);
            // The entry is a snapshot of the key at this index, while its Color getter keeps
            // reading the live map.
            return new CategoricalColorEntry(this, entry.Key, entry.Value);
        }

        internal void Clear()
        {
            ColorMap.Clear();
        }

        protected override int GetCountCore()
        {
            return ColorMap.Count;
        }

        protected override CategoricalColorEntry[] ToArrayCore()
        {
            List<CategoricalColorEntry> entries = new List<CategoricalColorEntry>();
            foreach (var colorMapEntry in ColorMap.GetItems())
            {
                entries.Add(new CategoricalColorEntry(this, colorMapEntry.Key, colorMapEntry.Value));
            }

            return entries.ToArray();
        }

        /// <summary>
        /// Gets the actual <see cref="CategoricalColorEntry"/> given the fuzzy <see cref="CategoricalColorEntry.Key"/> input and the color used for that slice.
        /// </summary>
        /// <param name="key">The CategoricalColorEntry Key that defines the actual Slice Key.</param>
        /// <param name="value">The actual value (raw color) that was defined by the Color Gradient to use when coloring the slice.</param>
        /// <returns><c>true</c> if found, otherwise <c>false</c>.</returns>
        internal bool TryGetValue(CategoryKey key, out CategoricalColorEntry value)
        {
            Robustness.ValidateArgumentNotNull("key", key);

            Color color;
            if (ColorMap.TryGetColor(key, out color))
            {
                value = new CategoricalColorEntry(this, key, color);
                return true;
            }

            value = null;
            return false;
        }

        [Protected]
        internal void Add(CategoricalColorEntry node)
        {
            // node.Color reads from the node's own collection when it has one, so callers should
            // pass a standalone entry created with a null collection.
            ColorMap.Add(node.Key, node.Color);
        }

        [DoNotUseOutsideAssembly]
        internal Color GetColor(CategoryKey key)
        {
            return ColorMap[key];
        }

        protected override IEnumerator<CategoricalColorEntry> GetEnumeratorCore()
        {
            foreach (var colorMapEntry in ColorMap.GetItems())
            {
                yield return new CategoricalColorEntry(this, colorMapEntry.Key, colorMapEntry.Value);
            }
        }

        #endregion // Overrides

        #region Internal API for color entry

        internal void SetItem(CategoricalColorEntry item)
        {
            // The item is expected to be standalone, so its Color is the value stored locally on
            // it and not a lookup into this same map.
            ColorMap[item.Key] = item.Color;
        }

        #endregion // Internal API for color entry

        #region Helpers

        /// <summary>
        /// This returns null when the collection is not under a CategoricalColorScheme. Every
        /// member that uses it then throws a NullReferenceException.
        /// </summary>
        private ColorMap ColorMap
        {
            get
            {
                var scheme = Context.GetAncestor<CategoricalColorScheme>();
                if (scheme == null)
                {
                    return null;
                }

                return scheme.ColorMap;
            }
        }

        #endregion

        #region ISerializable Members

        #region Constructor

        [EditorBrowsable(EditorBrowsableState.Never)]
        private CategoricalColorEntryCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Only the placeholder is restored. Colors come back with the scheme's ColorMap.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorEntry, out dummyColorEntry);

            InitEventRelay();
        }
        #endregion

        [EditorBrowsable(EditorBrowsableState.Never)]
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorEntry, dummyColorEntry);
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
        }

        #endregion

        #region Property Names

        /// <summary>
        /// Defines the property names that are private to this type and hidden from any public API.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName ColorEntry = CreatePropertyName("ColorEntry");
        }

        /// <summary>
        /// Expands upon <see cref="DocumentNode.PropertyNames" />.
        /// </summary>
        // Strictly speaking, the PropertyNames class should have been declared public sealed because all of the children
        // (and descendents) of DocumentNode have made this choice. However, now that this decision has been made, changing
        // the existing descendents to be public sealed would break backward compatibility. We have thus decided to leave
        // the rest of of the existing nodes as they are and rather never make any new ones either public or open.
        [ApiVersion("2.2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Constructor for <see cref="PropertyNames"/>.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Name of the Items property.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }
        #endregion // Property Names      
    }
}
