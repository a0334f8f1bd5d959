namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using Elteno.Dxp.Data.Adapters.Mdolap;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
    using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

    /// <summary>
    /// The SSAS specific implementation of <see cref="MdxTranslationEnvironment"/>.
    /// </summary>
    internal class SsasMdxTranslationEnvironment : MdxTranslationEnvironment
    {
        /// <summary>
        /// The name of the measure dimension.
        /// </summary>
        private const string MeasuresDimensionNameConstant = "[Measures]";

        /// <summary>
        /// Initializes a new instance of the <see cref="SsasMdxTranslationEnvironment"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="expressionTreeDepthLimit">Limit for the depth of the expression tree.</param>
        internal SsasMdxTranslationEnvironment(SsasMetadata metadata, long expressionTreeDepthLimit)
            : base(metadata, MeasuresDimensionNameConstant, expressionTreeDepthLimit)
        {
        }

        /// <summary>
        /// Creates the expression builder for use within standard SQL.
        /// </summary>
        /// <returns>The expression builder.</returns>
        public override MdxExpressionBuilder CreateExpressionBuilder()
        {
            // A plain MdxExpressionBuilder is used. The only SSAS-specific setting here is the
            // "[Measures]" dimension name passed to the base constructor.
            return new MdxExpressionBuilder();
        }
    }
}
