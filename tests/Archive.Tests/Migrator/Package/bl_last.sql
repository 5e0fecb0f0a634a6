-- Tiny test migration package: current schema (version 1).
CREATE TABLE parent (id integer NOT NULL PRIMARY KEY, name varchar(50) NOT NULL);
GO
CREATE TABLE child (id integer NOT NULL PRIMARY KEY, parent_id integer NOT NULL REFERENCES parent (id), note text);
GO
CREATE FUNCTION parent_count() RETURNS bigint LANGUAGE sql AS $$ SELECT count(*) FROM parent $$;
