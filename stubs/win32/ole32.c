/*
 * A stand-in for the Windows API functions of ole32 (COM) that the forms call and Mono on Linux
 * lacks, written from their callers: only those functions, each doing the plainest real thing.
 * The main window's taskbar button (109 TaskBarList) creates the shell's TaskbarList object, and
 * Mono's own COM interop creates it with CoCreateInstance. No taskbar exists here, so that class
 * is an object whose methods (ITaskbarList, ITaskbarList2 and the first of ITaskbarList3, which
 * ITaskbarList4 extends: those the forms declare) succeed and change nothing; it counts its
 * references. Every other class is "not registered", as on Windows for a class nobody installed.
 */
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } guid_t;

static const guid_t CLSID_TaskbarList = {0x56FDF344, 0xFD6D, 0x11D0, {0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90}};
static const guid_t IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const guid_t IID_ITaskbarList = {0x56FDF342, 0xFD6D, 0x11D0, {0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90}};
static const guid_t IID_ITaskbarList2 = {0x602D4995, 0xB13A, 0x429B, {0xA6, 0x6E, 0x19, 0x35, 0xE4, 0x4F, 0x43, 0x17}};
static const guid_t IID_ITaskbarList3 = {0xEA1AFB91, 0x9E28, 0x4B86, {0x90, 0xE9, 0x9E, 0x9F, 0x8A, 0x5E, 0xEF, 0xAF}};
static const guid_t IID_ITaskbarList4 = {0xC43DC798, 0x95D1, 0x4BEA, {0x90, 0x30, 0xBB, 0x99, 0xE2, 0x98, 0x3A, 0x1A}};

#define S_OK 0
#define E_POINTER ((int32_t)0x80004003)
#define E_NOINTERFACE ((int32_t)0x80004002)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

/* IUnknown (3), ITaskbarList (HrInit + 4), ITaskbarList2 (1), ITaskbarList3's first two. */
#define METHODS 11

typedef struct taskbar { void *const *vtable; uint32_t references; } taskbar;

static int same(const guid_t *x, const guid_t *y)
{
	return memcmp(x, y, sizeof(guid_t)) == 0;
}

static uint32_t add_ref(taskbar *self)
{
	return __atomic_add_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
}

static uint32_t release(taskbar *self)
{
	return __atomic_sub_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
}

static int32_t query_interface(taskbar *self, const guid_t *iid, void **object)
{
	if (object == 0)
		return E_POINTER;
	if (same(iid, &IID_IUnknown) || same(iid, &IID_ITaskbarList) || same(iid, &IID_ITaskbarList2) || same(iid, &IID_ITaskbarList3)
		|| same(iid, &IID_ITaskbarList4))
	{
		add_ref(self);
		*object = self;
		return S_OK;
	}
	*object = 0;
	return E_NOINTERFACE;
}

/* HrInit, AddTab, DeleteTab, ActivateTab, SetActiveAlt, MarkFullscreenWindow, SetProgressValue,
   SetProgressState: there is no taskbar button to change. */
static int32_t succeed(taskbar *self)
{
	return S_OK;
}

static void *const taskbar_methods[METHODS] = {
	(void *)query_interface, (void *)add_ref, (void *)release,
	(void *)succeed, (void *)succeed, (void *)succeed, (void *)succeed, (void *)succeed,
	(void *)succeed,
	(void *)succeed, (void *)succeed
};

static taskbar the_taskbar = { taskbar_methods, 0 };

__attribute__((visibility("default")))
int32_t CoCreateInstance(const guid_t *clsid, void *outer, uint32_t context, const guid_t *iid, void **object)
{
	if (object == 0)
		return E_POINTER;
	if (same(clsid, &CLSID_TaskbarList))
		return query_interface(&the_taskbar, iid, object);
	*object = 0;
	return REGDB_E_CLASSNOTREG;
}
