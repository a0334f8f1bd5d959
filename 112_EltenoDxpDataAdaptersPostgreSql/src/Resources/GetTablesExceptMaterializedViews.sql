SELECT TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE FROM (
	SELECT n.nspname AS TABLE_SCHEMA, c.relname AS TABLE_NAME,
		CASE c.relkind WHEN 'v' THEN 'VIEW' WHEN 'f' THEN 'FOREIGN TABLE' ELSE 'TABLE' END AS TABLE_TYPE
	FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
	WHERE c.relkind IN ('r', 'v', 'f')
) AS tables
WHERE TABLE_SCHEMA NOT IN ('pg_catalog', 'information_schema') AND TABLE_SCHEMA NOT LIKE 'pg_toast%' AND {0}
ORDER BY TABLE_SCHEMA, TABLE_NAME
