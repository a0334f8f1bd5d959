/*
 * Defines the row axis of a data view input, a categorical axis named "Rows" that supports no
 * hierarchies and no row number. It shares the input columns' unsupported-feature check and
 * resolves its data table through the ancestor DataViewInput.
 */
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[System.Serializable]
	[PersistenceVersion(56, 0)]
	[Elteno.Dxp.Framework.Persistence.PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class DataViewInputRowAxis : CategoricalAxisBase
	{
		internal DataViewInputRowAxis()
			: base("Rows")
		{
		}

		private DataViewInputRowAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal override string ErrorMessage => GetErrorMessage();

		/// <summary>
		/// Unlike the input columns, there is no aggregation or data-type check; only validity and
		/// unsupported features are tested.
		/// </summary>
		private string GetErrorMessage()
		{
			var expressionParseAndTypeCheck = PlotExpressionTypeChecked;
			if (!expressionParseAndTypeCheck.IsValid)
			{
				return expressionParseAndTypeCheck.ErrorDisplayMessage ?? Data.Properties.Resources.Expression_ExpressionIsNotValid;
			}

			if (DataViewInputColumn.ExpressionUsesUnsupportedFeatures(PlotExpression, out var error))
			{
				return error;
			}

			return null;
		}

		internal override (DocumentNode, PropertyName) GetDataTableReferenceProperty()
		{
			return (Context.GetAncestor<DataViewInput>(), DataViewInput.PropertyNames.DataTableReference);
		}

		internal override bool SupportsHierarchies => false;

		internal override bool SupportsRowNumber => false;

		/// <summary>
		/// No fields of its own are added, so only base state is written.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
