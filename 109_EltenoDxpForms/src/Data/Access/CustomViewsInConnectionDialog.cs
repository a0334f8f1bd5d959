/*
 * Hosts the view built from a virtual join views model inside a modal Windows Forms dialog. The
 * model constructor builds the view, wraps it in a docked control and routes the view's events
 * back to the form: Close sets the dialog result, Preview and Error open child dialogs, and
 * ShowHelp opens the help provider's namespace at the given topic id. The view's application
 * thread gets the form's BeginInvoke so its asynchronous work is posted to the form's message
 * loop.
 */
namespace Elteno.Dxp.Forms.Data.Access
{
	using System.Drawing;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Forms.Framework;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Web.Forms.Data;

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class CustomViewsInConnectionDialog : Form
	{
		/// <summary>
		/// Chains to the parameterless constructor first, so InitializeComponent has created
		/// helpProvider before the ShowHelp handler reads it.
		/// </summary>
		public CustomViewsInConnectionDialog(VirtualJoinViewsModel model) : this()
		{
			var view = new CustomViewsInConnectionWebView(model);
			var viewControl = new ViewsInConnectionControl(view);
			viewControl.Dock = DockStyle.Fill;
			this.Text = view.Title;

			view.Close += (sender, e) =>
			{
				// Any result other than Ok or Cancel maps to None, which leaves the modal form
				// open.
				var result = e.Value == WebViewResult.Ok ? DialogResult.OK : e.Value == WebViewResult.Cancel ? DialogResult.Cancel : DialogResult.None;
				// Setting DialogResult closes the modal form; it goes through InvokeIfRequired in
				// case the event is raised on another thread.
				this.InvokeIfRequired(() => this.DialogResult = result);
			};

			view.Preview += (sender, e) =>
			{
				using (var dialog = new PreviewDialog(e.Value, model.ExecutionContext.ServiceProvider))
				{
					dialog.ShowDialog(this);
				}
			};

			view.Error += (sender, e) =>
			{
				ErrorDialogBase.ShowErrorDialog(this, e.Value.Title, e.Value.Message, e.Value.Details);
			};

			view.ShowHelp += (sender, e) =>
			{
				Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, e.Value);
			};

			// BeginInvoke needs the form's window handle to exist when the invoker is called.
			view.ApplicationThread.SetAsyncInvoker(invocation => this.BeginInvoke(invocation));

			this.Controls.Add(viewControl);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomViewsInConnectionDialog));
			this.SuspendLayout();
			// 
			// CustomViewsInConnectionDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomViewsInConnectionDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.helpProvider = new DxpHelpProvider();
			resources.ApplyResources(this.helpProvider, "helpProvider");
		}

		public CustomViewsInConnectionDialog()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private DxpHelpProvider helpProvider;
	}
}
