SELECT current_database()::varchar AS catalog_name, cn.nspname AS constraint_schema, con.conname AS constraint_name,
	con.contype::varchar AS constraint_type, tn.nspname AS table_schema, t.relname AS table_name,
	CASE WHEN r.relname IS NULL THEN NULL ELSE current_database()::varchar END AS related_catalog, rn.nspname AS related_schema, r.relname AS related_table,
	con.conkey::varchar AS conkey, con.confkey::varchar AS confkey
FROM pg_catalog.pg_constraint con
	JOIN pg_catalog.pg_namespace cn ON cn.oid = con.connamespace
	JOIN pg_catalog.pg_class t ON t.oid = con.conrelid
	JOIN pg_catalog.pg_namespace tn ON tn.oid = t.relnamespace
	LEFT JOIN pg_catalog.pg_class r ON r.oid = con.confrelid
	LEFT JOIN pg_catalog.pg_namespace rn ON rn.oid = r.relnamespace
WHERE con.contype IN ('p', 'f', 'u') AND current_database() || '.' || tn.nspname || '.' || t.relname IN ('{0}')
