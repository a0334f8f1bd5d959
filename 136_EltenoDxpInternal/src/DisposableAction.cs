using System;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Generic class to provide an adapter from an <see cref="Action"/> to
	/// <see cref="IDisposable"/>, i.e. you can call the <see cref="Dispose"/>-method
	/// to execute the action.
	/// </summary>
	internal sealed class DisposableAction : IDisposable
	{
		private Action disposeAction;

		/// <summary>
		/// Create a new instance of the DisposableAdapter.
		/// </summary>
		/// <param name="disposeAction">The action to execute when the <see cref="Dispose"/>-method is called.</param>
		internal DisposableAction(Action disposeAction)
		{
			// Validated before storing so Dispose never has to check for a missing action on first
			// use.
			Robustness.ValidateArgumentNotNull("disposeAction", disposeAction);
			
			this.disposeAction = disposeAction;
		}

		/// <summary>
		/// Create a new instance of the DisposableAdapter. This method will call <c>createAction</c>
		/// to create some state, and handle the lifetime of that state for you. It will also call <c>disposeAction</c>
		/// when the state is no lonegr needed.
		/// </summary>
		/// <remarks>
		/// This is useful to create some temporary state in a using-scope, or if you need to do just one thing,
		/// i.e. setting a specific datascoped-setting when creating the state.</remarks>
		/// <param name="createAction">The create action is called directly in this constructor.</param>
		/// <param name="disposeAction">The dispose action is called when <see cref="Dispose"/> is executed.</param>
		internal DisposableAction(Action createAction, Action disposeAction)
		{
			Robustness.ValidateArgumentNotNull("createAction", createAction);
			Robustness.ValidateArgumentNotNull("disposeAction", disposeAction);

			// createAction runs before the field is set; if it throws, no instance exists and
			// disposeAction is never called.
			createAction();
			this.disposeAction = disposeAction;
		}

		/// <summary>
		/// Call the action so that it is only called once.
		/// </summary>
		public void Dispose()
		{
			// Cleared after running, so repeated Dispose calls run the action once; if it throws,
			// the field stays set and a later Dispose runs it again.
			if (disposeAction != null)
			{
				disposeAction();

				disposeAction = null;
			}
		}
	}
}
