/*
 * Provides the Essbase MDX translation environment. The constructor passes the metadata, escaped
 * measures dimension name and expression depth limit unchanged to the base class.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase
{
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
    using Elteno.Dxp.Data.Adapters.Essbase.Mdx;

    internal class EssbaseMdxTranslationEnvironment : MdxTranslationEnvironment
    {
        internal EssbaseMdxTranslationEnvironment(EssbaseMetadata metadata, string escapedMeasuresDimensionName, long expressionTreeDepthLimit)
            : base(metadata, escapedMeasuresDimensionName, expressionTreeDepthLimit)
        {
        }

        /// <summary>
        /// Create specialized mdx expression builder for Essbase
        /// </summary>
        public override MdxExpressionBuilder CreateExpressionBuilder()
        {
            // Each call returns a new Essbase-specific builder, so callers never share builder
            // state.
            return new EssbaseMdxExpressionBuilder();
        }
    }
}
