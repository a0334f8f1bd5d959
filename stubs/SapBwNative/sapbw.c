/*
 * A stand-in for the native SAP BW library (Elteno.Dxp.Data.Adapters.SapBwNative64.dll) that the
 * SAP BW client process (086, its -bapi provider in 070) loads and calls, written from 070's
 * DllImports: the client of an outside SAP server, which can't be had here. It initialises, keeps
 * the logging and idle-time settings it is given, reports its own version, and refuses every
 * connection, as no SAP BW server is reachable: a refused call answers no handle and an error
 * record of the communication-failure category with the code SAPBW_NO_SERVER. The calls that need
 * a connection are never reached through the client's provider (it finds no open connection first)
 * and refuse the same way; the free calls free what this library handed out (error records only).
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <uchar.h>

#define EXPORT __attribute__((visibility("default")))

/* The error code of a refused connection: the system's "connection refused" (ECONNREFUSED). */
#define SAPBW_NO_SERVER 111

/* 070's ErrorCategory.CommunicationFailure: no connection exists. */
#define COMMUNICATION_FAILURE 6

/* 070's RfcErrorInformation and ErrorInformation, field by field. */
typedef struct
{
	int32_t error_category;
	const char16_t *function_name;
	int32_t error_code;
	const char16_t *message;
	int32_t error_group;
	const char16_t *error_key;
	const char16_t *abap_message_type;
	const char16_t *abap_message_class;
	const char16_t *abap_message_number;
	const char16_t *abap_message_details;
} rfc_error_information;

typedef struct
{
	rfc_error_information *rfc_error_information;
	void *bapi_error_information;
} error_information;

typedef void (*log_method)(const char *logger_name, uint32_t level, const char16_t *message);

static bool initialized;
static uint32_t default_log_level;
static log_method log_callback;
static int32_t connection_idle_time;

static const char16_t version[] = u"SapBwNative stand-in (no SAP BW server reachable)";

/* A new error record telling that the call found no SAP BW server; freed by free_sapbw_error_information. */
static error_information *no_server(const char16_t *function_name)
{
	error_information *error = calloc(1, sizeof *error);
	rfc_error_information *rfc = calloc(1, sizeof *rfc);
	if (error == NULL || rfc == NULL)
	{
		free(error);
		free(rfc);
		return NULL;
	}
	rfc->error_category = COMMUNICATION_FAILURE;
	rfc->function_name = function_name;
	rfc->error_code = SAPBW_NO_SERVER;
	rfc->message = u"No SAP BW server is reachable.";
	rfc->error_key = u"";
	rfc->abap_message_type = u"";
	rfc->abap_message_class = u"";
	rfc->abap_message_number = u"";
	rfc->abap_message_details = u"";
	error->rfc_error_information = rfc;
	return error;
}

EXPORT void initialize_sapbw_api(void) { initialized = true; }
EXPORT void free_sapbw_api(void) { initialized = false; }

EXPORT void cache_sapbw_metadata(void *connection, const char16_t *catalog, const char16_t *cube, const char16_t *metadata)
{
	(void) connection; (void) catalog; (void) cube; (void) metadata;
}

EXPORT void reset_sapbw_logging(uint32_t level) { default_log_level = level; }

EXPORT bool set_sapbw_log_level(const char *logger_name, uint32_t level)
{
	(void) level;
	return logger_name != NULL;
}

EXPORT bool set_sapbw_log_method(log_method method)
{
	log_callback = method;
	return true;
}

/* Writes the version into the caller's UTF-16 buffer of capacity characters. */
EXPORT bool get_sapbw_api_version(char16_t *buffer, uint32_t capacity, int32_t *error_code)
{
	size_t i, length = sizeof version / sizeof version[0];
	if (capacity < length)
	{
		*error_code = SAPBW_NO_SERVER;
		return false;
	}
	for (i = 0; i < length; i++)
		buffer[i] = version[i];
	*error_code = 0;
	return true;
}

EXPORT void define_sapbw_settings(int32_t idle_time) { connection_idle_time = idle_time; }

EXPORT void *open_sapbw_connection(const char16_t *server, const char16_t *client, const char16_t *system_number,
	const char16_t *language, bool integrated_security, const char16_t *user, const char16_t *password,
	const char16_t *snc_partner, const char16_t *snc_lib, const char16_t *snc_qop, const char16_t *trace_level,
	const char16_t *key_date, error_information **error)
{
	(void) server; (void) client; (void) system_number; (void) language; (void) integrated_security; (void) user;
	(void) password; (void) snc_partner; (void) snc_lib; (void) snc_qop; (void) trace_level; (void) key_date;
	*error = no_server(u"open_sapbw_connection");
	return NULL;
}

EXPORT void *open_sapbw_load_balanced_connection(const char16_t *host, const char16_t *group, const char16_t *message_server,
	const char16_t *client, const char16_t *system_id, const char16_t *language, bool integrated_security,
	const char16_t *user, const char16_t *password, const char16_t *snc_partner, const char16_t *snc_lib,
	const char16_t *snc_qop, const char16_t *trace_level, const char16_t *key_date, error_information **error)
{
	(void) host; (void) group; (void) message_server; (void) client; (void) system_id; (void) language;
	(void) integrated_security; (void) user; (void) password; (void) snc_partner; (void) snc_lib; (void) snc_qop;
	(void) trace_level; (void) key_date;
	*error = no_server(u"open_sapbw_load_balanced_connection");
	return NULL;
}

EXPORT bool close_sapbw_connection(void *connection)
{
	(void) connection;
	return false;
}

EXPORT void free_sapbw_connection(void *connection) { (void) connection; }

EXPORT void *list_sapbw_catalogs(void *connection, uint32_t *size, error_information **error)
{
	(void) connection;
	*size = 0;
	*error = no_server(u"list_sapbw_catalogs");
	return NULL;
}

EXPORT void free_sapbw_catalog_informations(void *informations, uint32_t size) { (void) informations; (void) size; }

EXPORT void *list_sapbw_cubes(void *connection, const char16_t *catalog, uint32_t *size, error_information **error)
{
	(void) connection; (void) catalog;
	*size = 0;
	*error = no_server(u"list_sapbw_cubes");
	return NULL;
}

EXPORT void free_qualified_sapbw_cube_names(void *names, uint32_t size) { (void) names; (void) size; }

EXPORT void *contains_sapbw_cube(void *connection, const char16_t *catalog, const char16_t *cube, uint32_t *size,
	error_information **error)
{
	(void) connection; (void) catalog; (void) cube;
	*size = 0;
	*error = no_server(u"contains_sapbw_cube");
	return NULL;
}

EXPORT void *prepare_sapbw_load_metadata(void *connection)
{
	(void) connection;
	return NULL;
}

EXPORT void *execute_sapbw_load_metadata(void *operation, int32_t extensions, const char16_t *catalog, const char16_t *cube,
	error_information **error)
{
	(void) operation; (void) extensions; (void) catalog; (void) cube;
	*error = no_server(u"execute_sapbw_load_metadata");
	return NULL;
}

EXPORT void cancel_sapbw_load_metadata(void *operation) { (void) operation; }
EXPORT void free_sapbw_load_metadata(void *operation) { (void) operation; }
EXPORT void free_sapbw_metadata(void *metadata) { (void) metadata; }

EXPORT void *prepare_sapbw_mdx_query(void *connection, uint32_t query_interface, uint32_t execution_mode, const char16_t *mdx,
	const char16_t *catalog, const char16_t *cube, error_information **error)
{
	(void) connection; (void) query_interface; (void) execution_mode; (void) mdx; (void) catalog; (void) cube;
	*error = no_server(u"prepare_sapbw_mdx_query");
	return NULL;
}

EXPORT void *execute_sapbw_mdx_query(void *query, error_information **error)
{
	(void) query;
	*error = no_server(u"execute_sapbw_mdx_query");
	return NULL;
}

EXPORT void cancel_sapbw_mdx_query(void *query) { (void) query; }
EXPORT void free_sapbw_mdx_query(void *query) { (void) query; }
EXPORT void free_sapbw_mdx_query_result(void *result) { (void) result; }

/* The member loads answer their error record; the members stay empty. */
EXPORT error_information *load_sapbw_hierarchy_members(void *connection, const char16_t *catalog, const char16_t *cube,
	const char16_t *hierarchy, void **result, uint32_t *size)
{
	(void) connection; (void) catalog; (void) cube; (void) hierarchy;
	*result = NULL;
	*size = 0;
	return no_server(u"load_sapbw_hierarchy_members");
}

EXPORT error_information *load_sapbw_hierarchy_member_children(void *connection, const char16_t *catalog, const char16_t *cube,
	const char16_t *hierarchy, const char16_t *member, void **result, uint32_t *size)
{
	(void) connection; (void) catalog; (void) cube; (void) hierarchy; (void) member;
	*result = NULL;
	*size = 0;
	return no_server(u"load_sapbw_hierarchy_member_children");
}

EXPORT void free_sapbw_hierarchy_members(void *members, uint32_t size) { (void) members; (void) size; }

EXPORT error_information *load_pruned_sap_bw_hierarchy_all_members(void *connection, const char16_t *catalog, const char16_t *cube,
	const char16_t *hierarchy, void **result, uint32_t *size)
{
	(void) connection; (void) catalog; (void) cube; (void) hierarchy;
	*result = NULL;
	*size = 0;
	return no_server(u"load_pruned_sap_bw_hierarchy_all_members");
}

EXPORT error_information *sapbw_member_validation(void *connection, const char16_t *catalog, const char16_t *cube,
	const char16_t *hierarchy, const char16_t *caption, const char16_t *member, void **result, uint32_t *size)
{
	(void) connection; (void) catalog; (void) cube; (void) hierarchy; (void) caption; (void) member;
	*result = NULL;
	*size = 0;
	return no_server(u"sapbw_member_validation");
}

EXPORT void free_sapbw_error_information(error_information *error)
{
	if (error == NULL)
		return;
	free(error->rfc_error_information);
	free(error);
}
