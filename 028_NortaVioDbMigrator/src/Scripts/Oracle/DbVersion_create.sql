-- Version table of the migrator: one row per deployed baseline or upgrade, with the schema checksums after it.
CREATE TABLE DbVersion (
    Version NUMBER(5) NOT NULL CONSTRAINT PK_DbVersion PRIMARY KEY,
    ScriptName VARCHAR2(512) NOT NULL,
    ChecksumData VARCHAR2(32),
    ChecksumConstraint VARCHAR2(32),
    ChecksumRoutine VARCHAR2(32),
    DeployDate TIMESTAMP DEFAULT SYSTIMESTAMP NOT NULL
)
