SELECT constraint_name AS CONSTRAINT_NAME, ordinal_position AS ORDINAL_POSITION,
	NULL AS FK_TABLE_CATALOG, table_schema AS FK_TABLE_SCHEMA, table_name AS FK_TABLE_NAME, column_name AS FK_COLUMN_NAME,
	NULL AS PK_TABLE_CATALOG, reference_table_schema AS PK_TABLE_SCHEMA, reference_table_name AS PK_TABLE_NAME, reference_column_name AS PK_COLUMN_NAME
FROM v_catalog.foreign_keys
ORDER BY constraint_name, ordinal_position
