-- md5 of the definitions of every constraint (PK, UNIQUE, FK, CHECK, EXCLUDE) and index in the user schemas.
SELECT md5(coalesce(string_agg(d, E'\n' ORDER BY d), ''))
FROM (
    SELECT n.nspname || '.' || c.relname || '.' || k.conname || ' ' || pg_get_constraintdef(k.oid) AS d
    FROM pg_constraint k
    JOIN pg_class c ON c.oid = k.conrelid
    JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE n.nspname <> 'information_schema' AND n.nspname NOT LIKE 'pg\_%'
    UNION ALL
    SELECT schemaname || '.' || indexdef
    FROM pg_indexes
    WHERE schemaname <> 'information_schema' AND schemaname NOT LIKE 'pg\_%'
) t
