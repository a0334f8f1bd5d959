SELECT c.database_name AS table_catalog, c.schema_name AS table_schema, c.table_name, c.column_name, c.data_type AS type_name,
	c.numeric_precision, c.numeric_scale, c.ordinal_position
FROM svv_all_columns c
WHERE c.database_name || '.' || c.schema_name || '.' || c.table_name IN ('{0}')
ORDER BY c.database_name, c.schema_name, c.table_name, c.ordinal_position
