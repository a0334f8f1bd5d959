namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// The environment for MDX translation.
	/// </summary>
	internal abstract class MdxTranslationEnvironment
	{
		/// <summary>
		/// Names of aggregation methods as plain strings.
		/// </summary>
		public const string DefaultAggregationMethodName = "Default";
		public const string UniqueConcatenateMethodName = "UniqueConcatenate";
		public const string CountMethodName = "Count";

		private readonly MetadataContainer metadata;
		private readonly string escapedMeasuresDimensionName;
		/// <summary>
		/// Limit on expression depth; this class stores it but does not enforce it.
		/// </summary>
		private readonly long expressionTreeDepthLimit;

		/// <summary>
		/// Initializes a new instance of the <see cref="MdxTranslationEnvironment"/> class.
		/// </summary>
		/// <param name="metadata">The metadata.</param>
		/// <param name="escapedMeasuresDimensionName">Name of the escaped measures dimension.</param>
		/// <param name="expressionTreeDepthLimit">The expression tree depth limit.</param>
		protected MdxTranslationEnvironment(MetadataContainer metadata, string escapedMeasuresDimensionName, long expressionTreeDepthLimit)
		{
			this.metadata = metadata;
			this.escapedMeasuresDimensionName = escapedMeasuresDimensionName;
			this.expressionTreeDepthLimit = expressionTreeDepthLimit;
		}

		/// <summary>
		/// References the cube metadata
		/// </summary>
		public MetadataContainer Metadata { get { return metadata; } }

		/// <summary>
		/// Gets the name of the transformed (escaped) measures dimension.
		/// </summary>
		public string EscapedMeasuresDimensionName { get { return escapedMeasuresDimensionName; } }

		/// <summary>
		/// Gets the expression parsing depth limit.
		/// </summary>
		public long ExpressionTreeDepthLimit { get { return expressionTreeDepthLimit; } }

		/// <summary>
		/// Creates the expression builder.
		/// </summary>
		/// <remarks>Factory method.</remarks>
		public abstract MdxExpressionBuilder CreateExpressionBuilder();
	}
}
