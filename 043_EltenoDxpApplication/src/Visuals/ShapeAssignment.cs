/*
 * An immutable, serializable pairing of a category-to-shape dictionary with an ordered list of
 * categories. The constructor stores both collections as given, without checking that they agree
 * or that they are not null. GetObjectData writes them under "Mapping" and "OrderedCategories",
 * and the private deserialization constructor reads them back under the same keys and declared
 * types.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    [ImmutableAttribute]
    [PersistenceVersion(11, 0)]
    [Serializable]
    internal class ShapeAssignment : ISerializable
    {
        #region Construction

        /// <summary>
        /// The shape assigned to each category key.
        /// </summary>
        private readonly ImmutableDictionary<CategoryKey, MarkerShape> mapping;

        /// <summary>
        /// The category order, kept apart from the dictionary.
        /// </summary>
        private readonly ImmutableList<CategoryKey> orderedCategories;

        public ShapeAssignment(ImmutableDictionary<CategoryKey, MarkerShape> mapping,
            ImmutableList<CategoryKey> orderedCategories)
        {
            this.mapping = mapping;
            this.orderedCategories = orderedCategories;
        }
        #endregion construction

        #region serialization

        private ShapeAssignment(SerializationInfo info, StreamingContext context)
        {
            // The keys and types here must match the ones written in GetObjectData below.
            mapping = (ImmutableDictionary<CategoryKey, MarkerShape>) info.GetValue("Mapping",
                typeof (ImmutableDictionary<CategoryKey, MarkerShape>));

            orderedCategories = (ImmutableList<CategoryKey>) info.GetValue("OrderedCategories",
                typeof (ImmutableList<CategoryKey>));
        }

        public ImmutableDictionary<CategoryKey, MarkerShape> Mapping
        {
            get
            {
                return mapping;
            }
        }

        public ImmutableList<CategoryKey> OrderedCategories
        {
            get
            {
                return orderedCategories;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The declared types are passed explicitly so that deserialization can ask for exactly
            // these types.
            info.AddValue("Mapping", mapping, typeof (ImmutableDictionary<CategoryKey, MarkerShape>));
            info.AddValue("OrderedCategories", orderedCategories, typeof (ImmutableList<CategoryKey>));
        }

        #endregion serialization
    }
}
