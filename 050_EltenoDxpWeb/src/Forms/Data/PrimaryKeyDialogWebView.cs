/*
 * Runs the dialog in which a user picks the primary key columns of a data table, mirroring server
 * state to the client script through show, invalidate, updateFooter and close calls. The
 * constructor picks a starting column limitation from a size heuristic, and UpdateAvailableColumns
 * then fills the embedded column selector for it. Client commands arrive through InvokeModifyImpl,
 * and each state change recomputes the available columns or just the footer. Recommended columns
 * (unique values, no invalid rows) are costly to compute, so they sit behind a lazy value that is
 * rebuilt whenever the exclude-conversions flag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data.PrimaryKeyDialog;

namespace Elteno.Dxp.Web.Forms.Data {

	internal sealed class PrimaryKeyDialogWebView : DialogWebView<DataTable> {
		private readonly SimpleSelectColumnsControlWebView selectColumnsControl;
		private readonly bool openedFromReplaceValueContext;
		private bool excludeColumnsWithColumnConversions;
		private ColumnLimitation columnLimitation;
		private bool hideRecommended;
		/// <summary>
		/// Rebuilt by ReinitializeRecommendedColumns whenever the candidate set changes; a canceled
		/// computation is not cached, so the next read computes again.
		/// </summary>
		private Lazy<List<DataColumn>> recommendedColumns;

		public PrimaryKeyDialogWebView(DataTable sourceTable, bool openedFromReplaceValueContext) : base(sourceTable) {
			this.openedFromReplaceValueContext = openedFromReplaceValueContext;
			// In a replace-value context, columns with conversions start out excluded.
			this.excludeColumnsWithColumnConversions = openedFromReplaceValueContext;
			ReinitializeRecommendedColumns();

			// The table's configured primary key columns are passed in as the selector's starting
			// selection.
			this.selectColumnsControl = AddChild(new SimpleSelectColumnsControlWebView(sourceTable, new DataColumn[0], sourceTable.ConfiguredPrimaryKeyColumns, hideMoveButtons: true, hideAddAllButton: true));
			this.selectColumnsControl.Changed += SelectColumnsControlChanged;

			HashSet<DataColumn> appropriateDataTypeColumns = new HashSet<DataColumn>(PrimaryKeyColumns.FindAppropriateDataTypeColumns(sourceTable, excludeColumnsWithColumnConversions));
			// Picks between the cheaper AppropriateDataTypes list and the costlier Recommended
			// scan. For example, 100 columns and 1,000,000 rows give 100 × (0.001 + 0.05) = 5.1 >
			// 2, so AppropriateDataTypes; 10 columns and 100,000 rows give 10 × 0.006 = 0.06, so
			// Recommended.
			bool hasManyColumns = appropriateDataTypeColumns.Count * (0.001 + 0.5 * sourceTable.RowCount / 10000000.0) > 2;
			this.columnLimitation = hasManyColumns ? ColumnLimitation.AppropriateDataTypes : ColumnLimitation.Recommended;

			// AppropriateDataTypes is the fallback if the recommended scan is canceled during
			// construction.
			UpdateAvailableColumns(ColumnLimitation.AppropriateDataTypes, true);
		}

		/// <summary>
		/// Never enabled while a selected column is missing from the table. Outside a replace-value
		/// context an empty selection is still allowed if the table already has a configured key;
		/// inside one, at least one column must be selected.
		/// </summary>
		private bool IsOkButtonEnabled(DataTable snapshotNode) {
			return !this.selectColumnsControl.SelectedMissingColumns.Any() &&
				((!this.openedFromReplaceValueContext && (snapshotNode.ConfiguredPrimaryKeyColumns.Any() || this.selectColumnsControl.SelectedColumnNames.Any())) ||
				(this.openedFromReplaceValueContext && this.selectColumnsControl.SelectedColumnNames.Any()));
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataTable snapshotNode) {
			scriptBuilder.Append("Elteno.Data.PrimaryKeyDialog.show({0});".Printf(this.GetSettings(snapshotNode).ToJson()));
		}

		private void CloseDialog() {
			this.Update("Elteno.Data.PrimaryKeyDialog.close({0});".Printf(this.GetSettings(Model).ToJson()));
			OnDialogClosed();
		}

		private void InvalidateDialog() {
			this.Update("Elteno.Data.PrimaryKeyDialog.invalidate({0});".Printf(this.GetSettings(Model).ToJson()));
		}

		private void UpdateFooter(bool nonUniqueKeyError) {
			FooterState state = new FooterState(Id, IsOkButtonEnabled(Model), nonUniqueKeyError);
			this.Update("Elteno.Data.PrimaryKeyDialog.updateFooter({0});".Printf(state.ToJson()));
		}

		private void SelectColumnsControlChanged(object sender, EventArgs args) {
			UpdateFooter(false);
		}

		private Settings GetSettings(DataTable snapshotNode) {
			return new Settings(
				Id,
				this.selectColumnsControl.Settings,
				this.openedFromReplaceValueContext,
				this.excludeColumnsWithColumnConversions,
				this.columnLimitation,
				IsOkButtonEnabled(snapshotNode),
				this.hideRecommended
			);
		}

		/// <summary>
		/// Enum.Parse throws for names that are not Command values; the default case covers values
		/// that have no handler.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args) {
			switch ((Command)Enum.Parse(typeof(Command), method)) {
				case Command.Ok: OkButtonClicked(); break;
				// Cancel skips the client close script that CloseDialog sends.
				case Command.Cancel: OnDialogClosed(); break;
				case Command.ExcludeColumnsCheckboxChanged: ExcludeColumnsCheckboxChanged(ExcludeCheckboxArg.FromJson(args).IsChecked); break;
				case Command.LimitationDropdownChanged: ColumnLimitationChanged(LimitationDropdownArg.FromJson(args).Selected); break;
				default: throw new InvalidOperationException();
			}
		}

		private void OkButtonClicked() {
			List<DataColumn> selectedColumns = this.selectColumnsControl.SelectedColumns.ToList();

			// A table that already has a key plus an empty selection is accepted without a
			// uniqueness check; the empty selection is then assigned as the key.
			bool isValidPrimaryKey = Model.ConfiguredPrimaryKeyColumns.Any() && selectedColumns.Count == 0;

			if (!isValidPrimaryKey) {
				ProgressService progressService = Model.Context.GetService<ProgressService>();
				try {
					progressService.ExecuteWithProgress(
						WebControlResources.PrimaryKeyDialog_DialogTitle,
						WebControlResources.PrimaryKeyDialog_ValidatingProgressDescription,
						() => { isValidPrimaryKey = PrimaryKeyColumns.IsValidPrimaryKey(Model, selectedColumns); });
				} catch (CanceledException) {
					// A canceled validation only refreshes the footer, without the non-unique
					// error.
					UpdateFooter(false);
					return;
				}
			}

			if (!isValidPrimaryKey) {
				UpdateFooter(true);
			} else {
				CloseDialog();
				Model.PrimaryKey = selectedColumns;
			}
		}

		private void ExcludeColumnsCheckboxChanged(bool excludeCheckboxChecked) {
			this.excludeColumnsWithColumnConversions = excludeCheckboxChecked;
			// The recommended set depends on this flag, so the cached list must be dropped before
			// columns are recomputed.
			ReinitializeRecommendedColumns();
			UpdateAvailableColumns(ColumnLimitation.AppropriateDataTypes, false);
		}

		private void ColumnLimitationChanged(ColumnLimitation newLimitation) {
			// Kept so the dropdown can go back to it if the recommended scan is canceled.
			ColumnLimitation limitationIfRecommendedIsCanceled = this.columnLimitation;
			this.columnLimitation = newLimitation;
			UpdateAvailableColumns(limitationIfRecommendedIsCanceled, false);
		}

		private void UpdateAvailableColumns(ColumnLimitation limitationIfRecommendedIsCanceled, bool initializing) {
			// At least one of the two limitations must be something other than Recommended, so a
			// canceled scan always falls back to a limitation that needs no scan.
			Robustness.Validate(this.columnLimitation != ColumnLimitation.Recommended || limitationIfRecommendedIsCanceled != ColumnLimitation.Recommended, "Expected other limitation than recommended.");

			bool shouldInvalidateDialog = false;
			List<DataColumn> availableColumns = new List<DataColumn>();

			if (this.columnLimitation == ColumnLimitation.Recommended) {
				if (!TryGetRecommendedColumns(out availableColumns)) {
					// On cancel the limitation is reverted, and the dialog is invalidated so the
					// client dropdown shows the reverted choice.
					this.columnLimitation = limitationIfRecommendedIsCanceled;
					shouldInvalidateDialog = true;
				} else if (initializing && availableColumns.Count == 0) {
					this.columnLimitation = ColumnLimitation.AppropriateDataTypes;
					this.hideRecommended = true;
				}
			}
			if (this.columnLimitation == ColumnLimitation.AppropriateDataTypes) {
				availableColumns = PrimaryKeyColumns.FindAppropriateDataTypeColumns(Model, this.excludeColumnsWithColumnConversions).ToList();
			} else if (this.columnLimitation == ColumnLimitation.All) {
				availableColumns = PrimaryKeyColumns.FindAllPossibleColumns(Model, this.excludeColumnsWithColumnConversions).ToList();
			}

			this.selectColumnsControl.SetAvailableColumns(availableColumns);
			if (shouldInvalidateDialog) {
				InvalidateDialog();
			}
		}

		private List<DataColumn> ComputeRecommendedColumns() {
			var finalColumns = new List<DataColumn>();
			Model.Context.GetService<ProgressService>().ExecuteWithProgress(WebControlResources.PrimaryKeyDialog_DialogTitle, WebControlResources.PrimaryKeyDialog_RecommendedColumnsProgressDescription, () => {
				var candidates = PrimaryKeyColumns.FindAppropriateDataTypeColumns(Model, this.excludeColumnsWithColumnConversions).ToList();
				ProgressService.CurrentProgress.ExecuteSubtask(WebControlResources.PrimaryKeyDialog_RecommendedColumnsProgressDescription, candidates.Count, WebControlResources.PrimaryKeyDialog_ExaminingColumnProgressDescription, () => {
					foreach (DataColumn column in candidates) {
						ProgressService.CurrentProgress.TryReportProgress();
						// A column is recommended only if it has no invalid rows and all its
						// values are unique; progress is reported once per candidate.
						if (column.InternalRowValues.HasNoInvalidRows && column.InternalRowValues.AllValuesAreUnique()) {
							finalColumns.Add(column);
						}
					}
				});
			});
			return finalColumns;
		}

		private bool TryGetRecommendedColumns(out List<DataColumn> recommendedColumns) {
			try {
				recommendedColumns = this.recommendedColumns.Value;
				return true;
			} catch (Exception ex) {
				// Only cancellation is turned into a false result; any other failure is rethrown
				// to the caller.
				if (ExceptionHelper.IsOfType(typeof(CanceledException), ex, true)) {
					recommendedColumns = null;
					return false;
				} else {
					throw;
				}
			}
		}

		private void ReinitializeRecommendedColumns() {
			// PublicationOnly does not cache exceptions, so after a canceled computation the next
			// access runs ComputeRecommendedColumns again.
			this.recommendedColumns = new Lazy<List<DataColumn>>(ComputeRecommendedColumns, LazyThreadSafetyMode.PublicationOnly);
		}

		protected override void OnUpdateRequired(bool isStreaming) {
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Detaches the handler subscribed in the constructor.
				this.selectColumnsControl.Changed -= SelectColumnsControlChanged;
			}
			base.Dispose(disposing);
		}
	}
}
