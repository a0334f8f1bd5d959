/*
 * Holds what one coloring computation produced: a cross-table scheme result, a flag for data still
 * streaming in, cached categorical unique values and an optional hierarchy color count. Static
 * helpers resolve a document node to its Coloring and from there to its categorical or continuous
 * rule.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.ColorBy;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

    internal class ColoringComputerResult
    {
        internal CrossTableMasterDetailsControl.ColorSchemeResult ColoringsResult { get; set; }

        internal bool IsAwaitingStreamingData { get; set; }

        internal CachedUniqueValuesColoring CategoricalUniqueValues { get; set; }

        internal int? CategoricalHierarchyColorCount { get; set; }

        /// <summary>
        /// A Coloring node is returned as is, and a ColorAxis yields its Coloring. Null or any
        /// other node type gives null.
        /// </summary>
        internal static Coloring GetColoring(DocumentNode node)
        {
            if (node == null)
            {
                return null;
            }

            Coloring coloring = node as Coloring;
            if (coloring != null)
            {
                return coloring;
            }

            ColorAxis colorAxis = node as ColorAxis;
            if (colorAxis != null)
            {
                return colorAxis.Coloring;
            }

            return null;
        }

        /// <summary>
        /// A node with no resolvable coloring gives null without asking any coloring for a rule;
        /// GetContinuousColorRule below does the same.
        /// </summary>
        internal static CategoricalColorRule GetCategoricalColorRule(DocumentNode node)
        {
            Coloring coloring = GetColoring(node);
            return coloring == null ? null : coloring.GetCategoricalColorRule();
        }

        internal static ContinuousColorRule GetContinuousColorRule(DocumentNode node)
        {
            Coloring coloring = GetColoring(node);
            return coloring == null ? null : coloring.GetContinuousColorRule();
        }
    }
}
