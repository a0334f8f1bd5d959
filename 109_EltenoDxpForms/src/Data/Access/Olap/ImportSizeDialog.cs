/*
 * Estimates how large an import of the chosen hierarchy branch would be under the current cube
 * limitation, and shows the estimate in a one-row grid. The constructor prepares the query inputs:
 * one filter expression per limited node, the set of selected column names, and any named
 * parameter values. When the dialog is shown, Calculate runs on a worker thread. A UI timer
 * appends a slow-query notice after ten seconds unless a result arrives first. Results and errors
 * are marshalled back to the UI thread with Invoke; both inline result paths stop the timer and
 * clear the busy indicator, and closing the dialog cancels the shared token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	[DoNotUseOutsideAssembly]
	internal class ImportSizeDialog : SnapshotableForm
	{
		/// <summary>
		/// Milliseconds, because it is assigned to Timer.Interval: the slow notice appears after 10
		/// seconds.
		/// </summary>
		private const int WaitBeforeSlowWarning = 10000;

		private readonly VirtualJoinViewsModel model;
		/// <summary>
		/// Shared by the worker and the UI thread: OnClosed cancels it, and Calculate checks it
		/// after the loader returns so that a result arriving after close is dropped.
		/// </summary>
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		private readonly ImmutableDictionary<string, SqlExpression> filters;
		private readonly ImmutableList<string> selectedColumns;
		private readonly IDictionary<string, SqlParameterValue> namedParameters;
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImportSizeDialog));

		private IContainer components;
		private BusyIndicator busyIndicator;
		protected Button closeButton;
		private Label sizeLabel;
		private DataGridView dataGridView;
		private TableLayoutPanel panel;
		private Label messageLabel;
		private Label detailLabel;
		private TableLayoutPanel outerPanel;

		public ImportSizeDialog(VirtualJoinViewsModel model, CubeHierarchyLimiter limiter, MutableHierarchyNode toEstimate)
			: this()
		{
			this.model = model;
			this.filters = GetFilterExpressions(limiter);
			this.selectedColumns = GetSelectedColumns(toEstimate);
			// Single() throws unless the builder has exactly one virtual join view;
			// namedParameters stays null when there are no named values.
			var nv = model.ModellingBuilder.VirtualJoinViewBuilders.Single().NamedParameterValues;
			if (nv.Any())
				namedParameters = new System.Collections.ObjectModel.ReadOnlyDictionary<string, SqlParameterValue>(nv.ToDictionary(kvp => kvp.Name, kvp => kvp.AsSqlParameterValue()));
			// Cleared only by ShowCalculationResult or ShowErrorResult.
			busyIndicator.Busy = true;
			timer.Interval = WaitBeforeSlowWarning;
		}

		internal ImportSizeDialog()
		{
			InitializeComponent();

			dataGridView.SelectionChanged += TableSelectionChanged;

			busyIndicator.InternalInitialize(panel, null, null);
		}

		protected override void OnShown(EventArgs e)
		{
			// The worker is queued before the timer starts, so the ten-second count begins once
			// the calculation is already pending.
			ApplicationThread.ApplicationThreadOfCurrentThread.ExecuteOnWorkerThread("ImportSizeDialog_calculating", Calculate);
			timer.Tick += ShowSlowWarning;
			timer.Enabled = true;
		}

		protected override void OnClosed(EventArgs e)
		{
			CancelWorker();
			base.OnClosed(e);
		}

		/// <summary>
		/// Each node passed to the callback that has no children, or is itself a hierarchy,
		/// contributes its Value; the HashSet collapses duplicates. For example, a child A with
		/// leaves x and y yields {x, y}, or {A, x, y} if A is a hierarchy. The resulting order
		/// follows the HashSet, not the tree.
		/// </summary>
		private static ImmutableList<string> GetSelectedColumns(MutableHierarchyNode toEstimate)
		{
			var selectedColumns = new HashSet<string>();
			foreach (var mutableHierarchyNode in toEstimate.Children)
				HierarchyNodeTraverser.Traverse(mutableHierarchyNode, n =>
				{
					if (n.Children.Count == 0 || n.IsHierarchy)
						selectedColumns.Add(n.Value);
				});
			return new ImmutableList<string>(selectedColumns);
		}

		/// <summary>
		/// The early return covers a dialog that closed before the worker ran. Cancellation is
		/// swallowed and ObjectDisposedException is only logged. Adapter errors go to
		/// HandleAdapterError, and any other exception shows an error dialog that then closes this
		/// one.
		/// </summary>
		private void Calculate()
		{
			if (IsDisposed || !IsHandleCreated)
				return;
			try
			{
				var importSizeInfo = GetImportSizeInfo();
				cancellation.Token.ThrowIfCancellationRequested();
				ShowCalculationResult(importSizeInfo);
			}
			catch (OperationCanceledException ex)
			{
				//It is done by purpose
			}
			catch (ObjectDisposedException ex)
			{
				Log.Debug("ObjectDisposedException occurred. The request to database was either cancelled or not sent.");
			}
			catch (DataAdapterException ex)
			{
				HandleAdapterError(ex, ex.Error);
			}
			catch (Exception ex)
			{
				ShowErrorDialog(new ErrorDialog(ex));
			}
		}

		/// <summary>
		/// The loader, schema and link wrapper are created anew for each call, and the token is
		/// passed on so the query can be abandoned when the dialog closes.
		/// </summary>
		private ImportSizeInfo GetImportSizeInfo()
		{
			var loader = model.DataSource.DataSourceLink.DataAdapter.CreateCubeHierarchyNodeLoader();
			var adapterDataSchema = model.ModellingBuilder.AdapterDataSchema.AsImmutable();
			var dataSourceLink = new DataSourceLinkWrapper(model.ExecutionContext, model.DataSource.DataSourceLink, model.TransientCredentials);
			var importSizeInfo = loader.GetImportSizeInfo(dataSourceLink, adapterDataSchema, selectedColumns, filters,
				namedParameters, cancellation.Token);
			return importSizeInfo;
		}

		/// <summary>
		/// Builds one WHERE expression per limit-model key, all against the adapter schema's only
		/// table; Single() throws if the schema has zero tables or more than one. A later duplicate
		/// key would overwrite an earlier one.
		/// </summary>
		private ImmutableDictionary<string, SqlExpression> GetFilterExpressions(CubeHierarchyLimiter limiter)
		{
			var modellingBuilder = model.ModellingBuilder;
			var adapterDataTableSchema = modellingBuilder.AdapterDataSchema.DataSchema.Tables.Single();
			var limitModelNodes = limiter.LimitModel.Nodes;
			var filterExpressions = new Dictionary<string, SqlExpression>(limitModelNodes.Count);
			foreach (var pair in limitModelNodes)
			{
				var factory = new WhereExpressionFactory(adapterDataTableSchema.AsImmutable(), true);
				filterExpressions[pair.Key] = pair.Value.CreateWhereExpression(factory);
			}
			return new ImmutableDictionary<string, SqlExpression>(filterExpressions);
		}

		private void ShowSlowWarning(object sender, EventArgs e)
		{
			if (IsDisposed || !IsHandleCreated)
				return;
			// Runs on the UI thread; stopping here ensures the notice is appended once, and a
			// timer already stopped by a result adds nothing.
			if (timer.Enabled)
			{
				timer.Stop();
				sizeLabel.Text += Environment.NewLine;
				sizeLabel.Text += Resources.ImportSizeDialog_SlowLabel;
				sizeLabel.Invalidate();
			}
		}

		private void ShowCalculationResult(ImportSizeInfo importSizeInfo)
		{
			if (IsDisposed || !IsHandleCreated)
				return;
			// Reached from the worker thread; Invoke re-enters this method on the UI thread and
			// blocks the worker until it finishes.
			if (InvokeRequired)
			{
				MethodInvoker mi = () => ShowCalculationResult(importSizeInfo);
				Invoke(mi);
				return;
			}

			// Stopped first so the slow notice cannot be appended to the finished result text.
			timer.Stop();

			SuspendLayout();
			sizeLabel.Text = Resources.ImportSizeDialog_Label;
			PopulateTable(importSizeInfo);
			detailLabel.Text = importSizeInfo.DetailedMessage;
			LayoutControls(true);
			closeButton.Text = Resources.MainFormClose;
			ResumeLayout();
			Invalidate();

			busyIndicator.Busy = false;
		}

		/// <summary>
		/// No error object leads to a generic error dialog, and an external error is shown inline
		/// in this dialog. Any other adapter error leads to a dialog that also closes this one.
		/// </summary>
		private void HandleAdapterError(Exception exception, DataAdapterError error)
		{
			if (error == null)
			{
				ShowErrorDialog(new ErrorDialog(exception));
				return;
			}
			else if (error is DataAdapterExternalError)
			{
				ShowErrorResult(error);
				return;
			}
			ShowErrorDialog(new DataAdapterErrorDialog(error, false));
		}

		private void ShowErrorResult(DataAdapterError error)
		{
			if (IsDisposed || !IsHandleCreated)
				return;
			if (InvokeRequired)
			{
				MethodInvoker mi = () => ShowErrorResult(error);
				Invoke(mi);
				return;
			}

			timer.Stop();

			SuspendLayout();
			sizeLabel.Text = Resources.ImportSizeDialog_Error;
			var newLines = Environment.NewLine + Environment.NewLine;
			// Only the first paragraph of the details is shown; for example, "A\r\n\r\nB" yields
			// "A", and empty details leave the label blank.
			string[] errorStrings = error.GetErrorDetails().Split(new[] { newLines }, StringSplitOptions.RemoveEmptyEntries);
			detailLabel.Text = errorStrings.Length > 0 ? errorStrings[0] : string.Empty;
			LayoutControls(false);
			ResumeLayout();
			Invalidate();

			busyIndicator.Busy = false;
		}

		/// <summary>
		/// Rebuilds the panel from scratch, in display order. The size label is always added; the
		/// grid only when it has rows, the detail label only when it has text, and the explanation
		/// only for a successful result.
		/// </summary>
		private void LayoutControls(bool includeExplainMessage)
		{
			panel.Controls.Clear();
			panel.RowStyles.Clear();

			panel.Controls.Add(sizeLabel);

			if (dataGridView.Rows.Count > 0)
			{
				panel.Controls.Add(dataGridView);
				dataGridView.ClearSelection();
			}

			if (!string.IsNullOrEmpty(detailLabel.Text))
			{
				panel.Controls.Add(detailLabel);
			}

			if (includeExplainMessage)
			{
				panel.Controls.Add(messageLabel);
			}
		}

		/// <summary>
		/// Fills a single row with one column per Table entry, taking the header from the key and
		/// the cell from the value. Both are set in the same pass, so column indexes match entry
		/// order; for example, two entries give two columns and two cells in row 0.
		/// </summary>
		private void PopulateTable(ImportSizeInfo importSizeInfo)
		{
			dataGridView.ColumnCount = importSizeInfo.Table.Count;
			dataGridView.Rows.Add();
			int index = 0;
			foreach (var pair in importSizeInfo.Table)
			{
				dataGridView.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
				dataGridView.Columns[index].Name = pair.Key;
				dataGridView.Rows[0].Cells[index].Value = pair.Value;
				index++;
			}
		}

		private void ShowErrorDialog(Form dialog)
		{
			if (IsDisposed || !IsHandleCreated)
				return;
			if (InvokeRequired)
			{
				MethodInvoker mi = () => ShowErrorDialog(dialog);
				Invoke(mi);
				return;
			}

			// The error dialog is disposed after it closes, and this dialog closes with it, so any
			// error ends the estimate.
			using (dialog)
			{
				dialog.ShowDialog(ParentForm);
				Close();
			}
		}

		private void CloseClick(object sender, EventArgs e)
		{
			Close();
		}

		private void CancelWorker()
		{
			try
			{
				// Cancel can throw AggregateException when a registered callback throws; it is
				// logged and not rethrown, so closing continues.
				cancellation.Cancel();
			}
			catch (AggregateException ex)
			{
				if (Log.IsErrorEnabled)
					Log.Error("Error when cancelling calculation of import size.", ex);
			}
		}

		private void TableSelectionChanged(object sender, EventArgs e)
		{
			// Clearing on every change keeps the read-only grid from ever showing a highlighted
			// cell.
			dataGridView.ClearSelection();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
				// The token source and timer are disposed together with the designer container.
				cancellation.Dispose();
				timer.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportSizeDialog));
			this.closeButton = new System.Windows.Forms.Button();
			this.panel = new System.Windows.Forms.TableLayoutPanel();
			this.sizeLabel = new System.Windows.Forms.Label();
			this.messageLabel = new System.Windows.Forms.Label();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.detailLabel = new System.Windows.Forms.Label();
			this.busyIndicator = new Elteno.Dxp.Forms.Components.BusyIndicator(this.components);
			this.outerPanel = new System.Windows.Forms.TableLayoutPanel();
			this.panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.outerPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.CloseClick);
			// 
			// panel
			// 
			resources.ApplyResources(this.panel, "panel");
			this.panel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panel.Controls.Add(this.sizeLabel, 0, 0);
			this.panel.Name = "panel";
			// 
			// sizeLabel
			// 
			resources.ApplyResources(this.sizeLabel, "sizeLabel");
			this.sizeLabel.Name = "sizeLabel";
			// 
			// messageLabel
			// 
			resources.ApplyResources(this.messageLabel, "messageLabel");
			this.messageLabel.Name = "messageLabel";
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.EnableHeadersVisualStyles = false;
			resources.ApplyResources(this.dataGridView, "dataGridView");
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.StandardTab = true;
			// 
			// detailLabel
			// 
			resources.ApplyResources(this.detailLabel, "detailLabel");
			this.detailLabel.Name = "detailLabel";
			// 
			// outerPanel
			// 
			resources.ApplyResources(this.outerPanel, "outerPanel");
			this.outerPanel.Controls.Add(this.panel, 0, 0);
			this.outerPanel.Controls.Add(this.closeButton, 0, 1);
			this.outerPanel.Name = "outerPanel";
			// 
			// ImportSizeDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.outerPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportSizeDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.outerPanel.ResumeLayout(false);
			this.outerPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
