using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Class representing the translation environment.
    /// </summary>
    internal class SapBwMdxTranslationEnvironment : MdxTranslationEnvironment
    {
        /// <summary>
        /// Constant for the Measures Dimension.
        /// </summary>
        private const string MeasuresDimensionNameConstant = "[Measures]";

        /// <summary>
        /// Fixes the measures dimension name as "[Measures]" for SAP BW; the depth limit is passed
        /// through unchanged.
        /// </summary>
        internal SapBwMdxTranslationEnvironment(SapBwMetadata metadata, long expressionTreeDepthLimit)
            										:base(metadata, MeasuresDimensionNameConstant, expressionTreeDepthLimit) { }

        /// <summary>
        /// Creates a new expressionbuilder that can build MDX for this type of environment.
        /// </summary>
        /// <returns>The expression builder.</returns>
        public override MdxExpressionBuilder CreateExpressionBuilder()
        {
            // Each call returns a new builder, so no builder state is shared between translations.
            return new Mdx.SapBwMdxExpressionBuilder();
        }
    }
}
