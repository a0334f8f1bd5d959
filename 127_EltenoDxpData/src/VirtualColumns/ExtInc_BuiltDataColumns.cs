#region External files

#region System

#region System.Security.Cryptography

#region IVirtualColumnInputProvider

namespace Elteno.Dxp.Data.VirtualColumns
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Framework.Preferences;

    
    /// <summary>
    /// Handles column signature dependency for virtual columns.
    /// </summary>
    internal interface IVirtualColumnInputProvider
    {
        /// <summary>
        /// Gets the trigger for available column change notifications.
        /// </summary>
        /// <returns>The available columns trigger.</returns>
        Trigger AvailableColumnsTrigger();

        /// <summary>
        /// Gets the available columns.
        /// </summary>
        /// <param name="producer">
        /// The <see cref="VirtualColumnProducer"/> that depends on the signatures.
        /// </param>
        /// <returns>The available columns.</returns>
        IEnumerable<IRowValueProvider> GetAvailableColumns(VirtualColumnProducer producer);

        /// <summary>
        /// Gets the selected providers.
        /// </summary>
        /// <param name="producer">
        /// The <see cref="VirtualColumnProducer"/> that depends on the signatures.
        /// </param>
        /// <param name="selectedSignatures">A collection of column signatures.</param>
        /// <returns>A collection of row value providers matching the specified selectedSignatures.</returns>
        IEnumerable<IRowValueProvider> GetSelectedProviders(VirtualColumnProducer producer, IImmutableSet<DataColumnSignature> selectedSignatures);

        /// <summary>
        /// Gets the column names.
        /// </summary>
        /// <param name="producer">
        /// The <see cref="VirtualColumnProducer"/> that depends on the signatures.
        /// </param>
        /// <returns>The column names.</returns>
        IEnumerable<string> GetColumnNames(VirtualColumnProducer producer);
    }
}
#endregion

#endregion

#region System

#region RequestState

namespace Elteno.Dxp.Data.VirtualColumns
{
    /// <summary>
    /// Indicates the state of an <see cref="Utilities.AsyncRequest"/>.
    /// </summary>
    internal enum RequestState
    {
        /// <summary>The <see cref="Utilities.AsyncRequest"/> has not been completed.</summary>
        Unfinished,

        /// <summary>The <see cref="Utilities.AsyncRequest"/> was completed.</summary>
        Completed,

        /// <summary>The request was cancelled before it completed.</summary>
        Canceled
    }
}
#endregion

#region FilterType

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// The filter types.
    /// </summary>
    internal enum FilterType
	{
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Range Filter
        /// </summary>
        RangeFilter = 1,

        /// <summary>
        /// Item Filter
        /// </summary>
        ItemFilter = 2,

        /// <summary>
        /// RadioButton Filter
        /// </summary>
        RadioButtonFilter = 3,

        /// <summary>
        /// CheckBox Filter
        /// </summary>
        CheckBoxFilter = 4,

        /// <summary>
        /// Text Filter
        /// </summary>
        TextFilter = 5,

        /// <summary>
        /// CheckBox Hierarchy Filter
        /// </summary>
        CheckBoxHierarchyFilter = 6,

        /// <summary>
        /// ListBox Filter
        /// </summary>
        ListBoxFilter = 7,
	}
}
#endregion

#region ICategoricalRowMapper

namespace Elteno.Dxp.Data.Visuals
{
	using Elteno.Dxp.Data.Cursors;

    /// <summary>
    /// A row mapper capable of mapping rows to categories.
    /// </summary>
    internal interface ICategoricalRowMapper
    {
        /// <summary>
        /// Gets the total number of categories. This is typically the same as the number of items available.
        /// </summary>
        int CategoryCount { get; }

        /// <summary>
        /// Creates a category indices cursor using the specified builder, created by the caller.
        /// </summary>
        /// <param name="cursorBuilder">
        /// The cursor builder used to create the cursor.
        /// </param>
        /// <returns>
        /// A new instance of <see cref="IDataRowCompatibleCursor&lt;Int32&gt;"/>, which may be <see langword="null"/> in case no categories are available.
        /// </returns>
        /// <remarks>
        /// The returned <see cref="IDataRowCompatibleCursor&lt;Int32&gt;"/> provides zero-based indices for the categories (matching <see cref="ICategoricalRowMapper.CategoryCount"/>).
        /// You must dispose of the cursor once you no longer need it.<br/>
        /// <br/>
        /// It is recommended to reuse the cursor between evaluations, as that allows implementations to amortize
        /// cursor construction costs, such as those associated with looking up rows in tables using a remap index.<br/>
        /// <br/>
        /// If you know that you will reuse the cursor, it is also recommended to use a cursor builder with a
        /// <see cref="CombinationMode"/> of <see cref="CombinationMode.NoCombination"/>. The other combination modes
        /// will only add small bits of overhead, so setting this property to <see cref="CombinationMode.SharedSelection"/>
        /// or <see cref="CombinationMode.OnlyKeptRows"/> can provide performance benefits in certain 
        /// situations involving transient data sets, for example in trellises or pie chart caps.<br/>
        /// 
        /// <h4>Performance</h4>
        /// The performance of this operation depends highly on the underlying mapper. Some mappers provide better performance
        /// than others, which is especially noticeable if each row in a table is mapped to the same category. The <see cref="ICategoricalRowMapper"/>
        /// used with the <see cref="Expression"/> class tries to promote the underlying mappers to better ones if possible.
        /// </remarks>
        IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder);
    }
}
#endregion

#region ICategoryKeyFactory

namespace Elteno.Dxp.Data.Visuals
{
	using System;

	/// <summary>
	/// Factory for the category keys used with categorical mappers and indexed properties. Each key
	/// is built from an array of parts, so callers that need two keys for the same category to
	/// match should pass the same parts in the same order.
	/// </summary>
	internal interface ICategoryKeyFactory
	{
        /// <summary>
        /// Creates an ICategoryKey based on the specified data
        /// </summary>
        /// <param name="parts">A list of objects that are formatted and concatenatd to create the category key</param>
        /// <returns>A new instance of an ICategoryKey used to represent a category</returns>
        ICategoryKey Create(params object[] parts);
	}
}
#endregion

#region IFormatting

namespace Elteno.Dxp.Data.Visuals
{
	using Elteno.Dxp.Data.Formatters;

	/// <summary>
	/// Gets the formatter for a selected data type.
	/// </summary>
    internal interface IFormatting
	{
        /// <summary>
        /// Gets the formatter for the given data type.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>The formatter for the specified value.</returns>
		IDataFormatter GetFormatter(DataType dataType);
	}
}
#endregion

#region IIndexedProperty

namespace Elteno.Dxp.Data.Visuals
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Interface describing the access to an indexed property.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal interface IIndexedProperty
    {
        /// <summary>
        /// Gets a value indicating whether the property has indexed values.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the property has multiple values for different categories, otherwise <see langword="false"/>.
        /// </value>
        /// <remarks>
        /// If this property returns <see langword="false"/>, it is still possible to use the index parameters when accessing the property or
        /// to more elegantly fetch the explicit value. If <see langword="true"/>, the instance provides multiple values (even without the
        /// possibility to alter the index).
        /// </remarks>
        bool HasMultipleValues { get; }
        
        /// <summary>
        /// Gets all the categories and their values.
        /// </summary>
        /// <remarks>
        /// If <see cref="HasMultipleValues"/> returns <see langword="false"/>, the first pair is the aggregated value, which is often the same as the
        /// value returned by <see cref="GetCategoryDefaultValue()"/>.
        /// </remarks>
        /// <returns>The category values.</returns>
        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ICategoryKey, int>> GetCategoryValues();

        /// <summary>
        /// Gets the explicit category value of this instance.
        /// </summary>
        /// <remarks>
        /// If <see cref="HasMultipleValues"/> returns <see langword="true"/>, this will return a default value.
        /// </remarks>
        /// <returns>The explicit category value.</returns>
        int GetCategoryDefaultValue();
    }
}
#endregion

#region INumericRowMapper

namespace Elteno.Dxp.Data.Visuals
{
	using Elteno.Dxp.Data.Cursors;

    /// <summary>
    /// A row mapper capable of mapping rows to numeric values or ranges.
    /// </summary>
    internal interface INumericRowMapper
    {
        /// <summary>
        /// Gets whether the row mapper has been marked as being empty. This is useful as a shortcut when determining
        /// whether there is any point in trying to get minimum and/or maximum values.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Gets the precomputed number range for this mapper.
        /// </summary>
        Range NumericRange { get; }

        /// <summary>
        /// Tries to create a transformed numeric value cursor, returning whether it succeeded.
        /// </summary>
        /// <param name="transformedCursor">The transformed numeric value cursor, or <see langword="null"/> if it failed.</param>
        /// <returns><see langword="true"/> if a cursor was successfully created, otherwise <see langword="false"/>.</returns>
        bool TryCreateTransformedNumericCursor(out ExpressionCursorBuilder<double> transformedCursor);

        /// <summary>
        /// Tries to create transformed minimum and maximum numeric value cursors, returning whether it succeeded.
        /// </summary>
        /// <param name="minCursor">The transformed minimum numeric value cursor, or <see langword="null"/> if it failed.</param>
        /// <param name="maxCursor">The transformed maximum numeric value cursor, or <see langword="null"/> if it failed.</param>
        /// <returns><see langword="true"/> if cursors were successfully created, otherwise <see langword="false"/>.</returns>
        bool TryCreateTransformedNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor);
    }
}
#endregion

#region INumericValueFormatter

namespace Elteno.Dxp.Data.Visuals
{
    using Elteno.Dxp.Data.Formatters;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Interface describing the access to value formatter for numbers.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal interface INumericValueFormatter
    {
        /// <summary>
        /// Get a formatted value.
        /// </summary>
        /// <param name="numericValue">The value to format.</param>
        /// <returns>A string representation of the numeric value.</returns>
        /// <remarks>
        /// The format used is determined by the currently installed formatter in the visual or chart being held by an instance of this interface.
        /// </remarks>
        string GetFormattedValue(double numericValue);

        /// <summary>
        /// Get a formatted value.
        /// </summary>
        /// <param name="numericValue">The value to format.</param>
        /// <param name="axisFormatter">The axis' axisFormatter.</param>
        /// <param name="defaultFormatting">The default formatting</param>
        /// <returns>A string representation of the numeric value.</returns>
        string GetFormattedValue(double numericValue, IDataFormatter axisFormatter, IFormatting defaultFormatting);
    }
}
#endregion

#region IPlotDataConfigurationProvider

namespace Elteno.Dxp.Data.Visuals
{
    using Elteno.Dxp.Framework.DocumentModel;

    /// <summary>
    /// Provides PlotDataConfiguration data.
    /// </summary>
    internal interface IPlotDataConfigurationProvider
    {
        /// <summary>
        /// Gets the plot data configuration.
        /// </summary>
        PlotDataConfiguration DataConfiguration { get; }

        /// <summary>
        /// Gets the on PlotDataConfiguration notification event.
        /// </summary>
        Trigger DataConfigurationTrigger { get; }
    }
}
#endregion

#region IValueTransformer

namespace Elteno.Dxp.Data.Visuals
{
    using Elteno.Dxp.Data.Cursors;

    /// <summary>
    /// Defines an interface for classes that transform values.
    /// </summary>
    internal interface IValueTransformer
    {
        /// <summary>
        /// Transforms the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="transformedValue">The transformed value.</param>
        /// <returns><c>true</c> if the transformation succeeded, <c>false</c> if not.</returns>
        bool TryTransform(double value, out double transformedValue);

        /// <summary>
        /// Inverse the transform.
        /// </summary>
        /// <param name="transformedValue">The transformed value.</param>
        /// <param name="value">The original value.</param>
        /// <returns><c>true</c> if the transformation succeeded, <c>false</c> if not.</returns>
        bool TryInverseTransform(double transformedValue, out double value);

        /// <summary>
        /// Creates a cursor that transforms a value in another cursor.
        /// </summary>
        /// <param name="input">The input cursor builder.</param>
        /// <returns>The transformed cursor builder.</returns>
        ExpressionCursorBuilder<double> Transform(ExpressionCursorBuilder<double> input);
    }
}
#endregion

#region PlotDataAxisEvaluationMode

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Axis evaluation modes.
    /// </summary>
    internal enum PlotDataAxisEvaluationMode
    {
        /// <summary>
        /// Axis will be evaluated before filtering
        /// </summary>
        BeforeFiltering,

        /// <summary>
        /// Axis will be evaluated after filtering
        /// </summary>
        AfterFiltering
    }
}
#endregion

#region PlotExpressionNestingMode

namespace Elteno.Dxp.Data.Visuals
{
    using System;
    using Elteno.Dxp.Framework.Persistence;

    
    /// <summary>
    /// Different nesting modes for this PlotExpression
    /// </summary>
    [Serializable]
    [NotPersistedAttribute]
    internal enum PlotExpressionNestingMode
    {
        /// <summary>
        /// Trellis splitting in this PlotExpression results in a nested trellis (the trellis panels are based upon the distinct values of its
        /// child expression(s)).
        /// </summary>
        Cross,

        /// <summary>
        /// Trellis splitting in this PlotExpression results in layers of trellises (the trellis panels in the first layer are based upon the
        /// distinct values of the left child, the trellis panels in the second layer are based upon the distinct values of the right child and
        /// so on).
        /// </summary>
        Nest
    }
}
#endregion

#region StackingModifier

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Defines the allowed stacking modifiers.
    /// </summary>
    internal enum StackingModifier
    {
        /// <summary>
        /// No stacking modifier.
        /// </summary>
        None,

        /// <summary>
        /// A square bar chart will show.
        /// </summary>
        Normalized,

        /// <summary>
        /// The bars begin from the axis base value.
        /// </summary>
        Waterfall
    }
}
#endregion

#region InternalAxisMode

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Represents the available axis modes.
    /// </summary>
    internal enum InternalAxisMode
    {
        /// <summary>
        /// When the axis has a categorical mode.
        /// </summary>
        Categorical,

        /// <summary>
        /// When the axis has a range limit mode.
        /// </summary>
        Continuous
    }
}
#endregion

#region InternalCategoryMode

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Defines the category scaling mode.
    /// </summary>
    internal enum InternalCategoryMode
    {
        /// <summary>
        /// Show all categories.
        /// </summary>
        ShowAll,

        /// <summary>
        /// Show the selected categories.
        /// </summary>
        ShowFiltered,

        /// <summary>
        /// Show the visual range of the categories
        /// </summary>
        ShowFilteredRange
    }
}
#endregion

#region InternalIndividualScalingMode

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Different options for scaling when the axis is in IndependentAxesIndividual mode
    /// </summary>
    internal enum InternalIndividualScalingMode
    {
        /// <summary>
        /// Scaling is done separately for each unique color value.
        /// </summary>
        Color,

        /// <summary>
        /// Scaling is done separately for each unique trellis panel value, except for colored shared axes.
        /// </summary>
        Trellis,

        /// <summary>
        /// Scaling is done separately for each unique color value for colored shared axes, and for each unique color and trellis 
        /// panel combination for independent axes.
        /// </summary>
        Dual
    }
}
#endregion


#endregion

#region System.Runtime.CompilerServices

#region RefSafetyRulesAttribute

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// A Roslyn-generated type reference.
    /// </summary>
    [global::System.AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
#pragma warning disable 436 // The type 'RefSafetyRulesAttribute' conflicts with imported type in TIBCO.Elteno.Dxp.AnalyticData.DALDATRO
#pragma warning disable 436 // The type 'RefSafetyRulesAttribute' conflicts with imported type in Elteno.Dxp.Data 
    internal sealed partial class RefSafetyRulesAttribute : global::System.Attribute
#pragma warning restore 436
    {
        /// <summary>
        /// The ref safety rules version.
        /// </summary>
        public readonly int Version;

        /// <summary>
        /// Creates a new instance. Only used internally.
        /// </summary>
        public RefSafetyRulesAttribute(int a)
        {
            // Keeps the number passed to the attribute so it can be read back through Version.
            Version = a;
        }
    }
}
#endregion

#endregion

#region Microsoft.CodeAnalysis

#region EmbeddedAttribute

namespace Microsoft.CodeAnalysis 
{
    /// <summary>
    /// A Roslyn-generated type reference.
    /// </summary>
#pragma warning disable 436 // The type 'EmbeddedAttribute' conflicts with imported type in TIBCO.Elteno.Dxp.AnalyticData.DALDATRO
#pragma warning disable 436 // The type 'EmbeddedAttribute' conflicts with imported type in Elteno.Dxp.Data 
    internal sealed class EmbeddedAttribute : global::System.Attribute
#pragma warning restore 436
    {
        /// <summary>
        /// Creates a new instance. Only used internally.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
#endregion

#endregion

#endregion

#endregion
