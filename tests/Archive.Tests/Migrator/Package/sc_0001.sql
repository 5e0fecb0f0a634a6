-- Tiny test migration package: version 1 adds child.
CREATE TABLE child (id integer NOT NULL PRIMARY KEY, parent_id integer NOT NULL REFERENCES parent (id), note text);
