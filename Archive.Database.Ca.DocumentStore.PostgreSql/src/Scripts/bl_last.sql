-- CA document database (PostgreSQL): what DocumentStoreDbContext maps - the configuration row holding the database
-- id and the document information - and the document_contents table VarBinaryContentStream writes content to.

CREATE TABLE configuration (
    database_id text NOT NULL,
    CONSTRAINT "PK_configuration" PRIMARY KEY (database_id)
);

CREATE TABLE document_infos (
    id text NOT NULL,
    external_path text,
    accessed timestamp without time zone,
    uploaded timestamp without time zone,
    filesize bigint,
    plugin_name text,
    storage_format text,
    large_object_handle text,
    content bytea,
    CONSTRAINT "PK_document_infos" PRIMARY KEY (id)
);

CREATE TABLE document_contents (
    id text NOT NULL,
    binary_content bytea,
    CONSTRAINT "PK_document_contents" PRIMARY KEY (id)
);
