/*
 * A stand-in for the Windows API functions of user32 that the forms (109 Elteno.Dxp.Forms) call
 * and Mono on Linux lacks, written from their callers: only those functions, each doing the
 * plainest real thing. Window hooks (the forms hook their thread's window procedure returns):
 * Mono's Windows Forms sends no Windows messages through a hook chain, so a hook is registered
 * (it gets a handle of its own, nonzero) and never called; unhooking a handle that was given out
 * succeeds; CallNextHookEx finds no next hook and answers 0, as Windows does at a chain's end.
 * FlashWindowEx (the main window's taskbar status): there is no taskbar button to flash, so
 * nothing changes, and it answers 0 (the caption was not drawn as active before the call).
 * The Windows clipboard (the forms' paste actions ask it what it holds): Mono's Windows Forms keeps
 * its own clipboard, which these functions do not see, so this one holds no data in any format;
 * it is opened by one caller at a time and closed again, and registered format names get ids
 * from 0xC000 up, the same id for the same name (compared without case, as Windows does).
 */
#include <stdint.h>
#include <pthread.h>
#include <string.h>

typedef uint16_t wchar16;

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

__attribute__((visibility("default")))
int FlashWindowEx(const void *flash_info)
{
	return 0;
}

static pthread_mutex_t clipboard_lock = PTHREAD_MUTEX_INITIALIZER;
static int clipboard_open;
#define FIRST_REGISTERED_FORMAT 0xC000
#define MAX_REGISTERED_FORMATS 1024
#define MAX_FORMAT_NAME 256
static wchar16 format_names[MAX_REGISTERED_FORMATS][MAX_FORMAT_NAME];
static unsigned int format_count;

__attribute__((visibility("default")))
int OpenClipboard(intptr_t window)
{
	int opened;
	pthread_mutex_lock(&clipboard_lock);
	opened = !clipboard_open;
	clipboard_open = 1;
	pthread_mutex_unlock(&clipboard_lock);
	return opened;
}

__attribute__((visibility("default")))
int CloseClipboard(void)
{
	int closed;
	pthread_mutex_lock(&clipboard_lock);
	closed = clipboard_open;
	clipboard_open = 0;
	pthread_mutex_unlock(&clipboard_lock);
	return closed;
}

__attribute__((visibility("default")))
unsigned int EnumClipboardFormats(unsigned int format)
{
	return 0;
}

__attribute__((visibility("default")))
int IsClipboardFormatAvailable(unsigned int format)
{
	return 0;
}

static wchar16 fold(wchar16 c)
{
	return c >= 'a' && c <= 'z' ? c - 'a' + 'A' : c;
}

static int same_name(const wchar16 *x, const wchar16 *y)
{
	for (; *x && fold(*x) == fold(*y); x++, y++)
		;
	return fold(*x) == fold(*y);
}

__attribute__((visibility("default")))
unsigned int RegisterClipboardFormat(const wchar16 *name)
{
	unsigned int i, id = 0, length;
	if (name == 0 || name[0] == 0)
		return 0;
	for (length = 0; name[length]; length++)
		;
	if (length >= MAX_FORMAT_NAME)
		return 0;
	pthread_mutex_lock(&clipboard_lock);
	for (i = 0; i < format_count && !id; i++)
		if (same_name(format_names[i], name))
			id = FIRST_REGISTERED_FORMAT + i;
	if (!id && format_count < MAX_REGISTERED_FORMATS)
	{
		memcpy(format_names[format_count], name, (length + 1) * sizeof(wchar16));
		id = FIRST_REGISTERED_FORMAT + format_count++;
	}
	pthread_mutex_unlock(&clipboard_lock);
	return id;
}

__attribute__((visibility("default")))
int GetClipboardFormatName(unsigned int format, wchar16 *buffer, int size)
{
	int length = 0;
	if (buffer == 0 || size <= 0)
		return 0;
	pthread_mutex_lock(&clipboard_lock);
	if (format >= FIRST_REGISTERED_FORMAT && format - FIRST_REGISTERED_FORMAT < format_count)
	{
		const wchar16 *name = format_names[format - FIRST_REGISTERED_FORMAT];
		for (; name[length] && length < size - 1; length++)
			buffer[length] = name[length];
	}
	pthread_mutex_unlock(&clipboard_lock);
	buffer[length] = 0;
	return length;
}
