SELECT OBJECT_SCHEMA_NAME(fk.object_id) + '.' + fk.name AS CONSTRAINT_KEY_NAME,
	OBJECT_SCHEMA_NAME(fk.parent_object_id) AS FOREIGN_SCHEMA_NAME, OBJECT_NAME(fk.parent_object_id) AS FOREIGN_TABLE_NAME,
	COL_NAME(fkc.parent_object_id, fkc.parent_column_id) AS FOREIGN_COLUMN_NAME,
	OBJECT_SCHEMA_NAME(fk.referenced_object_id) AS PRIMARY_SCHEMA_NAME, OBJECT_NAME(fk.referenced_object_id) AS PRIMARY_TABLE_NAME,
	COL_NAME(fkc.referenced_object_id, fkc.referenced_column_id) AS PRIMARY_COLUMN_NAME
FROM sys.foreign_keys fk
	JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id
ORDER BY CONSTRAINT_KEY_NAME, fkc.constraint_column_id
