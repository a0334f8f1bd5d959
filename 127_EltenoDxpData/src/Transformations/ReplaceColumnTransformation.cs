/*
 * Replaces one source column by wrapping an expression transformation whose replacement list is
 * kept to a single entry. The public properties read that first entry, and each setter rebuilds
 * the entry through SetReplacedColumn, passing the other three current values unchanged. When no
 * entry exists, the getters return null or an empty string and ShouldPrompt asks for a prompt.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Transformations {

	/// <summary>
	/// Replaces a single column in the source table.
	/// </summary>
	[Serializable]
	[PersistenceVersion(3, 0)]
	[ApiVersion("7.10.0")]
	public sealed class ReplaceColumnTransformation : ExpressionTransformationWrapper {

		/// <summary>
		/// Delegates with a null formatter, so the entry is created without one.
		/// </summary>
		[ApiVersion("7.10.0")]
		public ReplaceColumnTransformation(DataColumnSignature columnToReplace, string resultColumnName, string expression) : this(columnToReplace, resultColumnName, expression, null) {

		}

		[ApiVersion("7.10.0")]
		public ReplaceColumnTransformation(DataColumnSignature columnToReplace, string resultColumnName, string expression, Data.Formatters.IDataFormatter formatter) {
			SetReplacedColumn(columnToReplace, resultColumnName, expression, formatter);
		}

		/// <summary>
		/// Leaves the replacement list empty, so ShouldPrompt is true and the getters return null
		/// or empty until a setter or SetReplacedColumn fills it.
		/// </summary>
		internal ReplaceColumnTransformation() {

		}

		/// <summary>
		/// Row mapping is whatever the wrapped expression transformation reports for the same
		/// input.
		/// </summary>
		internal override InputRowMapTo GetRowMapping(Elteno.Dxp.Data.AsyncImport.ProgressHandler currentSubTree, Elteno.Dxp.Data.AsyncImport.LoadingView input, Elteno.Dxp.Data.Cxx.CxxSession session, Elteno.Dxp.Data.Computations.GlobalMethodRegistry globalMethodRegistry, Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry propertyRegistry) {
			return ExpressionTransformation.GetRowMapping(currentSubTree, input, session, globalMethodRegistry, propertyRegistry);
		}

		/// <summary>
		/// Clearing first keeps exactly one entry, which every getter reads at index 0. The
		/// replaced column is stored as a one-signature ColumnSelection, and ColumnToReplace reads
		/// it back with First().
		/// </summary>
		internal void SetReplacedColumn(DataColumnSignature columnToReplace, string name, string expression, Data.Formatters.IDataFormatter formatter) {
			ExpressionTransformation.ColumnReplacements.Clear();
			ExpressionTransformation.ColumnReplacements.Add(name, expression, new ColumnSelection(new DataColumnSignature[] { columnToReplace }), formatter);
		}

		internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, Elteno.Dxp.Data.AsyncImport.LoadingView input, Persistence.CxxViewResult inputMeta, out TransformationPromptModel promptRequest) {
			promptRequest = new TransformationPromptModel<ReplaceColumnTransformation>(
			this,
			CreateLoadingView(input, importContext),
			importContext,
			inputMeta);
			return true;
		}

		internal override bool ShouldPrompt {
			get {
				// A prompt is requested only while nothing has been configured.
				return ExpressionTransformation.ColumnReplacements.Count == 0;
			}
		}

		/// <summary>
		/// The column that should be replaced.
		/// </summary>
		/// <remarks>
		/// If the <see cref="DataColumnSignature"/> does not match a column in the source table the
		/// transformation will fail and report an error.
		/// See <see cref="DataColumnSignature.AccuratelyMatches(DataColumn)"/> for details about what it means to match.
		/// </remarks>
		public DataColumnSignature ColumnToReplace {
			[ApiVersion("7.10.0")]
			get {
				if (ExpressionTransformation.ColumnReplacements.Count <= 0) {
					return null;
				}
				return ExpressionTransformation.ColumnReplacements[0].ColumnSelection.DataColumnSignatures.First();
			}
			[ApiVersion("7.10.0")]
			set {
				// Each setter resends the other three current values, so changing one keeps the
				// rest. For example, setting Expression to "[A]*2" keeps the existing column, name
				// and formatter. On an empty list it passes null, empty, empty and null along with
				// the new value.
				SetReplacedColumn(value, ResultColumnName, Expression, Formatter);
			}
		}

		/// <summary>
		/// The name of the result column.
		/// </summary>
		public string ResultColumnName {
			[ApiVersion("7.10.0")]
			get {
				return ExpressionTransformation.ColumnReplacements.Count <= 0 ? String.Empty : ExpressionTransformation.ColumnReplacements[0].ColumnNameExpression;
			}
			[ApiVersion("7.10.0")]
			set {
				SetReplacedColumn(ColumnToReplace, value, Expression, Formatter);
			}
		}

		/// <summary>
		/// The column expression that define the content of the result column.
		/// </summary>
		public string Expression {
			[ApiVersion("7.10.0")]
			get {
				return ExpressionTransformation.ColumnReplacements.Count <= 0 ? String.Empty : ExpressionTransformation.ColumnReplacements[0].Expression;
			}
			[ApiVersion("7.10.0")]
			set {
				SetReplacedColumn(ColumnToReplace, ResultColumnName, value, Formatter);
			}
		}

		public Elteno.Dxp.Data.Formatters.IDataFormatter Formatter {
			[ApiVersion("7.10.0")]
			get {
				if (ExpressionTransformation.ColumnReplacements.Count <= 0) {
					return null;
				}

				return ExpressionTransformation.ColumnReplacements[0].Formatter;
			}
			[ApiVersion("7.10.0")]
			set {
				SetReplacedColumn(ColumnToReplace, ResultColumnName, Expression, value);
			}
		}

		#region History
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder) {
			// The history records the replaced column's name, the new name and the expression, but
			// not the formatter.
			builder.AddDetail(Resources.DataTableHistory_ReplaceColumn_ColumnToReplace, ColumnToReplace.Name);
			builder.AddDetail(Resources.DataTableHistory_NewColumnName, ResultColumnName);
			builder.AddDetail(Resources.DataTableHistory_ColumnExpression, Expression);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Declares no fields of its own, so all restored state comes from the base constructor.
		/// </summary>
		private ReplaceColumnTransformation(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
		#endregion
	}
}
