SELECT SchemaName AS SCHEMANAME, TableName AS TABLENAME, Name AS NAME, DataType AS DATATYPE, "Precision" AS PRECISION, Scale AS SCALE, Position AS POSITION
FROM SYS.Columns
WHERE SchemaName || '.' || TableName IN ('{0}')
ORDER BY SchemaName, TableName, Position
