-- CA document database (Oracle): what DocumentStoreDbContext maps - the configuration row holding the database id
-- and the document information, whose BLOB column holds the content - as the Oracle EF provider scripts them
-- (design-time factory of this project). One statement or PL/SQL block per GO.

BEGIN 
EXECUTE IMMEDIATE 'CREATE TABLE 
"configuration" (
    "database_id" NVARCHAR2(450) NOT NULL,
    CONSTRAINT "PK_configuration" PRIMARY KEY ("database_id")
)';
END;
GO

BEGIN 
EXECUTE IMMEDIATE 'CREATE TABLE 
"document_infos" (
    "id" NVARCHAR2(450) NOT NULL,
    "external_path" NVARCHAR2(2000),
    "accessed" TIMESTAMP(7),
    "uploaded" TIMESTAMP(7),
    "filesize" NUMBER(19),
    "plugin_name" NVARCHAR2(2000),
    "storage_format" NVARCHAR2(2000),
    "large_object_handle" NVARCHAR2(2000),
    "content" BLOB,
    CONSTRAINT "PK_document_infos" PRIMARY KEY ("id")
)';
END;
GO
