-- Version table of the migrator: one row per deployed baseline or upgrade, with the schema checksums after it.
CREATE TABLE dbo.DbVersion (
    [Version] smallint NOT NULL CONSTRAINT PK_DbVersion PRIMARY KEY,
    [ScriptName] nvarchar(512) NOT NULL,
    [ChecksumData] int NULL,
    [ChecksumConstraint] int NULL,
    [ChecksumRoutine] int NULL,
    [DeployDate] datetime2 NOT NULL CONSTRAINT DF_DbVersion_DeployDate DEFAULT SYSDATETIME()
);
