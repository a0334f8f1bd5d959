using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	/// <summary>
	/// Base implementation of a UI step displayed in a installer builder window.
	/// </summary>
	/// <remarks>
	///KISS: We are not using a base class to implement three-three buttons approach, like:
	/// <code>
	/// previous | next | cancel
	/// </code>
	/// </remarks>
	class InstallerBuilderStep : UserControl
	{
		/// <summary>
		/// Only set through the Next setter of the preceding step, so the first step keeps a null
		/// Back.
		/// </summary>
		private InstallerBuilderStep back;

		private InstallerBuilderStep next;

		/// <summary>
		/// Creates a new step in the installer builder process.
		/// </summary>
		/// <param name="model">The model to use for the steps.</param>
		protected InstallerBuilderStep(InstallerBuilderModel model)
		{
			Model = model;
		}

		/// <summary>
		/// Creates a new step in the installer builder process.
		/// </summary>
		private InstallerBuilderStep()
		{
		}

		internal event EventHandler<EnableWindowButtons> ChangeEnabledButtons;

		internal event EventHandler PerformNext;

		/// <summary>
		/// The previous step. Will be null for the first step.
		/// </summary>
		internal InstallerBuilderStep Back
		{
			get { return back; }
		}

		/// <summary>
		/// The next step. Will be null for the last step.
		/// </summary>
		internal InstallerBuilderStep Next
		{
			get { return next; }
			set
			{
				// Setting Next also links the new step's Back to this one. The value must not be
				// null, because its back field is written.
				next = value;
				value.back = this;
			}
		}

		/// <summary>
		/// The text on button 2.
		/// </summary>
		/// <remarks>
		/// KISS: We are not using a base class to implement three-three buttons approach, like:
		/// <code>
		/// previous | next | cancel
		/// </code>
		/// </remarks>
		internal virtual string Button2Text
		{
			get { return Properties.Resources.Next; }
		}

		/// <summary>
		/// The model that is shared between all the steps.
		/// </summary>
		protected InstallerBuilderModel Model { get; private set; }

		/// <summary>
		/// Call this when entering a new step.
		/// </summary>
		internal virtual void EnterStep()
		{
			// The window calls EnterStep on every step it shows, so each step must override it to
			// set its fields and raise the button states.
			throw new NotImplementedException("You must _always_ override EnterStep()");
		}

		/// <summary>
		/// Call this when leaving this step.
		/// </summary>
		/// <returns><c>False</c> if you shouldn't leave the step yet.</returns>
		internal virtual bool LeaveStep()
		{
			// Returning false keeps the window on this step when moving forward. Moving back
			// ignores the result.
			throw new NotImplementedException("You must _always_ override LeaveStep()");
		}

		/// <summary>
		/// Call this when cancelling the installer builder.
		/// </summary>
		internal virtual void Cancel()
		{
		}

		/// <summary>
		/// Raises the event <see cref="ChangeEnabledButtons"/>.
		/// </summary>
		/// <param name="argument">The arguments for the event</param>
		protected void RaiseChangeEnabledButtons(EnableWindowButtons argument)
		{
			// The window subscribes once per step in InitializeStep; a step not added to a window
			// has no handler.
			if (ChangeEnabledButtons != null)
			{
				ChangeEnabledButtons.Invoke(this, argument);
			}
		}

		/// <summary>
		/// Lets a step advance itself exactly as if button 2 were clicked, including its LeaveStep
		/// check.
		/// </summary>
		protected void RaisePerformNext()
		{
			if (PerformNext != null)
			{
				PerformNext.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
