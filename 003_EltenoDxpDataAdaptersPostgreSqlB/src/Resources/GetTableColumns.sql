SELECT table_schema::varchar AS TABLE_SCHEMA, table_name::varchar AS TABLE_NAME, column_name::varchar AS COLUMN_NAME,
	data_type::varchar AS TYPE_NAME, numeric_precision::integer AS NUMERIC_PRECISION, numeric_scale::integer AS NUMERIC_SCALE,
	datetime_precision::integer AS DATETIME_PRECISION, ordinal_position::integer AS ORDINAL_POSITION
FROM information_schema.columns
WHERE table_schema || '.' || table_name IN ('{0}')
ORDER BY table_schema, table_name, ordinal_position
