using System;
using System.Windows.Forms;

using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Forms.Framework.TaskBarList;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// Base class for forms used when information is shown instantly when the application has some idle time 
	/// from showing a delayed anlaysis.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class DelayedForm : Form
	{
		private IMessageFilter messageFilter;
		private MainForm ownerMainForm;
		private TaskBarStatus taskBarStatus;
		private DateTime showFormFadeInStartTime;
		private Timer showFormTimer;
		private bool keepHidden;

		/// <summary>
		/// Creates a new instance of the <see cref="DelayedForm"/> class.
		/// </summary>
		protected DelayedForm()
		{
			if (!DesignMode)
			{
				// The filter is added at construction and removed once the form has become visible
				// or StopTimer is called.
				AddMessageFilter();
				showFormTimer = new Timer();
				// Polls every 10 ms for the moment the delay has passed.
				showFormTimer.Interval = 10;
				showFormTimer.Tick += ShowFormTimerTick;
			}
		}

		/// <summary>
		/// Gets the owner <see cref="MainForm"/>. Can be null.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal MainForm OwnerMainForm
		{
			get { return ownerMainForm; }
		}

		internal void ShowDelayed(MainForm ownerForm)
		{
			if (!DesignMode)
			{
				ownerMainForm = ownerForm;
				// ownerForm must not be null, because its AnalysisApplication is read here.
				var progressService = ownerMainForm.AnalysisApplication.RequireService<ProgressService>();
				// For example, a delay of 500 ms means the form turns visible on the first tick
				// after now + 500 ms.
				showFormFadeInStartTime = DateTime.Now.AddMilliseconds(progressService.ProgressDialogDelayMillis);
				showFormTimer.Start();
				// The form is fully transparent until the timer reveals it. ShowDialog blocks
				// until the form is closed.
				Opacity = 0.0d;
				ShowDialog(ownerForm);
			}
		}

		/// <summary>
		/// Sets the task bar progress to indicate that we are completely done with the task. This method can for example be called if some error occurs.
		/// </summary>
		public void SetCompleted()
		{
			if (ownerMainForm != null)
			{
				if (taskBarStatus != null)
				{
					taskBarStatus.Dispose();
				}
				// Any previous status is disposed first, so only one taskbar status is held at a
				// time.
				taskBarStatus = new TaskBarStatus(ownerMainForm.TaskBarList, TaskBarStatusEnum.FullGreen);
			}
		}

		/// <summary>
		/// Sets if the control should be kept hidden.
		/// </summary>
		/// <param name="keepHidden">True if the control should be hidden.</param>
		public void KeepHidden(bool keepHidden)
		{
			this.keepHidden = keepHidden;
			// Hiding applies at once, and it also stops the timer tick from making the form
			// opaque.
			Opacity = keepHidden ? 0d : 1d;
			if (!keepHidden)
			{
				// A status is only created if none exists, so a status set earlier, such as by
				// SetCompleted, is kept.
				if (ownerMainForm != null && taskBarStatus == null)
				{
					if (taskBarStatus != null)
					{
						taskBarStatus.Dispose();
					}
					taskBarStatus = new TaskBarStatus(ownerMainForm.TaskBarList, TaskBarStatusEnum.IndeterminateGreen);
				}
			}
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (showFormTimer != null)
				{
					showFormTimer.Dispose();
					showFormTimer = null;
				}
				if (taskBarStatus != null)
				{
					taskBarStatus.Dispose();
					taskBarStatus = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Stops the timer.
		/// </summary>
		protected void StopTimer()
		{
			if (!DesignMode)
			{
				showFormTimer.Stop();
				RemoveMessageFilter();
			}
		}
		
		private void AddMessageFilter()
		{
			if (!DesignMode)
			{
				messageFilter = new Forms.Framework.ApplicationModel.InteractionBlockingMessageFilter(c => (!(c is Form)) || ((Form)c).OwnedForms.Length == 0, this);
				System.Windows.Forms.Application.AddMessageFilter(messageFilter);
			}
		}

		private void RemoveMessageFilter()
		{
			if (!DesignMode && messageFilter != null)
			{
				System.Windows.Forms.Application.RemoveMessageFilter(messageFilter);
				messageFilter = null;
			}
		}

		private void ShowFormTimerTick(object sender, EventArgs eventArgs)
		{
			if (!DesignMode)
			{
				var elapsedTime = DateTime.Now.Subtract(showFormFadeInStartTime);
				// Before the start time the form stays invisible.
				if (elapsedTime.TotalMilliseconds <= 0)
				{
					Opacity = 0.0d;
				}
				else
				{
					if (!keepHidden)
					{
						Opacity = 1.0d;
						if (ownerMainForm != null)
						{
							if (taskBarStatus != null)
							{
								taskBarStatus.Dispose();
								taskBarStatus = null;
							}
							taskBarStatus = new TaskBarStatus(ownerMainForm.TaskBarList, TaskBarStatusEnum.IndeterminateGreen);
						}
					}
					// The timer stops after the first tick past the delay, even while the form is
					// kept hidden. A later KeepHidden(false) then shows it.
					showFormTimer.Stop();
					if (!Focused)
					{
						Focus();
					}
					// Input filtering ends once the delay is over.
					RemoveMessageFilter();
				}
			}
		}
	}
}
