namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Gets the current context object of a tool (the application, the document, the active page
	/// or the active visualization), which may be null.
	/// </summary>
	internal delegate object GetToolContextCallback();
}
