namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System.Drawing;

	/// <summary>
	/// One of the states of <see cref="LoadVariableValuesContextControl"/> (initial, loading,
	/// loaded, error): the context shows one at a time and passes it its size.
	/// </summary>
	internal interface ILoadVariableValuesState
	{
		/// <summary>
		/// Hides the state when the context switches to another one.
		/// </summary>
		void HideState();

		/// <summary>
		/// Shows the state when the context switches to it.
		/// </summary>
		void ShowState();

		/// <summary>
		/// Gives the state the size of the context, as hidden states miss its resize events.
		/// </summary>
		void Change(Size size);

		/// <summary>
		/// Stops any work the state runs, when the context quits.
		/// </summary>
		void Quit();
	}
}
