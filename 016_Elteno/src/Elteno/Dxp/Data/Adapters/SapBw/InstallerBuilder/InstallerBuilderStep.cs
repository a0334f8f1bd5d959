/*
 * Base class for wizard pages. Each step is a user control linked to its neighbours in a doubly
 * linked chain, and it reaches the hosting window only through its two events.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using System;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

	internal class InstallerBuilderStep : UserControl
	{
		private InstallerBuilderStep back;
		private InstallerBuilderStep next;

		protected InstallerBuilderStep(InstallerBuilderModel model)
		{
			this.Model = model;
		}

		private InstallerBuilderStep()
			: base()
		{
			// Not used
		}

		internal event EventHandler<EnableWindowButtons> ChangeEnabledButtons;
		internal event EventHandler PerformNext;

		internal InstallerBuilderStep Back
		{
			get
			{
				return this.back;
			}
		}

		internal InstallerBuilderStep Next
		{
			get
			{
				return this.next;
			}

			// Setting Next also sets the target's back link, so wiring the steps forward in order
			// builds both directions.
			set
			{
				this.next = value;
				value.back = this;
			}
		}

		internal virtual string Button2Text
		{
			get
			{
				return Resources.Next;
			}
		}

		protected InstallerBuilderModel Model
		{
			get;
		}

		/// <summary>
		/// Subclasses must override both EnterStep and LeaveStep because the base versions throw.
		/// </summary>
		internal virtual void EnterStep()
		{
			throw new NotImplementedException("You must _always_ override EnterStep()");
		}

		/// <summary>
		/// When moving forward, returning false keeps the window on this step. When backing, the
		/// window ignores the result.
		/// </summary>
		internal virtual bool LeaveStep(bool isBacking)
		{
			throw new NotImplementedException("You must _always_ override LeaveStep(bool)");
		}

		internal virtual void Cancel()
		{
		}

		protected void RaiseChangeEnabledButtons(EnableWindowButtons argument)
		{
			if (this.ChangeEnabledButtons != null)
			{
				this.ChangeEnabledButtons(this, argument);
			}
		}

		/// <summary>
		/// A step raises this to advance as if the user had pressed the second button, including
		/// its LeaveStep check.
		/// </summary>
		protected void RaisePerformNext()
		{
			if (this.PerformNext != null)
			{
				this.PerformNext(this, EventArgs.Empty);
			}
		}
	}
}
