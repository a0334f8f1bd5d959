SELECT t.database_name AS DATABASE_NAME, t.schema_name AS TABLE_SCHEMA, t.table_name AS TABLE_NAME, t.table_type AS TABLE_TYPE,
	UPPER(d.database_type) AS DATABASE_TYPE
FROM svv_all_tables t
	JOIN svv_redshift_databases d ON d.database_name = t.database_name
WHERE t.schema_name NOT IN ('pg_catalog', 'information_schema', 'pg_internal', 'pg_automv') AND t.schema_name NOT LIKE 'pg_temp%'
ORDER BY t.database_name, t.schema_name, t.table_name
