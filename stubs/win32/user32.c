/*
 * A stand-in for the Windows API functions of user32 that the built assemblies import (listed from
 * their DllImports) and Mono on Linux lacks, written from their callers, each doing the plainest
 * real thing. Where Windows has an A and a W form, both are here.
 * Windows: a window handle here is a handle of Mono's Windows Forms (its X11 driver's windows), so
 * the functions that ask about or move windows ask Mono's own forms driver (XplatUI, reached
 * through Mono's embedding API in this process): the foreground (active) window, the focused
 * window, parents and owners, client-to-screen points, position, size and z-order, visibility
 * (AnimateWindow shows or hides at once: there is no animation) and messages sent to a window.
 * Where no forms are loaded there is no window: handles are 0 and calls fail.
 * What Mono's driver does not keep: window lists by z-order (GetWindow) and hit-testing
 * (WindowFromPoint) find no window; a window's long values and scroll positions are kept here per
 * window, unseen by Mono's controls; there is no system menu, no system caret, and no desktop
 * window handle apart from "no window" (0); GUI object counts are 0.
 * MapVirtualKey maps virtual keys to characters as the US keyboard layout does.
 * CalculatePopupWindowPosition places the popup at its anchor as its alignment flags say.
 * Window hooks (the forms hook their thread's window procedure returns):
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
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <pthread.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t wchar16;

static intptr_t last_hook;

EXPORT intptr_t SetWindowsHookEx(int kind, void *procedure, intptr_t module, unsigned int thread)
{
	return __atomic_add_fetch(&last_hook, 1, __ATOMIC_SEQ_CST);
}

EXPORT unsigned int UnhookWindowsHookEx(intptr_t hook)
{
	return hook > 0 && hook <= __atomic_load_n(&last_hook, __ATOMIC_SEQ_CST);
}

EXPORT intptr_t CallNextHookEx(intptr_t hook, int code, intptr_t wparam, intptr_t lparam)
{
	return 0;
}

EXPORT int FlashWindowEx(const void *flash_info)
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

EXPORT int OpenClipboard(intptr_t window)
{
	int opened;
	pthread_mutex_lock(&clipboard_lock);
	opened = !clipboard_open;
	clipboard_open = 1;
	pthread_mutex_unlock(&clipboard_lock);
	return opened;
}

EXPORT int CloseClipboard(void)
{
	int closed;
	pthread_mutex_lock(&clipboard_lock);
	closed = clipboard_open;
	clipboard_open = 0;
	pthread_mutex_unlock(&clipboard_lock);
	return closed;
}

EXPORT unsigned int EnumClipboardFormats(unsigned int format)
{
	return 0;
}

EXPORT int IsClipboardFormatAvailable(unsigned int format)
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

EXPORT unsigned int RegisterClipboardFormat(const wchar16 *name)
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

EXPORT int GetClipboardFormatName(unsigned int format, wchar16 *buffer, int size)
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

/* Mono's forms driver, System.Windows.Forms.XplatUI, through the embedding API Mono exports. */
typedef void *(*get_image_fn)(const char *name);
typedef void *(*class_from_name_fn)(void *image, const char *space, const char *name);
typedef void *(*method_fn)(void *klass, const char *name, int arguments);
typedef void *(*invoke_fn)(void *method, void *target, void **arguments, void **exception);
typedef void *(*unbox_fn)(void *boxed);

static void *xplatui(void)
{
	static void *klass;
	get_image_fn image_loaded;
	class_from_name_fn class_from_name;
	void *image;
	if (klass)
		return klass;
	image_loaded = (get_image_fn) dlsym(RTLD_DEFAULT, "mono_image_loaded");
	class_from_name = (class_from_name_fn) dlsym(RTLD_DEFAULT, "mono_class_from_name");
	if (image_loaded == 0 || class_from_name == 0 || (image = image_loaded("System.Windows.Forms")) == 0)
		return 0;
	klass = class_from_name(image, "System.Windows.Forms", "XplatUI");
	return klass;
}

/* Calls XplatUI's static method; answers its boxed result, or null when there is no driver or it threw. */
static void *forms_call(const char *name, int count, void **arguments, int *called)
{
	void *klass = xplatui(), *method, *exception = 0, *result;
	method_fn get_method = (method_fn) dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
	invoke_fn invoke = (invoke_fn) dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
	*called = 0;
	if (klass == 0 || get_method == 0 || invoke == 0 || (method = get_method(klass, name, count)) == 0)
		return 0;
	result = invoke(method, 0, arguments, &exception);
	*called = exception == 0;
	return exception == 0 ? result : 0;
}

static intptr_t forms_handle(const char *name, int count, void **arguments)
{
	int called;
	void *boxed = forms_call(name, count, arguments, &called);
	unbox_fn unbox = (unbox_fn) dlsym(RTLD_DEFAULT, "mono_object_unbox");
	return boxed && unbox ? *(intptr_t *) unbox(boxed) : 0;
}

EXPORT intptr_t GetFocus(void)
{
	return forms_handle("GetFocus", 0, 0);
}

EXPORT intptr_t GetAncestor(intptr_t window, unsigned int kind);

/* The active window; where the driver tracks none (no window manager runs), the top-level window
   that holds the keyboard focus, which is what the foreground window is. */
EXPORT intptr_t GetForegroundWindow(void)
{
	intptr_t active = forms_handle("GetActive", 0, 0);
	return active != 0 ? active : GetAncestor(GetFocus(), 2);
}

EXPORT int SetForegroundWindow(intptr_t window)
{
	int called;
	void *arguments[] = { &window };
	if (window == 0)
		return 0;
	forms_call("Activate", 1, arguments, &called);
	return called;
}

static intptr_t parent(intptr_t window, int with_owner)
{
	void *arguments[] = { &window, &with_owner };
	return forms_handle("GetParent", 2, arguments);
}

#define GA_PARENT 1
#define GA_ROOT 2
#define GA_ROOTOWNER 3

EXPORT intptr_t GetAncestor(intptr_t window, unsigned int kind)
{
	intptr_t next;
	if (window == 0)
		return 0;
	if (kind == GA_PARENT)
		return parent(window, 0);
	if (kind != GA_ROOT && kind != GA_ROOTOWNER)
		return 0;
	while ((next = parent(window, kind == GA_ROOTOWNER)) != 0 && next != window)
		window = next;
	return window;
}

EXPORT intptr_t GetWindow(intptr_t window, unsigned int command)
{
	return 0;
}

typedef struct { int32_t x, y; } point;
typedef struct { int32_t left, top, right, bottom; } rect;

EXPORT intptr_t WindowFromPoint(point where)
{
	return 0;
}

EXPORT int ClientToScreen(intptr_t window, point *where)
{
	int called;
	void *arguments[3];
	if (window == 0 || where == 0)
		return 0;
	arguments[0] = &window;
	arguments[1] = &where->x;
	arguments[2] = &where->y;
	forms_call("ClientToScreen", 3, arguments, &called);
	return called;
}

EXPORT intptr_t SendMessageW(intptr_t window, unsigned int message, intptr_t wparam, intptr_t lparam)
{
	void *arguments[] = { &window, &message, &wparam, &lparam };
	return window == 0 ? 0 : forms_handle("SendMessage", 4, arguments);
}

EXPORT intptr_t SendMessageA(intptr_t window, unsigned int message, intptr_t wparam, intptr_t lparam)
{
	return SendMessageW(window, message, wparam, lparam);
}

#define SWP_NOSIZE 0x1
#define SWP_NOMOVE 0x2
#define SWP_NOZORDER 0x4
#define SWP_SHOWWINDOW 0x40
#define SWP_HIDEWINDOW 0x80
#define SWP_NOACTIVATE 0x10

EXPORT int SetWindowPos(intptr_t window, intptr_t after, int x, int y, int width, int height, unsigned int flags)
{
	int called = 1, top, bottom, visible;
	if (window == 0)
		return 0;
	if ((flags & (SWP_NOSIZE | SWP_NOMOVE)) != (SWP_NOSIZE | SWP_NOMOVE))
	{
		/* GetWindowPos(handle, is_toplevel, out x, y, width, height, client width, client height) */
		int toplevel = parent(window, 0) == 0, old_x, old_y, old_width, old_height, client_width, client_height;
		void *query[] = { &window, &toplevel, &old_x, &old_y, &old_width, &old_height, &client_width, &client_height };
		void *arguments[] = { &window, &x, &y, &width, &height };
		forms_call("GetWindowPos", 8, query, &called);
		if (!called)
			return 0;
		if (flags & SWP_NOMOVE)
			x = old_x, y = old_y;
		if (flags & SWP_NOSIZE)
			width = old_width, height = old_height;
		forms_call("SetWindowPos", 5, arguments, &called);
	}
	if (called && !(flags & SWP_NOZORDER))
	{
		/* HWND_TOP (0) and HWND_TOPMOST (-1) raise the window, HWND_BOTTOM (1) lowers it. */
		void *arguments[] = { &window, &after, &top, &bottom };
		top = after == 0 || after == -1;
		bottom = after == 1;
		if (top || bottom || after == -2)
			after = 0;
		forms_call("SetZOrder", 4, arguments, &called);
	}
	if (called && (flags & (SWP_SHOWWINDOW | SWP_HIDEWINDOW)))
	{
		int activate = !(flags & SWP_NOACTIVATE);
		void *arguments[] = { &window, &visible, &activate };
		visible = (flags & SWP_SHOWWINDOW) != 0;
		forms_call("SetVisible", 3, arguments, &called);
	}
	return called;
}

#define AW_HIDE 0x10000
#define AW_ACTIVATE 0x20000

EXPORT int AnimateWindow(intptr_t window, unsigned int time, unsigned int flags)
{
	int called, visible = !(flags & AW_HIDE), activate = (flags & AW_ACTIVATE) != 0;
	void *arguments[] = { &window, &visible, &activate };
	if (window == 0)
		return 0;
	forms_call("SetVisible", 3, arguments, &called);
	return called;
}

#define TPM_CENTERALIGN 0x4
#define TPM_RIGHTALIGN 0x8
#define TPM_VCENTERALIGN 0x10
#define TPM_BOTTOMALIGN 0x20

EXPORT int CalculatePopupWindowPosition(const point *anchor, const point *size, unsigned int flags, const rect *exclude, rect *position)
{
	int x, y;
	if (anchor == 0 || size == 0 || position == 0)
	{
		errno = 87; /* ERROR_INVALID_PARAMETER */
		return 0;
	}
	x = anchor->x - (flags & TPM_RIGHTALIGN ? size->x : flags & TPM_CENTERALIGN ? size->x / 2 : 0);
	y = anchor->y - (flags & TPM_BOTTOMALIGN ? size->y : flags & TPM_VCENTERALIGN ? size->y / 2 : 0);
	position->left = x;
	position->top = y;
	position->right = x + size->x;
	position->bottom = y + size->y;
	return 1;
}

/* Values kept per window: its long values (GetWindowLong) and scroll positions. */
#define MAX_VALUES 1024
static struct { intptr_t window; int kind, index, value; } values[MAX_VALUES];
static unsigned int value_count;
static pthread_mutex_t values_lock = PTHREAD_MUTEX_INITIALIZER;

static int value_of(intptr_t window, int kind, int index, int set, int value)
{
	unsigned int i;
	int old = 0;
	pthread_mutex_lock(&values_lock);
	for (i = 0; i < value_count && !(values[i].window == window && values[i].kind == kind && values[i].index == index); i++)
		;
	if (i < value_count)
		old = values[i].value;
	if (set && (i < value_count || value_count < MAX_VALUES))
	{
		if (i == value_count)
			value_count++;
		values[i].window = window;
		values[i].kind = kind;
		values[i].index = index;
		values[i].value = value;
	}
	pthread_mutex_unlock(&values_lock);
	return old;
}

EXPORT int GetWindowLongW(intptr_t window, int index)
{
	if (window == 0)
	{
		errno = 1400; /* ERROR_INVALID_WINDOW_HANDLE */
		return 0;
	}
	return value_of(window, 0, index, 0, 0);
}

EXPORT int GetWindowLongA(intptr_t window, int index)
{
	return GetWindowLongW(window, index);
}

EXPORT int SetWindowLongW(intptr_t window, int index, int value)
{
	if (window == 0)
	{
		errno = 1400;
		return 0;
	}
	return value_of(window, 0, index, 1, value);
}

EXPORT int SetWindowLongA(intptr_t window, int index, int value)
{
	return SetWindowLongW(window, index, value);
}

EXPORT int GetScrollPos(intptr_t window, int bar)
{
	return window == 0 ? 0 : value_of(window, 1, bar, 0, 0);
}

EXPORT int SetScrollPos(intptr_t window, int bar, int position, int redraw)
{
	return window == 0 ? 0 : value_of(window, 1, bar, 1, position);
}

EXPORT int HideCaret(intptr_t window)
{
	return 0;
}

EXPORT intptr_t GetSystemMenu(intptr_t window, int revert)
{
	return 0;
}

EXPORT int AppendMenuW(intptr_t menu, unsigned int flags, uintptr_t item, const void *text)
{
	errno = 1401; /* ERROR_INVALID_MENU_HANDLE */
	return 0;
}

EXPORT int AppendMenuA(intptr_t menu, unsigned int flags, uintptr_t item, const void *text)
{
	return AppendMenuW(menu, flags, item, text);
}

EXPORT intptr_t GetDesktopWindow(void)
{
	return 0;
}

EXPORT unsigned int GetGuiResources(intptr_t process, unsigned int kind)
{
	return 0;
}

#define MAPVK_VK_TO_CHAR 2

EXPORT unsigned int MapVirtualKeyW(unsigned int code, unsigned int type)
{
	static const char oem[][2] = {
		{ (char) 0xBA, ';' }, { (char) 0xBB, '=' }, { (char) 0xBC, ',' }, { (char) 0xBD, '-' }, { (char) 0xBE, '.' },
		{ (char) 0xBF, '/' }, { (char) 0xC0, '`' }, { (char) 0xDB, '[' }, { (char) 0xDC, '\\' }, { (char) 0xDD, ']' },
		{ (char) 0xDE, '\'' }
	};
	unsigned int i;
	if (type != MAPVK_VK_TO_CHAR)
		return 0;
	if ((code >= '0' && code <= '9') || (code >= 'A' && code <= 'Z') || code == ' ' || code == 8 || code == 9 || code == 13 || code == 27)
		return code;
	if (code >= 0x60 && code <= 0x69)
		return '0' + code - 0x60;
	switch (code)
	{
	case 0x6A: return '*';
	case 0x6B: return '+';
	case 0x6D: return '-';
	case 0x6E: return '.';
	case 0x6F: return '/';
	}
	for (i = 0; i < sizeof(oem) / sizeof(oem[0]); i++)
		if ((unsigned char) oem[i][0] == code)
			return (unsigned char) oem[i][1];
	return 0;
}

EXPORT unsigned int MapVirtualKeyA(unsigned int code, unsigned int type)
{
	return MapVirtualKeyW(code, type);
}
