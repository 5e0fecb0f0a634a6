-- Checksum of every constraint (PK, UNIQUE, FK, CHECK, DEFAULT) with its columns or definition, and of the indexes.
SELECT ISNULL(CHECKSUM_AGG(x), 0)
FROM (
    SELECT CHECKSUM(SCHEMA_NAME(o.schema_id), o.name, o.type, OBJECT_NAME(o.parent_object_id)) AS x
    FROM sys.objects o
    WHERE o.type IN ('PK', 'UQ', 'F', 'C', 'D') AND o.is_ms_shipped = 0
    UNION ALL
    SELECT CHECKSUM(cc.name, cc.definition) FROM sys.check_constraints cc
    UNION ALL
    SELECT CHECKSUM(dc.name, dc.definition) FROM sys.default_constraints dc
    UNION ALL
    SELECT CHECKSUM(OBJECT_NAME(fk.constraint_object_id), OBJECT_NAME(fk.parent_object_id),
                    COL_NAME(fk.parent_object_id, fk.parent_column_id), OBJECT_NAME(fk.referenced_object_id),
                    COL_NAME(fk.referenced_object_id, fk.referenced_column_id))
    FROM sys.foreign_key_columns fk
    UNION ALL
    SELECT CHECKSUM(OBJECT_NAME(i.object_id), i.name, i.type, i.is_unique, COL_NAME(ic.object_id, ic.column_id),
                    ic.key_ordinal, ic.is_included_column)
    FROM sys.indexes i
    JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
    WHERE OBJECTPROPERTY(i.object_id, 'IsMSShipped') = 0
) t
