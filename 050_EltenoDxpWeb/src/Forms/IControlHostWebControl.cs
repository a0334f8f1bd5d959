namespace Elteno.Dxp.Web.Forms
{
	/// <summary>
	/// Marks a web control that hosts a native control (a custom visual or a panel control host)
	/// rather than rendering web content itself. The view registry creates such controls by this
	/// type, and layout code tells them apart from ordinary web controls by it.
	/// </summary>
	internal interface IControlHostWebControl
	{
	}
}
