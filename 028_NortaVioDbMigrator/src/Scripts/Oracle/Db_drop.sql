-- Drops the target schema (user, name upper-cased as Oracle stores unquoted names) with its objects, after pointing
-- the session back at its own schema.
BEGIN
    EXECUTE IMMEDIATE 'ALTER SESSION SET CURRENT_SCHEMA = "' || SYS_CONTEXT('USERENV', 'SESSION_USER') || '"';
    EXECUTE IMMEDIATE 'DROP USER "' || UPPER('$(DatabaseName)') || '" CASCADE';
END;
