/*
 * A stand-in for the Windows API functions of ole32 (COM) that the forms call and Mono on Linux
 * lacks, written from their callers: only those functions, each doing the plainest real thing.
 * The main window's taskbar button (109 TaskBarList) creates the shell's TaskbarList object, and
 * Mono's own COM interop creates it with CoCreateInstance. No taskbar exists here, so that class
 * is an object whose methods (ITaskbarList, ITaskbarList2 and the first of ITaskbarList3, which
 * ITaskbarList4 extends: those the forms declare) succeed and change nothing; it counts its
 * references. A class object that the program registers itself (043 SingletonClassFactory:
 * CoRegisterClassObject) is kept, with a reference, until it is revoked; CoCreateInstance of its
 * class, in a context it was registered for, asks it (IClassFactory::CreateInstance) for the
 * object, once only where it was registered for single use. Every other class is "not
 * registered", as on Windows for a class nobody installed. No other process reaches these
 * objects, so CoDisconnectObject has no remote connection to cut.
 */
#include <stdint.h>
#include <pthread.h>
#include <string.h>

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } guid_t;

static const guid_t CLSID_TaskbarList = {0x56FDF344, 0xFD6D, 0x11D0, {0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90}};
static const guid_t IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const guid_t IID_IClassFactory = {0x00000001, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const guid_t IID_ITaskbarList = {0x56FDF342, 0xFD6D, 0x11D0, {0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90}};
static const guid_t IID_ITaskbarList2 = {0x602D4995, 0xB13A, 0x429B, {0xA6, 0x6E, 0x19, 0x35, 0xE4, 0x4F, 0x43, 0x17}};
static const guid_t IID_ITaskbarList3 = {0xEA1AFB91, 0x9E28, 0x4B86, {0x90, 0xE9, 0x9E, 0x9F, 0x8A, 0x5E, 0xEF, 0xAF}};
static const guid_t IID_ITaskbarList4 = {0xC43DC798, 0x95D1, 0x4BEA, {0x90, 0x30, 0xBB, 0x99, 0xE2, 0x98, 0x3A, 0x1A}};

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_POINTER ((int32_t)0x80004003)
#define E_NOINTERFACE ((int32_t)0x80004002)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)
#define CO_E_OBJNOTREG ((int32_t)0x800401FB)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)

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

/* A COM object as its callers see it: a pointer to its table of methods. */
typedef struct unknown { void *const *vtable; } unknown;
typedef int32_t (*query_interface_fn)(unknown *self, const guid_t *iid, void **object);
typedef uint32_t (*reference_fn)(unknown *self);
typedef int32_t (*create_instance_fn)(unknown *self, void *outer, const guid_t *iid, void **object);

#define REGCLS_MULTIPLEUSE 1
#define REGCLS_MULTI_SEPARATE 2
#define MAX_CLASSES 64

static struct { guid_t clsid; unknown *factory; uint32_t context, flags, cookie; int used; } classes[MAX_CLASSES];
static unsigned int class_count;
static uint32_t last_cookie;
static pthread_mutex_t classes_lock = PTHREAD_MUTEX_INITIALIZER;

__attribute__((visibility("default")))
int32_t CoRegisterClassObject(const guid_t *clsid, unknown *factory, uint32_t context, uint32_t flags, uint32_t *cookie)
{
	int32_t result = S_OK;
	if (clsid == 0 || factory == 0 || cookie == 0)
		return E_INVALIDARG;
	pthread_mutex_lock(&classes_lock);
	if (class_count == MAX_CLASSES)
		result = E_OUTOFMEMORY;
	else
	{
		((reference_fn) factory->vtable[1])(factory);
		classes[class_count].clsid = *clsid;
		classes[class_count].factory = factory;
		classes[class_count].context = context;
		classes[class_count].flags = flags;
		classes[class_count].used = 0;
		classes[class_count].cookie = *cookie = ++last_cookie;
		class_count++;
	}
	pthread_mutex_unlock(&classes_lock);
	return result;
}

__attribute__((visibility("default")))
int32_t CoRevokeClassObject(uint32_t cookie)
{
	unknown *factory = 0;
	unsigned int i;
	pthread_mutex_lock(&classes_lock);
	for (i = 0; i < class_count && classes[i].cookie != cookie; i++)
		;
	if (i < class_count)
	{
		factory = classes[i].factory;
		classes[i] = classes[--class_count];
	}
	pthread_mutex_unlock(&classes_lock);
	if (factory == 0)
		return CO_E_OBJNOTREG;
	((reference_fn) factory->vtable[2])(factory);
	return S_OK;
}

__attribute__((visibility("default")))
int32_t CoDisconnectObject(unknown *object, uint32_t reserved)
{
	return object == 0 ? E_INVALIDARG : S_OK;
}

/* The registered class object of that class for that context, with a reference, or null. */
static unknown *registered_factory(const guid_t *clsid, uint32_t context)
{
	unknown *factory = 0;
	unsigned int i;
	pthread_mutex_lock(&classes_lock);
	for (i = 0; i < class_count && factory == 0; i++)
		if (same(&classes[i].clsid, clsid) && (classes[i].context & context) != 0 && !classes[i].used)
		{
			factory = classes[i].factory;
			((reference_fn) factory->vtable[1])(factory);
			/* A single-use registration serves one creation, then no other client sees it. */
			classes[i].used = (classes[i].flags & (REGCLS_MULTIPLEUSE | REGCLS_MULTI_SEPARATE)) == 0;
		}
	pthread_mutex_unlock(&classes_lock);
	return factory;
}

__attribute__((visibility("default")))
int32_t CoCreateInstance(const guid_t *clsid, void *outer, uint32_t context, const guid_t *iid, void **object)
{
	unknown *factory, *class_factory = 0;
	int32_t result;
	if (object == 0)
		return E_POINTER;
	*object = 0;
	if (clsid == 0 || iid == 0)
		return E_INVALIDARG;
	if ((factory = registered_factory(clsid, context)) != 0)
	{
		result = ((query_interface_fn) factory->vtable[0])(factory, &IID_IClassFactory, (void **) &class_factory);
		if (result == S_OK)
		{
			result = ((create_instance_fn) class_factory->vtable[3])(class_factory, outer, iid, object);
			((reference_fn) class_factory->vtable[2])(class_factory);
		}
		((reference_fn) factory->vtable[2])(factory);
		return result;
	}
	if (same(clsid, &CLSID_TaskbarList))
		return query_interface(&the_taskbar, iid, object);
	return REGDB_E_CLASSNOTREG;
}
