SELECT column_name AS name, data_type AS typeName, NULL AS providerType, numeric_precision AS "precision", numeric_scale AS scale
FROM v_catalog.columns
WHERE table_schema = ?Schema AND table_name = ?TableName
UNION ALL
SELECT column_name, data_type, NULL, numeric_precision, numeric_scale
FROM v_catalog.view_columns
WHERE table_schema = ?Schema AND table_name = ?TableName
ORDER BY 1
