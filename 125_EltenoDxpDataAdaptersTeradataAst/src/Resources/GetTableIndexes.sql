SELECT n.nspname AS table_schem, c.relname AS table_name, ic.relname AS index_name, i.indkey::text AS collist, i.indisprimary AS isprimary
FROM pg_catalog.pg_index i
	JOIN pg_catalog.pg_class c ON c.oid = i.indrelid
	JOIN pg_catalog.pg_class ic ON ic.oid = i.indexrelid
	JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace
WHERE i.indisunique AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'nc_system')
ORDER BY n.nspname, c.relname, ic.relname
