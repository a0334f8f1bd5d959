/*
 * A stand-in for the Windows API functions of kernel32 that the forms (109 Elteno.Dxp.Forms) call
 * and Mono on Linux lacks, written from their callers: only those functions, each doing the
 * plainest real thing. GetCurrentThreadId answers the calling thread's id, here the OS thread id
 * (the id Linux gives the thread, unique while it runs), which the forms hand to SetWindowsHookEx
 * to hook their own thread.
 */
#define _GNU_SOURCE
#include <unistd.h>
#include <sys/syscall.h>

__attribute__((visibility("default")))
unsigned int GetCurrentThreadId(void)
{
	return (unsigned int) syscall(SYS_gettid);
}
