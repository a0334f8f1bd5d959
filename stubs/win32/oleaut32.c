/*
 * A stand-in for the Windows API functions of oleaut32 (COM automation) that the forms' COM calls
 * reach and Mono on Linux lacks, written from their callers: only those functions, each doing the
 * plainest real thing. Mono's own COM interop (mscorlib's Marshal.ThrowExceptionForHR, after it
 * creates the main window's TaskbarList object) asks for the thread's error information; nothing
 * here sets any, so there is none (S_FALSE and no object), as on Windows when no call left one.
 */
#include <stdint.h>

#define S_FALSE 1
#define E_INVALIDARG ((int32_t)0x80070057)

__attribute__((visibility("default")))
int32_t GetErrorInfo(uint32_t reserved, void **error_info)
{
	if (error_info == 0)
		return E_INVALIDARG;
	*error_info = 0;
	return S_FALSE;
}
