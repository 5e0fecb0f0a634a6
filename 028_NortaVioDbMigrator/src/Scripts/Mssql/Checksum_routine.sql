-- Checksum of the definitions of every user stored procedure, function and trigger.
SELECT ISNULL(CHECKSUM_AGG(CHECKSUM(SCHEMA_NAME(o.schema_id), o.name, m.definition)), 0)
FROM sys.objects o
JOIN sys.sql_modules m ON m.object_id = o.object_id
WHERE o.type IN ('P', 'FN', 'IF', 'TF', 'TR') AND o.is_ms_shipped = 0
