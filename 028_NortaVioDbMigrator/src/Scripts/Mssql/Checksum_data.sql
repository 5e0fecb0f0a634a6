-- Checksum of the column definitions of every user table and view and of every view's text.
SELECT ISNULL(CHECKSUM_AGG(x), 0)
FROM (
    SELECT CHECKSUM(SCHEMA_NAME(o.schema_id), o.name, o.type, c.name, TYPE_NAME(c.user_type_id),
                    c.max_length, c.precision, c.scale, c.is_nullable, c.is_identity) AS x
    FROM sys.objects o
    JOIN sys.columns c ON c.object_id = o.object_id
    WHERE o.type IN ('U', 'V') AND o.is_ms_shipped = 0
    UNION ALL
    SELECT CHECKSUM(SCHEMA_NAME(o.schema_id), o.name, m.definition)
    FROM sys.objects o
    JOIN sys.sql_modules m ON m.object_id = o.object_id
    WHERE o.type = 'V' AND o.is_ms_shipped = 0
) t
