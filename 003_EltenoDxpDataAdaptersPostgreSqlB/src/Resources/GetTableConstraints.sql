SELECT cn.nspname AS constraint_schema, con.conname AS constraint_name, con.contype::varchar AS constraint_type,
	tn.nspname AS table_schema, t.relname AS table_name, a.attname AS column_name, k.ord::integer AS ordinal_position,
	rn.nspname AS related_schema, r.relname AS related_table, ra.attname AS related_column
FROM pg_catalog.pg_constraint con
	JOIN pg_catalog.pg_namespace cn ON cn.oid = con.connamespace
	JOIN pg_catalog.pg_class t ON t.oid = con.conrelid
	JOIN pg_catalog.pg_namespace tn ON tn.oid = t.relnamespace
	CROSS JOIN LATERAL unnest(con.conkey) WITH ORDINALITY AS k(attnum, ord)
	JOIN pg_catalog.pg_attribute a ON a.attrelid = t.oid AND a.attnum = k.attnum
	LEFT JOIN pg_catalog.pg_class r ON r.oid = con.confrelid
	LEFT JOIN pg_catalog.pg_namespace rn ON rn.oid = r.relnamespace
	LEFT JOIN pg_catalog.pg_attribute ra ON ra.attrelid = con.confrelid AND ra.attnum = con.confkey[k.ord]
WHERE con.contype IN ('p', 'f', 'u') AND tn.nspname || '.' || t.relname IN ('{0}')
ORDER BY cn.nspname, con.conname, k.ord
