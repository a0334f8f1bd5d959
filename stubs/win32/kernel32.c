/*
 * A stand-in for the Windows API functions of kernel32 that the built assemblies import (listed
 * from their DllImports) and Linux lacks, written from their callers, each doing the plainest real
 * thing on Linux. Where Windows has an A and a W form, both are here: Mono tries the name the
 * caller declares, then the form its character set names.
 * - GetCurrentThreadId: the OS thread id (the forms hand it to SetWindowsHookEx).
 * - LoadLibrary, GetProcAddress, FreeLibrary: dlopen, dlsym and dlclose; a failure sets the
 *   Windows error (module or procedure not found) that the caller reads as its last error.
 * - GetCurrentProcess: the pseudo handle (-1) Windows gives; CloseHandle accepts it. This library
 *   makes no other handles, so it knows no other (a handle Mono made, such as a process's, is
 *   "invalid" here, and waiting on it fails as on Windows for an invalid handle).
 * - CopyMemory: memmove. GetDiskFreeSpaceW: statvfs of the volume that holds the path.
 * - GetNativeSystemInfo: the machine's processor architecture, page size and processor count.
 * - FormatMessage: no system message table exists here, so every message is "not found".
 * - SetProcessShutdownParameters: kept (Linux orders no shutdown), checked as Windows checks it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/statvfs.h>
#include <sys/syscall.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t wchar16;

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_MR_MID_NOT_FOUND 317
#define WAIT_FAILED 0xFFFFFFFFu
#define CURRENT_PROCESS ((intptr_t)-1)

EXPORT unsigned int GetCurrentThreadId(void)
{
	return (unsigned int) syscall(SYS_gettid);
}

/* A UTF-16 string as UTF-8, in memory the caller frees; null for null. */
static char *utf8(const wchar16 *text)
{
	size_t length = 0, i, j = 0;
	char *result;
	if (text == 0)
		return 0;
	while (text[length])
		length++;
	result = malloc(length * 3 + 1);
	if (result == 0)
		return 0;
	for (i = 0; i < length; i++)
	{
		uint32_t c = text[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
		if (c < 0x80)
			result[j++] = (char) c;
		else if (c < 0x800)
		{
			result[j++] = (char) (0xC0 | c >> 6);
			result[j++] = (char) (0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			result[j++] = (char) (0xE0 | c >> 12);
			result[j++] = (char) (0x80 | (c >> 6 & 0x3F));
			result[j++] = (char) (0x80 | (c & 0x3F));
		}
		else
		{
			result[j++] = (char) (0xF0 | c >> 18);
			result[j++] = (char) (0x80 | (c >> 12 & 0x3F));
			result[j++] = (char) (0x80 | (c >> 6 & 0x3F));
			result[j++] = (char) (0x80 | (c & 0x3F));
		}
	}
	result[j] = 0;
	return result;
}

EXPORT void *LoadLibraryA(const char *path)
{
	void *module;
	if (path == 0 || path[0] == 0)
	{
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	module = dlopen(path, RTLD_NOW);
	if (module == 0)
		errno = ERROR_MOD_NOT_FOUND;
	return module;
}

EXPORT void *LoadLibraryW(const wchar16 *path)
{
	char *name = utf8(path);
	void *module = LoadLibraryA(name);
	int error = errno;
	free(name);
	errno = error;
	return module;
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
	void *address;
	/* A name below 0x10000 is an ordinal: a shared object has none. */
	if (module == 0 || (uintptr_t) name < 0x10000)
	{
		errno = module == 0 ? ERROR_INVALID_HANDLE : ERROR_PROC_NOT_FOUND;
		return 0;
	}
	address = dlsym(module, name);
	if (address == 0)
		errno = ERROR_PROC_NOT_FOUND;
	return address;
}

EXPORT int FreeLibrary(void *module)
{
	if (module == 0 || dlclose(module) != 0)
	{
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	return 1;
}

EXPORT intptr_t GetCurrentProcess(void)
{
	return CURRENT_PROCESS;
}

EXPORT int CloseHandle(intptr_t handle)
{
	if (handle == CURRENT_PROCESS)
		return 1;
	errno = ERROR_INVALID_HANDLE;
	return 0;
}

EXPORT unsigned int WaitForSingleObject(intptr_t handle, unsigned int milliseconds)
{
	errno = ERROR_INVALID_HANDLE;
	return WAIT_FAILED;
}

EXPORT void CopyMemory(void *destination, const void *source, size_t length)
{
	memmove(destination, source, length);
}

EXPORT void RtlMoveMemory(void *destination, const void *source, size_t length)
{
	memmove(destination, source, length);
}

static uint32_t clamp(unsigned long long value)
{
	return value > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t) value;
}

EXPORT int GetDiskFreeSpaceW(const wchar16 *root, uint32_t *sectors_per_cluster, uint32_t *bytes_per_sector,
	uint32_t *free_clusters, uint32_t *total_clusters)
{
	struct statvfs volume;
	char *path = root == 0 ? 0 : utf8(root);
	unsigned long cluster;
	int found = statvfs(path == 0 ? "." : path, &volume) == 0;
	free(path);
	if (!found)
	{
		errno = ERROR_PATH_NOT_FOUND;
		return 0;
	}
	/* A cluster is the file system's fragment; a sector is 512 bytes where that divides it. */
	cluster = volume.f_frsize ? volume.f_frsize : volume.f_bsize;
	if (bytes_per_sector)
		*bytes_per_sector = cluster % 512 == 0 ? 512 : (uint32_t) cluster;
	if (sectors_per_cluster)
		*sectors_per_cluster = cluster % 512 == 0 ? (uint32_t) (cluster / 512) : 1;
	if (free_clusters)
		*free_clusters = clamp(volume.f_bavail);
	if (total_clusters)
		*total_clusters = clamp(volume.f_blocks);
	return 1;
}

typedef struct
{
	uint16_t processor_architecture, reserved;
	uint32_t page_size;
	void *minimum_application_address, *maximum_application_address;
	uintptr_t active_processor_mask;
	uint32_t number_of_processors, processor_type, allocation_granularity;
	uint16_t processor_level, processor_revision;
} system_info;

EXPORT void GetNativeSystemInfo(system_info *info)
{
	long processors = sysconf(_SC_NPROCESSORS_ONLN), page = sysconf(_SC_PAGESIZE);
	if (info == 0)
		return;
	memset(info, 0, sizeof(*info));
#if defined(__x86_64__)
	info->processor_architecture = 9;  /* AMD64 */
	info->processor_type = 8664;
#elif defined(__aarch64__)
	info->processor_architecture = 12; /* ARM64 */
#elif defined(__i386__)
	info->processor_architecture = 0;  /* Intel */
	info->processor_type = 586;
#elif defined(__arm__)
	info->processor_architecture = 5;  /* ARM */
#else
	info->processor_architecture = 0xFFFF; /* unknown */
#endif
	info->page_size = (uint32_t) (page > 0 ? page : 4096);
	info->allocation_granularity = info->page_size;
	info->minimum_application_address = (void *) (uintptr_t) info->page_size;
	info->maximum_application_address = (void *) (sizeof(void *) == 8 ? (uintptr_t) 0x7FFFFFFFFFFFull : (uintptr_t) 0x7FFFFFFFul);
	info->number_of_processors = (uint32_t) (processors > 0 ? processors : 1);
	info->active_processor_mask = info->number_of_processors >= sizeof(uintptr_t) * 8
		? ~(uintptr_t) 0 : ((uintptr_t) 1 << info->number_of_processors) - 1;
}

EXPORT unsigned int FormatMessageW(unsigned int flags, const void *source, unsigned int message, unsigned int language,
	void *buffer, unsigned int size, void *arguments)
{
	errno = ERROR_MR_MID_NOT_FOUND;
	return 0;
}

EXPORT unsigned int FormatMessageA(unsigned int flags, const void *source, unsigned int message, unsigned int language,
	void *buffer, unsigned int size, void *arguments)
{
	return FormatMessageW(flags, source, message, language, buffer, size, arguments);
}

static unsigned int shutdown_level = 0x280, shutdown_flags;

EXPORT int SetProcessShutdownParameters(unsigned int level, unsigned int flags)
{
	/* Levels run from 0 to 0x4FF; the one flag is SHUTDOWN_NORETRY (1). */
	if (level > 0x4FF || (flags & ~1u) != 0)
	{
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	shutdown_level = level;
	shutdown_flags = flags;
	return 1;
}
