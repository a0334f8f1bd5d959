SELECT permission_name FROM fn_my_permissions('{0}', 'OBJECT') WHERE subentity_name = ''
