using System;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Form for previewing a table, supporting iterating through multiple tables.
	/// View is provided by <see cref="Import.TabbedReaderPreview"/>.
	/// This dialog contains only an OK button.
	/// </summary>
	internal class PreviewDialog : Form
	{
		private System.ComponentModel.IContainer components;

		private Import.TabbedReaderPreview tabbedReaderPreview1;

		private Button CloseButton;

		private Panel panel1;

		private Components.BusyIndicator BusyIndicator;

		private CancellationTokenSource tokenSource = new CancellationTokenSource();

        private DisposableCollection toDispose = new DisposableCollection();

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public PreviewDialog() : base()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Creates a new instance of this class and initializes it with the supplied data.
        /// </summary>
        /// <param name="previewReader">Data to preview</param>
        /// <param name="serviceProvider">A specific <see cref="System.IServiceProvider"/> to use when showing a "Help" button</param>
        public PreviewDialog(PreviewCalculator previewReader, IServiceProvider serviceProvider) : this(previewReader, serviceProvider, 100, 100, false, false, null) { }

		/// <param name="singleTabModeText">The text to show in the 'Truncated preview'-tab in single-tab-mode.</param>
		public PreviewDialog(PreviewCalculator previewReader, IServiceProvider serviceProvider, string singleTabModeText) : this(previewReader, serviceProvider, 100, 100, false, false, singleTabModeText) { }

		/// <summary>
		/// Creates a new instance of this class and initializes it with the supplied data.
		/// </summary>
		/// <param name="previewReader">Data to preview</param>
		/// <param name="serviceProvider">A specific <see cref="System.IServiceProvider"/> to use when showing a "Help" button</param>
		/// <param name="maxRows">The maximum number of rows to iterate in each table</param>
		/// <param name="columnWidth">The width of the columns to display when showing <see cref="System.Data.IDataReader"/> data.</param>
		/// <param name="disableDataTypeHeader">Disables the datatype row in the <see cref="System.Data.IDataReader"/> grid.</param>
		/// <param name="headerAlignmentAlwaysNear">Controls whether column headers are right aligned for some data types.</param>
		/// <param name="singleTabModeText">Overrides the header 'Preview'.</param>
		public PreviewDialog(PreviewCalculator previewReader, IServiceProvider serviceProvider, ulong maxRows, int columnWidth, bool disableDataTypeHeader, bool headerAlignmentAlwaysNear, string singleTabModeText) : this()
		{
			tabbedReaderPreview1.SetServiceProvider(serviceProvider);
			tabbedReaderPreview1.MaxRows = maxRows;
			tabbedReaderPreview1.ColumnWidth = columnWidth;
			tabbedReaderPreview1.DisableDataTypeHeader = disableDataTypeHeader;
			tabbedReaderPreview1.HeaderAlignmentAlwaysNear = headerAlignmentAlwaysNear;

			if (singleTabModeText != null)
			{
				tabbedReaderPreview1.SetSingleTabMode(singleTabModeText);
			}

			// The busy indicator covers the preview grid until the background load finishes.
			BusyIndicator.InternalInitialize(tabbedReaderPreview1, null, null);
			BusyIndicator.Busy = true;

			// Captured on the constructing thread so the background task runs under the same
			// application thread settings.
			var threadSettings = Elteno.Dxp.Framework.ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;
			// The task is created unstarted and started only after the whole lambda exists, so the
			// constructor returns before any rows are read.
			var task = new System.Threading.Tasks.Task(() =>
			{
				threadSettings.Impersonate(() =>
				{
					DisposableCollection disposable = new DisposableCollection();
					Either<Elteno.Dxp.Data.Persistence.CxxViewResult, Elteno.Dxp.Data.Access.Adapters.DataAdapterError> result = null;
					try
					{
						using (previewReader)
						{
							// Passing the token lets Dispose stop the calculation; a cancellation
							// leaves result null, which the UI callback treats as nothing to show.
							result = previewReader.Calculate(disposable, tabbedReaderPreview1.MaxRows, tokenSource.Token);
						}
					}
					catch (OperationCanceledException) { }
					catch (Elteno.Dxp.Framework.ApplicationModel.CanceledException) { }

					// A handle that was never created or a form already disposed means no one can
					// receive the result, so the rows are released here; Invoke would fail without
					// a handle.
					if (!IsHandleCreated || IsDisposed)
					{
						disposable.Dispose();
						tokenSource.Dispose();
						tokenSource = null;
						return;
					}

					try
					{
						Invoke(new MethodInvoker(() =>
						{
							BusyIndicator.Busy = false;
							// Null when the dialog already released the source through another
							// path; checking keeps it from being disposed twice.
							if (tokenSource != null)
							{
								tokenSource.Dispose();
								tokenSource = null;
							}
							// Ownership of the loaded rows moves to the form, which disposes them
							// with itself; clearing the local keeps the finally block from
							// disposing data the grid now shows.
							toDispose.Add(disposable);
							disposable = null;

							if (result == null)
							{
								return;
							}

							if (result.IsLeft)
							{
								var previewData = result.Left;
								tabbedReaderPreview1.SetData(previewData);
							}
							else
							{
								using (Access.DataAdapterErrorDialog dlg = new Access.DataAdapterErrorDialog(result.Right, true))
								{
									dlg.StartPosition = FormStartPosition.CenterParent;
									dlg.ShowDialog(this);
									// A failed load leaves nothing to preview, so the dialog
									// closes once the error has been acknowledged.
									Close();
								}
							}
						}));
					}
					finally
					{
						// Reached when Invoke throws or never ran the callback, so the rows are
						// not leaked.
						if (disposable != null)
						{
							disposable.Dispose();
						}

						if (tokenSource != null)
						{
							tokenSource.Dispose();
							tokenSource = null;
						}
					}
				});
			});

			// The window handle is created before the load starts so the result can always be
			// marshalled back, even when the load finishes before the dialog is shown.
			CreateHandle();
			task.Start();
		}

		/// <summary>
		/// Cleanup.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
			}

			if (toDispose != null)
			{
				toDispose.Dispose();
				toDispose = null;
			}

			// Cancelling rather than disposing leaves the token valid for the still-running task,
			// which disposes the source itself.
			if (tokenSource != null && !tokenSource.IsCancellationRequested)
			{
				tokenSource.Cancel();
			}

			base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewDialog));
			this.CloseButton = new System.Windows.Forms.Button();
			this.tabbedReaderPreview1 = new Import.TabbedReaderPreview();
			this.panel1 = new System.Windows.Forms.Panel();
			this.BusyIndicator = new Components.BusyIndicator(this.components);
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// CloseButton
			// 
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.UseVisualStyleBackColor = true;
			// 
			// tabbedReaderPreview1
			// 
			resources.ApplyResources(this.tabbedReaderPreview1, "tabbedReaderPreview1");
			this.tabbedReaderPreview1.Name = "tabbedReaderPreview1";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.tabbedReaderPreview1);
			this.panel1.Name = "panel1";
			// 
			// PreviewDialog
			// 
			this.AcceptButton = this.CloseButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CloseButton;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.CloseButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataAccessPreviewDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}
    }
}
