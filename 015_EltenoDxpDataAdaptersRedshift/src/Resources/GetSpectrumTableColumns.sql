SELECT current_database()::varchar AS table_catalog, c.schemaname AS table_schema, c.tablename AS table_name, c.columnname AS column_name,
	c.external_type AS type_name, NULL::integer AS numeric_precision, NULL::integer AS numeric_scale, c.columnnum AS ordinal_position
FROM svv_external_columns c
WHERE current_database() || '.' || c.schemaname || '.' || c.tablename IN ('{0}')
ORDER BY c.schemaname, c.tablename, c.columnnum
