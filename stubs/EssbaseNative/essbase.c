/*
 * A stand-in for the native Essbase API library (Elteno.Dxp.Data.Adapters.EssbaseNative64.dll)
 * that the Essbase client process (108) calls, written from its DllImports: the client of an
 * outside Essbase server, which can't be had here. It initialises, keeps the logging settings it
 * is given, reports its own version, and refuses every connection, as no Essbase server is
 * reachable: a refused call answers no handle (or false) with the error code
 * ESSBASE_NO_SERVER. The calls that need a connection are never reached through the client's
 * handlers (they find no open connection first) and refuse the same way; the free calls free
 * nothing, as nothing is handed out.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stddef.h>

#define EXPORT __attribute__((visibility("default")))

/* The error code of a refused connection: the system's "connection refused" (ECONNREFUSED). */
#define ESSBASE_NO_SERVER 111

typedef void (*log_method)(const char *logger_name, uint32_t level, const uint16_t *message);

static bool initialized;
static uint32_t default_log_level;
static log_method log_callback;
static uint32_t members_cached, members_shrink;

static const char version[] = "EssbaseNative stand-in (no Essbase server reachable)";

static bool refuse(int64_t *error_code)
{
	*error_code = ESSBASE_NO_SERVER;
	return false;
}

EXPORT void reset_logging(uint32_t level) { default_log_level = level; }

EXPORT bool set_essbase_log_level(const char *logger_name, uint32_t level)
{
	(void) level;
	return logger_name != NULL;
}

EXPORT bool set_essbase_log_method(log_method method)
{
	log_callback = method;
	return true;
}

EXPORT void configure_members_caching(uint32_t max_members_cached, uint32_t shrink_size)
{
	members_cached = max_members_cached;
	members_shrink = shrink_size;
}

EXPORT int64_t get_api_version_number(void) { return 0; }

EXPORT bool is_essbase_api_installed(int64_t *error_code)
{
	*error_code = 0;
	return true;
}

EXPORT bool initialize_essbase_api(int64_t *error_code)
{
	*error_code = 0;
	initialized = true;
	return true;
}

EXPORT bool free_essbase_api(int64_t *error_code)
{
	*error_code = 0;
	initialized = false;
	return true;
}

/* Writes the version as UTF-16 into the caller's buffer of capacity characters. */
EXPORT bool get_essbase_api_version(uint16_t *buffer, uint32_t capacity, int64_t *error_code)
{
	size_t i;
	if (capacity < sizeof version)
		return refuse(error_code);
	for (i = 0; i < sizeof version; i++)
		buffer[i] = (uint16_t) version[i];
	*error_code = 0;
	return true;
}

EXPORT bool get_essbase_server_version(void *connection, uint16_t *buffer, uint32_t capacity, int64_t *error_code)
{
	(void) connection; (void) buffer; (void) capacity;
	return refuse(error_code);
}

EXPORT void *open_essbase_connection(const uint16_t *server, const uint16_t *user, const uint16_t *password, int64_t *error_code)
{
	(void) server; (void) user; (void) password;
	refuse(error_code);
	return NULL;
}

EXPORT bool is_valid_essbase_connection(void *connection, int64_t *error_code)
{
	(void) connection;
	return refuse(error_code);
}

EXPORT void *list_essbase_cubes(void *connection, uint16_t *size)
{
	(void) connection;
	*size = 0;
	return NULL;
}

EXPORT void *list_essbase_alias_tables(void *connection, const uint16_t *application, const uint16_t *cube, uint16_t *size,
	bool *success, int64_t *error_code)
{
	(void) connection; (void) application; (void) cube;
	*size = 0;
	*success = refuse(error_code);
	return NULL;
}

EXPORT void *list_essbase_cube_information(void *connection, const uint16_t *application, const uint16_t *cube, int64_t *error_code)
{
	(void) connection; (void) application; (void) cube;
	refuse(error_code);
	return NULL;
}

EXPORT bool set_active_essbase_cube(void *connection, const uint16_t *application, const uint16_t *cube, int64_t *error_code)
{
	(void) connection; (void) application; (void) cube;
	return refuse(error_code);
}

EXPORT bool check_essbase_outline(void *connection, bool use_alias_names, const uint16_t *alias_table, bool *has_account_dimension,
	void **dimensions, uint32_t *dimensions_size, int64_t *error_code)
{
	(void) connection; (void) use_alias_names; (void) alias_table;
	*has_account_dimension = false;
	*dimensions = NULL;
	*dimensions_size = 0;
	return refuse(error_code);
}

EXPORT void *load_essbase_metadata(void *connection, bool use_alias_names, const uint16_t *alias_table, int64_t *error_code)
{
	(void) connection; (void) use_alias_names; (void) alias_table;
	refuse(error_code);
	return NULL;
}

EXPORT void *load_designated_account_dimension(void *connection, const uint16_t *dimension, bool use_alias_names,
	const uint16_t *alias_table, int64_t *error_code)
{
	(void) connection; (void) dimension; (void) use_alias_names; (void) alias_table;
	refuse(error_code);
	return NULL;
}

EXPORT void *prepare_essbase_mdx_query(void *connection, const uint16_t *mdx, bool use_alias_names, const uint16_t *alias_table,
	int64_t *error_code)
{
	(void) connection; (void) mdx; (void) use_alias_names; (void) alias_table;
	refuse(error_code);
	return NULL;
}

EXPORT void *execute_essbase_mdx_query(void *query, int64_t *error_code)
{
	(void) query;
	refuse(error_code);
	return NULL;
}

EXPORT void cancel_essbase_mdx_query(void *query) { (void) query; }
EXPORT void close_essbase_mdx_query(void *query) { (void) query; }

EXPORT bool close_essbase_connection(void *connection, int64_t *error_code)
{
	(void) connection;
	return refuse(error_code);
}

EXPORT void free_essbase_metadata(void *metadata) { (void) metadata; }
EXPORT void free_essbase_mdx_query_result(void *result) { (void) result; }
EXPORT void free_qualified_essbase_cube_names(void *names, uint16_t size) { (void) names; (void) size; }
EXPORT void free_essbase_alias_tables(void *tables, uint16_t size) { (void) tables; (void) size; }
EXPORT void free_essbase_cube_information(void *information) { (void) information; }
EXPORT void free_essbase_connection(void *connection) { (void) connection; }
EXPORT void free_essbase_dimension_name_data_array(void *array, uint32_t size) { (void) array; (void) size; }
