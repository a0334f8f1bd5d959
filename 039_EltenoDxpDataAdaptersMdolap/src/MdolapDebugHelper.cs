/*
 * Formats diagnostic output for MDX work. Property collections are dumped at trace level as
 * indexed name/value lines under an indented title. Sub-cube input and output expressions are
 * translated to MDX text for debug logging. An expression deeper than the environment's depth
 * limit is not translated; a fixed message is logged in its place.
 */
using System.Collections;
using System.Globalization;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	internal static class MdolapDebugHelper
	{
		/// <summary>
		/// The indents of the traced property collections, one a kind of cube entity: the cube at 1,
		/// measures and named sets at 2, hierarchies at 3, levels at 4.
		/// </summary>
		internal static class TraceLevel
		{
			public const int Measure = 2;

			public const int Hierarchy = 3;
		}

		/// <summary>
		/// Items are bound dynamically, so each must expose Name, Value and Type at run time or the
		/// loop throws. The indent is a count of spaces put before the title and every line, and
		/// the index is right-aligned in two characters.
		/// </summary>
		public static void TracePropertyCollection(ILog logger, int indent, string title, IEnumerable properties)
		{
			string prefix = new string(' ', indent);
			StringBuilder sb = new StringBuilder(prefix + "Property collection for " + title);
			int i = 0;
			foreach (dynamic item in properties)
			{
				sb.AppendLine().Append(string.Format(CultureInfo.InvariantCulture, "{0}{1,2} \"{2}\" = \"{3}\" ({4})", prefix, i++, item.Name, item.Value, item.Type));
			}

			logger.Trace(sb.ToString());
		}

		/// <summary>
		/// Same layout as the dynamic overload, but iterates key/value pairs and prints no type.
		/// </summary>
		public static void TracePropertyCollection(ILog logger, int indent, string title, PropertyContainer properties)
		{
			string prefix = new string(' ', indent);
			StringBuilder sb = new StringBuilder(prefix + "Property collection for " + title);
			int i = 0;
			foreach (var pair in properties)
			{
				sb.AppendLine().Append(string.Format(CultureInfo.InvariantCulture, "{0}{1,2} \"{2}\" = \"{3}\"", prefix, i++, pair.Key, pair.Value));
			}

			logger.Trace(sb.ToString());
		}

		/// <summary>
		/// The depth check runs before Translate, so an expression beyond the limit is not handed
		/// to the expression builder.
		/// </summary>
		internal static void DebugSubCubeInputQuery(ILog logger, Expression expression, MdxTranslationEnvironment environment)
		{
			string expressionAsString;
			if (MdxExpressionComplexityCalculator.IsWithinDepthLimit(expression, environment.ExpressionTreeDepthLimit))
			{
				expressionAsString = environment.CreateExpressionBuilder().Translate(expression);
			}
			else
			{
				expressionAsString = "Query is too complex to be logged";
			}

			logger.Debug(string.Format(CultureInfo.InvariantCulture, "ADOMD: Sub-cube input query: {0}", expressionAsString));
		}

		internal static void DebugSubCubeOutputQuery(ILog logger, MdxTranslationEnvironment environment, Expression queryAxisExpression)
		{
			string datasetAsString;
			// A null axis expression is logged as a failed generation instead of being translated.
			if (queryAxisExpression == null)
			{
				datasetAsString = "Sub-cube generation failed";
			}
			else if (MdxExpressionComplexityCalculator.IsWithinDepthLimit(queryAxisExpression, environment.ExpressionTreeDepthLimit))
			{
				datasetAsString = environment.CreateExpressionBuilder().Translate(queryAxisExpression);
			}
			else
			{
				datasetAsString = "Query is too complex to be logged";
			}

			logger.Debug(string.Format(CultureInfo.InvariantCulture, "MDOLAP: Sub-cube output query: {0}", datasetAsString));
		}
	}
}
