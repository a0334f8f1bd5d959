using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Represents a BulletGraph color range collection.
    /// </summary>
    [Serializable]
    [PersistenceVersion(10, 10)]
    [ApiVersion("4.5.0")]
    public sealed class BulletGraphColorRangeCollection : DocumentNode, IEnumerable<BulletGraphColorRange>
    {
        /// <summary>
        /// Different property names available for the bullet graph color range collection node
        /// </summary>
        [ApiVersion("4.5.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Initializes an instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames() { }

            /// <summary>
            /// Property name for the <see cref="BulletGraphColorRangeCollection"/> Items
            /// </summary>
            [ApiVersion("4.5.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        #region Constructors

        /// <summary>
        /// An undoable list, so adding, removing and clearing ranges can be undone and are saved
        /// with the document.
        /// </summary>
        readonly UndoableList<BulletGraphColorRange> items;

        /// <summary>
        /// Constructor
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal BulletGraphColorRangeCollection()
        {
            CreateProperty(PropertyNames.Items, out items);
        }

        /// <summary>
        /// Binary deserialization constructor
        /// </summary>
        /// <param name="info"> The SerializationInfo object that holds all the information required to serialize the object. </param>
        /// <param name="context"> The StreamingContext struct that holds the additional serialization information. </param>
        BulletGraphColorRangeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only the item list is restored; each range rebuilds its own event relay in its own
            // deserialization constructor.
            DeserializeProperty(info, context, PropertyNames.Items, out items);
        }
        #endregion

        #region Public members

        /// <summary>
        /// Gets the number of color ranges in this collection.
        /// </summary>
        public int Count
        {
            [ApiVersion("4.5.0")]
            get { return items.Count; }
        }

        internal static Color InitialRangeColor
        {
            // The color is read by a fixed index into the shared palette, so the palette must hold
            // at least 36 entries.
            get { return ColorPalette.PaletteColors[35]; }
        }

        /// <summary>
        /// Gets the item at the specified index
        /// </summary>
        public BulletGraphColorRange this[int index]
        {
            [ApiVersion("4.5.0")]
            get
            {
                // Index is checked against Count before the list is read, so an out-of-range index
                // fails in the validation call.
                Robustness.ValidateArgumentIndex("index", Count, index);
                return items[index];
            }
        }

        /// <summary>
        /// Gets the enumerator
        /// </summary>
        [ApiVersion("4.5.0")]
        public IEnumerator<BulletGraphColorRange> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        [ApiVersion("4.5.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Add a new color range to this collection.
        /// </summary>
        /// <returns> The new color range. </returns>
        [ApiVersion("4.5.0")]
        public BulletGraphColorRange AddNew(Color color, string displayName)
        {
            Robustness.ValidateArgumentNotNull("displayName", displayName);
            // The range is built with an empty expression; callers set Expression afterwards.
            var result = new BulletGraphColorRange(color, displayName);
            items.Add(result);
            return result;
        }

        /// <summary>
        /// Removes the BulletGraphColorRange from the collection.
        /// </summary>
        /// <param name="colorRange"> The BulletGraphColorRange to be removed. </param>
        [ApiVersion("4.5.0")]
        public void Remove(BulletGraphColorRange colorRange)
        {
            Robustness.ValidateArgumentNotNull("colorRange", colorRange);
            // Null is rejected before removal; removing a range that is not in the list goes
            // straight to the list's own Remove.
            items.Remove(colorRange);
        }

        /// <summary>
        /// Clears all BulletGraphColorRange from the collection.
        /// </summary>
        [ApiVersion("4.5.0")]
        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Determines the index of a specific item in the BulletGraphColorRange collection.
        /// </summary>
        /// <param name="item">the given BulletGraphColorRange object to find index to.</param>
        /// <returns>The index of the item. Otherwise, -1.</returns>
        [ApiVersion("4.5.0")]
        public int IndexOf(BulletGraphColorRange item)
        {
            // Unlike Remove and Contains, null is not checked here and goes straight to the list.
            return items.IndexOf(item);
        }

        internal bool Contains(BulletGraphColorRange colorRange)
        {
            Robustness.ValidateArgumentNotNull("colorRange", colorRange);
            return items.Contains(colorRange);
        }

        /// <summary>
        /// The result always has one entry per range, in list order, so index i matches this[i];
        /// entries are null where no cursor could be built.
        /// </summary>
        internal List<ExpressionCursor<double>> GetCursors(DataRowCursorBuilder cursorBuilder)
        {
            var result = new List<ExpressionCursor<double>>();
            foreach (var colorRange in items)
            {
                ContinuousRowMapper rowMapper = colorRange.ExpressionColumn.RowMapper;
                // A range without a row mapper gets a null placeholder instead of being skipped,
                // which keeps positions aligned with the ranges.
                if (rowMapper == null)
                {
                    result.Add(null);
                    continue;
                }

                ExpressionCursorBuilder<double> transformedNumericCursor;
                // A mapper that cannot give a transformed numeric cursor also gets a null
                // placeholder, for the same alignment.
                if (rowMapper.TryCreateTransformedNumericCursor(out transformedNumericCursor) == false)
                {
                    result.Add(null);
                    continue;
                }

                // The passed-in builder turns each per-range cursor builder into a cursor.
                result.Add(cursorBuilder.Create(transformedNumericCursor));
            }
            return result;
        }

        #endregion

        #region Protected members

        /// <summary>
        /// This method can e.g. be used by <see cref="ISerializable"/> implementers to write custom values to 
        /// the serialized information. Implementations of this method should in virtually all cases call 
        /// <see cref="DocumentNode.GetObjectData(SerializationInfo, StreamingContext)"/> first,
        /// so that the base class gets the chance to serialize its data.
        /// </summary>
        /// <param name="info">
        /// A <see cref="SerializationInfo"/> object containing the information required to 
        /// serialize the document object.
        /// </param>
        /// <param name="context">
        /// A <see cref="StreamingContext"/> structure containing the source and destination of the serialization stream.
        /// </param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Base data is written first, then the item list under the Items name read back by the
            // deserialization constructor.
            SerializeProperty(info, context, items);
        }

        #endregion
    }
}
