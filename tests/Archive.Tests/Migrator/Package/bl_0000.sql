-- Tiny test migration package: schema at version 0.
CREATE TABLE parent (id integer NOT NULL PRIMARY KEY, name varchar(50) NOT NULL);
GO
CREATE FUNCTION parent_count() RETURNS bigint LANGUAGE sql AS $$ SELECT count(*) FROM parent $$;
