/*
 * Keeps an ordered list of fitting models for a 2D plot, creates new models through factories
 * found in a registry service, and supplies axis ranges and data configuration to the plot. Each
 * public add method resolves a factory and then calls the shared AddNew(factory, enabled), which
 * appends the model inside a transaction and gives it a feature map name that differs from those
 * already in the list. Reference line and curve helpers use the same path and then set their own
 * properties inside an outer transaction. The range code walks the visible points and curves of
 * enabled models and merges their ranges for each feature. The trigger methods list the property
 * changes that should rerun that work. A small helper class at the end keeps result names paired
 * with default formatters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Represents a collection of fitting models.
	/// </summary>
	[Serializable]
	[ApiVersion("2.1.0")]
	[PersistenceVersion(17, 0)]
	public sealed class FittingModelCollection : DocumentNodeListBase<FittingModel>
	{
		/// <summary>
		/// Represents a collection of property names.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : DocumentNodeListBase<FittingModel>.PropertyNames
		{
			/// <summary>
			/// The label font.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.CurveLabels);

			/// <summary>
			/// Initializes an instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames() { }
		}

		/// <summary>
		/// Holds property names used only inside this class, so the legend item can be stored and
		/// serialized as a document property without being part of the public property list.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes an instance of the PrivatePropertyNames class.
			/// </summary>
			protected PrivatePropertyNames() { }

			/// <summary>
			/// The legend item.
			/// </summary>
			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
		}

		/// <summary>
		/// Set once through an out parameter, either by the normal constructor or by the
		/// deserialization constructor, and never replaced afterwards.
		/// </summary>
		private readonly LegendFittingModelCollectionItem legendItem;

		/// <summary>
		/// Gets the legend item for the collection.
		/// </summary>
		[ApiVersion("2.1.0")]
		public LegendFittingModelCollectionItem LegendItem { [ApiVersion("2.1.0")] get { return legendItem; } }

		/// <summary>
		/// Gets or sets the label font.
		/// </summary>
		[ObsoleteAttribute("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public Font LabelFont
		{
			[ApiVersion("2.1.0")]
			get
			{
				// Converts through LabelFontInternal, and so through LabelFontMetadata, which
				// means this getter and LabelFontMetadata always describe the same stored font.
				return LabelFontInternal.ConvertToSystemDrawing();
			}
			[ApiVersion("2.1.0")]
			set
			{
				// The value passes through the same chain in reverse: a system font becomes an
				// SfFont, then a FontInfo, then metadata, and is finally stored by SetFont.
				LabelFontInternal = value.ConvertToSfFont();
			}
		}
		
		/// <summary>
		/// Gets or sets the Elteno font metadata used to draw the description label.
		/// </summary>
		public FontMetadata LabelFontMetadata
		{
			[ApiVersion("12.5.0")]
			get
			{
				// Reads the font stored under the LabelFont property name and converts it to
				// metadata on every call, so the caller gets a new object rather than the stored
				// one.
				return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata();
			}
			[ApiVersion("12.5.0")]
			set
			{
				// A null value is rejected here, before any conversion is attempted.
				Robustness.ValidateArgumentNotNull("value", value);
				this.SetFont(PropertyNames.LabelFont, value.ToFontInfo());
			}
		}
		
		internal SfFont LabelFontInternal
		{ 
			// Round-trips the metadata back to a FontInfo and asks for a cached font, so repeated
			// reads of the same font can share one SfFont.
			get { return LabelFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// Goes through the public LabelFontMetadata setter, so the null check and the
				// SetFont call there also apply to this property.
				LabelFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal IEnumerable<IPlot2dLayer> VisibleCurves
		{
			get
			{
				// This is an iterator, so the collection is walked again each time the result is
				// enumerated and always reflects the current Enabled and Visible flags.
				foreach (FittingModel model in this)
				{
					// A disabled model contributes none of its curves, even curves that are marked
					// visible.
					if (!model.Enabled) continue;
					foreach (ReferenceCurve curve in model.Curves)
					{
						if (curve.Visible)
						{
							yield return curve;
						}
					}
				}
			}
		}

        [DoNotUseOutsideAssemblyAttribute]
        internal IEnumerable<IPlot2dLayer> Curves
        {
            get
            {
                // Unlike VisibleCurves, this yields every curve of every model, whatever its
                // Enabled or Visible flags are.
                foreach (FittingModel model in this)
                {
                    foreach (ReferenceCurve curve in model.Curves)
                    {
                        yield return curve;
                    }
                }
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
		internal IEnumerable<IPlot2dLayer> VisiblePoints
		{
			get
			{
				foreach (FittingModel model in this)
				{
					// As with curves, a point is only considered when its owning model is enabled.
					if (!model.Enabled) continue;
					foreach (ReferencePoint point in model.Points)
					{
						if (point.Visible)
						{
							yield return point;
						}
					}
				}
			}
		}

        [DoNotUseOutsideAssemblyAttribute]
        internal IEnumerable<IPlot2dLayer> Points
        {
            get
            {
                // Yields every point regardless of its model's Enabled flag or the point's own
                // Visible flag.
                foreach (FittingModel model in this)
                {
                    foreach (ReferencePoint point in model.Points)
                    {
                        yield return point;
                    }
                }
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal FittingModelCollection()
		{
			// Registers the legend item as a read-only child property and fills the legendItem
			// field through the out parameter in the same call.
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendFittingModelCollectionItem(false), out legendItem);
		}

		/// <summary>
		/// Inserts a new FittingModel at the end of the collection.
		/// </summary>
		/// <param name="fittingModelType">The .NET type for the fitting model.</param>
		/// <returns>A new FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public FittingModel AddNew(Type fittingModelType)
		{
			// The registry is looked up from the context on every call, so the set of available
			// model types depends on what is registered at that moment.
			IFittingModelFactory factory = Context.GetService<FittingModelRegistry>().FindFactory(fittingModelType);
			if (factory == null)
			{
				// Throws InvalidOperationException instead of returning null when no factory
				// matches the type.
				throw new InvalidOperationException(Localization.FormatInvariant("No factory for the '{0}' type found.", fittingModelType.Name));
			}

			// Models created through this public overload always start enabled.
			return AddNew(factory, true);
		}

		/// <summary>
		/// Inserts a new FittingModel at the end of the collection.
		/// </summary>
		/// <param name="typeIdentifier">The type identifier for the fitting model.</param>
		/// <returns>A new FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public FittingModel AddNew(TypeIdentifier typeIdentifier)
		{
			// Same lookup as the Type overload, but keyed by type identifier.
			IFittingModelFactory factory = Context.GetService<FittingModelRegistry>().FindFactory(typeIdentifier);
			if (factory == null)
			{
				throw new InvalidOperationException(Localization.FormatInvariant("No factory for the '{0}' type identifier found.", typeIdentifier));
			}

			return AddNew(factory, true);
		}

		/// <summary>
		/// Inserts a new FittingModel at the end of the collection.
		/// </summary>
		/// <typeparam name="T">The type of fitting model.</typeparam>
		/// <returns>A new FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public T AddNew<T>() where T : FittingModel
		{
			// The direct cast throws InvalidCastException if the factory registered for typeof(T)
			// creates a model of some other type.
			return (T)AddNew(typeof(T));
		}

		/// <summary>
		/// Adds a vertical reference line with the specified expression.
		/// </summary>
		/// <param name="expression">The expression that defines the x-value.</param>
		/// <returns>The added FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public ReferenceLineFittingModel AddVerticalLine(string expression)
		{
			// The expression is checked before the transaction starts, so a null expression adds
			// nothing to the collection.
			Robustness.ValidateArgumentNotNull("expression", expression);

			ReferenceLineFittingModel fittingModel = null;
			// The model is created and configured inside one ExecuteTransaction call, and the
			// captured local carries it out of the delegate so it can be returned.
			Transactions.ExecuteTransaction(delegate()
			{
				fittingModel = (ReferenceLineFittingModel)AddNew(FittingModelTypeIdentifiers.ReferenceLineFittingModel);
				// A vertical line is a ReferenceLineFittingModel whose IsHorizontal flag is false;
				// this flag is set before Expression.
				fittingModel.IsHorizontal = false;
				fittingModel.Expression = expression;
			});
			return fittingModel;
		}

		/// <summary>
		/// Adds a vertical reference line from a given table with the specified expression.
		/// </summary>
		/// <param name="dataTable">The data table to calculate values from.</param>
		/// <param name="expression">The expression that defines the x-value.</param>
		/// <returns>The added FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public ReferenceLineFittingModel AddVerticalLine(DataTable dataTable, string expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);

			ReferenceLineFittingModel fittingModel = null;
			Transactions.ExecuteTransaction(delegate()
			{
				// Uses the from-table type identifier, so the created model must still cast to
				// ReferenceLineFittingModel; the table reference is set before the expression.
				fittingModel = (ReferenceLineFittingModel)AddNew(FittingModelTypeIdentifiers.ReferenceLineFromTableFittingModel);
				fittingModel.IsHorizontal = false;
				fittingModel.DataTableReference = dataTable;
				fittingModel.Expression = expression;
			});
			return fittingModel;
		}

		/// <summary>
		/// Adds a horizontal reference line with the specified expression.
		/// </summary>
		/// <param name="expression">The expression that defines the y-value.</param>
		/// <returns>The added FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public ReferenceLineFittingModel AddHorizontalLine(string expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);

            ReferenceLineFittingModel fittingModel = null;
			Transactions.ExecuteTransaction(delegate()
			{
				// Same type identifier as AddVerticalLine(string); only the IsHorizontal flag
				// differs.
				fittingModel = (ReferenceLineFittingModel)AddNew(FittingModelTypeIdentifiers.ReferenceLineFittingModel);
				fittingModel.IsHorizontal = true;
				fittingModel.Expression = expression;
			});
			return fittingModel;
		}

		/// <summary>
		/// Adds a horizontal reference line from a given table with the specified expression.
		/// </summary>
		/// <param name="dataTable">The data table to calculate values from.</param>
		/// <param name="expression">The expression that defines the y-value.</param>
		/// <returns>The added FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public ReferenceLineFittingModel AddHorizontalLine(DataTable dataTable, string expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);

			ReferenceLineFittingModel fittingModel = null;
			Transactions.ExecuteTransaction(delegate()
			{
				// The horizontal counterpart of AddVerticalLine(DataTable, string): same type
				// identifier and order of property assignments, with IsHorizontal set to true.
				fittingModel = (ReferenceLineFittingModel)AddNew(FittingModelTypeIdentifiers.ReferenceLineFromTableFittingModel);
				fittingModel.IsHorizontal = true;
				fittingModel.DataTableReference = dataTable;
				fittingModel.Expression = expression;
			});
			return fittingModel;
		}

		/// <summary>
		/// Adds a curve from the specified expression.
		/// </summary>
		/// <param name="expression">The expression that defines the curve.</param>
		/// <returns>The added FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public ReferenceCurveFittingModel AddCurve(string expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);

			ReferenceCurveFittingModel fittingModel = null;
			Transactions.ExecuteTransaction(delegate()
			{
				// A plain curve only needs its expression; there is no orientation flag to set.
				fittingModel = (ReferenceCurveFittingModel)AddNew(FittingModelTypeIdentifiers.ReferenceCurveFittingModel);
				fittingModel.Expression = expression;
			});
			return fittingModel;
		}

		/// <summary>
		/// Adds a curve from a selecteded data table with the specified expression.
		/// </summary>
		/// <param name="dataTable">The data table to calculate values from.</param>
		/// <param name="expression">The expression that defines the curve.</param>
		/// <returns>The added FittingModel.</returns>
		[ApiVersion("2.1.0")]
		public ReferenceCurveFittingModel AddCurve(DataTable dataTable, string expression)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);

			ReferenceCurveFittingModel fittingModel = null;
			Transactions.ExecuteTransaction(delegate()
			{
				// The table reference is assigned before the expression, following the same order
				// as the table-based line helpers.
				fittingModel = (ReferenceCurveFittingModel)AddNew(FittingModelTypeIdentifiers.ReferenceCurveFromTableFittingModel);
				fittingModel.DataTableReference = dataTable;
				fittingModel.Expression = expression;
			});
			return fittingModel;
		}
		
		/// <summary>
		/// Adds a reference curve from two data table columns
		/// </summary>
		/// <param name="dataTable">The data table to configure the curve with</param>
		/// <param name="xValuesColumn">Column that represents the X values of the curve.</param>
		/// <param name="yValuesColumn">Column that represents the Y values of the curve.</param>
		[ApiVersion("3.1.0")]
		public ColumnValuesLine AddColumnValuesLine(DataTable dataTable, DataColumn xValuesColumn, DataColumn yValuesColumn)
		{
			// All three arguments are checked up front, so nothing is added when any of them is
			// null.
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("xValuesColumn", xValuesColumn);
			Robustness.ValidateArgumentNotNull("yValuesColumn", yValuesColumn);

			ColumnValuesLine fittingModel = null;
			Transactions.ExecuteTransaction(delegate() {
			// The model is bound to the table first and then to its X and Y columns.
			fittingModel = (ColumnValuesLine)AddNew(FittingModelTypeIdentifiers.ColumnValuesLine);
				fittingModel.DataTableReference = dataTable;
				fittingModel.XColumnReference = xValuesColumn;
				fittingModel.YColumnReference = yValuesColumn;
			});
			return fittingModel;
		}
		
		/// <summary>
		/// Adds a new StraightLineFittingModel at the end of the collection.
		/// </summary>
		/// <returns>A new StraightLineFittingModel.</returns>
		[ApiVersion("2.1.0")]
		public StraightLineFittingModel AddStraightLineFit()
		{
		    // Goes through AddNew<T>, so the model is located by its .NET type and starts enabled.
		    return this.AddNew<StraightLineFittingModel>();
		}

		/// <summary>
		/// Adds a new ForecastHoltWintersFittingModel at the end of the collection.
		/// </summary>
		/// <returns>A new ForecastHoltWintersFittingModel.</returns>
		[ApiVersion("6.0.0")]
		public ForecastHoltWintersFittingModel AddForecastHoltWinters()
		{
			// Uses the same generic path as AddStraightLineFit.
			return this.AddNew<ForecastHoltWintersFittingModel>();
		}
		
		/// <summary>
		/// Clears all items in the collection.
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Clear()
		{
		    // Delegates to the base list's clearing logic.
		    InternalClear();
		}

		/// <summary>
		/// Deletes the specified fitting model.
		/// </summary>
		/// <param name="model">The fitting model to delete.</param>
		/// <returns>True if the model was removed.</returns>
		[ApiVersion("2.1.0")]
		public bool Remove(FittingModel model)
		{
		    // Returns the result of the base list's removal, which the documentation describes as
		    // true when the model was removed.
		    return InternalRemove(model);
		}

	    internal void Move(int fromIndex, int toIndex)
	    {
            // Reorders an existing model by index through the base list; no model is created or
            // removed.
            InternalMove(fromIndex, toIndex);
	    }
        /// <summary>
        /// Internal variant that lets callers choose the initial Enabled state, unlike the public
        /// overload, which always passes true.
        /// </summary>
        internal FittingModel AddNew(TypeIdentifier typeIdentifier, bool enabled)
        {
            IFittingModelFactory factory = Context.GetService<FittingModelRegistry>().FindFactory(typeIdentifier);
            if (factory == null)
            {
                throw new InvalidOperationException(Localization.FormatInvariant("No factory for the '{0}' type identifier found.", typeIdentifier));
            }

            return AddNew(factory, enabled);
        }

        internal FittingModel AddDuplicate(FittingModel model)
        {
            // The clone is made before the transaction runs and is added as a new entry, separate
            // from the source model.
            FittingModel clone = model.Duplicate();
            // The unique name is seeded from the model's type name rather than from its current
            // feature map name, and it is computed before the clone joins the list.
            string generateUniqueName = GenerateUniqueName(model.TypeId.Name);
            InternalTransaction(delegate()
            {
                InternalAdd(clone);
                // The feature map name is assigned after InternalAdd, inside the same transaction
                // as the add.
                clone.FeatureMapName = generateUniqueName;
            });

            return clone;
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ReferenceLineFittingModel AddDefaultOriginLine(ScaleAxis axis)
        {
            ReferenceLineFittingModel originLine = null;
            Transactions.ExecuteTransaction(delegate()
            {
                // AddNewReferenceLine creates the line with an empty expression, which is replaced
                // on the next line.
                originLine = this.AddNewReferenceLine(axis);
                originLine.InternalSetExpression("0.0", false);
                originLine.UseAxisTransform = false;
                // The origin line is added disabled, so it has no effect on VisibleCurves or
                // VisiblePoints until something enables it.
                originLine.Enabled = false;
                originLine.Line.Width = 1;
            });
            return originLine;
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ReferenceLineFittingModel AddDefaultAverageLine(ScaleAxis axis)
        {
            ReferenceLineFittingModel avgLine = null;
            Transactions.ExecuteTransaction(delegate()
            {
                // Any axis whose name is not exactly "X" gets the Y average; for example an axis
                // named "Y" yields "Avg([Y])".
                string expression = (axis.Name == "X") ? "Avg([X])" : "Avg([Y])";
                avgLine = this.AddNewReferenceLine(axis);
                avgLine.Expression = expression;
                // Like the origin line, the average line is created disabled.
                avgLine.Enabled = false;
                avgLine.UseAxisTransform = false;
            });
            return avgLine;
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ReferenceLineFittingModel AddNewReferenceLine(ScaleAxis axis)
        {
            // Only an axis named "Y" gives a horizontal line; every other name, including "X",
            // gives a vertical one.
            if (axis.Name == "Y")
            {
                return this.AddHorizontalLine("");
            }
            return this.AddVerticalLine("");
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void GetActiveRanges(Axis target, IList<Range> rangePerFeature, bool usingFeatures, IList<bool> forcePositives)
        {
            // In feature mode, forcePositives must have at least as many entries as
            // rangePerFeature, because it is indexed with the same i.
            if (usingFeatures)
            {
                for (int i = 0; i < rangePerFeature.Count; i++)
                {
                    List<Range> ranges = new List<Range>();
                    // Collects the ranges that visible points and curves contribute for feature i
                    // into a fresh list.
                    GetActiveRanges_REWRITE_TO_PLURAL_FOR_ALL_FEATURES(target, ranges, i, forcePositives[i]);
                    // The existing range is appended last, so the union combines it with what the
                    // fitting models contribute.
                    ranges.Add(rangePerFeature[i]);
                    rangePerFeature[i] = Range.Union(ranges);
                }
            }
            else
            {
                List<Range> ranges = new List<Range>();
                // Without features, -1 is passed as the feature, only entry 0 of both lists is
                // used, and rangePerFeature must not be empty.
                GetActiveRanges_REWRITE_TO_PLURAL_FOR_ALL_FEATURES(target, ranges, -1, forcePositives[0]);
                ranges.Add(rangePerFeature[0]);
                rangePerFeature[0] = Range.Union(ranges);
            }
        }

        private void GetActiveRanges_REWRITE_TO_PLURAL_FOR_ALL_FEATURES(Axis target, IList<Range> ranges, int feature, bool forcePositive)
        {
            // -1 means no features are in use; it is mapped to index 0, so each point's first
            // active range is read.
            if (feature == -1)
            {
                feature = 0;
            }

            foreach (ReferencePoint point in this.VisiblePoints)
            {
                FittingModel fittingModel = point.FittingModel;
                // A point only adds to the axis it is plotted against: its model's X axis takes
                // the X part of the range and its model's Y axis takes the Y part.
                if (target == fittingModel.XAxis)
                {
                    if (point.Visible && point.AffectAxisRanges)
                    {
                        // Points that have fewer active ranges than the requested feature index
                        // are skipped rather than indexed past the end.
                        if (feature < point.ActiveRanges.Length)
                        {
                            Range valueRange = point.ActiveRanges[feature].X;
                            // With forcePositive set, a range is dropped if its low end is zero or
                            // below; for example a low of -1 or 0 is dropped while a low of 0.5 is
                            // kept, and invalid ranges are always dropped.
                            if (valueRange.IsValidRange && (!forcePositive || !(valueRange.Low <= 0)))
                            {
                                ranges.Add(valueRange);
                            }
                        }

                    }
                }
                else if (target == fittingModel.YAxis)
                {
                    if (point.Visible && point.AffectAxisRanges && feature < point.ActiveRanges.Length)
                    {
                        Range valueRange = point.ActiveRanges[feature].Y;
                        if (valueRange.IsValidRange && (!forcePositive || !(valueRange.Low <= 0)))
                        {
                            ranges.Add(valueRange);
                        }
                    }
                }
            }

            foreach (ReferenceCurve curve in this.VisibleCurves)
            {
                if (curve.Visible && curve.AffectAxisRanges)
                {
                    // Each curve works out its own ranges for the target axis and appends them to
                    // the same list.
                    curve.GetActiveRanges(target, ranges, feature, forcePositive);
                }
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void GetActiveRangesTriggers(DocumentNode target, IList<Trigger> triggers)
        {
            // The composite trigger covers the inputs read by the active range methods: the item
            // list, each model's Enabled flag, the active ranges and visibility of points, curve
            // expressions and flags, and reference line active ranges.
            triggers.Add(Trigger.CreateCompositeTrigger(
                            Trigger.CreatePropertyTrigger(this, PropertyNames.Items),
                            Trigger.CreateSubTreeTrigger(this, typeof(FittingModel), FittingModel.PropertyNames.Enabled),
                            Trigger.CreateSubTreeTrigger(this, typeof(ReferencePoint),
                                ReferencePoint.PropertyNames.ActiveRanges, ReferencePoint.PropertyNames.Visible, ReferencePoint.PropertyNames.AffectAxisRanges),
                            Trigger.CreateSubTreeTrigger(this, typeof(ReferenceCurve),
                                ReferenceCurve.PropertyNames.Expression, ReferenceCurve.PropertyNames.Visible, ReferenceCurve.PropertyNames.AffectAxisRanges),
                            Trigger.CreateSubTreeTrigger(this, typeof(ReferenceLineFittingModel),
                                ReferenceLineFittingModel.PropertyNames.ActiveRanges))
                        );
        }

        internal string GenerateUniqueDisplayName(string suggestedName)
        {
            List<string> names = new List<string>();
            // Uses Curves rather than VisibleCurves, so a new display name also avoids clashing
            // with curves that are hidden or belong to disabled models.
            foreach (ReferenceCurve curve in this.Curves)
            {
                names.Add(curve.DisplayName);
            }

            return NameString.CreateUniqueName(suggestedName, names);
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            // Configure feature map triggers
            triggers.Add(Trigger.CreateCompositeTrigger(
                        Trigger.CreateSubTreeTrigger(this, typeof(FittingModel), FittingModel.PropertyNames.IndividualFittingModes),
                        Trigger.CreateSubTreeTrigger(this, typeof(FittingModel), FittingModel.PropertyNames.FeatureMapDefinition),
                        Trigger.CreatePropertyTrigger(this, PropertyNames.Items),
                        Trigger.CreateSubTreeTrigger(this, typeof(FittingModel), FittingModel.PropertyNames.Enabled)));

            // Configure ReferenceLineFittingModel triggers
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ReferenceLineFittingModel),
                ReferenceLineFittingModel.PropertyNames.CalculateOnUnderlyingData,
                FittingModel.PropertyNames.Enabled,
                ReferenceLineFittingModel.PropertyNames.InputsChanged));

            // After the collection-level triggers are added, each model appends its own, in list
            // order.
            foreach (FittingModel model in this)
            {
                model.ConfigurePlotDataTriggers(triggers);
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            bool dummy;
            // Callers that do not need the statistics view flag use this overload, which discards
            // it.
            ConfigurePlotData(conf, out dummy);
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void ConfigurePlotData(PlotDataConfigurationBuilder conf, out bool needsStatisticsView)
        {
            // The flag starts false and only ever changes to true during the loop.
            needsStatisticsView = false;
            foreach (FittingModel model in this)
            {
                // Every model is configured whatever its type; the check below only decides the
                // flag and does not stop the loop.
                model.ConfigurePlotData(conf);
                ReferenceLineFittingModel refLine = model as ReferenceLineFittingModel;
                // A reference line whose axis is named "Y" is enough to request the statistics
                // view.
                if (refLine != null && refLine.GetAxis().Name == "Y")
                {
                    needsStatisticsView = true;
                }
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal FittingModel AddNew(IFittingModelFactory factory, bool enabled)
        {
            // The name is computed before the transaction, while the new model is not yet in the
            // list, so it cannot collide with itself.
            FittingModel model = factory.Create();
            string generateUniqueName = GenerateUniqueName(factory.TypeId.Name);
            InternalTransaction(delegate()
            {
                InternalAdd(model);
                // Enabled and the feature map name are set after InternalAdd, inside the same
                // transaction as the add.
                model.Enabled = enabled;
                model.FeatureMapName = generateUniqueName;
            });

            return model;
        }

		#region Serialization

		/// <summary>
		/// Deserialization constructor; it reads the same two properties that GetObjectData writes,
		/// so the two methods must stay in step when a property is added.
		/// </summary>
		private FittingModelCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			// The label font is read back as a FontInfo under the LabelFont property name cast to
			// FontPropertyName.
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The base list is written first, then the legend item and the label font, in the same
			// order the constructor reads them.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
		}
		#endregion
		
		private string GenerateUniqueName(string suggestedName)
		{
			// Gathers the feature map names of all models, enabled or not, as the names that the
			// new name must avoid.
			List<string> names = new List<string>(Count);
			foreach (FittingModel model in this)
			{
				names.Add(model.FeatureMapName);
			}
			return NameString.CreateUniqueName(suggestedName, names);
		}
	}
	
	[DoNotUseOutsideAssemblyAttribute]
	internal class ResultVariableDetailsInfo
	{
		/// <summary>
		/// A shared instance that starts with no names.
		/// </summary>
		public static readonly ResultVariableDetailsInfo Empty = new ResultVariableDetailsInfo(); 
		
		/// <summary>
		/// names and defaultFormatters are parallel lists: the formatter at index i belongs to the
		/// name at index i, so both must always have the same length.
		/// </summary>
		private List<string> names = new List<string>();
		private List<IDataFormatter> defaultFormatters = new List<IDataFormatter>();

		[DoNotUseOutsideAssemblyAttribute]
		internal void Add(string name, IDataFormatter defaultFormatter)
		{
			// The lookup uses List.IndexOf, so names are compared with the default string
			// equality, which is case-sensitive.
			int index = names.IndexOf(name);
			if (-1 == index)
			{
				// A new name is appended together with its formatter, even when that formatter is
				// null.
				names.Add(name);
				defaultFormatters.Add(defaultFormatter);
			}
			else
			{
				// For a name already present, a null formatter keeps the existing one; for example
				// Add("a", f1) then Add("a", null) leaves f1, while Add("a", f2) replaces it with
				// f2.
				if (null != defaultFormatter)
				{
					defaultFormatters[index] = defaultFormatter;
				}
			}
		}
		
		public IList<string> Names
		{
			// Returns the backing list itself rather than a copy, so changes made through it shift
			// names out of line with defaultFormatters.
			get { return names; }
		}

		public IDataFormatter GetDefaultFormatter(string name)
		{
			int index = names.IndexOf(name);
			if (-1 == index)
			{
				// An unknown name throws ArgumentException; a known name can still return null if
				// it was first added with a null formatter that was never replaced.
				throw new ArgumentException("Name not found", "name");
			}

			return defaultFormatters[index];
		}
	}
}
