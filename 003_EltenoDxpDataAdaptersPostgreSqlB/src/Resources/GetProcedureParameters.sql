SELECT COALESCE(p.parameter_name, '$' || p.ordinal_position)::varchar AS PARAMETER_NAME, p.data_type::varchar AS DATA_TYPE
FROM information_schema.parameters p
	JOIN information_schema.routines r ON r.specific_schema = p.specific_schema AND r.specific_name = p.specific_name
WHERE p.parameter_mode IN ('IN', 'INOUT') AND r.routine_schema || '.' || r.routine_name IN ('{0}')
ORDER BY p.ordinal_position
