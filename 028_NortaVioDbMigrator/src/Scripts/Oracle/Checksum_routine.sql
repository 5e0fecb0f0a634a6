-- Sum of hashes of the source lines of every procedure, function, package and trigger of the current schema.
SELECT TO_CHAR(NVL(SUM(ORA_HASH(name || ' ' || type || ' ' || line || ' ' || text)), 0))
FROM all_source
WHERE owner = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA')
  AND type IN ('PROCEDURE', 'FUNCTION', 'PACKAGE', 'PACKAGE BODY', 'TRIGGER')
