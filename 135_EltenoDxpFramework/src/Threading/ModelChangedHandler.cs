/*
 * A parameterless callback with no result, raised when a model changes.
 */
namespace Elteno.Dxp.Framework.Threading {
	
	internal delegate void ModelChangedHandler();
}
