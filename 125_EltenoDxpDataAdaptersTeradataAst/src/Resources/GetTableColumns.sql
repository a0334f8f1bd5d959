SELECT n.nspname AS table_schem, c.relname AS table_name, a.attname AS column_name,
	pg_catalog.format_type(a.atttypid, a.atttypmod) AS coltype, a.attnum AS colnum
FROM pg_catalog.pg_attribute a
	JOIN pg_catalog.pg_class c ON c.oid = a.attrelid
	JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'v') AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'nc_system')
ORDER BY n.nspname, c.relname, a.attnum
