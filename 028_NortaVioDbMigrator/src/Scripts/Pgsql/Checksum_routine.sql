-- md5 of the definitions of every function, procedure and trigger in the user schemas.
SELECT md5(coalesce(string_agg(d, E'\n' ORDER BY d), ''))
FROM (
    SELECT pg_get_functiondef(p.oid) AS d
    FROM pg_proc p
    JOIN pg_namespace n ON n.oid = p.pronamespace
    WHERE p.prokind IN ('f', 'p')
      AND n.nspname <> 'information_schema' AND n.nspname NOT LIKE 'pg\_%'
    UNION ALL
    SELECT pg_get_triggerdef(g.oid)
    FROM pg_trigger g
    WHERE NOT g.tgisinternal
) t
