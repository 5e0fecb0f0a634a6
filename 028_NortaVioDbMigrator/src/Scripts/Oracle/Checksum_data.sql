-- Sum of hashes of the column definitions of every table and view of the current schema.
SELECT TO_CHAR(NVL(SUM(ORA_HASH(table_name || '.' || column_name || ' ' || data_type || '(' || data_length || ','
       || data_precision || ',' || data_scale || ') ' || nullable)), 0))
FROM all_tab_columns
WHERE owner = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA') AND table_name NOT LIKE 'BIN$%'
