/*
 * Binds an editable expression to a visualization, a data table and a document node. It reports
 * what the expression may contain (categorical, continuous or binary data, aggregation, aliases,
 * multiple tables, pre-processor syntax) and exposes the expression in parsed and type-checked
 * form. Sub-expressions are set, removed or given an aggregation method by index, and setting can
 * be done with or without heuristics. Problems surface through ErrorMessage and through the
 * type-checked result.
 */
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
	internal interface IExpressionAdapter
	{
		bool AllowCategorical
		{
			get;
		}

		bool AllowContinuous
		{
			get;
		}

		bool AllowsPreProcessorSyntax
		{
			get;
		}

		bool HasColor
		{
			get;
		}

		IDataPropertyRegistry DataPropertyRegistry
		{
			get;
		}

		DataTable DataTable
		{
			get;
		}

		string ErrorMessage
		{
			get;
		}

		string Expression
		{
			get;
			set;
		}
		PlotExpressionParsed InternalExpressions
		{
			get;
		}

		bool IsAggregationEnabled
		{
			get;
		}

		bool IsParameterized
		{
			get;
		}

		string EmptyText
		{
			get;
		}

		LicensedMethodRegistry LicensedMethodRegistry
		{
			get;
		}

		Trigger ModificationTrigger
		{
			get;
		}

		DocumentNode Node
		{
			get;
		}

		bool ProhibitEditing
		{
			get;
		}

		IEnumerable<DataTable> SecondaryDataTables
		{
			get;
		}

		bool SupportsMultipleTables
		{
			get;
		}

		bool SupportsBinary
		{
			get;
		}
        
		bool ShowAddButton
		{
			get;
		}

		bool AllowMultiple
		{
			get;
		}
       
		bool SupportsPostAggregation
        {
            get;
        }

        bool SupportsRemove
        {
            get;
        }
        
		bool SupportsAlias
		{
			get;
		}

		QualifiedTypeCheckContext TypeCheckContext
		{
			get;
		}

		/// <summary>
		/// By its type, this carries either a type-checked plot expression or an
		/// ExpressionException, so callers check which one is present before using it.
		/// </summary>
		ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked
		{
			get;
		}

		Visuals.Visualization Visualization
		{
			get;
		}

		bool IsInner
		{
			get;
		}

		IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table);
		void Validate(PlotExpressionParsed expression);
		/// <summary>
		/// useShortName defaults to false, so callers get the name that is not shortened unless
		/// they pass true.
		/// </summary>
		string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName = false);
		bool SupportsDataType(DataType dataType);
		string GetAxisName();
		Color GetColor(int index);
		T GetService<T>() where T : class;
		void RemoveExpression(int index);
		void SetAggregationMethod(int index, string aggregationMethodName);
		void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index);
		void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index);
		void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex, int lastIndex);
		void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions);

	}

}
