/*
 * Keeps a marker shape for each category by merging an automatic shape assignment with categories
 * and shapes the user added, giving one computed ShapeAssignment that holds an ordered category
 * list and a category-to-shape mapping. The three stored inputs feed a runtime property whose
 * trigger recomputes the merge when any of them changes, and a ShapeMap event relay fires when
 * that computed value changes. Lookups that miss the mapping may fall back to a palette shape
 * chosen from the category's hash. Files older than persistence version 10.10 hold a flat array of
 * key/shape pairs that is replayed as user entries after deserialization. ShapeSchemeEntry holds
 * one key and shape and reads and writes through its owning collection when it has one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Visuals;

using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{

    /// <summary>
    /// Describes a class <br></br>
    /// Inherits from: DocumentNode
    /// </summary>
	/// <remarks>
	/// This type is obsolete. Use <see cref="ShapeMap"/> instead. <br></br>
	/// Contains shape associations <see cref="ShapeSchemeEntry"></see> for visualization categories.
	/// </remarks>	
    [Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(10, 10)]
    [System.Obsolete("Use ShapeMap instead.")]
	[Serializable]
	public sealed class ShapeScheme : DocumentNode
    {
		/// <summary>
		/// Caps how many categories the merge takes from the automatic assignment; user-added
		/// categories are appended without checking it, so only they can push the merged list past
		/// this count.
		/// </summary>
		internal const int HeuristicShapeAssignmentMaxCount = 256;

        /// <summary>
        /// Describes class PropertyNames
        /// Inherits from: Framework/DocumentModel/DocumentNode
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersionAttribute("2.2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
            /// <summary>
            /// Default constructor.
            /// </summary>
            protected PropertyNames() { }

			/// <summary>
			/// Describes a class <br></br>
			/// Defines a Name Property: ShapeMap <br></br>
			/// Inherits from: ShapeScheme(DocumentNode)
			/// </summary>
            [Elteno.Dxp.Internal.ApiVersionAttribute("2.2.0")]
			public static readonly PropertyName ShapeMap = CreatePropertyName("ShapeMap");

			internal static readonly PropertyName AutomaticShapeAssignment = CreatePropertyName("AutomaticShapeAssignment");
			internal static readonly PropertyName UserSetShapes = CreatePropertyName("UserSetShapes");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
            protected PrivatePropertyNames() { }

			/// <summary>
			/// ShapeAssignment names the computed runtime property, and UserAddedCategories stores
			/// each added category with the position at which it joins the automatic order.
			/// </summary>
			public static readonly PropertyName Entries = CreatePropertyName("Entries");
            internal static readonly PropertyName ShapeAssignment = CreatePropertyName("ShapeAssignment");
			internal static readonly PropertyName UserAddedCategories = CreatePropertyName("UserAddedCategories");
		}

#pragma warning disable 0618 // ShapeSchemeEntryCollection is obsolete, but only here

		/// <summary>
		/// Used internally.
		/// </summary>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal ShapeScheme()
		{
			// The Entries collection starts empty, and the ShapeMap wrapper is built over this
			// scheme.
			CreateReadOnlyProperty(PrivatePropertyNames.Entries, new ShapeSchemeEntryCollection(), out shapeCollection);
			shapeMap = new ShapeMap(this);

			CreateProperty(PropertyNames.AutomaticShapeAssignment, out automaticShapeAssignment, new AutomaticShapeAssignment());
			CreateProperty(PropertyNames.UserSetShapes, out userSetShapes);
			CreateProperty(PrivatePropertyNames.UserAddedCategories, out userAddedCategories);

			// Runs after the stored properties are created because the trigger and computer it
			// registers read all three of them.
			InitRuntimeProperties(out shapeAssignment);
		}

		private ShapeScheme(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Older files stored only a ShapeMap array of key/shape pairs, so the stored
			// properties start at their defaults and the pairs are added to them later.
			if (GetPersistedVersion(info, context, typeof(ShapeScheme)).IsLessThan(10, 10))
			{
				CreateProperty(PropertyNames.AutomaticShapeAssignment, out automaticShapeAssignment, new AutomaticShapeAssignment());
				CreateProperty(PropertyNames.UserSetShapes, out userSetShapes);
				CreateProperty(PrivatePropertyNames.UserAddedCategories, out userAddedCategories);
				CreateReadOnlyProperty(PrivatePropertyNames.Entries, new ShapeSchemeEntryCollection(), out shapeCollection);

				var entries = (KeyValuePair<CategoryKey, MarkerShape>[])info.GetValue(PropertyNames.ShapeMap.Internals.Name, typeof(KeyValuePair<CategoryKey, MarkerShape>[]));
				// Deferred until deserialization completes; the replay writes into
				// userAddedCategories and userSetShapes, which must exist by then.
				DeserializationContext.AddPostDeserializationCallback(context, () => AddShapeSchemeEntriesFileCompatibility_Pre50(entries));
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.AutomaticShapeAssignment, out automaticShapeAssignment);
				DeserializeProperty(info, context, PropertyNames.UserSetShapes, out userSetShapes);
				DeserializeProperty(info, context, PrivatePropertyNames.UserAddedCategories, out userAddedCategories);
				
				// GetObjectData leaves Entries out for persistence serialization, so here it is
				// created empty; in other contexts it was written and is read back.
				if (context.IsPersistenceSerialization())
				{
					CreateReadOnlyProperty(PrivatePropertyNames.Entries, new ShapeSchemeEntryCollection(), out shapeCollection);
				}
				else
				{
					DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Entries, out shapeCollection);
				}
			}
			// ShapeMap is never serialized and is rebuilt on every path.
			shapeMap = new ShapeMap(this);

			InitRuntimeProperties(out shapeAssignment);
		}

		/// <summary>
		/// Gets the shape schema entry collection for this <b>ShapeScheme</b>.
		/// <br/>Note that new entries should not be created from this method, but rather a new <see cref="ShapeScheme"/> should be created and those entries added separately.
		/// </summary>
        [Obsolete("Use ShapeMap instead.")]
        [Elteno.Dxp.Internal.ApiVersion("2.0")]
		public ShapeSchemeEntryCollection Entries { get { return shapeCollection; } }

		/// <summary>
		/// The container of shape/category associations.
		/// </summary>
		[Elteno.Dxp.Internal.ApiVersion("2.2.0")]
		public ShapeMap ShapeMap { get { return shapeMap; } }

		internal AutomaticShapeAssignment AutomaticShapeAssignment
		{
			get { return automaticShapeAssignment.Value; }
			private set { automaticShapeAssignment.Value = value; }
		}

		/// <summary>
		/// Counts categories in the merged assignment, user-added ones included.
		/// </summary>
		internal int Count { get { return ShapeAssignment.Mapping.Count; } }
		private ShapeAssignment ShapeAssignment { get { return shapeAssignment.Value; } }

		/// <summary>
		/// The getter never stores anything: a category missing from the mapping gets a
		/// hash-derived palette shape on each read.
		/// </summary>
		internal MarkerShape this[CategoryKey category]
		{
			get
			{
				Robustness.ValidateArgumentNotNull("category", category);
				
				MarkerShape shape;
                if (!ShapeAssignment.Mapping.TryGetValue(category, out shape))
				{
					var palette = new MarkerShapePalette();
                    palette.SetShapeBy();
                    shape = GetMarkerShapeUsingHash(palette, category);
				}
				return shape;
			}
            set
            {
				// Local copy captured by the transaction delegate below.
				ShapeScheme shapeScheme = this;
				Robustness.ValidateArgumentNotNull("category", category);
				Robustness.ValidateArgumentNotNull("value", value);

				// Both branches run inside one internal transaction, so the writes of Add land
				// together.
				this.InternalTransaction(delegate
				{
					// A category already in the merged mapping keeps its place in the order, and
					// only its shape is overridden through userSetShapes.
					if (!shapeScheme.ShapeAssignment.Mapping.ContainsKey(category))
					{
						//category not present in Automatic ShapeAssignment
						Add(category, value);						
					}
					else
					{
						//category is present in Automatic ShapeAssignment
						Set(category, value);
					}
				});
                    
            }
		}

		/// <summary>
		/// Sets the shape for a category.
		/// </summary>
		/// <param name="categoryKey">Key to the category.</param>
		/// <param name="shape">Shape to be set.</param>
        [Elteno.Dxp.Internal.ApiVersion("2.0")]
        [Obsolete("This method is obsolete. Use ShapeMap instead.")]
        public void SetShape(CategoryKey categoryKey, MarkerShape shape)
        {
            Robustness.ValidateArgumentNotNull("categoryKey", categoryKey);
            // Routes through the indexer setter, which also rejects a null shape.
            this[categoryKey] = shape;
        }

		/// <summary>
		/// Gets the shape for a category.
		/// </summary>
		/// <param name="key">Key to the category.</param>
        /// <param name="shape">When this method returns, contains a <see cref="MarkerShape"/> for the given <see cref="CategoryKey"/>, if the key is found; otherwise, returns null. This parameter is passed uninitialized.</param>
        /// <returns>true if the key is found.</returns>
        [Elteno.Dxp.Internal.ApiVersion("2.0")]
        public bool TryGetShape(CategoryKey key, out MarkerShape shape)
        {
            // Unlike the indexer, there is no palette fallback: a category outside the mapping
            // reports false.
            var result = ShapeAssignment.Mapping.TryGetValue(key, out shape);
            if (!result)
            {
                shape = null;
            }
            return result;
        }

		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal IList<CategoryKey> GetCategories()
		{
			// Copies the ordered categories and sorts them by CategoryKey's default ordering, so
			// the result does not follow merged order; callers get a read-only view.
			var categories = new List<CategoryKey>(ShapeAssignment.OrderedCategories);
			categories.Sort();
			return categories.AsReadOnly();
		}

		internal bool Contains(CategoryKey category)
		{
			return ShapeAssignment.Mapping.ContainsKey(category);
		}

		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal MarkerShape GetShape(CategoryKey key)
		{
			// Returns null for an unknown key instead of the hash-derived shape the indexer gives.
			return ShapeAssignment.Mapping.ContainsKey(key) ? ShapeAssignment.Mapping[key] : null;
		}

		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal MarkerShape[] BuildShapeArray(CategoryMapper indexMapper)
		{
			// Slots follow the mapper's key-set enumeration order; one palette is shared by every
			// fallback in the loop.
			var result = new MarkerShape[indexMapper.CategoryCount];
			var palette = new MarkerShapePalette();
            palette.SetShapeBy();
            
			int currentIndex = 0;
			foreach (var categoryKey in indexMapper.GetCategoriesKeySet())
			{
				// Raw keys from the mapper are wrapped in CategoryKey before the lookup.
				var key = new CategoryKey(categoryKey);
				MarkerShape shape;
				if (!ShapeAssignment.Mapping.TryGetValue(key, out shape))
				{
					shape = GetMarkerShapeUsingHash(palette, key);
				}
				result[currentIndex++] = shape;
			}
			return result;
		}

		/// <summary>
		/// Resets all three stored inputs; replacing the automatic assignment fires the trigger, so
		/// ShapeAssignment is recomputed from an empty state.
		/// </summary>
		internal void Clear()
		{
			userSetShapes.Clear();
			userAddedCategories.Clear();
			automaticShapeAssignment.Value = new AutomaticShapeAssignment();
		}
		
		/// <summary>
		/// Linear scan of the merged order using object.Equals; returns -1 when absent. The index
		/// matches what GetByIndex expects.
		/// </summary>
		internal int GetIndexByKey(CategoryKey key)
		{
			ImmutableList<CategoryKey> orderedKeys = this.ShapeAssignment.OrderedCategories;
			for(int i = 0; i < orderedKeys.Count; i++)
			{
				if (object.Equals(key, orderedKeys[i]))
				{
					return i;
				}
			}
			return -1;
		}
		
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal void AddWithCheck(CategoryKey category, MarkerShape shape)
		{
			// Any category already in the merged mapping is refused, including one that came only
			// from the automatic assignment.
			if (ShapeAssignment.Mapping.ContainsKey(category))
			{
				throw new System.ArgumentException(Localization.Format("There is already an entry for the specified key '{0}'.", category.ToString()));
			}
			Add(category, shape);
		}

		internal KeyValuePair<CategoryKey, MarkerShape> GetByIndex(int index)
		{
			// Reads the category at the merged-order position and its shape from the mapping,
			// which holds every category in that order.
			CategoryKey category = this.ShapeAssignment.OrderedCategories[index];
			return new KeyValuePair<CategoryKey, MarkerShape>(category, this.ShapeAssignment.Mapping[category]);
		}

		internal IList<MarkerShape> GetStableShapes()
		{
            // Shapes come out in merged order, so position i lines up with GetByIndex(i).
            List<MarkerShape> shapes = new List<MarkerShape>(Count);
            var orderedCategories = ShapeAssignment.OrderedCategories;
            for (int i = 0; i < orderedCategories.Count; i++)
            {
                shapes.Add(ShapeAssignment.Mapping[orderedCategories[i]]);
            }

            return shapes.AsReadOnly();   
		}

		internal IList<KeyValuePair<CategoryKey, MarkerShape>> GetItems()
		{
			var items = new List<KeyValuePair<CategoryKey, MarkerShape>>(Count);
            var orderedCategories = ShapeAssignment.OrderedCategories;
            
            for (int i = 0; i < orderedCategories.Count; i++)
            {
                CategoryKey key = orderedCategories[i];
                // The indexer always hits the mapping here, because the compute step builds the
                // mapping from this same category list.
                items.Add(new KeyValuePair<CategoryKey, MarkerShape>(key, this[key]));
            }
            return items.AsReadOnly();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// The computed ShapeAssignment is not written; it is rebuilt from these three stored
			// properties after loading.
			SerializeProperty(info, context, automaticShapeAssignment);
			SerializeProperty(info, context, userSetShapes);
			SerializeProperty(info, context, userAddedCategories);

			if (!context.IsPersistenceSerialization())
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Entries, shapeCollection);
			}
		}
		
		readonly ShapeSchemeEntryCollection shapeCollection;

		readonly ShapeMap shapeMap;

		/// <summary>
		/// Static delegates shared by all instances; each casts the node it receives back to
		/// ShapeScheme.
		/// </summary>
		static readonly StatelessDependencyDeclarer ShapeAssignmentTrigger = ShapeAssignmentTrigger_;
		static readonly StatelessPropertyComputer<ShapeAssignment> ShapeAssignmentCompute = ShapeAssignmentCompute_;
		static readonly StatelessDependencyDeclarer ShapeMapTrigger = ShapeMapTrigger_;
		readonly UndoableProperty<AutomaticShapeAssignment> automaticShapeAssignment;

		readonly UndoableDictionary<CategoryKey, MarkerShape> userSetShapes;
		/// <summary>
		/// Each pair holds a category and the automatic category count recorded when it was added.
		/// </summary>
		readonly UndoableList<ImmutablePair<CategoryKey, int>> userAddedCategories;
		readonly RuntimeProperty<ShapeAssignment> shapeAssignment;

#pragma warning restore 0618

		private static Trigger ShapeMapTrigger_(DocumentNode node)
		{
			var shapeScheme = (ShapeScheme)node;
			// The ShapeMap relay depends only on the computed ShapeAssignment, so it fires once
			// per recomputation.
			return Trigger.CreatePropertyTrigger(shapeScheme, PrivatePropertyNames.ShapeAssignment);			
		}

		private static MarkerShape GetMarkerShapeUsingHash(MarkerShapePalette palette, CategoryKey category)
		{
			// A category always maps to the same palette slot for a given palette; for example, a
			// hash of -7 with 5 palette shapes gives index 7 % 5 = 2.
			return new MarkerShape(palette.Shapes[Math.Abs(CategoricalColorRule.GetHashCode(category)) % palette.Shapes.Count]);
		}

        private static Trigger ShapeAssignmentTrigger_(DocumentNode node)
        {
            ShapeScheme shapeScheme = (ShapeScheme)node;
            // Fires when the user lists change, when AutomaticShapeAssignment is replaced, or when
            // the Value of the current automatic assignment changes.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(shapeScheme, PrivatePropertyNames.UserAddedCategories, PropertyNames.UserSetShapes),
                Trigger.CreateMutablePropertyTrigger<AutomaticShapeAssignment>(shapeScheme, PropertyNames.AutomaticShapeAssignment, automaticShapeAssignment => Trigger.CreatePropertyTrigger(automaticShapeAssignment, StatefulRuntimeProperty<ShapeAssignment>.PropertyNames.Value)));
        }

        /// <summary>
        /// Constructs the result of ShapeAssignment by pulling tha automatic shape assignment, and merging it with the user added entries.
        /// </summary>
        private static ShapeAssignment ShapeAssignmentCompute_(DocumentNode node)
        {
            var shapeScheme = (ShapeScheme)node;
            // The first Value reads the stored AutomaticShapeAssignment, and the second reads the
            // ShapeAssignment it computes.
            ShapeAssignment automaticAssignment = shapeScheme.automaticShapeAssignment.Value.Value;
            ImmutableList<CategoryKey> automaticOrderedCategories = automaticAssignment.OrderedCategories;

            //The merging is done as a two-way merge between the ordered list of categories outputed by the Automatic shape assignment,
            //and the user added entries.

            var resultOrderedCategoriesBuilder = new ImmutableListBuilder<CategoryKey>();
            var addedCategoriesSet = new Set<CategoryKey>();

            // Cursor into the automatic list that persists across added categories, so each
            // automatic category is visited at most once.
            int automaticAssignmentCategoryIndex = 0;
            // For example, automatic [A, X, C] and one added pair (X, 1) give A, then X, then C; X
            // is skipped the second time because it is already in the set, so the result is [A, X,
            // C].
            foreach (ImmutablePair<CategoryKey, int> addedCategory in shapeScheme.userAddedCategories)
            {

                //Add any entries in the automatic ShapeAssignment before the current index, making sure we don't add 'duplicates'.
                for (; automaticAssignmentCategoryIndex < addedCategory.Second; automaticAssignmentCategoryIndex++)
                {
                    CategoryKey automaticCategory = automaticOrderedCategories[automaticAssignmentCategoryIndex];
                    // The cap counts everything already in the builder, yet it only stops
                    // automatic categories.
                    if (!addedCategoriesSet.Contains(automaticCategory) && resultOrderedCategoriesBuilder.Count < ShapeScheme.HeuristicShapeAssignmentMaxCount)
                    {
                        resultOrderedCategoriesBuilder.Add(automaticCategory);
                    }
                }
                resultOrderedCategoriesBuilder.Add(addedCategory.First);
                addedCategoriesSet.Add(addedCategory.First);
            }
            //Add the remaining entries of the automaticAssignment.
            for (; automaticAssignmentCategoryIndex < automaticOrderedCategories.Count; automaticAssignmentCategoryIndex++)
            {
                CategoryKey automaticCategory = automaticOrderedCategories[automaticAssignmentCategoryIndex];
                if (!addedCategoriesSet.Contains(automaticCategory) && resultOrderedCategoriesBuilder.Count < ShapeScheme.HeuristicShapeAssignmentMaxCount)
                {
                    resultOrderedCategoriesBuilder.Add(automaticCategory);
                }
            }
            ImmutableList<CategoryKey> resultOrderedCategories = resultOrderedCategoriesBuilder.Build();

            var mappingBuilder = new ImmutableDictionaryBuilder<CategoryKey, MarkerShape>();
            foreach (CategoryKey category in resultOrderedCategories)
            {
                MarkerShape shape;
                // A user-set shape takes precedence over the automatic one; a category with
                // neither means the inputs disagree, so an exception is thrown.
                if (!shapeScheme.userSetShapes.TryGetValue(category, out shape) && !automaticAssignment.Mapping.TryGetValue(category, out shape))
                {
                    throw new InvalidOperationException("Inconsistent state in shape scheme");
                }
                mappingBuilder.Add(category, shape);
            }

            return new ShapeAssignment(mappingBuilder.Build(), resultOrderedCategories);
        }

        private void InitRuntimeProperties(out RuntimeProperty<ShapeAssignment> shapeAssignment)
        {
            CreateRuntimeProperty(PrivatePropertyNames.ShapeAssignment, out shapeAssignment, ShapeAssignmentTrigger, ShapeAssignmentCompute);
			// ShapeMap change events are relayed to affected views whenever ShapeMapTrigger fires.
			CreateEventRelay(PropertyNames.ShapeMap, ShapeMapTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }
		private void Add(CategoryKey category, MarkerShape shape)
		{
			// The new category is placed after every automatic category present now; automatic
			// categories added later are ordered after it.
			int automaticAssignmentCount = automaticShapeAssignment.Value.Value.OrderedCategories.Count;
			
			userAddedCategories.Add(new ImmutablePair<CategoryKey, int>(category, automaticAssignmentCount));
			userSetShapes.Add(category, shape);
		}
		private void Set(CategoryKey category, MarkerShape shape)
		{
			userSetShapes[category] = shape;
		}

		private void AddShapeSchemeEntriesFileCompatibility_Pre50(KeyValuePair<CategoryKey, MarkerShape>[] entries)
		{
			foreach (var e in entries)
			{
				// Position 0 places every replayed entry before all automatic categories, keeping
				// the order they had in the file.
				userAddedCategories.Add(new ImmutablePair<CategoryKey, int>(e.Key, 0));
				userSetShapes[e.Key] = e.Value;
			}
		}
	}

	/// <summary>
	/// Holds one category key and shape; when created with a collection, Shape reads and writes
	/// through that collection instead of its own property.
	/// </summary>
	[Elteno.Dxp.Internal.ApiVersion("2.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	[Serializable]
	/// <summary>
	/// This class is obsolete. Use <see cref="ShapeMap"/> instead.
	/// <br/> 
    /// Represents an entry in <see cref="ShapeScheme"></see>.
	/// </summary>
    [Obsolete("This class is obsolete. Use ShapeMap instead.")]
	public sealed class ShapeSchemeEntry : DocumentNode
	{		
        /// <summary>
        /// Describes class PropertyNames
        /// Inherits from: DocumentNode
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Default constructor.
            /// </summary>
            protected PropertyNames() { }

			/// <summary>
			/// Describes class  <br></br>
			/// Defines a Name Property: Shape <br></br>
			/// Inherits from: DocumentNode
			/// </summary>
            [Elteno.Dxp.Internal.ApiVersion("2.0")]
            public static readonly PropertyName Shape = CreatePropertyName("ShapeRelay");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
            protected PrivatePropertyNames() { }

			public static readonly PropertyName InternalShape = CreatePropertyName("Shape");
			public static readonly PropertyName CategoryKey = CreatePropertyName("CategoryKey");
		}

#pragma warning disable 0618 // ShapeSchemeEntry is obsolete, but only here

		readonly UndoableProperty<CategoryKey> categoryKey;
		readonly UndoableProperty<MarkerShape> shape;

		/// <summary>
		/// Used internally.
		/// </summary>
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal ShapeSchemeEntry(ShapeSchemeEntryCollection shapeCollection, CategoryKey categoryKey, MarkerShape shape)
		{
			CreateProperty(PrivatePropertyNames.CategoryKey, out this.categoryKey, categoryKey);
			CreateProperty(PrivatePropertyNames.InternalShape, out this.shape, shape);

			// This reference is not serialized, so a deserialized entry has none and Shape falls
			// back to its own property.
			this.shapeCollection = shapeCollection;

			InitEventRelays();
		}

		[NonSerialized]
		readonly ShapeSchemeEntryCollection shapeCollection;

		private void InitEventRelays()
		{
			// The public Shape relay fires when the ShapeMap relay of the nearest ancestor
			// ShapeScheme fires.
			CreateEventRelay(PropertyNames.Shape, ShapeMapTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		static readonly StatelessDependencyDeclarer ShapeMapTrigger = ShapeMap_;

		private static Trigger ShapeMap_(DocumentNode node)
		{
			// Expects the entry to sit under a ShapeScheme in the document tree, because the
			// trigger targets that ancestor's ShapeMap.
			return Trigger.CreatePropertyTrigger(((ShapeSchemeEntry)node).GetAncestor<ShapeScheme>(), ShapeScheme.PropertyNames.ShapeMap);
		}
				
        /// <summary>
        /// Gets the key of the category.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("2.0")]
        public CategoryKey Key { get { return categoryKey.Value; } }
        
		/// <summary>
		/// Gets or sets the shape of the category.
		/// </summary>
		public MarkerShape Shape { 
			[Elteno.Dxp.Internal.ApiVersion("2.0")]
        	get 
			{
                // Attached entries report what the collection holds for the key, which can differ
                // from the locally stored shape.
                return (shapeCollection is null) ? shape.Value : shapeCollection.GetShape(Key);
			}
			[Elteno.Dxp.Internal.ApiVersion("2.0")]
        	set
			{
				Robustness.ValidateArgumentNotNull("Value", value);

				if (shapeCollection is null)
				{
					shape.Value = value;
				}
				else
				{
					// The write replaces the collection's item with a new detached entry for the
					// same key; this entry's own shape property keeps its old value.
					shapeCollection.SetItem(new ShapeSchemeEntry(null, Key, value));
				}
			}
		}

		private ShapeSchemeEntry(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Only key and shape are restored; the collection link stays null.
			DeserializeProperty(info, context, PrivatePropertyNames.CategoryKey, out categoryKey);
			DeserializeProperty(info, context, PrivatePropertyNames.InternalShape, out shape);

			InitEventRelays();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, categoryKey);
			SerializeProperty(info, context, shape);
		}

#pragma warning restore 0618
	}
}
