-- Sum of hashes of every constraint of the current schema with its columns and referenced constraint.
SELECT TO_CHAR(NVL(SUM(ORA_HASH(c.table_name || '.' || c.constraint_name || ' ' || c.constraint_type || ' '
       || c.r_constraint_name || ' ' || c.delete_rule || ' ' || cc.column_name || ' ' || cc.position)), 0))
FROM all_constraints c
LEFT JOIN all_cons_columns cc ON cc.owner = c.owner AND cc.constraint_name = c.constraint_name
WHERE c.owner = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA') AND c.table_name NOT LIKE 'BIN$%'
