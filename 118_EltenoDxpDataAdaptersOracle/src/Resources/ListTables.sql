SELECT owner, object_name, object_type FROM (
	SELECT owner, table_name AS object_name, 'TABLE' AS object_type FROM all_tables
	UNION ALL
	SELECT owner, view_name, 'VIEW' FROM all_views
	UNION ALL
	SELECT owner, object_name, 'PROCEDURE' FROM all_procedures WHERE object_type = 'PROCEDURE'
)
WHERE owner NOT IN ('SYS', 'SYSTEM', 'XDB', 'MDSYS', 'CTXSYS', 'ORDSYS', 'OUTLN', 'WMSYS', 'OLAPSYS', 'LBACSYS', 'DBSNMP', 'APPQOSSYS')
ORDER BY owner, object_name
