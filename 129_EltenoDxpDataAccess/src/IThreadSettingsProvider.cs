/*
 * Returns the IThreadSettings belonging to the current thread.
 */
namespace Elteno.Dxp.Data.Access {
	internal interface IThreadSettingsProvider {
		IThreadSettings GetCurrentThreadSettings();
	}
}
