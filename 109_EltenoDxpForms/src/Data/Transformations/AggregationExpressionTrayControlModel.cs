using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations {
  /// <summary>
  /// A model for use in the PivotResultTrayControl.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal sealed class AggregationExpressionTrayControlModel : ExpressionTrayControlModel {
    private readonly PivotAggregationSettings pivotAggregationSettings;
    private readonly RecentlyUsedPivotNamingExpressionsSettings recentlyUsedPivotNamingExpressionsSettings;

    public AggregationExpressionTrayControlModel(IDataTable table, IEnumerable<ColumnExpressionParsed> expressions, System.IServiceProvider serviceProvider, ModelOptions options)
			: base(table, expressions, serviceProvider, options) {
			// The preferences are read once here; later changes to the settings objects are only
			// seen if the same instances are updated.
			var prefManager = ServiceProvider.GetService<PreferenceManager>();
			pivotAggregationSettings = prefManager.GetPreference<PivotAggregationSettings>();
			recentlyUsedPivotNamingExpressionsSettings = prefManager.GetPreference<RecentlyUsedPivotNamingExpressionsSettings>();
		}

		/// <summary>
		/// Returns <c>true</c>.
		/// </summary>
		internal override System.Predicate<IDataColumn> ColumnIncludePredicate {
			get {
				// Every column is offered in the tray, since any type has at least the count
				// fallback.
				return delegate(IDataColumn column) {return true;};
			}
		}

		/// <summary>
		/// Gets the menu string for this information model. Returns Aggregation.
		/// </summary>
		internal override string MethodMenuString {
			get { return Properties.Resources.AxisSelectorMenuAggregation; }
		}

		/// <summary>
		/// Returns <c>false</c>.
		/// </summary>
		internal override bool ShowCustomExpressionDialogOnRightClick {
			get { return false; }
		}

		/// <summary>
		/// Custom expression is not supported in the pivot name dialog.
		/// </summary>
		internal override ExpressionBase CreateExpressionBaseForCustomExpressionUI() {
			throw new System.NotSupportedException();
		}

		internal override ColumnExpressionParsed GetColumnExpressionParsed(string expression, int index) {
			return AutoApplyMethod(expression, index);
		}

		/// <summary>
		/// The same registry lookup decides validity in AutoApplyMethod, so the menu and the
		/// auto-applied method agree on what fits the column's type.
		/// </summary>
		internal override IEnumerable<IPublicMethod> GetMethods(string expression) {
			DataType dt = DataTable[expression].Properties.DataType;
			return DataTable.MethodRegistry.FindAggregationMethods(dt);
		}

		internal override IEnumerable<string> GetStandardMethods() {
			return pivotAggregationSettings.StandardMethods;
		}

		/// <summary>
		/// Numeric types are checked first, so a numeric type uses the numeric default; only
		/// DataType.String uses the string default, and every other type uses the third setting.
		/// </summary>
		internal override string GetSuggestedAggregationMethod(DataType dt) {
			string suggestedAggregation;
			if (dt.IsNumeric)
				suggestedAggregation = recentlyUsedPivotNamingExpressionsSettings.DefaultAggregationForNumericTypes.Trim();
			else if (dt == DataType.String)
				suggestedAggregation = recentlyUsedPivotNamingExpressionsSettings.DefaultAggregationForStrings.Trim();
			else
				suggestedAggregation = recentlyUsedPivotNamingExpressionsSettings.DefaultAggregationForOtherTypes.Trim();

			return suggestedAggregation;
		}

		private ColumnExpressionParsed AutoApplyMethod(string expression, int index) {
			ColumnExpressionParsed columnNameExpression = ExpressionParser.BuildColumnNameExpression(expression);
			
			string methodName = null;
			// Only the first method name of the existing expression at this index is kept; an
			// index past the end of Expressions means a new slot, so no method is carried over.
			if (index < Expressions.Count) {
				foreach (string name in Expressions[index].MethodNames) {
					methodName = name;
					break;
				}
			}

			// When auto-apply is off, the bare column-name expression is returned and any method
			// the slot had is dropped.
			if (AutoApplyMethods) {
				string columnName = columnNameExpression.FirstColumnName;
				DataType dt = DataTable[columnName].Properties.DataType;

				// If column changed to another datatype and the method can't be applied to it, remove it.
				if ((methodName != null) &&
						(!DataTable.MethodRegistry.FindAggregationMethods(dt).Any(m => { return m.Name == methodName; })))
					methodName = null;

				// If no method applied, use column as aggregation.
				if (methodName == null) {
					// The preference values are trimmed, so surrounding whitespace in the stored
					// setting does not cause a name mismatch.
					methodName = GetSuggestedAggregationMethod(dt);
					// Some data types might not have the preferred aggregation (like a boolean column and sum).
					// In that case, default to the count aggregation.
					if (!DataTable.MethodRegistry.FindAggregationMethods(dt).Any(m => { return m.Name == methodName; }))
						methodName = "Count";
				}

				// The rebuilt expression always carries a method here, because methodName is
				// non-null by this point.
				columnNameExpression = ExpressionParser.BuildColumnExpression(methodName, columnName);
			}
			return columnNameExpression;
		}
	}
}
