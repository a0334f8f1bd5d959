namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Occurs on all value changes.
	/// </summary>
	/// <param name="sender">The sender object.</param>
	/// <param name="args">The event arguments.</param>
	internal delegate void ValidatePropertyValueEventHandler(
		object sender,
		ValidatePropertyValueEventArgs args);
}
