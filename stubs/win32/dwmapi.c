/*
 * A stand-in for the Windows API functions of dwmapi (the Desktop Window Manager) that the forms'
 * main window (109 MainForm) calls and Mono on Linux lacks, written from its callers: only those
 * functions, each doing the plainest real thing. No desktop window manager composes the windows
 * here, so composition is reported off; a window attribute (the main window turns off its open
 * and close animations, which do not exist here) is accepted.
 */
#define S_OK 0
#define E_INVALIDARG ((int)0x80070057)

__attribute__((visibility("default")))
int DwmIsCompositionEnabled(int *enabled)
{
	if (enabled == 0)
		return E_INVALIDARG;
	*enabled = 0;
	return S_OK;
}

__attribute__((visibility("default")))
int DwmSetWindowAttribute(void *window, int attribute, const void *value, int size)
{
	if (window == 0 || value == 0)
		return E_INVALIDARG;
	return S_OK;
}
