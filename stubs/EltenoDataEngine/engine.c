/*
 * A stand-in for the native data engine (EltenoDataEngine64.dll), written from the managed side's
 * declarations (023_EltenoDxpDataCxx/src/Internal/NativeMethods*.cs) and their callers in
 * Elteno.Dxp.Data. The maker's engine can't be had. This one keeps a session's tables in memory as
 * typed columns of rows, each value with its validity, and holds what building and reading data
 * tables takes: the session, the column manager (tables and columns by id, cloned in place by
 * reference), table builders and writers, queries in the engine's low-level text form (row
 * functions, comparisons, arithmetic, casts and the common aggregations) with their readers, a
 * column's value at a row (random access), formatters and the metadata callbacks that name them
 * (Format calls the managed side's formatters back), the SBDF import from a file or pipe, and
 * tables saved into and read back from a document's zip archive. Every other entry point gets its
 * plain answer from defaults.c. Built by build.sh into bin/libEltenoDataEngine64.so, the name Mono looks for beside
 * Elteno.Dxp.Data.dll when it loads EltenoDataEngine64.dll.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <math.h>
#include <pthread.h>
#include <time.h>
#include <regex.h>
#include <fcntl.h>
#include <errno.h>
#include "engine.h"

void engine_not_held(const char *name)
{
	if (getenv("ELTENO_ENGINE_TRACE"))
		fprintf(stderr, "EltenoDataEngine stand-in: %s is not held\n", name);
}

/* ---------------------------------------------------------------------------------------------
 * Session: settings the managed side sets and reads back, the tables it holds, the log callback.
 * ------------------------------------------------------------------------------------------- */

typedef void (*LogMethod)(const char *key, uint32_t level, const void *value);

static LogMethod log_method;

/* Data types (CxxDataType). */
enum { T_INT = 0, T_REAL = 1, T_STRING = 2, T_BOOL = 3, T_LONG = 4, T_SINGLE = 5, T_BINARY = 6,
	T_CURRENCY = 7, T_TIME = 8, T_DATETIME = 9, T_DATE = 10, T_TIMESPAN = 11 };

/* One value of a column: integers, booleans, dates and times (as ticks) in i; reals in d; currency
 * in m; a string (UTF-16, n units) or a binary value (n bytes) in p. */
typedef struct Value {
	union {
		int64_t i;
		double d;
		DecimalStruct m;
		struct { void *p; uint32_t n; } s;
	};
	uint8_t valid;
} Value;

/* A column: its id (a GUID string), its type and its rows. */
typedef struct Column {
	char id[40];
	int refs;           /* holders of the column: one, and one more for each in-place clone */
	uint32_t type;
	uint64_t rows, cap;
	Value *v;
} Column;

/* A table: its id and its columns (which the session's column manager holds). */
typedef struct Table {
	char id[40];
	int refs;           /* as for columns */
	uint64_t ncols, capcols;
	Column **cols;
} Table;

typedef struct Session {
	double min_free_memory_percentage;
	int64_t max_process_memory_size;
	uint64_t query_cache_memory_usage_limit;
	double query_cache_execution_time_limit;
	uint32_t query_cache_normal_safe_time;
	uint32_t query_cache_critical_safe_time;
	int32_t query_cache_max_age_minutes;
	double query_cache_score_limit;
	/* The column manager: every column and table of the session. */
	uint64_t ncolumns, capcolumns, ntables, captables;
	Column **columns;
	Table **tables;
	/* The managed side's row methods, which the engine calls back (RegisterExternalRowOp). */
	int nrowops;
	struct RowOp { char *name; uint32_t type; void *worker; } *rowops;
	/* The formatter of each data type where a value's metadata names none (SessionSetDefaultMetaData). */
	struct Formatter *formatters[12];
} Session;

EXPORT uint8_t LogManagerSetLogger(void *implPtr, void *implWidePtr)
{
	(void)implWidePtr;
	log_method = (LogMethod)implPtr;
	return 1;
}

EXPORT uint8_t LogManagerSetLogLevel(const char16 *key, uint32_t logLevel)
{
	/* The stand-in logs nothing of its own; every key and level from Trace to Off is accepted. */
	(void)key;
	return logLevel <= 6;
}

EXPORT void *StartSession(const char16 *tempDirectory, const char16 *dumpFileDirectory, uint8_t createDumpFileOnException)
{
	(void)tempDirectory; (void)dumpFileDirectory; (void)createDumpFileOnException;
	Session *s = calloc(1, sizeof(Session));
	return s;
}

EXPORT void EndSession(void *handle)
{
	free(handle);
}

EXPORT void SessionGlobalShutdown(void) { }

EXPORT double GetMinFreeMemoryPercentage(void *s) { return ((Session *)s)->min_free_memory_percentage; }
EXPORT void SetMinFreeMemoryPercentage(void *s, double p) { ((Session *)s)->min_free_memory_percentage = p; }
EXPORT int64_t GetMaxProcessMemorySize(void *s) { return ((Session *)s)->max_process_memory_size; }
EXPORT void SetMaxProcessMemorySize(void *s, int64_t size) { ((Session *)s)->max_process_memory_size = size; }
EXPORT uint64_t GetQueryCacheMemoryUsageLimit(void *s) { return ((Session *)s)->query_cache_memory_usage_limit; }
EXPORT void SetQueryCacheMemoryUsageLimit(void *s, uint64_t limit) { ((Session *)s)->query_cache_memory_usage_limit = limit; }
EXPORT double GetQueryCacheExecutionTimeLimit(void *s) { return ((Session *)s)->query_cache_execution_time_limit; }
EXPORT void SetQueryCacheExecutionTimeLimit(void *s, double limit) { ((Session *)s)->query_cache_execution_time_limit = limit; }
EXPORT uint32_t QueryCacheGetNormalSafeTime(void *s) { return ((Session *)s)->query_cache_normal_safe_time; }
EXPORT void QueryCacheSetNormalSafeTime(void *s, uint32_t t) { ((Session *)s)->query_cache_normal_safe_time = t; }
EXPORT uint32_t QueryCacheGetCriticalSafeTime(void *s) { return ((Session *)s)->query_cache_critical_safe_time; }
EXPORT void QueryCacheSetCriticalSafeTime(void *s, uint32_t t) { ((Session *)s)->query_cache_critical_safe_time = t; }
EXPORT void QueryCacheSetMaxAgeTime(void *s, int32_t m) { ((Session *)s)->query_cache_max_age_minutes = m; }
EXPORT double QueryCacheGetScoreLimit(void *s) { return ((Session *)s)->query_cache_score_limit; }
EXPORT void QueryCacheSetScoreLimit(void *s, double l) { ((Session *)s)->query_cache_score_limit = l; }
/* The stand-in keeps no query cache. */
EXPORT uint64_t GetQueryCacheMemoryUsage(void *s) { (void)s; return 0; }

static void memory_status(uint64_t *total, uint64_t *avail)
{
	long pages = sysconf(_SC_PHYS_PAGES), avpages = sysconf(_SC_AVPHYS_PAGES), size = sysconf(_SC_PAGE_SIZE);
	*total = (uint64_t)pages * (uint64_t)size;
	*avail = (uint64_t)avpages * (uint64_t)size;
}

EXPORT void GetGlobalMemoryStatus(uint64_t *totalPhys, uint64_t *availPhys) { memory_status(totalPhys, availPhys); }
EXPORT void GetMemoryStatus(uint64_t *totalPhys, uint64_t *availPhys) { memory_status(totalPhys, availPhys); }
/* The stand-in keeps no performance counters. */
EXPORT int32_t PerformanceCounterGetCount(void) { return 0; }

/* ---------------------------------------------------------------------------------------------
 * UTF-16 strings from the managed side.
 * ------------------------------------------------------------------------------------------- */

static size_t u16len(const char16 *s)
{
	size_t n = 0;
	if (s) while (s[n]) n++;
	return n;
}

/* UTF-16 to a new NUL-terminated UTF-8 string. */
static char *u16_to_utf8(const char16 *s, size_t n)
{
	char *out = malloc(n * 3 + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
			c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
			i++;
		}
		if (c < 0x80) *p++ = (char)c;
		else if (c < 0x800) { *p++ = (char)(0xC0 | (c >> 6)); *p++ = (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { *p++ = (char)(0xE0 | (c >> 12)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
		else { *p++ = (char)(0xF0 | (c >> 18)); *p++ = (char)(0x80 | ((c >> 12) & 0x3F)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
	}
	*p = 0;
	return out;
}

static char *u16_dup(const char16 *s)
{
	return s ? u16_to_utf8(s, u16len(s)) : NULL;
}

/* The methods the engine computes itself, by query operator name (the managed side registers every
 * other method of its own as an external operator the engine calls back). */
static const char *const engine_methods[] = {
#include "methods.inc"
	NULL
};

static int is_engine_method(const char *name)
{
	for (int i = 0; engine_methods[i]; i++)
		if (strcmp(engine_methods[i], name) == 0) return 1;
	return 0;
}

EXPORT uint8_t HasDataMethod(void *session, const char16 *methodName, uint32_t resultType)
{
	(void)session; (void)resultType;
	char *name = u16_dup(methodName);
	int has = is_engine_method(name);
	if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "HasDataMethod %s %u -> %d\n", name, resultType, has);
	free(name);
	return (uint8_t)has;
}

/* ---------------------------------------------------------------------------------------------
 * The column manager: columns and tables by id.
 * ------------------------------------------------------------------------------------------- */

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

#define GROW(arr, n, cap) do { if ((n) == (cap)) { (cap) = (cap) ? (cap) * 2 : 16; \
	(arr) = realloc((arr), (size_t)(cap) * sizeof(*(arr))); } } while (0)

static void new_id(char *id)
{
	static int seeded;
	if (!seeded) { srandom((unsigned)time(NULL) ^ (unsigned)getpid()); seeded = 1; }
	unsigned char b[16];
	for (int i = 0; i < 16; i++) b[i] = (unsigned char)(random() & 0xFF);
	b[6] = (b[6] & 0x0F) | 0x40;
	b[8] = (b[8] & 0x3F) | 0x80;
	sprintf(id, "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
		b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7], b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15]);
}

/* Writes an id into a managed StringBuilder (capacity 36 characters and the terminator). */
static void put_id(char16 *sb, const char *id)
{
	size_t i = 0;
	if (!sb) return;
	for (; id[i] && i < 36; i++) sb[i] = (char16)id[i];
	sb[i] = 0;
}

static int id_equals(const char *id, const char16 *other)
{
	size_t i = 0;
	if (!other) return 0;
	for (; id[i]; i++) if (other[i] != (char16)id[i]) return 0;
	return other[i] == 0;
}

static Column *column_new(uint32_t type)
{
	Column *c = calloc(1, sizeof(Column));
	new_id(c->id);
	c->refs = 1;
	c->type = type;
	return c;
}

static void value_free(uint32_t type, Value *v)
{
	if ((type == T_STRING || type == T_BINARY) && v->valid) free(v->s.p);
}

static void column_free(Column *c)
{
	for (uint64_t r = 0; r < c->rows; r++) value_free(c->type, &c->v[r]);
	free(c->v);
	free(c);
}

/* The slot of row r, growing the column to hold it; new rows start invalid. */
static Value *column_slot(Column *c, uint64_t r)
{
	if (r >= c->cap) {
		uint64_t cap = c->cap ? c->cap : 1024;
		while (cap <= r) cap *= 2;
		c->v = realloc(c->v, cap * sizeof(Value));
		memset(c->v + c->cap, 0, (cap - c->cap) * sizeof(Value));
		c->cap = cap;
	}
	if (r >= c->rows) c->rows = r + 1;
	value_free(c->type, &c->v[r]);
	memset(&c->v[r], 0, sizeof(Value));
	return &c->v[r];
}

static Column *column_copy(const Column *src)
{
	Column *c = column_new(src->type);
	for (uint64_t r = 0; r < src->rows; r++) {
		Value *v = column_slot(c, r);
		*v = src->v[r];
		if ((c->type == T_STRING || c->type == T_BINARY) && v->valid && v->s.p) {
			size_t bytes = c->type == T_STRING ? (v->s.n + 1) * sizeof(char16) : v->s.n;
			void *p = malloc(bytes ? bytes : 1);
			memcpy(p, src->v[r].s.p, bytes);
			v->s.p = p;
		}
	}
	return c;
}

static void session_add_column(Session *s, Column *c)
{
	pthread_mutex_lock(&lock);
	GROW(s->columns, s->ncolumns, s->capcolumns);
	s->columns[s->ncolumns++] = c;
	pthread_mutex_unlock(&lock);
}

static Column *session_column(Session *s, const char16 *id)
{
	Column *found = NULL;
	pthread_mutex_lock(&lock);
	for (uint64_t i = 0; i < s->ncolumns && !found; i++)
		if (id_equals(s->columns[i]->id, id)) found = s->columns[i];
	pthread_mutex_unlock(&lock);
	return found;
}

static Table *table_new(void)
{
	Table *t = calloc(1, sizeof(Table));
	new_id(t->id);
	t->refs = 1;
	return t;
}

static void table_add(Table *t, Column *c)
{
	GROW(t->cols, t->ncols, t->capcols);
	t->cols[t->ncols++] = c;
}

static void session_add_table(Session *s, Table *t)
{
	pthread_mutex_lock(&lock);
	GROW(s->tables, s->ntables, s->captables);
	s->tables[s->ntables++] = t;
	pthread_mutex_unlock(&lock);
}

static Table *session_table(Session *s, const char16 *id)
{
	Table *found = NULL;
	pthread_mutex_lock(&lock);
	for (uint64_t i = 0; i < s->ntables && !found; i++)
		if (id_equals(s->tables[i]->id, id)) found = s->tables[i];
	pthread_mutex_unlock(&lock);
	return found;
}

static uint64_t table_rows(const Table *t)
{
	uint64_t rows = 0;
	for (uint64_t i = 0; i < t->ncols; i++) if (t->cols[i]->rows > rows) rows = t->cols[i]->rows;
	return rows;
}

EXPORT uint64_t ColumnManagerGetTableCount(void *session) { return ((Session *)session)->ntables; }

EXPORT void *ColumnManagerGetTableFromId(void *session, const char16 *tableId)
{
	return session_table(session, tableId);
}

EXPORT uint8_t ColumnManagerColumnExists(void *session, const char16 *columnId)
{
	return session_column(session, columnId) != NULL;
}

EXPORT uint8_t ColumnManagerRemoveTable(void *session, const char16 *tableId)
{
	Session *s = session;
	int removed = 0;
	pthread_mutex_lock(&lock);
	for (uint64_t i = 0; i < s->ntables; i++) {
		if (id_equals(s->tables[i]->id, tableId)) {
			removed = 1;
			/* An in-place clone shares the table: the last holder's removal takes it. The
			 * table's columns stay with the column manager until removed themselves. */
			if (--s->tables[i]->refs > 0) break;
			free(s->tables[i]->cols);
			free(s->tables[i]);
			s->tables[i] = s->tables[--s->ntables];
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	return (uint8_t)removed;
}

EXPORT uint8_t ColumnManagerRemoveColumn(void *session, const char16 *columnId)
{
	Session *s = session;
	int removed = 0;
	pthread_mutex_lock(&lock);
	for (uint64_t i = 0; i < s->ncolumns; i++) {
		if (id_equals(s->columns[i]->id, columnId)) {
			Column *c = s->columns[i];
			removed = 1;
			if (--c->refs > 0) break;
			s->columns[i] = s->columns[--s->ncolumns];
			/* A table that still lists the column no longer does. */
			for (uint64_t t = 0; t < s->ntables; t++) {
				Table *tb = s->tables[t];
				for (uint64_t k = 0; k < tb->ncols; k++)
					if (tb->cols[k] == c) { memmove(tb->cols + k, tb->cols + k + 1, (tb->ncols - k - 1) * sizeof(Column *)); tb->ncols--; k--; }
			}
			column_free(c);
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	return (uint8_t)removed;
}

EXPORT uint64_t ColumnGetRowCount(void *session, const char16 *columnId)
{
	Column *c = session_column(session, columnId);
	return c ? c->rows : 0;
}

EXPORT uint64_t DataTableGetColumnCount(void *table) { return table ? ((Table *)table)->ncols : 0; }

EXPORT uint8_t DataTableGetColumnFromIndex(void *table, uint64_t index, char16 *sb)
{
	Table *t = table;
	if (!t || index >= t->ncols) return 0;
	put_id(sb, t->cols[index]->id);
	return 1;
}

EXPORT void DataTableGetId(void *table, char16 *sb, int32_t *bufferSize)
{
	if (!table) { if (sb) sb[0] = 0; return; }
	put_id(sb, ((Table *)table)->id);
	if (bufferSize) *bufferSize = 36;
}

EXPORT uint8_t DataTableIsCorrupt(void *session, void *table) { (void)session; (void)table; return 0; }

/* Clones a table in place, under the same id: the clone and the original share the (unchanging)
 * table, so the clone is one more holder that will remove it. */
EXPORT void *ColumnManagerCloneTable(void *session, const char16 *tableId)
{
	pthread_mutex_lock(&lock);
	Table *t = session_table(session, tableId);
	if (t) t->refs++;
	pthread_mutex_unlock(&lock);
	return t;
}

/* Clones a column in place, as for tables. */
EXPORT void ColumnManagerCloneColumn(void *session, const char16 *columnId)
{
	pthread_mutex_lock(&lock);
	Column *c = session_column(session, columnId);
	if (c) c->refs++;
	pthread_mutex_unlock(&lock);
}

/* Adds a copy of a column to a table; the copy's id goes into sb. */
EXPORT void ColumnManagerAddColumnCopyToTable(void *session, const char16 *columnId, void *tableHandle, char16 *sb)
{
	Column *src = session_column(session, columnId);
	if (!src || !tableHandle) { if (sb) sb[0] = 0; return; }
	Column *c = column_copy(src);
	session_add_column(session, c);
	table_add(tableHandle, c);
	put_id(sb, c->id);
}

/* ---------------------------------------------------------------------------------------------
 * Writers: a cursor over one or more columns. Values are written at the cursor's row for the
 * column at an index; Advance moves the cursor.
 * ------------------------------------------------------------------------------------------- */

#define BLOCK 1024

typedef struct Writer {
	uint64_t ncols;
	Column **cols;
	uint64_t row;
	uint64_t limit;      /* the rows to write, when known (0: no limit) */
	uint8_t end;
} Writer;

static Writer *writer_new(uint64_t ncols, Column **cols)
{
	Writer *w = calloc(1, sizeof(Writer));
	w->ncols = ncols;
	w->cols = calloc(ncols ? ncols : 1, sizeof(Column *));
	memcpy(w->cols, cols, ncols * sizeof(Column *));
	return w;
}

static Value *writer_slot(Writer *w, uint64_t index, uint64_t k)
{
	if (index >= w->ncols) return NULL;
	return column_slot(w->cols[index], w->row + k);
}

EXPORT uint64_t WriterAvailable(void *writer)
{
	Writer *w = writer;
	if (w->end) return 0;
	if (w->limit) return w->row >= w->limit ? 0 : (w->limit - w->row < BLOCK ? w->limit - w->row : BLOCK);
	return BLOCK;
}
EXPORT uint8_t WriterIsEndOfStream(void *writer) { return ((Writer *)writer)->end; }
EXPORT void WriterSetEndOfStream(void *writer) { ((Writer *)writer)->end = 1; }
EXPORT uint64_t WriterCursorCount(void *writer) { return ((Writer *)writer)->ncols; }
EXPORT void WriterAdvance(void *writer, uint64_t count) { ((Writer *)writer)->row += count; }
EXPORT uint32_t WriterGetDataType(void *writer, uint64_t index)
{
	Writer *w = writer;
	return index < w->ncols ? w->cols[index]->type : 0;
}

#define WRITE_INTEGERS(NAME, CTYPE) \
EXPORT void NAME(void *writer, uint64_t index, CTYPE *data, int32_t *valid, uint64_t count) \
{ \
	for (uint64_t k = 0; k < count; k++) { \
		Value *v = writer_slot(writer, index, k); \
		if (!v) return; \
		v->valid = valid ? valid[k] != 0 : 1; \
		if (v->valid) v->i = (int64_t)data[k]; \
	} \
} \
EXPORT void NAME##OnlyValid(void *writer, uint64_t index, CTYPE *data, uint64_t count) \
{ \
	NAME(writer, index, data, NULL, count); \
}

WRITE_INTEGERS(WriterWriteInt, int32_t)
WRITE_INTEGERS(WriterWriteLong, int64_t)
WRITE_INTEGERS(WriterWriteBool, int32_t)
WRITE_INTEGERS(WriterWriteDate, int64_t)
WRITE_INTEGERS(WriterWriteDateTime, int64_t)
WRITE_INTEGERS(WriterWriteTime, int64_t)
WRITE_INTEGERS(WriterWriteTimeSpan, int64_t)

/* Reals carry no validity flags: NaN stands for an invalid value. */
EXPORT void WriterWriteDouble(void *writer, uint64_t index, double *data, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		Value *v = writer_slot(writer, index, k);
		if (!v) return;
		v->valid = !isnan(data[k]);
		if (v->valid) v->d = data[k];
	}
}

EXPORT void WriterWriteFloat(void *writer, uint64_t index, float *data, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		Value *v = writer_slot(writer, index, k);
		if (!v) return;
		v->valid = !isnan(data[k]);
		if (v->valid) v->d = data[k];
	}
}

EXPORT void WriterWriteDecimal(void *writer, uint64_t index, DecimalStruct *data, int32_t *valid, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		Value *v = writer_slot(writer, index, k);
		if (!v) return;
		v->valid = valid ? valid[k] != 0 : 1;
		if (v->valid) v->m = data[k];
	}
}

EXPORT void WriterWriteDecimalOnlyValid(void *writer, uint64_t index, DecimalStruct *data, uint64_t count)
{
	WriterWriteDecimal(writer, index, data, NULL, count);
}

static void set_string(Value *v, const char16 *s, size_t n)
{
	char16 *p = malloc((n + 1) * sizeof(char16));
	if (n) memcpy(p, s, n * sizeof(char16));
	p[n] = 0;
	v->s.p = p;
	v->s.n = (uint32_t)n;
	v->valid = 1;
}

/* A null string is an invalid value. */
EXPORT void WriterWriteString(void *writer, uint64_t index, const char16 **data, uint32_t *lengths, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		Value *v = writer_slot(writer, index, k);
		if (!v) return;
		if (data[k]) set_string(v, data[k], u16len(data[k]));
		(void)lengths;
	}
}

EXPORT void WriterWriteStringOnlyValid(void *writer, uint64_t index, const char16 **data, uint32_t *lengths, uint64_t count)
{
	WriterWriteString(writer, index, data, lengths, count);
}

/* One binary value at row offset from the cursor; no data is an invalid value. */
EXPORT void WriterWriteBinary(void *writer, uint64_t index, uint8_t *data, uint32_t length, uint64_t offset)
{
	Value *v = writer_slot(writer, index, offset);
	if (!v || !data) return;
	v->s.p = malloc(length ? length : 1);
	memcpy(v->s.p, data, length);
	v->s.n = length;
	v->valid = 1;
}

/* Booleans packed 32 to a word, all valid. */
EXPORT void WriterWriteBitVector(void *writer, uint64_t index, uint32_t *data, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		Value *v = writer_slot(writer, index, k);
		if (!v) return;
		v->valid = 1;
		v->i = (data[k / 32] >> (k % 32)) & 1;
	}
}

EXPORT void WriterWriteConstantBoolAsBitVector(void *writer, uint64_t index, uint8_t value, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		Value *v = writer_slot(writer, index, k);
		if (!v) return;
		v->valid = 1;
		v->i = value != 0;
	}
}

/* ---------------------------------------------------------------------------------------------
 * Table builders: new columns written through a writer each, and existing columns added by id.
 * ------------------------------------------------------------------------------------------- */

typedef struct ColumnBuilder {
	Column *column;
	Writer *writer;
} ColumnBuilder;

typedef struct TableBuilder {
	Session *session;
	Table *table;         /* the table being built; its columns join the session when built */
	uint64_t nbuilders, capbuilders;
	ColumnBuilder **builders;
	uint8_t built;
} TableBuilder;

EXPORT void *CreateTableBuilder(void *session)
{
	TableBuilder *b = calloc(1, sizeof(TableBuilder));
	b->session = session;
	b->table = table_new();
	return b;
}

static ColumnBuilder *column_builder_new(uint32_t type)
{
	ColumnBuilder *cb = calloc(1, sizeof(ColumnBuilder));
	cb->column = column_new(type);
	cb->writer = writer_new(1, &cb->column);
	return cb;
}

EXPORT void *CreateColumnBuilder(void *tableBuilder, uint32_t dataType)
{
	TableBuilder *b = tableBuilder;
	ColumnBuilder *cb = column_builder_new(dataType);
	GROW(b->builders, b->nbuilders, b->capbuilders);
	b->builders[b->nbuilders++] = cb;
	table_add(b->table, cb->column);
	return cb;
}

EXPORT void *CreateColumnBuilderAllValid(void *tableBuilder, uint32_t dataType)
{
	return CreateColumnBuilder(tableBuilder, dataType);
}

EXPORT void *GetRowValuesWriter(void *columnBuilder) { return ((ColumnBuilder *)columnBuilder)->writer; }

EXPORT void TableBuilderAddColumn(void *tableBuilder, const char16 *columnId)
{
	TableBuilder *b = tableBuilder;
	Column *c = session_column(b->session, columnId);
	if (c) table_add(b->table, c);
}

/* Builds the table: its new columns join the column manager, the table joins the session. With
 * continueWriting the writers stay open and later rows still land in the table. */
EXPORT void *BuildTable(void *tableBuilder, uint8_t continueWriting)
{
	TableBuilder *b = tableBuilder;
	(void)continueWriting;
	if (!b->built) {
		for (uint64_t i = 0; i < b->nbuilders; i++) session_add_column(b->session, b->builders[i]->column);
		session_add_table(b->session, b->table);
		b->built = 1;
	}
	return b->table;
}

EXPORT void FreeTableBuilder(void *tableBuilder)
{
	TableBuilder *b = tableBuilder;
	if (!b) return;
	for (uint64_t i = 0; i < b->nbuilders; i++) {
		if (!b->built) column_free(b->builders[i]->column);
		free(b->builders[i]->writer->cols);
		free(b->builders[i]->writer);
		free(b->builders[i]);
	}
	if (!b->built) { free(b->table->cols); free(b->table); }
	free(b->builders);
	free(b);
}

/* The stand-in keeps everything in memory: there is no pager to fill and nothing to trim. The
   caller's memory status loop takes its pace from the trim, which waits the milliseconds it is
   given, so the wait is kept (without it that loop spins). */
EXPORT uint8_t SessionDataStorageTrim(int32_t ticksToWait) { if (ticksToWait > 0) usleep((useconds_t)ticksToWait * 1000); return 0; }
EXPORT uint8_t SessionIsPagerDiskFull(void) { return 0; }
EXPORT void SessionTryCompactPageFile(void *session) { (void)session; }

/* ---------------------------------------------------------------------------------------------
 * Queries in the engine's low-level text form, as the managed side writes them:
 *   [CREATE VIEW] SELECT [CACHED] [NOTAGGREGATED] [DISTINCT] [TOP (n)] item [AS alias], ... FROM
 *   source [WHERE condition] [GROUP BY expression, ...] [ORDER BY alias or expression [ASC|DESC], ...]
 * where the source is a table, [table id], a sub-query, (SELECT ...), whose columns the query
 * names by their aliases, a join of two sources, (source kind JOIN source [ON condition]), the
 * rows of two sources one after the other, (source UNIONALL|UNION source ON (left, right) AS
 * [column], ...), or an inline table, INLINETABLE({value, ...} AS [column], ...);
 * with column references [column id]{Type}[metadata id], calls
 * [Name]{Type}{options}[metadata id](args) [OVER (node, ...)] (or Name{Type}{options}(args),
 * Name(args)), constants %{Type}literal and null{Type}, and the operators AND, OR, NOT,
 * IS [NOT] NULL, [NOT] IN (value, ...), comparisons and arithmetic. The stand-in computes row by
 * row the functions in eval_call and the aggregations in eval_aggregate, and has the managed side
 * compute its own row methods (RegisterExternalRowOp) through their workers. GROUP BY gives a row
 * a group (the aggregations over the group's rows; NOTAGGREGATED gives every row its own values
 * and its group's aggregations, also inside a row expression), an aggregation with OVER runs over
 * the rows of the node its expressions name (eval_partition), ORDER BY sorts the result rows
 * (empty values last), DISTINCT keeps equal rows once and TOP keeps the first n. A tuple
 * comparison, {x, ...} [NOT] IN ({value, ...}, ...), matches value by value. A query with
 * anything else (UNPIVOT, IN with a sub-query) is refused with a parse error, and one that calls a
 * method nobody computes fails with CouldNotFindMethod.
 * ------------------------------------------------------------------------------------------- */

/* A reader: a cursor over the rows of a table (a query's result, or the arguments of a managed
 * row method), block by block. */
#define READER_BLOCK 100

typedef struct Reader {
	Table *table;      /* the result */
	uint64_t rows;
	uint64_t pos;      /* first row of the current block */
	uint64_t available;
} Reader;

enum { E_COLUMN, E_CONST, E_CALL };

typedef struct Expr {
	int kind;
	char *name;          /* call: the operator name without its "$..." suffix */
	char *full;          /* call: the operator name as written */
	uint32_t type;       /* result type */
	int nargs;
	struct Expr **args;
	Value value;         /* constant */
	Column *column;      /* column reference (name: its id) */
	int sub_item;        /* a column of the query's sub-query or join: its index there; else -1 */
	int side;            /* in a join's condition: 1 for a column of the right source */
	char *meta;          /* the metadata id written after a column or call, which names its formatter */
	struct Formatter *formatter;  /* Format: the formatter of its argument's values, once bound */
	int nover;
	struct Expr **over;  /* an aggregation's OVER (...): the nodes whose rows it runs over */
	uint64_t cache_gen;  /* an aggregation's value over the rows of the query's generation cache_gen */
	Value cache;
} Expr;

typedef struct Query {
	Session *session;
	int nitems;
	Expr **items;
	Table *from;
	Expr *where;
	int ngroups;
	Expr **groups;       /* GROUP BY */
	int norders;
	struct Order { int item; Expr *expr; int desc; } *orders;  /* ORDER BY: a result column (item) or an expression */
	int64_t top;         /* TOP (n); -1: all rows */
	int smeared;         /* NOTAGGREGATED: a row a source row, aggregations over its group */
	int distinct;        /* DISTINCT: equal result rows once */
	const uint64_t *subset;  /* while a group is evaluated: its rows, on which aggregations run */
	uint64_t nsubset;
	uint64_t gen;        /* a number of the rows in subset, which aggregations keep their values by; 0: none */
	const uint64_t *sel; /* while the query runs: the rows its WHERE keeps, in order, where OVER looks */
	uint64_t nsel;
	Table *computed;     /* the values of the managed side's row methods, one column a call */
	char **aliases;      /* the items' aliases (NULL where none), which ORDER BY and an outer query name */
	struct Source *src;  /* FROM a sub-query or a join: the source whose result this one reads */
} Query;

/* What a query reads, other than a table of the session: a sub-query, a join of two sources, a
 * union of the rows of two sources or an inline table, computed into a result table whose columns
 * the query names by names[]. */
enum { SRC_TABLE, SRC_SUB, SRC_JOIN, SRC_UNION, SRC_INLINE };
enum { J_INNER, J_LEFT, J_RIGHT, J_FULL, J_CROSS, J_LEFT_SINGLE, J_RIGHT_SINGLE };

typedef struct Source {
	int kind;
	Table *table;            /* SRC_TABLE: the session's table */
	struct Query *sub;       /* SRC_SUB */
	struct Source *left, *right;  /* SRC_JOIN */
	int join;
	Expr *on;
	int distinct;            /* SRC_UNION: UNION (equal rows once) rather than UNIONALL */
	Expr **lexprs, **rexprs; /* SRC_UNION: a result column's values from a left and a right row;
	                          * SRC_INLINE: lexprs[i] a Tuple of column i's values */
	int nnames;
	char **names;            /* the result's columns: a table's column ids, a sub-query's aliases */
	Table *result;           /* SRC_SUB, SRC_JOIN: computed when the query runs */
	Session *session;
	Table *computed;         /* SRC_UNION: the values of the managed side's row methods its expressions call */
} Source;

static void table_free_all(Table *t);

typedef struct Parser {
	Session *session;
	const char *p;
	int error;
} Parser;

static int type_from_name(const char *name, size_t n, uint32_t *type)
{
	static const char *const names[] = { "Integer", "Real", "String", "Boolean", "LongInteger", "SingleReal",
		"Binary", "Currency", "Time", "DateTime", "Date", "TimeSpan" };
	for (uint32_t t = 0; t < 12; t++)
		if (strlen(names[t]) == n && strncmp(names[t], name, n) == 0) { *type = t; return 1; }
	return 0;
}

static void skip_ws(Parser *ps)
{
	while (*ps->p == ' ' || *ps->p == '\t' || *ps->p == '\r' || *ps->p == '\n') ps->p++;
}

/* Takes the keyword kw (case-insensitive, a whole word) if it comes next. */
static int take_word(Parser *ps, const char *kw)
{
	skip_ws(ps);
	size_t n = strlen(kw);
	if (strncasecmp(ps->p, kw, n) != 0) return 0;
	char c = ps->p[n];
	if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_' || c == '$') return 0;
	ps->p += n;
	return 1;
}

static int take_char(Parser *ps, char c)
{
	skip_ws(ps);
	if (*ps->p != c) return 0;
	ps->p++;
	return 1;
}

/* The text of a [...] or {...} group (a doubled closer stands for itself); NULL when none comes next. */
static char *take_group(Parser *ps, char open, char close)
{
	skip_ws(ps);
	if (*ps->p != open) return NULL;
	const char *q = ps->p + 1;
	char *out = malloc(strlen(q) + 1), *o = out;
	for (;;) {
		if (!*q) { free(out); ps->error = 1; return NULL; }
		if (*q == close) {
			if (q[1] == close && close == ']') { *o++ = close; q += 2; continue; }
			break;
		}
		*o++ = *q++;
	}
	*o = 0;
	ps->p = q + 1;
	return out;
}

static void formatter_release(struct Formatter *f);

static Expr *expr_new(int kind)
{
	Expr *e = calloc(1, sizeof(Expr));
	e->sub_item = -1;
	return e;
}

static void expr_free(Expr *e)
{
	if (!e) return;
	for (int i = 0; i < e->nargs; i++) expr_free(e->args[i]);
	free(e->args);
	for (int i = 0; i < e->nover; i++) expr_free(e->over[i]);
	free(e->over);
	if (e->cache_gen) value_free(e->type, &e->cache);
	free(e->name);
	free(e->full);
	free(e->meta);
	formatter_release(e->formatter);
	if (e->kind == E_CONST) value_free(e->type, &e->value);
	free(e);
}

static Expr *parse_expr(Parser *ps);
static Expr *parse_add(Parser *ps);

static Expr *call_new(const char *name, uint32_t type)
{
	Expr *e = expr_new(E_CALL);
	e->kind = E_CALL;
	e->name = strdup(name);
	e->full = strdup(name);
	char *dollar = strchr(e->name + (e->name[0] == '$' ? 1 : 0), '$');
	if (dollar) *dollar = 0;
	/* Min$row and Max$row take the least and greatest of their arguments on a row: no aggregation */
	if (!strcmp(name, "Min$row") || !strcmp(name, "Max$row")) { e->name[0] = 'R'; strcpy(e->name + 1, name[1] == 'i' ? "owMin" : "owMax"); }
	/* so do Concatenate$String$row and &$String$row with the texts of theirs: no aggregation */
	if ((!strncmp(name, "Concatenate$", 12) || !strncmp(name, "&$", 2)) && strlen(name) > 4 && !strcmp(name + strlen(name) - 4, "$row")) {
		free(e->name);
		e->name = strdup(name[0] == '&' ? "Row&" : "RowConcatenate");
	}
	if (!strcmp(e->name, "<>")) strcpy(e->name, "!=");
	/* The filters' row methods name the null tests with a space. */
	if (!strcmp(e->name, "Is Null")) strcpy(e->name, "IsNull");
	if (!strcmp(e->name, "Is Not Null")) strcpy(e->name, "IsNotNull");
	e->type = type;
	return e;
}

static void add_arg(Expr *e, Expr *arg)
{
	e->args = realloc(e->args, (size_t)(e->nargs + 1) * sizeof(Expr *));
	e->args[e->nargs++] = arg;
}

static int parse_args(Parser *ps, Expr *call)
{
	if (!take_char(ps, '(')) { ps->error = 1; return 0; }
	if (take_char(ps, ')')) return 1;
	do {
		Expr *a = parse_expr(ps);
		if (!a) return 0;
		add_arg(call, a);
	} while (take_char(ps, ','));
	if (!take_char(ps, ')')) { ps->error = 1; return 0; }
	/* an aggregation's OVER (node, ...) */
	if (!take_word(ps, "over")) return 1;
	if (!take_char(ps, '(')) { ps->error = 1; return 0; }
	do {
		Expr *a = parse_expr(ps);
		if (!a) return 0;
		call->over = realloc(call->over, (size_t)(call->nover + 1) * sizeof(Expr *));
		call->over[call->nover++] = a;
	} while (take_char(ps, ','));
	if (!take_char(ps, ')')) { ps->error = 1; return 0; }
	return 1;
}

/* A call's {Type}{options}[metadata id](args) after its name. */
static Expr *parse_call_rest(Parser *ps, const char *name)
{
	uint32_t type = T_INT;
	char *t = take_group(ps, '{', '}'), *meta = NULL;
	if (t) {
		if (!type_from_name(t, strlen(t), &type)) { free(t); ps->error = 1; return NULL; }
		free(t);
		char *options = take_group(ps, '{', '}');
		free(options);
		skip_ws(ps);
		if (*ps->p == '[') meta = take_group(ps, '[', ']');
	}
	Expr *e = call_new(name, type);
	e->meta = meta;
	if (!parse_args(ps, e)) { expr_free(e); return NULL; }
	return e;
}

static Expr *parse_constant(Parser *ps)
{
	/* %{Type}literal */
	ps->p++;
	char *t = take_group(ps, '{', '}');
	if (!t) { ps->error = 1; return NULL; }
	Expr *e = expr_new(E_CONST);
	e->kind = E_CONST;
	e->value.valid = 1;
	char *end = NULL;
	if (strcmp(t, "RealAsLong") == 0) {
		int64_t bits = strtoll(ps->p, &end, 10);
		memcpy(&e->value.d, &bits, sizeof bits);
		e->type = T_REAL;
	} else if (strcmp(t, "SingleAsInt") == 0) {
		/* a single real sent as its 32-bit pattern */
		int32_t bits = (int32_t)strtol(ps->p, &end, 10);
		float f;
		memcpy(&f, &bits, sizeof bits);
		e->value.d = f;
		e->type = T_SINGLE;
	} else if (strcmp(t, "String") == 0) {
		const char *q = ps->p;
		if (*q != '"') { free(t); expr_free(e); ps->error = 1; return NULL; }
		q++;
		char *buf = malloc(strlen(q) + 1), *o = buf;
		for (;;) {
			if (!*q) { free(buf); free(t); expr_free(e); ps->error = 1; return NULL; }
			if (*q == '"') { if (q[1] == '"') { *o++ = '"'; q += 2; continue; } q++; break; }
			if (*q == '\\' && q[1]) {
				q++;
				switch (*q) { case 'n': *o++ = '\n'; break; case 'r': *o++ = '\r'; break; case 't': *o++ = '\t'; break; default: *o++ = *q; }
				q++;
				continue;
			}
			*o++ = *q++;
		}
		*o = 0;
		/* UTF-8 to UTF-16 */
		size_t n = strlen(buf), k = 0;
		char16 *w = malloc((n + 1) * sizeof(char16));
		for (size_t i = 0; i < n;) {
			unsigned char c = (unsigned char)buf[i];
			uint32_t cp; int len;
			if (c < 0x80) { cp = c; len = 1; }
			else if ((c >> 5) == 6) { cp = c & 0x1F; len = 2; }
			else if ((c >> 4) == 14) { cp = c & 0x0F; len = 3; }
			else { cp = c & 0x07; len = 4; }
			for (int j = 1; j < len && i + j < n; j++) cp = (cp << 6) | ((unsigned char)buf[i + j] & 0x3F);
			i += len;
			if (cp >= 0x10000) { cp -= 0x10000; w[k++] = (char16)(0xD800 + (cp >> 10)); w[k++] = (char16)(0xDC00 + (cp & 0x3FF)); }
			else w[k++] = (char16)cp;
		}
		set_string(&e->value, w, k);
		free(w);
		free(buf);
		e->type = T_STRING;
		end = (char *)q;
	} else if (strcmp(t, "Boolean") == 0) {
		if (strncasecmp(ps->p, "True", 4) == 0) { e->value.i = 1; end = (char *)ps->p + 4; }
		else if (strncasecmp(ps->p, "False", 5) == 0) { e->value.i = 0; end = (char *)ps->p + 5; }
		e->type = T_BOOL;
	} else if (strcmp(t, "Real") == 0 || strcmp(t, "SingleReal") == 0) {
		e->value.d = strtod(ps->p, &end);
		type_from_name(t, strlen(t), &e->type);
	} else if (type_from_name(t, strlen(t), &e->type) && e->type != T_BINARY && e->type != T_CURRENCY) {
		e->value.i = strtoll(ps->p, &end, 10);
	}
	free(t);
	if (!end || end == ps->p) { expr_free(e); ps->error = 1; return NULL; }
	ps->p = end;
	return e;
}

static Expr *parse_primary(Parser *ps)
{
	skip_ws(ps);
	const char *p = ps->p;
	if (*p == '%') return parse_constant(ps);
	if (*p == '{') {
		/* a tuple, {value, ...}, as a tuple comparison's sides are written */
		ps->p++;
		Expr *e = call_new("Tuple", T_BOOL);
		do {
			Expr *a = parse_add(ps);
			if (!a) { expr_free(e); return NULL; }
			add_arg(e, a);
		} while (take_char(ps, ','));
		if (!take_char(ps, '}')) { expr_free(e); ps->error = 1; return NULL; }
		return e;
	}
	if (*p == '(') {
		ps->p++;
		if (take_word(ps, "select")) { ps->error = 1; return NULL; }
		Expr *e = parse_expr(ps);
		if (!e || !take_char(ps, ')')) { expr_free(e); ps->error = 1; return NULL; }
		return e;
	}
	if (*p == '[') {
		char *name = take_group(ps, '[', ']');
		if (!name) return NULL;
		const char *after = ps->p;
		char *t = take_group(ps, '{', '}');
		skip_ws(ps);
		if (t && *ps->p == '{') {
			/* a call: [Name]{Type}{options} */
			ps->p = after;
			Expr *e = parse_call_rest(ps, name);
			free(name); free(t);
			return e;
		}
		if (t && *ps->p == '(') {
			ps->p = after;
			Expr *e = parse_call_rest(ps, name);
			free(name); free(t);
			return e;
		}
		/* a column reference: [id]{Type}[metadata id] */
		Expr *e = expr_new(E_COLUMN);
		e->kind = E_COLUMN;
		char16 id16[64];
		size_t n = strlen(name);
		for (size_t i = 0; i <= n && i < 63; i++) id16[i] = (char16)(unsigned char)name[i];
		id16[n < 63 ? n : 63] = 0;
		e->column = session_column(ps->session, id16);
		/* not a column of the session: a column of the FROM sub-query, bound once that is parsed */
		e->name = name;
		if (!e->column && !t) { expr_free(e); ps->error = 1; return NULL; }
		if (e->column) e->type = e->column->type;
		if (t) { uint32_t declared; if (type_from_name(t, strlen(t), &declared)) e->type = declared; else if (!e->column) ps->error = 1; free(t); }
		skip_ws(ps);
		if (*ps->p == '[') e->meta = take_group(ps, '[', ']');
		return e;
	}
	if (take_word(ps, "null")) {
		Expr *e = expr_new(E_CONST);
		e->kind = E_CONST;
		char *t = take_group(ps, '{', '}');
		e->type = T_INT;
		if (t) { type_from_name(t, strlen(t), &e->type); free(t); }
		return e;
	}
	if (take_word(ps, "true") || take_word(ps, "false")) {
		Expr *e = expr_new(E_CONST);
		e->kind = E_CONST;
		e->type = T_BOOL;
		e->value.valid = 1;
		e->value.i = (ps->p[-1] == 'e' || ps->p[-1] == 'E') && (ps->p[-2] == 'u' || ps->p[-2] == 'U');
		return e;
	}
	if ((*p >= '0' && *p <= '9')) {
		char *end;
		Expr *e = expr_new(E_CONST);
		e->kind = E_CONST;
		e->value.valid = 1;
		long long v = strtoll(p, &end, 10);
		if (*end == '.' || *end == 'e' || *end == 'E') { e->type = T_REAL; e->value.d = strtod(p, &end); }
		else { e->type = T_INT; e->value.i = v; }
		ps->p = end;
		return e;
	}
	if ((*p >= 'A' && *p <= 'Z') || (*p >= 'a' && *p <= 'z') || *p == '_') {
		const char *q = p;
		while ((*q >= 'A' && *q <= 'Z') || (*q >= 'a' && *q <= 'z') || (*q >= '0' && *q <= '9') || *q == '_' || *q == '$') q++;
		char *name = strndup(p, (size_t)(q - p));
		ps->p = q;
		Expr *e = parse_call_rest(ps, name);
		free(name);
		return e;
	}
	ps->error = 1;
	return NULL;
}

static Expr *binary(const char *name, uint32_t type, Expr *l, Expr *r)
{
	Expr *e = call_new(name, type);
	add_arg(e, l);
	add_arg(e, r);
	return e;
}

static int is_real_type(uint32_t t) { return t == T_REAL || t == T_SINGLE; }

static Expr *parse_mul(Parser *ps)
{
	Expr *l = parse_primary(ps);
	while (l) {
		skip_ws(ps);
		char op = *ps->p;
		if (op != '*' && op != '/') break;
		ps->p++;
		Expr *r = parse_primary(ps);
		if (!r) { expr_free(l); return NULL; }
		uint32_t t = (op == '/' || is_real_type(l->type) || is_real_type(r->type)) ? T_REAL : l->type;
		l = binary(op == '*' ? "*" : "/", t, l, r);
	}
	return l;
}

static Expr *parse_add(Parser *ps)
{
	Expr *l = parse_mul(ps);
	while (l) {
		skip_ws(ps);
		char op = *ps->p;
		if (op != '+' && op != '-') break;
		ps->p++;
		Expr *r = parse_mul(ps);
		if (!r) { expr_free(l); return NULL; }
		uint32_t t = (is_real_type(l->type) || is_real_type(r->type)) ? T_REAL : l->type;
		l = binary(op == '+' ? "+" : "-", t, l, r);
	}
	return l;
}

static Expr *parse_cmp(Parser *ps)
{
	Expr *l = parse_add(ps);
	if (!l) return NULL;
	skip_ws(ps);
	if (take_word(ps, "is")) {
		int neg = take_word(ps, "not");
		if (!take_word(ps, "null")) { expr_free(l); ps->error = 1; return NULL; }
		Expr *e = call_new(neg ? "IsNotNull" : "IsNull", T_BOOL);
		add_arg(e, l);
		return e;
	}
	/* x [NOT] IN (value, ...): the call In(x, value, ...) */
	const char *before_not = ps->p;
	int not_in = take_word(ps, "not");
	if (take_word(ps, "in")) {
		Expr *e = call_new("In", T_BOOL);
		add_arg(e, l);
		if (!take_char(ps, '(')) { expr_free(e); ps->error = 1; return NULL; }
		do {
			Expr *v = parse_add(ps);
			if (!v) { expr_free(e); return NULL; }
			add_arg(e, v);
		} while (take_char(ps, ','));
		if (!take_char(ps, ')')) { expr_free(e); ps->error = 1; return NULL; }
		if (!not_in) return e;
		Expr *n = call_new("Not", T_BOOL);
		add_arg(n, e);
		return n;
	}
	ps->p = before_not;
	static const char *const ops[] = { "<=>", "<=", ">=", "!=", "<>", "<", ">", "=", NULL };
	for (int i = 0; ops[i]; i++) {
		size_t n = strlen(ops[i]);
		if (strncmp(ps->p, ops[i], n) == 0) {
			ps->p += n;
			Expr *r = parse_add(ps);
			if (!r) { expr_free(l); return NULL; }
			return binary(strcmp(ops[i], "<>") == 0 ? "!=" : ops[i], T_BOOL, l, r);
		}
	}
	return l;
}

static Expr *parse_not(Parser *ps)
{
	if (take_word(ps, "not")) {
		Expr *a = parse_not(ps);
		if (!a) return NULL;
		Expr *e = call_new("Not", T_BOOL);
		add_arg(e, a);
		return e;
	}
	return parse_cmp(ps);
}

static Expr *parse_and(Parser *ps)
{
	Expr *l = parse_not(ps);
	while (l && take_word(ps, "and")) {
		Expr *r = parse_not(ps);
		if (!r) { expr_free(l); return NULL; }
		l = binary("And", T_BOOL, l, r);
	}
	return l;
}

static Expr *parse_expr(Parser *ps)
{
	Expr *l = parse_and(ps);
	while (l && take_word(ps, "or")) {
		Expr *r = parse_and(ps);
		if (!r) { expr_free(l); return NULL; }
		l = binary("Or", T_BOOL, l, r);
	}
	return l;
}

static void source_free(Source *src);

static void query_free(Query *q)
{
	if (!q) return;
	for (int i = 0; i < q->nitems; i++) expr_free(q->items[i]);
	free(q->items);
	expr_free(q->where);
	for (int i = 0; i < q->ngroups; i++) expr_free(q->groups[i]);
	free(q->groups);
	for (int i = 0; i < q->norders; i++) expr_free(q->orders[i].expr);
	free(q->orders);
	if (q->aliases) for (int i = 0; i < q->nitems; i++) free(q->aliases[i]);
	free(q->aliases);
	source_free(q->src);
	table_free_all(q->computed);
	free(q);
}

/* Binds the column references of e to the columns of a source (a sub-query, join or union), by
 * the names the source gives them (a sub-query's aliases, a table's column ids); 0 where one names
 * neither such a column nor a column of the session. */
static int bind_source_columns(const struct Source *src, Expr *e)
{
	for (int i = 0; i < e->nargs; i++) if (!bind_source_columns(src, e->args[i])) return 0;
	for (int i = 0; i < e->nover; i++) if (!bind_source_columns(src, e->over[i])) return 0;
	if (e->kind != E_COLUMN || !e->name) return 1;
	for (int i = 0; src && i < src->nnames; i++)
		if (src->names[i] && strcmp(src->names[i], e->name) == 0) { e->sub_item = i; return 1; }
	return e->column != NULL;
}

static int bind_sub_columns(const Query *q, Expr *e)
{
	return bind_source_columns(q->src, e);
}

static Query *parse_select(Parser *ps, Session *s);

/* Points the references in a join's condition at the columns of its two sources' tables. */
static void bind_join_results(const Source *src, Expr *e, Table *l, Table *r)
{
	for (int i = 0; i < e->nargs; i++) bind_join_results(src, e->args[i], l, r);
	if (e->kind == E_COLUMN && e->sub_item >= 0) e->column = (e->side ? r : l)->cols[e->sub_item];
}

/* Points the references to the columns of a source (bound by bind_source_columns) at the columns
 * of the table it was computed into. */
static void bind_source_results(Table *t, Expr *e)
{
	for (int i = 0; i < e->nargs; i++) bind_source_results(t, e->args[i]);
	for (int i = 0; i < e->nover; i++) bind_source_results(t, e->over[i]);
	if (e->kind == E_COLUMN && e->sub_item >= 0) e->column = t->cols[e->sub_item];
}

static void bind_sub_results(const Query *q, Expr *e)
{
	bind_source_results(q->src->result, e);
}

/* The query's expressions, as a list for the walks over them all. */
static int query_exprs(const Query *q, Expr ***out)
{
	int n = 0;
	Expr **all = malloc((size_t)(q->nitems + 1 + q->ngroups + q->norders) * sizeof(Expr *));
	for (int i = 0; i < q->nitems; i++) all[n++] = q->items[i];
	if (q->where) all[n++] = q->where;
	for (int i = 0; i < q->ngroups; i++) all[n++] = q->groups[i];
	for (int i = 0; i < q->norders; i++) if (q->orders[i].expr) all[n++] = q->orders[i].expr;
	*out = all;
	return n;
}

static void source_free(Source *src)
{
	if (!src) return;
	query_free(src->sub);
	source_free(src->left);
	source_free(src->right);
	expr_free(src->on);
	for (int i = 0; i < src->nnames; i++) {
		if (src->lexprs) expr_free(src->lexprs[i]);
		if (src->rexprs) expr_free(src->rexprs[i]);
	}
	free(src->lexprs); free(src->rexprs);
	table_free_all(src->computed);
	for (int i = 0; i < src->nnames; i++) free(src->names[i]);
	free(src->names);
	table_free_all(src->result);
	free(src);
}

static void skip_alias(Parser *ps)
{
	if (!take_word(ps, "as")) return;
	skip_ws(ps);
	if (*ps->p == '[') { free(take_group(ps, '[', ']')); return; }
	while ((*ps->p >= 'A' && *ps->p <= 'Z') || (*ps->p >= 'a' && *ps->p <= 'z') || (*ps->p >= '0' && *ps->p <= '9') || *ps->p == '_') ps->p++;
}

/* Binds the column references of a join's condition to the columns of its two sources. */
static int bind_join_columns(const Source *src, Expr *e)
{
	for (int i = 0; i < e->nargs; i++) if (!bind_join_columns(src, e->args[i])) return 0;
	if (e->kind != E_COLUMN || !e->name) return 1;
	for (int i = 0; i < src->nnames; i++)
		if (src->names[i] && strcmp(src->names[i], e->name) == 0) {
			e->sub_item = i < src->left->nnames ? i : i - src->left->nnames;
			e->side = i >= src->left->nnames;
			return 1;
		}
	return 0;
}

/* An alias, [name] or a word; NULL when none comes next. */
static char *take_name(Parser *ps)
{
	skip_ws(ps);
	if (*ps->p == '[') return take_group(ps, '[', ']');
	const char *a = ps->p;
	while ((*ps->p >= 'A' && *ps->p <= 'Z') || (*ps->p >= 'a' && *ps->p <= 'z') || (*ps->p >= '0' && *ps->p <= '9') || *ps->p == '_') ps->p++;
	return ps->p == a ? NULL : strndup(a, (size_t)(ps->p - a));
}

/* A FROM source: [table id] [AS alias], (SELECT ...) [AS alias], (source kind JOIN source
 * [ON condition]), (source UNIONALL|UNION source ON (left, right) AS [column], ...) or
 * INLINETABLE({value, ...} AS [column], ...). */
static Source *parse_source(Parser *ps, Session *s)
{
	Source *src = calloc(1, sizeof(Source));
	src->session = s;
	skip_ws(ps);
	if (take_word(ps, "inlinetable")) {
		/* columns of constants, each {value, ...} AS [column] */
		src->kind = SRC_INLINE;
		if (!take_char(ps, '(')) goto fail;
		do {
			skip_ws(ps);
			if (*ps->p != '{') goto fail;
			Expr *column = parse_primary(ps);
			if (!column) goto fail;
			src->lexprs = realloc(src->lexprs, (size_t)(src->nnames + 1) * sizeof(Expr *));
			src->names = realloc(src->names, (size_t)(src->nnames + 2) * sizeof(char *));
			src->lexprs[src->nnames] = column;
			src->names[src->nnames] = NULL;
			src->names[src->nnames + 1] = NULL;
			src->nnames++;
			if (!take_word(ps, "as") || !(src->names[src->nnames - 1] = take_name(ps))) goto fail;
		} while (take_char(ps, ','));
		if (!take_char(ps, ')')) goto fail;
		skip_alias(ps);
		return src;
	}
	if (take_char(ps, '(')) {
		const char *at = ps->p;
		if (take_word(ps, "select")) {
			ps->p = at;
			src->kind = SRC_SUB;
			if (!(src->sub = parse_select(ps, s)) || !take_char(ps, ')')) goto fail;
			skip_alias(ps);
			src->nnames = src->sub->nitems;
			src->names = calloc((size_t)src->nnames + 1, sizeof(char *));
			for (int i = 0; i < src->nnames; i++) src->names[i] = src->sub->aliases[i] ? strdup(src->sub->aliases[i]) : NULL;
			return src;
		}
		if (!(src->left = parse_source(ps, s))) goto fail;
		if (take_word(ps, "unionall") || (take_word(ps, "union") && (src->distinct = 1))) {
			/* the rows of both sources, each result column from an expression of each side's columns */
			src->kind = SRC_UNION;
			if (!(src->right = parse_source(ps, s)) || !take_word(ps, "on")) goto fail;
			do {
				Expr *l, *r;
				if (!take_char(ps, '(')) goto fail;
				if (!(l = parse_expr(ps))) goto fail;
				if (!take_char(ps, ',') || !(r = parse_expr(ps))) { expr_free(l); goto fail; }
				src->lexprs = realloc(src->lexprs, (size_t)(src->nnames + 1) * sizeof(Expr *));
				src->rexprs = realloc(src->rexprs, (size_t)(src->nnames + 1) * sizeof(Expr *));
				src->names = realloc(src->names, (size_t)(src->nnames + 2) * sizeof(char *));
				src->lexprs[src->nnames] = l;
				src->rexprs[src->nnames] = r;
				src->names[src->nnames] = NULL;
				src->names[src->nnames + 1] = NULL;
				src->nnames++;
				if (!bind_source_columns(src->left, l) || !bind_source_columns(src->right, r)) goto fail;
				if (!take_char(ps, ')') || !take_word(ps, "as") || !(src->names[src->nnames - 1] = take_name(ps))) goto fail;
			} while (take_char(ps, ','));
			if (!take_char(ps, ')')) goto fail;
			skip_alias(ps);
			return src;
		}
		src->kind = SRC_JOIN;
		static const struct { const char *words[3]; int join; } kinds[] = {
			{ { "inner", NULL }, J_INNER }, { { "left", "outer" }, J_LEFT }, { { "right", "outer" }, J_RIGHT },
			{ { "full", "outer" }, J_FULL }, { { "cross", NULL }, J_CROSS }, { { "left", "single", "match" }, J_LEFT_SINGLE },
			{ { "right", "single", "match" }, J_RIGHT_SINGLE } };
		src->join = -1;
		for (size_t k = 0; k < sizeof kinds / sizeof kinds[0] && src->join < 0; k++) {
			const char *before = ps->p;
			int all = 1;
			for (int w = 0; w < 3 && kinds[k].words[w] && all; w++) all = take_word(ps, kinds[k].words[w]);
			if (all && take_word(ps, "join")) src->join = kinds[k].join;
			else ps->p = before;
		}
		if (src->join < 0 || !(src->right = parse_source(ps, s))) goto fail;
		src->nnames = src->left->nnames + src->right->nnames;
		src->names = calloc((size_t)src->nnames + 1, sizeof(char *));
		for (int i = 0; i < src->left->nnames; i++) src->names[i] = src->left->names[i] ? strdup(src->left->names[i]) : NULL;
		for (int i = 0; i < src->right->nnames; i++) src->names[src->left->nnames + i] = src->right->names[i] ? strdup(src->right->names[i]) : NULL;
		if (take_word(ps, "on") && (!(src->on = parse_expr(ps)) || !bind_join_columns(src, src->on))) goto fail;
		if (!take_char(ps, ')')) goto fail;
		skip_alias(ps);
		return src;
	}
	char *table = take_group(ps, '[', ']');
	if (!table) goto fail;
	char16 id16[64];
	size_t n = strlen(table);
	for (size_t i = 0; i <= n && i < 63; i++) id16[i] = (char16)(unsigned char)table[i];
	id16[n < 63 ? n : 63] = 0;
	free(table);
	src->kind = SRC_TABLE;
	if (!(src->table = session_table(s, id16))) goto fail;
	skip_alias(ps);
	src->nnames = (int)src->table->ncols;
	src->names = calloc((size_t)src->nnames + 1, sizeof(char *));
	for (int i = 0; i < src->nnames; i++) src->names[i] = strdup(src->table->cols[i]->id);
	return src;
fail:
	ps->error = 1;
	source_free(src);
	return NULL;
}

static int is_aggregate(const char *name);
static int has_aggregate(const Expr *e);

/* Whether e takes a value of its row outside any aggregation: a column, or the row's index. */
static int row_level(const Expr *e)
{
	if (e->kind == E_COLUMN) return 1;
	if (e->kind != E_CALL || is_aggregate(e->name)) return 0;
	if (!strcmp(e->name, "_InternalRowIndex") || !strcmp(e->name, "RowId") || !strcmp(e->name, "BaseRowId")) return 1;
	for (int i = 0; i < e->nargs; i++) if (row_level(e->args[i])) return 1;
	return 0;
}

/* SELECT ... up to the end of the query or of a sub-query. */
static Query *parse_select(Parser *ps_, Session *s)
{
	Parser ps = *ps_;
	Query *q = calloc(1, sizeof(Query));
	char **aliases = NULL;   /* the items' aliases, which ORDER BY and an outer query name */
	q->session = s;
	if (!take_word(&ps, "select")) goto fail;
	take_word(&ps, "cached");
	if (take_word(&ps, "notaggregated")) q->smeared = 1;
	else take_word(&ps, "aggregated");
	if (take_word(&ps, "distinct")) q->distinct = 1;
	q->top = -1;
	if (take_word(&ps, "top")) {
		char *end;
		if (!take_char(&ps, '(')) goto fail;
		skip_ws(&ps);
		q->top = strtoll(ps.p, &end, 10);
		if (end == ps.p || q->top < 0) goto fail;
		ps.p = end;
		if (!take_char(&ps, ')')) goto fail;
	}
	do {
		Expr *e = parse_expr(&ps);
		if (!e) goto fail;
		q->items = realloc(q->items, (size_t)(q->nitems + 1) * sizeof(Expr *));
		q->items[q->nitems++] = e;
		aliases = realloc(aliases, (size_t)q->nitems * sizeof(char *));
		aliases[q->nitems - 1] = NULL;
		if (take_word(&ps, "as")) {
			skip_ws(&ps);
			char *alias = *ps.p == '[' ? take_group(&ps, '[', ']') : NULL;
			if (!alias) {
				const char *a = ps.p;
				while ((*ps.p >= 'A' && *ps.p <= 'Z') || (*ps.p >= 'a' && *ps.p <= 'z') || (*ps.p >= '0' && *ps.p <= '9') || *ps.p == '_') ps.p++;
				if (ps.p == a) goto fail;
				alias = strndup(a, (size_t)(ps.p - a));
			}
			aliases[q->nitems - 1] = alias;
		}
	} while (take_char(&ps, ','));
	q->aliases = aliases;
	if (!take_word(&ps, "from")) goto fail;
	q->src = parse_source(&ps, s);
	if (!q->src) goto fail;
	if (q->src->kind == SRC_TABLE) {
		/* a table of the session: the query reads it directly */
		q->from = q->src->table;
		source_free(q->src);
		q->src = NULL;
	}
	if (take_word(&ps, "where")) {
		q->where = parse_expr(&ps);
		if (!q->where) goto fail;
	}
	if (take_word(&ps, "group")) {
		if (!take_word(&ps, "by")) goto fail;
		do {
			Expr *e = parse_expr(&ps);
			if (!e) goto fail;
			q->groups = realloc(q->groups, (size_t)(q->ngroups + 1) * sizeof(Expr *));
			q->groups[q->ngroups++] = e;
		} while (take_char(&ps, ','));
	}
	if (take_word(&ps, "order")) {
		if (!take_word(&ps, "by")) goto fail;
		do {
			struct Order o = { -1, NULL, 0 };
			skip_ws(&ps);
			if (*ps.p == '[') {
				/* a result column by its alias: [alias]{Type} */
				const char *at = ps.p;
				char *name = take_group(&ps, '[', ']');
				for (int i = 0; name && i < q->nitems && o.item < 0; i++)
					if (aliases[i] && strcmp(aliases[i], name) == 0) o.item = i;
				free(name);
				if (o.item >= 0) { skip_ws(&ps); if (*ps.p == '{') free(take_group(&ps, '{', '}')); }
				else ps.p = at;
			}
			if (o.item < 0 && !(o.expr = parse_expr(&ps))) goto fail;
			if (take_word(&ps, "desc")) o.desc = 1;
			else take_word(&ps, "asc");
			q->orders = realloc(q->orders, (size_t)(q->norders + 1) * sizeof(struct Order));
			q->orders[q->norders++] = o;
		} while (take_char(&ps, ','));
	}
	if (ps.error) goto fail;
	/* without GROUP BY, an item that compares a row's value with an aggregation (e.g. a rule's
	 * NthLargest(x, n) <= x) is computed for each row, the aggregation over all rows, as
	 * NOTAGGREGATED does */
	for (int i = 0; i < q->nitems && !q->ngroups; i++) if (has_aggregate(q->items[i]) && row_level(q->items[i])) q->smeared = 1;
	Expr **all;
	int nall = query_exprs(q, &all), bound = 1;
	for (int i = 0; i < nall && bound; i++) bound = bind_sub_columns(q, all[i]);
	free(all);
	if (!bound) goto fail;
	ps_->p = ps.p;
	return q;
fail:
	if (aliases && !q->aliases) { for (int i = 0; i < q->nitems; i++) free(aliases[i]); free(aliases); }
	ps_->error = 1;
	query_free(q);
	return NULL;
}

static Query *parse_query(Session *s, const char *text)
{
	Parser ps = { s, text, 0 };
	/* "create view": the result becomes a table of the session (QueryExecutorCreateView) */
	if (take_word(&ps, "create") && !take_word(&ps, "view")) return NULL;
	Query *q = parse_select(&ps, s);
	if (!q) return NULL;
	skip_ws(&ps);
	if (*ps.p || ps.error) { query_free(q); return NULL; }
	return q;
}


/* ---- evaluation ---- */

static double as_real(uint32_t type, const Value *v)
{
	switch (type) {
	case T_REAL: case T_SINGLE: return v->d;
	case T_CURRENCY: {
		double m = (double)v->m.lo64 + (double)v->m.hi32 * 18446744073709551616.0;
		for (int i = 0; i < v->m.scale; i++) m /= 10.0;
		return v->m.sign ? -m : m;
	}
	default: return (double)v->i;
	}
}

static int is_aggregate(const char *name)
{
	static const char *const names[] = { "Count", "Sum", "Min", "Max", "Avg", "UniqueCount", "First", "AllIn",
		"Median", "Q1", "Q3", "P10", "P90", "IQR", "Range", "Var", "StdDev", "StdErr", "Product", "CountBig", "Last",
		"MostCommon", "Concatenate", "UniqueConcatenate", "Percentile", "TrimmedMean", "NthLargest", "NthSmallest", "LAV", "UAV", "LIF",
		"UIF", "LOF", "UOF", "Outliers", "PctOutliers", "HasInvalidRows", "_InternalDistinctValueCount", "_InternalDistinctValueCountLowerBound",
		"_InternalDistinctValueCountUpperBound", NULL };
	for (int i = 0; names[i]; i++) if (strcmp(names[i], name) == 0) return 1;
	return 0;
}

static int has_aggregate(const Expr *e)
{
	if (e->kind == E_CALL && is_aggregate(e->name)) return 1;
	for (int i = 0; i < e->nargs; i++) if (has_aggregate(e->args[i])) return 1;
	return 0;
}

/* Compares two valid values of one expression type: -1, 0 or 1. */
static int compare_values(uint32_t type, const Value *a, const Value *b)
{
	if (type == T_STRING || type == T_BINARY) {
		uint32_t n = a->s.n < b->s.n ? a->s.n : b->s.n;
		int c = type == T_STRING ? 0 : memcmp(a->s.p, b->s.p, n);
		if (type == T_STRING)
			for (uint32_t i = 0; i < n && !c; i++) c = ((char16 *)a->s.p)[i] < ((char16 *)b->s.p)[i] ? -1 : ((char16 *)a->s.p)[i] > ((char16 *)b->s.p)[i];
		if (c) return c < 0 ? -1 : 1;
		return a->s.n < b->s.n ? -1 : a->s.n > b->s.n;
	}
	if (type == T_REAL || type == T_SINGLE || type == T_CURRENCY) {
		double x = as_real(type, a), y = as_real(type, b);
		return x < y ? -1 : x > y;
	}
	return a->i < b->i ? -1 : a->i > b->i;
}

static int eval(const Expr *e, const Table *t, uint64_t row, Value *out, int *failed);

/* A value converted to the type `to` (numbers between the numeric types). */
static void convert(uint32_t from, const Value *v, uint32_t to, Value *out)
{
	*out = *v;
	if (!v->valid || from == to) return;
	if (to == T_REAL || to == T_SINGLE) out->d = as_real(from, v);
	else if (to == T_INT || to == T_LONG) out->i = (from == T_REAL || from == T_SINGLE || from == T_CURRENCY) ? (int64_t)as_real(from, v) : v->i;
}

static void format_value(const struct Formatter *f, uint32_t type, const Value *v, Value *out);

static int eval_call(const Expr *e, const Table *t, uint64_t row, Value *out, int *failed)
{
	Value a = { 0 }, b = { 0 };
	const char *n = e->name;
	memset(out, 0, sizeof *out);
	if (!strcmp(n, "If")) {
		/* If(condition, value, condition, value, ..., [otherwise]) */
		int i = 0;
		for (; i + 1 < e->nargs; i += 2) {
			Value c;
			if (!eval(e->args[i], t, row, &c, failed)) return 0;
			if (c.valid && c.i) return eval(e->args[i + 1], t, row, out, failed);
		}
		if (i < e->nargs) return eval(e->args[i], t, row, out, failed);
		return 1;
	}
	if (!strcmp(n, "_InternalRowIndex") && e->nargs == 0) {
		/* the row's index in the table the query reads */
		out->valid = 1; out->i = (int64_t)row;
		return 1;
	}
	if ((!strcmp(n, "RowId") || !strcmp(n, "BaseRowId")) && e->nargs == 0) {
		/* the row's number in the table the query reads, from 1 (as its callers count rows up to
		 * a number with RowId() <= n) */
		out->valid = 1; out->i = (int64_t)row + 1;
		return 1;
	}
	if (!strcmp(n, "NodeId") && e->nargs >= 1) {
		/* the hierarchy node of the row's level values in the sorted hierarchy table it reads: the
		 * number of changes of those values over the rows before it (rows of one node are adjacent) */
		out->valid = 1; out->i = 0;
		for (uint64_t r = 1; r <= row; r++) {
			int same = 1;
			for (int k = 0; k < e->nargs && same; k++) {
				Value p, c;
				uint32_t tk = e->args[k]->type;
				if (!eval(e->args[k], t, r - 1, &p, failed)) return 0;
				if (!eval(e->args[k], t, r, &c, failed)) { value_free(tk, &p); return 0; }
				same = (!p.valid || !c.valid) ? p.valid == c.valid : compare_values(tk, &p, &c) == 0;
				value_free(tk, &p); value_free(tk, &c);
			}
			if (!same) out->i++;
		}
		return 1;
	}
	if (!strcmp(n, "RowMin") || !strcmp(n, "RowMax")) {
		/* the least (RowMin) or greatest (RowMax) of the arguments that have a value */
		for (int i = 0; i < e->nargs; i++) {
			Value v;
			if (!eval(e->args[i], t, row, &v, failed)) return 0;
			if (!v.valid) continue;
			double x = as_real(e->args[i]->type, &v);
			if (!out->valid || (n[4] == 'i' ? x < out->d : x > out->d)) { out->valid = 1; out->d = x; }
		}
		return 1;
	}
	if ((!strcmp(n, "RowConcatenate") || !strcmp(n, "Row&")) && e->type == T_STRING) {
		/* the arguments' texts one after the other: Concatenate takes an empty value as no text,
		 * & gives none where an argument has none */
		size_t len = 0, cap = 16;
		char16 *w = malloc(cap * sizeof(char16));
		int empty = 0;
		for (int i = 0; i < e->nargs && !empty; i++) {
			Value v;
			if (e->args[i]->type != T_STRING) { free(w); *failed = 1; return 0; }
			if (!eval(e->args[i], t, row, &v, failed)) { free(w); return 0; }
			if (!v.valid) { empty = n[3] == '&'; continue; }
			if (len + v.s.n > cap) { cap = (len + v.s.n) * 2; w = realloc(w, cap * sizeof(char16)); }
			memcpy(w + len, v.s.p, v.s.n * sizeof(char16));
			len += v.s.n;
			value_free(T_STRING, &v);
		}
		if (!empty) set_string(out, w, len);
		free(w);
		return 1;
	}
	if (!strcmp(n, "NumericValue") && e->nargs == 1) {
		/* a number's value as a real */
		if (!eval(e->args[0], t, row, &a, failed)) return 0;
		if (a.valid && e->args[0]->type != T_STRING && e->args[0]->type != T_BINARY) { out->valid = 1; out->d = as_real(e->args[0]->type, &a); }
		value_free(e->args[0]->type, &a);
		return 1;
	}
	if ((!strcmp(n, "MinStack") || !strcmp(n, "MaxStack") || !strcmp(n, "MinWaterfallStack") || !strcmp(n, "MaxWaterfallStack")) && e->nargs >= 1) {
		/* MinStack/MaxStack(y, g...): the bottom and top of the row's bar segment when the values
		 * of the earlier rows of its group (equal g...) are stacked, positive values upwards from 0
		 * and negative ones downwards; MinWaterfallStack/MaxWaterfallStack: the bottom and top of
		 * the step from the running total of the earlier rows' values to that total with the
		 * row's; no value where y has none */
		int waterfall = n[3] == 'W';
		Value y;
		uint32_t ty = e->args[0]->type;
		if (!eval(e->args[0], t, row, &y, failed)) return 0;
		if (!y.valid) return 1;
		double v = as_real(ty, &y), pos = 0, neg = 0;
		for (uint64_t r = 0; r < row; r++) {
			int same = 1;
			for (int k = 1; k < e->nargs && same; k++) {
				Value p, c;
				uint32_t tk = e->args[k]->type;
				if (!eval(e->args[k], t, r, &p, failed)) return 0;
				if (!eval(e->args[k], t, row, &c, failed)) { value_free(tk, &p); return 0; }
				same = (!p.valid || !c.valid) ? p.valid == c.valid : compare_values(tk, &p, &c) == 0;
				value_free(tk, &p); value_free(tk, &c);
			}
			Value w;
			if (!same) continue;
			if (!eval(e->args[0], t, r, &w, failed)) return 0;
			if (w.valid) { double x = as_real(ty, &w); if (x >= 0 || waterfall) pos += x; else neg += x; }
		}
		double lo = v >= 0 ? pos : neg + v, hi = v >= 0 ? pos + v : neg;
		if (waterfall) { lo = v >= 0 ? pos : pos + v; hi = v >= 0 ? pos + v : pos; }
		out->valid = 1; out->d = n[1] == 'i' ? lo : hi;
		return 1;
	}
	if ((!strcmp(n, "DenseRank") || !strcmp(n, "_InternalCategoryIndex")) && e->nargs >= 1) {
		/* DenseRank(x[, "asc"|"desc"]): 1 + the number of distinct values of x over the rows that
		 * come before the row's value in that order; no rank where the row has no value.
		 * _InternalCategoryIndex(x): the same rank from 0, renumbering the categories present */
		Value x;
		uint32_t tx = e->args[0]->type;
		int desc = 0;
		if (e->nargs >= 2 && e->args[1]->kind == E_CONST && e->args[1]->type == T_STRING && e->args[1]->value.valid) {
			char *order = u16_to_utf8(e->args[1]->value.s.p, e->args[1]->value.s.n);
			desc = !strcmp(order, "desc") || !strcmp(order, "DESC");
			free(order);
		}
		if (!eval(e->args[0], t, row, &x, failed)) return 0;
		if (!x.valid) return 1;
		uint64_t rows = table_rows(t), ncap = 0, nseen = 0;
		Value *seen = NULL;
		for (uint64_t r = 0; r < rows; r++) {
			Value v;
			if (!eval(e->args[0], t, r, &v, failed)) { for (uint64_t k = 0; k < nseen; k++) value_free(tx, &seen[k]); free(seen); value_free(tx, &x); return 0; }
			int c = v.valid ? compare_values(tx, &v, &x) : 0;
			int before = v.valid && (desc ? c > 0 : c < 0), known = 0;
			for (uint64_t k = 0; before && k < nseen && !known; k++) known = compare_values(tx, &seen[k], &v) == 0;
			if (before && !known) {
				if (nseen == ncap) { ncap = ncap ? ncap * 2 : 16; seen = realloc(seen, ncap * sizeof *seen); }
				seen[nseen++] = v;
			} else value_free(tx, &v);
		}
		out->valid = 1; out->i = (int64_t)nseen + (n[0] == 'D' ? 1 : 0);
		for (uint64_t k = 0; k < nseen; k++) value_free(tx, &seen[k]);
		free(seen); value_free(tx, &x);
		return 1;
	}
	if (!strcmp(n, "In") && e->nargs >= 1 && e->args[0]->kind == E_CALL && !strcmp(e->args[0]->name, "Tuple")) {
		/* {x, y, ...} IN ({a, b, ...}, ...): whether a tuple of the list equals the first,
		 * value by value (two empty values equal) */
		const Expr *x = e->args[0];
		out->valid = 1;
		for (int i = 1; i < e->nargs && !out->i; i++) {
			const Expr *c = e->args[i];
			if (c->kind != E_CALL || strcmp(c->name, "Tuple") || c->nargs != x->nargs) continue;
			int equal = 1;
			for (int k = 0; k < x->nargs && equal; k++) {
				Value a2, b2;
				if (!eval(x->args[k], t, row, &a2, failed)) return 0;
				if (!eval(c->args[k], t, row, &b2, failed)) { value_free(x->args[k]->type, &a2); return 0; }
				uint32_t ta2 = x->args[k]->type, tb2 = c->args[k]->type;
				if (!a2.valid || !b2.valid) equal = a2.valid == b2.valid;
				else equal = ta2 == tb2 ? compare_values(ta2, &a2, &b2) == 0 : as_real(ta2, &a2) == as_real(tb2, &b2);
				value_free(ta2, &a2); value_free(tb2, &b2);
			}
			out->i = equal;
		}
		return 1;
	}
	if (!strcmp(n, "In") && e->nargs >= 1) {
		/* whether the first value is one of the others; no value where the first has none */
		Value x;
		if (!eval(e->args[0], t, row, &x, failed)) return 0;
		if (!x.valid) return 1;
		out->valid = 1;
		for (int i = 1; i < e->nargs && !out->i; i++) {
			Value v;
			if (!eval(e->args[i], t, row, &v, failed)) { value_free(e->args[0]->type, &x); return 0; }
			uint32_t tx = e->args[0]->type, tv = e->args[i]->type;
			if (v.valid) out->i = tx == tv ? compare_values(tx, &x, &v) == 0 : as_real(tx, &x) == as_real(tv, &v);
			value_free(tv, &v);
		}
		value_free(e->args[0]->type, &x);
		return 1;
	}
	if (!strcmp(n, "$BigAnd") || !strcmp(n, "$BigOr")) {
		/* the AND ($BigAnd) or OR ($BigOr) of all the arguments, in SQL's three-valued logic */
		int and = n[4] == 'A', unknown = 0;
		out->valid = 1; out->i = and;
		for (int i = 0; i < e->nargs; i++) {
			Value v;
			if (!eval(e->args[i], t, row, &v, failed)) return 0;
			if (!v.valid) unknown = 1;
			else if ((v.i != 0) != and) { out->i = !and; return 1; }
		}
		out->valid = !unknown;
		return 1;
	}
	if ((!strcmp(n, "Format") || !strcmp(n, "FormatValidOnly")) && e->nargs == 1 && e->type == T_STRING) {
		/* the argument's value as text, by the formatter that its metadata names; FormatValidOnly
		 * gives an empty value no text */
		if (!e->formatter) { *failed = 1; return 0; }
		if (!eval(e->args[0], t, row, &a, failed)) return 0;
		if (a.valid || strcmp(n, "FormatValidOnly")) format_value(e->formatter, e->args[0]->type, &a, out);
		value_free(e->args[0]->type, &a);
		return 1;
	}
	if (!strcmp(n, "SN") && e->nargs == 2) {
		/* the first value, or the second where the first has none */
		if (!eval(e->args[0], t, row, out, failed)) return 0;
		if (out->valid) return 1;
		return eval(e->args[1], t, row, out, failed);
	}
	if (e->nargs >= 1 && !eval(e->args[0], t, row, &a, failed)) return 0;
	if (e->nargs >= 2 && !eval(e->args[1], t, row, &b, failed)) return 0;
	uint32_t ta = e->nargs >= 1 ? e->args[0]->type : 0, tb = e->nargs >= 2 ? e->args[1]->type : 0;
	if (strcmp(n, "IsNull") == 0) { out->valid = 1; out->i = !a.valid; return 1; }
	if (strcmp(n, "IsNotNull") == 0) { out->valid = 1; out->i = a.valid; return 1; }
	if (strcmp(n, "And") == 0 || strcmp(n, "Or") == 0) {
		int and = n[0] == 'A';
		/* SQL's three-valued logic */
		if (a.valid && b.valid) { out->valid = 1; out->i = and ? (a.i && b.i) : (a.i || b.i); }
		else if (and && ((a.valid && !a.i) || (b.valid && !b.i))) { out->valid = 1; out->i = 0; }
		else if (!and && ((a.valid && a.i) || (b.valid && b.i))) { out->valid = 1; out->i = 1; }
		return 1;
	}
	if (strcmp(n, "Not") == 0) { out->valid = a.valid; out->i = !a.i; return 1; }
	if (e->nargs == 2 && !strcmp(n, "<=>")) {
		/* equal, where two empty values are equal too */
		out->valid = 1;
		if (!a.valid || !b.valid) out->i = a.valid == b.valid;
		else if (ta == tb) out->i = compare_values(ta, &a, &b) == 0;
		else out->i = as_real(ta, &a) == as_real(tb, &b);
		value_free(ta, &a); value_free(tb, &b);
		return 1;
	}
	if (e->nargs == 2 && (!strcmp(n, "<") || !strcmp(n, "<=") || !strcmp(n, ">") || !strcmp(n, ">=") || !strcmp(n, "=") || !strcmp(n, "!="))) {
		if (!a.valid || !b.valid) return 1;
		int c;
		if (ta == tb) c = compare_values(ta, &a, &b);
		else { double x = as_real(ta, &a), y = as_real(tb, &b); c = x < y ? -1 : x > y; }
		out->valid = 1;
		if (!strcmp(n, "<")) out->i = c < 0;
		else if (!strcmp(n, "<=")) out->i = c <= 0;
		else if (!strcmp(n, ">")) out->i = c > 0;
		else if (!strcmp(n, ">=")) out->i = c >= 0;
		else if (!strcmp(n, "=")) out->i = c == 0;
		else out->i = c != 0;
		return 1;
	}
	if (e->nargs == 2 && (!strcmp(n, "+") || !strcmp(n, "-") || !strcmp(n, "*") || !strcmp(n, "/"))) {
		if (e->type == T_STRING && n[0] == '+') {
			/* string concatenation */
			if (!a.valid || !b.valid) return 1;
			char16 *w = malloc(((size_t)a.s.n + b.s.n + 1) * sizeof(char16));
			memcpy(w, a.s.p, a.s.n * sizeof(char16));
			memcpy(w + a.s.n, b.s.p, b.s.n * sizeof(char16));
			set_string(out, w, (size_t)a.s.n + b.s.n);
			free(w);
			return 1;
		}
		if (!a.valid || !b.valid) return 1;
		if (e->type == T_REAL || e->type == T_SINGLE) {
			double x = as_real(ta, &a), y = as_real(tb, &b), r;
			switch (n[0]) { case '+': r = x + y; break; case '-': r = x - y; break; case '*': r = x * y; break; default: r = x / y; }
			if (isnan(r) || isinf(r)) return 1;  /* 0/0 and x/0 give no value */
			out->valid = 1; out->d = r;
			return 1;
		}
		if (e->type == T_INT || e->type == T_LONG || e->type == T_TIMESPAN || e->type == T_DATETIME || e->type == T_DATE || e->type == T_TIME) {
			int64_t x = a.i, y = b.i, r;
			switch (n[0]) { case '+': r = x + y; break; case '-': r = x - y; break; case '*': r = x * y; break; default: if (!y) return 1; r = x / y; }
			if (e->type == T_INT && (r > INT32_MAX || r < INT32_MIN)) return 1;
			out->valid = 1; out->i = r;
			return 1;
		}
	}
	if (e->nargs == 1 && (!strcmp(n, "Cast") || !strcmp(n, "Real") || !strcmp(n, "Integer") || !strcmp(n, "LongInteger") || !strcmp(n, "SingleReal"))
		&& ta != T_STRING && ta != T_BINARY && e->type != T_STRING && e->type != T_BINARY && e->type != T_CURRENCY && ta != T_CURRENCY) {
		/* a cast between the numeric types (and booleans, dates and times as numbers) */
		convert(ta, &a, e->type, out);
		return 1;
	}
	if (e->nargs == 1 && !strcmp(n, "Cast") && ta == T_STRING && (e->type == T_INT || e->type == T_LONG || e->type == T_REAL || e->type == T_SINGLE)) {
		/* text to a number: null where the text is no number of that type */
		if (!a.valid) return 1;
		char *text = u16_to_utf8(a.s.p, a.s.n), *end = NULL, *p = text;
		value_free(ta, &a);
		while (*p == ' ') p++;
		errno = 0;
		if (e->type == T_REAL || e->type == T_SINGLE) { out->d = strtod(p, &end); }
		else { long long x = strtoll(p, &end, 10); out->i = x; if (e->type == T_INT && (x > INT32_MAX || x < INT32_MIN)) errno = ERANGE; }
		while (end && *end == ' ') end++;
		out->valid = end && end != p && *end == 0 && errno == 0;
		free(text);
		return 1;
	}
	if (e->nargs == 1 && !strcmp(n, "Abs") && a.valid) {
		out->valid = 1;
		if (is_real_type(e->type)) out->d = fabs(as_real(ta, &a)); else out->i = a.i < 0 ? -a.i : a.i;
		return 1;
	}
	if (e->nargs == 2 && !strcmp(n, "Round")) {
		/* Round(x, digits): half away from zero, to the left of the point for negative digits;
		 * digits beyond 15 either way give no value */
		if (!a.valid || !b.valid) return 1;
		double digits = as_real(tb, &b);
		if (digits < -15 || digits > 15) return 1;
		double scale = pow(10.0, fabs(trunc(digits))), x = as_real(ta, &a);
		double r = digits < 0 ? round(x / scale) * scale : round(x * scale) / scale;
		if (isnan(r) || isinf(r)) return 1;
		Value v = { .d = r, .valid = 1 };
		convert(T_REAL, &v, e->type, out);
		return 1;
	}
	if (e->nargs == 1 && !strcmp(n, "Sqrt")) {
		if (!a.valid) return 1;
		double x = as_real(ta, &a);
		if (x < 0) return 1;
		out->valid = 1; out->d = sqrt(x);
		return 1;
	}
	if (e->nargs == 2 && !strcmp(n, "Power")) {
		if (!a.valid || !b.valid) return 1;
		double r = pow(as_real(ta, &a), as_real(tb, &b));
		if (isnan(r) || isinf(r)) return 1;
		out->valid = 1; out->d = r;
		return 1;
	}
	if (e->nargs == 2 && (!strcmp(n, "~=") || !strcmp(n, "~=CI")) && ta == T_STRING && tb == T_STRING) {
		/* a regular expression match, ~=CI ignoring case */
		if (!a.valid || !b.valid) { value_free(ta, &a); value_free(tb, &b); return 1; }
		char *text = u16_to_utf8(a.s.p, a.s.n), *pattern = u16_to_utf8(b.s.p, b.s.n);
		regex_t re;
		int ok = regcomp(&re, pattern, REG_EXTENDED | REG_NOSUB | (n[2] == 'C' ? REG_ICASE : 0)) == 0;
		if (ok) { out->valid = 1; out->i = regexec(&re, text, 0, NULL, 0) == 0; regfree(&re); }
		free(text); free(pattern); value_free(ta, &a); value_free(tb, &b);
		return 1;
	}
	if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: the method %s is not held\n", n);
	*failed = 1;
	return 0;
}

/* While a join's condition is evaluated for a pair of rows: the right source's row. */
static __thread uint64_t join_right_row;

/* Evaluates a row expression; 0 when the engine can't. A string result is a copy the caller frees. */
static int eval(const Expr *e, const Table *t, uint64_t row, Value *out, int *failed)
{
	(void)t;
	switch (e->kind) {
	case E_CONST:
		*out = e->value;
		if ((e->type == T_STRING || e->type == T_BINARY) && out->valid) {
			if (e->type == T_STRING) set_string(out, e->value.s.p, e->value.s.n);
			else { out->s.p = malloc(e->value.s.n ? e->value.s.n : 1); memcpy(out->s.p, e->value.s.p, e->value.s.n); }
		}
		return 1;
	case E_COLUMN: {
		if (e->side) row = join_right_row;
		Value v = row < e->column->rows ? e->column->v[row] : (Value){ 0 };
		convert(e->column->type, &v, e->type, out);
		if (out->valid && e->column->type == T_STRING) set_string(out, v.s.p, v.s.n);
		else if (out->valid && e->column->type == T_BINARY) { out->s.p = malloc(v.s.n ? v.s.n : 1); memcpy(out->s.p, v.s.p, v.s.n); }
		return 1;
	}
	default:
		return eval_call(e, t, row, out, failed);
	}
}

static int row_selected(const Query *q, uint64_t row, int *failed)
{
	if (!q->where) return 1;
	Value w;
	if (!eval(q->where, q->from, row, &w, failed)) return 0;
	return w.valid && w.i;
}

/* The rows aggregations run over: a group's rows while a group is evaluated (selected already),
 * else the selected rows of the table. The k-th of them in *row; 0 where row k is not selected. */
static uint64_t scope_count(const Query *q)
{
	return q->subset ? q->nsubset : table_rows(q->from);
}

static int scope_row(const Query *q, uint64_t k, uint64_t *row, int *failed)
{
	if (q->subset) { *row = q->subset[k]; return 1; }
	*row = k;
	return row_selected(q, k, failed);
}

/* The row a plain (not aggregated) value of an aggregated row is taken from: the group's first. */
static uint64_t scope_first(const Query *q)
{
	return q->subset && q->nsubset ? q->subset[0] : 0;
}

static uint32_t sort_type;

static int sort_compare(const void *x, const void *y)
{
	return compare_values(sort_type, x, y);
}

/* The valid values of an expression over the selected rows (all rows of its column's table when
 * rows is given), sorted when asked. */
static Value *collect(const Query *q, const Expr *arg, int all_rows, uint64_t *n, int sorted, int *failed)
{
	uint64_t rows = all_rows ? (arg->kind == E_COLUMN ? arg->column->rows : table_rows(q->from)) : scope_count(q), k = 0;
	Value *vals = malloc((rows ? rows : 1) * sizeof(Value));
	for (uint64_t i = 0; i < rows; i++) {
		uint64_t r = i;
		if (!all_rows && !scope_row(q, i, &r, failed)) { if (*failed) break; continue; }
		Value v;
		if (!eval(arg, q->from, r, &v, failed)) break;
		if (v.valid) vals[k++] = v;
	}
	if (sorted) {
		pthread_mutex_lock(&lock);
		sort_type = arg->type;
		qsort(vals, k, sizeof(Value), sort_compare);
		pthread_mutex_unlock(&lock);
	}
	*n = k;
	return vals;
}

static void free_values(uint32_t type, Value *vals, uint64_t n)
{
	for (uint64_t i = 0; i < n; i++) value_free(type, &vals[i]);
	free(vals);
}

/* First (the first value), UniqueCount (how many distinct values; _InternalDistinctValueCount, the
 * column's distinct value count up to a limit, gives the exact count, which answers it) and AllIn
 * (whether every value of the first argument is among the values of the second, a column of any
 * table). */
static int eval_set_aggregate(const Query *q, const Expr *e, Value *out, int *failed)
{
	uint64_t n = 0;
	const Expr *arg = e->args[0];
	memset(out, 0, sizeof *out);
	if (!strcmp(e->name, "First")) {
		Value *vals = collect(q, arg, 0, &n, 0, failed);
		if (n) { *out = vals[0]; vals[0].valid = 0; }
		free_values(arg->type, vals, n);
		return !*failed;
	}
	Value *vals = collect(q, arg, 0, &n, 1, failed);
	if (*failed) { free_values(arg->type, vals, n); return 0; }
	if (!strcmp(e->name, "UniqueCount") || !strncmp(e->name, "_InternalDistinctValueCount", 27)) {
		uint64_t distinct = 0;
		for (uint64_t i = 0; i < n; i++) if (i == 0 || compare_values(arg->type, &vals[i - 1], &vals[i]) != 0) distinct++;
		out->valid = 1; out->i = (int64_t)distinct;
	} else if (e->nargs == 2 && n) {
		uint64_t m = 0;
		Value *set = collect(q, e->args[1], 1, &m, 1, failed);
		int all = 1;
		for (uint64_t i = 0; i < n && all; i++) {
			pthread_mutex_lock(&lock);
			sort_type = arg->type;
			all = bsearch(&vals[i], set, m, sizeof(Value), sort_compare) != NULL;
			pthread_mutex_unlock(&lock);
		}
		free_values(e->args[1]->type, set, m);
		out->valid = 1; out->i = all;
	}
	free_values(arg->type, vals, n);
	return !*failed;
}

/* A number as a value of the type t (a real, or an integer, date, time or time span). */
static void set_number(uint32_t t, double x, Value *out)
{
	if (isnan(x) || isinf(x)) return;
	out->valid = 1;
	if (is_real_type(t)) out->d = x; else out->i = (int64_t)llround(x);
}

/* The value at fraction p of the sorted values, between the two nearest ranks. */
static double percentile(uint32_t t, const Value *sorted, uint64_t n, double p)
{
	double at = p * (double)(n - 1), lo = floor(at);
	uint64_t k = (uint64_t)lo;
	double x = as_real(t, &sorted[k]);
	return k + 1 < n ? x + (at - lo) * (as_real(t, &sorted[k + 1]) - x) : x;
}

/* Joins string values with ", ". */
static void join_strings(const Value *vals, uint64_t n, int unique, Value *out)
{
	size_t len = 0, k = 0;
	for (uint64_t i = 0; i < n; i++) len += vals[i].s.n + 2;
	char16 *w = malloc((len + 1) * sizeof(char16));
	for (uint64_t i = 0; i < n; i++) {
		if (unique && i > 0 && compare_values(T_STRING, &vals[i - 1], &vals[i]) == 0) continue;
		if (k) { w[k++] = ','; w[k++] = ' '; }
		memcpy(w + k, vals[i].s.p, vals[i].s.n * sizeof(char16));
		k += vals[i].s.n;
	}
	set_string(out, w, k);
	free(w);
}

/* The statistics of the valid values over the selected rows: Median, the quartiles Q1 and Q3
 * and their distance IQR, the percentiles P10 and P90, Percentile and TrimmedMean (of a
 * percentage), Range (largest less smallest), Var and
 * StdDev (of a sample) and StdErr, Product, Last, MostCommon (the most frequent value,
 * the smallest of equally frequent ones), and Concatenate and UniqueConcatenate (the texts, in
 * row order, or the distinct ones in order, joined with ", "). No value over no values. */
static int eval_stat_aggregate(const Query *q, const Expr *e, Value *out, int *failed)
{
	const char *n = e->name;
	const Expr *arg = e->args[0];
	uint32_t ta = arg->type;
	int ordered = strcmp(n, "Last") && strcmp(n, "Concatenate") && strcmp(n, "Product");
	uint64_t count = 0;
	memset(out, 0, sizeof *out);
	if (!strcmp(n, "Concatenate") || !strcmp(n, "UniqueConcatenate")) {
		if (ta != T_STRING || e->type != T_STRING) { *failed = 1; return 0; }
	}
	Value *vals = collect(q, arg, 0, &count, ordered, failed);
	if (*failed) { free_values(ta, vals, count); return 0; }
	if (!count) { }
	else if (!strcmp(n, "Last")) { *out = vals[count - 1]; vals[count - 1].valid = 0; }
	else if (!strcmp(n, "Concatenate")) join_strings(vals, count, 0, out);
	else if (!strcmp(n, "UniqueConcatenate")) join_strings(vals, count, 1, out);
	else if (!strcmp(n, "MostCommon")) {
		uint64_t best = 0, best_run = 0;
		for (uint64_t i = 0, run = 0; i < count; i++) {
			run = i > 0 && compare_values(ta, &vals[i - 1], &vals[i]) == 0 ? run + 1 : 1;
			if (run > best_run) { best_run = run; best = i; }
		}
		*out = vals[best]; vals[best].valid = 0;
	}
	else if ((ta == T_STRING || ta == T_BINARY || ta == T_BOOL) && strncmp(n, "Nth", 3)) { free_values(ta, vals, count); *failed = 1; return 0; }
	else if (!strcmp(n, "Median")) set_number(e->type, percentile(ta, vals, count, 0.5), out);
	else if (!strcmp(n, "Q1")) set_number(e->type, percentile(ta, vals, count, 0.25), out);
	else if (!strcmp(n, "Q3")) set_number(e->type, percentile(ta, vals, count, 0.75), out);
	else if (!strcmp(n, "P10")) set_number(e->type, percentile(ta, vals, count, 0.1), out);
	else if (!strcmp(n, "P90")) set_number(e->type, percentile(ta, vals, count, 0.9), out);
	else if (!strcmp(n, "IQR")) set_number(e->type, percentile(ta, vals, count, 0.75) - percentile(ta, vals, count, 0.25), out);
	else if (!strcmp(n, "Range")) set_number(e->type, as_real(ta, &vals[count - 1]) - as_real(ta, &vals[0]), out);
	else if (!strcmp(n, "LAV") || !strcmp(n, "UAV") || !strcmp(n, "LIF") || !strcmp(n, "UIF") || !strcmp(n, "LOF") || !strcmp(n, "UOF")
		|| !strcmp(n, "Outliers") || !strcmp(n, "PctOutliers")) {
		/* a box plot's statistics, as BoxPlot's areas name them: the inner fences LIF and UIF at
		 * Q1 - 1.5 IQR and Q3 + 1.5 IQR, the outer fences LOF and UOF at 3 IQR; LAV and UAV the
		 * smallest and largest values inside the inner fences; Outliers how many values lie
		 * outside them and PctOutliers which part of the values */
		double q1 = percentile(ta, vals, count, 0.25), q3 = percentile(ta, vals, count, 0.75), iqr = q3 - q1;
		double lif = q1 - 1.5 * iqr, uif = q3 + 1.5 * iqr;
		if (!strcmp(n, "LIF")) set_number(e->type, lif, out);
		else if (!strcmp(n, "UIF")) set_number(e->type, uif, out);
		else if (!strcmp(n, "LOF")) set_number(e->type, q1 - 3 * iqr, out);
		else if (!strcmp(n, "UOF")) set_number(e->type, q3 + 3 * iqr, out);
		else {
			uint64_t outside = 0;
			double lav = NAN, uav = NAN;
			for (uint64_t i = 0; i < count; i++) {
				double x = as_real(ta, &vals[i]);
				if (x < lif || x > uif) { outside++; continue; }
				if (isnan(lav)) lav = x;
				uav = x;
			}
			if (!strcmp(n, "LAV")) set_number(e->type, lav, out);
			else if (!strcmp(n, "UAV")) set_number(e->type, uav, out);
			else if (!strcmp(n, "Outliers")) set_number(e->type, (double)outside, out);
			else set_number(e->type, (double)outside / (double)count, out);
		}
	}
	else if (!strcmp(n, "NthLargest") || !strcmp(n, "NthSmallest")) {
		/* the n-th largest (smallest) value, n the group's first value of the second argument;
		 * an n past the values takes the last of them, an n below 1 gives none */
		uint64_t m = 0;
		Value *nv = e->nargs == 2 ? collect(q, e->args[1], 0, &m, 0, failed) : NULL;
		int64_t k = m ? (int64_t)as_real(e->args[1]->type, &nv[0]) : 0;
		if (nv) free_values(e->args[1]->type, nv, m);
		if (*failed) { free_values(ta, vals, count); return 0; }
		if (k >= 1) {
			uint64_t at = (uint64_t)k > count ? count - 1 : (uint64_t)k - 1;
			if (n[3] == 'L') at = count - 1 - at;
			convert(ta, &vals[at], e->type, out);
			vals[at].valid = 0;
		}
	}
	else if (!strcmp(n, "Percentile") || !strcmp(n, "TrimmedMean")) {
		/* the second argument, the group's first value of it, a percentage: Percentile(x, p), the
		 * value at p between the two nearest ranks (the smallest at 0, the largest at 100);
		 * TrimmedMean(x, t), the mean after cutting t/2 percent of the values from each end */
		uint64_t m = 0;
		Value *pv = e->nargs == 2 ? collect(q, e->args[1], 0, &m, 0, failed) : NULL;
		double p = m ? as_real(e->args[1]->type, &pv[0]) / 100.0 : NAN;
		if (pv) free_values(e->args[1]->type, pv, m);
		if (*failed) { free_values(ta, vals, count); return 0; }
		if (n[0] == 'P' && p >= 0 && p <= 1) set_number(e->type, percentile(ta, vals, count, p), out);
		else if (n[0] == 'T' && p >= 0 && p < 1) {
			uint64_t start = count == 1 ? 0 : (uint64_t)((double)count * p / 2.0), end = count - start;
			double sum = 0;
			for (uint64_t i = start; i < end; i++) sum += as_real(ta, &vals[i]);
			if (end > start) set_number(e->type, sum / (double)(end - start), out);
		}
	}
	else if (!strcmp(n, "Product")) {
		double p = 1;
		for (uint64_t i = 0; i < count; i++) p *= as_real(ta, &vals[i]);
		set_number(e->type, p, out);
	} else if (count > 1) {
		/* Var, StdDev, StdErr */
		double mean = 0, ss = 0;
		for (uint64_t i = 0; i < count; i++) mean += as_real(ta, &vals[i]);
		mean /= (double)count;
		for (uint64_t i = 0; i < count; i++) { double d = as_real(ta, &vals[i]) - mean; ss += d * d; }
		double var = ss / (double)(count - 1);
		set_number(e->type, !strcmp(n, "Var") ? var : !strcmp(n, "StdDev") ? sqrt(var) : sqrt(var) / sqrt((double)count), out);
	}
	free_values(ta, vals, count);
	return 1;
}

static int eval_aggregate(Query *q, const Expr *e, uint64_t row, Value *out, int *failed);
static int eval_aggregation(const Query *q, const Expr *e, Value *out, int *failed);
static int engine_call(const Expr *e);
static Value value_copy(uint32_t type, const Value *v);

/* A number for each set of rows that aggregations run over, which they keep their values by. */
static uint64_t next_gen(void)
{
	static uint64_t gen;
	return __sync_add_and_fetch(&gen, 1);
}

/* The rows of a node, as an OVER expression names it relative to the row `at` (a row of the
 * current group or the current row): a column or row expression x, the rows with x's value at
 * `at` (two empty values equal); All(x), every row; Intersect(a, ...), the rows every part names;
 * AllPrevious(x) and AllNext(x), the rows whose x is at most (at least) the value at `at`;
 * Previous(x) and Next(x), the rows of the value of x just before (after) it. A condition on the
 * row r, checked by over_match; the values a navigation compares with are found first. */
typedef struct OverTest {
	const Expr *x;
	int op;        /* 0 equal, -1 at most, 1 at least, 2 any row, 3 no row */
	Value ref;
} OverTest;

static int over_tests(Query *q, const Expr *nav, uint64_t at, OverTest **tests, int *n, int *failed)
{
	if (nav->kind == E_CALL && !strcmp(nav->name, "Intersect")) {
		for (int i = 0; i < nav->nargs; i++) if (!over_tests(q, nav->args[i], at, tests, n, failed)) return 0;
		return 1;
	}
	OverTest t = { nav, 0, { { 0 } } };
	int navigation = nav->kind == E_CALL && (!strcmp(nav->name, "All") || !strcmp(nav->name, "AllPrevious") || !strcmp(nav->name, "AllNext")
		|| !strcmp(nav->name, "Previous") || !strcmp(nav->name, "Next"));
	if (nav->kind == E_CALL && !navigation && !engine_call(nav)) {
		if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: the navigation %s is not held\n", nav->name);
		*failed = 1;
		return 0;
	}
	if (navigation) {
		if (nav->nargs < 1) { *failed = 1; return 0; }
		t.x = nav->args[0];
		if (nav->name[0] == 'A' && nav->name[3] == 0) t.op = 2;
		else if (!strcmp(nav->name, "AllPrevious")) t.op = -1;
		else if (!strcmp(nav->name, "AllNext")) t.op = 1;
	}
	if (t.op != 2 && !eval(t.x, q->from, at, &t.ref, failed)) return 0;
	if (navigation && (nav->name[0] == 'P' || nav->name[0] == 'N')) {
		/* the value of x just before (Previous) or after (Next) the one at `at`, among the rows */
		int after = nav->name[0] == 'N';
		Value best = { { 0 } };
		for (uint64_t k = 0; k < q->nsel && t.ref.valid; k++) {
			Value v;
			if (!eval(t.x, q->from, q->sel[k], &v, failed)) { value_free(t.x->type, &t.ref); value_free(t.x->type, &best); return 0; }
			int c = v.valid ? compare_values(t.x->type, &v, &t.ref) : 0;
			if (v.valid && (after ? c > 0 : c < 0) && (!best.valid || (after ? compare_values(t.x->type, &v, &best) < 0 : compare_values(t.x->type, &v, &best) > 0))) {
				value_free(t.x->type, &best);
				best = v;
			} else value_free(t.x->type, &v);
		}
		value_free(t.x->type, &t.ref);
		t.ref = best;
		if (!best.valid) t.op = 3;
	}
	*tests = realloc(*tests, (size_t)(*n + 1) * sizeof(OverTest));
	(*tests)[(*n)++] = t;
	return 1;
}

static int over_match(Query *q, const OverTest *tests, int n, uint64_t r, int *failed)
{
	int match = 1;
	for (int i = 0; i < n && match; i++) {
		const OverTest *t = &tests[i];
		if (t->op == 2) continue;
		if (t->op == 3) return 0;
		Value v;
		if (!eval(t->x, q->from, r, &v, failed)) return 0;
		if (!v.valid || !t->ref.valid) match = t->op == 0 && v.valid == t->ref.valid;
		else {
			int c = compare_values(t->x->type, &v, &t->ref);
			match = t->op == 0 ? c == 0 : t->op < 0 ? c <= 0 : c >= 0;
		}
		value_free(t->x->type, &v);
	}
	return match;
}

/* An aggregation with OVER: over the selected rows of the node its expressions name for `at`. */
static int eval_partition(Query *q, const Expr *e, uint64_t at, Value *out, int *failed)
{
	OverTest *tests = NULL;
	int ntests = 0, ok = 1;
	for (int i = 0; i < e->nover && ok; i++) ok = over_tests(q, e->over[i], at, &tests, &ntests, failed);
	uint64_t *rows = malloc((q->nsel ? q->nsel : 1) * sizeof(uint64_t)), n = 0;
	for (uint64_t k = 0; k < q->nsel && ok; k++) {
		int m = over_match(q, tests, ntests, q->sel[k], failed);
		if (*failed) ok = 0;
		else if (m) rows[n++] = q->sel[k];
	}
	for (int i = 0; i < ntests; i++) value_free(tests[i].x->type, &tests[i].ref);
	free(tests);
	if (ok) {
		const uint64_t *subset = q->subset;
		uint64_t nsubset = q->nsubset, gen = q->gen;
		Expr plain = *e;
		plain.nover = 0;
		plain.cache_gen = 0;
		q->subset = rows; q->nsubset = n; q->gen = 0;
		ok = eval_aggregate(q, &plain, at, out, failed);
		q->subset = subset; q->nsubset = nsubset; q->gen = gen;
	}
	free(rows);
	return ok;
}

/* An aggregation over the selected rows (the current group's, while one is evaluated), or a row
 * expression holding aggregations, whose other parts take their values from the row `row`. While
 * the rows stay those of one generation (q->gen), an aggregation keeps its value. */
static int eval_aggregate(Query *q, const Expr *e, uint64_t row, Value *out, int *failed)
{
	memset(out, 0, sizeof *out);
	if (!has_aggregate(e)) return eval(e, q->from, row, out, failed);
	if (!is_aggregate(e->name)) {
		/* e.g. Max(x) - Min(x) or x - Avg(x): the arguments' aggregations over the rows, their
		 * other values at the row */
		Expr copy = *e;
		Expr **args = calloc((size_t)e->nargs, sizeof(Expr *));
		Expr *consts = calloc((size_t)e->nargs, sizeof(Expr));
		for (int i = 0; i < e->nargs; i++) {
			consts[i].kind = E_CONST;
			consts[i].type = e->args[i]->type;
			if (!eval_aggregate(q, e->args[i], row, &consts[i].value, failed)) { free(args); free(consts); return 0; }
			args[i] = &consts[i];
		}
		copy.args = args;
		int ok = eval_call(&copy, q->from, row, out, failed);
		for (int i = 0; i < e->nargs; i++) value_free(consts[i].type, &consts[i].value);
		free(args); free(consts);
		return ok;
	}
	if (e->nover) return eval_partition(q, e, row, out, failed);
	if (q->gen && e->cache_gen == q->gen) { *out = value_copy(e->type, &e->cache); return 1; }
	if (!eval_aggregation(q, e, out, failed)) return 0;
	if (q->gen) {
		Expr *cached = (Expr *)e;
		if (cached->cache_gen) value_free(e->type, &cached->cache);
		cached->cache = value_copy(e->type, out);
		cached->cache_gen = q->gen;
	}
	return 1;
}

/* One aggregation over the selected rows. */
static int eval_aggregation(const Query *q, const Expr *e, Value *out, int *failed)
{
	memset(out, 0, sizeof *out);
	if (!strcmp(e->name, "HasInvalidRows") && e->nargs == 1) {
		/* whether a row has no value */
		out->valid = 1;
		for (uint64_t k = 0, rows = scope_count(q); k < rows && !out->i; k++) {
			uint64_t r;
			Value v;
			if (!scope_row(q, k, &r, failed)) { if (*failed) return 0; continue; }
			if (!eval(e->args[0], q->from, r, &v, failed)) return 0;
			out->i = !v.valid;
			value_free(e->args[0]->type, &v);
		}
		return 1;
	}
	if (!strcmp(e->name, "First") || !strcmp(e->name, "UniqueCount") || !strcmp(e->name, "AllIn") || !strncmp(e->name, "_InternalDistinctValueCount", 27))
		return e->nargs ? eval_set_aggregate(q, e, out, failed) : 0;
	if (strcmp(e->name, "Count") && strcmp(e->name, "CountBig") && strcmp(e->name, "Sum") && strcmp(e->name, "Min") && strcmp(e->name, "Max") && strcmp(e->name, "Avg")) {
		if (e->nargs) return eval_stat_aggregate(q, e, out, failed);
		*failed = 1;
		return 0;
	}
	uint64_t rows = scope_count(q), count = 0;
	const Expr *arg = e->nargs ? e->args[0] : NULL;
	uint32_t ta = arg ? arg->type : 0;
	Value best = { 0 };
	double sum = 0;
	for (uint64_t k = 0; k < rows; k++) {
		uint64_t r;
		if (!scope_row(q, k, &r, failed)) { if (*failed) return 0; continue; }
		if (!arg) { count++; continue; }
		Value v;
		if (!eval(arg, q->from, r, &v, failed)) return 0;
		if (!v.valid) continue;
		count++;
		if (!strcmp(e->name, "Min") || !strcmp(e->name, "Max")) {
			int c = best.valid ? compare_values(ta, &v, &best) : 0;
			if (!best.valid || (e->name[1] == 'i' ? c < 0 : c > 0)) { value_free(ta, &best); best = v; continue; }
		} else if (!strcmp(e->name, "Sum") || !strcmp(e->name, "Avg")) {
			sum += as_real(ta, &v);
		}
		value_free(ta, &v);
	}
	if (!strcmp(e->name, "Count") || !strcmp(e->name, "CountBig")) { out->valid = 1; out->i = (int64_t)count; }

	else if (!strcmp(e->name, "Min") || !strcmp(e->name, "Max")) { *out = best; }
	else if (!strcmp(e->name, "Sum")) {
		if (count) { out->valid = 1; if (is_real_type(e->type)) out->d = sum; else out->i = (int64_t)sum; }
	} else if (!strcmp(e->name, "Avg")) {
		if (count) set_number(e->type, sum / (double)count, out);
	} else {
		if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: the aggregation %s is not held\n", e->name);
		*failed = 1;
		return 0;
	}
	return 1;
}

/* ---- the managed side's row methods ---- */

typedef uint32_t (*RowOpWorker)(void **readers, int32_t count, void *writer);

EXPORT void RegisterExternalRowOp(void *session, const char16 *operatorType, uint32_t resultType, void *functionPointer)
{
	Session *s = session;
	pthread_mutex_lock(&lock);
	s->rowops = realloc(s->rowops, (size_t)(s->nrowops + 1) * sizeof(*s->rowops));
	s->rowops[s->nrowops].name = u16_dup(operatorType);
	s->rowops[s->nrowops].type = resultType;
	s->rowops[s->nrowops].worker = functionPointer;
	s->nrowops++;
	pthread_mutex_unlock(&lock);
}

/* The casts eval_call computes itself: between the numeric types (booleans, dates and times as
 * numbers) and from text to a number; the managed side's casts compute the others. */
static int engine_cast(const Expr *e)
{
	if (e->nargs != 1) return 0;
	uint32_t from = e->args[0]->type, to = e->type;
	if (from == T_STRING) return to == T_INT || to == T_LONG || to == T_REAL || to == T_SINGLE;
	return from != T_BINARY && from != T_CURRENCY && to != T_STRING && to != T_BINARY && to != T_CURRENCY;
}

/* The calls eval_call and eval_aggregate compute themselves. */
static int engine_call(const Expr *e)
{
	if (!strcmp(e->name, "Cast") || !strcmp(e->name, "Real") || !strcmp(e->name, "Integer") || !strcmp(e->name, "LongInteger") || !strcmp(e->name, "SingleReal"))
		return engine_cast(e);
	static const char *const names[] = { "IsNull", "IsNotNull", "And", "Or", "Not", "<", "<=", ">", ">=", "=", "!=",
		"+", "-", "*", "/", "<=>", "Abs", "Sqrt", "Power", "If", "SN",
		"~=", "~=CI", "_InternalRowIndex", "RowId", "BaseRowId", "_InternalGroupByArbInt", "NodeId", "DenseRank", "_InternalCategoryIndex", "MinStack", "MaxStack", "MinWaterfallStack", "MaxWaterfallStack", "RowMin", "RowMax", "RowConcatenate", "Row&", "NumericValue", "In", "Tuple", "$BigAnd", "$BigOr", "Format", "FormatValidOnly", NULL };
	for (int i = 0; names[i]; i++) if (!strcmp(names[i], e->name)) return 1;
	/* a currency's Round the managed side computes */
	if (!strcmp(e->name, "Round")) return e->type != T_CURRENCY;
	return is_aggregate(e->name);
}

/* The managed worker of a row method by its operator name and result type (the casts from one type
 * share a name, one worker for each type they give). */
static RowOpWorker find_row_op(Session *s, const char *name, uint32_t type)
{
	RowOpWorker found = NULL;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < s->nrowops && !found; i++)
		if (!strcmp(s->rowops[i].name, name) && s->rowops[i].type == type) found = (RowOpWorker)s->rowops[i].worker;
	pthread_mutex_unlock(&lock);
	return found;
}

/* Computes each call of a managed row method over all rows of the query's table, as the managed
 * side's worker computes it from readers of the arguments into a writer, block by block; the call
 * becomes a reference to the column of its values. */
static int compute_row_ops(Query *q, Expr *e)
{
	for (int i = 0; i < e->nargs; i++) if (!compute_row_ops(q, e->args[i])) return 0;
	if (e->kind != E_CALL || engine_call(e)) return 1;
	RowOpWorker worker = find_row_op(q->session, e->full, e->type);
	if (!worker) return 1;
	uint64_t rows = table_rows(q->from);
	int n = e->nargs, failed = 0;
	Table **args = calloc((size_t)n + 1, sizeof(Table *));
	Reader *readers = calloc((size_t)n + 1, sizeof(Reader));
	void **handles = calloc((size_t)n + 1, sizeof(void *));
	for (int i = 0; i < n && !failed; i++) {
		args[i] = table_new();
		table_add(args[i], column_new(e->args[i]->type));
		for (uint64_t r = 0; r < rows && !failed; r++) {
			Value v;
			if (eval(e->args[i], q->from, r, &v, &failed)) *column_slot(args[i]->cols[0], r) = v;
			else failed = 1;
		}
		readers[i].table = args[i];
		readers[i].rows = rows;
		handles[i] = &readers[i];
	}
	Column *result = column_new(e->type);
	Writer *w = writer_new(1, &result);
	w->limit = rows;
	while (!failed && w->row < rows) {
		uint64_t before = w->row;
		for (int i = 0; i < n; i++)
			readers[i].available = rows - readers[i].pos < READER_BLOCK ? rows - readers[i].pos : READER_BLOCK;
		if (worker(handles, n, w) != 0 || w->row == before) failed = 1;
	}
	for (int i = 0; i < n; i++) table_free_all(args[i]);
	free(args); free(readers); free(handles);
	free(w->cols); free(w);
	if (failed) { column_free(result); return 0; }
	if (!q->computed) q->computed = table_new();
	table_add(q->computed, result);
	for (int i = 0; i < e->nargs; i++) expr_free(e->args[i]);
	free(e->args); e->args = NULL; e->nargs = 0;
	e->kind = E_COLUMN;
	e->column = result;
	return 1;
}

/* Sorting rows by keys: the keys of row i are keys[i * nkeys ...], of the types in key_types, each
 * ascending or descending; empty values sort last either way, and equal keys keep the row order. */
static struct {
	const Value *keys;
	const uint32_t *types;
	const int *desc;
	int nkeys;
} key_sort;

static int compare_keys(const Value *a, const Value *b)
{
	for (int k = 0; k < key_sort.nkeys; k++) {
		if (!a[k].valid || !b[k].valid) {
			if (a[k].valid != b[k].valid) return a[k].valid ? -1 : 1;
			continue;
		}
		int c = compare_values(key_sort.types[k], &a[k], &b[k]);
		if (c) return key_sort.desc && key_sort.desc[k] ? -c : c;
	}
	return 0;
}

static int key_sort_compare(const void *x, const void *y)
{
	uint64_t i = *(const uint64_t *)x, j = *(const uint64_t *)y;
	int c = compare_keys(key_sort.keys + i * (uint64_t)key_sort.nkeys, key_sort.keys + j * (uint64_t)key_sort.nkeys);
	return c ? c : (i < j ? -1 : i > j);
}

/* Sorts the positions 0..n-1 by their keys. */
static void sort_by_keys(uint64_t *positions, uint64_t n, const Value *keys, const uint32_t *types, const int *desc, int nkeys)
{
	pthread_mutex_lock(&lock);
	key_sort.keys = keys; key_sort.types = types; key_sort.desc = desc; key_sort.nkeys = nkeys;
	qsort(positions, n, sizeof(uint64_t), key_sort_compare);
	pthread_mutex_unlock(&lock);
}

static void free_keys(const uint32_t *types, int nkeys, Value *keys, uint64_t n)
{
	for (uint64_t i = 0; i < n; i++)
		for (int k = 0; k < nkeys; k++) value_free(types[k], &keys[i * (uint64_t)nkeys + k]);
	free(keys);
}

/* An item of a result row of rows (a group, or one row): its aggregations over the rows, its
 * other values from the first of them. */
static int eval_over(Query *q, const Expr *e, const uint64_t *rows, uint64_t n, Value *out, int *failed)
{
	q->subset = rows; q->nsubset = n; q->gen = next_gen();
	int ok = eval_aggregate(q, e, scope_first(q), out, failed);
	q->subset = NULL; q->nsubset = 0; q->gen = 0;
	return ok;
}

static Value value_copy(uint32_t type, const Value *v)
{
	Value c = *v;
	if (v->valid && type == T_STRING) set_string(&c, v->s.p, v->s.n);
	else if (v->valid && type == T_BINARY) { c.s.p = malloc(v->s.n ? v->s.n : 1); memcpy(c.s.p, v->s.p, v->s.n); }
	return c;
}

/* _InternalGroupByArbInt(x, ...): a whole number for each combination of its arguments' values
 * over the rows the query keeps, 0, 1, ... in the order of the combinations (compared value by
 * value, an empty value after the others), so that grouping and ordering by it gives one row a
 * combination, the n-th at n; a row the query leaves out gets none. The call becomes a reference
 * to the column of its numbers. */
static int group_numbers(Query *q, Expr *e)
{
	for (int i = 0; i < e->nargs; i++) if (!group_numbers(q, e->args[i])) return 0;
	for (int i = 0; i < e->nover; i++) if (!group_numbers(q, e->over[i])) return 0;
	if (e->kind != E_CALL || strcmp(e->name, "_InternalGroupByArbInt")) return 1;
	int nk = e->nargs, failed = 0;
	uint64_t n = q->nsel;
	Value *keys = calloc((n ? n : 1) * (uint64_t)(nk ? nk : 1), sizeof(Value));
	uint32_t *types = malloc((size_t)(nk ? nk : 1) * sizeof(uint32_t));
	uint64_t *pos = malloc((n ? n : 1) * sizeof(uint64_t));
	for (int a = 0; a < nk; a++) types[a] = e->args[a]->type;
	for (uint64_t k = 0; k < n && !failed; k++) {
		pos[k] = k;
		for (int a = 0; a < nk && !failed; a++) eval(e->args[a], q->from, q->sel[k], &keys[k * (uint64_t)nk + a], &failed);
	}
	Column *c = column_new(T_INT);
	if (!failed) {
		if (nk) sort_by_keys(pos, n, keys, types, NULL, nk);
		int64_t number = -1;
		for (uint64_t j = 0; j < n; j++) {
			int same = j > 0;
			for (int a = 0; a < nk && same; a++) {
				const Value *x = &keys[pos[j - 1] * (uint64_t)nk + a], *y = &keys[pos[j] * (uint64_t)nk + a];
				same = (!x->valid || !y->valid) ? x->valid == y->valid : compare_values(types[a], x, y) == 0;
			}
			if (!same) number++;
			Value *v = column_slot(c, q->sel[pos[j]]);
			v->valid = 1; v->i = number;
		}
		uint64_t rows = table_rows(q->from);
		if (rows && c->rows < rows) column_slot(c, rows - 1);
	}
	free_keys(types, nk, keys, n);
	free(types); free(pos);
	if (failed) { column_free(c); return 0; }
	if (!q->computed) q->computed = table_new();
	table_add(q->computed, c);
	for (int i = 0; i < e->nargs; i++) expr_free(e->args[i]);
	free(e->args); e->args = NULL; e->nargs = 0;
	e->kind = E_COLUMN;
	e->column = c;
	return 1;
}

/* Computes the methods of the query's items, groups and orders that take the rows it keeps as a
 * whole (_InternalGroupByArbInt); 0 where one failed. */
static int compute_table_methods(Query *q)
{
	Expr **all;
	int n = query_exprs(q, &all), ok = 1;
	for (int i = 0; i < n && ok; i++) if (all[i] != q->where) ok = group_numbers(q, all[i]);
	free(all);
	return ok;
}

/* Runs a query into a new table of result columns (not yet known to the column manager). */
static Table *run_query(Query *q, int *failed)
{
	Table *result = table_new();
	int aggregated = q->ngroups > 0;
	for (int i = 0; i < q->nitems; i++) if (has_aggregate(q->items[i])) aggregated = 1;
	for (int i = 0; i < q->nitems; i++) table_add(result, column_new(q->items[i]->type));
	/* the selected rows, in order */
	uint64_t rows = table_rows(q->from), nsel = 0, out = 0;
	uint64_t *sel = malloc((rows ? rows : 1) * sizeof(uint64_t));
	for (uint64_t r = 0; r < rows; r++) {
		if (row_selected(q, r, failed)) sel[nsel++] = r;
		else if (*failed) { free(sel); return result; }
	}
	q->sel = sel; q->nsel = nsel;
	if (!compute_table_methods(q)) { *failed = 1; q->sel = NULL; q->nsel = 0; free(sel); return result; }
	/* a result row: its first source row and how many (a group's rows from sel + first) */
	uint64_t *first = malloc((nsel ? nsel : 1) * sizeof(uint64_t)), *count = malloc((nsel ? nsel : 1) * sizeof(uint64_t));
	uint64_t *grouped = NULL;   /* the selected rows in the order of their groups */
	if (!aggregated) {
		for (uint64_t k = 0; k < nsel && !*failed; k++, out++) {
			first[out] = k; count[out] = 1;
			for (int i = 0; i < q->nitems; i++) {
				Value v;
				if (!eval(q->items[i], q->from, sel[k], &v, failed)) break;
				*column_slot(result->cols[i], out) = v;
			}
		}
	} else {
		/* the groups: the selected rows sorted by their GROUP BY values, equal values one group */
		int ng = q->ngroups;
		uint64_t *pos = malloc((nsel ? nsel : 1) * sizeof(uint64_t)), ngroups = 0;
		uint32_t *types = malloc((size_t)(ng ? ng : 1) * sizeof(uint32_t));
		Value *keys = calloc((nsel ? nsel : 1) * (uint64_t)(ng ? ng : 1), sizeof(Value));
		for (int k = 0; k < ng; k++) types[k] = q->groups[k]->type;
		for (uint64_t j = 0; j < nsel && !*failed; j++) {
			pos[j] = j;
			for (int k = 0; k < ng; k++) if (!eval(q->groups[k], q->from, sel[j], &keys[j * (uint64_t)ng + k], failed)) break;
		}
		if (ng) sort_by_keys(pos, nsel, keys, types, NULL, ng);
		grouped = malloc((nsel ? nsel : 1) * sizeof(uint64_t));
		for (uint64_t j = 0; j < nsel; j++) {
			grouped[j] = sel[pos[j]];
			if (j == 0 || (ng && compare_keys(keys + pos[j - 1] * (uint64_t)ng, keys + pos[j] * (uint64_t)ng) != 0)) { first[ngroups] = j; count[ngroups++] = 0; }
			count[ngroups - 1]++;
		}
		/* without GROUP BY the selected rows are one group, even when there are none */
		if (!ng && !ngroups) { first[0] = 0; count[0] = 0; ngroups = 1; }
		for (uint64_t g = 0; g < ngroups && !*failed; g++) {
			if (!q->smeared) {
				for (int i = 0; i < q->nitems && !*failed; i++) {
					Value v;
					if (eval_over(q, q->items[i], grouped + first[g], count[g], &v, failed)) *column_slot(result->cols[i], g) = v;
				}
				continue;
			}
			/* NOTAGGREGATED: every row of the group, in the table's order, gets its own values,
			 * and the group's aggregations where its items hold them */
			q->subset = grouped + first[g]; q->nsubset = count[g]; q->gen = next_gen();
			for (int i = 0; i < q->nitems && !*failed; i++)
				for (uint64_t j = first[g]; j < first[g] + count[g] && !*failed; j++) {
					Value w;
					if (eval_aggregate(q, q->items[i], grouped[j], &w, failed)) *column_slot(result->cols[i], pos[j]) = w;
				}
			q->subset = NULL; q->nsubset = 0; q->gen = 0;
		}
		out = q->smeared ? nsel : ngroups;
		if (q->smeared) for (uint64_t k = 0; k < nsel; k++) { first[k] = k; count[k] = 1; }
		if (q->smeared) { free(grouped); grouped = NULL; }
		free_keys(types, ng, keys, nsel);
		free(types); free(pos);
	}
	const uint64_t *src = grouped ? grouped : sel;
	if (q->distinct && !*failed) {
		/* DISTINCT: a result row equal to an earlier one (two empty values equal) goes */
		uint64_t kept = 0;
		for (uint64_t r = 0; r < out; r++) {
			int dup = 0;
			for (uint64_t k = 0; k < kept && !dup; k++) {
				int same = 1;
				for (uint64_t c = 0; c < result->ncols && same; c++) {
					Column *col = result->cols[c];
					static const Value none;
					const Value *a = r < col->rows ? &col->v[r] : &none, *b = k < col->rows ? &col->v[k] : &none;
					same = (!a->valid || !b->valid) ? a->valid == b->valid : compare_values(col->type, a, b) == 0;
				}
				dup = same;
			}
			for (uint64_t c = 0; c < result->ncols; c++) {
				Column *col = result->cols[c];
				if (r >= col->rows) continue;
				Value *v = &col->v[r];
				if (dup) value_free(col->type, v);
				else col->v[kept] = *v;
				if (dup || kept != r) memset(v, 0, sizeof *v);
			}
			if (dup) continue;
			first[kept] = first[r]; count[kept] = count[r];
			kept++;
		}
		for (uint64_t c = 0; c < result->ncols; c++) if (result->cols[c]->rows > kept) result->cols[c]->rows = kept;
		out = kept;
	}
	if (q->norders && out > 1 && !*failed) {
		/* ORDER BY: the result rows sorted by result columns or by expressions over their rows */
		int no = q->norders;
		uint64_t *pos = malloc(out * sizeof(uint64_t));
		uint32_t *types = malloc((size_t)no * sizeof(uint32_t));
		int *desc = malloc((size_t)no * sizeof(int));
		Value *keys = calloc(out * (uint64_t)no, sizeof(Value));
		for (int k = 0; k < no; k++) {
			struct Order *o = &q->orders[k];
			types[k] = o->item >= 0 ? result->cols[o->item]->type : o->expr->type;
			desc[k] = o->desc;
		}
		for (uint64_t r = 0; r < out && !*failed; r++) {
			pos[r] = r;
			for (int k = 0; k < no; k++) {
				struct Order *o = &q->orders[k];
				Value *key = &keys[r * (uint64_t)no + k];
				if (o->item >= 0) {
					Column *c = result->cols[o->item];
					if (r < c->rows) *key = value_copy(c->type, &c->v[r]);
				} else if (!eval_over(q, o->expr, src + first[r], count[r], key, failed)) break;
			}
		}
		if (!*failed) {
			sort_by_keys(pos, out, keys, types, desc, no);
			for (uint64_t i = 0; i < result->ncols; i++) {
				Column *c = result->cols[i];
				uint64_t cap = c->cap > out ? c->cap : out;
				Value *sorted = calloc(cap, sizeof(Value));
				for (uint64_t r = 0; r < out; r++) if (pos[r] < c->rows) sorted[r] = c->v[pos[r]];
				free(c->v);
				c->v = sorted;
				c->cap = cap;
				c->rows = out;
			}
		}
		free_keys(types, no, keys, out);
		free(types); free(desc); free(pos);
	}
	/* TOP (n): the first n rows */
	if (q->top >= 0 && (uint64_t)q->top < out)
		for (uint64_t i = 0; i < result->ncols; i++) {
			Column *c = result->cols[i];
			for (uint64_t r = (uint64_t)q->top; r < c->rows; r++) { value_free(c->type, &c->v[r]); memset(&c->v[r], 0, sizeof(Value)); }
			if (c->rows > (uint64_t)q->top) c->rows = (uint64_t)q->top;
		}
	q->sel = NULL; q->nsel = 0;
	free(sel); free(first); free(count); free(grouped);
	return result;
}

static void table_free_all(Table *t)
{
	if (!t) return;
	for (uint64_t i = 0; i < t->ncols; i++) column_free(t->cols[i]);
	free(t->cols);
	free(t);
}

/* ---------------------------------------------------------------------------------------------
 * Query executors and readers.
 * ------------------------------------------------------------------------------------------- */


typedef struct Executor {
	Session *session;
	Query *query;
	uint64_t error_codes;
	Table *result;
	int executed;
	int materialized;
	Reader reader;
} Executor;

struct MetaData;
static void bind_formatters(Query *q, const struct MetaData *md, const Session *s);

/* An executor of a query; its Format calls take their formatters from the metadata callbacks. */
static Executor *executor_new(Session *s, const char16 *expression, const struct MetaData *metaData)
{
	Executor *x = calloc(1, sizeof(Executor));
	x->session = s;
	char *text = u16_dup(expression);
	if (getenv("ELTENO_ENGINE_TRACE") && text) fprintf(stderr, "EltenoDataEngine stand-in: query %s\n", text);
	x->query = text ? parse_query(s, text) : NULL;
	free(text);
	if (!x->query) {
		x->error_codes = 1; /* ParseError */
		if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: the query does not parse\n");
	}
	else bind_formatters(x->query, metaData, s);
	return x;
}

EXPORT void *QueryExecutorCreate(void *session, const char16 *expression, uint8_t createDot, uint8_t reserved, void *metaData, uint8_t doConstantPropagation)
{
	(void)createDot; (void)reserved; (void)doConstantPropagation;
	return executor_new(session, expression, metaData);
}

EXPORT void *QueryExecutorCreateForImport(void *session, const char16 *expression, uint8_t createDot, uint8_t reserved, void *metaData, uint8_t doConstantPropagation)
{
	(void)createDot; (void)reserved; (void)doConstantPropagation;
	return executor_new(session, expression, metaData);
}

/* An executor whose result is the value of a column at a row: one row of one column (empty where
 * the column has no such row). */
EXPORT void *QueryExecutorCreateForRandomAccess(void *session, const char16 *columnId, int32_t rowIndex)
{
	Executor *x = calloc(1, sizeof(Executor));
	Column *c = session_column(session, columnId);
	x->session = session;
	x->executed = 1;
	if (!c) { x->error_codes = 4; /* CouldNotFindColumn */ return x; }
	x->result = table_new();
	table_add(x->result, column_new(c->type));
	Value *v = column_slot(x->result->cols[0], 0);
	pthread_mutex_lock(&lock);
	if (rowIndex >= 0 && (uint64_t)rowIndex < c->rows) *v = value_copy(c->type, &c->v[rowIndex]);
	pthread_mutex_unlock(&lock);
	x->reader.table = x->result;
	x->reader.rows = 1;
	return x;
}

EXPORT uint64_t QueryExecutorGetErrorCodes(void *x) { return ((Executor *)x)->error_codes; }
EXPORT uint64_t QueryExecutorGetInfoCodes(void *x) { (void)x; return 0; }
EXPORT double QueryExecutorGetTotalExecutionTime(void *x) { (void)x; return 0; }
EXPORT double QueryExecutorGetOverheadTime(void *x) { (void)x; return 0; }
EXPORT void QueryExecutorSetExecutionTimeQuota(void *x, double ms) { (void)x; (void)ms; }
EXPORT void QueryExecutorSetLocale(void *x, const char16 *locale) { (void)x; (void)locale; }
EXPORT void QueryExecutorCancel(void *x) { (void)x; }

EXPORT void QueryExecutorFree(void *executor)
{
	Executor *x = executor;
	if (!x) return;
	query_free(x->query);
	if (!x->materialized) table_free_all(x->result);
	free(x);
}

static uint64_t prepare_query(Query *q);

/* Computes a source into its result table (a table of the session is read as it is); 0, or the
 * error code of the query that failed. */
static uint64_t compute_source(Source *src)
{
	int failed = 0;
	if (src->kind == SRC_TABLE) return 0;
	if (src->kind == SRC_SUB) {
		uint64_t code = prepare_query(src->sub);
		if (code) return code;
		src->result = run_query(src->sub, &failed);
		return failed ? 16 : 0;
	}
	if (src->kind == SRC_INLINE) {
		/* each column's constants, its type the first one's */
		Table *t = table_new();
		for (int c = 0; c < src->nnames; c++) {
			const Expr *values = src->lexprs[c];
			Column *col = column_new(values->nargs ? values->args[0]->type : T_INT);
			for (int k = 0; k < values->nargs && !failed; k++) {
				Value v;
				if (eval(values->args[k], NULL, 0, &v, &failed)) convert(values->args[k]->type, &v, col->type, column_slot(col, (uint64_t)k));
			}
			table_add(t, col);
		}
		src->result = t;
		return failed ? 16 : 0;
	}
	uint64_t code = compute_source(src->left);
	if (!code) code = compute_source(src->right);
	if (code) return code;
	Table *l = src->left->kind == SRC_TABLE ? src->left->table : src->left->result;
	Table *r = src->right->kind == SRC_TABLE ? src->right->table : src->right->result;
	if (src->kind == SRC_UNION) {
		/* the left source's rows, then the right's, each result column of the left expression's
		 * type; UNION keeps a row equal to an earlier one once */
		Table *t = table_new();
		uint64_t nl = table_rows(l), nr = table_rows(r);
		for (int c = 0; c < src->nnames && !failed; c++) {
			Expr *le = src->lexprs[c], *re = src->rexprs[c];
			bind_source_results(l, le);
			bind_source_results(r, re);
			/* the managed side's row methods of each side's expression, over that side's rows */
			for (int side = 0; side < 2 && !failed; side++) {
				Query q = { 0 };
				q.session = src->session;
				q.from = side ? r : l;
				q.computed = src->computed;
				failed = !compute_row_ops(&q, side ? re : le);
				src->computed = q.computed;
			}
			Column *col = column_new(le->type);
			for (uint64_t k = 0; k < nl + nr && !failed; k++) {
				Value v;
				const Expr *e = k < nl ? le : re;
				if (eval(e, k < nl ? l : r, k < nl ? k : k - nl, &v, &failed)) {
					Value *slot = column_slot(col, k);
					convert(e->type, &v, col->type, slot);
					if (slot->valid && e->type != col->type && (col->type == T_STRING || col->type == T_BINARY || e->type == T_STRING || e->type == T_BINARY)) {
						value_free(e->type, &v);
						memset(slot, 0, sizeof *slot);
					}
				}
			}
			table_add(t, col);
		}
		uint64_t n = nl + nr, kept = 0;
		for (uint64_t k = 0; k < n && src->distinct && !failed; k++) {
			int dup = 0;
			for (uint64_t j = 0; j < kept && !dup; j++) {
				int same = 1;
				for (uint64_t c = 0; c < t->ncols && same; c++) {
					const Value *a = &t->cols[c]->v[k], *b = &t->cols[c]->v[j];
					same = (!a->valid || !b->valid) ? a->valid == b->valid : compare_values(t->cols[c]->type, a, b) == 0;
				}
				dup = same;
			}
			for (uint64_t c = 0; c < t->ncols; c++) {
				Value *v = &t->cols[c]->v[k];
				if (dup) value_free(t->cols[c]->type, v);
				else t->cols[c]->v[kept] = *v;
				if (dup || kept != k) memset(v, 0, sizeof *v);
			}
			if (!dup) kept++;
		}
		if (src->distinct) for (uint64_t c = 0; c < t->ncols; c++) t->cols[c]->rows = kept;
		src->result = t;
		return failed ? 16 : 0;
	}
	uint64_t nl = table_rows(l), nr = table_rows(r), out = 0;
	if (src->on) bind_join_results(src, src->on, l, r);
	/* the pairs of rows the condition matches, each left (right) row with its matches in order;
	 * an outer join keeps a row without a match beside empty values, a single match join keeps a
	 * row's first match only */
	uint8_t *matched = calloc(nr ? nr : 1, 1);
	int keep_left = src->join == J_LEFT || src->join == J_FULL || src->join == J_LEFT_SINGLE;
	int keep_right = src->join == J_RIGHT || src->join == J_FULL || src->join == J_RIGHT_SINGLE;
	uint64_t cap = 16, n = 0;
	int64_t (*pairs)[2] = malloc(cap * sizeof *pairs);
	uint8_t *right_taken = calloc(nr ? nr : 1, 1);
	for (uint64_t i = 0; i < nl && !failed; i++) {
		int any = 0;
		for (uint64_t j = 0; j < nr && !failed; j++) {
			if (src->join == J_LEFT_SINGLE && any) break;
			if (src->join == J_RIGHT_SINGLE && right_taken[j]) continue;
			if (src->on && src->join != J_CROSS) {
				Value c;
				join_right_row = j;
				if (!eval(src->on, l, i, &c, &failed)) break;
				if (!c.valid || !c.i) continue;
			}
			any = 1; matched[j] = 1; right_taken[j] = src->join == J_RIGHT_SINGLE;
			if (n == cap) pairs = realloc(pairs, (cap *= 2) * sizeof *pairs);
			pairs[n][0] = (int64_t)i; pairs[n][1] = (int64_t)j; n++;
		}
		if (!any && keep_left) {
			if (n == cap) pairs = realloc(pairs, (cap *= 2) * sizeof *pairs);
			pairs[n][0] = (int64_t)i; pairs[n][1] = -1; n++;
		}
	}
	for (uint64_t j = 0; j < nr && keep_right; j++)
		if (!matched[j]) {
			if (n == cap) pairs = realloc(pairs, (cap *= 2) * sizeof *pairs);
			pairs[n][0] = -1; pairs[n][1] = (int64_t)j; n++;
		}
	free(matched); free(right_taken);
	if (failed) { free(pairs); return 16; }
	/* the result: the left source's columns, then the right's */
	Table *t = table_new();
	for (int side = 0; side < 2; side++) {
		Table *from = side ? r : l;
		for (uint64_t c = 0; c < from->ncols; c++) {
			Column *src_col = from->cols[c], *col = column_new(src_col->type);
			for (out = 0; out < n; out++) {
				int64_t row = pairs[out][side];
				Value *v = column_slot(col, out);
				if (row >= 0 && (uint64_t)row < src_col->rows) *v = value_copy(src_col->type, &src_col->v[row]);
			}
			table_add(t, col);
		}
	}
	free(pairs);
	src->result = t;
	return 0;
}

/* Makes a query ready to run: its sub-query or join computed into the table it reads (its
 * columns bound to that table's), then the managed side's row methods it calls computed. 0, or
 * the error code: ClrException where a row method failed, CouldNotFindMethod where a sub-query
 * or join calls a method nobody computes. */
static uint64_t prepare_query(Query *q)
{
	int failed = 0;
	if (q->src) {
		uint64_t code = compute_source(q->src);
		if (code) return code;
		q->from = q->src->result;
		Expr **all;
		int n = query_exprs(q, &all);
		for (int i = 0; i < n; i++) bind_sub_results(q, all[i]);
		free(all);
	}
	Expr **all;
	int n = query_exprs(q, &all);
	for (int i = 0; i < n && !failed; i++) failed = !compute_row_ops(q, all[i]);
	free(all);
	return failed ? 32 : 0;
}

static int executor_run(Executor *x)
{
	if (x->executed) return x->result != NULL;
	x->executed = 1;
	if (!x->query) return 0;
	int failed = 0;
	uint64_t code = prepare_query(x->query);
	if (code) { x->error_codes |= code; return 0; }
	x->result = run_query(x->query, &failed);
	if (failed) { x->error_codes |= 16; /* CouldNotFindMethod */ return 0; }
	x->reader.table = x->result;
	x->reader.rows = table_rows(x->result);
	/* an aggregation gives one row even over no rows */
	if (x->result->ncols && x->result->cols[0]->rows == 0 && x->query->ngroups == 0 && !x->query->smeared) {
		int aggregated = 0;
		for (int i = 0; i < x->query->nitems; i++) if (has_aggregate(x->query->items[i])) aggregated = 1;
		if (aggregated) { for (uint64_t i = 0; i < x->result->ncols; i++) column_slot(x->result->cols[i], 0); x->reader.rows = 1; }
	}
	return 1;
}

/* Runs the query; the rows come in blocks: DataAvailable while a block is there, then Finished. */
EXPORT uint32_t QueryExecutorExecute(void *executor)
{
	Executor *x = executor;
	if (!executor_run(x)) return 3; /* Failure */
	Reader *r = &x->reader;
	if (r->available == 0 && r->pos < r->rows) {
		r->available = r->rows - r->pos < READER_BLOCK ? r->rows - r->pos : READER_BLOCK;
	}
	return r->available ? 1 : 2;
}

EXPORT void *QueryExecutorCreateReader(void *executor) { return &((Executor *)executor)->reader; }

/* The result as a table of the session. */
EXPORT void *QueryExecutorGetMaterializedTable(void *executor)
{
	Executor *x = executor;
	if (!executor_run(x)) return NULL;
	if (!x->materialized) {
		for (uint64_t i = 0; i < x->result->ncols; i++) session_add_column(x->session, x->result->cols[i]);
		session_add_table(x->session, x->result);
		x->materialized = 1;
	}
	return x->result;
}

EXPORT uint32_t QueryExecutorCreateView(void *executor)
{
	return QueryExecutorGetMaterializedTable(executor) ? 2 : 3;
}

EXPORT uint64_t ReaderAvailable(void *reader) { return ((Reader *)reader)->available; }
EXPORT uint8_t ReaderIsEndOfStream(void *reader) { Reader *r = reader; return r->table && r->pos >= r->rows; }
EXPORT uint64_t ReaderCursorCount(void *reader) { Reader *r = reader; return r->table ? r->table->ncols : 0; }
EXPORT uint32_t ReaderGetDataType(void *reader, uint64_t index)
{
	Reader *r = reader;
	return r->table && index < r->table->ncols ? r->table->cols[index]->type : 0;
}

EXPORT void ReaderAdvance(void *reader, uint64_t count)
{
	Reader *r = reader;
	if (count > r->available) count = r->available;
	r->pos += count;
	r->available -= count;
}

static const Value *reader_value(Reader *r, uint64_t index, uint64_t k)
{
	static const Value invalid = { 0 };
	if (!r->table || index >= r->table->ncols) return &invalid;
	Column *c = r->table->cols[index];
	uint64_t row = r->pos + k;
	return row < c->rows ? &c->v[row] : &invalid;
}

#define READ_INTEGERS(NAME, CTYPE) \
EXPORT void NAME(void *reader, uint64_t index, CTYPE *data, int32_t *valid, uint64_t count) \
{ \
	for (uint64_t k = 0; k < count; k++) { \
		const Value *v = reader_value(reader, index, k); \
		data[k] = v->valid ? (CTYPE)v->i : 0; \
		if (valid) valid[k] = v->valid; \
	} \
}

READ_INTEGERS(ReaderReadInt, int32_t)
READ_INTEGERS(ReaderReadLong, int64_t)
READ_INTEGERS(ReaderReadBool, int32_t)
READ_INTEGERS(ReaderReadDate, int64_t)
READ_INTEGERS(ReaderReadDateTime, int64_t)
READ_INTEGERS(ReaderReadTime, int64_t)
READ_INTEGERS(ReaderReadTimeSpan, int64_t)

EXPORT void ReaderReadDouble(void *reader, uint64_t index, double *data, int32_t *valid, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		const Value *v = reader_value(reader, index, k);
		data[k] = v->valid ? v->d : NAN;
		if (valid) valid[k] = v->valid;
	}
}

EXPORT void ReaderReadFloat(void *reader, uint64_t index, float *data, int32_t *valid, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		const Value *v = reader_value(reader, index, k);
		data[k] = v->valid ? (float)v->d : NAN;
		if (valid) valid[k] = v->valid;
	}
}

EXPORT void ReaderReadDecimal(void *reader, uint64_t index, DecimalStruct *data, int32_t *valid, uint64_t count)
{
	for (uint64_t k = 0; k < count; k++) {
		const Value *v = reader_value(reader, index, k);
		if (v->valid) data[k] = v->m; else memset(&data[k], 0, sizeof data[k]);
		if (valid) valid[k] = v->valid;
	}
}

/* String lengths and validity of count rows from startRow of the block (arrays indexed from startRow). */
EXPORT void ReaderGetStringLengthFrom(void *reader, uint64_t index, uint32_t *lengths, int32_t *valid, uint64_t startRow, uint64_t count)
{
	for (uint64_t k = startRow; k < startRow + count; k++) {
		const Value *v = reader_value(reader, index, k);
		lengths[k] = v->valid ? v->s.n : 0;
		valid[k] = v->valid;
	}
}

/* Fills the strings the caller allocated at the lengths ReaderGetStringLengthFrom gave. */
EXPORT void ReaderReadStringFrom(void *reader, uint64_t index, char16 **data, uint64_t startRow, uint64_t count)
{
	for (uint64_t k = startRow; k < startRow + count; k++) {
		const Value *v = reader_value(reader, index, k);
		if (v->valid && data[k]) memcpy(data[k], v->s.p, v->s.n * sizeof(char16));
	}
}

/* The stand-in keeps a column's values in row order, with no dictionary of distinct values to
 * sort or index: both are left as they are. */
EXPORT void ColumnManagerSortColumnValues(void *session, const char16 *columnId, void *comparer, void *formatter, uint8_t background)
{
	(void)session; (void)columnId; (void)comparer; (void)formatter; (void)background;
}

EXPORT void ColumnManagerReindexColumn(void *session, const char16 *columnId, uint8_t background)
{
	(void)session; (void)columnId; (void)background;
}

/* ---------------------------------------------------------------------------------------------
 * Formatters and the metadata of a query's values. A formatter turns values of a data type into
 * text: the managed side's own (SessionCreateFormatter), which the engine hands a block of values
 * through an array reader and which writes their texts through an array writer, or one the engine
 * formats itself, texts as they are (CreateStringFormatter) or numbers with digit groups and
 * decimals (CreateNumericFormatter). Metadata callbacks (MetaDataCallbacksBuilder*) name the
 * formatter of each metadata id that a query writes after a column or call; where a value's id
 * names none, the session's formatter of its data type (SessionSetDefaultMetaData) formats it.
 * ------------------------------------------------------------------------------------------- */

typedef void (*BlockFormatterWorker)(void *reader, void *writer);

enum { F_CALLBACK, F_STRING, F_NUMERIC };

typedef struct Formatter {
	int refs;            /* the managed handle, and each metadata, session or query that holds it */
	int kind;
	uint32_t type;       /* F_CALLBACK, F_NUMERIC: the data type of the values it formats */
	BlockFormatterWorker worker;
	char16 *invalid;     /* the text of an empty value */
	uint8_t truncate;    /* F_STRING: cut texts to 65535 characters */
	char16 *negative_sign, *group_separator, *decimal_separator;
	int negative_pattern, decimal_digits, ngroups;
	int *group_sizes;
} Formatter;

static char16 *u16_copy(const char16 *s)
{
	size_t n = u16len(s);
	char16 *p = malloc((n + 1) * sizeof(char16));
	if (n) memcpy(p, s, n * sizeof(char16));
	p[n] = 0;
	return p;
}

static Formatter *formatter_new(int kind, const char16 *invalid)
{
	Formatter *f = calloc(1, sizeof(Formatter));
	f->refs = 1;
	f->kind = kind;
	f->invalid = u16_copy(invalid);
	return f;
}

static Formatter *formatter_hold(Formatter *f)
{
	pthread_mutex_lock(&lock);
	if (f) f->refs++;
	pthread_mutex_unlock(&lock);
	return f;
}

static void formatter_release(Formatter *f)
{
	if (!f) return;
	pthread_mutex_lock(&lock);
	int last = --f->refs == 0;
	pthread_mutex_unlock(&lock);
	if (!last) return;
	free(f->invalid); free(f->negative_sign); free(f->group_separator); free(f->decimal_separator); free(f->group_sizes);
	free(f);
}

EXPORT void *SessionCreateFormatter(void *ptr, uint32_t dataType, const char16 *invalidValue)
{
	Formatter *f = formatter_new(F_CALLBACK, invalidValue);
	f->worker = (BlockFormatterWorker)ptr;
	f->type = dataType;
	return f;
}

EXPORT void *CreateStringFormatter(uint8_t truncate, const char16 *invalidValue)
{
	Formatter *f = formatter_new(F_STRING, invalidValue);
	f->type = T_STRING;
	f->truncate = truncate;
	return f;
}

EXPORT void *CreateNumericFormatter(uint32_t dataType, const char16 *negativeSign, int32_t negativePattern, int32_t *groupSizes, int32_t groupSizesLength,
	const char16 *groupSeparator, const char16 *decimalSeparator, int32_t decimalDigits, const char16 *invalidValue)
{
	Formatter *f = formatter_new(F_NUMERIC, invalidValue);
	f->type = dataType;
	f->negative_sign = u16_copy(negativeSign);
	f->negative_pattern = negativePattern;
	f->ngroups = groupSizesLength > 0 ? groupSizesLength : 0;
	f->group_sizes = malloc((size_t)(f->ngroups ? f->ngroups : 1) * sizeof(int));
	if (f->ngroups) memcpy(f->group_sizes, groupSizes, (size_t)f->ngroups * sizeof(int));
	f->group_separator = u16_copy(groupSeparator);
	f->decimal_separator = u16_copy(decimalSeparator);
	f->decimal_digits = decimalDigits < 0 ? 0 : decimalDigits;
	return f;
}

EXPORT void ReleaseFormatterRef(void *formatter) { formatter_release(formatter); }

EXPORT void SessionSetDefaultMetaData(void *session, uint32_t dataType, void *defaultFormatter, void *defaultComparer, void *defaultProperties)
{
	Session *s = session;
	(void)defaultComparer; (void)defaultProperties;
	if (dataType >= 12) return;
	Formatter *old = s->formatters[dataType];
	s->formatters[dataType] = formatter_hold(defaultFormatter);
	formatter_release(old);
}

/* The values a managed formatter reads (all valid) and the texts it writes, one block. */
typedef struct ArrayReader { uint32_t type; uint64_t n; const Value *values; } ArrayReader;
typedef struct ArrayWriter { uint64_t n; Value *values; } ArrayWriter;

EXPORT uint64_t ArrayReaderAvailable(void *handle) { return ((ArrayReader *)handle)->n; }

#define ARRAY_READ(NAME, CTYPE, FIELD) \
EXPORT void NAME(void *handle, CTYPE *data) \
{ \
	ArrayReader *r = handle; \
	for (uint64_t k = 0; k < r->n; k++) data[k] = (CTYPE)r->values[k].FIELD; \
}

ARRAY_READ(ArrayReaderReadInt, int32_t, i)
ARRAY_READ(ArrayReaderReadBool, int32_t, i)
ARRAY_READ(ArrayReaderReadLong, int64_t, i)
ARRAY_READ(ArrayReaderReadDate, int64_t, i)
ARRAY_READ(ArrayReaderReadDateTime, int64_t, i)
ARRAY_READ(ArrayReaderReadTime, int64_t, i)
ARRAY_READ(ArrayReaderReadTimeSpan, int64_t, i)
ARRAY_READ(ArrayReaderReadDouble, double, d)
ARRAY_READ(ArrayReaderReadFloat, float, d)
ARRAY_READ(ArrayReaderReadDecimal, DecimalStruct, m)

EXPORT void ArrayReaderGetStringLength(void *handle, uint32_t *lengths)
{
	ArrayReader *r = handle;
	for (uint64_t k = 0; k < r->n; k++) lengths[k] = r->values[k].s.n;
}

/* Fills the strings the caller allocated at the lengths ArrayReaderGetStringLength gave. */
EXPORT void ArrayReaderReadString(void *handle, char16 **data)
{
	ArrayReader *r = handle;
	for (uint64_t k = 0; k < r->n; k++) if (data[k]) memcpy(data[k], r->values[k].s.p, r->values[k].s.n * sizeof(char16));
}

EXPORT uint32_t ArrayReaderGetBinaryDataLength(void *handle, uint32_t row)
{
	ArrayReader *r = handle;
	return row < r->n ? r->values[row].s.n : 0;
}

EXPORT void ArrayReaderReadBinaryData(void *handle, uint8_t *data, uint32_t row)
{
	ArrayReader *r = handle;
	if (row < r->n && data) memcpy(data, r->values[row].s.p, r->values[row].s.n);
}

EXPORT void ArrayWriterWriteString(void *handle, const char16 **data, uint32_t *lengths, uint64_t count)
{
	ArrayWriter *w = handle;
	for (uint64_t k = 0; k < count && k < w->n; k++) {
		value_free(T_STRING, &w->values[k]);
		memset(&w->values[k], 0, sizeof(Value));
		if (data[k]) set_string(&w->values[k], data[k], lengths ? lengths[k] : u16len(data[k]));
	}
}

/* Appends n UTF-16 units to a growing text. */
static void text_put(char16 **text, size_t *len, const char16 *s, size_t n)
{
	*text = realloc(*text, (*len + n + 1) * sizeof(char16));
	if (n) memcpy(*text + *len, s, n * sizeof(char16));
	*len += n;
	(*text)[*len] = 0;
}

static void text_ascii(char16 **text, size_t *len, const char *s, size_t n)
{
	for (size_t i = 0; i < n; i++) { char16 c = (char16)(unsigned char)s[i]; text_put(text, len, &c, 1); }
}

/* A number as the numeric formatter writes it: its digits rounded to the formatter's decimals,
 * the integer digits grouped by the group sizes (from the decimal separator leftwards, the last
 * size repeating; a size of 0 ends the grouping), and the sign as the negative pattern places it:
 * 0 (n), 1 -n, 2 - n, 3 n-, 4 n -. */
static void format_number(const Formatter *f, uint32_t type, const Value *v, Value *out)
{
	char digits[400];
	int n;
	if (type == T_REAL || type == T_SINGLE || type == T_CURRENCY) {
		double x = as_real(type, v);
		if (isnan(x) || isinf(x)) { set_string(out, f->invalid, u16len(f->invalid)); return; }
		n = snprintf(digits, sizeof digits, "%.*f", f->decimal_digits > 99 ? 99 : f->decimal_digits, x);
	} else {
		n = snprintf(digits, sizeof digits, "%lld", (long long)v->i);
		if (f->decimal_digits > 0) {
			digits[n++] = '.';
			for (int k = 0; k < f->decimal_digits && n < (int)sizeof digits - 1; k++) digits[n++] = '0';
			digits[n] = 0;
		}
	}
	const char *p = digits;
	int negative = *p == '-';
	if (negative) p++;
	/* a value that rounds to zero has no sign */
	if (!strpbrk(p, "123456789")) negative = 0;
	const char *point = strchr(p, '.');
	size_t whole = point ? (size_t)(point - p) : strlen(p);
	/* where the group separators go: after the i-th integer digit from the left */
	uint8_t *separator_after = calloc(whole + 1, 1);
	size_t at = whole;
	for (int g = 0; f->ngroups && at > 0; g = g + 1 < f->ngroups ? g + 1 : g) {
		int size = f->group_sizes[g];
		if (size <= 0 || (size_t)size >= at) break;
		at -= (size_t)size;
		separator_after[at] = 1;
	}
	char16 *text = NULL;
	size_t len = 0;
	const char16 *sign = f->negative_sign ? f->negative_sign : (const char16 *)u"-";
	if (negative && f->negative_pattern == 0) text_ascii(&text, &len, "(", 1);
	if (negative && (f->negative_pattern == 1 || f->negative_pattern == 2)) {
		text_put(&text, &len, sign, u16len(sign));
		if (f->negative_pattern == 2) text_ascii(&text, &len, " ", 1);
	}
	for (size_t i = 0; i < whole; i++) {
		if (i && separator_after[i]) text_put(&text, &len, f->group_separator, u16len(f->group_separator));
		text_ascii(&text, &len, p + i, 1);
	}
	if (point) {
		text_put(&text, &len, f->decimal_separator, u16len(f->decimal_separator));
		text_ascii(&text, &len, point + 1, strlen(point + 1));
	}
	if (negative && (f->negative_pattern == 3 || f->negative_pattern == 4)) {
		if (f->negative_pattern == 4) text_ascii(&text, &len, " ", 1);
		text_put(&text, &len, sign, u16len(sign));
	}
	if (negative && f->negative_pattern == 0) text_ascii(&text, &len, ")", 1);
	if (!text) text_ascii(&text, &len, "", 0);
	set_string(out, text, len);
	free(text);
	free(separator_after);
}

/* A value of the data type `type` as text: an empty value as the formatter's empty text. */
static void format_value(const Formatter *f, uint32_t type, const Value *v, Value *out)
{
	memset(out, 0, sizeof *out);
	if (!v->valid) { set_string(out, f->invalid, u16len(f->invalid)); return; }
	if (f->kind == F_STRING && type == T_STRING) {
		set_string(out, v->s.p, f->truncate && v->s.n > 65535 ? 65535 : v->s.n);
		return;
	}
	if (f->kind == F_NUMERIC && type != T_STRING && type != T_BINARY) {
		format_number(f, type, v, out);
		return;
	}
	if (f->kind == F_CALLBACK) {
		/* the managed formatter reads the value as a value of its own data type */
		Value x;
		convert(type, v, f->type, &x);
		ArrayReader r = { f->type, 1, &x };
		ArrayWriter w = { 1, out };
		f->worker(&r, &w);
	}
}

/* Metadata callbacks: the formatter of each metadata id. A builder's cursor builders set them;
 * building copies them into the callbacks that a query executor is given. */
typedef struct CursorMetaData {
	char16 *id;
	Formatter *formatter;
} CursorMetaData;

typedef struct MetaData {
	int n, cap;
	CursorMetaData **cursors;
} MetaData;

EXPORT void *MetaDataCallbacksBuilderCreate(void) { return calloc(1, sizeof(MetaData)); }

EXPORT void *MetaDataCallbacksBuilderCreateCursorBuilder(void *builder, const char16 *id)
{
	MetaData *md = builder;
	CursorMetaData *c = calloc(1, sizeof(CursorMetaData));
	c->id = u16_copy(id);
	GROW(md->cursors, md->n, md->cap);
	md->cursors[md->n++] = c;
	return c;
}

EXPORT void CursorMetaDataBuilderSetFormatter(void *builder, void *formatter)
{
	CursorMetaData *c = builder;
	Formatter *old = c->formatter;
	c->formatter = formatter_hold(formatter);
	formatter_release(old);
}

/* The stand-in sorts by its own value order and asks no column properties of the managed side. */
EXPORT void CursorMetaDataBuilderSetComparer(void *builder, void *comparer) { (void)builder; (void)comparer; }
EXPORT void CursorMetaDataBuilderSetPropertiesCallback(void *builder, void *ptr) { (void)builder; (void)ptr; }

EXPORT void *MetaDataCallbacksBuilderBuild(void *builder, void *session)
{
	MetaData *md = builder, *built = calloc(1, sizeof(MetaData));
	(void)session;
	for (int i = 0; i < md->n; i++) {
		CursorMetaData *c = calloc(1, sizeof(CursorMetaData));
		c->id = u16_copy(md->cursors[i]->id);
		c->formatter = formatter_hold(md->cursors[i]->formatter);
		GROW(built->cursors, built->n, built->cap);
		built->cursors[built->n++] = c;
	}
	return built;
}

EXPORT void MetaDataCallbacksFree(void *callbacks)
{
	MetaData *md = callbacks;
	if (!md) return;
	for (int i = 0; i < md->n; i++) { free(md->cursors[i]->id); formatter_release(md->cursors[i]->formatter); free(md->cursors[i]); }
	free(md->cursors);
	free(md);
}

EXPORT void MetaDataCallbacksBuilderFree(void *builder) { MetaDataCallbacksFree(builder); }

/* The formatter of a metadata id: the one the callbacks name, else the session's for the type. */
static Formatter *find_formatter(const MetaData *md, const Session *s, const char *meta, uint32_t type)
{
	for (int i = 0; md && meta && i < md->n; i++)
		if (md->cursors[i]->formatter && id_equals(meta, md->cursors[i]->id)) return md->cursors[i]->formatter;
	return type < 12 ? s->formatters[type] : NULL;
}

/* Gives each Format (and FormatValidOnly) call of an expression the formatter of its argument's values. */
static void bind_formatters_expr(Expr *e, const MetaData *md, const Session *s)
{
	if (!e) return;
	for (int i = 0; i < e->nargs; i++) bind_formatters_expr(e->args[i], md, s);
	if (e->kind == E_CALL && (!strcmp(e->name, "Format") || !strcmp(e->name, "FormatValidOnly")) && e->nargs == 1 && !e->formatter)
		e->formatter = formatter_hold(find_formatter(md, s, e->args[0]->meta ? e->args[0]->meta : e->meta, e->args[0]->type));
}

static void bind_formatters_source(Source *src, const MetaData *md, const Session *s);

static void bind_formatters(Query *q, const MetaData *md, const Session *s)
{
	Expr **all;
	int n = query_exprs(q, &all);
	for (int i = 0; i < n; i++) bind_formatters_expr(all[i], md, s);
	free(all);
	bind_formatters_source(q->src, md, s);
}

static void bind_formatters_source(Source *src, const MetaData *md, const Session *s)
{
	if (!src) return;
	if (src->sub) bind_formatters(src->sub, md, s);
	bind_formatters_source(src->left, md, s);
	bind_formatters_source(src->right, md, s);
	bind_formatters_expr(src->on, md, s);
}

/* ---------------------------------------------------------------------------------------------
 * Files the engine reads: a file by name, or the reading end of an anonymous pipe (on Mono a
 * SafePipeHandle stands for a file descriptor).
 * ------------------------------------------------------------------------------------------- */

typedef struct File {
	int fd;
	int owns_fd;
	int error;
	volatile int cancelled;
	int64_t pos;
	uint8_t buf[65536];
	size_t len, at;
} File;

EXPORT void *FileOpenAnonymousPipeReader(void *handle)
{
	File *f = calloc(1, sizeof(File));
	f->fd = (int)(intptr_t)handle;
	return f;
}

EXPORT void *FileOpenRead(const char16 *filename)
{
	File *f = calloc(1, sizeof(File));
	char *name = u16_dup(filename);
	f->fd = name ? open(name, O_RDONLY) : -1;
	f->owns_fd = 1;
	if (f->fd < 0) f->error = errno ? errno : ENOENT;
	free(name);
	return f;
}

EXPORT uint8_t FileIsError(void *file) { return ((File *)file)->error != 0; }
EXPORT int32_t FileGetError(void *file) { return ((File *)file)->error; }
EXPORT int64_t FileGetPos(void *file) { return ((File *)file)->pos; }
EXPORT void FileCancel(void *file) { ((File *)file)->cancelled = 1; }

EXPORT void FileClose(void *file)
{
	File *f = file;
	if (!f) return;
	if (f->owns_fd && f->fd >= 0) close(f->fd);
	free(f);
}

/* Reads n bytes; 0 at the end of the data, an error or a cancel. */
static int file_read(File *f, void *out, size_t n)
{
	uint8_t *o = out;
	while (n) {
		if (f->at == f->len) {
			if (f->cancelled || f->error) return 0;
			ssize_t got = read(f->fd, f->buf, sizeof f->buf);
			if (got < 0 && errno == EINTR) continue;
			if (got < 0) { f->error = errno; return 0; }
			if (got == 0) return 0;
			f->len = (size_t)got;
			f->at = 0;
		}
		size_t k = f->len - f->at < n ? f->len - f->at : n;
		memcpy(o, f->buf + f->at, k);
		f->at += k; o += k; n -= k; f->pos += (int64_t)k;
	}
	return 1;
}

/* Reads to the end, so that a writer on the other end of a pipe is never left blocked. */
static void file_drain(File *f)
{
	uint8_t b[4096];
	while (file_read(f, b, sizeof b)) { }
	f->at = f->len;
	while (!f->cancelled && !f->error) {
		ssize_t got = read(f->fd, b, sizeof b);
		if (got < 0 && errno == EINTR) continue;
		if (got <= 0) break;
	}
}

/* ---------------------------------------------------------------------------------------------
 * SBDF import: the binary table format as Elteno.Dxp.Data.Formats.Sbdf writes it
 * (083_EltenoDxp/src/Data/Formats/Sbdf): "SBDF", major and minor version; the table metadata
 * (properties, then per column its name, value type id and properties); then slices, each a 1, a
 * row count and the values row by row (a 0 or 1 validity byte, then the value as BinaryWriter
 * writes it); a 0 ends the table.
 * ------------------------------------------------------------------------------------------- */

enum { V_BOOL = 1, V_INT = 2, V_LONG = 3, V_FLOAT = 4, V_DOUBLE = 5, V_DATETIME = 6, V_DATE = 7, V_TIME = 8,
	V_TIMESPAN = 9, V_STRING = 10, V_BINARY = 12, V_DECIMAL = 13 };

static int sbdf_type(int id, uint32_t *type)
{
	switch (id) {
	case V_BOOL: *type = T_BOOL; return 1;
	case V_INT: *type = T_INT; return 1;
	case V_LONG: *type = T_LONG; return 1;
	case V_FLOAT: *type = T_SINGLE; return 1;
	case V_DOUBLE: *type = T_REAL; return 1;
	case V_DATETIME: *type = T_DATETIME; return 1;
	case V_DATE: *type = T_DATE; return 1;
	case V_TIME: *type = T_TIME; return 1;
	case V_TIMESPAN: *type = T_TIMESPAN; return 1;
	case V_STRING: *type = T_STRING; return 1;
	case V_BINARY: *type = T_BINARY; return 1;
	case V_DECIMAL: *type = T_CURRENCY; return 1;
	default: return 0;
	}
}

/* A length as BinaryWriter writes a string's: 7 bits a byte, low bits first. */
static int read_7bit(File *f, uint32_t *n)
{
	uint32_t v = 0;
	for (int shift = 0; shift < 35; shift += 7) {
		uint8_t b;
		if (!file_read(f, &b, 1)) return 0;
		v |= (uint32_t)(b & 0x7F) << shift;
		if (!(b & 0x80)) { *n = v; return 1; }
	}
	return 0;
}

/* A string as BinaryWriter writes it (a length, then UTF-8), into v as UTF-16. */
static int read_string(File *f, Value *v)
{
	uint32_t n;
	if (!read_7bit(f, &n)) return 0;
	char *s = malloc(n + 1);
	if (n && !file_read(f, s, n)) { free(s); return 0; }
	char16 *w = malloc((n + 1) * sizeof(char16));
	size_t k = 0;
	for (uint32_t i = 0; i < n;) {
		unsigned char c = (unsigned char)s[i];
		uint32_t cp; int len;
		if (c < 0x80) { cp = c; len = 1; }
		else if ((c >> 5) == 6) { cp = c & 0x1F; len = 2; }
		else if ((c >> 4) == 14) { cp = c & 0x0F; len = 3; }
		else { cp = c & 0x07; len = 4; }
		for (int j = 1; j < len && i + j < n; j++) cp = (cp << 6) | ((unsigned char)s[i + j] & 0x3F);
		i += (uint32_t)len;
		if (cp >= 0x10000) { cp -= 0x10000; w[k++] = (char16)(0xD800 + (cp >> 10)); w[k++] = (char16)(0xDC00 + (cp & 0x3FF)); }
		else w[k++] = (char16)cp;
	}
	set_string(v, w, k);
	free(w);
	free(s);
	return 1;
}

/* One value of SBDF type id into v (left invalid when its validity byte is 0). */
static int read_sbdf_value(File *f, int id, Value *v)
{
	uint8_t marker;
	memset(v, 0, sizeof *v);
	if (!file_read(f, &marker, 1)) return 0;
	if (marker == 0) return 1;
	if (marker != 1) return 0;
	switch (id) {
	case V_BOOL: { uint8_t b; if (!file_read(f, &b, 1)) return 0; v->i = b != 0; break; }
	case V_INT: { int32_t x; if (!file_read(f, &x, 4)) return 0; v->i = x; break; }
	case V_LONG: case V_DATETIME: case V_DATE: case V_TIME: case V_TIMESPAN:
		if (!file_read(f, &v->i, 8)) return 0;
		break;
	case V_FLOAT: { float x; if (!file_read(f, &x, 4)) return 0; v->d = x; break; }
	case V_DOUBLE: if (!file_read(f, &v->d, 8)) return 0; break;
	case V_STRING: return read_string(f, v);
	case V_BINARY: {
		int32_t n;
		if (!file_read(f, &n, 4) || n < 0) return 0;
		v->s.p = malloc(n ? (size_t)n : 1);
		if (n && !file_read(f, v->s.p, (size_t)n)) { free(v->s.p); return 0; }
		v->s.n = (uint32_t)n;
		break;
	}
	case V_DECIMAL: {
		/* BinaryWriter: lo, mid, hi, flags */
		int32_t bits[4];
		if (!file_read(f, bits, 16)) return 0;
		v->m.lo64 = (uint64_t)(uint32_t)bits[0] | ((uint64_t)(uint32_t)bits[1] << 32);
		v->m.hi32 = (uint32_t)bits[2];
		v->m.scale = (uint8_t)((bits[3] >> 16) & 0xFF);
		v->m.sign = (uint8_t)((uint32_t)bits[3] >> 31 ? 0x80 : 0);
		v->m.reserved = 0;
		break;
	}
	default: return 0;
	}
	v->valid = 1;
	return 1;
}

/* Properties: a count, then name, value type id and value each. */
static int skip_properties(File *f)
{
	int32_t count;
	if (!file_read(f, &count, 4) || count < 0) return 0;
	for (int32_t i = 0; i < count; i++) {
		Value name, value;
		uint8_t id;
		if (!read_string(f, &name)) return 0;
		value_free(T_STRING, &name);
		if (!file_read(f, &id, 1)) return 0;
		if (!read_sbdf_value(f, id, &value)) return 0;
		uint32_t t;
		if (sbdf_type(id, &t)) value_free(t, &value);
	}
	return 1;
}

static Table *import_sbdf(Session *s, File *f)
{
	uint8_t header[6];
	if (!file_read(f, header, 6) || memcmp(header, "SBDF", 4) != 0 || header[4] != 1) return NULL;
	if (!skip_properties(f)) return NULL;
	int32_t ncols;
	if (!file_read(f, &ncols, 4) || ncols < 0) return NULL;
	Table *t = table_new();
	int *ids = calloc((size_t)ncols + 1, sizeof(int));
	int ok = 1;
	for (int32_t c = 0; c < ncols && ok; c++) {
		Value name;
		uint8_t id;
		uint32_t type;
		ok = read_string(f, &name) && file_read(f, &id, 1) && sbdf_type(id, &type) && skip_properties(f);
		if (name.valid) value_free(T_STRING, &name);
		if (ok) { ids[c] = id; table_add(t, column_new(type)); }
	}
	uint64_t row = 0;
	while (ok) {
		uint8_t marker;
		int32_t rows;
		if (!file_read(f, &marker, 1)) { ok = 0; break; }
		if (marker == 0) break;
		if (marker != 1 || !file_read(f, &rows, 4) || rows <= 0) { ok = 0; break; }
		for (int32_t r = 0; r < rows && ok; r++, row++)
			for (int32_t c = 0; c < ncols && ok; c++) {
				Value v;
				ok = read_sbdf_value(f, ids[c], &v);
				if (ok) *column_slot(t->cols[c], row) = v;
			}
	}
	free(ids);
	if (!ok) { table_free_all(t); return NULL; }
	for (uint64_t c = 0; c < t->ncols; c++) session_add_column(s, t->cols[c]);
	session_add_table(s, t);
	return t;
}

/* Imports an SBDF table from a file or pipe into a table of the session; NULL when the data is
 * no SBDF table. The partial-table callback is not called: the table comes whole. */
EXPORT void *ImportSbdf(void *session, void *fileHandle, void *callbackPtr)
{
	(void)callbackPtr;
	File *f = fileHandle;
	Table *t = import_sbdf(session, f);
	if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: SBDF import %s (%lu rows)\n", t ? "done" : "failed", t ? (unsigned long)table_rows(t) : 0UL);
	file_drain(f);
	return t;
}

EXPORT void *ImportSbdfImproved(void *session, void *fileHandle, void *callbackPtr)
{
	return ImportSbdf(session, fileHandle, callbackPtr);
}

/* ---------------------------------------------------------------------------------------------
 * Tables saved into and read from a document's zip archive. The managed side finishes the archive
 * first, then has the engine add one entry a table ("DataTables/<table id>") to the file, and on
 * loading reads that entry back. The stand-in adds the entry stored (not compressed), so the
 * archive stays a valid zip for the managed reader, and writes the table in its own plain form:
 * "EDXT", the table id (36 characters), the column count, then per column its id, type and row
 * count and per row a validity byte and, for a valid value, its 16 bytes (a string or a binary
 * value: its length and its UTF-16 units or bytes). Ids are kept, so the document's columns find
 * their data again.
 * ------------------------------------------------------------------------------------------- */

EXPORT void *FileOpenWrite(const char16 *filename)
{
	File *f = calloc(1, sizeof(File));
	char *name = u16_dup(filename);
	f->fd = name ? open(name, O_RDWR | O_CREAT, 0644) : -1;
	f->owns_fd = 1;
	if (f->fd < 0) f->error = errno ? errno : ENOENT;
	free(name);
	return f;
}

/* What a table's write takes: the table, whether its free columns go too, the columns to write. */
typedef struct WriteSettings {
	char table_id[40];
	uint8_t include_free;
	int ncols, capcols;
	char (*cols)[40];
} WriteSettings;

static void ascii_id(char *out, const char16 *id)
{
	size_t i = 0;
	for (; id && id[i] && i < 36; i++) out[i] = (char)id[i];
	out[i] = 0;
}

EXPORT void *WriteTableSettingsCreate(const char16 *tableId, uint8_t includeFreeColumns)
{
	WriteSettings *w = calloc(1, sizeof(WriteSettings));
	ascii_id(w->table_id, tableId);
	w->include_free = includeFreeColumns;
	return w;
}

EXPORT void WriteTableSettingsDestroy(void *handle)
{
	WriteSettings *w = handle;
	if (!w) return;
	free(w->cols);
	free(w);
}

EXPORT void WriteTableSettingsIncludeColumn(void *handle, const char16 *columnId)
{
	WriteSettings *w = handle;
	GROW(w->cols, w->ncols, w->capcols);
	ascii_id(w->cols[w->ncols++], columnId);
}

typedef struct Buf { uint8_t *p; size_t n, cap; } Buf;

static void buf_put(Buf *b, const void *data, size_t n)
{
	if (b->n + n > b->cap) {
		size_t cap = b->cap ? b->cap : 4096;
		while (cap < b->n + n) cap *= 2;
		b->p = realloc(b->p, cap);
		b->cap = cap;
	}
	memcpy(b->p + b->n, data, n);
	b->n += n;
}

static void buf_u16(Buf *b, uint16_t v) { uint8_t x[2] = { (uint8_t)v, (uint8_t)(v >> 8) }; buf_put(b, x, 2); }
static void buf_u32(Buf *b, uint32_t v) { buf_u16(b, (uint16_t)v); buf_u16(b, (uint16_t)(v >> 16)); }
static void buf_u64(Buf *b, uint64_t v) { buf_u32(b, (uint32_t)v); buf_u32(b, (uint32_t)(v >> 32)); }

static uint32_t crc32_of(const uint8_t *p, size_t n)
{
	static uint32_t table[256];
	if (!table[1])
		for (uint32_t i = 0; i < 256; i++) {
			uint32_t c = i;
			for (int k = 0; k < 8; k++) c = c & 1 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			table[i] = c;
		}
	uint32_t c = 0xFFFFFFFFu;
	for (size_t i = 0; i < n; i++) c = table[(c ^ p[i]) & 0xFF] ^ (c >> 8);
	return c ^ 0xFFFFFFFFu;
}

static int column_included(const WriteSettings *w, const Column *c)
{
	if (w->include_free) return 1;
	for (int i = 0; i < w->ncols; i++) if (strcmp(w->cols[i], c->id) == 0) return 1;
	return 0;
}

static void serialize_table(const Table *t, const WriteSettings *w, Buf *b)
{
	uint64_t n = 0;
	for (uint64_t i = 0; i < t->ncols; i++) n += column_included(w, t->cols[i]);
	buf_put(b, "EDXT", 4);
	buf_put(b, t->id, 36);
	buf_u64(b, n);
	for (uint64_t i = 0; i < t->ncols; i++) {
		const Column *c = t->cols[i];
		if (!column_included(w, c)) continue;
		buf_put(b, c->id, 36);
		buf_u32(b, c->type);
		buf_u64(b, c->rows);
		for (uint64_t r = 0; r < c->rows; r++) {
			const Value *v = &c->v[r];
			uint8_t valid = v->valid;
			buf_put(b, &valid, 1);
			if (!valid) continue;
			if (c->type == T_STRING || c->type == T_BINARY) {
				buf_u32(b, v->s.n);
				buf_put(b, v->s.p, c->type == T_STRING ? v->s.n * sizeof(char16) : v->s.n);
			} else {
				buf_put(b, &v->m, 16);
			}
		}
	}
}

static int read_all_at(File *f, void *out, size_t n, off_t at)
{
	uint8_t *o = out;
	while (n) {
		ssize_t got = pread(f->fd, o, n, at);
		if (got < 0 && errno == EINTR) continue;
		if (got < 0) { f->error = errno; return 0; }
		if (got == 0) { f->error = EILSEQ; return 0; }
		o += got; n -= (size_t)got; at += got; f->pos += got;
	}
	return 1;
}

static uint16_t le16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t le32(const uint8_t *p) { return (uint32_t)le16(p) | (uint32_t)le16(p + 2) << 16; }

/* The archive's central directory: where it starts, its bytes and its entry count. An empty file
 * is an empty archive. */
static int zip_directory(File *f, off_t *cd_offset, uint8_t **cd, uint32_t *cd_size, uint16_t *entries)
{
	off_t size = lseek(f->fd, 0, SEEK_END);
	*cd_offset = 0; *cd = NULL; *cd_size = 0; *entries = 0;
	if (size <= 0) return size == 0;
	size_t tail = size < 65557 ? (size_t)size : 65557;
	uint8_t *t = malloc(tail);
	if (!read_all_at(f, t, tail, size - (off_t)tail)) { free(t); return 0; }
	int found = 0;
	for (size_t i = tail >= 22 ? tail - 22 + 1 : 0; i-- > 0; )
		if (le32(t + i) == 0x06054b50) {
			*entries = le16(t + i + 10);
			*cd_size = le32(t + i + 12);
			*cd_offset = le32(t + i + 16);
			found = 1;
			break;
		}
	free(t);
	if (!found) { f->error = EILSEQ; return 0; }
	*cd = malloc(*cd_size ? *cd_size : 1);
	return read_all_at(f, *cd, *cd_size, *cd_offset);
}

static int write_all_at(File *f, const uint8_t *p, size_t n, off_t at)
{
	while (n) {
		if (f->cancelled) { f->error = ECANCELED; return 0; }
		size_t k = n < 65536 ? n : 65536;
		ssize_t put = pwrite(f->fd, p, k, at);
		if (put < 0 && errno == EINTR) continue;
		if (put < 0) { f->error = errno; return 0; }
		p += put; n -= (size_t)put; at += put; f->pos = at;
	}
	return 1;
}

EXPORT void WriteTableSettingsWriteToZip(void *sessionHandle, void *writeTableSettingsHandle, void *file, const char16 *entry)
{
	Session *s = sessionHandle;
	WriteSettings *w = writeTableSettingsHandle;
	File *f = file;
	Table *t = NULL;
	pthread_mutex_lock(&lock);
	for (uint64_t i = 0; i < s->ntables && !t; i++)
		if (strcmp(s->tables[i]->id, w->table_id) == 0) t = s->tables[i];
	if (!t) { pthread_mutex_unlock(&lock); f->error = ENOENT; return; }
	Buf data = { 0 };
	serialize_table(t, w, &data);
	pthread_mutex_unlock(&lock);

	off_t cd_offset; uint8_t *cd; uint32_t cd_size; uint16_t entries;
	if (!zip_directory(f, &cd_offset, &cd, &cd_size, &entries)) { free(data.p); return; }
	char *name = u16_dup(entry);
	uint16_t nlen = (uint16_t)strlen(name);
	uint32_t crc = crc32_of(data.p, data.n);
	Buf out = { 0 };
	/* The local header and the stored data go where the directory was... */
	buf_u32(&out, 0x04034b50); buf_u16(&out, 20); buf_u16(&out, 0x0800); buf_u16(&out, 0);
	buf_u16(&out, 0); buf_u16(&out, 0x21); buf_u32(&out, crc); buf_u32(&out, (uint32_t)data.n);
	buf_u32(&out, (uint32_t)data.n); buf_u16(&out, nlen); buf_u16(&out, 0); buf_put(&out, name, nlen);
	buf_put(&out, data.p, data.n);
	/* ...then the directory, with the new entry, and its end record. */
	uint32_t new_cd_offset = (uint32_t)cd_offset + (uint32_t)out.n;
	buf_put(&out, cd, cd_size);
	buf_u32(&out, 0x02014b50); buf_u16(&out, 20); buf_u16(&out, 20); buf_u16(&out, 0x0800); buf_u16(&out, 0);
	buf_u16(&out, 0); buf_u16(&out, 0x21); buf_u32(&out, crc); buf_u32(&out, (uint32_t)data.n);
	buf_u32(&out, (uint32_t)data.n); buf_u16(&out, nlen); buf_u16(&out, 0); buf_u16(&out, 0);
	buf_u16(&out, 0); buf_u16(&out, 0); buf_u32(&out, 0); buf_u32(&out, (uint32_t)cd_offset);
	buf_put(&out, name, nlen);
	uint32_t new_cd_size = (uint32_t)(out.n - (new_cd_offset - (uint32_t)cd_offset));
	buf_u32(&out, 0x06054b50); buf_u16(&out, 0); buf_u16(&out, 0); buf_u16(&out, (uint16_t)(entries + 1));
	buf_u16(&out, (uint16_t)(entries + 1)); buf_u32(&out, new_cd_size); buf_u32(&out, new_cd_offset); buf_u16(&out, 0);
	f->pos = cd_offset;
	if (write_all_at(f, out.p, out.n, cd_offset) && ftruncate(f->fd, cd_offset + (off_t)out.n) != 0)
		f->error = errno;
	if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: wrote table %s to %s (%lu bytes)\n", t->id, name, (unsigned long)data.n);
	free(name); free(cd); free(data.p); free(out.p);
}

typedef struct Cursor { const uint8_t *p; size_t n, at; int ok; } Cursor;

static const uint8_t *take(Cursor *c, size_t n)
{
	if (!c->ok || c->n - c->at < n) { c->ok = 0; return NULL; }
	c->at += n;
	return c->p + c->at - n;
}

static uint64_t take_u64(Cursor *c)
{
	const uint8_t *p = take(c, 8);
	return p ? (uint64_t)le32(p) | (uint64_t)le32(p + 4) << 32 : 0;
}

static uint32_t take_u32(Cursor *c) { const uint8_t *p = take(c, 4); return p ? le32(p) : 0; }

static int ignored(const char *id, const char16 **ignore, uint64_t n)
{
	for (uint64_t i = 0; i < n; i++) if (id_equals(id, ignore[i])) return 1;
	return 0;
}

static Table *deserialize_table(const uint8_t *p, size_t n, const char16 **ignore, uint64_t nignore)
{
	Cursor c = { p, n, 0, 1 };
	const uint8_t *magic = take(&c, 4);
	if (!magic || memcmp(magic, "EDXT", 4) != 0) return NULL;
	Table *t = calloc(1, sizeof(Table));
	t->refs = 1;
	const uint8_t *id = take(&c, 36);
	if (id) memcpy(t->id, id, 36);
	uint64_t ncols = take_u64(&c);
	for (uint64_t i = 0; i < ncols && c.ok; i++) {
		Column *col = calloc(1, sizeof(Column));
		col->refs = 1;
		const uint8_t *cid = take(&c, 36);
		if (cid) memcpy(col->id, cid, 36);
		col->type = take_u32(&c);
		uint64_t rows = take_u64(&c);
		for (uint64_t r = 0; r < rows && c.ok; r++) {
			Value *v = column_slot(col, r);
			const uint8_t *valid = take(&c, 1);
			if (!valid || !*valid) continue;
			if (col->type == T_STRING || col->type == T_BINARY) {
				uint32_t len = take_u32(&c);
				size_t bytes = col->type == T_STRING ? (size_t)len * sizeof(char16) : len;
				const uint8_t *data = take(&c, bytes);
				if (!data) break;
				v->s.p = calloc(1, bytes + sizeof(char16));
				memcpy(v->s.p, data, bytes);
				v->s.n = len;
			} else {
				const uint8_t *data = take(&c, 16);
				if (!data) break;
				memcpy(&v->m, data, 16);
			}
			v->valid = 1;
		}
		if (ignored(col->id, ignore, nignore)) column_free(col);
		else table_add(t, col);
	}
	if (!c.ok) { table_free_all(t); return NULL; }
	return t;
}

EXPORT void *ColumnManagerReadTableFromZip(void *session, void *file, uint32_t settings, const char16 *entry, const char16 **columnsToIgnore, uint64_t columnsToIgnoreLength)
{
	(void)settings;
	Session *s = session;
	File *f = file;
	off_t cd_offset; uint8_t *cd; uint32_t cd_size; uint16_t entries;
	if (!zip_directory(f, &cd_offset, &cd, &cd_size, &entries)) return NULL;
	char *name = u16_dup(entry);
	size_t nlen = strlen(name);
	Table *t = NULL;
	int found = 0;
	for (uint32_t at = 0, k = 0; k < entries && at + 46 <= cd_size; k++) {
		const uint8_t *e = cd + at;
		uint16_t elen = le16(e + 28), xlen = le16(e + 30), clen = le16(e + 32);
		if (le32(e) != 0x02014b50) break;
		if (elen == nlen && at + 46 + elen <= cd_size && memcmp(e + 46, name, nlen) == 0) {
			found = 1;
			uint16_t method = le16(e + 10);
			uint32_t size = le32(e + 20), offset = le32(e + 42);
			uint8_t local[30];
			if (method != 0) { f->error = EILSEQ; break; }
			if (!read_all_at(f, local, 30, offset)) break;
			uint8_t *data = malloc(size ? size : 1);
			if (read_all_at(f, data, size, (off_t)offset + 30 + le16(local + 26) + le16(local + 28)))
				t = deserialize_table(data, size, columnsToIgnore, columnsToIgnoreLength);
			free(data);
			if (!t && !f->error) f->error = EILSEQ;
			break;
		}
		at += 46 + elen + xlen + clen;
	}
	if (!found && !f->error) f->error = ENOENT;
	if (t) {
		for (uint64_t c = 0; c < t->ncols; c++) session_add_column(s, t->cols[c]);
		session_add_table(s, t);
	}
	if (getenv("ELTENO_ENGINE_TRACE")) fprintf(stderr, "EltenoDataEngine stand-in: read table %s: %s\n", name, t ? "done" : "failed");
	free(name); free(cd);
	return t;
}
