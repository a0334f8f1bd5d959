using System;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Keeps <see cref="AnalysisView.Visible"/> in step with the main form: the analysis view is
	/// visible while the form is shown and not minimized, so visuals need not render while nobody
	/// can see them. The view is set on the application thread.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class VisibilityManager : IDisposable
	{
		private readonly Form form;
		private readonly AnalysisView analysisView;
		private readonly ApplicationThread applicationThread;
		private bool lastVisible = true;

		public VisibilityManager(Form form, AnalysisView analysisView, ApplicationThread applicationThread)
		{
			this.form = form;
			this.analysisView = analysisView;
			this.applicationThread = applicationThread;
			form.Resize += FormVisibilityChanged;
			form.VisibleChanged += FormVisibilityChanged;
		}

		public void Dispose()
		{
			form.Resize -= FormVisibilityChanged;
			form.VisibleChanged -= FormVisibilityChanged;
		}

		private void FormVisibilityChanged(object sender, EventArgs e)
		{
			bool visible = form.Visible && form.WindowState != FormWindowState.Minimized;
			if (visible == lastVisible)
			{
				return;
			}
			lastVisible = visible;
			applicationThread.InvokeAsynchronously(delegate { analysisView.Visible = visible; });
		}
	}
}
