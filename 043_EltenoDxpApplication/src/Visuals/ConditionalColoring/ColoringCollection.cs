using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Visuals;
using System.Collections;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a collection of <see cref="Coloring"/> objects for the <see cref="Visualization"/>.
	/// </summary>
    [ApiVersion("3.1.0")]
	[Serializable]
	[PersistenceVersion(9, 0)]
	[PersistenceCompatibilityFieldAdded(49, 0, "ColorByExpressions", typeof(UndoableDictionary<Guid, ColorByOtherExpression>))]
	public sealed class ColoringCollection : DocumentNode, System.Collections.Generic.IEnumerable<Coloring>
	{
		#region Private Members
		#region Private Fields

		/// <summary>
		/// Three structures hold the state: categoryToGuid maps categories to coloring ids,
		/// guidToColoring owns the colorings by id, and orderedItems keeps the display and index
		/// order. Every add and remove has to update guidToColoring and orderedItems together, or
		/// indexing and enumeration will look up an id that is not there.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, Guid> categoryToGuid;
		private readonly UndoableDictionary<Guid, Coloring> guidToColoring;
		private readonly UndoableList<Guid> orderedItems;

		/// <summary>
		/// The default references are cross references to colorings in this collection, one per
		/// data type. The setters accept only null or a descendant of this collection.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<Coloring> defaultNumeric;
		private readonly UndoableCrossReferenceProperty<Coloring> defaultDate;
		private readonly UndoableCrossReferenceProperty<Coloring> defaultTime;
		private readonly UndoableCrossReferenceProperty<Coloring> defaultDateTime;
		private readonly UndoableCrossReferenceProperty<Coloring> defaultTimeSpan;
		private readonly UndoableCrossReferenceProperty<Coloring> defaultBoolean;
		private readonly UndoableCrossReferenceProperty<Coloring> defaultString;
		private readonly LegendColorItem legendItem;
		#endregion

		#region Constructors

		[DoNotUseOutsideAssembly]
		internal ColoringCollection()
		{
			// Properties are created under fixed names; the deserializing constructor and
			// GetObjectData must use the same names and cover the same set of properties.
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendColorItem(false, false), out legendItem);
			CreateProperty(PropertyNames.Mappings, out categoryToGuid);
			CreateProperty(PropertyNames.Items, out guidToColoring);
			CreateProperty(PrivatePropertyNames.OrderedItems, out orderedItems);
			CreateProperty(PropertyNames.DefaultNumericReference, out defaultNumeric, (Coloring)null);
			CreateProperty(PropertyNames.DefaultDateReference, out defaultDate, (Coloring)null);
			CreateProperty(PropertyNames.DefaultTimeReference, out defaultTime, (Coloring)null);
			CreateProperty(PropertyNames.DefaultDateTimeReference, out defaultDateTime, (Coloring)null);
			CreateProperty(PropertyNames.DefaultTimeSpanReference, out defaultTimeSpan, (Coloring)null);
			CreateProperty(PropertyNames.DefaultBooleanReference, out defaultBoolean, (Coloring)null);
			CreateProperty(PropertyNames.DefaultStringReference, out defaultString, (Coloring)null);
		}

		private ColoringCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			DeserializeProperty(info, context, PropertyNames.Mappings, out categoryToGuid);
			DeserializeProperty(info, context, PropertyNames.Items, out guidToColoring);
			DeserializeProperty(info, context, PrivatePropertyNames.OrderedItems, out orderedItems);
			DeserializeProperty(info, context, PropertyNames.DefaultNumericReference, out defaultNumeric);
			DeserializeProperty(info, context, PropertyNames.DefaultDateReference, out defaultDate);
			DeserializeProperty(info, context, PropertyNames.DefaultTimeReference, out defaultTime);
			DeserializeProperty(info, context, PropertyNames.DefaultDateTimeReference, out defaultDateTime);
			DeserializeProperty(info, context, PropertyNames.DefaultTimeSpanReference, out defaultTimeSpan);
			DeserializeProperty(info, context, PropertyNames.DefaultBooleanReference, out defaultBoolean);
			DeserializeProperty(info, context, PropertyNames.DefaultStringReference, out defaultString);
		}
		#endregion
		#endregion

		#region Public Members
		#region PropertyNames

		/// <summary>
		/// Defines persistence for <see cref="ColoringCollection"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor since this abstract class should never be instantiated.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>Property name for the colorings in the collection.</summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			/// <summary>Property name for the category mappings of the collection.</summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName Mappings = CreatePropertyName("Mappings");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultNumericReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultNumericReference = CreatePropertyName("DefaultNumericReference");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultDateReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultDateReference = CreatePropertyName("DefaultDateReference");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultTimeReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultTimeReference = CreatePropertyName("DefaultTimeReference");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultDateTimeReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultDateTimeReference = CreatePropertyName("DefaultDateTimeReference");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultTimeSpanReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultTimeSpanReference = CreatePropertyName("DefaultTimeSpanReference");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultBooleanReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultBooleanReference = CreatePropertyName("DefaultBooleanReference");

			/// <summary>Property name for <see cref="ColoringCollection.DefaultStringReference"/></summary>
            [ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultStringReference = CreatePropertyName("DefaultStringReference");
		}

		/// <summary>
		/// Gets or sets the default <see cref="Coloring"/> for numeric colorable items.
		/// </summary>
		public Coloring DefaultNumericReference
		{
            [ApiVersion("3.1.0")]
			get { return defaultNumeric.Value; }
            [ApiVersion("3.1.0")]
			set { ValidateNullOrDescendant(value); defaultNumeric.Value = value; }
		}

        /// <summary>
        /// Gets or sets the default <see cref="Coloring"/> for date colorable items.
        /// </summary>
		public Coloring DefaultDateReference
		{
            [ApiVersion("3.1.0")]
			get { return defaultDate.Value; }
            [ApiVersion("3.1.0")]
			set { ValidateNullOrDescendant(value); defaultDate.Value = value; }
		}

        /// <summary>
        /// Gets or sets the default <see cref="Coloring"/> for time colorable items.
        /// </summary>
		public Coloring DefaultTimeReference
		{
            [ApiVersion("3.1.0")]
			get { return defaultTime.Value; }
            [ApiVersion("3.1.0")]
			set { ValidateNullOrDescendant(value); defaultTime.Value = value; }
		}

        /// <summary>
        /// Gets or sets the default <see cref="Coloring"/> for <see cref="DateTime"/> colorable items.
        /// </summary>
		public Coloring DefaultDateTimeReference
		{
            [ApiVersion("3.1.0")]
			get { return defaultDateTime.Value; }
            [ApiVersion("3.1.0")]
			set { ValidateNullOrDescendant(value); defaultDateTime.Value = value; }
		}

		/// <summary>
		/// Gets or sets the default <see cref="Coloring"/> for <see cref="TimeSpan"/> colorable items.
		/// </summary>
		public Coloring DefaultTimeSpanReference
		{
            [ApiVersion("3.1.0")]
			get { return defaultTimeSpan.Value; }
            [ApiVersion("3.1.0")]
			set { ValidateNullOrDescendant(value); defaultTimeSpan.Value = value; }
		}

        /// <summary>
        /// Gets or sets the default <see cref="Coloring"/> for boolean colorable items.
        /// </summary>
		public Coloring DefaultBooleanReference
		{
            [ApiVersion("3.1.0")]
			get { return defaultBoolean.Value; }
            [ApiVersion("3.1.0")]
			set { ValidateNullOrDescendant(value); defaultBoolean.Value = value; }
		}

        /// <summary>
        /// Gets or sets the default <see cref="Coloring"/> for string colorable items.
        /// </summary>
		public Coloring DefaultStringReference
		{
            [ApiVersion("3.1.0")]
            get { return defaultString.Value; }
            [ApiVersion("3.1.0")]
            set { ValidateNullOrDescendant(value); defaultString.Value = value; }
		}

		/// <summary>
		/// Gets the <see cref="LegendColorItem"/> for the collection.
		/// </summary>
		public LegendColorItem LegendItem
		{
            [ApiVersion("3.1.0")]
			get { return legendItem; }
		}

		/// <summary>
		/// Gets the number of <see cref="Coloring"/> objects in the collection. Read-only.
		/// </summary>
		public int Count
		{
            [ApiVersion("3.1.0")]
			get { return orderedItems.Count; }
		}
		#endregion

		#region Internal Members
		#region Internal Properties

		internal Trigger AppearanceTrigger
		{
			// Fires when the appearance trigger property changes on any coloring under this node.
			get { return Trigger.CreateSubTreeTrigger(this, typeof(Coloring), new PropertyName[] { Coloring.PropertyNames.AppearanceTriggger }); }
		}

		internal Trigger CalculationTrigger
		{
			get { return Trigger.CreateSubTreeTrigger(this, typeof(Coloring), new PropertyName[] { Coloring.PropertyNames.CalculationTrigger }); }
		}

		internal Trigger MappingsTrigger
		{
			// Fires on changes to the mappings, the coloring set or any data-type default, since
			// each of these can change which coloring a category resolves to.
			get { return Trigger.CreatePropertyTrigger(this, PropertyNames.Mappings, PropertyNames.Items, PropertyNames.DefaultBooleanReference, PropertyNames.DefaultDateReference, PropertyNames.DefaultDateTimeReference, PropertyNames.DefaultNumericReference, PropertyNames.DefaultStringReference, PropertyNames.DefaultTimeReference, PropertyNames.DefaultTimeSpanReference); }
		}
		#endregion
		#endregion

		#region Public Members Continued
		#region Indexers
		/// <summary>
		/// Gets the <see cref="Coloring"/> at the specified index.
		/// </summary>
		/// <param name="index">Index</param>
		public Coloring this[int index]
		{
            [ApiVersion("3.1.0")]
			get { return guidToColoring[orderedItems[index]]; }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Returns a copy of the list with the mapping columns.
		/// </summary>
		/// <returns>A new <see cref="IList{CategoryKey}"/> containing all the categories of the mappings (the keys). No defaults are included.</returns>
        [ApiVersion("3.1.0")]
		public IList<CategoryKey> GetCategories()
		{
			List<CategoryKey> list = new List<CategoryKey>();
			list.AddRange(categoryToGuid.Keys);
			return list;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Coloring"/> is in this collection.
		/// </summary>
		/// <param name="coloring"><see cref="Coloring"/> object to check.</param>
        [ApiVersion("3.1.0")]
		public bool Contains(Coloring coloring)
		{
			Robustness.ValidateArgumentNotNull("coloring", coloring);
			// Membership is based on the document tree, not on the id map.
			return coloring.Context.IsDescendantOf(this);
		}

        /// <summary>
		/// Returns the <see cref="Coloring"/> for the specified category.
		/// </summary>
		/// <param name="category">Category key.</param>
		/// <remarks>If no explicit mapping for a specific value exists the <see cref="Coloring"/> belonging to the default values for its data type is returned. If not found null is returned.
		/// System.Data.DataRow column normally returns the specific mapping if it exists. For example a boolean column would normally not have a mapping to "True" but instead map into default mapping for boolean.
		/// </remarks>
        [ApiVersion("3.1.0")]
		public Coloring GetColoringForCategory(CategoryKey category)
		{
			Robustness.ValidateArgumentNotNull("category", category);
			// An explicit mapping always wins over the data-type default. Only unmapped categories
			// fall back to the default for their expression data type, and that default is null
			// when none is set.
			if (categoryToGuid.TryGetValue(category, out Guid guid))
				return guidToColoring[guid];

			ITabularColoringPlot plot = Context.GetService<ITabularColoringPlot>();
			// Without a tabular coloring plot service, or when the data type has no colour rule
			// category, the result is null.
			if (plot is object && Coloring.TryConvertDataTypeToColorRuleCategory(plot.GetExpressionDataType(category), out ColorRuleType ruleType))
			{
				switch (ruleType)
				{
					case ColorRuleType.Numeric:
						return DefaultNumericReference;
					case ColorRuleType.Date:
						return DefaultDateReference;
					case ColorRuleType.Time:
						return DefaultTimeReference;
					case ColorRuleType.DateTime:
						return DefaultDateTimeReference;
					case ColorRuleType.TimeSpan:
						return DefaultTimeSpanReference;
					case ColorRuleType.Boolean:
						return DefaultBooleanReference;
					case ColorRuleType.String:
						return DefaultStringReference;
					default:
						// Any new ColorRuleType value must be added here as well, or lookups of
						// unmapped categories will throw.
						throw new EnumNotImplementedException<ColorRuleType>(ruleType);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a list of all categories for a specified <see cref="Coloring"/>.
		/// </summary>
		/// <param name="coloring">The <see cref="Coloring"/> to get categories for.</param>
		/// <returns>A collection containing the categories (<see cref="CategoryKey"/>) for the <see cref="Coloring"/>.</returns>
		/// <remarks>
		/// For default values, <see cref="ColoringCollection.GetColoringForCategory"/> will return a specific <see cref="Coloring"/> even if it isn't in this collection. 
		/// GetCategories for a ColoringCollection instance doesn't know about such coloring and will return an empty list.
		/// </remarks>
        [ApiVersion("3.1.0")]
		public IList<CategoryKey> GetCategoriesForColoring(Coloring coloring)
		{
			Robustness.ValidateArgumentNotNull("coloring", coloring);
			List<CategoryKey> list = new List<CategoryKey>();
			foreach (KeyValuePair<Guid, Coloring> guidColoringPair in guidToColoring)
			{
				if (coloring == guidColoringPair.Value)
				{
					foreach (KeyValuePair<CategoryKey, Guid> categoryGuidPair in categoryToGuid)
					{
						if (categoryGuidPair.Value == guidColoringPair.Key)
						{
							list.Add(categoryGuidPair.Key);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Clears the <see cref="ColoringCollection"/> by removing all references to <see cref="Coloring"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Clear()
		{
			InternalTransaction(delegate()
			{
				categoryToGuid.Clear();
				guidToColoring.Clear();
				orderedItems.Clear();
			});
		}
		
		/// <summary>
		/// Creates a new <see cref="Coloring"/> and returns a reference to it. The <see cref="Coloring"/> is added to the collection.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Coloring AddNew()
		{
			return AddNew(Properties.Resources.ColorRuleCollectionsNewScheme);
		}

		/// <summary>
		/// Creates a new <see cref="Coloring"/> with the displayname as input and returns a reference to it. The <see cref="Coloring"/> is added to the collection.
		/// </summary>
        [ApiVersion("3.1.0")]
		public Coloring AddNew(string displayName)
		{
            // The coloring supports color-by-other only when the plot's tabular coloring service
            // supports it; without that service it does not.
            Coloring newColoring = new Coloring(displayName, SupportsColorByOther);
			InternalTransaction(delegate()
			{
                guidToColoring.Add(newColoring.Id, newColoring);
                orderedItems.Add(newColoring.Id);
			});

			return newColoring;
		}

		/// <summary>
		/// Creates a copy of the specified <see cref="Coloring"/> and returns a reference to it. The <see cref="Coloring"/> is added to the collection.
		/// </summary>
		/// <param name="coloring"><see cref="Coloring"/> to copy.</param>
		[ApiVersion("3.1.0")]
		public Coloring AddCopy(Coloring coloring)
		{
			Robustness.ValidateArgumentNotNull("coloring", coloring);

			// The copy gets its own Id, added to both the id map and the order list. It is
			// switched to support color-by-other when the plot supports it, matching new colorings
			// from AddNew.
			Coloring clone = coloring.Copy();

			if(SupportsColorByOther)
				clone.SupportColorByOther();

			Transactions.ExecuteTransaction(delegate()
			{
				guidToColoring.Add(clone.Id, clone);
				orderedItems.Add(clone.Id);
			});

			return clone;
		}

		/// <summary>
		/// Adds a <see cref="Coloring"/> mapping for a category.
		/// </summary>
		/// <param name="category">Category key.</param>
		/// <param name="coloring">A <see cref="Coloring"/> that should be the mapping for the specified category.</param>
        [ApiVersion("3.1.0")]
		public void AddMapping(CategoryKey category, Coloring coloring)
		{
			Robustness.ValidateArgumentNotNull("category", category);
			Robustness.ValidateArgumentNotNull("rules", coloring);

			// Mapping is allowed only to colorings owned by this collection. An existing mapping
			// for the category is replaced.
			if (!coloring.Context.IsDescendantOf(this))
				throw new ArgumentException("Could not find the specified Coloring.", "coloring");

			categoryToGuid[category] = coloring.Id;
		}

		/// <summary>
		/// Removes a mapping for the specified category.
		/// </summary>
		/// <param name="category">Category key.</param>
        [ApiVersion("3.1.0")]
		public bool RemoveMapping(CategoryKey category)
		{
			Robustness.ValidateArgumentNotNull("category", category);

			return categoryToGuid.Remove(category);
		}

		/// <summary>
		/// Removes the specified <see cref="Coloring"/> from the collection and all mappings using it.
		/// </summary>
		/// <param name="coloring"><see cref="Coloring"/> to remove.</param>
        [ApiVersion("3.1.0")]
		public bool Remove(Coloring coloring)
		{
			// Returns false, changing nothing, for a coloring that is not a descendant of this
			// collection. Otherwise it removes the coloring and all of its mappings in one
			// transaction.
			Robustness.ValidateArgumentNotNull("coloring", coloring);

			if (!coloring.Context.IsDescendantOf(this))
				return false;

			InternalTransaction(delegate()
			{
				guidToColoring.Remove(coloring.Id);
				orderedItems.Remove(coloring.Id);
				
				// The matching keys are gathered first and removed afterwards, because removing
				// entries while enumerating the dictionary would break the enumeration.
				List<CategoryKey> list = new List<CategoryKey>();

				foreach (KeyValuePair<CategoryKey, Guid> categoryGuidPair in categoryToGuid)
				{
					if (categoryGuidPair.Value.Equals(coloring.Id))
					{
						list.Add(categoryGuidPair.Key);
					}
				}

				foreach (CategoryKey category in list)
				{
					categoryToGuid.Remove(category);
				}
			});

			return true;
		}

		/// <summary>
		/// Removes the <see cref="Coloring"/> at the specified <paramref name="index"/> in the collection and all mappings using it.
		/// </summary>
		/// <param name="index">Index.</param>
        [ApiVersion("3.1.0")]
		public void RemoveAt(int index)
		{
			Remove(guidToColoring[orderedItems[index]]);
		}
        #endregion

        #endregion
        #endregion
        #region IEnumerable<Coloring> Members

        /// <summary>
        /// Enumerates in orderedItems order, which is the order used by the indexer and by
        /// RemoveAt.
        /// </summary>
        IEnumerator<Coloring> IEnumerable<Coloring>.GetEnumerator()
		{
			foreach (Guid guid in orderedItems)
			{
				yield return guidToColoring[guid];
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<Coloring>)this).GetEnumerator();
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Looks for the colour category's name as a hierarchy level, first on the column axis and
		/// then on the row axis, using an ordinal match. When found, the matching axis and the
		/// level are returned. An empty category, or no match, gives a null axis and level -1.
		/// </summary>
		internal static void GetColorCategoryInfo(CategoryKey colorCategory, PlotDataAxisConfiguration columnAxis, PlotDataAxisConfiguration rowAxis, out PlotDataAxisConfiguration mapperForDimension, out int hierarchyLevel)
		{
			mapperForDimension = null;
			hierarchyLevel = -1;
			if (CategoryKey.Empty.Equals(colorCategory))
			{
				// Color by nothing
				return;
			}

			// First try the column axis mapper for the dimension
			mapperForDimension = columnAxis;
			if (mapperForDimension is object && FindLevelByName(mapperForDimension, colorCategory.ToString(), out hierarchyLevel))
			{
				return;
			}

			// Then try the row axis mapper for the dimension
			mapperForDimension = rowAxis;
			if (mapperForDimension is object && FindLevelByName(mapperForDimension, colorCategory.ToString(), out hierarchyLevel))
			{
				return;
			}

			// No matching level was found in either axis.
			mapperForDimension = null;
		}

		/// <summary>
		/// Same search as the other overload. colorByRowHierarchy reports which axis matched: false
		/// for the column axis, true for the row axis, and null when there was no match or the
		/// category was empty.
		/// </summary>
		internal static void GetColorCategoryInfo(CategoryKey colorCategory, IDataAxis columnAxis, IDataAxis rowAxis, out bool? colorByRowHierarchy, out CategoryMapper mapperForDimension, out int hierarchyLevel)
		{
			colorByRowHierarchy = null;
			mapperForDimension = null;
			hierarchyLevel = -1;
			if (CategoryKey.Empty.Equals(colorCategory))
			{
				// Color by nothing
				return;
			}

			// First try the column axis mapper for the dimension
			mapperForDimension = columnAxis.Categorical.RowMapper;
			if (mapperForDimension is object && FindLevelByName(mapperForDimension, colorCategory.ToString(), out hierarchyLevel))
			{
				colorByRowHierarchy = false;
				return;
			}

			// Then try the row axis mapper for the dimension
			mapperForDimension = rowAxis.Categorical.RowMapper;
			if (mapperForDimension is object && FindLevelByName(mapperForDimension, colorCategory.ToString(), out hierarchyLevel))
			{
				colorByRowHierarchy = true;
				return;
			}

			// No matching level was found in either axis.
			mapperForDimension = null;
		}

		/// <summary>
		/// Builds the set of category keys from the display names of the measure's axis
		/// expressions. Names that are the same collapse into one key.
		/// </summary>
		internal static Set<CategoryKey> GetAvailableCategories(PlotExpressionParsed measureExpressions)
		{
			Set<CategoryKey> availableCategories = new Set<CategoryKey>();

			foreach (AxisExpressionParsed axisExpression in measureExpressions.AxisExpressions)
			{
				availableCategories.Add(new CategoryKey(axisExpression.GetDisplayName(null, false, false, null)));
			}

			return availableCategories;
		}

		/// <summary>
		/// Builds a cursor that picks, for each row, the transform at that row's rule index and
		/// applies it to the row's values. setColorOnText picks which colorings take part: those
		/// that colour text or those that colour the mark. When colorByOtherColoring is given, only
		/// that coloring and its rules are used.
		/// </summary>
		internal IDataRowCompatibleCursor<ColorInfo> CreateColorCursorForColorByCategories(IDataColumn categoryColumn, IDataColumn measureColumn, bool isTrellising, int trellisFeatureIndex, DataRowCursorBuilder cursorBuilder, bool setColorOnText = false, Coloring colorByOtherColoring = null)
		{
			// Returns null, meaning no colour cursor, when trellising has no valid panel index,
			// when there are no colorings, or when the view has no rule index column for this
			// measure.
			if (isTrellising && trellisFeatureIndex < 0)
			{
				return null;
			}
			if (Count == 0)
			{
				return null;
			}

			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
			
			string ruleIndexColumnName = PlotDataModelNames.GetRuleIndexColumnName(measureColumn.Properties.Name);
			if (plotDataModel.View is null || !((DataView2)plotDataModel.View).TryGetColumn(ruleIndexColumnName, out IDataColumn ruleIndex))
			{
				return null;
			}

			List<ColorCursors.ColorTransform> transforms = new List<ColorCursors.ColorTransform>();

			bool usesCategoricalColumn = false;
			bool usesNumericValue = false;
			bool usesPerColumn = false;
			
			// Slot 0 of the transform table is always transparent, so each later transform sits at
			// the same position as its rule in the order from GetRuleOrder, shifted by one. Rule
			// index 0 is the reserved "no rule" value (see GetPlotViewIndexFor), so rows matched
			// by no rule map to this transparent entry.
			ColorCursors.ColorTransform transparentTransform = new ColorCursors.ColorTransform((categoryIndex, value, numericValue) => ColorInfo.Transparent);
			transforms.Add(transparentTransform);

			// Every yielded node adds exactly one transform, even when it does not apply to this
			// text or non-text pass. Replacing a skipped node with the transparent transform keeps
			// the table positions aligned with the rule indices in the view; dropping it would
			// shift every later rule onto the wrong colour.
			foreach (DocumentNode ruleOrColoringCandidate in GetRuleOrder(colorByOtherColoring))
			{
				if (ruleOrColoringCandidate is Coloring coloring)
				{
					if (setColorOnText == coloring.SetColorOnText)
					{
						// A coloring node stands for its fallback: a non-null value gets
						// DefaultColor and a null value gets EmptyColor.
						transforms.Add(new ColorCursors.ColorTransform((categoryIndex, value, numericValue) => ColorInfo.FromColor(value is object ? coloring.DefaultColor : coloring.EmptyColor)));
						usesCategoricalColumn = true;
					}
					else
					{
						transforms.Add(transparentTransform);
					}
				}
				else
				{
					ColorRule colorRule = (ColorRule)ruleOrColoringCandidate;
					if (colorRule is ContinuousColorRule continuousRule)
					{
						Coloring coloringForContinuousRule = colorRule.Context.GetAncestor<Coloring>();
						if (setColorOnText == coloringForContinuousRule.SetColorOnText)
						{
							// Only a coloring that evaluates per trellis uses the panel's feature
							// index; all others share feature 0, so every panel is scaled the same
							// way.
							int trellisFeature = isTrellising && coloringForContinuousRule.EvaluatePerTrellis ? trellisFeatureIndex : 0;
							transforms.Add(continuousRule.CreateTransformForColorByCategories(trellisFeature));

							usesNumericValue = true;

							if (coloringForContinuousRule.EvaluatePerColumn)
							{
								usesPerColumn = true;
							}
						}
						else
						{
							transforms.Add(transparentTransform);
						}
					}
					else if (colorRule is CategoricalColorRule categoricalRule)
					{
						Coloring coloringForCategoricalRule = colorRule.Context.GetAncestor<Coloring>();
						if (setColorOnText == coloringForCategoricalRule.SetColorOnText)
						{
							CategoricalColorRule.CategoricalColorMap colorMap = categoricalRule.CreateValueToColorMap();
							transforms.Add(new ColorCursors.ColorTransform((categoryIndex, value, numericValue) => colorMap.GetColorForValue(value)));
							usesCategoricalColumn = true;
						}
						else
						{
							transforms.Add(transparentTransform);
						}
					}
					else if (colorRule is ConditionalColorRule conditionalRule)
					{
						Coloring coloringForConditionalRule = colorRule.Context.GetAncestor<Coloring>();
						if (setColorOnText == coloringForConditionalRule.SetColorOnText)
						{
							ConditionalColorRule conditionalColorRule = conditionalRule;
							ColorInfo color = ColorInfo.FromColor(conditionalColorRule.Color);
							transforms.Add(new ColorCursors.ColorTransform((index, value, numericValue) => color));
						}
						else
						{
							transforms.Add(transparentTransform);
						}
					}
					else
					{
						throw new NotImplementedException("Unsupported rule type");
					}
				}
			}

			// Each flag passes a column only when some transform needs it; otherwise null is
			// passed. The category column is needed only for per-column evaluation, and the
			// measure column serves both as the categorical value and as the numeric value.
			return ColorCursors.CreateColorByCategoriesCursor(ruleIndex, usesPerColumn ? categoryColumn : null, usesCategoricalColumn ? measureColumn : null, usesNumericValue ? measureColumn : null, transforms.ToArray(), cursorBuilder, Visualization.GetTransparency(this));
		}

		/// <summary>
		/// Works out the data type a coloring colors. A color-by-other expression takes precedence
		/// and decides on its own; if its data type cannot be converted, the out value is whatever
		/// TryConvert leaves. Next, a coloring used as a default returns that default's type,
		/// checked in a fixed order. Otherwise the type comes from its mapped categories: None when
		/// it has no categories or none of them resolve, Multiple as soon as two resolved
		/// categories differ, and the shared type otherwise.
		/// </summary>
		internal ColorRuleType GetColorRuleType(Coloring coloring)
		{
			if (coloring.HasColorByOtherExpression)
			{
				Coloring.TryConvertDataTypeToColorRuleCategory(coloring.ColorByOther.DataType, out ColorRuleType colorRuleTypeForExpressionDataType);
				return colorRuleTypeForExpressionDataType;
			}
			#region Shortcuts
			if (coloring == DefaultNumericReference)
			{
				return ColorRuleType.Numeric;
			}
			if (coloring == DefaultDateReference)
			{
				return ColorRuleType.Date;
			}
			if (coloring == DefaultTimeReference)
			{
				return ColorRuleType.Time;
			}
			if (coloring == DefaultDateTimeReference)
			{
				return ColorRuleType.DateTime;
			}
			if (coloring == DefaultTimeSpanReference)
			{
				return ColorRuleType.TimeSpan;
			}
			if (coloring == DefaultBooleanReference)
			{
				return ColorRuleType.Boolean;
			}
			if (coloring == DefaultStringReference)
			{
				return ColorRuleType.String;
			}
			#endregion

			IList<CategoryKey> categories = GetCategoriesForColoring(coloring);
			ITabularColoringPlot plot = Context.GetService<ITabularColoringPlot>();

			if (categories.Count == 0)
			{
				return ColorRuleType.None;
			}

			ColorRuleType? result = null;
			foreach (CategoryKey key in categories)
			{
				// Categories whose type cannot be resolved are skipped, so one resolved category
				// among unresolved ones still settles the result.
				if (plot is object && plot.TryGetTypeForCategory(key, out ColorRuleType type))
				{
					if (!result.HasValue)
					{
						result = type;
					}
					else if (result.Value != type)
					{
						return ColorRuleType.Multiple;
					}
				}
			}

			if (result.HasValue)
				return result.Value;
			else
				return ColorRuleType.None;
		}

		internal Set<CategoryKey> GetCategoriesForColoringAsSet(Coloring coloring)
		{
			Robustness.ValidateArgumentNotNull("coloring", coloring);
			Set<CategoryKey> set = new Set<CategoryKey>();
			foreach (KeyValuePair<Guid, Coloring> guidColoringPair in guidToColoring)
			{
				if (coloring == guidColoringPair.Value)
				{
					foreach (KeyValuePair<CategoryKey, Guid> categoryGuidPair in categoryToGuid)
					{
						if (categoryGuidPair.Value == guidColoringPair.Key)
						{
							set.Add(categoryGuidPair.Key);
						}
					}
				}
			}
			return set;
		}

		internal IEnumerable<Coloring> GetColoringsForCategories(IEnumerable<CategoryKey> categories)
		{
			foreach (CategoryKey category in categories)
			{
				Coloring coloringForCategory = GetColoringForCategory(category);
				if (coloringForCategory is object)
				{
					yield return coloringForCategory;
				}
			}
		}

		/// <summary>
		/// Splits the explicit mappings for one data type into the default coloring and the other
		/// colorings with their category keys. Only single-part keys whose part has exactly the
		/// category's representation type are counted, and keys mapped to the default coloring are
		/// left out. When the data type has no rule category, the dictionary stays empty and the
		/// default stays null.
		/// </summary>
		internal void GetIndexedPropertyInformationForColoring(DataType dataType, Elteno.Dxp.Data.DataType categoryType, out Dictionary<Coloring, List<CategoryKey>> coloringToKeys, out Coloring defaultColoring)
		{
			coloringToKeys = new Dictionary<Coloring, List<CategoryKey>>();
			defaultColoring = null;

			if (!Coloring.TryConvertDataTypeToColorRuleCategory(dataType, out ColorRuleType rule))
			{
				return;
			}

			switch (rule)
			{
				case ColorRuleType.Numeric:
					defaultColoring = DefaultNumericReference;
					break;
				case ColorRuleType.Date:
					defaultColoring = DefaultDateReference;
					break;
				case ColorRuleType.Time:
					defaultColoring = DefaultTimeReference;
					break;
				case ColorRuleType.DateTime:
					defaultColoring = DefaultDateTimeReference;
					break;
				case ColorRuleType.TimeSpan:
					defaultColoring = DefaultTimeSpanReference;
					break;
				case ColorRuleType.Boolean:
					defaultColoring = DefaultBooleanReference;
					break;
				case ColorRuleType.String:
					defaultColoring = DefaultStringReference;
					break;
				default:
					break;
			}

			Type type = categoryType.RepresentationType;
			
			foreach (var pair in categoryToGuid)
			{
				CategoryKey categoryKey = pair.Key;
				if (categoryKey.Length == 1)
				{
					object part = categoryKey.GetPart(0);
					if (part is object)
					{
						Type partType = part.GetType();
						if (type == partType)
						{
							// Make sure only to include indexed properties on non-defaults
							Guid coloringId = pair.Value;
							// A mapping whose id has no coloring is skipped instead of throwing.
							if (guidToColoring.TryGetValue(coloringId, out Coloring coloring))
							{
								if (coloring != defaultColoring)
								{
									if (!coloringToKeys.TryGetValue(coloring, out List<CategoryKey> keys))
									{
										keys = new List<CategoryKey>();
										coloringToKeys[coloring] = keys;
									}
									keys.Add(categoryKey);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves each mapping from an old single-part key to the new name's key and keeps the same
		/// coloring. The renames are applied one after another in dictionary order, so an earlier
		/// rename's target can be picked up again as a later rename's source. A new key that
		/// already has a mapping is overwritten.
		/// </summary>
		internal void HandleRenames(Dictionary<string, string> oldNameToNewName)
		{
			if (categoryToGuid.Count > 0)
			{
				InternalTransaction(delegate() {
					foreach (KeyValuePair<string, string> rename in oldNameToNewName)
					{
						CategoryKey oldKey = new CategoryKey(rename.Key);
						if (categoryToGuid.TryGetValue(oldKey, out Guid guid))
						{
							CategoryKey newKey = new CategoryKey(rename.Value);
							// The old key is removed before the new one is set, so a rename to the
							// same name leaves the mapping in place.
							categoryToGuid.Remove(oldKey);
							categoryToGuid[newKey] = guid;
						}
					}
				});
			}
		}

		/// <summary>
		/// Rule definitions depend on the colorings' calculation inputs and on which coloring each
		/// category resolves to.
		/// </summary>
		internal void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			triggers.Add(CalculationTrigger);
			triggers.Add(MappingsTrigger);
		}

		/// <summary>
		/// Every coloring gets an entry, empty if nothing maps to it, so callers can index the
		/// result by any coloring in this collection. Categories resolved to a default take that
		/// default's entry.
		/// </summary>
		internal Dictionary<Coloring, List<CategoryKey>> GetColoringsWithCategories(ICollection<CategoryKey> existingCategories)
		{
			Dictionary<Coloring, List<CategoryKey>> dictionary = new Dictionary<Coloring, List<CategoryKey>>();

			foreach (Coloring coloring in this)
			{
				dictionary.Add(coloring, new List<CategoryKey>());
			}

			foreach (CategoryKey key in existingCategories)
			{
				Coloring coloring = GetColoringForCategory(key);
				if (coloring is object)
				{
					// The indexer throws when a category resolves to a coloring that is not in
					// this collection.
					dictionary[coloring].Add(key);
				}
			}

			return dictionary;
		}

		internal int GetPlotViewIndexFor(DocumentNode coloringOrRule)
		{
			// Indexes of zero or below are all returned as 0, so callers get either a real rule
			// index (1 or more) or the reserved "no rule" value.
			int ruleIndex = Context.GetService<PlotDataModel>().GetRuleIndex(coloringOrRule.DocumentNodeId);
			if (ruleIndex <= 0)
			{
				// there is a reserved value 0 indicating no rule.
				return 0;
			}
			return ruleIndex;
		}

		#endregion

		#region Private Members

		#region Private Methods

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Each created property must be serialized here and read back in the deserializing
			// constructor under the same name.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeProperty(info, context, categoryToGuid);
			SerializeProperty(info, context, guidToColoring);
			SerializeProperty(info, context, orderedItems);
			SerializeProperty(info, context, defaultNumeric);
			SerializeProperty(info, context, defaultDate);
			SerializeProperty(info, context, defaultTime);
			SerializeProperty(info, context, defaultDateTime);
			SerializeProperty(info, context, defaultTimeSpan);
			SerializeProperty(info, context, defaultBoolean);
			SerializeProperty(info, context, defaultString);
		}

		/// <summary>
		/// False when no tabular coloring plot service is available.
		/// </summary>
		private bool SupportsColorByOther => Context.GetService<ITabularColoringPlot>()?.SupportColorByOther ?? false;

		/// <summary>
		/// Returns the first level whose name matches exactly with an ordinal comparison. A null or
		/// empty mapper gives false and level -1.
		/// </summary>
		private static bool FindLevelByName(CategoryMapper mapper, string name, out int level)
		{
			level = -1;
			if (mapper is object && !mapper.IsEmpty)
			{
				for (int i = 0; i < mapper.LevelCount; i++)
				{
					if (name.EqualsOrdinal(mapper.Hierarchy.GetLevelName(i)))
					{
						level = i;
						return true;
					}
				}
			}
			return false;
		}

		private static bool FindLevelByName(PlotDataAxisConfiguration mapper, string name, out int level)
		{
			level = -1;
			if (mapper is object && !mapper.IsEmpty)
			{
				for (int i = 0; i < mapper.LevelCount; i++)
				{
					if (name.EqualsOrdinal(mapper.LevelNames[i]))
					{
						level = i;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Yields colorings and their rules in the order of the plot's rule definitions, skipping
		/// filter rules and any definition whose id is not found here. Without a color-by-other
		/// coloring, colorings with a color-by-other expression are left out. Dictionary.Add throws
		/// if two nodes share a DocumentNodeId.
		/// </summary>
		private IEnumerable<DocumentNode> GetRuleOrder(Coloring colorByOtherColoring)
		{
			Dictionary<Guid, DocumentNode> guidsToNodes = new Dictionary<Guid, DocumentNode>();
			IEnumerable<Coloring> coloringsIncludingColorByOther;

			if (colorByOtherColoring is null)
				coloringsIncludingColorByOther = this.Where(coloring => !coloring.HasColorByOtherExpression);
			else
				coloringsIncludingColorByOther = new[] { colorByOtherColoring };

			foreach (Coloring coloring in coloringsIncludingColorByOther)
			{
				guidsToNodes.Add(coloring.DocumentNodeId, coloring);
				foreach (ColorRule rule in coloring)
				{
					guidsToNodes.Add(rule.DocumentNodeId, rule);
				}
			}

			IList<RuleDefinition> ruleDefinitions = Context.GetService<IPlotDataConfigurationProvider>().DataConfiguration.RuleDefinitionConfiguration.RuleDefinitions;

			foreach (RuleDefinition ruleDefinition in ruleDefinitions)
			{
				if (ruleDefinition.IsFilterRule)
					continue;
				// The order of rule definitions, not the order of this collection, sets the
				// transform positions, so the positions match the rule indices the data model
				// assigned.
				if (guidsToNodes.TryGetValue(ruleDefinition.RuleId, out var ruleOrColoring))
					yield return ruleOrColoring;
			}
		}

		/// <summary>
		/// Null is allowed, which clears a default.
		/// </summary>
		private void ValidateNullOrDescendant(Coloring coloring)
		{
			if (coloring != null && !coloring.Context.IsDescendantOf(this))
				throw new ArgumentException("Could not find the specified Coloring.", "coloring");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
			public static readonly PropertyName OrderedItems = CreatePropertyName("OrderedItems");
		}

		#endregion
		#endregion
	}
}
