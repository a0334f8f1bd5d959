SELECT constraint_name AS name, column_name AS columnName
FROM v_catalog.primary_keys
WHERE table_schema = ?Schema AND table_name = ?TableName
ORDER BY ordinal_position
