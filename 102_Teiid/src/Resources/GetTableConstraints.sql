SELECT k.SchemaName AS CONSTRAINT_SCHEMA, k.Name AS CONSTRAINT_NAME, k.Type AS CONSTRAINT_TYPE,
	k.SchemaName AS OWNER_SCHEMA, k.TableName AS OWNER_TABLE, kc.Name AS OWNER_COLUMN,
	rk.SchemaName AS RELATED_SCHEMA, rk.TableName AS RELATED_TABLE, rkc.Name AS RELATED_COLUMN
FROM SYS.Keys k
	JOIN SYS.KeyColumns kc ON kc.SchemaName = k.SchemaName AND kc.TableName = k.TableName AND kc.KeyName = k.Name
	LEFT JOIN SYS.Keys rk ON rk.UID = k.RefKeyUID
	LEFT JOIN SYS.KeyColumns rkc ON rkc.SchemaName = rk.SchemaName AND rkc.TableName = rk.TableName AND rkc.KeyName = rk.Name AND rkc.Position = kc.Position
WHERE k.Type IN ('Primary', 'Foreign', 'Unique') AND k.SchemaName || '.' || k.TableName IN ('{0}')
ORDER BY k.SchemaName, k.Name, kc.Position
