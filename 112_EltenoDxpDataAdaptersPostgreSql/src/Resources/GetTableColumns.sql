SELECT n.nspname AS TABLE_SCHEMA, c.relname AS TABLE_NAME, a.attname AS COLUMN_NAME,
	pg_catalog.format_type(a.atttypid, NULL) AS TYPE_NAME,
	pg_catalog.format_type(a.atttypid, a.atttypmod) AS TYPE_INFO,
	a.attnum AS ORDINAL_POSITION
FROM pg_catalog.pg_attribute a
	JOIN pg_catalog.pg_class c ON c.oid = a.attrelid
	JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
WHERE a.attnum > 0 AND NOT a.attisdropped AND n.nspname || '.' || c.relname IN ('{0}')
ORDER BY n.nspname, c.relname, a.attnum
