/*
 * A stand-in for the Windows API functions of user32 that the forms (109 Elteno.Dxp.Forms) call
 * and Mono on Linux lacks, written from their callers: only those functions, each doing the
 * plainest real thing. Window hooks (the forms hook their thread's window procedure returns):
 * Mono's Windows Forms sends no Windows messages through a hook chain, so a hook is registered
 * (it gets a handle of its own, nonzero) and never called; unhooking a handle that was given out
 * succeeds; CallNextHookEx finds no next hook and answers 0, as Windows does at a chain's end.
 */
#include <stdint.h>

static intptr_t last_hook;

__attribute__((visibility("default")))
intptr_t SetWindowsHookEx(int kind, void *procedure, intptr_t module, unsigned int thread)
{
	return __atomic_add_fetch(&last_hook, 1, __ATOMIC_SEQ_CST);
}

__attribute__((visibility("default")))
unsigned int UnhookWindowsHookEx(intptr_t hook)
{
	return hook > 0 && hook <= __atomic_load_n(&last_hook, __ATOMIC_SEQ_CST);
}

__attribute__((visibility("default")))
intptr_t CallNextHookEx(intptr_t hook, int code, intptr_t wparam, intptr_t lparam)
{
	return 0;
}
