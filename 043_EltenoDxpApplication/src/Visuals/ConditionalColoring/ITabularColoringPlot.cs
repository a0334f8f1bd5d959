using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <summary>
    /// This interface is implemented on tabular visualizations supports "Color By Other" functionality (Heat Map and Parallel Lines).
    /// </summary>
    internal interface ITabularColoringPlot
    {
        /// <summary>
        /// Gets whether the plot should support color by other coloring.
        /// </summary>
        bool SupportColorByOther { get; }

        /// <summary>
        /// Gets the <see cref="DataType"/> for the passed <see cref="CategoryKey"/>, looking up all available context properties.
        /// </summary>
        /// <param name="category">The category to lookup.</param>
        /// <param name="type">The type if it was found, otherwise undetermained.</param>
        /// <returns>True if found, otherwise false.</returns>
        bool TryGetTypeForCategory(CategoryKey category, out ColorRuleType type);

        /// <summary>
        /// Data type of the expression for the category, while TryGetTypeForCategory yields a
        /// ColorRuleType instead.
        /// </summary>
        DataType GetExpressionDataType(ICategoryKey category);
    }
}
