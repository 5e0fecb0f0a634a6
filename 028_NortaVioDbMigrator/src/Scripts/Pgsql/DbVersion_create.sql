-- Version table of the migrator: one row per deployed baseline or upgrade, with the schema checksums after it.
CREATE TABLE DbVersion (
    Version smallint NOT NULL CONSTRAINT PK_DbVersion PRIMARY KEY,
    ScriptName varchar(512) NOT NULL,
    ChecksumData varchar(32),
    ChecksumConstraint varchar(32),
    ChecksumRoutine varchar(32),
    DeployDate timestamp NOT NULL DEFAULT now()
);
