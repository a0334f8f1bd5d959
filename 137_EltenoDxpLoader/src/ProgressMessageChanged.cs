/*
 * Defines the handler signature for progress messages: a sender object plus a
 * ProgressMessageChangedEventArgs argument.
 */
namespace Elteno.Dxp.Loader
{
	internal delegate void ProgressMessageChanged(object sender, ProgressMessageChangedEventArgs ev);
}
