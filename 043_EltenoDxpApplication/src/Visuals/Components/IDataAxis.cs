/*
 * Contract for a data axis that is also a document node context. Its parsed expression can be set,
 * and its type-checked form holds either a checked expression or an expression exception. Besides
 * names, modes, configuration, error texts and evaluation mode, it gives categorical and
 * continuous views, a numeric row mapper, a column and annotation expressions keyed by name.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Visuals;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal interface IDataAxis : INodeContext
	{
		string Name { get; }
		string DisplayName { get; }
		PlotExpressionParsed PlotExpressionParsed { get; set; }
		ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> PlotExpressionTypeChecked { get; }
		AxisMode AxisMode { get; }
		bool IsInner { get; }
		bool ForceIncludeAsMeasure { get; }
		string ForcedMeasureName { get; }
		ICategoricalAxis Categorical { get; }
		IContinuousAxis Continuous { get; }
		AxisConfiguration Configuration { get; }
		string ErrorMessage { get; }
		INumericRowMapper RowMapper { get; }
		IDataColumn Column { get; }
		string ConfigurationError { get; }
		string AnnotatesAxis { get; }
		Dictionary<string, AxisExpressionParsed> AnnotationExpressions { get; }
		AxisEvaluationMode EvaluationMode { get; set; }
		void EnsureInvariants();
	}
}
