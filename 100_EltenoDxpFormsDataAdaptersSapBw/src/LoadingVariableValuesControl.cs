/*
 * A WinForms control that shows a busy indicator and a cancel link while a BackgroundWorker
 * fetches a variable's members through VariableMembersContainer.RetrieveVariableMembers. It then
 * reports success, cancellation or failure through one of three events. LoadValuesAsynchronously
 * creates the cancellation source, so Quit and the cancel link require a load to have started.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw;
using Elteno.Dxp.Framework.ApplicationModel;


namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	internal class LoadingVariableValuesControl : UserControl, ILoadVariableValuesState
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LoadingVariableValuesControl));

		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// A new source and token are created per load; the worker thread reads the token captured
		/// here.
		/// </summary>
		private CancellationToken cancellationToken;
		private IContainer components;


		public LoadingVariableValuesControl()
		{
			InitializeComponent();
		}


		public event EventHandler LoadingStarted;

		public event EventHandler<System.Collections.Generic.IList<MemberInfo>> LoadingCompleted;

		public event EventHandler LoadingCanceled;

        public event EventHandler<Exception> LoadingFailed;


		public void HideState()
		{
			Visible = false;
		}

		public void ShowState()
		{
			Visible = true;
			asynchronousTaskStatusIndicator.IsBusy = true;
		}

		public void Change(System.Drawing.Size size)
		{
			Size = size;
		}

		public void Quit()
		{
			cancellationTokenSource.Cancel();
		}


		public void LoadValuesAsynchronously(SapBwVariableMetadata variable, IDataSourceLinkExecutionContext dataSourceLink)
		{
			LoadingStarted?.Invoke(this, EventArgs.Empty);

			cancellationTokenSource = new CancellationTokenSource();
			cancellationToken = cancellationTokenSource.Token;

			// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if a previous load
			// is still running.
			backgroundWorker.RunWorkerAsync(new LoadVariableValuesParameters(variable, dataSourceLink));
		}


		private void OnCancelLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			cancellationTokenSource.Cancel();
		}


		/// <summary>
		/// Runs on a worker thread. Anything thrown here reaches the completed handler as e.Error.
		/// </summary>
		private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			var parameters = (LoadVariableValuesParameters)e.Argument;

			DataAdapterMethodError error = VariableMembersContainer.RetrieveVariableMembers(
				parameters.DataSourceLink,
				parameters.Variable,
				true,
				null,
				cancellationToken,
				out System.Collections.Generic.IList<MemberInfo> variableMembers);

			e.Result = variableMembers;

			// Rethrowing the method error sends it down the LoadingFailed path instead of
			// LoadingCompleted.
			if (error != null)
				throw new System.InvalidOperationException(error.GetDetailedError());
		}


		/// <summary>
		/// Raised on the thread that started the worker. e.Result is read only when there is no
		/// error.
		/// </summary>
		private void OnBackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			asynchronousTaskStatusIndicator.IsBusy = false;

			if (e.Error == null)
			{
				LoadingCompleted?.Invoke(this, (System.Collections.Generic.IList<MemberInfo>)e.Result);
			}
			else if (e.Error is ProgressCanceledException || e.Error is OperationCanceledException)
			{
				if (Logger.IsDebugEnabled)
					Logger.Debug("Background task was cancelled.", e.Error);

				LoadingCanceled?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("Background task failed", e.Error);

				LoadingFailed?.Invoke(this, e.Error);
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
				cancellationTokenSource.Dispose();
			}
			
			base.Dispose(disposing);
		}


		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadingVariableValuesControl));
            this.panel = new System.Windows.Forms.Panel();
            this.cancelLinkLabel = new System.Windows.Forms.LinkLabel();
            this.label = new System.Windows.Forms.Label();
            this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Controls.Add(this.cancelLinkLabel);
            this.panel.Controls.Add(this.label);
            this.panel.Controls.Add(this.asynchronousTaskStatusIndicator);
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            // 
            // cancelLinkLabel
            // 
            resources.ApplyResources(this.cancelLinkLabel, "cancelLinkLabel");
            this.cancelLinkLabel.Name = "cancelLinkLabel";
            this.cancelLinkLabel.TabStop = true;
            this.cancelLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnCancelLinkLabelLinkClicked);
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.Name = "label";
            // 
            // asynchronousTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.IsBusy = true;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerDoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnBackgroundWorkerRunWorkerCompleted);
            // 
            // LoadingVariableValuesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "LoadingVariableValuesControl";
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion


		Panel panel;
		LinkLabel cancelLinkLabel;
		Label label;
		Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		BackgroundWorker backgroundWorker;
	}
}
