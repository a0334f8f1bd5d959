/*
 * Keeps a mapping from category keys to colors for categorical coloring, built by merging an
 * automatically computed assignment with the categories and colors the user added. The stored
 * properties (palette, heuristics flag and count, automatic assignment, user colors, user-added
 * categories) feed ColorAssignmentCompute_. Its result is cached in a runtime property and
 * recomputed whenever ColorAssignmentTrigger fires, and the Items event relays changes of that
 * result or of the palette. A lookup first tries the merged mapping. It then sends the key holding
 * a single null to the ancestor Coloring's empty color, and otherwise picks a palette color
 * through a hash computed in this class for common value types. Rules are built new, from library
 * XML, or from binary serialization with a conversion path for data older than 10.10, and every
 * path creates the runtime property last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <summary>
    /// Represents rules where colors are assigned to categories.
    /// </summary>
    [Serializable]
    [PersistenceVersion(10, 10)]
    [ApiVersion("3.1.0")]
	public sealed class CategoricalColorRule : ColorRule, IColorMap
	{
        /// <summary>
        /// Caps how many keys taken from the automatic order end up in the merged order, and how
        /// many entries WriteEntriesForExport creates. User-added keys in ColorAssignmentCompute_
        /// are not held to this cap.
        /// </summary>
        internal const int HeuristicColorAssignmentMaxCount = 256;

		/// <summary>
		/// Declares when the Items event relay fires: on a change of the ColorAssignment runtime
		/// property or of the palette.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ItemsTrigger = ItemsTrigger_;

		/// <summary>
		/// When true, ColorAssignmentCompute_ keeps only the first
		/// countOfAutomaticallyAssignedColorsWhenClosedforHeursitics positions of the automatic
		/// order. New rules start false. Rules read from library XML start true.
		/// </summary>
		private readonly UndoableProperty<bool> closedForHeuristics;

        /// <summary>
        /// Count of automatic categories that is honored while closed for heuristics. It is -1
        /// while the rule is open, since new rules and SetColors set it so. CloseForHeuristics
        /// records the current automatic count, and Clear sets it to 0 when closed.
        /// </summary>
        private readonly UndoableProperty<int> countOfAutomaticallyAssignedColorsWhenClosedforHeursitics;

		/// <summary>
		/// Fallback colors for categories not in the merged mapping, indexed by hash modulo its
		/// count. Both the XML constructor and SetColors reject an empty list, since a count of
		/// zero would make that modulo divide by zero.
		/// </summary>
		private readonly UndoableProperty<ImmutableList<Color>> palette;

		/// <summary>
		/// Holds the automatic assignment, whose Value supplies the automatic order and colors. It
		/// is replaced as a whole by Clear, so triggers follow the current instance rather than a
		/// fixed one.
		/// </summary>
		private readonly UndoableProperty<AutomaticColorAssignment> automaticColorAssignment;

        /// <summary>
        /// User overrides. For every key in the merged order, ColorAssignmentCompute_ takes the
        /// color from here before it looks at the automatic mapping.
        /// </summary>
        private readonly UndoableDictionary<CategoryKey, Color> userSetColors;

        /// <summary>
        /// Each pair is a key and the position in the automatic order before which the key is
        /// inserted. Add records the automatic count at that moment, while keys loaded from XML,
        /// old binary data or pre-3.1 data use 0, so they come first.
        /// </summary>
        private readonly UndoableList<ImmutablePair<CategoryKey, int>> userAddedCategories;

        /// <summary>
        /// Cached result of ColorAssignmentCompute_: the merged order of listed categories plus
        /// their colors. Read through the ColorAssignment property.
        /// </summary>
        private readonly RuntimeProperty<ColorAssignment> colorAssignment;

        private static readonly StatelessDependencyDeclarer ColorAssignmentTrigger = ColorAssignmentTrigger_;

        private static readonly StatelessPropertyComputer<ColorAssignment> ColorAssignmentCompute = ColorAssignmentCompute_;

		/// <summary>
		/// The cast selects the array overload over the XML-node overload, so the call is not
		/// ambiguous on null.
		/// </summary>
		internal CategoricalColorRule()
			: this((KeyValuePair<CategoryKey, Color>[])null)
		{
		}

		internal CategoricalColorRule(KeyValuePair<CategoryKey, Color>[] entries)
		{
			// A new rule starts open for heuristics with the count -1, so automatic categories are
			// not truncated.
			CreateProperty(PropertyNames.IsClosedForHeuristics, out this.closedForHeuristics, false);
            CreateProperty(PrivatePropertyNames.CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics, out this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics, -1);
			CreateProperty(PropertyNames.Palette, out this.palette, new ImmutableList<Color>(ColorPalette.DefaultColors));
			CreateProperty(PropertyNames.AutomaticColorAssignment, out this.automaticColorAssignment, new AutomaticColorAssignment());
            CreateProperty(PropertyNames.UserSetColors, out this.userSetColors);
            CreateProperty(PrivatePropertyNames.UserAddedCategories, out this.userAddedCategories);
			InitRuntimeProperties(out this.colorAssignment);

			// Entries are applied after all properties are created, because the indexer setter
			// needs them.
			if (entries != null)
			{
				foreach (var entry in entries)
				{
					// Goes through the public indexer, so each entry becomes an Add or a Set. A
					// key holding a single null is sent to the Coloring ancestor's EmptyColor, or
					// stored explicitly when there is none.
					this[entry.Key] = entry.Value;
				}
			}
		}

		/// <summary>
		/// Builds a rule from library XML. Every saved entry becomes a user color plus a user-added
		/// category at index 0, in file order. The rule starts closed, with the count equal to the
		/// number of entries, so at most that many positions of the automatic order are kept.
		/// </summary>
		internal CategoricalColorRule(LibraryXmlDeserializationNode node)
			: base(node)
		{
			CreateProperty(PropertyNames.IsClosedForHeuristics, out this.closedForHeuristics, true);
			CreateProperty(PropertyNames.AutomaticColorAssignment, out this.automaticColorAssignment, new AutomaticColorAssignment());

            CreateProperty(PropertyNames.UserSetColors, out this.userSetColors);
			CreateProperty(PrivatePropertyNames.UserAddedCategories, out this.userAddedCategories);

			// Counts every entry element, including repeated keys. A repeated key overwrites its
			// color, and the merge skips its second listing.
			var countOfAutomaticallyAssignedColorsWhenClosedforHeursitics = 0;
			foreach (LibraryXmlDeserializationNode entryElement in node.DeserializeContainer("Entries"))
			{
				++countOfAutomaticallyAssignedColorsWhenClosedforHeursitics;
				var key = entryElement.Deserialize<CategoryKey>("CategoryKey");
				var value = entryElement.DeserializeColor("Color");
				this.userSetColors[key] = value;
				this.userAddedCategories.Add(new ImmutablePair<CategoryKey, int>(key, 0));
			}
			CreateProperty(PrivatePropertyNames.CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics, out this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics, countOfAutomaticallyAssignedColorsWhenClosedforHeursitics);

			// Select(c=>c) only materializes the container into a list so its count can be checked
			// before the palette property is created.
			var items = node.DeserializeColorContainer("Palette").Select(c=>c).ToList();
			if (items.Count == 0)
				throw LibraryXmlDeserializationNode.CreateSerializationException("Categorical palette must contain at least one color.");
            CreateProperty(PropertyNames.Palette, out this.palette, new ImmutableList<Color>(items));
			InitRuntimeProperties(out this.colorAssignment);
		}

#pragma warning disable 612
		/// <summary>
		/// Binary deserialization. Data written before version 10.10 stored Items as key/color
		/// pairs and KeyOrder as an array. Both are converted into userSetColors and
		/// userAddedCategories at index 0, and the count is set to 0.
		/// </summary>
		private CategoricalColorRule(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.IsClosedForHeuristics, out this.closedForHeuristics);
            DeserializeProperty(info, context, PropertyNames.Palette, out this.palette);

			if (GetPersistedVersion(info, context, typeof(CategoricalColorRule)).IsLessThan(10, 10))
			{
                // Reading old data
                CreateProperty(PropertyNames.AutomaticColorAssignment, out this.automaticColorAssignment, new AutomaticColorAssignment());
                CreateProperty(PropertyNames.UserSetColors, out this.userSetColors);
                CreateProperty(PrivatePropertyNames.UserAddedCategories, out this.userAddedCategories);
                // With the count at 0 and a stored closed flag of true, the merge keeps no
                // automatic categories. For example, 3 automatic keys give min(3, 0) = 0, so only
                // the KeyOrder keys are listed.
                CreateProperty(PrivatePropertyNames.CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics, out this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics, 0);

                // Can't iterate over SerializationInfo so we need to extract data here
                var entries = DocumentNode.GetSerializationInfoArrayOfKeyValuePairs<CategoryKey, Color>(info, context, PropertyNames.Items);
                // The copying into userSetColors is deferred to a post-deserialization callback,
                // so it happens after the deserialization pass instead of inside this constructor.
                DeserializationContext.AddPostDeserializationCallback(
                    context,
                    () =>
                    {
                        foreach (var entry in entries)
                        {
                            this.userSetColors.Add(entry);
                        }
                    });

                var categoryKeys = DocumentNode.GetSerializationInfoValue<CategoryKey[]>(info, context, PrivatePropertyNames.KeyOrder);
                // KeyOrder keys are added in their saved order, all at index 0, so they keep that
                // order ahead of any automatic keys.
                DeserializationContext.AddPostDeserializationCallback(
                    context,
                    () =>
                    {
                        foreach (var key in categoryKeys)
                        {
                            this.userAddedCategories.Add(new ImmutablePair<CategoryKey, int>(key, 0));
                        }
                    });
            }
            else
            {
                // Reading new data
                DeserializeProperty(info, context, PropertyNames.AutomaticColorAssignment, out this.automaticColorAssignment);
                // Data from version 10.10 on holds every stored property directly, as
                // GetObjectData writes them.
                DeserializeProperty(info, context, PropertyNames.UserSetColors, out this.userSetColors);
                DeserializeProperty(info, context, PrivatePropertyNames.UserAddedCategories, out this.userAddedCategories);
                DeserializeProperty(info, context, PrivatePropertyNames.CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics, out this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics);
            }
			// Created after all stored properties, because the compute delegate and the triggers
			// read them.
			InitRuntimeProperties(out this.colorAssignment);
		}
#pragma warning restore 612

		/// <summary>
		/// Gets the total number of categories with assigned colors, that are explicitly listed.
		/// </summary>
		[ApiVersion("3.1.0")]
		public int Count
		{
			// Counts only the categories listed in the merged mapping. Categories that would get a
			// palette color by hash are not counted.
			get { return this.ColorAssignment.Mapping.Count; }
		}

		internal bool IsClosedForHeuristics
		{
			get { return this.closedForHeuristics.Value; }
		}

        internal AutomaticColorAssignment AutomaticColorAssignment
        {
            get { return this.automaticColorAssignment.Value; }
            private set { this.automaticColorAssignment.Value = value; }
        }

        protected override string LibraryXmlTypeName
        {
            get { return "CategoricalColorRule"; }
        }

		private ColorAssignment ColorAssignment
		{
			get { return this.colorAssignment.Value; }
		}

		/// <summary>
		/// Gets or sets the color for a specific category. The category is a key in the <see cref="IColorMap"/>.
		/// The key is an ordered set of values. The label for the category is formatted from the values.
		/// </summary>
		/// <param name="categories">An ordered set of values that describe the category or categories.</param>
		[ApiVersion("3.1.0")]
		public Color this[params object[] categories]
		{
			get
			{
				Robustness.ValidateArgumentNotNull("categories", categories);

				// A single CategoryKey argument is used as the key itself rather than wrapped as
				// one part of a new key.
				if (categories.Length == 1 && categories[0] is CategoryKey)
		            return this[(CategoryKey) categories[0]];

	            return this[new CategoryKey(categories)];
			}
			set
			{
				Robustness.ValidateArgumentNotNull("categories", categories);
                Robustness.ValidateArgumentNotNull("value", value);

				// Same unwrapping as in the getter, so both overloads see the same key for the
				// same arguments.
				if (categories.Length == 1 && categories[0] is CategoryKey)
				{
					this[(CategoryKey) categories[0]] = value;
				}
				else
				{
                    this[new CategoryKey(categories)] = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the color for a specific category. The category is a key in the <see cref="IColorMap"/>.
		/// The key is an ordered set of values. The label for the category is formatted from the values.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Color this[CategoryKey category]
		{
			get
			{
                Robustness.ValidateArgumentNotNull("category", category);
				Color color;
				// Lookup order: the merged mapping, then the single-null key to the empty color,
				// then the palette. For example, with 10 palette colors and a hash of -23, Abs
				// gives 23 and 23 % 10 gives palette[3].
				if (this.ColorAssignment.Mapping.TryGetValue(category, out color))
				{
					return color;
				}

			    if (category.Length == 1 && category.GetPart(0) == null)
			    {
			        // The getter reads EmptyColor from the Coloring ancestor directly. Only the
			        // setter checks whether that ancestor exists.
			        return this.Context.GetAncestor<Coloring>().EmptyColor;
			    }

				return this.palette.Value[Math.Abs(CategoricalColorRule.GetHashCode(category)) % this.palette.Value.Count];
			}
			set
			{
                Robustness.ValidateArgumentNotNull("category", category);
                Robustness.ValidateArgumentNotNull("value", value);

			    // The key holding a single null is not stored as a category when the rule sits
			    // under a Coloring. Setting it changes that Coloring's EmptyColor. Only a rule
			    // without such an ancestor stores it through SetEmptyCategoryColor.
			    if (category.Length == 1 && category.GetPart(0) == null)
			    {
			        Coloring parent = this.Context.GetAncestor<Coloring>();
                    if (parent != null)
			        {
			            parent.EmptyColor = value;
			            return;
			        }
                    SetEmptyCategoryColor(value);
			        return;
			    }

				// Runs as one transaction. An unlisted key goes through Add, which records its
				// insertion position. A listed key goes through Set, which only overrides the
				// color. A key listed only by the automatic assignment therefore keeps its
				// automatic position and is not added to userAddedCategories.
				InternalTransaction(
					()=>
					{
						if (!this.ColorAssignment.Mapping.ContainsKey(category))
						{
							this.Add(category, value);
						}
						else
						{
							this.Set(category, value);
						}
					});
			}
		}

		/// <summary>
		/// Gets colors for a sequence of categories.
		/// </summary>
		internal IEnumerable<ColorInfo> GetColorsForCategories(IEnumerable<object[]> categories)
		{
		    // Being an iterator, this body runs at the first MoveNext. Palette, mapping and empty
		    // color are then captured once and reused for every key. A Coloring ancestor is
		    // required, because its EmptyColor is read without a null check.
		    var coloring = this.Context.GetAncestor<Coloring>();
		    var palette = this.palette.Value;
		    var mapping = this.ColorAssignment.Mapping;
		    var emptyColor = ColorInfo.FromColor(coloring.EmptyColor);

		    foreach (var orderedKey in categories)
			{
                var key = new CategoryKey(orderedKey);
				Color color;
				if (mapping.TryGetValue(key, out color))
				{
                    yield return ColorInfo.FromColor(color);
				}
				else if (key.Length == 1 && key.GetPart(0) == null)
				{
					yield return emptyColor;
				}
				else
				{
					// Resolves to the static stable hash for CategoryKey, the same one the indexer
					// uses, so both give the same fallback color.
					yield return ColorInfo.FromColor(palette[Math.Abs(GetHashCode(key)) % palette.Count]);
				}
			}
		}

		/// <summary>
		/// Gets an ordered list of categories with assigned colors, that are explicitly listed.
		/// Note that some categories with assigned colors might not be listed in this collection.
		/// </summary>
		[ApiVersion("3.1.0")]
	    public IList<CategoryKey> GetExplicitCategories()
	    {
	        // Returns the listed categories sorted by CategoryKey's own ordering, not in
	        // assignment order. GetItems keeps the assignment order.
	        return ((IColorMap) this).GetCategories();
	    }

		/// <summary>
		/// Clears the existing colors and palette, then specifies a color palette.
		/// </summary>
		/// <param name="colors">An enumeration of colors to assign to categories.</param>
		[ApiVersion("3.1.0")]
        public void SetColors(IEnumerable<Color> colors)
        {
            Robustness.ValidateArgumentNotNull("colors", colors);

	        // Enumerates the argument once, so a lazy sequence is not read twice by the check and
	        // the copy.
	        var colorList = colors.ToList();
            Robustness.ValidateArgumentSatisfiesCondition(colorList.Count > 0, "colors", "Argument must contain at least one Color.");

            // Clear empties user colors and user-added categories and replaces the automatic
            // assignment. The palette is then replaced, and the rule is reopened with the count
            // set back to -1, overwriting the 0 that Clear may have written.
            InternalTransaction(() =>
                {
                    Clear();
                    this.palette.Value = new ImmutableList<Color>(colorList);
                    this.closedForHeuristics.Value = false;
                    this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics.Value = -1;
                });
        }

		/// <summary>
		/// Fires on Items or Palette changes of any CategoricalColorRule in the subtree under
		/// ancestor, for callers that watch many rules at once.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
		{
			return Trigger.CreateSubTreeTrigger(
				ancestor,
				typeof(CategoricalColorRule),
				PropertyNames.Items, PropertyNames.Palette);
		}

		[DoNotUseOutsideAssembly]
	    internal IEnumerable<CategoryKey> GetCategoryKeys(bool limitValuesToRowsHitByRule)
	    {
            // Where keys come from depends on context. A ColorAxis ancestor outside a
            // CrossTablePlot gives column-name keys when available without forcing the data view,
            // otherwise hierarchy keys or the rule's distinct values. Any other placement gives
            // the rule's distinct values.
            var axis = Context.GetAncestor<ColorAxis>();
	        var cts = Context.GetAncestor<CrossTablePlot>();

            if (axis != null && cts == null)
	        {
                List<CategoryKey> columnNamesKeys;
	            if (axis.TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out columnNamesKeys))
	            {
	                foreach (var k in columnNamesKeys)
	                {
	                    yield return k;
	                }
	            }
	            else
	            {
                    var dataColumn = axis.Column_Raw;
		            var dataView = axis.View;

		            // Yields nothing when the column or view is missing, or the view reports an
		            // error or awaits streaming data.
		            if (dataColumn != null && dataView != null && !(dataView.HasErrorOrAwaitsStreamingData()))
		            {
		                if (dataView.ContainsHierarchy(dataColumn.Properties.Name))
		                {
		                    var hierarchyKeys = dataView.GetHierarchyKeySet(dataColumn.Properties.Name);
		                    foreach (object[] key in hierarchyKeys)
		                    {
		                        yield return new CategoryKey(key);
		                    }
		                }
		                else
		                {
		                    // limitValuesToRowsHitByRule is only honored here. The other
		                    // distinct-value branch always limits to rows hit by the rule.
		                    var values = this.Context.GetAncestor<Visualization>().PlotDataModel.GetRuleDistinctValues(this.Id, limitValuesToRowsHitByRule);
		                    foreach (var value in values)
		                    {
                                yield return new CategoryKey(new[] { value });
                            }
		                }
		            }
	            }
            }
		    else
		    {
		        var values = this.Context.GetAncestor<Visualization>().PlotDataModel.GetRuleDistinctValues(this.Id, true);
		        foreach (var value in values)
		        {
		            yield return new CategoryKey(new[] { value });
		        }
		    }
		}
	    
        /// <summary>
        /// Fires when the color axis's Column property changes or the automatic assignment's Value
        /// changes. Without a ColorAxis ancestor only the second part can fire.
        /// </summary>
        internal Trigger GetCategoryTrigger()
	    {
	        var colorAxis = Context.GetAncestor<ColorAxis>();
	        var dataTrigger = colorAxis == null ? Trigger.NeverTrigger : Trigger.CreatePropertyTrigger(colorAxis, Axis.PropertyNames.Column);
	        var automaticColorAssignmentTrigger =
	            Trigger.CreateMutablePropertyTrigger<AutomaticColorAssignment>(this,
	                PropertyNames.AutomaticColorAssignment,
	                StatefulRuntimeProperty<ColorAssignment>.PropertyNames.Value);

	        return Trigger.CreateCompositeTrigger(automaticColorAssignmentTrigger, dataTrigger);
	    }

		/// <summary>
		/// Transition the internal workings of the color rule from initial heuristics mode to manual mode
		/// </summary>
		internal void CloseForHeuristics()
	    {
	        // Only the first call has an effect. It records how many automatic categories exist
	        // now. For example, with 5 automatic categories at closing, later merges keep only the
	        // first 5 automatic positions even after more categories appear.
	        if (!this.closedForHeuristics.Value)
	        {
	            // Reads the automatic assignment's Value, which may evaluate it, before the flag
	            // flips.
	            var value = automaticColorAssignment.Value.Value.OrderedCategories.Count;
	            this.closedForHeuristics.Value = true;
	            this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics.Value = value;
	        }
	    }

        /// <summary>
        /// Removes every user entry and starts a fresh automatic assignment. When closed, the count
        /// becomes 0, so no automatic categories are listed until the rule is reopened by
        /// SetColors.
        /// </summary>
        internal void Clear()
        {
	        this.userSetColors.Clear();
            this.userAddedCategories.Clear();
            this.AutomaticColorAssignment = new AutomaticColorAssignment();

		    if (this.closedForHeuristics.Value)
	        {
	            this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics.Value = 0;
            }
        }

        [DoNotUseOutsideAssembly]
		internal CategoricalColorMap CreateValueToColorMap()
	    {
            // Takes a snapshot that later changes to the rule do not reach. It uses the current
            // merged mapping, the palette and the Coloring ancestor's EmptyColor, and that
            // ancestor must exist.
            return new CategoricalColorMap(this.ColorAssignment.Mapping, this.palette.Value, ColorInfo.FromColor(this.Context.GetAncestor<Coloring>().EmptyColor));
		}

		/// <summary>
		/// Builds legend entries in one of two ways. A categorical ColorAxis host with a hierarchy
		/// gives one entry per filtered leaf. Any other host gives one entry per distinct value hit
		/// by the rule. Colors always come from the indexer, so unlisted categories show their
		/// palette fallback.
		/// </summary>
		internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue, int ruleIndex, bool includeUnused)
		{
		    var axisConfigProvider = Context.GetService<IColoringHost>();
		    var axis = axisConfigProvider as ColorAxis;

		    if (axis != null)
			{
			    var colRowMapper = axis.AxisMode == AxisMode.Categorical && axis.Categorical != null ? axis.Categorical.RowMapper : null;
			    var hierarchy = colRowMapper != null ? colRowMapper.Hierarchy : null;

			    if (hierarchy != null)
			    {
			        using (var leafNodes = colRowMapper.FilteredLeafNodes.GetEnumerator())
			        {
			            // The formatted keys come from the same FilteredLeafNodes sequence, so the
			            // nth key belongs to the nth leaf. The enumerator is advanced in step with
			            // them.
			            foreach (var groupAndKey in colRowMapper.Hierarchy.GetNodePathKeysFormatted(colRowMapper.FilteredLeafNodes))
			            {
			                leafNodes.MoveNext();
			                var leafNode = leafNodes.Current;

			                // The leaf's offset from FirstLeaf is the value the axis tests. Unused
			                // leaves are skipped unless includeUnused is set.
			                var value = leafNode - colRowMapper.FirstLeaf;
			                if (!includeUnused && !axis.IsColoredByCategoricalRule(value)) continue;

			                var ck = CategoryKey.Create(groupAndKey.Key);
			                yield return new ColorLegendEntry(DocumentNodeId, Guid.Empty, ck, groupAndKey.Value,
                                this[ck], ruleIndex, false, false, true);
			            }
			        }

			        // Ends here so the distinct-value legend below is not also produced for a
			        // hierarchy axis.
			        yield break;
			    }
			}

			var ruleFormatter = Context.GetService<IRuleFormatter>();
			var formatter = ruleFormatter != null ? ruleFormatter.Formatter : null;
			var coloring = Context.GetAncestor<Coloring>();
			// Legend entries are interactive only for a Coloring in categorical mode with a String
			// rule type.
			var isInteractive = coloring != null && (coloring.RuleMode == RuleMode.Categorical && coloring.RuleType == ColorRuleType.String);
			var plotModel = this.Context.GetAncestor<Visualization>().PlotDataModel;

			foreach (var value in plotModel.GetRuleDistinctValues(this.Id, true))
			{
				// Without a rule formatter each value is formatted by the default formatter of its
				// own data type.
				var usedFormatter = formatter ?? DataType.ToDataType(value.GetType()).Formatter;
				yield return CreateColorLegendEntryForDistinctValue(value, usedFormatter, ruleIndex, isInteractive);
			}
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, ColorAxis colorAxis)
		{
			// Adds a rule definition only in categorical mode. Its expression "true" matches every
			// row, and the inner flag comes from the color axis.
			if (Context.GetAncestor<Coloring>().RuleMode != RuleMode.Categorical) return;
			var ruleDefinition = new RuleDefinition(configurationBuilder.TypeCheckContext, configurationBuilder.MethodRegistry, context, Id, colorAxis != null && colorAxis.IsInner, "true", null, configurationBuilder.DataConfiguration.ViewName);
			configurationBuilder.RuleDefinitions.Add(ruleDefinition);
		}

	    internal IList<Color> GetStableColors()
	    {
	        return GetStableColors(ColorAssignment);
	    }

	    /// <summary>
	    /// Returns the listed colors in assignment order. When nothing is listed, the whole palette
	    /// is returned instead.
	    /// </summary>
	    private IList<Color> GetStableColors(ColorAssignment colorAssignment)
	    {
	        if (colorAssignment.OrderedCategories.Count == 0) return GetPalette();
	        var colors = new List<Color>();
	        foreach (CategoryKey category in colorAssignment.OrderedCategories)
	        {
	            colors.Add(colorAssignment.Mapping[category]);
	        }
	        return colors.AsReadOnly();
	    }

        internal IList<Color> SafeGetStableColors()
        {
            // Avoids forcing the runtime property. When it has not been evaluated, the merge is
            // recomputed from the automatic assignment's LastEvaluatedValue, and that result is
            // not cached.
            return this.colorAssignment.IsEvaluated ? GetStableColors() :  GetStableColors(ColorAssignmentCompute_(this, this.automaticColorAssignment.Value.LastEvaluatedValue));
        }

		internal ICollection<Color> GetTakenColors()
		{
			// A plain copy of the mapped colors. The same color can appear more than once.
			return ColorAssignment.Mapping.Values.ToList();
		}

		internal IList<KeyValuePair<CategoryKey, Color>> GetItems()
		{
			var items = new List<KeyValuePair<CategoryKey, Color>>();
			foreach (CategoryKey category in ColorAssignment.OrderedCategories)
			{
				items.Add(new KeyValuePair<CategoryKey, Color>(category, ColorAssignment.Mapping[category]));
			}
			return items.AsReadOnly();
		}

		internal int GetIndexByKey(CategoryKey key)
		{
			// Linear search over the merged order, returning -1 when the key is not listed.
			for(int i = 0; i < this.ColorAssignment.OrderedCategories.Count;i++)
			{
				if(Equals(key,this.ColorAssignment.OrderedCategories[i]))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gets whether the user set the color of any value.
		/// </summary>
		internal bool HasUserSetColors => this.userSetColors.Count > 0;

		internal IList<Color> GetPalette()
		{
			return this.palette.Value;
		}

		[DoNotUseOutsideAssembly]
		internal void InitializeFromPre31(IDictionary<CategoryKey, Color> dictionary, IList<CategoryKey> indexedCategories)
		{
            // All categories go in at index 0, so they keep the given order ahead of automatic
            // keys, as the XML and old binary paths do.
            foreach (CategoryKey category in indexedCategories)
            {
                userAddedCategories.Add(new ImmutablePair<CategoryKey, int>(category, 0));
            }

		    foreach (var pair in dictionary)
			{
				userSetColors.Add(pair);
			}
		}

		internal override ColorRule Copy()
		{
			// Copies the rule through a duplicate of its document subtree.
			return DuplicateSubtree<CategoricalColorRule>();
		}

		internal override string GetDisplayName(RuleResultKey ruleResultKey)
		{
			// Only a manual display name is shown. Without one the name is empty, whatever the
			// result key.
			return this.ManualDisplayName ?? string.Empty;
		}

		internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			nodeToSerializeTo.Add("ManualDisplayName", ManualDisplayName);
			var entries = nodeToSerializeTo.AddContainerChild("Entries");
			// Writes the whole merged order, automatic keys included. Reading it back through the
			// XML constructor turns every entry into a user entry and closes the rule with the
			// count equal to the number of entries.
			foreach (CategoryKey key in ColorAssignment.OrderedCategories)
			{
				var entry = entries.AddContainerChild("Entry");
				entry.AddChild(key);
				entry.Add("Color", ColorAssignment.Mapping[key]);
			}
			var palette = nodeToSerializeTo.AddContainerChild("Palette");
			foreach (Color color in this.palette.Value)
			{
				palette.Add("Color", color);
			}
		}

		internal void WriteEntriesForExport(IEnumerable<CategoryKey> categoryKeys)
		{
			// Turns each given key that is not listed yet into a user entry, with the color it
			// currently shows, usually its palette color by hash. Stops once the mapping holds
			// HeuristicColorAssignmentMaxCount categories.
			foreach (var category in categoryKeys)
            {
                // Do not get more than HeuristicColorAssignmentMaxCount
                if (ColorAssignment.Mapping.Count >= HeuristicColorAssignmentMaxCount)
                    break;
                if (!ColorAssignment.Mapping.ContainsKey(category))
				{
					Add(category, this[category]);
				}
			}
		}

        internal void SetEmptyCategoryColor(Color value)
        {
            // The key holding a single null part, the same shape the indexers treat as the empty
            // category.
            var emptyCategoryKey = new CategoryKey(new object[] { null });
            if (!this.ColorAssignment.Mapping.ContainsKey(emptyCategoryKey))
            {
                this.Add(emptyCategoryKey, value);
            }
            else
            {
                this.Set(emptyCategoryKey, value);
            }
        }

        #region Serialization

        /// <summary>
        /// Writes the six stored properties. The ColorAssignment runtime property is not written,
        /// since it is rebuilt by InitRuntimeProperties on reading.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.closedForHeuristics);
            SerializeProperty(info, context, this.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics);
            SerializeProperty(info, context, this.palette);
            SerializeProperty(info, context, this.automaticColorAssignment);
            SerializeProperty(info, context, this.userSetColors);
            SerializeProperty(info, context, this.userAddedCategories);
        }

        #endregion

        #region Private methods

        private void Add(CategoryKey category, Color color)
        {
            // The key is inserted after every automatic key present now. For example, automatic
            // [A,B,C] gives X index 3. Later automatic [A,B,C,D] merges to A,B,C,X,D.
            var index = this.AutomaticColorAssignment.Value.OrderedCategories.Count;
            this.userAddedCategories.Add(new ImmutablePair<CategoryKey, int>(category, index));
            userSetColors.Add(category, color);
        }

        private void Set(CategoryKey category, Color color)
        {
            userSetColors[category] = color;
        }

        private void InitRuntimeProperties(out RuntimeProperty<ColorAssignment> colorAssignment)
        {
            // The ColorAssignment runtime property is computed by ColorAssignmentCompute_ whenever
            // ColorAssignmentTrigger fires, and Items is an event relay rather than a stored
            // value.
            CreateRuntimeProperty(PrivatePropertyNames.ColorAssignment, out colorAssignment, ColorAssignmentTrigger, ColorAssignmentCompute);
            CreateEventRelay(PropertyNames.Items, ItemsTrigger, default(EventRelayMode));
        }

        private ColorLegendEntry CreateColorLegendEntryForDistinctValue(object value, IDataFormatter formatter, int ruleIndex, bool isInteractive)
        {
            var category = new CategoryKey(new[] { value });
            var color = this[category];
            string label;
            try
            {
                // A formatter failure of these three exception types gives an empty label. Any
                // other exception propagates.
                label = formatter.Format(value);
            }
            catch (ArgumentException)
            {
                label = string.Empty;
            }
            catch (InvalidCastException)
            {
                label = string.Empty;
            }
            catch (FormatException)
            {
                label = string.Empty;
            }

            return new ColorLegendEntry(DocumentNodeId, Guid.Empty, category, label, color, ruleIndex, false, false, isInteractive);
        }

        /// <summary>
        /// Computes a hash code for a category that is stable between sessions and platforms.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static int GetHashCode(CategoryKey value)
        {
            // Combines the parts as hash = 31 * hash + partHash, starting at 7, with a null part
            // adding 0. For example, key (1, true) gives 31*7+1 = 218, then 31*218+1 = 6759.
            // Integer overflow wraps.
            int hash = 7;
            foreach (object part in value.Parts)
            {
                if (part == null)
                {
                    hash = 31 * hash;
                    continue;
                }

                // Types are matched exactly, so derived types and enums fall to the part's own
                // GetHashCode.
                Type partType = part.GetType();
                if (partType == typeof(string))
                {
                    hash = 31 * hash + GetHashCode((string)part);
                }
                else if (partType == typeof(int))
                {
                    hash = 31 * hash + GetHashCode((int)part);
                }
                else if (partType == typeof(double))
                {
                    hash = 31 * hash + GetHashCode((double)part);
                }
                else if (partType == typeof(decimal))
                {
                    hash = 31 * hash + GetHashCode((decimal)part);
                }
                else if (partType == typeof(long))
                {
                    hash = 31 * hash + GetHashCode((long)part);
                }
                else if (partType == typeof(DateTime))
                {
                    hash = 31 * hash + GetHashCode((DateTime)part);
                }
                else if (partType == typeof(TimeSpan))
                {
                    hash = 31 * hash + GetHashCode((TimeSpan)part);
                }
                else if (partType == typeof(bool))
                {
                    hash = 31 * hash + GetHashCode((bool)part);
                }
                else
                {
                    hash = 31 * hash + part.GetHashCode();
                }
            }
            return hash;
        }

        private static int GetHashCode(string value)
        {
            // Packs two characters into one int, the second shifted left 16, and feeds the pairs
            // alternately into two accumulators. An odd final character is packed alone. The
            // accumulators are then combined with a fixed multiplier.
            char[] chars = value.ToCharArray();
            int firstHash = 352654597;
            int secondHash = firstHash;
            bool useFirst = true;
            for (int i = 0; i < value.Length; i += 2)
            {
                int charPair = chars[i] + (i + 1 == value.Length ? 0 : chars[i + 1] << 16);
                if (useFirst)
                {
                    firstHash = ((firstHash << 5) + firstHash + (firstHash >> 27)) ^ charPair;
                }
                else
                {
                    secondHash = ((secondHash << 5) + secondHash + (secondHash >> 27)) ^ charPair;
                }
                useFirst = !useFirst;
            }
            return firstHash + secondHash * 1566083941;
        }

        private static int GetHashCode(int value)
        {
            return value;
        }

        private static int GetHashCode(double value)
        {
            // Hashes the eight bytes of the double's binary representation through the byte-array
            // overload.
            return GetHashCode(BitConverter.GetBytes(value));
        }

        private static int GetHashCode(decimal value)
        {
            int hash = 7;
            // Combines the four ints from decimal.GetBits with the same 31-multiplier scheme.
            foreach (int bits in decimal.GetBits(value))
            {
                hash = hash * 31 + bits;
            }
            return hash;
        }

        private static int GetHashCode(long value)
        {
            // XOR of the low and high 32 bits. For example, 1L << 32 gives 0 ^ 1 = 1.
            return (int)value ^ (int)(value >> 32);
        }

        private static int GetHashCode(DateTime value)
        {
            // Uses Ticks only, so the DateTime's Kind does not affect the hash.
            return GetHashCode(value.Ticks);
        }

        private static int GetHashCode(TimeSpan value)
        {
            return GetHashCode(value.Ticks);
        }

        private static int GetHashCode(bool value)
        {
            return value ? 1 : 0;
        }

        private static int GetHashCode(byte[] value)
        {
            int hash = 7;
            foreach (byte b in value)
            {
                // Multiplies by 31 and XORs each byte, starting from 7.
                hash = (hash * 31) ^ b;
            }
            return hash;
        }

		private static Trigger ItemsTrigger_(DocumentNode node)
		{
			// The Items relay fires on any change of the merged assignment or of the palette.
			return Trigger.CreatePropertyTrigger((CategoricalColorRule)node, PrivatePropertyNames.ColorAssignment, PropertyNames.Palette);
		}

	    private static Trigger ColorAssignmentTrigger_(DocumentNode node)
	    {
	        var colorRule = (CategoricalColorRule) node;

	        // The merge must be redone when user categories, user colors, the heuristics count or
	        // the closed flag change.
	        var userAddedColorsTrigger = Trigger.CreatePropertyTrigger(colorRule, PrivatePropertyNames.UserAddedCategories, PropertyNames.UserSetColors, PrivatePropertyNames.CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics, PropertyNames.IsClosedForHeuristics);

	        // Follows whichever AutomaticColorAssignment instance is current, and fires when that
	        // instance's Value changes.
	        var automaticColorAssignmentTrigger =
	            Trigger.CreateMutablePropertyTrigger<AutomaticColorAssignment>(colorRule, PropertyNames.AutomaticColorAssignment,
	                (AutomaticColorAssignment computedColorAssignment) =>
	                    Trigger.CreatePropertyTrigger(computedColorAssignment, StatefulRuntimeProperty<ColorAssignment>.PropertyNames.Value));

            return Trigger.CreateCompositeTrigger(userAddedColorsTrigger, automaticColorAssignmentTrigger);
        }

	    private static ColorAssignment ColorAssignmentCompute_(DocumentNode node)
	    {
	        var colorRule = (CategoricalColorRule) node;

	        // Reading Value may evaluate the automatic assignment before the merge.
	        var computedColorAssignment = colorRule.AutomaticColorAssignment.Value;
            return ColorAssignmentCompute_(colorRule, computedColorAssignment);

        }

        /// <summary>
        /// Walks the user-added entries in stored order. Before each one it emits automatic keys up
        /// to that entry's target position, then the entry itself, then the rest of the automatic
        /// keys. For example, closed with count 2, automatic [A,B,C] and user X at 3 gives target
        /// min(3,2)=2, so A,B,X, and nothing follows.
        /// </summary>
        private static ColorAssignment ColorAssignmentCompute_(CategoricalColorRule rule, ColorAssignment computedColorAssignment)
        {
            ImmutableList<CategoryKey> computedOrder = computedColorAssignment.OrderedCategories;
            var orderBuilder = new ImmutableListBuilder<CategoryKey>();

            var addedKeys = new Set<CategoryKey>();
            var computedIndex = 0;

            var isClosedForHeuristics = rule.closedForHeuristics.Value;
            var countofAutoAssignedColorsWhenClosedForHeuristics = rule.countOfAutomaticallyAssignedColorsWhenClosedforHeursitics.Value;

            foreach (var entry in rule.userAddedCategories)
            {
                var targetIndex = entry.Second;
                if (isClosedForHeuristics)
                {
                    // While closed, no user entry is placed beyond the automatic count recorded at
                    // closing.
                    targetIndex = Math.Min(targetIndex, countofAutoAssignedColorsWhenClosedForHeuristics);
                }
                // A stored index above the current automatic count is limited to that count, so
                // the loop never reads past the end of computedOrder.
                targetIndex = Math.Min(targetIndex, computedOrder.Count);
                while (computedIndex < targetIndex)
                {
                    var computedKey = computedOrder[computedIndex];

                    // Automatic keys already placed by a user entry are skipped, and only
                    // automatic keys are held to the cap.
                    if (!addedKeys.Contains(computedKey) && orderBuilder.Count < HeuristicColorAssignmentMaxCount)
                    {
                        orderBuilder.Add(computedKey);
                    }
                    computedIndex++;
                }
                // A repeated user key is placed only at its first listing.
                if (!addedKeys.Contains(entry.First))
                {
                    orderBuilder.Add(entry.First);
                    addedKeys.Add(entry.First);
                }
            }

            // Then, finish up with remaining inherited keys
            var resultCount = computedOrder.Count;
            // While closed, automatic keys beyond the count recorded at closing are left out.
            if (isClosedForHeuristics)
            {
                resultCount = Math.Min(resultCount, countofAutoAssignedColorsWhenClosedForHeuristics);
            }
            while (computedIndex < resultCount)
            {
                CategoryKey computedKey = computedOrder[computedIndex];
                if (!addedKeys.Contains(computedKey) && orderBuilder.Count < HeuristicColorAssignmentMaxCount)
                    orderBuilder.Add(computedKey);
                computedIndex++;
            }

            var list = orderBuilder.Build();
            var colorMapBuilder = new ImmutableDictionaryBuilder<CategoryKey, Color>();
            foreach (var key in list)
            {
                Color color;

                // The user's color wins over the automatic one. A listed key with neither throws
                // InvalidOperationException.
                if (!rule.userSetColors.TryGetValue(key, out color)
                    && !computedColorAssignment.Mapping.TryGetValue(key, out color))
                {
                    throw new InvalidOperationException("Inconsistent state in categorical color rule");
                }

                colorMapBuilder.Add(key, color);
            }

            return new ColorAssignment(colorMapBuilder.Build(), list);
        }

        #endregion

        #region IColorMap Members and helper methods

        private KeyValuePair<CategoryKey, Color> GetByIndex(int index)
		{
			// An index past the end of the merged order throws KeyNotFoundException.
			if (index >= this.ColorAssignment.OrderedCategories.Count)
			{
				throw new KeyNotFoundException();
			}
			var key = ColorAssignment.OrderedCategories[index];
			return new KeyValuePair<CategoryKey, Color>(key, ColorAssignment.Mapping[key]);
		}

		int IColorMap.Count
		{
			get { return this.Count; }
		}

		Color IColorMap.this[CategoryKey category]
		{
			get
			{
				// Unlike the public indexer, reads only the merged mapping, with no empty-color or
				// palette fallback.
				return ColorAssignment.Mapping[category];
			}
			set
			{
				this[category] = value;
			}
		}

		bool IColorMap.TryGetColor(CategoryKey category, out Color color)
		{
			// On a miss the out color is set to Color.Empty.
			bool result = this.ColorAssignment.Mapping.TryGetValue(category, out color);
			if (!result)
				color = Color.Empty;
			return result;
		}

		bool IColorMap.Contains(CategoryKey category)
		{
			return ColorAssignment.Mapping.ContainsKey(category);
		}

		IList<CategoryKey> IColorMap.GetCategories()
		{
			var categories = new List<CategoryKey>(ColorAssignment.OrderedCategories);
			categories.Sort();
			return categories.AsReadOnly();
		}

		int IColorMap.GetIndexByKey(CategoryKey key)
		{
			return GetIndexByKey(key);
		}

		CategoryKey IColorMap.GetKeyByIndex(int index)
		{
			return GetByIndex(index).Key;
		}

		void IColorMap.Add(CategoryKey category, Color color)
		{
            // Throws for any listed key, including keys listed only by the automatic assignment.
            // Otherwise the key is inserted through Add.
            if (this.ColorAssignment.Mapping.ContainsKey(category))
			{
				throw new ArgumentException(
					Localization.Format("There is already an entry for the specified key '{0}'.", category.ToString()));
			}

			Add(category, color);
		}

		void IColorMap.Clear()
		{
			Clear();
		}

		IList<KeyValuePair<CategoryKey, Color>> IColorMap.GetItems()
		{
			return GetItems();
		}

		Trigger IColorMap.GetChangedTrigger()
		{
			// Changes are reported through the Items event relay.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Items);
		}
        #endregion

        [DoNotUseOutsideAssembly]
	    internal class CategoricalColorMap
	    {
	        private readonly Dictionary<CategoryKey, ColorInfo> dictionary;
	        private readonly ImmutableList<Color> palette;
	        private readonly ColorInfo emptyColor;

	        internal CategoricalColorMap(IDictionary<CategoryKey, Color> valuesToColor, 
                ImmutableList<Color> palette,
                ColorInfo emptyColor)
            {
                this.dictionary = new Dictionary<CategoryKey, ColorInfo>(valuesToColor.Count);
                foreach (var k in valuesToColor)
                {
                    this.dictionary[k.Key] = ColorInfo.FromColor(k.Value);
                }
	            this.palette = palette;
	            this.emptyColor = emptyColor;
	        }

	        public ColorInfo GetColorForCategory(CategoryKey category)
	        {
	            ColorInfo color;

                if (this.dictionary.TryGetValue(category, out color))
	                return color;

	            if (category.Length == 1 && category.GetPart(0) == null)
	                return this.emptyColor;

	            return
	                   ColorInfo.FromColor(this.palette[
	                       Math.Abs(CategoricalColorRule.GetHashCode(category)) % this.palette.Count]);
	        }

	        public ColorInfo GetColorForValue(object value)
	        {
	            // Wraps one value as a single-part key, so null maps to the empty color.
	            return GetColorForCategory(new CategoryKey(new object[] { value }));
	        }
	    }

	    #region PropertyNames

		/// <summary>
		/// The public property names of the categorical color rule.
		/// </summary>
		[ApiVersion("3.1.0")]
		public abstract new class PropertyNames : ColorRule.PropertyNames
		{
            /// <summary>
            /// Gets the property name for the items stored in this color map.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
		    /// <summary>
		    /// Items is not a stored property but the event relay created in InitRuntimeProperties.
		    /// The names below identify the stored properties.
		    /// </summary>
		    internal static readonly PropertyName IsClosedForHeuristics = CreatePropertyName("IsClosedForHeuristics");
			internal static readonly PropertyName Palette = CreatePropertyName("Palette");
		    internal static readonly PropertyName AutomaticColorAssignment = CreatePropertyName("AutomaticColorAssignment");
            internal static readonly PropertyName UserSetColors = CreatePropertyName("UserSetColors");
        }

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Only read when converting binary data written before version 10.10.
			/// </summary>
			public static readonly PropertyName KeyOrder = CreatePropertyName("KeyOrder");
		    internal static readonly PropertyName UserAddedCategories = CreatePropertyName("UserAddedCategories");
		    internal static readonly PropertyName CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics = CreatePropertyName("CountOfAutomaticallyAssignedColorsWhenClosedforHeursitics");
		    /// <summary>
		    /// Name of the runtime property holding the merged assignment. ItemsTrigger watches it.
		    /// </summary>
		    internal static readonly PropertyName ColorAssignment = CreatePropertyName("ColorAssignment");
		}
		#endregion
	}
}
